using System;
using System.Collections.Generic;

namespace NewLoopPlus.Core;

/// <summary>
/// The endless-mode loop rewards that are switched on in every mode.
/// </summary>
public static class EndlessRewards
{
    /// <summary>
    /// Only membership is used, so the order of the ids carries no meaning.
    /// </summary>
    static readonly HashSet<int> Unlocked = new HashSet<int>
    {
        4003,
        4014,
        4015,
        4016,
        4017,
        4001,
        4025,
        4026,
        4002,
        4019,
        4020,
        4021,
        4022,
        4023,
        4024,
        4013,
    };

    /// <summary>The talent ids endless unlocks, for patches to look up rather than restating the numbers.</summary>
    public static IReadOnlyCollection<int> Talents => Unlocked;

    public static bool Unlocks(int talentId) => Unlocked.Contains(talentId);

    public const int EarlyDays = 10;
    /// <summary>
    /// The ratio takes health off, down to a floor of MinWaveHp. Multiplier 2 at ratio 0.25 gives
    /// 1.5; at ratio 1 or more it gives 2 × 0.01 = 0.02.
    /// </summary>
    public static float WaveHp(float hpMultiplier, float ratio)
        => hpMultiplier * (float)Math.Max(MinWaveHp, 1d - ratio);

    /// <summary>Most of the trap cost the trap-cost talent removes.</summary>
    public const double MaxTrapCut = 0.9;

    /// <summary>The lowest factor a wave's health is scaled down to.</summary>
    public const double MinWaveHp = 0.01;

    /// <summary>A trap's cost less the fraction the talent removes, rounded half to even.</summary>
    public static int TrapCost(int cost, float ratio)
    {
        // The ratio is clamped to 0–0.9. Cost 15 at ratio 0.5 is 7.5, which rounds to 8. Cost 10
        // at ratio 2 is cut by only 0.9, giving 1.
        var removed = (float)Math.Min(Math.Max(ratio, 0), MaxTrapCut);
        return Math.Max(0, (int)Math.Round(cost * (1 - removed), MidpointRounding.ToEven));
    }

    /// <summary>True for the first ten days.</summary>
    public static bool IsEarlyDay(int day) => day >= 1 && day <= EarlyDays;

    /// <summary>
    /// The day before the current one; day 1 gives 0.
    /// </summary>
    public static int SettledDay(int dayNow) => dayNow - 1;

    /// <summary>The Planning Points for a ratio; nothing when it is zero or below.</summary>
    public static int Points(float ratio) => ratio <= 0 ? 0 : (int)Math.Round(ratio, MidpointRounding.ToEven);

    /// <summary>The Planning Points for each crisis survived between the two counts.</summary>
    public static int CrisisPoints(int survivedBefore, int survivedAfter, float ratio)
    {
        // No new survivals, or a count that went down, pays nothing.
        var survived = survivedAfter - survivedBefore;
        return survived > 0 ? survived * Points(ratio) : 0;
    }
}
