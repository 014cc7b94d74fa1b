/*
 * Immutable records describe a talent's configuration: optional texts, field sets, per-level
 * entries, buff and effect rows, reinforce rules and give entries. GiveEntry is the one record
 * here with its own method, which picks a field set by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Runtime;

namespace NewLoopPlus.Core
{
    public sealed record RowEntry(
        int Id,
        int? CopyFrom,
        IReadOnlyList<FieldSet> Fields
    );

    public sealed record LevelEntry(
        int? Cost,
        int? Buff,
        LocalText? Description,
        LocalText? LevelText,
        IReadOnlyList<FieldSet> Fields
    );

    public sealed record ReinforceRule(
        int TalentBuff,
        int DoorWindowBuff
    );

    public sealed record GiveEntry(
        string Effect,
        IReadOnlyList<FieldSet> Choice,
        IReadOnlyList<IReadOnlyList<FieldSet>> Levels
    )
    {
        /// <summary>
        /// Levels count from 1 and are capped at the last level. With three levels, lv 2 returns
        /// Levels[1] and lv 5 returns Levels[2]. No levels yields an empty list.
        /// </summary>
        public IReadOnlyList<FieldSet> FieldsAt(int lv)
        {
            if (Levels.Count != 0)
            {
                return Levels[Math.Min(lv, Levels.Count) - 1];
            }
            return Array.Empty<FieldSet>();
        }
    }

    /// <summary>
    /// CopyFrom and the texts are nullable, so a talent may leave them unset.
    /// </summary>
    public sealed record TalentEntry(
        int Id,
        bool Enabled,
        int? CopyFrom,
        LocalText? Name,
        LocalText? Description,
        LocalText? LevelText,
        IReadOnlyList<FieldSet> Fields,
        IReadOnlyList<LevelEntry> Levels,
        IReadOnlyList<RowEntry> Buffs,
        IReadOnlyList<RowEntry> Effects,
        IReadOnlyList<ReinforceRule> Reinforce,
        IReadOnlyList<GiveEntry> Gives
    );
}
