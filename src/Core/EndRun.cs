using System;

namespace NewLoopPlus.Core;

/// <summary>
/// The End Run button: ends a run the player asks to end.
/// </summary>
public sealed class EndRun
{
    public const float UnpauseTimeoutSeconds = 5f;
    readonly IRunGame _game;
    readonly IRunPage _page;
    readonly Action<string> _log;
    /// <summary>
    /// Null while no end is under way. IsEnding, and so the button's visibility, follow it.
    /// </summary>
    float? _giveUpAt;

    public EndRun(IRunGame game, IRunPage page, Action<string> log)
    {
        _game = game;
        _page = page;
        _log = log;
    }

    /// <summary>True while an end is under way.</summary>
    public bool IsEnding => _giveUpAt.HasValue;

    /// <summary>True while the button should be shown: no end is under way and the game lets the run
    /// be ended.</summary>
    public bool IsButtonShown => !IsEnding && _game.CanEndRun();

    /// <summary>The player asks to end the run: the page shows the confirmation, or tells the player
    /// the run cannot be ended now.</summary>
    public void Ask()
    {
        var chinese = _game.IsChinese();
        if (!_game.CanEndRun())
        {
            _page.Toast(Texts.CannotEndNow.Say(chinese));
            return;
        }
        _page.Show(new ConfirmDialog(
            Texts.ConfirmTitle.Say(chinese),
            Texts.EndsLikeDeath.Say(chinese) + "\n" + PointsLine(chinese),
            Texts.Cancel.Say(chinese),
            Texts.Button.Say(chinese)));
    }

    /// <summary>The player confirms the end: the pause menu is closed, and the run is ended by Tick
    /// once the game runs again, or given up UnpauseTimeoutSeconds later.</summary>
    public void Confirm(float now)
    {
        // A second confirm while an end is under way changes nothing.
        if (IsEnding) return;
        if (!_game.CanEndRun())
        {
            _page.Toast(Texts.CannotEndNow.Say(_game.IsChinese()));
            return;
        }
        _log("End Run confirmed, closing the pause menu");
        _game.ClosePauseMenu();
        // Set after the close, so a close that throws leaves no end under way. For example,
        // confirmed at 12 s, the end is given up at 17 s.
        _giveUpAt = now + UnpauseTimeoutSeconds;
    }

    /// <summary>Moves an end under way on.</summary>
    public void Tick(float now)
    {
        if (_giveUpAt is not { } giveUpAt) return;
        var chinese = _game.IsChinese();
        if (!_game.IsPaused())
        {
            // A run that ended on its own meanwhile, such as by a death, is not ended twice.
            if (!_game.CanEndRun())
            {
                Finish("End Run: the run had already ended");
                return;
            }
            try { _game.EndRun(); }
            catch (Exception ex)
            {
                Finish("End Run failed: " + ex);
                _page.Toast(Texts.Failed.Say(chinese));
                return;
            }
            Finish("End Run: the run was ended as a death");
            return;
        }
        if (now < giveUpAt) return;
        Finish($"End Run: the game was still paused {UnpauseTimeoutSeconds} s after the pause menu was closed, so the run was not ended");
        _page.Toast(Texts.StillPaused.Say(chinese));
    }

    /// <summary>The line under EndsLikeDeath: what the end pays, by the kind of run. For example, a
    /// normal run reads "You will get 80 Planning Points: 40 from survival points, 0 from crises and
    /// 40 from days survived."</summary>
    string PointsLine(bool chinese)
    {
        switch (_game.Mode())
        {
            case RunMode.Casual: return Texts.CasualLine.Say(chinese);
            case RunMode.Challenge:
            case RunMode.Endless: return Texts.ModeSettlesLine.Say(chinese);
        }
        if (_game.ReadSettle() is not { } inputs) return Texts.PointsUnknown.Say(chinese);
        var points = Settlement.Preview(inputs);
        return Texts.PointsLine.Say(chinese, points.Total, points.Survival, points.Crisis, points.Record);
    }

    void Finish(string note)
    {
        // Clearing it ends the in-progress state, so the button can show again once the game
        // allows.
        _giveUpAt = null;
        _log(note);
    }
}
