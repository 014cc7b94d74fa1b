using System.Linq;
using System.Text.Json;
using ExiledToolkit.Web;

namespace NewLoopPlus.Core;

/// <summary>
/// Feeds the talent editor page from the running game, and checks the editor's
/// saved file with the same checks the mod reads it with.
///
/// Two independent views: the game's own table in memory, and the file. They can
/// disagree, and the page is sent both.
/// </summary>
public static class TalentsPage
{
    /// <summary>
    /// Inclusive id range of the talents sent in "game". Reward icons are taken from every game
    /// talent, including those outside this range.
    /// </summary>
    public const int FirstTalent = 1000;
    public const int LastTalent = 9999;

    /// <summary>
    /// Comments are skipped and trailing commas are allowed, so a hand-edited file with either
    /// still parses here. Skipped comments are not kept in the document, so a saved file loses
    /// them.
    /// </summary>
    private static readonly System.Text.Json.JsonDocumentOptions Forgiving = new()
    {
        CommentHandling = System.Text.Json.JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    /// <summary>
    /// Script paths start with this; the editor is sent them without it.
    /// </summary>
    private const string ScriptPrefix = "Buff/";

    /// <summary>Reward icons are grouped under this; item icons by their Unity folder.</summary>
    private const string RewardIcons = "rewards";

    /// <summary>
    /// The page's single input: the script call that hands it the game's
    /// talents, scripts, icons, the file and every known problem.
    /// </summary>
    public static string DataCall(
        IReadOnlyList<GameTalent> game,
        IEnumerable<string> scripts,
        IEnumerable<GameIcon> items,
        string fileText,
        IReadOnlyList<string> startProblems,
        bool windPower = false)
    {
        // A file that could not be read gives this single problem instead of being parsed.
        IReadOnlyList<string> fileProblems = fileText is null
            ? ["the talents file could not be read"]
            : TalentFile.Parse(fileText).Problems;

        // File problems come first, then start-up problems. Distinct keeps one copy of a problem
        // reported by both.
        var problems = fileProblems.Concat(startProblems).Distinct().ToList();
        // The && guard makes the call do nothing when the page has not defined its handler yet,
        // instead of throwing.
        return "window.__slnlpTalents&&window.__slnlpTalents.data(" + Json(w =>
            WriteData(w, game, scripts, items, fileText, problems, windPower)) + ")";
    }

    public static string SavedCall(bool isSaved, string message) =>
        "window.__slnlpTalents&&window.__slnlpTalents.saved(" +
        (isSaved ? "true" : "false") + "," + JsText.Literal(message) + ")";

    /// <summary>
    /// What a Save press writes: the parsed file, normalised and re-indented.
    /// Refused unless it passes the SAME TalentFile checks the game reads it with.
    /// </summary>
    public static SaveCheck CheckSave(string json)
    {
        var problems = TalentFile.Parse(json).Problems;
        // Refused before any rewriting, so a file with problems is never normalised or written.
        if (problems.Count > 0)
        {
            return new SaveCheck.Refused(problems);
        }

        using JsonDocument document = JsonDocument.Parse(json, Forgiving);
        using var stream = new MemoryStream();

        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions
        {
            Indented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        }))
        {
            // The inner using disposes and flushes the writer before the stream is read; reading
            // the stream earlier could miss buffered bytes.
            document.RootElement.WriteTo(writer);
        }

