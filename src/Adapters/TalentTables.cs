using System;
using System.Collections.Generic;
using System.Linq;
using ExiledToolkit;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using Il2CppInterop.Runtime.InteropTypes;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// Applies the talents file to the game's talent, buff and effect tables once they are
// loaded, and describes those tables for the talents tab.
sealed class TalentTables
{
    private const float CheckSeconds = 1f;
    private const string ScriptPrefix = "Buff/";

    private readonly TalentFile _file;
    private readonly TalentsTab _tab;
    private readonly Action<string> _log;
    private readonly bool _endlessEverywhere;
    /// <summary>
    /// Native pointers of the three loaded dictionaries. The default of zero never matches a loaded
    /// table, so the first load is always applied, and a reload that brings new dictionaries is
    /// applied again.
    /// </summary>
    private (nint Talents, nint Buffs, nint Effects) _applied;
    private float _nextCheckAt;

    public TalentTables(TalentFile file, TalentsTab tab, Action<string> log, bool endlessEverywhere)
    {
        _file = file;
        _tab = tab;
        _log = log;
        _endlessEverywhere = endlessEverywhere;
    }

    public void Tick(float now)
    {
        if (now < _nextCheckAt)
        {
            return;
        }

        // The next check is scheduled before the readiness tests, so tables that are not loaded
        // yet are polled once per second rather than on every call.
        _nextCheckAt = now + CheckSeconds;

        var config = GameSingleton.Existing<ConfigManager>();
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Talent> talents = config?._Config_Talent_Dict;
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Buff> buffs = config?._Config_Buff_Dict;
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Effect> effects = config?._Config_Effect_Dict;
        var english = config?.customCache?.EnglishLanguageMap;
        var chinese = config?.customCache?.ChineseLanguageMap;

        if (talents == null || buffs == null || effects == null || english == null || chinese == null)
        {
            return;
        }

        // Empty tables count as not loaded yet.
        if (talents.Count == 0 || buffs.Count == 0 || effects.Count == 0)
        {
            return;
        }

        // The edits are applied once to each set of loaded tables.
        var applied = (talents.Pointer, buffs.Pointer, effects.Pointer);
        if (applied == _applied)
        {
            return;
        }

        // This is recorded before any edit is applied, so if applying stops partway, the same
        // tables are not tried again.
        _applied = applied;

        // The index and the catalog read the unedited rows. The plan is built against them, and
        // the rows are changed only afterwards.
        var index = new GameTableIndex(talents, buffs, effects);
        // Read now, before anything below changes the rows.
        var catalog = index.Snapshot(english, chinese);

        // The highest level each talent has in the game's own tables, before any edit.
        var levels = new Dictionary<int, int>();
        foreach (GameTalent talent in catalog)
        {
            var max = talent.Levels.Count == 0 ? 0 : talent.Levels.Max(level => level.Lv);
            // Keeps the higher value if an id appears twice. For example, levels with Lv 1, 2 and
            // 3 give 3, and a talent with no levels gives 0.
            levels[talent.Id] = Math.Max(max, levels.TryGetValue(talent.Id, out var seen) ? seen : 0);
        }

        // Receives the levels from before any edit of this load.
        UninstallPrep.UseGameLevels(levels);

        var plan = TalentPlan.Build(_file, index);
        var problems = new List<string>(plan.Problems);

        foreach (RowEdit edit in plan.Rows)
        {
            // Any table other than Effect or Buff is written to the talent table.
            string problem = edit.Table switch
            {
                Table.Effect => Apply(effects, edit, () => new Config_Effect()),
                Table.Buff => Apply(buffs, edit, () => new Config_Buff()),
                _ => Apply(talents, edit, () => new Config_Talent()),
            };

            if (problem != null)
            {
                problems.Add(problem);
            }
        }

        foreach (TextEntry text in plan.Texts)
        {
            // Adds each key, or overwrites it, in both language maps.
            english[text.Key] = text.En;
            chinese[text.Key] = text.Zh;
        }

        if (_endlessEverywhere)
        {
            OfferEndlessRewardsEverywhere(talents);
        }

        // The buffs granted by the levels of the Mental Toughness talent.
        MentalToughnessUses.Buffs.Clear();
        foreach (Config_Talent talent in talents.Values)
        {
            if (talent != null && talent._TalentID_k__BackingField == MentalToughnessUses.TalentId)
            {
                MentalToughnessUses.Buffs.Add(talent._BuffID_k__BackingField);
            }
        }

        CompanionBuffs.Use(plan.Companions);

        Perks.Grants = plan.Grants;

        _tab.Started(catalog, index.Scripts, ItemIcons(config), problems);
        Report(plan, problems);
    }

