using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Adapters;
using NewLoopPlus.Core;

namespace NewLoopPlus;

public sealed partial class Plugin
{
    /// <summary>The End Run button in the game's pause menu.</summary>
    static void AddEndRunButton(EndRun endRun)
    {
        // The page script draws the button and sends "ask" when it is pressed. The button is shown
        // while the pause menu is open and IsButtonShown, and the page is told only when that
        // changes: pausing shows it, confirming the end hides it.
        bool? shown = null;
        ScaleTicker.Checks.Add(_ =>
        {
            var now = endRun.IsButtonShown && GameSingleton.Existing<BattleLogicWorld>()?.IsPause == true;
            if (now == shown || EndRunTicker.Page is not { } page) return;
            page.ShowButton(now);
            shown = now;
        });
    }
}
