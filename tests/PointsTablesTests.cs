/*
 * Tests the points multipliers. Values reads the game's settings rows, GameKey's cached copies of
 * the rate and the record reward, and the belief points of two dynamic events. Each test changes
 * config or talent levels, runs frames so the plugin rescales, and compares the tuple. It then
 * puts everything back and checks that the original values return, which shows that scaling starts
 * again from the game's values instead of compounding.
 */
using GameCore.HotUpdate;
using Xunit;

namespace NewLoopPlus.Tests;

public class PointsTablesTests
{
    private static ConfigManager Config => TestGame.Game.Config;

    /// <summary>The rate, record and endless rows, GameKey's cached rate and record, and events 1 (30) and 2 (a penalty of -10).</summary>
    private static (float, int, int, float, int, int, int) Values()
    {
        var settings = Config._Config_GlobalSetting_Dict;
        return (settings["SurvivalToBelief"].Params2, settings["RecordRewardBelief"].Params1, settings["EndlessStartBelief"].Params1,
            GameKey.GlobalSetting_SurvivalToBelief, GameKey.GlobalSetting_RecordRewardBelief,
            Config._Config_DynamicEvent_Dict[1].BeliefPoint, Config._Config_DynamicEvent_Dict[2].BeliefPoint);
    }

    [Fact]
    public void MultipliersScaleEachValueOnceAndChangeBack()
    {
        TestGame.Frames();
        // These are the game's values before any scaling.
        Assert.Equal((0.1f, 20, 500, 0.1f, 20, 30, -10), Values());

        TestGame.SetConfig("Points", "OverallMultiplier", "2");
        TestGame.SetConfig("Endless", "StartingPointsMultiplier", "2");
        TestGame.Frames();
        // The penalty stays; the endless start is not multiplied by Overall.
        Assert.Equal((0.2f, 40, 1000, 0.2f, 40, 60, -10), Values());
        TestGame.SetConfig("Points", "CrisisMultiplier", "1.5");
        TestGame.Frames();
        // The crisis multiplier stacks on the overall one for events only: 30 × 2 × 1.5 = 90.
        Assert.Equal((0.2f, 40, 1000, 0.2f, 40, 90, -10), Values());
        Assert.Contains("event 1 now rewards 90 Planning Points (game: 30)", TestGame.Log);

        TestGame.SetConfig("Points", "OverallMultiplier", "1");
        TestGame.SetConfig("Points", "CrisisMultiplier", "1");
        TestGame.SetConfig("Endless", "StartingPointsMultiplier", "1");
        TestGame.Frames();
        // With every multiplier back at 1, each value returns to the game's own, not a rescaled
        // one.
        Assert.Equal((0.1f, 20, 500, 0.1f, 20, 30, -10), Values());
    }

    [Fact]
    public void CrisisVeteranRaisesCrisisRewardsOnly()
    {
        // Sets the talent level directly in the save; finally removes it even when the assert
        // fails.
        TestGame.Save.TalentData.TalentLevelMap[5004] = 1;
        try
        {
            TestGame.Frames();
            // Level 1's share of 0.1 on top of a crisis multiplier of 1: 30 becomes 33.
            Assert.Equal((0.1f, 20, 500, 0.1f, 20, 33, -10), Values());
        }
        finally
        {
            TestGame.Save.TalentData.TalentLevelMap.Remove(5004);
        }
        TestGame.Frames();
        // Once the talent is gone, the crisis reward drops back to 30.
        Assert.Equal((0.1f, 20, 500, 0.1f, 20, 30, -10), Values());
    }
}
