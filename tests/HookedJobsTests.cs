/*
 * Tests the jobs the mod's hooks do, run against the shared TestGame sample. Each test advances
 * frames so the loaded plugin applies its changes, then reads them back from the game's config
 * tables, managers and log. PerkJobsTests grants talents with TestGame.Own inside using blocks, so
 * each level is dropped when its block ends. Some tests then run frames again to check that the
 * game's values were put back. Tests that change config, the save or points restore them before
 * their asserts, so that later tests see the defaults.
 */
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.Battle.Show;
using NewLoopPlus.Core;
using Xunit;

namespace NewLoopPlus.Tests;

/// <summary>The jobs the mod's hooks and tickers do, each through Plugin.Load.</summary>
public class HookedJobsTests
{
    private static ConfigManager Config => TestGame.Game.Config;

    [Fact]
    public void LoopRewardCostsFollowTheMultiplierAndEachTalentsOwn()
    {
        // Frames let the plugin apply its configuration to the tables before they are read.
        TestGame.Frames();

        // The start's config: CostMultiplier 0.5, TalentCostOverrides "1011:2, 2010:half, 1002:3".
        Assert.Equal(25, Config._Config_Talent_Dict[10011].LvUpCost);
        // Talent rows are the talent id times ten plus the level, so 10111 is talent 1011 at level
        // 1 and 10021 is talent 1002. Each of these has its own entry in the overrides.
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
        // Points are read before the hooks pay out, so the final assert can add just the two
        // rewards.
        var points = world._SurvivalResultsManager.GetTotalPoints();

        Assert.Equal(0, Config._Config_Talent_Dict[40031].EndlessMode);
        Assert.Equal(0.5f, EnvAreaHelper.GetEndlessTalentRatio("Buff/AE_EndlessTrapCost"));
        // Trapcraft's 0.5 halves 15 to 7.5, which rounds to 8.
        Assert.Equal(8, world._TrapManager.GetCaptureDurabilityCost(Config._Config_Trap_Dict[1]));
        // Buffer Zone's 0.25 takes a quarter off an early wave.
        world._TowerWaveManager.StartWave(new TowerWaveManager.WaveRuntimeConfig { HpMultiplier = 2f }, "w");
        // Reads the running wave's multiplier, which the hook changed, not the config passed in: 2
        // less a quarter is 1.5.
        Assert.Equal(1.5f, world._TowerWaveManager.Running!.HpMultiplier);
        // Seasoned pays 3 for a crisis survived, Will to Survive 4 for an early day.
        world._DynamicEventManager.ResolveCrisisEvent(1);
        world._CountUpTimer.TriggerDaySettlement();
        // The crisis adds 3 and the day settlement adds 4: with 100 points before, the total is
        // 107.
        Assert.Equal(points + 3 + 4, world._SurvivalResultsManager.GetTotalPoints());
    }

    [Fact]
    public void DroneReturnIsShownAfterAVeryShortTrip()
    {
        // A bare AgentModel gets a dispatch and then a return at once, the shortest possible trip.
        var drone = new AgentModel();

        drone.PlayDroneTimeline(DroneShow.Dispatch);
        drone.PlayDroneTimeline(DroneShow.Return);

        Assert.Equal(DroneShow.Return, drone.Showing);
    }

    [Fact]
    public void WindTalentsAreHandedToWindPowerWhenItIsThere()
    {
        // WindBoosts holds an entry keyed by this mod's name once the link succeeded.
        Assert.True(WindPower.WindBoosts.All.ContainsKey("New Loop Plus"));
        Assert.Contains("wind talents work with Wind Power's turbines", TestGame.Log);
    }

    [Fact]
    public void WindPowerMissingOrTooOldLeavesTheWindTalentsOut()
    {
        // No assembly has WindPower.WindBoosts with Add(string, Func<float>): missing and too old alike.
        Assert.False(WindLink.Add([typeof(HookedJobsTests).Assembly], "New Loop Plus", () => 1f));

        // Only Gives matters here: this talent gives nlp:wind-power, and the other fields are
        // filler.
        var wind = new TalentEntry(5017, true, 1001, null, null, null, [], null!, [], [], [],
            [new GiveEntry("nlp:wind-power", [], [])]);
        // The with expression copies the wind talent and changes only its id and its single give.
        var other = wind with { Id = 5001, Gives = [new GiveEntry("nlp:interest", [], [])] };
        var file = TalentFile.Empty with { Talents = [wind, other] };
        // WithoutWind drops every talent that gives wind-power, so only 5001 is left.
        Assert.Equal([5001], WindLink.WithoutWind(file).Talents.Select(talent => talent.Id));
    }
}

