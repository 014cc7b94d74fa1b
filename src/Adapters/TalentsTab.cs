/*
 * Stores the game lists handed over by Started and sends them, together with the raw file text and
 * HasWindPower, to the page on each Load; until Started runs, empty lists go out.
 */
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// sends the page what the game knows and what is in the file, and answers the
// page's saves
internal sealed partial class TalentsTab
{
    private readonly string _path;
    private readonly WebPage _page;
    private readonly Action<string> _log;
    private IReadOnlyList<GameTalent> _game = Array.Empty<GameTalent>();
    private IReadOnlyList<string> _scripts = Array.Empty<string>();
    private IReadOnlyList<GameIcon> _items = Array.Empty<GameIcon>();
    private IReadOnlyList<string> _startProblems = Array.Empty<string>();
    public bool HasWindPower { get; set; }

    public TalentsTab(string path, WebPage page, Action<string> log)
    {
        _path = path;
        _page = page;
        _log = log;
    }

    public void Started(IReadOnlyList<GameTalent> game, IReadOnlyList<string> scripts,
        IReadOnlyList<GameIcon> items, IReadOnlyList<string> problems)
    {
        _game = game;
        _scripts = scripts;
        _items = items;
        _startProblems = problems;
    }

    public void Load()
    {
        string? file = null;
        try
        {
            // Read fresh on every Load, so edits made outside the page show up.
            file = File.ReadAllText(_path);
        }
        catch (Exception e)
        {
            _log("Talents tab: could not read the talents file: " + e.Message);
        }
        // On a read failure, file stays null and the page still gets the game data.
        _page.Call(TalentsPage.DataCall(_game, _scripts, _items, file, _startProblems,
            HasWindPower));
    }

    public void Save(string json)
        => _page.Call(TalentsPage.CheckSave(json) switch
        {
            SaveCheck.Write write => Write(write.Text),
            SaveCheck.Refused refused => Refuse(refused.Problems),
            _ => throw new InvalidOperationException("unknown save check"),
        });
}
