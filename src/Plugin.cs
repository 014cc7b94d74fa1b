/*
 * Builds the plugin's shared parts (one log, one Harmony patch kit, the web page and the talents
 * tab) and applies the game patches in turn. It hands the End Run flow to the EndRunTicker
 * component through static fields, then binds the settings. Live settings push new values into
 * static targets through LiveSettings.Watch. The rest of the startup ends in StartScaling, which
 * fills ScaleTicker.Checks in a set order before the ticker component is added.
 * EndlessRewardsSetting.On is read once and set before StartScaling, because the talent tables are
 * built with its value.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.IO;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit;
using ExiledToolkit.Game;
using ExiledToolkit.Web;
using ExiledToolkit.Kit;
using NewLoopPlus.Adapters;
using NewLoopPlus.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace NewLoopPlus;

[BepInPlugin(Guid, "New Loop Plus", Version)]
[BepInDependency(ToolkitGuid, ToolkitVersion)]
[BepInDependency(WindLink.Guid, BepInDependency.DependencyFlags.SoftDependency)]
public sealed partial class Plugin : BasePlugin
{
    /// <summary>
    /// Serves both as the BepInEx plugin id and as the Harmony id the patch kit is created with.
    /// </summary>
    internal const string Guid = "com.dev.survivallog.newloopplus";
    const string Version = "0.12.3";
    const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";
    /// <summary>
    /// A version range rather than a single version, as the BepInDependency attribute reads it.
    /// </summary>
    const string ToolkitVersion = ">=0.30.0";

    const string LogFileName = "new-loop-plus.log";
    const string TalentsFileName = "NewLoopPlus.Talents.json";
    const string MuscleMemoryFileName = "NewLoopPlus.MuscleMemory.txt";
    /// <summary>
    /// The top of every multiplier's accepted range; the bottom is 0.
    /// </summary>
    const float MaxMultiplier = 100f;

    // Tag for a setting that is read once at startup, so changing it takes effect when you next
    // start the game.
    const string AppliesAtRestart = "ModManager.Restart";

    public override void Load()
    {
        // Every part below is given this log's Write, so all of them write to the one log.
        var log = new ModLog(Log, LogFileName);
        var patcher = new PatchKit(new HarmonyLib.Harmony(Guid), log.Write, 1);
        var page = new WebPage(log.Write);
        var talentsPath = Path.Combine(Paths.ConfigPath, TalentsFileName);
        var talentsTab = new TalentsTab(talentsPath, page, log.Write);
        log.Write("===== New Loop Plus " + Version + " started");
        CompanionBuffs.Apply(patcher);
        DroneReturnShow.Apply(patcher);
        // The ticker gets its inbox, page, talents tab, flow and log through static fields, all
        // set before AddComponent adds it.
        EndRunTicker.Messages = PageInbox.Listen("slmod|newloopplus|");
        EndRunTicker.Page = page;
        EndRunTicker.Talents = talentsTab;
        // The same EndRun goes to the ticker and to the button, so an end under way is held in one
        // object.
        var endRun = new EndRun(new GameRun(log.Write), page, log.Write);
        EndRunTicker.Flow = endRun;
        EndRunTicker.Log = log.Write;
        AddComponent<EndRunTicker>();
        AddEndRunButton(endRun);
        LoopStartBonus.Apply(patcher, log.Write);
        ExtraPick.Apply(patcher, log.Write);
        SecondWind.Apply(patcher, log.Write);
        LuckyFinds.Apply(patcher);
        Tinkerer.Apply(patcher, log.Write);
        MentalToughnessUses.Apply(patcher, log.Write);
        ExploreTravelHooks.Prepare(patcher);
        LoanTierHooks.Prepare(patcher);
        // Read once: when it is off, the endless reward patches are never applied, and the same
        // value is later handed to TalentTables.
        EndlessRewardsSetting.On = BindEndlessEverywhere().Value;
        if (EndlessRewardsSetting.On) EndlessRewardHooks.Apply(patcher, log.Write);
        LiveSettings.Watch(
            BindStartingBonus(),
            bonus => LoopStartBonus.Bonus = bonus
        );
        UninstallPrep.Log = log.Write;
        LiveSettings.Watch(BindUninstallPrep(), UninstallPrep.Set);
        // Whether Wind Power took the wind talents also decides whether the loaded talents keep
        // them.
        talentsTab.HasWindPower = LinkWind(log.Write);
        var talents = TalentFileStore.Load(talentsPath, log.Write);
        StartScaling(BindCosts(log.Write), talentsTab.HasWindPower ? talents : WindLink.WithoutWind(talents), talentsTab, log.Write);
    }

    // Hands the wind talents to Wind Power when it is installed. Returns whether that worked.
    static bool LinkWind(Action<string> log)
    {
        // When Wind Power is not loaded, its assemblies are not searched.
        if (!IL2CPPChainloader.Instance.Plugins.ContainsKey(WindLink.Guid)) return false;
        try
        {
            // The multiplier callback reads the current wind share each time Wind Power calls it,
            // not a value fixed here.
            if (WindLink.Add(AppDomain.CurrentDomain.GetAssemblies(), "New Loop Plus",
                () => WindLink.Multiplier(Perks.Share(NlpEffect.WindPower))))
            {
                log("wind talents work with Wind Power's turbines");
                return true;
            }
            log("Wind Power is older than 0.9.3, so the wind talents are left out");
        }
        catch (Exception error)
        {
            log($"could not hand the wind talents to Wind Power, so they are left out: {error.Message}");
        }
        return false;
    }

    void StartScaling(CostMultipliers costs, TalentFile talents, TalentsTab tab, Action<string> log)
    {
        // WatchPoints sets up the points tables before their Tick is added; checks are kept in the
        // order they are added.
        var pointsTables = new PointsTables(log);
        var reinforceGroups = talents.ReinforceGroups();
        WatchPoints(pointsTables, log);
        ScaleTicker.Checks.Add(pointsTables.Tick);
        ScaleTicker.Checks.Add(new TalentTables(talents, tab, log, EndlessRewardsSetting.On).Tick);
        ScaleTicker.Checks.Add(new RunStartPerks(Path.Combine(Paths.ConfigPath, MuscleMemoryFileName), log).Tick);
        ScaleTicker.Checks.Add(new PerkTables(log).Tick);
        // The reinforcement check is added only when the talent file defines reinforce groups.
        if (reinforceGroups.Count > 0)
            ScaleTicker.Checks.Add(new DoorWindowReinforcement(reinforceGroups, log).Tick);
        // When no cost multiplier changes a price, no cost check runs at all.
        if (costs.ChangesAnything)
            ScaleTicker.Checks.Add(new TalentCosts(costs, log).Tick);
        else
            log("loop reward costs are the game's");
        // After the costs, so a refund in the frame the tables load reads the scaled price.
        ScaleTicker.Checks.Add(UninstallPrep.Tick);
        ScaleTicker.Log = log;
        AddComponent<ScaleTicker>();
    }

    void WatchPoints(PointsTables tables, Action<string> log)
    {
        // Each of the five is bound with a default of 1 and a range of 0 to MaxMultiplier.
        var overall = Multiplier("Points", "OverallMultiplier",
            "Multiplies every Planning Point a run earns, on top of the three settings below. 1 changes nothing, 2 doubles it, 0.5 halves it.\n一局获得的所有信念点都乘以这个倍数，并与下面三项叠加。1 表示不变，2 为两倍，0.5 为一半。");
        var survival = Multiplier("Points", "SurvivalMultiplier",
            "Multiplies the Planning Points that survival points turn into when a run ends.\n结算时由生存点换算出的信念点乘以这个倍数。");
        var crisis = Multiplier("Points", "CrisisMultiplier",
            "Multiplies the Planning Points that crises and events reward, both during the run and at its end. Penalties stay as they are.\n危机与事件奖励的信念点（局内获得的和结算时获得的）乘以这个倍数。扣除的信念点不变。");
        var record = Multiplier("Points", "RecordMultiplier",
            "Multiplies the Planning Points paid for each survived day.\n每存活一天所得的信念点乘以这个倍数。");
        var endless = Multiplier("Endless", "StartingPointsMultiplier",
            "Multiplies the Planning Points a new endless game starts with (normally 500). 0 starts with none.\n新开无尽模式时初始信念点（原本为 500）乘以这个倍数。0 为没有初始信念点。");
        // One callback watches all five entries and rebuilds the whole PointsMultipliers from
        // their current values, so a change to any one of them sends all five again.
        LiveSettings.Watch(() =>
        {
            // Each value is rounded to four decimals first, so 1.23456 is used as 1.2346.
            var multipliers = new PointsMultipliers(Rounded(overall), Rounded(survival), Rounded(crisis), Rounded(record), Rounded(endless));
            tables.Use(multipliers);
            log(multipliers.ChangesAnything ? $"Planning Points multipliers: {multipliers}" : "Planning Points multipliers are all 1, points are the game's");
        }, overall, survival, crisis, record, endless);
    }

    /// <summary>
    /// Values outside 0 to StartingBonus.Max fall outside the accepted range.
    /// </summary>
    ConfigEntry<int> BindStartingBonus() => Config.Bind("Loop", "StartingBonus", 0,
        new ConfigDescription(
            "Extra Planning Points paid at the start of each new loop, as the loop reward screen opens after a run, so they can be spent there. 0 pays none.\n每次开始新轮回时额外获得的信念点，在一局结束后打开轮回奖励界面时发放，可以当场使用。0 为不发放。",
            new AcceptableValueRange<int>(0, StartingBonus.Max)));

    /// <summary>
    /// Watched live, unlike the settings tagged AppliesAtRestart.
    /// </summary>
    ConfigEntry<bool> BindUninstallPrep() => Config.Bind("Uninstall", "UninstallPrep", false,
        "Turn this on before you remove New Loop Plus, then load your save. Every loop reward level the game doesn't have comes off, and the Planning Points you paid for those levels come back: levels above a reward's normal top level, and the rewards New Loop Plus adds. Then save the game, quit, and remove NewLoopPlus.dll. new-loop-plus.log lists what was changed. Turning this off again does not give the levels back.\n移除 New Loop Plus 之前请先打开此项，然后读取存档。游戏本身没有的天赋等级都会被移除，买这些等级花的信念点会退还：包括超过天赋原本最高等级的部分，以及 New Loop Plus 新增的天赋。然后存档、退出游戏，再删除 NewLoopPlus.dll。改了哪些东西写在 new-loop-plus.log 里。再关掉此项，等级也不会回来。");

    // Read once at startup: it decides whether the endless reward patches are applied at all, so it
    // takes effect at the next start rather than live.
    ConfigEntry<bool> BindEndlessEverywhere() => Config.Bind("Loop", "EndlessRewardsEverywhere", false,
        new ConfigDescription(
            "Offers the endless mode loop rewards in every mode, so they can be bought and work outside endless too. The camp rewards and Cartographer stay endless only. Applies at the next game start.\n在所有模式中提供无尽模式的天赋，在无尽模式之外也能购买并生效。营地类天赋和「地图学家」仍只限无尽模式。下次启动游戏时生效。",
            null, AppliesAtRestart));

    /// <summary>
    /// Both cost settings carry AppliesAtRestart and are read only here. For example, "1001:0.5,
    /// 2017:2, abc" gives two per-talent multipliers, and "abc" is logged and skipped; a negative
    /// multiplier such as "1001:-1" is skipped the same way.
    /// </summary>
    CostMultipliers BindCosts(Action<string> log)
    {
        var general = Rounded(Multiplier("Costs", "CostMultiplier",
            "Multiplies what every loop reward upgrade costs in Planning Points. 1 keeps the normal price, 0.5 halves it, 0 makes upgrades free.\n所有天赋升级消耗的信念点乘以这个倍数。1 为原价，0.5 为半价，0 为免费。", AppliesAtRestart));
        var overrides = CostOverrides.Parse(Config.Bind("Costs", "TalentCostOverrides", "",
            new ConfigDescription(
                "Gives single loop rewards their own cost multiplier in place of CostMultiplier, as talent ID:multiplier pairs separated by commas. Example: 1001:0.5, 2017:2\n为单个天赋设置自己的消耗倍数（代替 CostMultiplier），格式为 天赋ID:倍数，用逗号分隔。例如：1001:0.5, 2017:2",
                null, AppliesAtRestart)).Value);
        // Each skipped entry gets its own log line with the trimmed text.
        foreach (var rejected in overrides.Rejected)
            log($"TalentCostOverrides: could not read \"{rejected}\", it was skipped (use talentId:multiplier, such as 1001:0.5)");
        return new CostMultipliers(general, overrides.PerTalent);
    }

    /// <summary>
    /// Any tags passed in go into the ConfigDescription; here only CostMultiplier passes one.
    /// </summary>
    ConfigEntry<float> Multiplier(string section, string key, string description, params object[] tags)
        => Config.Bind(section, key, 1f,
            new ConfigDescription(description, new AcceptableValueRange<float>(0, MaxMultiplier), tags));

    /// <summary>
    /// Rounding to four decimals also removes the float-to-double error, so 0.1f becomes exactly
    /// 0.1 rather than 0.10000000149.
    /// </summary>
    static double Rounded(ConfigEntry<float> entry) => Math.Round(entry.Value, 4);
}
