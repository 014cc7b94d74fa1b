using System.Collections.Generic;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using NewLoopPlus.Core;
using UnityEngine;

namespace NewLoopPlus.Adapters;

// Drives the end-of-run flow and its page every frame: the page's commands, a
// pending ask, and the flow's own tick.
public sealed partial class EndRunTicker : MonoBehaviour
{
    internal static System.Action<string> Log = _ => { };
    internal static EndRun? Flow;
    internal static WebPage? Page;
    internal static TalentsTab? Talents;
    internal static ExiledToolkit.Web.PageMailbox? Messages;
    // Read and cleared on the next frame.
    internal static bool IsAskPending;
    // A distinct failure is reported once, with a cap so a stream of distinct
    // failures is bounded at twenty.
    private const int MaxReportedFailures = 20;
    /// <summary>
    /// Never cleared, so the cap of twenty holds for the whole process.
    /// </summary>
    private static readonly HashSet<string> ReportedFailures = new HashSet<string>();

    public EndRunTicker(System.IntPtr pointer) : base(pointer) { }

    private void Update()
    {
        if (Flow == null || Page == null) { return; }
        try
        {
            // The page is kept installed before its commands are read.
            Page.KeepInstalled(Time.unscaledTime);
            TakePageCommands(Flow, Page);
            // The order is page commands, then the pending ask, then the tick, so an ask from
            // either source reaches the flow before it advances in the same frame.
            if (IsAskPending) { IsAskPending = false; Flow.Ask(); }
            Flow.Tick(Time.unscaledTime);
        }
        catch (System.Exception ex)
        {
            // Only a newly reported failure tells the player, so repeats and those past the cap
            // stay silent.
            if (ReportFailure(ex)) { TellPlayer(Page); }
        }
    }

    private static void TakePageCommands(EndRun flow, WebPage page)
    {
        if (Messages is null) { return; }
        // Every queued message is drained each frame.
        while (Messages.TryTake(out var text))
        {
            switch (PageCommand.Parse(text!))
            {
                case PageCommand.Ask _: flow.Ask(); break;
                case PageCommand.End _: flow.Confirm(Time.unscaledTime); break;
                case PageCommand.Ready _: Log("page script is running"); break;
                case PageCommand.NoScript _: page.Install(); break;
                // Talents commands are dropped while there is no Talents tab.
                case PageCommand.TalentsLoad _ when Talents is not null: Talents.Load(); break;
                case PageCommand.TalentsSave c when Talents is not null: Talents.Save(c.Json); break;
                case PageCommand.Unknown c: Log("page: " + c.Text); break;
            }
        }
    }

    // Reports each distinct failure once, up to the cap.
    private static bool ReportFailure(System.Exception ex)
    {
        // The count is checked first, so the set never grows past the cap.
        if (ReportedFailures.Count >= MaxReportedFailures
            || !ReportedFailures.Add(ex.GetType().FullName + ": " + ex.Message))
        {
            return false;
        }
        Log("update failed (each distinct failure reported once): " + ex);
        if (ReportedFailures.Count == MaxReportedFailures)
        {
            Log($"{MaxReportedFailures} distinct update failures reported; further ones are not logged");
        }
        return true;
    }
}