    // Every level of a talent that unlocks endless rewards is set to offer them in
    // every mode.
    private void OfferEndlessRewardsEverywhere(Il2CppSystem.Collections.Generic.Dictionary<int, Config_Talent> talents)
    {
        var changed = 0;
        foreach (Config_Talent row in talents.Values)
        {
            // Rows already at 0 are skipped, so the count and the claims cover only levels this
            // step changed.
            if (row == null || !EndlessRewards.Unlocks(row._TalentID_k__BackingField) || row._EndlessMode_k__BackingField == 0)
            {
                continue;
            }

            row._EndlessMode_k__BackingField = 0;
            Claims.Wrote(Plugin.Guid, nameof(Config_Talent), row._ID_k__BackingField, "EndlessMode", 0);
            changed++;
        }

        _log($"endless rewards offered in every mode ({changed} levels)");
    }

    private static List<GameIcon> ItemIcons(ConfigManager config)
    {
        var icons = new List<GameIcon>();
        Il2CppSystem.Collections.Generic.Dictionary<int, Config_Item> items = config._Config_Item_Dict;
        if (items == null)
        {
            return icons;
        }

        foreach (Config_Item item in items.Values)
        {
            if (item != null && !string.IsNullOrEmpty(item.WebIcon))
            {
                icons.Add(new GameIcon(item.WebIcon, item.Icon ?? ""));
            }
        }

        return icons;
    }

    // Returns a one-line reason when the row cannot be found or a field cannot be set;
    // null otherwise.
    private static string Apply<T>(Il2CppSystem.Collections.Generic.Dictionary<int, T> table, RowEdit edit, Func<T> make) where T : Il2CppObjectBase
    {
        // Taken before a copy inserts the row, so a copy onto a free id is reported as added.
        var isNew = !table.ContainsKey(edit.Id);
        T row;

        if (edit.CopyFrom is { } from)
        {
            if (!table.ContainsKey(from))
            {
                return $"{edit.Table} {edit.Id}: copyFrom {from} is gone";
            }

            // A copy starts as a new row with every field copied from the source row.
            row = make();
            RowFields.CopyAll(table[from], row);
            table[edit.Id] = row;
        }
        else if (isNew)
        {
            // Without copyFrom, only an existing row can be edited.
            return $"{edit.Table} {edit.Id} is gone";
        }
        else
        {
            row = table[edit.Id];
        }

        var problems = new List<string>();
        var set = new List<FieldSet>();
        foreach (FieldSet field in edit.Fields)
        {
            // A field that fails does not stop the others. Only the fields that were set get
            // reported.
            var problem = RowFields.Set(row, field.Field, field.Value);
            if (problem != null)
            {
                problems.Add(problem);
            }
            else
            {
                set.Add(field);
            }
        }

        // The row is reported even when some of its fields failed.
        ReportRow(typeof(T).Name, edit, isNew, row, set);
        return problems.Count == 0 ? null : $"{edit.Table} {edit.Id}: " + string.Join("; ", problems);
    }

    // A new row is reported as added. Otherwise each field written is reported; a copy
    // onto an existing row reports all of its fields along with the numbers written.
    private static void ReportRow(string table, RowEdit edit, bool isNew, object row, List<FieldSet> set)
    {
        if (isNew)
        {
            Reported.Added(table, edit.Id);
            return;
        }

        // For a copy onto an existing row, every field is read back from the row after the edits.
        // Number values that were written are then listed a second time.
        IEnumerable<FieldSet> changed = edit.CopyFrom == null ? set : RowFields.ReadAll(row).Concat(set.Where(field => field.Value is FieldValue.Numbers));
        foreach (FieldSet field in changed)
        {
            Reported.Set(table, edit.Id, field);
        }
    }

