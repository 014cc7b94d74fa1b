namespace NewLoopPlus.Adapters;

/// <summary>Takes off the loop reward levels the game doesn't have, and refunds them.</summary>
internal static class UninstallPrep
{
    internal static Action<string> Log = _ => { };

    public static void Set(bool on)
    {
    }

    /// <summary>The game's own top level of each talent, before the talents file changed anything.</summary>
    public static void UseGameLevels(IReadOnlyDictionary<int, int> levels)
    {
    }

    public static void Tick(float now)
    {
    }
}
