namespace NewLoopPlus.Core;

/// <summary>一局结算得到的全部信念点去向。三种 SettlementReasonId 的金额口径相同，所以不参与计算。</summary>
public readonly record struct PointsPreview(int Survival, int Crisis, int Record)
{
    /// <summary>夹到 >= 0：货币操作的是 Proto 的 int，过大会回绕成负数，负数显示会让人觉得被扣钱了。</summary>
    public int Total => Math.Max(0, Survival + Crisis + Record);
}

public static class Settlement
{
    // 3 = 米丝特卡 / 叛徒 / 神父，SettlementService.ApplySurvivalSettlement 里定死了 3 阶段一起过。
    private const int SettledStageCount = 3;

    public static PointsPreview Preview(SettleInputs inputs)
    {
        var converted = ConvertedSurvival(inputs);
        // Once faith is settled, the survival part is previewed only when all three stages are
        // recorded. For example, converted 10 with stages 2, 0 and 1 gives 10; with stages 0 and 1, 0.
        if (inputs.IsFaithSettled)
            converted = Math.Max(0, converted - AlreadyConverted(inputs, converted));
        return new PointsPreview(converted, inputs.CrisisPoints, RecordPart(inputs));
    }

    /// <summary>Day.Survival + 三段 SurvivalPoints 加总，× 折算比。</summary>
    private static int ConvertedSurvival(SettleInputs inputs) =>
        (int)Math.Round(inputs.SurvivalPoints * inputs.SurvivalToBelief, MidpointRounding.ToEven);

    private static int AlreadyConverted(SettleInputs inputs, int converted)
    {
        var stages = inputs.SettledStages;
        // The stages are indices, not points. With fewer than three stages recorded, everything
        // counts as already paid, so the survival part becomes 0; with all three, nothing does.
        return stages is null || stages.Count < SettledStageCount ? converted : 0;
    }

    /// <summary>每多活一天多给一份，和折算结算并行，不看 LastDay。</summary>
    private static int RecordPart(SettleInputs inputs)
    {
        var days = inputs.Day - inputs.RecordRewardPaidDay;
        // This is zero unless the paid day is behind the current day. For example, day 7, paid day
        // 5 and reward 20 gives 40.
        return days <= 0 ? 0 : days * inputs.RecordRewardBelief;
    }
}
