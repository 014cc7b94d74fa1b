// Stand-in for ExiledToolkit, the shared library the game's mods are built on. It can't be had
// here, so this is a small working replacement written from the mod's calls: a log, live
// settings, claims on the game's tables, the game's singletons and language, hooks through Harmony,
// texts in two languages, and the game's web UI (its page messages and the scripts run in it).
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace ExiledToolkit
{
    /// <summary>A mod's log: each line goes to BepInEx's log and to the mod's own file in the BepInEx folder.</summary>
    public sealed class ModLog(ManualLogSource source, string fileName)
    {
        public string FilePath { get; } = Path.Combine(Paths.BepInExRootPath, fileName);

        public void Write(string line)
        {
            source.LogInfo(line);
            File.AppendAllText(FilePath, $"[{DateTime.Now:HH:mm:ss}] {line}{Environment.NewLine}");
        }
    }

    /// <summary>Settings that take effect while the game runs.</summary>
    public static class LiveSettings
    {
        /// <summary>Hands the entry's value to <paramref name="use"/> now and on every change.</summary>
        public static void Watch<T>(ConfigEntry<T> entry, Action<T> use) where T : notnull
        {
            use(entry.Value);
            entry.SettingChanged += (_, _) => use(entry.Value);
        }

        /// <summary>Calls <paramref name="use"/> now and on every change of any of the entries.</summary>
        public static void Watch(Action use, params ConfigEntryBase[] entries)
        {
            use();
            foreach (var entry in entries) entry.SettingChanged += (_, _) => use();
        }
    }

    /// <summary>What each mod wrote into the game's tables, so mods can see each other's changes.</summary>
    public static class Claims
    {
        public sealed record Claim(string Owner, string Table, string Id, string Field, string Value);

        private static readonly List<Claim> Made = [];

        public static IReadOnlyList<Claim> All => Made;

        public static void Wrote(string owner, string table, object id, string field, object value) =>
            Made.Add(new(owner, table, Text(id), field, Text(value)));

        public static void Added(string owner, string table, object id) =>
            Made.Add(new(owner, table, Text(id), "", "added"));

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }
}

namespace ExiledToolkit.Game
{
    /// <summary>The game's live single instances, such as its config tables and the running battle.</summary>
    public static class GameSingleton
    {
        private static readonly Dictionary<Type, object> Live = [];

        /// <summary>The game's live instance, or null when there is none.</summary>
        public static T? Existing<T>() where T : class => Live.TryGetValue(typeof(T), out var found) ? (T)found : null;

        /// <summary>Called by the game as an instance comes and goes.</summary>
        public static void Set<T>(T? instance) where T : class
        {
            if (instance is null) Live.Remove(typeof(T));
            else Live[typeof(T)] = instance;
        }
    }

    /// <summary>The language the game shows.</summary>
    public static class GameLanguage
    {
        public static bool Chinese { get; set; }

        public static bool IsChinese() => Chinese;
    }

    /// <summary>Hooks a mod's methods into the game's through Harmony, and reports what failed.</summary>
    public sealed class PatchKit(Harmony harmony, Action<string> log, int reportsPerFailure)
    {
        private readonly Dictionary<string, int> _reported = [];

        /// <summary>
        /// Hooks the <paramref name="owner"/>'s methods named <paramref name="before"/>,
        /// <paramref name="after"/> and <paramref name="finalizer"/> around <paramref name="target"/>'s
        /// <paramref name="method"/> (found by its argument types when given). Returns whether the hook
        /// went in; when it did not, logs why with its consequence, <paramref name="why"/>.
        /// </summary>
        public bool Patch(Type owner, Type target, string method, Type[]? args, string? before = null,
            string? after = null, string? finalizer = null, string doing = "", string why = "") =>
            Patch(owner, target, method, args, null, before, after, finalizer, doing, why);

        /// <summary>The same, for a generic method with its type arguments.</summary>
        public bool Patch(Type owner, Type target, string method, Type[]? args, Type[]? generics, string? before,
            string? after, string? finalizer, string doing, string why)
        {
            var hook = $"{target.Name}.{method}{(doing.Length > 0 ? " (" + doing + ")" : "")}";
            try
            {
                var original = AccessTools.Method(target, method, args, generics)
                    ?? throw new MissingMethodException(target.FullName, method);
                harmony.Patch(original, Of(owner, before), Of(owner, after), null, Of(owner, finalizer));
                return true;
            }
            catch (Exception error)
            {
                log($"could not hook {hook}, so {why}: {error.Message}");
                return false;
            }
        }

        /// <summary>Logs a failure inside a hook, each distinct one at most reportsPerFailure times.</summary>
        public void Fail(string doing, Exception error)
        {
            var key = $"{doing}|{error.GetType().FullName}|{error.Message}";
            var count = _reported.GetValueOrDefault(key);
            if (count >= reportsPerFailure) return;
            _reported[key] = count + 1;
            log($"failed {doing}: {error}");
        }

        private static HarmonyMethod? Of(Type owner, string? name) =>
            name is null ? null : new HarmonyMethod(AccessTools.Method(owner, name)
                ?? throw new MissingMethodException(owner.FullName, name));
    }
}

namespace ExiledToolkit.Kit
{
    /// <summary>One text in English and Chinese.</summary>
    public sealed class Phrase(string english, string chinese)
    {
        public string English { get; } = english;
        public string Chinese { get; } = chinese;

        /// <summary>The text of that language with <paramref name="args"/> put in its {0}, {1}…</summary>
        public string Say(bool chinese, params object[] args) =>
            string.Format(CultureInfo.InvariantCulture, chinese ? Chinese : English, args);
    }
}

namespace ExiledToolkit.Web
{
    /// <summary>Messages the game's web UI pages post to the mods.</summary>
    public static class PageInbox
    {
        private static readonly List<PageMailbox> Boxes = [];

        /// <summary>A mailbox that gets every message starting with <paramref name="prefix"/>.</summary>
        public static PageMailbox Listen(string prefix)
        {
            var box = new PageMailbox(prefix);
            Boxes.Add(box);
            return box;
        }

        /// <summary>What a page does when it sends a message.</summary>
        public static void Post(string message)
        {
            foreach (var box in Boxes.Where(box => message.StartsWith(box.Prefix, StringComparison.Ordinal)))
                box.Queue.Enqueue(message);
        }
    }

    public sealed class PageMailbox(string prefix)
    {
        internal string Prefix { get; } = prefix;
        internal Queue<string> Queue { get; } = new();

        public bool TryTake(out string? message) => Queue.TryDequeue(out message);
    }

    /// <summary>
    /// Runs scripts in the game's web UI. The UI is not rebuilt here: each script is recorded, for the
    /// host to print. A page script sends a message to the mods with window.slmodPost(text).
    /// </summary>
    public static class PageScripts
    {
        private static readonly List<string> Ran = [];

        public static void Run(string script) => Ran.Add(script);

        /// <summary>The scripts run since the last call.</summary>
        public static IReadOnlyList<string> Take()
        {
            var taken = Ran.ToList();
            Ran.Clear();
            return taken;
        }
    }

    public static class JsText
    {
        /// <summary>The text as a JavaScript string literal, quotes included.</summary>
        public static string Literal(string text) => JsonSerializer.Serialize(text);
    }
}
