/*
 * Answers IRunGame's questions by reading the game's singletons and current save. It also ends a
 * run by calling BattleMain.GameOver as a leading-role death. Most reads fall back to a default
 * when a singleton is missing: Normal mode, a closed run, or paused. ReadSettle turns any failure
 * into null and logs each distinct failure once. EndRun throws when there is no BattleMain.
 */
using System;
using System.Collections.Generic;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using NewLoopPlus.Core;
using UnityEngine;

namespace NewLoopPlus.Adapters;

// The game, behind the IRunGame seam.
sealed class GameRun : IRunGame
{
    private readonly Action<string> _log;
    /// <summary>
    /// Keyed by exception type name plus message, and kept for as long as this instance lives.
    /// </summary>
    private readonly HashSet<string> _reportedReadFailures = new HashSet<string>();

    public GameRun(Action<string> log) => _log = log;

    public bool IsChinese() => GameLanguage.IsChinese();

    // Only while a battle is running, not over, and not at the shelter.
    public bool CanEndRun()
    {
        // CanEndRun is false unless both the BattleMain and the BattleLogicWorld exist.
        var battle = GameSingleton.Existing<BattleMain>();
        var world = GameSingleton.Existing<BattleLogicWorld>();
        return battle != null && world != null
            && !battle.IsGameOver
            && world.GameModeKey != GameMode.Shelter;
    }

    public RunMode Mode()
    {
        var save = CurrentSave();
        if (save is null)
        {
            // With no save there is no way to tell the mode, so it reports Normal.
            return RunMode.Normal;
        }
        // Order matters here: a challenge save is reported as Challenge even if it is also casual
        // or endless. A casual save is reported as Casual before its endless flag is looked at.
        if (save.ChallengeTargetId > 0)
        {
            return RunMode.Challenge;
        }
        if (GameKey.IsCasualSave(save))
        {
            return RunMode.Casual;
        }
        return save.EndlessActive ? RunMode.Endless : RunMode.Normal;
    }

    // Every number the settle page needs: the pending points, the belief rate, the
    // faith flags and stages, and the record reward.
    public SettleInputs? ReadSettle()
    {
        try
        {
            // A missing world throws, so it goes through the same once-per-message logging below.
            var world = GameSingleton.Existing<BattleLogicWorld>() ?? throw new InvalidOperationException("no battle world");
            // Without a save or progress, IsFaithSettled is read as false and the stages as null.
            var progress = CurrentSave()?.CurSave;
            var stages = progress?.FaithSettledStages;
            return new SettleInputs(
                world._SurvivalResultsManager.GetTotalPoints(),
                GameKey.GlobalSetting_SurvivalToBelief,
                progress?.IsFaithSettled == true,
                stages is null ? null : CopyOf(stages),
                world._DynamicEventManager.GetSettlementBeliefPoint(),
                world._GameTimeManager.GetDay(),
                world._FaithManager.RecordRewardPaidDay,
                GameKey.GlobalSetting_RecordRewardBelief);
        }
        // A failure is reported once for each distinct kind and message.
        catch (Exception ex)
        {
            // Add returns false for a repeat, so a repeat is not logged again, though null is
            // still returned every time.
            if (_reportedReadFailures.Add(ex.GetType().FullName + ": " + ex.Message))
            {
                _log("could not read the points preview (each distinct failure reported once): " + ex);
            }
            return null;
        }
    }

    public void ClosePauseMenu() => Ac_OutSetting_Close.SendAction();

    public bool IsPaused()
    {
        var world = GameSingleton.Existing<BattleLogicWorld>();
        // A missing world or a time scale of zero or less also counts as paused.
        return world == null || world.IsPause || Time.timeScale <= 0f;
    }

    // Ends the run as a death of the leading role.
    public void EndRun()
    {
        // Unlike the reads above, this throws, because there is nothing to end the run with.
        var battle = GameSingleton.Existing<BattleMain>() ?? throw new InvalidOperationException("no BattleMain to end the run with");
        var roleId = LeadingRoleConfigId();
        _log($"calling GameOver as a death, leading role config {roleId}");
        battle.GameOver(BattleResult.Out, roleId, null, new Il2CppSystem.Nullable<Vector3>(), 0, false);
    }

    // The leading role's config id, or 0 when it cannot be read.
    private int LeadingRoleConfigId()
    {
        try
        {
            // Any missing link in the chain gives 0.
            return GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetLeadingRole()?.AgentConfigId ?? 0;
        }
        catch (Exception ex)
        {
            // Only the message is logged here, and the run still ends with id 0.
            _log("could not read the leading role, ending the run without its id: " + ex.Message);
            return 0;
        }
    }

    private static GameSaveData? CurrentSave() => GameSingleton.Existing<GameSaveManager>()?.gameSave;

    /// <summary>
    /// Copies element by element, so SettleInputs holds a managed int array and not the game's
    /// array.
    /// </summary>
    private static int[] CopyOf(Il2CppStructArray<int> stages)
    {
        var values = new int[stages.Length];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = stages[i];
        }
        return values;
    }
}
