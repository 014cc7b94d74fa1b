using System;
using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using Materials = Il2CppSystem.Collections.Generic.List<GameCore.HotUpdate.Battle.Logic.ItemAmount>;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>After SalvageManager.Salvage: Tinkerer may give one more of a material the
/// click gave.</summary>
internal static class Tinkerer
{
    private static PatchKit? _hooks;
    private static Action<string> _log = _ => { };
    private static readonly Random Dice = new();

    public static void Apply(PatchKit hooks, Action<string> log)
    {
        _hooks = hooks;
        _log = log;
        hooks.Patch(typeof(Tinkerer), typeof(SalvageManager), nameof(SalvageManager.Salvage),
                    [typeof(int)], after: nameof(AfterSalvage), why: "Tinkerer gives no extra material");
    }

    /// <summary>
    /// __result is the materials the click gives; the picked one gets one more. Example: a radio
    /// salvaged into 1 wood, 1 wire and 1 gear, with slot 1 picked, gives 2 wire.
    /// </summary>
    private static void AfterSalvage(int itemId, Materials __result)
    {
        try
        {
            double chance = Perks.Share(NlpEffect.Tinkerer);
            if (chance <= 0 || __result == null) return;
            if (LoopPerks.TinkererPick(__result.Count, chance, Dice.NextDouble(), Dice.NextDouble()) is not { } slot) return;
            var material = __result[slot];
            material.Count += 1;
            _log($"Tinkerer: salvaging item {itemId} gave one more of material {material.ItemId} ({material.Count} now)");
        }
        catch (Exception e) { _hooks?.Fail("adding Tinkerer's material, the salvage is the game's", e); }
    }
}
