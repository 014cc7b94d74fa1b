namespace NewLoopPlus.Core;

/// <summary>What a perks file means to the rules.</summary>
public static class NlpPerks
{
    /// <summary>The fields carrying an amount. A level that does not carry the
    /// amount contributes nothing.</summary>
    public const string Whole = "IntValue0";
    public const string SecondWhole = "IntValue1";
    /// <summary>
    /// Value matches these names exactly against a set's Field. An owned level past a grant's table
    /// reads the table's last row, so level 5 over three rows reads row 3.
    /// </summary>
    public const string Share = "FloatValue0";

    /// <summary>The total an <paramref name="effect"/> comes to, counting only
    /// its talents a run owns - a talent that grants several amounts counts them
    /// all. A level that does not carry the amount says nothing.</summary>
    public static double Value(IReadOnlyList<NlpGrant> grants, Func<int, int> ownedLevel,
        string effect, string field) =>
        grants.Where(grant => grant.Effect == effect && grant.Levels.Count > 0)
              .Select(grant => (grant, level: ownedLevel(grant.TalentId)))
              .Where(pair => pair.level > 0)
              .Sum(pair => pair.grant.Levels[Math.Min(pair.level, pair.grant.Levels.Count) - 1]
                                       .LastOrDefault(set => set.Field == field)?.Value
                              is FieldValue.Number number ? number.Value : 0);
}
