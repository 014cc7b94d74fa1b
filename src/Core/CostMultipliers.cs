using System;
using System.Collections.Generic;

namespace NewLoopPlus.Core;

/// <summary>
/// 天赋花费的倍率。
///
/// 设计说明:倍率只在启动时读一次,TalentCosts 每秒把它套到游戏天赋行的 LvUpCost 上。
/// </summary>
/// <param name="Overall">总倍率,用于没有单独倍率的天赋。</param>
/// <param name="PerTalent">按天赋 id 的倍率,没有的一律按 <paramref name="Overall"/> 计。</param>
public sealed record CostMultipliers(double Overall, IReadOnlyDictionary<int, double> PerTalent)
{
    /// <summary>没有任何倍率的取值。</summary>
    public static readonly CostMultipliers None = new(1.0, new Dictionary<int, double>());

    /// <summary>是否有任何一份不是 1。</summary>
    public bool ChangesAnything => Overall != 1.0 || PerTalent.Count > 0;

    /// <summary>该天赋的花费(四舍五入到整数)。</summary>
    public int Cost(int talentId, int original)
    {
        // A per-talent entry replaces Overall rather than multiplying it, even when the entry is
        // 1.0.
        var factor = PerTalent.TryGetValue(talentId, out var perTalent) ? perTalent : Overall;
        // A negative factor makes the cost 0. For example, 5 at 0.5 gives 2.5, which rounds to 3.
        return Scaling.Round(original * Math.Max(0, factor));
    }
}
