using System;

namespace NewLoopPlus.Core;

/// <summary>
/// 游戏原值与外置值分居两库时,决定下一步压入游戏的值。
/// </summary>
public static class GameCache
{
    /// <summary>
    /// 下一步压入游戏的值。
    ///
    /// 有外置值、游戏原值已缓存且两者不同时压入外置值;否则返回 null。
    /// </summary>
    /// <typeparam name="TValue">折算值类型。</typeparam>
    /// <param name="cached">游戏原值缓存;默认值表示尚未缓存。</param>
    /// <param name="scaled">按当前倍率折算出来的外置值;null 表示没有外置值。</param>
    public static TValue? Next<TValue>(TValue cached, TValue? scaled) where TValue : struct, IEquatable<TValue>
    {
        // A cached value equal to default counts as not cached yet, so nothing is pushed. Nothing
        // is pushed either when the cached and scaled values are already equal.
        if (scaled is not {} value || cached.Equals(default(TValue)) || cached.Equals(value))
        {
            return null;
        }
        return value;
    }
}
