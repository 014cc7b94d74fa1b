/*
 * Pure arithmetic that turns a game value plus a perk amount into the value the game should see,
 * with no game state and no shared state, so calls can happen in any order. Each perk amount is
 * rounded and clamped at zero first, and each share-based cut is capped at 0.9. When the perk adds
 * nothing, the game value comes back unchanged.
 */
using System;

namespace NewLoopPlus.Core;

/// <summary>
/// 天赋奖励的计算,不跟游戏状态打交道。
///
/// 每个只需要"原值 + 天赋加成"的天赋,都在这里算好新值;IL 补丁只负责把结果换给游戏看。
/// </summary>
public static class PerkSettings
{
    /// <summary>缩短之后的最短时长(秒)。</summary>
    public const int ShortestTripSeconds = 60;

    /// <summary>无人机往返按占比缩短的上限。</summary>
    public const double MaxDroneCut = 0.9;

    /// <summary>载具减价的上限。</summary>
    public const double MaxVehicleDiscount = 0.9;

    /// <summary>走地图省多少的上限。</summary>
    public const double MaxTravelCut = 0.9;

    /// <summary>手机贷款词条能提前到几级。</summary>
    public const int PhoneLoanLevels = 3;

    /// <summary>
    /// 缩短后的旅途时长:先缩短,再按占比打折,再兜最短值。
    ///
    /// 两份缩减叠加;旅途被打折至多 90%。两者都为 0 时原样返回,不必搀一道数学。
    /// </summary>
    public static int TripSeconds(int gameSeconds, double cutSeconds, double share = 0)
    {
        // Math.Round here uses the default to-even rounding at .5, unlike VehiclePrice; a negative
        // cut counts as none.
        int cut = Math.Max(0, (int)Math.Round(cutSeconds));
        // The share is clamped into [0, MaxDroneCut].
        double reduction = Math.Min(Math.Max(share, 0), MaxDroneCut);
        if (cut <= 0 && reduction <= 0) return gameSeconds;
        // Trips already at or under the 60-second floor are never shortened.
        if (gameSeconds <= ShortestTripSeconds) return gameSeconds;
        // The fixed cut applies before the share, e.g. 300s with cut 30 and share 0.5 gives
        // (300-30)*0.5 = 135; 100s with the same perks gives 35, raised to 60.
        return Math.Max(ShortestTripSeconds, (int)Math.Round((gameSeconds - cut) * (1.0 - reduction)));
    }

    /// <summary>烹饪系数:原值 + 天赋。</summary>
    public static int CookingBonus(int gameBonus, double added) =>
        gameBonus + Math.Max(0, (int)Math.Round(added));

    /// <summary>多方法烹饪:把汤的等级降下若干级,下限为 1。</summary>
    public static float MultiPotLevel(float gameLevel, double levelsSooner)
    {
        int shift = (int)Math.Round(levelsSooner);
        // A non-positive shift, or a level already at or under 1, is returned untouched.
        if (shift <= 0 || gameLevel <= 1) return gameLevel;
        // e.g. level 5 with shift 2 gives 3, and level 2 with shift 3 gives 1.
        return Math.Max(1, gameLevel - shift);
    }

    /// <summary>原料菜篮里一格给的熟练度:原值 + 天赋。</summary>
    public static int AffinityPerBasket(int gameAffinity, double added) =>
        gameAffinity + Math.Max(0, (int)Math.Round(added));

    /// <summary>
    /// 载具减价:方向盘的定价。
    ///
    /// 减价至多 <see cref="MaxVehicleDiscount"/>,结果至少为 1;原价不高于 1 时不减。
    /// </summary>
    public static int VehiclePrice(int gamePrice, double discount)
    {
        double reduction = Math.Min(Math.Max(discount, 0), MaxVehicleDiscount);
        // Prices of 1 or less are left alone, so the floor of 1 below never raises a price.
        if (reduction <= 0 || gamePrice <= 1) return gamePrice;
        // Rounds half away from zero, e.g. 15 at 0.5 discount gives 7.5, which becomes 8; 5 at 0.9
        // gives 0.5, which becomes 1.
        return Math.Max(1, (int)Math.Round(gamePrice * (1 - reduction),
            MidpointRounding.AwayFromZero));
    }

    /// <summary>旅途系数:地图读出来的那份,再按"走地图"的比例砍掉,至多 <see cref="MaxTravelCut"/>。</summary>
    public static float TravelCoeff(float gameCoeff, double cut)
    {
        double reduction = Math.Min(Math.Max(cut, 0), MaxTravelCut);
        if (reduction <= 0) return gameCoeff;
        // Stays a float with no floor, e.g. 2.0 at cut 0.25 gives 1.5.
        return (float)(gameCoeff * (1 - reduction));
    }

    /// <summary>己方追踪:原值 + 天赋。</summary>
    public static int ExposureBonus(int gameBonus, double added) =>
        gameBonus + Math.Max(0, (int)Math.Round(added));

    /// <summary>
    /// 已有等级超过 <see cref="PhoneLoanLevels"/> 时,把 1 到 <see cref="PhoneLoanLevels"/> 的选项顺延到更高的等级。
    /// </summary>
    public static int LoanLevel(int choice, int ownedLevel)
    {
        // Owned levels up to 3 and choices outside 1..3 pass through unchanged.
        if (ownedLevel <= PhoneLoanLevels || choice < 1 || choice > PhoneLoanLevels)
            return choice;
        // Maps choices 1..3 onto the top three levels ending at ownedLevel, e.g. owned 5 turns
        // choice 1 into 3 and choice 3 into 5.
        return choice + ownedLevel - PhoneLoanLevels;
    }
}
