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

    /// <summary>The player asks to end the run.</summary>
    public void Ask() => throw new NotImplementedException();

    /// <summary>The player confirms the end.</summary>
    public void Confirm(float now) => throw new NotImplementedException();

    /// <summary>Moves an end under way on.</summary>
    public void Tick(float now)
    {
    }

    void Finish(string note)
    {
        // Clearing it ends the in-progress state, so the button can show again once the game
        // allows.
        _giveUpAt = null;
        _log(note);
    }
}
