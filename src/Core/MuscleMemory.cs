/*
 * Keeps per-skill levels for the six skill ids in Skills. Target scales a last level back toward
 * the skill's start level by a share, and Parse and Format turn a level map into 'skillId=level'
 * text and back.
 */
using System.Globalization;

namespace NewLoopPlus.Core;

public static class MuscleMemory
{
    public static readonly IReadOnlyList<int> Skills = [1, 2, 3, 4, 5, 6];

    /// <summary>
    /// Skills 2 and 3 start at 0 and every other skill at 1.
    /// </summary>
    public static int StartLevel(int skill) => skill is 2 or 3 ? 0 : 1;

    /// <summary>
    /// Share is capped at 1, so the result stays between start and lastLevel; for example skill 1
    /// with lastLevel 11 and share 0.55 gives 1 + floor(10 * 0.55) = 6.
    /// </summary>
    public static int Target(int skill, int lastLevel, double share)
    {
        var start = StartLevel(skill);

        return lastLevel <= start || share <= 0
            ? start
            : start + (int)Math.Floor((lastLevel - start) * Math.Min(1, share));
    }

    /// <summary>Reads a flag value: one 'skillId=level' per line, skills as game ids.</summary>
    public static IReadOnlyDictionary<int, int> Parse(string text)
    {
        var levels = new Dictionary<int, int>();

        foreach (var line in text.Split('\n'))
        {
            // Trim drops a trailing '\r', so CRLF text also parses.
            var parts = line.Trim().Split('=');
            if (parts.Length != 2) continue;

            // Unknown skills and negative or non-numeric levels are skipped, and a repeated skill
            // keeps its last value.
            if (int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var skill) &&
                Skills.Contains(skill) &&
                int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var level) &&
                level >= 0) levels[skill] = level;
        }

        return levels;
    }

    /// <summary>
    /// Skills are written in Skills order, and an empty map yields just "\n".
    /// </summary>
    public static string Format(IReadOnlyDictionary<int, int> levels) =>
        string.Join("\n", Skills.Where(levels.ContainsKey)
                                .Select(skill => $"{skill}={levels[skill].ToString(CultureInfo.InvariantCulture)}")) + "\n";
}
