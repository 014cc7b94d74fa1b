using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>Scales the game's Planning Points values by the multipliers.</summary>
internal sealed class PointsTables(Action<string> log)
{
    public void Use(PointsMultipliers multipliers)
    {
    }

    public void Tick(float now)
    {
    }
}
