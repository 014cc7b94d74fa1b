/*
 * Drives the mod's talents tab the way the page would. Each test posts a pipe-separated message
 * into PageInbox, lets frames pass, and reads back the scripts the mod queued in PageScripts. A
 * load answers with the game's talents and the file. A save either writes the checked text or
 * leaves the file alone and reports the problem. The mod also keeps its page script installed by
 * probing for it and reinstalling it.
 */
using ExiledToolkit.Web;
using NewLoopPlus.Core;
using Xunit;

namespace NewLoopPlus.Tests;

public class TalentsTabTests
{
    // Read through TestGame, so the game has started before the path is taken.
    private static string FilePath => Path.Combine(TestGame.Game.Dir, "BepInEx", "config", "NewLoopPlus.Talents.json");

    /// <summary>Posts what the page sends, lets a frame pass and returns the talents calls the mod ran.</summary>
    private static List<string> Send(string message)
    {
        _ = TestGame.Game;
        TestGame.Frames();
        // Drains the scripts queued before the post, so only the answer to this message is
        // returned.
        PageScripts.Take();
        PageInbox.Post(message);
        TestGame.Frames(0.5f);
        return PageScripts.Take().Where(s => s.StartsWith("window.__slnlpTalents&&")).ToList();
    }

    [Fact]
    public void LoadSendsTheGameTalentsAndTheFile()
    {
        var call = Assert.Single(Send("slmod|newloopplus|talents|load"));

        Assert.StartsWith("window.__slnlpTalents&&window.__slnlpTalents.data({", call);
        Assert.Contains("\"id\":1001", call);
        Assert.Contains("\"file\":{\"talents\":", call);
    }

    [Fact]
    public void AGoodSaveWritesTheFileAndSaysSaved()
    {
        var original = File.ReadAllText(FilePath);
        try
        {
            // Changes the file first, so matching text afterwards proves the save wrote it.
            File.WriteAllText(FilePath, "stale");

            var answer = Assert.Single(Send("slmod|newloopplus|talents|save|" + original));

            // The written text is what CheckSave makes of the input, not the raw message itself.
            Assert.Equal(((SaveCheck.Write)TalentsPage.CheckSave(original)).Text, File.ReadAllText(FilePath));
            Assert.Equal(TalentsPage.SavedCall(true, Texts.TalentsSaved.English), answer);
            Assert.Contains("Talents tab: saved the talents file", TestGame.Log);
        }
        finally
        {
            // Puts the file back whatever happened, since later tests read the same path under the
            // shared game.
            File.WriteAllText(FilePath, original);
        }
    }

    [Fact]
    public void ASaveWithAProblemLeavesTheFileAndAnswersWithIt()
    {
        var original = File.ReadAllText(FilePath);
        const string bad = "{ \"talents\": [ ";
        var problem = Assert.Single(TalentFile.Parse(bad).Problems);

        var answer = Assert.Single(Send("slmod|newloopplus|talents|save|" + bad));

        Assert.Equal(original, File.ReadAllText(FilePath));
        Assert.Equal(TalentsPage.SavedCall(false, "Not saved:\n" + problem), answer);
        Assert.Contains("Talents tab: save refused", TestGame.Log);
    }

    [Fact]
    public void KeepInstalledRunsThePageScriptsAndReinstallsOnNoScript()
    {
        _ = TestGame.Game;
        TestGame.Frames(6);
        // Within six frames the mod has queued a probe that posts noscript back; posting it by
        // hand stands for a page that has lost its script.
        Assert.Contains(PageScripts.Take(), s => s.Contains("window.slmodPost(\"slmod|newloopplus|noscript\")"));

        PageInbox.Post("slmod|newloopplus|noscript");
        TestGame.Frames(0.5f);

        // The answer to noscript is the full talents script again, not just another probe.
        Assert.Contains(PageScripts.Take(), s => s.Contains("window.__slnlpTalents = {"));
    }
}
