namespace NewLoopPlus.Adapters;

internal sealed partial class TalentsTab
{
    /// <summary>Writes the checked file; returns the page's answer.</summary>
    private string Write(string text) => throw new NotImplementedException();

    /// <summary>The page's answer to a save refused for its problems.</summary>
    private string Refuse(IReadOnlyList<string> problems) => throw new NotImplementedException();
}
