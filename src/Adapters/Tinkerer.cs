using ExiledToolkit.Game;

namespace NewLoopPlus.Adapters;

/// <summary>Tinkerer: a salvage click may give one more of a material.</summary>
internal static class Tinkerer
{
    public static void Apply(PatchKit hooks, Action<string> log)
    {
    }
}
