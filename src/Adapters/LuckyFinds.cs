/*
 * Runs after the game rolls how many copies a find yields and, when Lucky Finds has a positive
 * share, replaces that count with LoopPerks.LuckyCopies, given the roll, the same bool, the share
 * as the chance and a fresh random draw.
 */
using System;
using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>After DifficultyTools.RollExploreLootCopies: Lucky Finds may add bonus copies
/// to what the game rolled for a find.</summary>
internal static class LuckyFinds
{
    private static PatchKit _hooks;
    private static readonly Random Dice = new();

    public static void Apply(PatchKit hooks)
    {
        _hooks = hooks;
        hooks.Patch(typeof(LuckyFinds), typeof(DifficultyTools), nameof(DifficultyTools.RollExploreLootCopies),
                    [typeof(bool)], after: nameof(AfterRoll), why: "Lucky Finds gives no extra loot");
    }

    private static void AfterRoll(bool __0, ref int __result)
    {
        try
        {
            double chance = Perks.Share(NlpEffect.LuckyFinds);
            // A share of zero or less, including a perk that was never offered, leaves the game's
            // roll as it is and draws no random number.
            if (chance <= 0) return;
            __result = LoopPerks.LuckyCopies(__result, __0, chance, Dice.NextDouble());
        }
        catch (Exception e) { _hooks?.Fail("rolling Lucky Finds, loot is the game's", e); }
    }
}
