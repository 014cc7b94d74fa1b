/*
 * A per-key cache keeps the game's original value and the scaled value written back. When the
 * field is read again, the cache recognises its own earlier write and does not scale it a second
 * time. Each read goes through Next, which returns the value to write or null. After the
 * multipliers change, Rescale recomputes every entry and keeps the previous write as Replaced
 * until Next sees the field again.
 */
using System;
using System.Collections.Generic;

namespace NewLoopPlus.Core;

/// <summary>
/// 应用了倍率后的值,以及它对应的"游戏原值"。
///
/// 游戏本身会从我们折算出来的值继续累加。把"我们写过什么"按值记下来
/// (<see cref="Next"/>),折算才不会把自己写过的值当成游戏原值(否则倍率会复利)。
/// </summary>
/// <typeparam name="TKey">条目键类型。</typeparam>
/// <typeparam name="TValue">值类型。</typeparam>
public sealed class ScaledValues<TKey, TValue> where TValue : struct, IEquatable<TValue>
{
    /// <summary>
    /// Always called with the stored original, never with a value this cache wrote.
    /// </summary>
    private readonly Func<TKey, TValue, TValue> _scale;

    /// <summary>
    /// Entries are only ever added, by Next; nothing removes them.
    /// </summary>
    private readonly Dictionary<TKey, Known> _known = new();

    /// <summary>初始化折算表。</summary>
    /// <param name="scale">依照键和原值算出折算值的函数。</param>
    public ScaledValues(Func<TKey, TValue, TValue> scale) => _scale = scale;

    /// <summary>
    /// 给字段的当前值 <paramref name="current"/> 套上倍率;当前值是我们写过的折算值时沿用已登记的原值。
    /// </summary>
    /// <returns>要写回的折算值;折算值等于当前值时返回 null。</returns>
    public TValue? Next(TKey key, TValue current)
    {
        // An unseen key, or a current value the game changed, becomes the new original, e.g.
        // original 10 at ×2 writes 20; a later read of 20 keeps 10, but a read of 25 starts over
        // with 25 and writes 50.
        if (!_known.TryGetValue(key, out var last) || !last.IsOurs(current))
        {
            last = new Known(current, _scale(key, current), Replaced: null);
        }
        // Once Next has seen the field, only the current Scaled still counts as ours.
        _known[key] = last with {Replaced = null};
        // Null when there is nothing to write, e.g. a factor of 1 or a field already holding the
        // scaled value.
        return last.Scaled.Equals(current) ? null : last.Scaled;
    }

    /// <summary>
    /// 把缓存里登记的全部条目按当前倍率重新折算;
    /// 被替掉的折算值记下来,以便 <see cref="Next"/> 仍能认出它是我们写过的。
    /// </summary>
    public void Rescale()
    {
        // The keys are copied because entries are reassigned inside the loop.
        foreach (var key in new List<TKey>(_known.Keys))
        {
            var last = _known[key];
            var scaled = _scale(key, last.Original);
            if (!scaled.Equals(last.Scaled))
            {
                // ?? keeps the oldest unseen write, e.g. 20 rescaled to 30 and then to 40 keeps
                // Replaced at 20, which the field still holds.
                _known[key] = last with {Scaled = scaled, Replaced = last.Replaced ?? last.Scaled};
            }
        }
    }

    /// <summary>当前折算值;未登记返回 null。</summary>
    public TValue? Scaled(TKey key) => _known.TryGetValue(key, out var entry) ? entry.Scaled : null;

    /// <summary>游戏原值;未登记返回 null。</summary>
    public TValue? Original(TKey key) => _known.TryGetValue(key, out var entry) ? entry.Original : null;

    /// <summary>该条目当前是否被倍率改动过。</summary>
    public bool IsChanged(TKey key) =>
        _known.TryGetValue(key, out var entry) && !entry.Scaled.Equals(entry.Original);

    /// <summary>一个条目的折算缓存。</summary>
    /// <param name="Original">游戏原值。</param>
    /// <param name="Scaled">折算值。</param>
    /// <param name="Replaced">改倍率重新折算时替掉的折算值。</param>
    private readonly record struct Known(TValue Original, TValue Scaled, TValue? Replaced)
    {
        /// <summary>字段的当前值是不是我们写过的。</summary>
        public bool IsOurs(TValue current) =>
            Scaled.Equals(current) || (Replaced is {} replaced && replaced.Equals(current));
    }
}
