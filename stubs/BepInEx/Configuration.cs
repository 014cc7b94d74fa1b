// Stand-in for BepInEx's configuration: a plain "[Section]" / "Key = value" file. Bind reads an
// entry from the file (or takes its default) and writes the file back; Reload reads the file again
// and fires SettingChanged for each entry whose value changed.
using System.Collections.Generic;
using System.Globalization;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    /// <summary>
    /// This stub accepts any minValue and maxValue, while BepInEx's constructor throws when
    /// minValue is not below maxValue.
    /// </summary>
    public sealed class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;
    }

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
        public object[] Tags { get; } = tags;
    }

    public abstract class ConfigEntryBase(string section, string key, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public ConfigDescription Description { get; } = description;

        public abstract object BoxedValue { get; set; }

        public event EventHandler? SettingChanged;

        internal string Text => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture) ?? "";

        /// <summary>Takes the file's text; returns whether the value changed.</summary>
        internal bool Read(string text)
        {
            var before = BoxedValue;
            try
            {
                BoxedValue = Convert.ChangeType(text, before.GetType(), CultureInfo.InvariantCulture);
            }
            catch (Exception error) when (error is FormatException or InvalidCastException or OverflowException)
            {
                return false;
            }
            return !Equals(before, BoxedValue);
        }

        internal void Changed() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ConfigEntry<T>(string section, string key, T value, ConfigDescription description)
        : ConfigEntryBase(section, key, description) where T : notnull
    {
        private T _value = value;

        public T Value
        {
            get => _value;
            // Setting Value here only clamps and stores it, while in BepInEx the setter also fires
            // SettingChanged when the value changes, so here only Reload raises the event.
            set => _value = Description.AcceptableValues is { } range ? (T)range.Clamp(value) : value;
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public sealed class ConfigFile(string configFilePath, bool saveOnInit)
    {
        private readonly List<ConfigEntryBase> _entries = [];

        public string ConfigFilePath { get; } = configFilePath;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) where T : notnull =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) where T : notnull
        {
            // Each Bind makes a new entry even for a section and key already bound, while BepInEx
            // hands back the existing entry.
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (ReadFile().TryGetValue((section, key), out var text)) entry.Read(text);
            _entries.Add(entry);
            if (saveOnInit) Save();
            return entry;
        }

        /// <summary>Reads the file again; each entry whose value changed fires SettingChanged.</summary>
        public void Reload()
        {
            var file = ReadFile();
            var changed = _entries.Where(entry => file.TryGetValue((entry.Section, entry.Key), out var text) && entry.Read(text)).ToList();
            foreach (var entry in changed) entry.Changed();
        }

        /// <summary>Writes every entry; values in the file that nothing has bound yet are kept.</summary>
        public void Save()
        {
            var bound = _entries.Select(entry => (entry.Section, entry.Key)).ToHashSet();
            var kept = ReadFile().Where(value => !bound.Contains(value.Key))
                .Select(value => (Section: value.Key.Item1, Key: value.Key.Item2, Lines: new[] { $"{value.Key.Item2} = {value.Value}" }));
            // BepInEx also writes each entry's type and default value, but this stub writes only
            // the description lines and the value.
            var written = _entries.Select(entry => (entry.Section, entry.Key, Lines: entry.Description.Description.Split('\n')
                .Select(line => "## " + line).Append($"{entry.Key} = {entry.Text}").ToArray()));
            var lines = new List<string>();
            foreach (var section in written.Concat(kept).GroupBy(entry => entry.Section))
            {
                lines.Add($"[{section.Key}]");
                foreach (var entry in section) lines.AddRange(entry.Lines.Append(""));
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private Dictionary<(string, string), string> ReadFile()
        {
            var values = new Dictionary<(string, string), string>();
            if (!File.Exists(ConfigFilePath)) return values;
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.IndexOf('=') is var at and > 0)
                    values[(section, line[..at].Trim())] = line[(at + 1)..].Trim();
            }
            return values;
        }
    }
}
