namespace NewLoopPlus.Adapters;

/// <summary>Muscle Memory and Scout's Notes, paid once at the start of each new run.</summary>
internal sealed class RunStartPerks(string muscleMemoryPath, Action<string> log)
{
    public void Tick(float now)
    {
    }
}
