using NewLoopPlus.Core;

namespace NewLoopPlus;

public sealed partial class Plugin
{
    /// <summary>The End Run button in the game's pause menu.</summary>
    static void AddEndRunButton(EndRun endRun)
    {
    }
}
