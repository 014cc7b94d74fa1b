using System.Collections.Generic;
using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>
/// A loop reward that gives more than one thing gives only its first.
///
/// This lets a companion give its extra buffs too: whenever a companion's
/// level buff is added to or removed from a BuffComponent, its rider buffs
/// are added or removed with it.
///
/// Nothing names the game's companions, so a companion added later by a mod
/// needs nothing from this one.
/// </summary>
internal static class CompanionBuffs
{
    private const string Doing = "adding or removing a loop reward's extra buffs";
    private const string Consequence =
        "a loop reward that gives more than one thing gives only its first";

    private static PatchKit? _hooks;

    /// <summary>
    /// Patches AddBuff and, only if that worked, RemoveBuff.
    /// </summary>
    public static void Apply(PatchKit hooks)
    {
        _hooks = hooks;

        // RemoveBuff is hooked only when AddBuff is, so riders are never removed by a hook whose
        // add side is missing.
        if (!hooks.Patch(
            typeof(CompanionBuffs),
            typeof(BuffComponent),
            nameof(BuffComponent.AddBuff),
            [typeof(long), typeof(int)],
            null,
            nameof(AfterAdd),
            null,
            "",
            Consequence))
        {
            return;
        }

        hooks.Patch(
            typeof(CompanionBuffs),
            typeof(BuffComponent),
            nameof(BuffComponent.RemoveBuff),
            [typeof(int)],
            null,
            nameof(AfterRemove),
            null,
            "",
            Consequence);
    }

    /// <summary>
    /// The riders for THIS run, replacing any before.
    /// </summary>
    public static void Use(IReadOnlyList<Companion> companions)
    {
        // When two companions share a LevelBuff, the last one's buffs win.
        Riders.Clear();
        foreach (Companion companion in companions)
        {
            Riders[companion.LevelBuff] = companion.Buffs;
        }
    }

    /// <summary>
    /// After, not instead: the riders are added once the game's own AddBuff
    /// has run.
    /// </summary>
    private static void AfterAdd(BuffComponent __instance, long __0, int __1)
    {
        // __1 is the added buff's id; __0 is passed unchanged as the releaser of each rider.
        if (!Riders.TryGetValue(__1, out IReadOnlyList<int> riders))
        {
            return;
        }

        try
        {
            foreach (int buff in riders)
            {
                // Each nested AddBuff runs this postfix again, so a rider that is itself a primary
                // buff brings its own riders.
                __instance.AddBuff(__0, buff);
            }
        }
        #pragma warning disable CA1031 // faulting into the game is never valid here
        catch (Exception problem)
        #pragma warning restore CA1031
        {
            // The failure is reported and swallowed, so the game's own AddBuff still counts as
            // done.
            _hooks?.Fail(Doing, problem);
        }
    }

    /// <summary>
    /// Only the exact id of a primary buff removes its riders.
    /// </summary>
    private static void AfterRemove(BuffComponent __instance, int __0)
    {
        if (!Riders.TryGetValue(__0, out IReadOnlyList<int> riders))
        {
            return;
        }

        try
        {
            foreach (int buff in riders)
            {
                // Nested RemoveBuff calls run AfterRemove again, the same way adds do.
                __instance.RemoveBuff(buff);
            }
        }
        #pragma warning disable CA1031
        catch (Exception problem)
        #pragma warning restore CA1031
        {
            _hooks?.Fail(Doing, problem);
        }
    }

    // Rider buffs by the primary buff's id, as set by Use.
    private static readonly Dictionary<int, IReadOnlyList<int>> Riders = new();
}
