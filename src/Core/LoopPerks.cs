using System;
using System.Collections.Generic;
using System.Linq;

namespace NewLoopPlus.Core;

/// <summary>
/// The loop-reward rules, kept apart from the game so they can be tested.
/// </summary>
public static class LoopPerks
{
    /// <summary>The most interest one payment can give.</summary>
    public const int InterestMax = 100000;

    /// <summary>Kept points at the rate, rounded away from zero and capped at <see cref="InterestMax"/>.</summary>
    public static int Interest(int pointsKept, double rate)
        => pointsKept <= 0 || rate <= 0 ? 0 : (int)Math.Min(InterestMax, Math.Round(pointsKept * rate, MidpointRounding.AwayFromZero));

    /// <summary>What is missing up to the floor, or 0 when the floor has been reached.</summary>
    /// <param name="settledTotal">The character's own settled Planning Points, not the session's running total.</param>
    public static int SafetyNet(int settledTotal, double floor)
        => Math.Max(0, (int)Math.Round(floor) - Math.Max(0, settledTotal));

    /// <summary>
    /// True when a death is turned away: a lead character that is alive, the game still going on,
    /// vitality at zero or below, and uses left.
    /// </summary>
    public static bool TurnsDeathAway(bool isLeader, bool isAlreadyDead, bool isGameOver, double vitality, double usesPerRun, int usesSpent)
        => isLeader && !isAlreadyDead && !isGameOver && vitality <= 0 && usesSpent < (int)Math.Round(usesPerRun);

    /// <summary>
    /// Vitality to put a character at after a death is turned away: the rounded value, at least 1.
    /// </summary>
    public static float VitalityAfterSecondWind(double vitality) => (float)Math.Max(1, Math.Round(vitality));

    /// <summary>
    /// Copies of an item kept when it is gained: one more when the roll is under the chance, except for
    /// ground loot.
    /// </summary>
    public static int LuckyCopies(int copies, bool isGroundLoot, double chance, double roll)
        => !isGroundLoot && copies > 0 && roll < chance ? copies + 1 : copies;

    /// <summary>
    /// The material slot a click picks, or null when the click does not pay - no materials, or a roll
    /// at or above the chance. The pick is clamped to the last slot.
    /// </summary>
    public static int? TinkererPick(int materials, double chance, double roll, double pickRoll)
        => materials <= 0 || roll >= chance ? null : Math.Min(materials - 1, Math.Max(0, (int)(pickRoll * materials)));

    /// <summary>
    /// The trade point unlock tags not held yet, in loop order, up to the rounded count.
    /// </summary>
    public static IReadOnlyList<string> ScoutedTags(IEnumerable<(int Loop, string? PointTag)> points, Func<string, bool> isHeld, double count)
        => points.Where(p => p.PointTag is { } tag && tag.StartsWith("TradePointUnlock_", StringComparison.Ordinal))
            .OrderBy(p => p.Loop).Select(p => p.PointTag!).Distinct().Where(tag => !isHeld(tag)).Take(Math.Max(0, (int)Math.Round(count))).ToList();
}
