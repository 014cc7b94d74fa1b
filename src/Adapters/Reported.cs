using ExiledToolkit;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// What the mod reports of the rows it adds, sets and scales, handed to the toolkit's claims
// under the mod's Guid so other mods can see what it changed.
internal static class Reported
{
    public static void Added(string table, int id) => Claims.Added(Plugin.Guid, table, id);

    public static void Set(string table, int id, FieldSet field) =>
        Claims.Wrote(Plugin.Guid, table, id, field.Field, field.Value.AsText());

    /// <summary>The value a key of <paramref name="values"/> is now scaled to.</summary>
    public static void Scaled<TKey, TValue>(ScaledValues<TKey, TValue> values, TKey key, string table, object id, string field)
        where TValue : struct, IEquatable<TValue> =>
        Claims.Wrote(Plugin.Guid, table, id, field, RowFields.ValueOf(values.Scaled(key))?.AsText() ?? "");
}
