/*
 * Makes the endless heat talents pay out while IsActive holds, that is while the setting is on and
 * pure endless is not running. Postfixes on the heat ratio and trap cost getters replace the
 * game's result. A prefix on StartWave scales the wave's HpMultiplier on early days. A prefix and
 * postfix pair around crisis resolution compares the survived-crisis counter before and after. A
 * postfix on day settlement pays points on early days. Every payout is sized by Ratio, which reads
 * the effect keys below from the leading role's buff component, and every hook reports its
 * failures through the PatchKit that Apply stores.
 */
using System;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// The endless-only heat talents, paid outside pure endless too while the setting
// is on. Their rewards are read from the effect in the leading role's buff component.
// The day's settlement pays Will to Survive, the crisis event pays Seasoned.
static class EndlessRewardHooks
{
    /// <summary>
    /// The effect keys passed to Ratio, one per reward.
    /// </summary>
    private const string TrapCost = "Buff/AE_EndlessTrapCost";
    private const string EarlyWaveCut = "Buff/AE_EndlessEarlyWaveCut";
    private const string CrisisPoint = "Buff/AE_EndlessCrisisPoint";
    private const string EarlyDailyPoint = "Buff/AE_EndlessEarlyDailyPoint";
    /// <summary>
    /// The game counter name that BeforeCrisis and AfterCrisis both read.
    /// </summary>
    private const string CrisisSurvivedCounter = "crisis.survived";
    /// <summary>
    /// The same text goes to Fail from every hook, so a failure report does not say which hook
    /// failed.
    /// </summary>
    private const string Doing = "running an endless reward outside endless, that reward works only in endless";

    private static PatchKit? _hooks;

    public static void Apply(PatchKit hooks, Action<string> log)
    {
        // Both fields are set before any patch is applied, so a hook that fires right away already
        // has a log and a place to report.
        _log = log;
        _hooks = hooks;
        Hook(hooks, typeof(EnvAreaHelper), nameof(EnvAreaHelper.GetEndlessTalentRatio),
            new[] { typeof(string) }, "the endless heat rewards work only in endless", postfix: nameof(AfterHeatRatio));
        Hook(hooks, typeof(TrapManager), nameof(TrapManager.GetCaptureDurabilityCost),
            new[] { typeof(Config_Trap) }, "Trapcraft works only in endless", postfix: nameof(AfterTrapCost));
        Hook(hooks, typeof(TowerWaveManager), nameof(TowerWaveManager.StartWave),
            new[] { typeof(TowerWaveManager.WaveRuntimeConfig), typeof(string) }, "Buffer Zone works only in endless",
            prefix: nameof(BeforeWave));
        Hook(hooks, typeof(DynamicEventManager), nameof(DynamicEventManager.ResolveCrisisEvent),
            new[] { typeof(int) }, "Seasoned works only in endless", prefix: nameof(BeforeCrisis),
            postfix: nameof(AfterCrisis));
        Hook(hooks, typeof(CountUpTimer), nameof(CountUpTimer.TriggerDaySettlement), System.Type.EmptyTypes,
            "Will to Survive works only in endless", postfix: nameof(AfterDaySettlement));
    }

    private static void Hook(PatchKit hooks, System.Type type, string method, System.Type[] args, string consequence,
        string? prefix = null, string? postfix = null)
    {
        hooks.Patch(typeof(EndlessRewardHooks), type, method, args, prefix, postfix, null, "", consequence);
    }

    /// <summary>
    /// Pure endless is excluded, so none of these hooks change anything there, and nothing changes
    /// while the setting is off.
    /// </summary>
    private static bool IsActive => EndlessRewardsSetting.On && !GameKey.IsPureEndlessActive;

