/*
 * Keeps the vitality setter found by reflection in Apply and uses it from a hook on
 * BaseAgent.TriggerDead, where BeforeDeath decides whether to write a restored base Vitality and
 * skip the death. Apply must run first: until it finds the setter, BeforeDeath always lets the
 * death go ahead. Uses already spent are kept in a game counter, so each save adds one to it.
 */
using System.Reflection;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// when the leading role is about to die and the perk still has uses left this
// run, sets its Vitality back up instead and lets the death not happen
internal static class SecondWind
{
    private const string UsesSpentKey = "nlp.secondwind";
    private const string Consequence = "Second Wind will not save a run";
    private const AttrName Vitality = AttrName.Vitality;

    private static PatchKit? _hooks;
    private static MethodInfo? _setVitality;
    /// <summary>
    /// No-op until Apply sets the real logger.
    /// </summary>
    private static Action<string> _log = _ => { };

    public static void Apply(PatchKit hooks, Action<string> log)
    {
        _log = log;
        _hooks = hooks;
        // Looked up once by name and exact parameter list; if it is absent, the hook is never
        // installed.
        _setVitality = AccessTools.Method(typeof(AttributeComponent), "SetBaseValue_Float",
            new[] { typeof(AttrName), typeof(float), typeof(bool) });
        if (_setVitality == null)
        {
            log("could not hook BaseAgent.TriggerDead, Second Wind will not save a run: "
                + "AttributeComponent.SetBaseValue_Float(AttrName, float, bool) is missing");
            return;
        }
        hooks.Patch(typeof(SecondWind), typeof(BaseAgent), "TriggerDead", null, nameof(BeforeDeath),
            null, null, "", Consequence);
    }

    // returning false skips the game's death
    private static bool BeforeDeath(BaseAgent __instance)
    {
        try
        {
            int uses = Perks.Whole(NlpEffect.SecondWind);
            // Any missing piece returns true, so the game's death runs unchanged.
            if (uses <= 0 || __instance == null || _setVitality == null)
                return true;

            var battle = GameSingleton.Existing<BattleMain>();
            var leader = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetLeadingRole();
            var attributes = AgentTools.GetAgentComponent<AttributeComponent>(__instance);
            if (battle == null || !battle._IsLoadingFinished || leader == null || attributes == null)
                return true;

            float vitality = attributes.GetBaseValue_Float(Vitality);
            int spent = GameCounter.GetCounter(UsesSpentKey);
            // The leading role is matched by Pointer, and the decision itself, including how uses
            // compare with spent, rests with TurnsDeathAway.
            if (!LoopPerks.TurnsDeathAway(__instance.Pointer == leader.Pointer, __instance.IsDead,
                    battle.IsGameOver, vitality, uses, spent))
                return true;

            float restored = LoopPerks.VitalityAfterSecondWind(Perks.Share(NlpEffect.SecondWind));
            _setVitality.Invoke(attributes, new object[] { Vitality, restored, true });
            // Raised only after the write succeeded; if Invoke throws, the catch lets the death
            // run and no use is spent.
            GameCounter.SetCounter(UsesSpentKey, spent + 1);

            // For example, 3 uses with 0 spent leaves 2 after this save.
            int left = uses - spent - 1;
            _log($"Second Wind turned a death away: Vitality {vitality:0.##} set to {restored:0.##}, "
                + $"{left} of {uses} uses left this run");
            EndRunTicker.Page?.Toast(Texts.SecondWindUsed.Say(GameLanguage.IsChinese(), left));
            return false;
        }
        catch (Exception e)
        {
            _hooks?.Fail("turning a death away with Second Wind, the death went ahead", e);
            return true;
        }
    }
}
