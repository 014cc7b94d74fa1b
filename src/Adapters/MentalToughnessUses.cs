using System;
using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>Before BuffComponent.RemoveBuffLayer(int buffId, int removeCnt). While a multi-use
/// buff has uses left, it is removed and played again with the layers left, and the game's
/// own removal is skipped so the layer is not taken twice.</summary>
internal static class MentalToughnessUses
{
    public const int TalentId = 2010;

    public static MultiUseBuffs Buffs { get; } = new();

    private static PatchKit _hooks;
    private static Action<string> _log = _ => { };

    public static void Apply(PatchKit hooks, Action<string> log)
    {
        _log = log;
        _hooks = hooks;
        hooks.Patch(typeof(MentalToughnessUses), typeof(BuffComponent), nameof(BuffComponent.RemoveBuffLayer),
                    [typeof(int), typeof(int)], before: nameof(BeforeRemoveLayer),
                    why: "Mental Toughness has one use at every level");
    }

    /// <summary>
    /// Returning false skips the game's RemoveBuffLayer. Every path that does not replay the buff
    /// returns true.
    /// </summary>
    private static bool BeforeRemoveLayer(BuffComponent __instance, int __0, int __1)
    {
        try
        {
            if (Buffs.Count == 0) return true;

            var found = __instance.SearchBuffListByBuffId(__0);
            if (found == null || found.Count == 0) return true;

            // Only the first buff found with this id is considered.
            var arg = found[0];
            if (arg?.config == null) return true;
            if (Buffs.UsesLeft(__0, arg.BuffCount, __1) is not { } left) return true;

            // Config and releaser are taken before RemoveBuff, so the replay carries the same buff
            // and releaser with left as its layers.
            var config = arg.config;
            long releaser = arg.releaserId;
            __instance.RemoveBuff(arg.EffectBtArgsID);
            __instance.PlayBuff(releaser, config, -1f, left, false);
            _log($"Mental Toughness used, {left} left");
            // The game's removal must not run now, or the layer would be taken twice.
            return false;
        }
        catch (Exception e)
        {
            _hooks?.Fail("using Mental Toughness, the game's step ran instead", e);
            return true;
        }
    }
}
