using System.Globalization;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// Reads and writes a config row's values by the names the talents file uses: the row's public
// properties that can be read and written, leaving out IL2CPP's backing fields.
internal static class RowFields
{
    private const string BackingField = "_k__BackingField";

    /// <summary>Copies every value of <paramref name="from"/> onto <paramref name="to"/>, a row of the same table.</summary>
    public static void CopyAll(object from, object to)
    {
        foreach (PropertyInfo property in Values(from.GetType()))
        {
            property.SetValue(to, property.GetValue(from));
        }
    }

    /// <summary>Sets one value, named in any case. Returns a one-line problem, or null when it was set.</summary>
    public static string? Set(object row, string field, FieldValue value)
    {
        PropertyInfo? property = Values(row.GetType())
            .FirstOrDefault(p => string.Equals(p.Name, field, StringComparison.OrdinalIgnoreCase));
        if (property is null)
        {
            return $"there is no field {field}";
        }

        // For example, 2.5 can't go into a whole-number field, and a text can't go into a number.
        object? converted = Convert(value, property.PropertyType);
        if (converted is null)
        {
            return $"{property.Name} can't be {value.AsText()}";
        }

        property.SetValue(row, converted);
        return null;
    }

    /// <summary>Every value of a row that reads as a FieldValue.</summary>
    public static List<FieldSet> ReadAll(object row) =>
        Values(row.GetType())
            .Select(property => (property.Name, Value: ValueOf(property.GetValue(row))))
            .Where(read => read.Value is not null)
            .Select(read => new FieldSet(read.Name, read.Value!))
            .ToList();

    /// <summary>A row's value as a FieldValue; null for a kind of value the file has no form for.</summary>
    public static FieldValue? ValueOf(object? value) => value switch
    {
        string text => new FieldValue.Text(text),
        bool flag => new FieldValue.Flag(flag),
        // A float goes through its shortest text, so 0.15f reads as 0.15 rather than 0.150000006.
        float single => new FieldValue.Number(double.Parse(single.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)),
        int or long or short or double => new FieldValue.Number(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)),
        Il2CppStructArray<int> array => new FieldValue.Numbers(Enumerable.Range(0, array.Length).Select(i => array[i]).ToList()),
        Il2CppSystem.Collections.Generic.List<int> list => new FieldValue.Numbers(list.ToList()),
        _ => null,
    };

    private static IEnumerable<PropertyInfo> Values(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.Name.EndsWith(BackingField, StringComparison.Ordinal));

    private static object? Convert(FieldValue value, Type type) => value switch
    {
        FieldValue.Text text when type == typeof(string) => text.Value,
        FieldValue.Flag flag when type == typeof(bool) => flag.Value,
        FieldValue.Number number when type == typeof(int) && IsWhole(number.Value, int.MinValue, int.MaxValue) => (int)number.Value,
        FieldValue.Number number when type == typeof(long) && IsWhole(number.Value, long.MinValue, long.MaxValue) => (long)number.Value,
        FieldValue.Number number when type == typeof(float) => (float)number.Value,
        FieldValue.Number number when type == typeof(double) => number.Value,
        FieldValue.Numbers numbers when type == typeof(Il2CppStructArray<int>) => new Il2CppStructArray<int>(numbers.Values.ToArray()),
        FieldValue.Numbers numbers when type == typeof(Il2CppSystem.Collections.Generic.List<int>) => new Il2CppSystem.Collections.Generic.List<int>(numbers.Values),
        _ => null,
    };

    private static bool IsWhole(double value, double min, double max) => value == Math.Floor(value) && value >= min && value <= max;
}
