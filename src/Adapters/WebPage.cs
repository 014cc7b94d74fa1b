using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>The mod's page script in the game's web UI.</summary>
internal sealed partial class WebPage(Action<string> log) : IRunPage
{
    /// <summary>Runs the mod's page script in the game's web UI.</summary>
    public void Install()
    {
    }

    /// <summary>Keeps the page script in the game's web UI.</summary>
    public void KeepInstalled(float now)
    {
    }

    /// <summary>Runs one script call in the page.</summary>
    public void Call(string script)
    {
    }

    /// <summary>Shows the player a short text from New Loop Plus.</summary>
    public void Toast(string text)
    {
    }
}