    private void Report(TalentPlan plan, List<string> problems)
    {
        // Lists the talents enabled in the file, whether or not their rows were written.
        var enabled = _file.Talents.Where(talent => talent.Enabled).Select(talent => talent.Id).ToList();
        _log(enabled.Count == 0
            ? "talents file: no talent is enabled"
            : $"talents file: enabled {string.Join(", ", enabled)}; {plan.Rows.Count} table rows written");

        foreach (var problem in problems)
        {
            _log($"talents file: {problem}");
        }
    }

    // An index over the game's talent, buff and effect tables, built once for each set
    // of loaded tables.
    private sealed class GameTableIndex : ITableIndex
    {
        private readonly Il2CppSystem.Collections.Generic.Dictionary<int, Config_Buff> _buffs;
        private readonly Il2CppSystem.Collections.Generic.Dictionary<int, Config_Effect> _effects;
        private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Config_Talent>> _levels = new();
        private readonly System.Collections.Generic.Dictionary<string, GiveTemplate> _firstByScript = new();
        private readonly System.Collections.Generic.HashSet<int> _rowIds = new();

        public GameTableIndex(
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_Talent> talents,
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_Buff> buffs,
            Il2CppSystem.Collections.Generic.Dictionary<int, Config_Effect> effects)
        {
            _buffs = buffs;
            _effects = effects;

            var rows = new System.Collections.Generic.List<Config_Talent>();
            foreach (Config_Talent row in talents.Values)
            {
                if (row != null)
                {
                    rows.Add(row);
                    _rowIds.Add(row._ID_k__BackingField);
                }
            }

            // Rows are visited in ascending row ID, so each script's fallback template comes from
            // the lowest row ID that uses it, whatever the dictionary's order.
            foreach (Config_Talent row in rows.OrderBy(row => row._ID_k__BackingField))
            {
                if (!_levels.TryGetValue(row._TalentID_k__BackingField, out var levels))
                {
                    _levels[row._TalentID_k__BackingField] = levels = new System.Collections.Generic.List<Config_Talent>();
                }

                levels.Add(row);

                if (Effect(row) is { } found && Script(found.Effect) is { } script && !_firstByScript.ContainsKey(script))
                {
                    _firstByScript[script] = new GiveTemplate(found.Id, row._BuffID_k__BackingField);
                }
            }

            foreach (var levels in _levels.Values)
            {
                // Each talent's levels in ascending Lv.
                levels.Sort((a, b) => a._Lv_k__BackingField.CompareTo(b._Lv_k__BackingField));
            }
        }

        public IReadOnlyList<string> Scripts => _firstByScript.Keys.ToList();

        public bool HasEffect(int id) => _effects.ContainsKey(id);

        public bool HasBuff(int id) => _buffs.ContainsKey(id);

        public IReadOnlyList<int> TalentLevels(int talentId)
        {
            return _levels.TryGetValue(talentId, out var levels)
                ? levels.Select(row => row._Lv_k__BackingField).ToList()
                : Array.Empty<int>();
        }

        /// <summary>
        /// Uses the given level's own effect when its script matches. Otherwise it falls back to
        /// the first template for the script, or null if no row uses that script.
        /// </summary>
        public GiveTemplate Template(string script, int talentId, int lv)
        {
            if (Level(talentId, lv) is { } row && Effect(row) is { } found && Script(found.Effect) == script)
            {
                return new GiveTemplate(found.Id, row._BuffID_k__BackingField);
            }

            return _firstByScript.TryGetValue(script, out var fallback) ? fallback : null;
        }

        public int? LevelBuff(int talentId, int lv) => Level(talentId, lv)?._BuffID_k__BackingField;
        public bool HasTalentRow(int rowId) => _rowIds.Contains(rowId);

