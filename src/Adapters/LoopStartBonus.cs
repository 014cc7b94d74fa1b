using System;
using System.Collections.Generic;
using ExiledToolkit.Game;
using ExiledToolkit.Kit;
using HarmonyLib;
using GameCore.HotUpdate;
using GameCore.HotUpdate.ReduxUI;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>The loop reward screen being opened. A prestige rollover, major fork or outro
/// comes through here too; StartingBonus decides whether this open begins a fresh run.</summary>
internal static class LoopStartBonus
{
    private static PatchKit _hooks;
    private static Action<string> _log = _ => { };
    private static int _bonus;

    /// <summary>
    /// A negative bonus is stored as 0, so the starting bonus can never take points away.
    /// </summary>
    public static int Bonus { set => _bonus = Math.Max(0, value); }

    public static void Apply(PatchKit hooks, Action<string> log)
    {
        _log = log;
        _hooks = hooks;
        hooks.Patch(typeof(LoopStartBonus), typeof(Reducer_Web_RebirthUpgrade), "RA_Open", null,
                    before: nameof(BeforeOpen),
                    why: "the starting bonus, Interest and Safety Net will not be paid");
    }

    /// <summary>Everything the loop start is owed. mode comes from the action that opened the screen.</summary>
    private static void BeforeOpen(Ac_RebirthUpgrade_Open ac)
    {
        try
        {
            var saves = GameSingleton.Existing<GameSaveManager>();
            // Only an open that begins a fresh run pays. A rollover, fork or outro open returns
            // here with nothing paid.
            if (ac == null || saves == null ||
                !StartingBonus.IsLoopStart(
                    ac.OpenMode, saves.IsMajorRebirthCommitWindow)) return;

            var faith = GameSingleton.Existing<BattleLogicWorld>()?._FaithManager;
            // Worked out before the null check on faith, so the warning below is logged only when
            // something was owed. Without a run, Interest is 0, but the bonus and Safety Net can
            // still be due.
            var payments = PaymentsDue(saves, faith);
            if (payments.Count == 0) return;

            if (faith == null)
            {
                _log("the loop reward screen opened with no run in memory, so the starting bonus was not paid");
                return;
            }

            // Each payment is tried on its own; a refused one is logged and the rest are still
            // paid.
            foreach (var payment in payments) Pay(faith, payment);
        }
        catch (Exception e) { _hooks?.Fail("paying the loop start points", e); }
    }

    /// <summary>The starting bonus, Interest on the points held and the Safety Net top-up
    /// for the run just left, each only when something is owed.</summary>
    private static List<Payment> PaymentsDue(GameSaveManager saves, FaithManager faith)
    {
        var due = new List<Payment>();
        int interest = faith == null ? 0 : LoopPerks.Interest(faith.GetFaithPoint(), Perks.Share(NlpEffect.Interest));
        int floor = Perks.Whole(NlpEffect.SafetyNet);
        var lastRun = saves.gameSave?.CurSave;
        // Needs both a positive floor and a save for the run just left, else nothing is owed.
        int safetyNet = floor > 0 && lastRun != null
            ? LoopPerks.SafetyNet(lastRun.FaithSettledTotal, floor)
            : 0;

        if (StartingBonus.Due(StartingBonus.AfterRunMode, false, _bonus) is { } bonus)
            due.Add(new Payment(bonus, "the starting bonus"));
        if (interest > 0) due.Add(new Payment(interest, "Interest", Texts.InterestPaid));
        if (safetyNet > 0)
            due.Add(new Payment(safetyNet, $"Safety Net (the run's end paid {lastRun?.FaithSettledTotal}, the floor is {floor})", Texts.SafetyNetPaid));
        return due;
    }

    /// <summary>Through the game's own gate and toast. The game may refuse a payment
    /// (a casual save takes none); announce only what AddFaithPoint actually did.</summary>
    private static void Pay(FaithManager faith, Payment payment)
    {
        if (!faith.AddFaithPoint(payment.Points, "Generic"))
        {
            _log($"the game refused {payment.What} of {payment.Points} Planning Points (a casual save takes none)");
            return;
        }

        _log($"paid {payment.What}: {payment.Points} Planning Points for the new loop");
        // Only Interest and Safety Net carry a toast; the starting bonus is only logged.
        if (payment.Toast is { } text) EndRunTicker.Page?.Toast(text.Say(GameLanguage.IsChinese(), payment.Points));
    }

    private readonly record struct Payment(int Points, string What, Phrase? Toast = null);
}
