using System.Collections.Generic;

namespace NewLoopPlus.Core;

/// <summary>
/// The Mental Toughness idea's memory of which buffs a multi-use bump applied to.
/// </summary>
/// <remarks>Plain state for the game patches it feeds, kept here so the rule is one place and
/// testable off the game.</remarks>
public sealed class MultiUseBuffs
{
    /// <summary>
    /// A set, so adding the same buff twice keeps one entry.
    /// </summary>
    readonly HashSet<int> _ids = new();

    public void Clear() => _ids.Clear();

    /// <summary>Remembers a buff this character now has its uses increased on.</summary>
    public void Add(int buffId) => _ids.Add(buffId);

    /// <summary>How many buffs are remembered.</summary>
    public int Count => _ids.Count;

    /// <summary>How many uses a remembered buff has left, or null when it is done, none were spent yet,
    /// or it was never remembered.</summary>
    public int? UsesLeft(int buffId, int uses, int spent)
    {
        // Unremembered buffs and buffs with nothing spent give null. So does a buff with no uses
        // left or with more spent than its uses.
        if (!_ids.Contains(buffId) || spent <= 0) return null;
        var left = uses - spent;
        return left > 0 ? left : null;
    }
}