        return new SaveCheck.Write(System.Text.Encoding.UTF8.GetString(stream.ToArray()) + Environment.NewLine);
    }

    /// <summary>
    /// Strips every leading "../" from an icon path, so it is relative to the
    /// served root.
    /// </summary>
    public static string FromRoot(string webIcon)
    {
        var result = webIcon;
        // Only leading segments are stripped: "../../images/a.png" becomes "images/a.png", while
        // "images/../a.png" is unchanged.
        while (result.StartsWith("../", StringComparison.Ordinal))
        {
            result = result[3..];
        }

        return result;
    }

    private static void WriteData(
        Utf8JsonWriter writer,
        IReadOnlyList<GameTalent> game,
        IEnumerable<string> scripts,
        IEnumerable<GameIcon> items,
        string fileText,
        IReadOnlyList<string> problems,
        bool windPower)
    {
        writer.WriteStartObject();

        writer.WriteBoolean("windPower", windPower);

        writer.WriteStartArray("game");
        // Ids outside FirstTalent..LastTalent are not sent; the rest go in ascending id order.
        foreach (GameTalent talent in game
            .Where(t => t.Id is >= FirstTalent and <= LastTalent)
            .OrderBy(t => t.Id))
        {
            WriteTalent(writer, talent);
        }

        writer.WriteEndArray();

        writer.WriteStartArray("scripts");
        // Prefixes are removed before Distinct, so "Buff/x" and "x" become one entry "x".
        foreach (string script in scripts.Select(Unprefixed).Distinct().OrderBy(s => s, StringComparer.Ordinal))
        {
            writer.WriteStringValue(script);
        }

        writer.WriteEndArray();

        writer.WriteStartArray("icons");
        foreach ((string group, GameIcon icon) in IconChoices(game, items))
        {
            WriteIcon(writer, group, icon);
        }

        writer.WriteEndArray();

        // The raw file, or null when it does not parse.
        writer.WritePropertyName("file");
        WriteFile(writer, fileText);

        writer.WriteStartArray("problems");
        foreach (string problem in problems)
        {
            writer.WriteStringValue(problem);
        }

        writer.WriteEndArray();

        writer.WriteEndObject();
    }

    /// <summary>
    /// Reward icons (grouped under "rewards") followed by item icons by their
    /// Unity folder. Deduped by path, and icons without a path are skipped.
    /// </summary>
    private static IEnumerable<(string Group, GameIcon Icon)> IconChoices(
        IReadOnlyList<GameTalent> game, IEnumerable<GameIcon> items)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        IEnumerable<(string, GameIcon)> rewards = game
            .OrderBy(t => t.Id)
            .Select(t => (RewardIcons, new GameIcon(FromRoot(t.WebIcon), t.Icon)));
        // OrderBy is stable, so icons within one folder keep their input order.
        IOrderedEnumerable<(string Group, GameIcon)> itemIcons = items
            .Select(item => new GameIcon(FromRoot(item.WebIcon), item.Icon))
            .Select(icon => (Group: Folder(icon.WebIcon), icon))
            .OrderBy(choice => choice.Group, StringComparer.Ordinal);

        foreach ((string group, GameIcon icon) in rewards.Concat(itemIcons))
        {
            // Empty paths are skipped. The first path seen wins, so an item icon that shares a
            // reward's path stays under "rewards".
            if (icon.WebIcon.Length > 0 && seen.Add(icon.WebIcon))
            {
                yield return (group, icon);
            }
        }
    }

    private static string Folder(string fromRoot)
    {
        // images/ui/cardIcon/gunIcon/gunIcon.png -> gunIcon
        var parts = fromRoot.Split('/');
        // A path with fewer than three segments, such as "a/b.png", gets the empty group.
        return parts.Length >= 3 ? parts[^2] : "";
    }

    private static void WriteIcon(Utf8JsonWriter writer, string group, GameIcon icon)
    {
        writer.WriteStartObject();
        writer.WriteString("icon", icon.WebIcon);
        writer.WriteString("unityIcon", icon.Icon);
        writer.WriteString("group", group);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The file the user is editing, as parsed JSON. When it does not parse,
    /// `null` is written and the page shows the file's own problems.
    /// </summary>
    private static void WriteFile(Utf8JsonWriter writer, string? fileText)
    {
        // Parse throws before anything is written, so the writer is never left with half a value.
        // Null text is parsed as empty input, which fails and also writes null.
        try
        {
            using JsonDocument document = JsonDocument.Parse(fileText ?? "", Forgiving);
            document.RootElement.WriteTo(writer);
        }
        catch (System.Text.Json.JsonException)
        {
            writer.WriteNullValue();
        }
    }

    private static void WriteTalent(Utf8JsonWriter writer, GameTalent talent)
    {
        writer.WriteStartObject();
        writer.WriteNumber("id", talent.Id);
        writer.WriteNumber("type", talent.Type);
        writer.WriteNumber("endless", talent.Endless);
        writer.WriteNumber("available", talent.Available);
        writer.WriteNumber("show", talent.Show);
        writer.WriteString("icon", FromRoot(talent.WebIcon));
        writer.WriteString("unityIcon", talent.Icon);
        WriteText(writer, "name", talent.Name);
        WriteText(writer, "levelText", talent.LevelText);

        writer.WriteStartArray("levels");
        foreach (GameLevel level in talent.Levels.OrderBy(l => l.Lv))
        {
            WriteLevel(writer, level);
        }

        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    private static string Unprefixed(string script) =>
        script.StartsWith(ScriptPrefix, StringComparison.Ordinal)
            ? script[ScriptPrefix.Length..]
            : script;

    private static void WriteLevel(Utf8JsonWriter writer, GameLevel level)
    {
        writer.WriteStartObject();
        writer.WriteNumber("cost", level.Cost);
        writer.WriteNumber("buff", level.Buff);
        WriteText(writer, "desc", level.Description);
        // The editor is sent the script without its prefix.
        writer.WriteString("script", Unprefixed(level.Script));

        writer.WriteStartObject("values");
        // ID and ConfigName are never sent as editable values.
        foreach (FieldSet field in level.Values.Where(f => f.Field is not ("ID" or "ConfigName")))
        {
            WriteValue(writer, field);
        }

        writer.WriteEndObject();
        writer.WriteEndObject();
    }

    private static void WriteValue(Utf8JsonWriter writer, FieldSet field)
    {
        // Zero numbers, empty or null text, and false flags are left out. The page must read a
        // missing field as its default.
        switch (field.Value)
        {
            case FieldValue.Number number when number.Value != 0:
                writer.WriteNumber(field.Field, number.Value);
                break;
            case FieldValue.Text text when text.Value is { Length: > 0 }:
                writer.WriteString(field.Field, text.Value);
                break;
            case FieldValue.Flag flag when flag.Value:
                writer.WriteBoolean(field.Field, true);
                break;
            default:
                break;
        }
    }

    private static void WriteText(Utf8JsonWriter writer, string name, LocalText text)
    {
        writer.WriteStartObject(name);
        writer.WriteString("en", text.En);
        writer.WriteString("zh", text.Zh);
        writer.WriteEndObject();
    }

    private static string Json(Action<Utf8JsonWriter> write)
    {
        using var stream = new MemoryStream();
        // Disposed before the stream is read, for the same reason as in CheckSave.
        using (var writer = new Utf8JsonWriter(stream))
        {
            write(writer);
        }

        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }
}
