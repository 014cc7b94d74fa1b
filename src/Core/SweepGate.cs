/*
 * Remembers the last sweep's table, its row count and a sample of the changed rows. Swept stores
 * these, IsDue compares against them, and Forget forces the next sweep.
 */
namespace NewLoopPlus.Core;

/// <summary>
/// 记住上次扫过什么，下次只在变过时才扫。
/// 变过指：换了一张表、行数变了，或记下的几行不再是上次写下的值。
/// </summary>
public sealed class SweepGate<TKey, TValue> where TValue : struct, IEquatable<TValue>
{
    public const int WatchCount = 8;

    /// <summary>
    /// Null means no sweep is recorded, so the comparison in IsDue is true.
    /// </summary>
    private (long Table, int Count)? _swept;
    /// <summary>
    /// A watched row whose read returns null counts as changed.
    /// </summary>
    private IReadOnlyList<(TKey Key, TValue Value)> _watched = Array.Empty<(TKey, TValue)>();

    /// <param name="read">按键取当前值，读不到返回 null。</param>
    public bool IsDue(long table, int count, Func<TKey, TValue?> read) =>
        _swept != (table, count)
        || _watched.Any(row => read(row.Key) is not { } value || !value.Equals(row.Value));

    /// <summary>
    /// 把这次扫完后与游戏原值不同的行交给它，它记下其中至多 WatchCount 行。
    /// 这些行此后被游戏改回，下次扫会补回来。
    /// </summary>
    public void Swept(long table, int count, IEnumerable<(TKey Key, TValue Value)> changed)
    {
        // Turned into a list once, so counting and indexing do not enumerate the sequence again.
        var rows = changed.ToList();
        _swept = (table, count);
        // Takes evenly spaced rows, including the first and the last; with 15 rows the indices are
        // 0, 2, 4, 6, 8, 10, 12 and 14.
        _watched = rows.Count <= WatchCount
            ? rows
            : Enumerable.Range(0, WatchCount).Select(i => rows[i * (rows.Count - 1) / (WatchCount - 1)]).ToList();
    }

    /// <summary>忘掉上次扫过什么，下次 IsDue 一定为真。</summary>
    public void Forget() => _swept = null;
}
