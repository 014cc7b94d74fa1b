/*
 * Tests the End Run flow. The first test drives the loaded plugin through the shared TestGame: it
 * posts page messages, advances frames, reads the queued page scripts, and finally checks that the
 * battle ended. The other tests build an EndRun directly on a FakeGame and a FakePage, so they can
 * check the dialog text, the refusal toast, the pause timeout and a failing end without a running
 * world. The whole-game test starts and finishes with NewRun, so the shared run it changes is
 * fresh for the tests after it.
 */
using ExiledToolkit.Web;
using GameCore.HotUpdate.Battle;
using NewLoopPlus.Core;
using Xunit;

namespace NewLoopPlus.Tests;

public class EndRunTests
{
    [Fact]
    public void AskShowsThePreviewAndConfirmEndsTheRunAsADeath()
    {
        TestGame.Game.NewRun();
        TestGame.World.IsPause = true;
        // Take drains the scripts queued so far, so the later Take holds only what the ask
        // produced.
        PageScripts.Take();
        PageInbox.Post("slmod|newloopplus|ask");
        // Half a second of frames lets the posted message be handled before the scripts are read.
        TestGame.Frames(0.5f);

        var scripts = string.Join("\n", PageScripts.Take());
        Assert.Contains("button(true, \"End Run\")", scripts);
        // The sample: survival 400 x 0.1 = 40, no crises, days 3 - 1 = 2 x 20 = 40.
        const string preview = "You will get 80 Planning Points: 40 from survival points, 0 from crises and 40 from days survived.";
        Assert.Contains(preview, scripts);

        // Faith settled with all three stages recorded, in any order: the stages are indices, so
        // the survival part stays 40.
        var run = TestGame.Save.CurSave!;
        (run.IsFaithSettled, run.SettledStages) = (true, [2, 0, 1]);
        PageInbox.Post("slmod|newloopplus|ask");
        TestGame.Frames(0.5f);
        (run.IsFaithSettled, run.SettledStages) = (false, []);
        // The settled state is put back before this check, so a failing assert cannot leave it
        // changed for other tests.
        Assert.Contains(preview, string.Join("\n", PageScripts.Take()));

        PageInbox.Post("slmod|newloopplus|end");
        TestGame.Frames(1);

        // A death is recorded as BattleResult.Out together with the leader's config id.
        Assert.Equal((BattleResult.Out, TestGame.Leader.AgentConfigId), TestGame.Game.Battle.Ended);
        Assert.Contains("End Run: the run was ended as a death", TestGame.Log);
        // Leaves a fresh run behind for the tests that share TestGame.
        TestGame.Game.NewRun();
    }

    [Fact]
    public void ACasualRunShowsTheCasualLine()
    {
        var (flow, _, page) = Make(new FakeGame { Mode = RunMode.Casual });

        flow.Ask();

        Assert.Equal("End this run?", page.Shown!.Title);
        // A casual run joins the casual line to the ends-like-death text with a newline.
        Assert.Equal(Texts.EndsLikeDeath.English + "\n" + Texts.CasualLine.English, page.Shown.Body);
        Assert.Equal(("Cancel", "End Run"), (page.Shown.Cancel, page.Shown.Confirm));
    }

    [Fact]
    public void ARunThatCannotEndTellsThePlayer()
    {
        var (flow, game, page) = Make(new FakeGame { CanEnd = false });

        flow.Ask();
        flow.Confirm(0);

        // No dialog is shown; the ask and the confirm each raise the same CannotEndNow toast.
        Assert.Null(page.Shown);
        Assert.Equal([Texts.CannotEndNow.English, Texts.CannotEndNow.English], page.Toasts);
        Assert.False(game.Closed || flow.IsEnding);
    }

    [Fact]
    public void StillPausedPastTheTimeoutTellsStillPaused()
    {
        var (flow, game, page) = Make(new FakeGame());

        // The confirm happens at time 10. The tick at 14.9 leaves the flow ending, with the menu
        // closed and the button hidden. The tick at 15 is five seconds on, and the fake never
        // unpauses, so the flow gives up with StillPaused and never calls EndRun.
        flow.Confirm(10);
        flow.Tick(14.9f);
        Assert.True(game.Closed && flow.IsEnding && !flow.IsButtonShown);
        flow.Tick(15);

        Assert.Equal([Texts.StillPaused.English], page.Toasts);
        Assert.False(game.Ended || flow.IsEnding);
    }

    [Fact]
    public void AnEndThatThrowsTellsThePlayerItFailed()
    {
        var (flow, game, page) = Make(new FakeGame { Throws = true });

        flow.Confirm(0);
        // Unpausing lets the next tick reach EndRun, which this fake makes throw.
        game.Paused = false;
        flow.Tick(1);

        Assert.Equal([Texts.Failed.English], page.Toasts);
        Assert.False(flow.IsEnding);
    }

    static (EndRun, FakeGame, FakePage) Make(FakeGame game)
    {
        var page = new FakePage();
        // The third argument ignores whatever it is handed.
        return (new EndRun(game, page, _ => { }), game, page);
    }

    /// <summary>
    /// IsChinese returns false, so every text compared is the English one. ReadSettle returns null.
    /// </summary>
    sealed class FakeGame : IRunGame
    {
        public bool CanEnd = true, Paused = true, Closed, Ended, Throws;
        public RunMode Mode = RunMode.Normal;
        public bool IsChinese() => false;
        public bool CanEndRun() => CanEnd;
        RunMode IRunGame.Mode() => Mode;
        public SettleInputs? ReadSettle() => null;
        // The pause menu closes, but the game stays paused until a test unpauses it.
        public void ClosePauseMenu() => Closed = true;
        public bool IsPaused() => Paused;
        /// <summary>
        /// Ended is set to true only when Throws is false; otherwise the throw expression raises
        /// before the assignment.
        /// </summary>
        public void EndRun() => Ended = Throws ? throw new InvalidOperationException("no battle") : true;
    }

    /// <summary>
    /// Keeps the last dialog shown and every toast in order.
    /// </summary>
    sealed class FakePage : IRunPage
    {
        public ConfirmDialog? Shown;
        public List<string> Toasts = [];
        public void Show(ConfirmDialog dialog) => Shown = dialog;
        public void Toast(string text) => Toasts.Add(text);
    }
}
