/*
 * Picks a door/window buff from an ordered rule list, using a caller-supplied test for whether the
 * owner has each rule's talent buff.
 */
using System.Collections.Generic;

namespace NewLoopPlus.Core;

/// <summary>
/// 天赋联动的决策:取最后一条命中的规则。
///
/// 把规则交给调用方(而不是从游戏读表)是为了让这个决策可以脱离游戏被测试。
/// </summary>
public static class Reinforcement
{
    /// <summary>
    /// 取要换入的门窗 buff:列表中最后一条命中规则的门窗 buff。没有命中时返回 <c>null</c>。
    /// </summary>
    public static int? Pick(IReadOnlyList<ReinforceRule> rules, System.Func<int, bool> ownerHas)
    {
        // Walks backwards so the last matching rule wins, and stops at the first hit.
        for (int i = rules.Count - 1; i >= 0; i--)
        {
            if (ownerHas(rules[i].TalentBuff)) return rules[i].DoorWindowBuff;
        }
        // Returned for an empty list or when no rule matches.
        return null;
    }
}
