namespace NewLoopPlus.Core;

/// <summary>The kinds of run, as far as ending one goes.</summary>
public enum RunMode { Normal, Casual, Challenge, Endless }

/// <summary>The game, as the End Run button needs it.</summary>
public interface IRunGame
{
    bool IsChinese();

    /// <summary>True while a run is going on that can be ended.</summary>
    bool CanEndRun();

    RunMode Mode();

    /// <summary>What the run's settlement is worked out from; null when it can't be read.</summary>
    SettleInputs? ReadSettle();

    void ClosePauseMenu();

    bool IsPaused();

    /// <summary>Ends the run as a death.</summary>
    void EndRun();
}

/// <summary>The page the End Run button talks to the player through.</summary>
public interface IRunPage
{
    /// <summary>Shows a confirmation question; confirming sends the page's "end".</summary>
    void Show(ConfirmDialog dialog);

    /// <summary>Shows the player a short text.</summary>
    void Toast(string text);
}