/// <summary>
/// Tests the perk talents' effects, each granted through TestGame.Own.
/// </summary>
public class PerkJobsTests
{
    private static GameCore.HotUpdate.Battle.Logic.BattleLogicWorld World => TestGame.World;

    [Fact]
    public void TheLoopStartPaysTheBonusInterestAndSafetyNet()
    {
        var run = TestGame.Save.CurSave!;
        var settled = run.FaithSettledTotal;
        // The run's settled total is set to 40 so Safety Net has a known gap to fill; it is
        // restored below.
        run.FaithSettledTotal = 40;
        TestGame.SetConfig("Loop", "StartingBonus", "100");
        using (TestGame.Own(5001, 1))
        using (TestGame.Own(5002, 1))
        {
            TestGame.Frames();
            var before = World._FaithManager.GetFaithPoint();
            // Opening the rebirth upgrade page with OpenMode 0 is what pays the loop-start points.
            new GameCore.HotUpdate.ReduxUI.Reducer_Web_RebirthUpgrade().RA_Open(new() { OpenMode = 0 });

            // Interest: 5% of the points held, rounded away from zero; Safety Net: 100 less the run's 40.
            var interest = (int)Math.Round(before * 0.05, MidpointRounding.AwayFromZero);
            // For example, 500 points held gives interest of 25, so the total is 500 + 100 + 25 +
            // 60 = 685.
            Assert.Equal(before + 100 + interest + 60, World._FaithManager.GetFaithPoint());
        }
        TestGame.SetConfig("Loop", "StartingBonus", "0");
        run.FaithSettledTotal = settled;
        Assert.Contains("paid the starting bonus: 100 Planning Points for the new loop", TestGame.Log);
        Assert.Contains("paid Safety Net (the run's end paid 40, the floor is 100): 60 Planning Points", TestGame.Log);
    }

    [Fact]
    public void APaymentTheGameRefusesIsLoggedAndNotAnnounced()
    {
        TestGame.SetConfig("Loop", "StartingBonus", "70");
        TestGame.Save.Casual = true;
        var before = World._FaithManager.GetFaithPoint();
        // Drains earlier scripts, so the final Take shows that the refused payment queued nothing.
        ExiledToolkit.Web.PageScripts.Take();

        new GameCore.HotUpdate.ReduxUI.Reducer_Web_RebirthUpgrade().RA_Open(new() { OpenMode = 0 });

        TestGame.Save.Casual = false;
        TestGame.SetConfig("Loop", "StartingBonus", "0");
        // The casual save is reset before the checks, and the points are unchanged.
        Assert.Equal(before, World._FaithManager.GetFaithPoint());
        Assert.Contains("the game refused the starting bonus of 70 Planning Points (a casual save takes none)", TestGame.Log);
        Assert.Empty(ExiledToolkit.Web.PageScripts.Take());
    }

    [Fact]
    public void ExtraPickAddsRewardsAtTheDaysEndAndOnARefresh()
    {
        // The talent stays owned until the end of the method.
        using var owned = TestGame.Own(5003, 1);
        TestGame.Frames();
        var planning = World._SurvivalPlanningComponent;

        // The day's groups (1: two rewards, 2: one) give 101, 102, 201; one more comes from group 1.
        var offer = planning.GetRandomSurvivalPlanIds(3, new Il2CppSystem.Collections.Generic.List<int>(), 0, 0);
        Assert.Equal([101, 102, 201, 103], offer);
        // The refresh gets the first offer and again returns four ids, none of them repeated from
        // that offer.
        var refresh = planning.GetRandomSurvivalPlanIds(3, offer, new(), new Il2CppSystem.Collections.Generic.List<int>(), 0, 0);
        Assert.Equal([104, 105, 202, 203], refresh);
    }

    [Fact]
    public void SecondWindTurnsADeathAwayWhileUsesAreLeft()
    {
        using (TestGame.Own(5005, 1))
        {
            TestGame.Frames();
            var leader = TestGame.Leader;
            // Vitality is set to 0 before each TriggerDead, so the death is one that Second Wind
            // can catch.
            leader.Attributes.SetBaseValue_Float(GameCore.HotUpdate.Battle.Logic.AttrName.Vitality, 0, false);
            leader.TriggerDead();
            Assert.False(leader.IsDead);
            Assert.Equal(30f, leader.Attributes.GetBaseValue_Float(GameCore.HotUpdate.Battle.Logic.AttrName.Vitality));

            // Level 1 has one use: the next death goes ahead.
            leader.Attributes.SetBaseValue_Float(GameCore.HotUpdate.Battle.Logic.AttrName.Vitality, 0, false);
            leader.TriggerDead();
            Assert.True(leader.IsDead);
        }
        // The new run takes the dead leader away and gives the shared state a fresh start; the log
        // is checked after that.
        TestGame.Game.NewRun();
        Assert.Contains("Second Wind turned a death away: Vitality 0 set to 30, 0 of 1 uses left this run", TestGame.Log);
    }

