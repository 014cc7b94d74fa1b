using ExiledToolkit.Game;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

internal sealed partial class TalentsTab
{
    /// <summary>Writes the checked file; returns the page's answer.</summary>
    private string Write(string text)
    {
        var chinese = GameLanguage.IsChinese();
        try
        {
            File.WriteAllText(_path, text);
        }
        catch (Exception e)
        {
            // The page is told why in a line after "Not saved:", as with a refusal.
            _log("Talents tab: could not write the talents file: " + e.Message);
            return TalentsPage.SavedCall(false, Texts.TalentsNotSaved.Say(chinese) + "\n" + e.Message);
        }
        _log("Talents tab: saved the talents file to " + _path);
        return TalentsPage.SavedCall(true, Texts.TalentsSaved.Say(chinese));
    }

    /// <summary>The page's answer to a save refused for its problems.</summary>
    private string Refuse(IReadOnlyList<string> problems)
    {
        // One problem a line under "Not saved:"; the file on disk stays as it was.
        _log("Talents tab: save refused, the file is unchanged: " + string.Join("; ", problems));
        return TalentsPage.SavedCall(false,
            Texts.TalentsNotSaved.Say(GameLanguage.IsChinese()) + "\n" + string.Join("\n", problems));
    }
}
