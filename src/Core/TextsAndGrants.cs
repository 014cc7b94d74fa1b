using System.Collections.Generic;

namespace NewLoopPlus.Core;

/// <summary>
/// Immutable text key with English and Chinese wording; records compare by value.
/// </summary>
public sealed record TextEntry(string Key, string En, string Zh);

/// <summary>
/// A talent's grant for one effect: the effect key, the talent's own id and the field groups
/// per tier (outer = tier index).
/// </summary>
public sealed record NlpGrant(
    string Effect,
    int TalentId,
    IReadOnlyList<IReadOnlyList<FieldSet>> Levels);
