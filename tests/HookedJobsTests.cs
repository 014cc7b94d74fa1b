using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.Battle.Show;
using NewLoopPlus.Core;
using Xunit;

namespace NewLoopPlus.Tests;

/// <summary>The jobs the first commit's hooks and tickers do, each through Plugin.Load.</summary>
public class HookedJobsTests
{
    private static ConfigManager Config => TestGame.Game.Config;

    [Fact]
    public void LoopRewardCostsFollowTheMultiplierAndEachTalentsOwn()
    {
        TestGame.Frames();

        // The start's config: CostMultiplier 0.5, TalentCostOverrides "1011:2, 2010:half, 1002:3".
        Assert.Equal(25, Config._Config_Talent_Dict[10011].LvUpCost);
        Assert.Equal(200, Config._Config_Talent_Dict[10111].LvUpCost);
        Assert.Equal(240, Config._Config_Talent_Dict[10021].LvUpCost);
        // The rejected entry is logged and skipped, so 2010 costs half like the rest.
        Assert.Equal(60, Config._Config_Talent_Dict[20101].LvUpCost);
        Assert.Contains("TalentCostOverrides: could not read \"2010:half\", it was skipped", TestGame.Log);
    }

    [Fact]
    public void EndlessRewardsArePaidOutsideEndless()
    {
        TestGame.Frames();
        var world = TestGame.World;
        var points = world._SurvivalResultsManager.GetTotalPoints();

        Assert.Equal(0, Config._Config_Talent_Dict[40031].EndlessMode);
        Assert.Equal(0.5f, EnvAreaHelper.GetEndlessTalentRatio("Buff/AE_EndlessTrapCost"));
        // Trapcraft's 0.5 halves 15 to 7.5, which rounds to 8.
        Assert.Equal(8, world._TrapManager.GetCaptureDurabilityCost(Config._Config_Trap_Dict[1]));
        // Buffer Zone's 0.25 takes a quarter off an early wave.
        world._TowerWaveManager.StartWave(new TowerWaveManager.WaveRuntimeConfig { HpMultiplier = 2f }, "w");
        Assert.Equal(1.5f, world._TowerWaveManager.Running!.HpMultiplier);
        // Seasoned pays 3 for a crisis survived, Will to Survive 4 for an early day.
        world._DynamicEventManager.ResolveCrisisEvent(1);
        world._CountUpTimer.TriggerDaySettlement();
        Assert.Equal(points + 3 + 4, world._SurvivalResultsManager.GetTotalPoints());
    }

    [Fact]
    public void DroneReturnIsShownAfterAVeryShortTrip()
    {
        var drone = new AgentModel();

        drone.PlayDroneTimeline(DroneShow.Dispatch);
        drone.PlayDroneTimeline(DroneShow.Return);

        Assert.Equal(DroneShow.Return, drone.Showing);
    }

    [Fact]
    public void WindTalentsAreHandedToWindPowerWhenItIsThere()
    {
        Assert.True(WindPower.WindBoosts.All.ContainsKey("New Loop Plus"));
        Assert.Contains("wind talents work with Wind Power's turbines", TestGame.Log);
    }

    [Fact]
    public void WindPowerMissingOrTooOldLeavesTheWindTalentsOut()
    {
        // No assembly has WindPower.WindBoosts with Add(string, Func<float>): missing and too old alike.
        Assert.False(WindLink.Add([typeof(HookedJobsTests).Assembly], "New Loop Plus", () => 1f));

        var wind = new TalentEntry(5017, true, 1001, null, null, null, [], null!, [], [], [],
            [new GiveEntry("nlp:wind-power", [], [])]);
        var other = wind with { Id = 5001, Gives = [new GiveEntry("nlp:interest", [], [])] };
        var file = TalentFile.Empty with { Talents = [wind, other] };
        Assert.Equal([5001], WindLink.WithoutWind(file).Talents.Select(talent => talent.Id));
    }
}
