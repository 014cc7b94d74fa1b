using System.IO;
using System.Linq;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>Muscle Memory and Scout's Notes, paid once at the start of each new run.</summary>
internal sealed class RunStartPerks(string muscleMemoryPath, Action<string> log)
{
    private const float CheckSeconds = 1f;

    /// <summary>The run's counter that marks it as paid; a new run starts its counters at 0, while
    /// a run continued from a save keeps its mark and is not paid again.</summary>
    private const string PaidKey = "nlp.runstart";
    /// <summary>What the file was last given, so it is written only when a level changed.</summary>
    private string? _written;
    private float _nextCheckAt;

    /// <summary>
    /// Once a second. A new run is paid before its levels are kept, so the file still holds the
    /// last run's levels when they are read: a run that ended at Strength 9 is read as 9, not as
    /// the new run's 1.
    /// </summary>
    public void Tick(float now)
    {
        if (now < _nextCheckAt) return;
        _nextCheckAt = now + CheckSeconds;
        var world = GameSingleton.Existing<BattleLogicWorld>();
        if (world == null) return;
        if (GameCounter.GetCounter(PaidKey) == 0)
        {
            GameCounter.SetCounter(PaidKey, 1);
            RaiseSkills(world._ProficiencyManager);
            MarkPosts(world._MapManager);
        }
        KeepSkills(world._ProficiencyManager);
    }

    /// <summary>
    /// Each skill below its target is raised to it. Example: last run's skill 1 at 9 and a share
    /// of 0.5 raise a new run's skill 1 from 1 to 5.
    /// </summary>
    private void RaiseSkills(ProficiencyManager skills)
    {
        double share = Perks.Share(NlpEffect.MuscleMemory);
        if (share <= 0 || !File.Exists(muscleMemoryPath)) return;
        var raised = 0;
        foreach (var (skill, last) in MuscleMemory.Parse(File.ReadAllText(muscleMemoryPath)))
        {
            int level = skills.GetSkillLevel(skill), target = MuscleMemory.Target(skill, last, share);
            if (level >= target) continue;
            skills.SetSkillLevel(skill, target);
            log($"Muscle Memory raised skill {skill} from {level} to {target} (last run: {last})");
            raised++;
        }
        if (raised > 0) EndRunTicker.Page?.Toast(Texts.MuscleMemoryUsed.Say(GameLanguage.IsChinese()));
    }

    /// <summary>The run's levels, written in MuscleMemory.Format whenever one changed.</summary>
    private void KeepSkills(ProficiencyManager skills)
    {
        var text = MuscleMemory.Format(MuscleMemory.Skills.ToDictionary(skill => skill, skills.GetSkillLevel));
        if (text == _written) return;
        File.WriteAllText(muscleMemoryPath, text);
        _written = text;
    }

    /// <summary>The trading posts not held yet are unlocked, up to the perk's count, in loop order.</summary>
    private void MarkPosts(MapManager map)
    {
        int count = Perks.Whole(NlpEffect.ScoutsNotes);
        var save = GameSingleton.Existing<GameSaveManager>()?.gameSave;
        if (count <= 0 || save == null) return;
        var tags = LoopPerks.ScoutedTags(map.Points.Select(point => (point.Loop, point.PointTag)), save.HasTag, count);
        foreach (var tag in tags) save.AddTag(tag);
        if (tags.Count == 0) return;
        log($"Scout's Notes unlocked {tags.Count} trading posts: {string.Join(", ", tags)}");
        EndRunTicker.Page?.Toast(Texts.ScoutsNotesUsed.Say(GameLanguage.IsChinese(), tags.Count));
    }
}