        // Describes every talent with its levels, in both languages.
        public System.Collections.Generic.List<GameTalent> Snapshot(
            Il2CppSystem.Collections.Generic.Dictionary<string, string> english,
            Il2CppSystem.Collections.Generic.Dictionary<string, string> chinese)
        {
            return _levels.Values.Select(levels => Describe(levels, english, chinese)).ToList();
        }

        private GameTalent Describe(
            System.Collections.Generic.List<Config_Talent> levels,
            Il2CppSystem.Collections.Generic.Dictionary<string, string> english,
            Il2CppSystem.Collections.Generic.Dictionary<string, string> chinese)
        {
            // Never empty, because a list is created only when a row is added to it. The row with
            // the lowest Lv supplies the fields shared by the whole talent.
            Config_Talent first = levels[0];
            var described = levels
                .Select(row => DescribeLevel(row, english, chinese))
                .ToList();

            return new GameTalent(
                first._TalentID_k__BackingField,
                first._Type_k__BackingField,
                first._EndlessMode_k__BackingField,
                first._Available_k__BackingField,
                first._ShowType_k__BackingField,
                first._WebIcon_k__BackingField ?? "",
                first._Icon_k__BackingField ?? "",
                Text(english, chinese, first._Name_k__BackingField, first._Name_Local_k__BackingField),
                Text(english, chinese, first._LvParaShow_k__BackingField, first._LvParaShow_Local_k__BackingField),
                described);
        }

        private GameLevel DescribeLevel(
            Config_Talent row,
            Il2CppSystem.Collections.Generic.Dictionary<string, string> english,
            Il2CppSystem.Collections.Generic.Dictionary<string, string> chinese)
        {
            Config_Effect effect = Effect(row)?.Effect;
            return new GameLevel(
                row._Lv_k__BackingField,
                row._LvUpCost_k__BackingField,
                row._BuffID_k__BackingField,
                Text(english, chinese, row._Dec_k__BackingField, row._Dec_Local_k__BackingField),
                effect?._ConfigName_k__BackingField ?? "",
                effect == null ? new System.Collections.Generic.List<FieldSet>() : RowFields.ReadAll(effect));
        }

        private Config_Talent Level(int talentId, int lv)
        {
            return _levels.TryGetValue(talentId, out var levels)
                ? levels.FirstOrDefault(row => row._Lv_k__BackingField == lv)
                : null;
        }

        /// <summary>
        /// The first item is the buff's effect config id. Null when the buff or its effect is
        /// missing or null.
        /// </summary>
        private (int Id, Config_Effect Effect)? Effect(Config_Talent row)
        {
            if (!_buffs.ContainsKey(row._BuffID_k__BackingField))
            {
                return null;
            }

            Config_Buff buff = _buffs[row._BuffID_k__BackingField];
            var id = buff?._EffectConfigId_k__BackingField ?? 0;
            return buff != null && _effects.ContainsKey(id) && _effects[id] is { } effect ? (id, effect) : null;
        }

        private static string Script(Config_Effect effect)
        {
            var name = effect._ConfigName_k__BackingField;
            // The prefix is matched case-sensitively. For example, "Buff/X" gives "X", and a name
            // without the prefix gives null.
            return name != null && name.StartsWith(ScriptPrefix, StringComparison.Ordinal)
                ? name[ScriptPrefix.Length..]
                : null;
        }

        // A key without text stands for itself, so an unset text still shows something
        // rather than an empty row.
        private static LocalText Text(
            Il2CppSystem.Collections.Generic.Dictionary<string, string> english,
            Il2CppSystem.Collections.Generic.Dictionary<string, string> chinese,
            string key,
            string local)
        {
            if (string.IsNullOrEmpty(key))
            {
                // With no key, English is empty and Chinese falls back to the local text.
                return new LocalText("", local ?? "");
            }

            var en = english.ContainsKey(key) ? english[key] : key;
            // Chinese order of preference: the map's text, then the local text, then the key. For
            // example, a missing key with local "L" gives "L", and with an empty local it gives
            // the key.
            var zh = chinese.ContainsKey(key) ? chinese[key] : string.IsNullOrEmpty(local) ? key : local;
            // A null text in either map also falls back to the key.
            return new LocalText(en ?? key, zh ?? key);
        }
    }
}
