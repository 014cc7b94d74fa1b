using System;
using System.Collections.Generic;
using System.Globalization;

namespace NewLoopPlus.Core;

/// <summary>What was read from a TalentCostOverrides line.</summary>
/// <param name="PerTalent">The usable entries: talent ID mapped to its cost multiplier.</param>
/// <param name="Rejected">The entries that could not be read, handed back trimmed so they can be logged.</param>
public sealed record ParsedOverrides(IReadOnlyDictionary<int, double> PerTalent, IReadOnlyList<string> Rejected);

/// <summary>
/// Reads the TalentCostOverrides setting: each loop reward's own cost multiplier by id, as
/// "1001:0.5, 2017:2".
/// </summary>
public static class CostOverrides
{
    /// <summary>Reads each "id:multiplier" pair, separated by commas.</summary>
    /// <remarks>Anything that does not read is set aside rather than refusing the whole setting.</remarks>
    public static ParsedOverrides Parse(string text)
    {
        var accepted = new Dictionary<int, double>();
        var rejected = new List<string>();
        // A null setting reads as empty. Blank entries, such as one left by a trailing comma, are
        // skipped rather than rejected.
        foreach (var raw in (text ?? "").Split(','))
        {
            var entry = raw.Trim();
            if (entry.Length == 0) continue;
            // A repeated id keeps the last value: "1001:0.5, 1001:2" gives 1001 a multiplier of 2.
            if (TryParseEntry(entry, out var talentId, out var multiplier)) accepted[talentId] = multiplier;
            else rejected.Add(entry);
        }
        return new ParsedOverrides(accepted, rejected);
    }

    static bool TryParseEntry(string entry, out int talentId, out double multiplier)
    {
        multiplier = 0d;
        var halves = entry.Split(':');
        // An entry needs exactly one colon and a positive integer id.
        if (halves.Length != 2
            || !int.TryParse(halves[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out talentId)
            || talentId <= 0)
        {
            // TryParse may have written a value, so the id is reset to 0 on failure.
            talentId = 0;
            return false;
        }
        // The multiplier must be zero or more and finite. NaN fails the comparison, so it is
        // rejected too.
        return double.TryParse(halves[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out multiplier)
            && multiplier >= 0d
            && !double.IsInfinity(multiplier);
    }
}
