using System.Collections.Generic;

namespace NewLoopPlus.Core;

/// <summary>
/// VillageProgress.CalculatePoints 的倍率前输入。
///
/// 把游戏字段快照成这个值再决定,这样离线测试只需要构造记录,不必装配
/// 只在真实游戏里才有的对象。
/// 贴装方把真正的现场数据在 Prefix 里快照进来。
/// </summary>
/// <param name="SurvivalPoints">存活分累计。</param>
/// <param name="SurvivalToBelief">存活分的折算系数。</param>
/// <param name="IsFaithSettled">信仰是否启用。</param>
/// <param name="SettledStages">本局已经奖过的阶段下标。</param>
/// <param name="CrisisPoints">危机事件累计。</param>
/// <param name="Day">当前生存天数。</param>
/// <param name="RecordRewardPaidDay">游戏原本发记录奖励的那一天;<c>-1</c> 表示本局未记录。</param>
/// <param name="RecordRewardBelief">游戏原本发出的记录奖励量;原本不发时为 0。</param>
public sealed record SettleInputs(
    int SurvivalPoints,
    float SurvivalToBelief,
    bool IsFaithSettled,
    IReadOnlyList<int> SettledStages,
    int CrisisPoints,
    int Day,
    int RecordRewardPaidDay,
    int RecordRewardBelief);
