/*
 * A closed set of field value kinds. AsText renders each kind as a string, with numbers in
 * invariant culture and lists joined by commas.
 */
using System.Globalization;

namespace NewLoopPlus.Core;

/// <summary>一个字段的取值。存档里的存取能力都靠这几种取值成立。</summary>
public abstract record FieldValue
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so these four cases are the
    /// only ones.
    /// </summary>
    private FieldValue() { }

    public sealed record Number(double Value) : FieldValue;
    public sealed record Text(string Value) : FieldValue;
    public sealed record Flag(bool Value) : FieldValue;
    public sealed record Numbers(IReadOnlyList<int> Values) : FieldValue;

    /// <summary>
    /// Numbers [1, 2, 3] gives "1,2,3", and Flag gives "True" or "False" whatever the culture.
    /// </summary>
    public string AsText() => this switch
    {
        Number n => n.Value.ToString(CultureInfo.InvariantCulture),
        Text t => t.Value,
        Flag f => f.Value ? "True" : "False",
        Numbers ns => string.Join(",", ns.Values),
        _ => ""
    };
}
