/*
 * An immutable record applies the point multipliers. Survival, crisis and record each use their
 * own value times Overall, both clamped at zero. The endless start grant uses only its own clamped
 * value. Integer results go through Scaling.Round, which rounds half away from zero and never
 * returns a negative. WithCrisisBonus returns a changed copy and leaves this one as it is.
 */
using System;

namespace NewLoopPlus.Core;

/// <summary>
/// 积分的四份倍率。
///
/// 积分有四个去向:存活天数、危机事件奖励、记录奖励,以及通关后模式的起始积分。
/// 每份有自己的设置项。
/// </summary>
/// <param name="Overall">总倍率,乘在存活、危机、记录三份之上。</param>
/// <param name="Survival">存活天数结算的倍率。</param>
/// <param name="Crisis">危机事件结算的倍率。</param>
/// <param name="Record">记录奖励的倍率。</param>
/// <param name="EndlessStart">起始积分的倍率,不与总倍率相乘。</param>
public sealed record PointsMultipliers(double Overall, double Survival, double Crisis, double Record, double EndlessStart = 1.0)
{
    /// <summary>没有任何倍率的取值。</summary>
    public static readonly PointsMultipliers None = new(1.0, 1.0, 1.0, 1.0);

    /// <summary>是否有任何一份的实际系数不是 1。</summary>
    public bool ChangesAnything =>
        SurvivalFactor != 1.0 || CrisisFactor != 1.0 || RecordFactor != 1.0 || EndlessStartFactor != 1.0;

    /// <summary>
    /// e.g. Overall 2 and Survival 1.5 give 3; a negative value in either gives 0.
    /// </summary>
    private double SurvivalFactor => Factor(Survival);
    private double CrisisFactor => Factor(Crisis);
    private double RecordFactor => Factor(Record);
    /// <summary>
    /// Overall is deliberately not applied here.
    /// </summary>
    private double EndlessStartFactor => Math.Max(0, EndlessStart);

    /// <summary>游戏原本的存活天数结算(倍率为1时应与原版完全一致)。</summary>
    public float SurvivalRate(float original) => (float)(original * SurvivalFactor);

    /// <summary>按记录倍率折算记录奖励;原本为 0 时仍为 0。</summary>
    public int RecordPerDay(int original) => Scaling.Round(original * RecordFactor);

    /// <summary>
    /// 游戏原本发出的危机事件奖励。
    ///
    /// 只折算正值;0 和负值照原样返回。
    /// </summary>
    public int EventReward(int original)
    {
        // Only positive rewards are scaled, because Scaling.Round would turn a negative into 0.
        if (original > 0)
        {
            // e.g. 7 with Crisis 1.5 and Overall 1 gives 10.5, which rounds to 11.
            return Scaling.Round(original * CrisisFactor);
        }
        return original;
    }

    /// <summary>入口一次性给的起始积分(不含危机/记录/存活那些每局累积的来源)。</summary>
    public int EndlessGrant(int original) => Scaling.Round(original * EndlessStartFactor);

    /// <summary>把危机倍率再抬高一定比例的副本。</summary>
    /// <remarks>
    /// 只抬危机倍率,不动总倍率(总倍率也长在另两份上,再抬一遍会影响它们)。
    /// </remarks>
    public PointsMultipliers WithCrisisBonus(double share) =>
        share > 0 ? this with {Crisis = Crisis * (1 + share)} : this;

    /// <summary>
    /// Clamping both values means a negative Overall zeroes the result instead of flipping its
    /// sign.
    /// </summary>
    private double Factor(double part) => Math.Max(0, part) * Math.Max(0, Overall);
}
