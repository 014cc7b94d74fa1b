namespace NewLoopPlus.Core;

/// <summary>
/// 记住上次扫过什么，下次只在变过时才扫。
/// 记在类上、商城块反复进出也一样只记一份，和界面之外的状态区分开，测试才够得着。
/// 赢率块不用这个：它要的是比每帧严格少的频度，记”上次”会把”每帧”原样留下。
/// </summary>
public sealed class SweepGate<TKey, TValue> where TValue : struct, IEquatable<TValue>
{
    public const int WatchCount = 8;

    /// <summary>
    /// Null means nothing has been swept yet, so the first IsDue is always true.
    /// </summary>
    private (long Table, int Count)? _swept;
    private IReadOnlyList<(TKey Key, TValue Value)> _watched = Array.Empty<(TKey, TValue)>();

    /// <param name="read">按键取当前值，读不到返回 null。</param>
    public bool IsDue(long table, int count, Func<TKey, TValue?> read) =>
        _swept != (table, count)
        || _watched.Any(row => read(row.Key) is not { } value || !value.Equals(row.Value));

    /// <summary>
    /// 把剔除后的最终列表交给它，Harmony 的 prefix 拿不到这份列表，得从外面传进来。
    /// 被剔除的人此后再改称号，下次扫会补回来。
    /// </summary>
    public void Swept(long table, int count, IEnumerable<(TKey Key, TValue Value)> changed)
    {
        var rows = changed.ToList();
        _swept = (table, count);
        // Beyond eight rows, it keeps eight evenly spaced rows including the first and last. For
        // example, 15 rows give indices 0, 2, 4 and so on up to 14.
        _watched = rows.Count <= WatchCount
            ? rows
            : Enumerable.Range(0, WatchCount).Select(i => rows[i * (rows.Count - 1) / (WatchCount - 1)]).ToList();
    }

    /// <summary>排序变了表没换，得显式弃，否则插回去的那个人永远不会显示。</summary>
    public void Forget() => _swept = null;
}
