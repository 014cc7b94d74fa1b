/*
 * Tests the perks applied at a run's start. Muscle Memory records skill levels to a file in the
 * BepInEx config folder and raises them in part at the next run. Its Parse step keeps only
 * well-formed lines. Scout's Notes unlocks trading posts and counts only those not held already.
 * Each test removes the talent level and tags it set.
 */
using BepInEx;
using NewLoopPlus.Core;
using Xunit;

namespace NewLoopPlus.Tests;

public class RunStartPerksTests
{
    [Fact]
    public void LevelsFromARunComeBackInPartAtTheNext()
    {
        var owned = TestGame.Save.TalentData.TalentLevelMap;
        owned[5007] = 2;
        TestGame.Frames();
        TestGame.World._ProficiencyManager.SetSkillLevel(1, 21);
        TestGame.Frames();
        // The file is read before NewRun, while it still holds the last run's levels.
        var kept = File.ReadAllText(Path.Combine(Paths.ConfigPath, "NewLoopPlus.MuscleMemory.txt"));
        TestGame.Game.NewRun();
        TestGame.Frames();
        owned.Remove(5007);

        Assert.Contains("1=21\n", kept);
        // The new run's skill 1 starts at 9 and is raised to 11.
        Assert.Equal(11, TestGame.World._ProficiencyManager.GetSkillLevel(1));
        Assert.Contains("Muscle Memory raised skill 1 from 9 to 11 (last run: 21)", TestGame.Log);
    }

    [Fact]
    public void AnUnreadableLineIsSkipped() =>
        Assert.Equal(new Dictionary<int, int> { [1] = 9, [3] = 2 }, MuscleMemory.Parse("1=9\nstrength 12\n2=x\n3=2\r\n"));

    [Fact]
    public void PostsAlreadyHeldAreNotCounted()
    {
        var owned = TestGame.Save.TalentData.TalentLevelMap;
        owned[5008] = 1;
        // The North post is held before the run, so only East is new.
        TestGame.Save.Tags.Add("TradePointUnlock_North");
        TestGame.Frames();
        TestGame.Game.NewRun();
        TestGame.Frames();
        owned.Remove(5008);
        var tags = TestGame.Save.Tags.ToList();
        TestGame.Save.Tags.Clear();

        Assert.Equal(["TradePointUnlock_North", "TradePointUnlock_East"], tags);
        Assert.Contains("Scout's Notes unlocked 1 trading posts: TradePointUnlock_East", TestGame.Log);
    }
}
