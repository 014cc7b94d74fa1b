/*
 * Checks the uninstall-prep setting on a loaded save. When the setting is on, the mod strips
 * talent levels the game lacks and refunds their level-up costs as belief points. These are levels
 * above the game's top and the levels of talents the mod adds. This happens only while the setting
 * is on, and only once per loaded save. A second test starts a separate host process with its own
 * config, to see the refund scaled by the cost multiplier when the setting is on from the start.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Menu;
using System.Diagnostics;
using Xunit;

namespace NewLoopPlus.Tests;

public class UninstallPrepTests
{
    /// <summary>
    /// Gives the level-up cost of one talent level from the game config; the talent and level must
    /// exist there.
    /// </summary>
    private static int Cost(int talent, int level) => TestGame.Game.Config.GetTalentConfig(talent, level)!.LvUpCost;

    /// <summary>Loads a new save owning 1011 at 5 (the game's top is 3) and 5001 at 2 (a talent the mod adds).</summary>
    private static GameSaveData Load()
    {
        var save = new GameSaveData { BeliefPoint = 100, TalentData = new TalentData() };
        save.TalentData.TalentLevelMap[1001] = 1;
        save.TalentData.TalentLevelMap[1011] = 5;
        save.TalentData.TalentLevelMap[5001] = 2;
        TestGame.Game.Saves.gameSave = save;
        // A frame lets the mod see the newly assigned save before the caller inspects it.
        TestGame.Frames();
        return save;
    }

    [Fact]
    public void LevelsTheGameLacksComeOffWithTheirCostRefundedOnlyWhileOn()
    {
        TestGame.Frames();
        var original = TestGame.Save;
        try
        {
            var off = Load();
            // With the setting off, points and levels stay exactly as loaded.
            Assert.Equal((100, 5, 2), (off.BeliefPoint, off.TalentData.TalentLevelMap[1011], off.TalentData.TalentLevelMap[5001]));

            TestGame.SetConfig("Uninstall", "UninstallPrep", "true");
            var save = Load();
            // Covers each removed level: 4 and 5 of 1011, and 1 and 2 of 5001.
            var refund = Cost(1011, 4) + Cost(1011, 5) + Cost(5001, 1) + Cost(5001, 2);
            Assert.True(refund > 0);
            Assert.Equal(100 + refund, save.BeliefPoint);
            Assert.Equal([(1001, 1), (1011, 3)], save.TalentData.TalentLevelMap.Select(p => (p.Key, p.Value)).Order());
            Assert.Contains("uninstall prep: talent 1011 set back from level 5 to 3", TestGame.Log);
            Assert.Contains("uninstall prep: talent 5001 taken out (was level 2)", TestGame.Log);
            Assert.Contains($"uninstall prep: {refund} Planning Points refunded", TestGame.Log);

            // Once for each save loaded: the same save is not refunded again.
            save.TalentData.TalentLevelMap[1011] = 5;
            TestGame.Frames();
            Assert.Equal(5, save.TalentData.TalentLevelMap[1011]);
        }
        finally
        {
            // Resets the shared game, so other tests see the setting off and their own save.
            TestGame.SetConfig("Uninstall", "UninstallPrep", "false");
            TestGame.Game.Saves.gameSave = original;
        }
    }

    [Fact]
    public void OnAtStartRefundsTheScaledCost()
    {
        // A start of its own, from the host: the shared game started with the setting off.
        var dir = Path.Combine(Path.GetTempPath(), "nlp-uninstall-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        try
        {
            var game = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample", "game.json"));
            File.WriteAllText(Path.Combine(dir, "game.json"), game.Replace("\"1011\": 3", "\"1011\": 5"));
            File.WriteAllText(Path.Combine(dir, "BepInEx", "config", Plugin.Guid + ".cfg"),
                "[Costs]\nCostMultiplier = 0.5\n[Uninstall]\nUninstallPrep = true\n");
            var host = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Host.dll"), dir])
                { RedirectStandardInput = true, RedirectStandardOutput = true })!;
            host.StandardInput.Write("frames 3\n");
            // Closing input after the one command lets the host reach the end of its input and
            // exit.
            host.StandardInput.Close();
            // Reading all output before waiting keeps the host from stalling on a full output
            // pipe.
            host.StandardOutput.ReadToEnd();
            host.WaitForExit();

            // Levels 4 and 5 cost 250 and 300 at the game's price.
            Assert.Contains("uninstall prep: 275 Planning Points refunded", File.ReadAllText(Path.Combine(dir, "BepInEx", "new-loop-plus.log")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