    // The ratio the effect pays. 0 when there is no leading role or buff component.
    private static float Ratio(string effect)
    {
        // A missing world, leading role or buff component makes Ratio return 0 instead of
        // throwing.
        var leadingRole = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager.GetLeadingRole();
        var buff = leadingRole == null ? null : AgentTools.GetAgentComponent<BuffComponent>(leadingRole);
        return buff == null ? 0f : buff.GetTalentEffectRatio(effect);
    }

    // Each hook catches and reports its own failures.
    private static void AfterHeatRatio(string? __0, ref float __result)
    {
        // Only a zero result is replaced, so a non-zero ratio from the game is kept. __0 is the
        // effect key the getter was asked for.
        try { if (__result == 0f && IsActive) { __result = Ratio(__0!); } }
        catch (System.Exception ex) { _hooks?.Fail(Doing, ex); }
    }

    private static void AfterTrapCost(ref int __result)
    {
        try { if (IsActive) { __result = EndlessRewards.TrapCost(__result, Ratio(TrapCost)); } }
        catch (System.Exception ex) { _hooks?.Fail(Doing, ex); }
    }

    private static void BeforeWave(TowerWaveManager.WaveRuntimeConfig? __0)
    {
        try
        {
            if (__0 is null || !IsActive) { return; }
            // A missing world or time manager gives a null day, which is tested as day 0.
            var day = GameSingleton.Existing<BattleLogicWorld>()?._GameTimeManager?.GetDay();
            if (!EndlessRewards.IsEarlyDay(day ?? 0)) { return; }
            var ratio = Ratio(EarlyWaveCut);
            // A ratio of 0 leaves the wave's HpMultiplier untouched.
            if (ratio > 0f) { __0.HpMultiplier = EndlessRewards.WaveHp(__0.HpMultiplier, ratio); }
        }
        catch (System.Exception ex) { _hooks?.Fail(Doing, ex); }
    }

    // The survived-crisis counter before and after the event decides what Seasoned pays.
    private static void BeforeCrisis(out int __state)
    {
        // -1 marks "do not pay". It stays -1 when the hooks are inactive or when reading the
        // counter throws, and AfterCrisis then skips.
        __state = -1;
        try { if (IsActive) { __state = GameCounter.GetCounter(CrisisSurvivedCounter); } }
        catch (System.Exception ex) { _hooks?.Fail(Doing, ex); }
    }

    private static void AfterCrisis(int __state)
    {
        // This check sits outside the try because it cannot fail.
        if (__state < 0) { return; }
        try
        {
            // CrisisPoints gets the counter from before and after the event, plus the ratio. A
            // crisis that did not raise the counter can then pay nothing.
            var fresh = EndlessRewards.CrisisPoints(__state, GameCounter.GetCounter(CrisisSurvivedCounter),
                Ratio(CrisisPoint));
            if (fresh > 0) { Pay(fresh, "Seasoned"); }
        }
        catch (System.Exception ex) { _hooks?.Fail(Doing, ex); }
    }

    private static void AfterDaySettlement(CountUpTimer __instance)
    {
        try
        {
            // The timer's own day goes through SettledDay before the early-day test.
            if (!IsActive || !EndlessRewards.IsEarlyDay(EndlessRewards.SettledDay(__instance._Day_k__BackingField)))
            {
                return;
            }
            var points = EndlessRewards.Points(Ratio(EarlyDailyPoint));
            if (points > 0) { Pay(points, "Will to Survive"); }
        }
        catch (System.Exception ex) { _hooks?.Fail(Doing, ex); }
    }

    // Adds the survival points through the game's survival results manager.
    private static void Pay(int points, string reward)
    {
        // With no world or results manager nothing is added, but the log line below is still
        // written.
        GameSingleton.Existing<BattleLogicWorld>()?._SurvivalResultsManager?.AddSurvivalPoint(points);
        _log($"{reward} paid {points} survival points");
    }

    /// <summary>
    /// A no-op default, so Pay and the hooks work even before Apply sets a real log.
    /// </summary>
    private static Action<string> _log = _ => { };
}
