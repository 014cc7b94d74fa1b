namespace NewLoopPlus.Core;

/// <summary>One owned talent and the level it is taken back to.</summary>
public sealed record TalentRevert(int TalentId, int ToLevel);

/// <summary>What uninstalling is about to change, decided without touching the file.</summary>
public sealed record UninstallSteps(
    IReadOnlyList<TalentRevert> Reverts,
    int Refund);

/// <summary>
/// Leaving the mod undoes what the mod did.
///
/// A talent raised beyond the top level the game offers was raised by the mod,
/// and is rolled back to that level. A talent within the game's own levels is
/// left alone.
///
/// The refund is the cost of every level rolled back; a negative cost counts
/// as zero.
/// </summary>
public static class Uninstall
{
    public static UninstallSteps Plan(
        IEnumerable<KeyValuePair<int, int>> owned,
        Func<int, int> gameTopLevel,
        Func<int, int, int> cost)
    {
        var reverts = new List<TalentRevert>();
        var refund = 0;

        // Sorted by id, so the reverts always come out in the same order.
        foreach ((int id, int level) in owned.OrderBy(pair => pair.Key))
        {
            int keeps = gameTopLevel(id);
            // A talent exactly at the game's top level is kept.
            if (level <= keeps)
            {
                continue;
            }

            // With a top level of 3 and an owned level of 5, the refund is cost(4)+cost(5) and the
            // talent reverts to 3. A top level of 0 refunds every level.
            for (int above = keeps + 1; above <= level; above++)
            {
                refund += Math.Max(0, cost(id, above));
            }

            reverts.Add(new TalentRevert(id, keeps));
        }

        return new UninstallSteps(reverts, refund);
    }
}
