namespace NewLoopPlus.Core;

/// <summary>Everything the talents page and the End Run part of the page send to the mod
/// through messages carrying <see cref="Prefix"/>.</summary>
public abstract record PageCommand
{
    public const string Prefix = "slmod|newloopplus|";
    private const string SaveVerb = "talents|save|";

    /// <summary>
    /// Only the nested records can derive from PageCommand.
    /// </summary>
    private PageCommand() { }

    /// <summary>
    /// A null message is not ours. The comparison is ordinal, so case matters.
    /// </summary>
    public static bool IsOurs(string message) =>
        message is not null && message.StartsWith(Prefix, StringComparison.Ordinal);

    public static PageCommand Parse(string message)
    {
        if (!IsOurs(message)) return new Unknown(message);

        var body = message[Prefix.Length..];

        // Save is checked before the switch because its body carries data. Everything after the
        // verb, even empty text, becomes Json unparsed.
        if (body.StartsWith(SaveVerb, StringComparison.Ordinal))
            return new TalentsSave(body[SaveVerb.Length..]);

        // Only exact bodies match. Extra text or a different case gives Unknown.
        return body switch
        {
            "ask"           => new Ask(),
            "end"           => new End(),
            "ready"         => new Ready(),
            "noscript"      => new NoScript(),
            "talents|load"  => new TalentsLoad(),
            _               => new Unknown(message),
        };
    }

    /// <summary>The talents page asking for its data.</summary>
    public sealed record TalentsLoad : PageCommand;

    /// <summary>The talents page saving the file it carries.</summary>
    public sealed record TalentsSave(string Json) : PageCommand;

    /// <summary>The End Run button being pressed.</summary>
    public sealed record Ask : PageCommand;

    /// <summary>The end of the run being confirmed.</summary>
    public sealed record End : PageCommand;

    /// <summary>The page reporting that its End Run script is running.</summary>
    public sealed record Ready : PageCommand;

    /// <summary>The page reporting that it has lost the mod's script.</summary>
    public sealed record NoScript : PageCommand;

    /// <summary>
    /// Holds the whole incoming message, prefix included.
    /// </summary>
    public sealed record Unknown(string Text) : PageCommand;
}
