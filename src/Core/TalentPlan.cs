/*
 * Turns a talent file into a plan of table edits, texts, problem messages, companion buff lists
 * and New Loop Plus grants, checking each entry against the game's tables. Build passes the file's
 * effects and buffs, then those of the enabled talents, to one Builder before any talent is
 * handled, so a talent can point at buff rows listed anywhere in the file. The Builder remembers
 * every id it has made, so each later check sees both the game's rows and rows made earlier. A
 * skipped entry adds only a problem message. Talent row, give buff and give effect ids are fixed
 * arithmetic on the talent id, level and give index.
 */
using NewLoopPlus.Save;

namespace NewLoopPlus.Core;

/// <param name="Rows">Changes to the game's tables.</param>
/// <param name="Texts">The owner's texts, one per new translatable field.</param>
/// <param name="Problems">Things that can not be done, in the owner's words.</param>
/// <param name="Companions">The extra give buffs that go with each level's first give buff.</param>
public sealed record TalentPlan(
    IReadOnlyList<RowEdit> Rows,
    IReadOnlyList<TextEntry> Texts,
    IReadOnlyList<string> Problems,
    IReadOnlyList<Companion> Companions,
    IReadOnlyList<NlpGrant> Grants)
{
    public const int MaxLevels = 10;
    /// <summary>
    /// Gives are indexed from 0, so this keeps the give index k to one digit in GiveBuff.
    /// </summary>
    public const int MaxGives = 10;
    public const string GamePrefix = "game:";
    public const string NlpPrefix = "nlp:";

    /// <summary>Carries none of anything the game does.</summary>
    private const string MarkerScript = "Buff_Empty";

    public static TalentPlan Build(TalentFile file, ITableIndex tables)
    {
        var b = new Builder(tables);
        // Disabled talents are dropped together with their own effects and buffs.
        var talents = file.Talents.Where(talent => talent.Enabled).ToList();
        // Effects go in before buffs, and file-level rows go in before talent-level ones, so a
        // buff's copyFrom can name a row made by any earlier entry.
        b.AddRows(Table.Effect, file.Effects.Concat(talents.SelectMany(talent => talent.Effects)));
        b.AddRows(Table.Buff, file.Buffs.Concat(talents.SelectMany(talent => talent.Buffs)));
        // Talents run in file order, so the taken-id checks for a later talent also see rows made
        // for earlier talents.
        foreach (var talent in talents) b.AddTalent(talent);
        return new(b.Rows, b.Texts, b.Problems, b.Companions, b.Grants);
    }

    /// <summary>The level whose copies stand in for a level there is nothing in the game's talent for.</summary>
    private static int NearestLevel(IReadOnlyList<int> levels, int lv)
    {
        // Example: with levels [1, 2, 5], level 4 maps to 2 and level 7 maps to 5. With [3, 4],
        // level 1 has nothing at or below it, so it falls back to the lowest, 3. The list must not
        // be empty, which AddTalent checks before calling this.
        var below = levels.Where(level => level <= lv).ToList();
        return below.Count > 0 ? below.Max() : levels.Min();
    }

    private static bool IsNlp(GiveEntry give) => give.Effect.StartsWith(NlpPrefix, StringComparison.Ordinal);

    /// <summary>A New Loop Plus give, with its fields for every level of the talent.</summary>
    private static NlpGrant Grant(int talentId, GiveEntry give, int count)
    {
        // Builds one field list per level from 1 to count, with the give's Choice fields first and
        // that level's own fields after them. The effect name is passed on without its "nlp:"
        // prefix.
        var lines = Enumerable.Range(1, count)
            .Select(lv => (IReadOnlyList<FieldSet>)give.Choice.Concat(give.FieldsAt(lv)).ToList())
            .ToList();
        return new(give.Effect[NlpPrefix.Length..], talentId, lines);
    }

    /// <summary>
    /// Example: talent 1234, level 3 gives talent row 12343.
    /// </summary>
    private static int RowId(int talentId, int lv) => talentId * 10 + lv;

    /// <summary>
    /// Example: talent 1234, level 3, give k 2 gives buff 123432. AddGives keeps talent ids at four
    /// digits.
    /// </summary>
    private static int GiveBuff(int talentId, int lv, int k) => talentId * 100 + lv * 10 + k;

    /// <summary>
    /// Example: buff 123432 gets effect 200123432.
    /// </summary>
    private static int EffectOf(int buff) => 200000000 + buff;

    private sealed class Builder(ITableIndex tables)
    {
        private const string KeyPrefix = "NewLoopPlus_Talent_";

        public List<RowEdit> Rows { get; } = [];
        public List<TextEntry> Texts { get; } = [];
        public List<string> Problems { get; } = [];
        public List<Companion> Companions { get; } = [];
        public List<NlpGrant> Grants { get; } = [];

        /// <summary>
        /// These sets are shared across all talents and rows, and every existence and taken-id
        /// check reads them.
        /// </summary>
        private readonly HashSet<int> _madeEffects = [], _madeBuffs = [], _madeTalentRows = [];

        public void AddRows(Table table, IEnumerable<RowEntry> entries)
        {
            foreach (var entry in entries)
            {
                // The noun is used only in the problem messages.
                var noun = table == Table.Effect ? "effect" : "buff";
                // Exists also sees rows made earlier in this file, so a copyFrom may only name an
                // entry listed before it, and a copy may not take an id the game or an earlier entry has.
                if (entry.CopyFrom is { } from && !Exists(table, from))
                {
                    Problems.Add($"{noun} {entry.Id} was skipped: copyFrom {from} is not a {noun} the game has");
                    continue;
                }
                if (entry.CopyFrom is not null && Exists(table, entry.Id))
                {
                    Problems.Add($"{noun} {entry.Id} was skipped: a copyFrom makes a new {noun}, and {entry.Id} is already in use");
                    continue;
                }
                if (entry.CopyFrom is null && !Exists(table, entry.Id))
                {
                    Problems.Add($"{noun} {entry.Id} was skipped: the game has no such {noun}; give a copyFrom to make a new one");
                    continue;
                }
                // A copy starts with its own ID, so the copied row takes the new id. An edit to an
                // existing row carries only the listed fields.
                var fields = entry.CopyFrom is null ? entry.Fields : Prepend(entry.Fields, Whole("ID", entry.Id));
                Rows.Add(new(table, entry.Id, entry.CopyFrom, fields));
                Made(table).Add(entry.Id);
            }
        }

        public void AddTalent(TalentEntry talent)
        {
            var existing = tables.TalentLevels(talent.Id);
            // When the game already has the talent, it is its own source and any copyFrom is
            // ignored. When it has neither the talent nor a copyFrom, this falls to 0, and the
            // check below reports the talent as missing if 0 has no levels.
            var source = existing.Count > 0 ? talent.Id : talent.CopyFrom ?? 0;
            var sourceLevels = tables.TalentLevels(source);
            if (sourceLevels.Count == 0)
            {
                Problems.Add(talent.CopyFrom is null
                    ? $"talent {talent.Id} was skipped: the game has no such talent; give a copyFrom to make a new one"
                    : $"talent {talent.Id} was skipped: copyFrom {talent.CopyFrom} is not a talent the game has");
                return;
            }

            // When the file lists levels, its count wins. Otherwise every source level is kept.
            var count = talent.Levels?.Count ?? sourceLevels.Count;
            if (count is < 1 or > MaxLevels)
            {
                Problems.Add($"talent {talent.Id} was skipped: it needs 1 to {MaxLevels} levels, not {count}");
                return;
            }

            // This runs before AddGives, so a talent skipped here leaves no give rows behind.
            if (TakenLevel(talent.Id, existing, count) is { } taken)
            {
                Problems.Add($"talent {talent.Id} was skipped: its level {taken} needs talent row {RowId(talent.Id, taken)}, which is already in use");
                return;
            }

            if (talent.Gives.Count > 0 && !AddGives(talent, count)) return;

            for (var lv = 1; lv <= count; lv++) AddLevel(talent, existing, source, sourceLevels, lv);

            // The game's levels above the new count are only switched off, not removed. Example:
            // the game has levels 1 to 5 and the file lists 3, so rows for levels 4 and 5 get
            // Available 0.
            foreach (var lv in existing.Where(lv => lv > count))  // trim the rest
                Rows.Add(new(Table.Talent, RowId(talent.Id, lv), null, [Whole("Available", 0)]));
        }

        private void AddLevel(TalentEntry talent, IReadOnlyList<int> existing, int source, IReadOnlyList<int> sourceLevels, int lv)
        {
            var id = RowId(talent.Id, lv);
            // When Levels is given, count came from its length, so lv - 1 always falls inside it.
            var level = talent.Levels?[lv - 1];
            var fields = new List<FieldSet> { Whole("Available", 1) };
            int? takeFrom = null;
            if (!existing.Contains(lv))  // a fresh row needs its identity
            {
                // Example: the source has levels 1 to 3, so a new level 5 is copied from the
                // source's level 3 row.
                takeFrom = RowId(source, NearestLevel(sourceLevels, lv));
                fields.AddRange([Whole("ID", id), Whole("TalentID", talent.Id), Whole("Lv", lv)]);
            }
            // Talent-wide fields go first and level fields follow them.
            fields.AddRange(talent.Fields);
            if (level is not null)
            {
                fields.AddRange(level.Fields);
                if (level.Cost is { } cost) fields.Add(Whole("LvUpCost", cost));
                // A level's own buff is used only when the talent has no gives, because gives set
                // BuffID themselves below.
                if (level.Buff is { } buff && talent.Gives.Count == 0) AddBuffLink(talent, fields, buff);
                if (level.Buff is { } ignored && talent.Gives.Count > 0)
                    Problems.Add($"talent {talent.Id} level {lv} names buff {ignored} and also has gives; the buff was ignored");
            }
            // With gives, every level points at the buff of its first give. The other gives are
            // attached through Companions.
            if (talent.Gives.Count > 0) fields.Add(Whole("BuffID", GiveBuff(talent.Id, lv, 0)));
            AddText(fields, "Name", id, talent.Name);
            // Level text replaces the talent-wide text when present.
            AddText(fields, "Dec", id, level?.Description ?? talent.Description);
            AddText(fields, "LvParaShow", id, level?.LevelText ?? talent.LevelText);
            Rows.Add(new(Table.Talent, id, takeFrom, fields));
            _madeTalentRows.Add(id);
        }

        /// <summary>The first level whose new row would land on one already in use.</summary>
        private int? TakenLevel(int talentId, IReadOnlyList<int> existing, int count)
        {
            for (var lv = 1; lv <= count; lv++)
            {
                var id = RowId(talentId, lv);
                // Levels the game already has are edited in place, so only the missing levels need
                // a free row id.
                if (!existing.Contains(lv) && (tables.HasTalentRow(id) || _madeTalentRows.Contains(id)))
                    return lv;
            }
            return null;
        }

        /// <summary>Effects for each level's buff. Returns whether the talent can be built with them.</summary>
        private bool AddGives(TalentEntry talent, int count)
        {
            var rows = new List<RowEdit>();
            var companions = new List<Companion>();
            // The four-digit range keeps every give buff in the talent*100 + lv*10 + k pattern.
            var trouble = talent.Id is < 1000 or > 9999
                ? "gives need a talent id from 1000 to 9999"
                : talent.Gives.Count > MaxGives
                    ? $"it has {talent.Gives.Count} gives; the most is {MaxGives}"
                    : null;
            // Stops at the first level that fails.
            for (var lv = 1; trouble is null && lv <= count; lv++)
                trouble = AddLevelGives(talent, lv, rows, companions);
            if (trouble is not null)
            {
                Problems.Add($"talent {talent.Id} was skipped: {trouble}");
                return false;
            }
            // Rows are collected locally and marked as made only after every level succeeds, so a
            // failing level leaves nothing from earlier levels behind.
            foreach (var row in rows) Made(row.Table).Add(row.Id);
            Rows.AddRange(rows);
            Companions.AddRange(companions);
            // Adds one grant per New Loop Plus give, each holding the fields for all levels.
            Grants.AddRange(talent.Gives.Where(IsNlp).Select(give => Grant(talent.Id, give, count)));
            return true;
        }

        /// <summary>An effect and its buff for each give at level <paramref name="lv"/>, and their companions. Returns why they can not be built, if so.</summary>
        private string? AddLevelGives(TalentEntry talent, int lv, List<RowEdit> rows, List<Companion> companions)
        {
            var copies = new List<int>();
            for (var k = 0; k < talent.Gives.Count; k++)
            {
                var give = talent.Gives[k];
                var buff = GiveBuff(talent.Id, lv, k);
                var effect = EffectOf(buff);
                var nlp = IsNlp(give);
                if (!nlp && !give.Effect.StartsWith(GamePrefix, StringComparison.Ordinal))
                    return $"give {k + 1} is \"{give.Effect}\"; only game effects (\"{GamePrefix}...\") and New Loop Plus effects (\"{NlpPrefix}...\") can be given";
                if (nlp && !NlpEffect.All.Contains(give.Effect[NlpPrefix.Length..]))
                    return $"give {k + 1} is \"{give.Effect}\", which New Loop Plus does not have; it has {string.Join(", ", NlpEffect.All.Select(name => NlpPrefix + name))}";

                // A New Loop Plus give copies the template of the marker script, so its buff does
                // nothing in the game itself. Its work is carried by the grant instead.
                var script = nlp ? MarkerScript : give.Effect[GamePrefix.Length..];
                var template = tables.Template(script, talent.Id, lv);
                if (template is null)
                    return $"no talent in the game runs the effect \"{GamePrefix}{script}\" (give {k + 1})";
                if (IsTaken(talent.Id, lv, k, buff, effect))
                    return $"level {lv} give {k + 1} needs buff {buff} and effect {effect}, and one of them is already in use";

                var effectFields = new List<FieldSet> { Whole("ID", effect) };
                // A New Loop Plus effect gets only its ID, because its fields go into the grant.
                if (!nlp) effectFields.AddRange(give.Choice.Concat(give.FieldsAt(lv)));
                rows.Add(new(Table.Effect, effect, template.Effect, effectFields));
                rows.Add(new(Table.Buff, buff, template.Buff, [Whole("ID", buff), Whole("EffectConfigId", effect), new FieldSet("IsHide", new FieldValue.Flag(true))]));
                if (k > 0) copies.Add(buff);
            }
            // Example: three gives at level 2 of talent 1234 give companion 123420 with [123421,
            // 123422]. A single give adds no companion.
            if (copies.Count > 0) companions.Add(new(GiveBuff(talent.Id, lv, 0), copies));
            return null;
        }

        private bool IsTaken(int talentId, int lv, int k, int buff, int effect)
        {
            // Rows this builder has made always count as taken, even for the first give.
            if (_madeBuffs.Contains(buff) || _madeEffects.Contains(effect)) return true;
            // The first give may reuse the buff the game's own level already grants.
            var alreadyGranted = k == 0 && tables.LevelBuff(talentId, lv) == buff;
            return !alreadyGranted && (tables.HasBuff(buff) || tables.HasEffect(effect));
        }


        /// <summary>Points a level at a buff, noting when neither the game nor the file has it.</summary>
        private void AddBuffLink(TalentEntry talent, List<FieldSet> fields, int buff)
        {
            if (!Exists(Table.Buff, buff))
                Problems.Add($"talent {talent.Id} points a level at buff {buff}, which neither the game nor the file has; that level gives nothing");
            // BuffID is set even when the buff is missing, as the message above says.
            fields.Add(Whole("BuffID", buff));
        }

        // ---------------------------------------------------------------- plumbing

        private void AddText(List<FieldSet> fields, string field, int rowId, LocalText? text)
        {
            if (text is null) return;
            // Example: Name on row 12343 gets the key NewLoopPlus_Talent_Name_12343, which the
            // field and the text entry share.
            var key = $"{KeyPrefix}{field}_{rowId}";
            fields.Add(new(field, new FieldValue.Text(key)));
            Texts.Add(new(key, text.En, text.Zh));
        }

        /// <summary>True when the game has the row or this file already makes it.</summary>
        private bool Exists(Table table, int id) =>
            Made(table).Contains(id) || (table == Table.Effect ? tables.HasEffect(id) : tables.HasBuff(id));

        /// <summary>
        /// Any table other than Effect maps to the buff set. Callers here pass only Effect or Buff.
        /// </summary>
        private HashSet<int> Made(Table table) => table == Table.Effect ? _madeEffects : _madeBuffs;
    }

    /// <summary>
    /// Wraps an integer as a numeric field value.
    /// </summary>
    private static FieldSet Whole(string field, int value) => new(field, new FieldValue.Number(value));

    /// <summary>Adds a field to a copy's own fields.</summary>
    private static List<FieldSet> Prepend(IReadOnlyList<FieldSet> fields, FieldSet first) =>
        [first, .. fields];
}