    [Fact]
    public void LuckyFindsMayAddACopyButNotToGroundLoot()
    {
        using var owned = TestGame.Own(5006, 3);
        TestGame.Frames();
        var roll = GameCore.HotUpdate.Battle.Logic.DifficultyTools.RollExploreLootCopies;

        // A chance of 0.3: in 200 finds some give two copies.
        Assert.Contains(2, Enumerable.Range(0, 200).Select(_ => roll(false)));
        // Ground loot, passed as true, always gives a single copy.
        Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(1, roll(true)));
    }

    [Fact]
    public void MentalToughnessKeepsAMultiUseBuffsRemainingUses()
    {
        TestGame.Frames();
        var buffs = TestGame.Leader.Buffs;

        // Level 3's buff starts with 3 uses; the game would take it off whole at its first use.
        buffs.AddBuff(TestGame.Leader.InstanceId, 201003);
        // Taking one layer should leave 2 of the 3 uses; the buff is then removed so later tests
        // start without it.
        buffs.RemoveBuffLayer(201003, 1);
        var left = buffs.SearchBuffListByBuffId(201003).Single().BuffCount;
        buffs.RemoveBuff(201003);

        Assert.Equal(2, left);
        Assert.Contains("Mental Toughness used, 2 left", TestGame.Log);
    }

    [Fact]
    public void PerkTablesScaleTheGamesSettingsAndPutThemBack()
    {
        var config = TestGame.Game.Config;
        // Reads a global setting's Params1 from the live config table.
        int Setting(string key) => config._Config_GlobalSetting_Dict[key].Params1;
        using (TestGame.Own(5011, 1))
        using (TestGame.Own(5016, 1))
        using (TestGame.Own(5010, 1))
        using (TestGame.Own(5012, 1))
        using (TestGame.Own(5014, 1))
        {
            TestGame.Frames();
            // The drone trip: 600 s less 60 s, then 10% faster, is 486 s.
            Assert.Equal(486, Setting("StrangerTradeDroneRoundtripSec"));
            Assert.Equal(10, Setting("CookingQuality_FreshBonus"));
            Assert.Equal(4, Setting("Neighbor_AffinitySend"));
            // The vehicle's price of 100 is 10% lower here.
            Assert.Equal(90, config._Config_Vehicle_Dict[1].Price);
            Assert.Equal(3f, config._Config_GlobalSetting_Dict["CookingMultiPot_UnlockLevel"].Params2);
        }
        // With the talents dropped, one more frame puts the game's values back to 600 and 100.
        TestGame.Frames();
        Assert.Equal(600, Setting("StrangerTradeDroneRoundtripSec"));
        Assert.Equal(100, config._Config_Vehicle_Dict[1].Price);
    }

    [Fact]
    public void MaxExposureAndTravelTimeAddToTheGamesValues()
    {
        using (TestGame.Own(5013, 1))
        using (TestGame.Own(5015, 1))
        {
            TestGame.Frames();
            Assert.Equal(3, World._ProficiencyManager.GetExploreMaxExposureBonus());
            // The base coefficient of 0.8 becomes 0.72, a tenth less; it is compared to 5 decimal
            // places.
            Assert.Equal(0.72f, new GameCore.HotUpdate.Battle.Logic.VehicleConfig(0.8f).GetEffectiveTimeCoeff(), 5);
        }
        TestGame.Frames();
        // Without the talents the bonus is back to the game's 2.
        Assert.Equal(2, World._ProficiencyManager.GetExploreMaxExposureBonus());
    }

    [Fact]
    public void LoanTiersPastLevelThreePayTheTalentsHigherLevels()
    {
        using var owned = TestGame.Own(1011, 6);
        TestGame.Frames();

        // Talent 1011 is owned at level 6, so the loan tiers past level 3 have higher levels to
        // pay from.
        Assert.Equal(600, GameCore.HotUpdate.ReduxUI.WebUI_PhoneSMS.GetLoanExtraBonusByLv(3));
        Assert.Equal(500, World._LoanSharkManager.GetExtraTierBonus(5));
    }
}
