using System;

namespace NewLoopPlus.Core;

/// <summary>倍率折算的纯公式,与游戏无关以便离线测试。</summary>
public static class Scaling
{
    /// <summary>
    /// 折算数字型天赋的数值。
    /// </summary>
    /// <param name="value">折算后的值。</param>
    /// <returns>四舍五入到整数的结果;不出现负数。</returns>
    public static int Round(double value) => Math.Max(0, (int)Math.Round(value, MidpointRounding.AwayFromZero));
}
