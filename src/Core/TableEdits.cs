namespace NewLoopPlus.Core
{
    /// <summary>The game tables a talents file edits.</summary>
    public enum Table { Talent, Buff, Effect }

    /// <summary>One row to write: copied from <paramref name="CopyFrom"/> when given, else edited in place.</summary>
    public sealed record RowEdit(Table Table, int Id, int? CopyFrom, IReadOnlyList<FieldSet> Fields);

    /// <summary>The buffs that are added and removed with a level's first give buff.</summary>
    public sealed record Companion(int LevelBuff, IReadOnlyList<int> Buffs);

    /// <summary>The effect and buff rows a give is copied from.</summary>
    public sealed record GiveTemplate(int Effect, int Buff);

    /// <summary>What a talent plan needs to know of the game's talent, buff and effect tables.</summary>
    public interface ITableIndex
    {
        /// <summary>The game's levels of a talent, empty when it has none.</summary>
        IReadOnlyList<int> TalentLevels(int talentId);

        bool HasTalentRow(int rowId);

        bool HasBuff(int id);

        bool HasEffect(int id);

        /// <summary>The buff a level of a game talent grants, null when it has no such level.</summary>
        int? LevelBuff(int talentId, int lv);

        /// <summary>The rows to copy for a give running <paramref name="script"/>; null when no talent runs it.</summary>
        GiveTemplate? Template(string script, int talentId, int lv);
    }
}

// TalentPlan imports this namespace; nothing it names lives in it yet.
namespace NewLoopPlus.Save { }
