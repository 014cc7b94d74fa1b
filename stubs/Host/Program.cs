// The stand-in host, the mod's start here: dotnet run --project stubs/Host -- GAMEDIR
// It loads the game from GAMEDIR/game.json, starts New Loop Plus as BepInEx would, and then
// reads commands from standard input, a line each, so a user (or a file piped in) plays the game.
// Each command makes one game moment happen through the game's own (patched) method and prints
// what came back. "help" lists them.
using System.Globalization;
using ExiledToolkit.Game;
using ExiledToolkit.Web;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.Battle.Show;
using GameCore.HotUpdate.ReduxUI;
using Il2 = Il2CppSystem.Collections.Generic;

namespace Host;

public static class Program
{
    private const float FrameSeconds = 0.5f;

    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project stubs/Host -- GAMEDIR");
            return 2;
        }
        var game = GameFolder.Load(args[0]);
        game.Start();
        var play = new Play(game);
        PrintPage();
        for (string? line; (line = Console.ReadLine()) is not null;)
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#')) continue;
            Console.WriteLine("> " + line.Trim());
            try { play.Run(line.Trim()); }
            catch (Exception error) { Console.WriteLine("error: " + error.Message); }
            PrintPage();
        }
        return 0;
    }

    /// <summary>Each script the mod ran in the game's web UI.</summary>
    private static void PrintPage()
    {
        foreach (var script in PageScripts.Take())
            Console.WriteLine("page runs: " + (script.Length > 400 ? script[..400] + $"… ({script.Length} characters)" : script));
    }

    private sealed class Play(GameFolder game)
    {
        private readonly AgentModel _drone = new();
        private readonly Il2.List<int> _cooldown = new();
        private Il2.List<int> _offer = new();
        private bool _toldEnded;

        private BattleLogicWorld World => game.World;
        private LeadingRole Leader => World._AgentManager.GetLeadingRole()!;

        public void Run(string line)
        {
            var words = line.Split(' ', 2, StringSplitOptions.TrimEntries);
            var rest = words.Length > 1 ? words[1] : "";
            int Int(int at = 0) => int.Parse(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)[at], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "help": Console.WriteLine(Help); break;
                case "frames":
                    for (var i = rest.Length == 0 ? 1 : Int(); i > 0; i--) UnityEngine.Engine.Frame(FrameSeconds);
                    Console.WriteLine($"time {UnityEngine.Time.unscaledTime:0.#} s");
                    break;
                case "page": PageInbox.Post(rest); break;
                case "set":
                    var entry = rest.Split(' ', 3, StringSplitOptions.TrimEntries);
                    game.SetConfig(entry[0], entry[1], entry[2]);
                    Console.WriteLine($"{entry[0]}.{entry[1]} = {entry[2]} in the config file");
                    break;
                case "reload": game.Plugin!.Config.Reload(); Console.WriteLine("config file reloaded"); break;
                case "lang": GameLanguage.Chinese = rest == "zh"; Console.WriteLine("language " + (GameLanguage.Chinese ? "zh" : "en")); break;
                case "pause": World.IsPause = !World.IsPause; Console.WriteLine(World.IsPause ? "paused" : "running"); break;
                case "loop-open":
                    var before = World._FaithManager.GetFaithPoint();
                    var screen = new Reducer_Web_RebirthUpgrade();
                    screen.RA_Open(new Ac_RebirthUpgrade_Open { OpenMode = rest.Length == 0 ? 0 : Int() });
                    Console.WriteLine($"loop reward screen open {screen.IsOpen}: Planning Points {before} -> {World._FaithManager.GetFaithPoint()}");
                    break;
                case "offer":
                    _offer = World._SurvivalPlanningComponent.GetRandomSurvivalPlanIds(Int(), _cooldown, 0, 0);
                    Console.WriteLine("offer: " + string.Join(", ", _offer));
                    break;
                case "refresh":
                    _offer = World._SurvivalPlanningComponent.GetRandomSurvivalPlanIds(Int(), _offer, new Il2.List<int>(), _cooldown, 0, 0);
                    Console.WriteLine("refresh: " + string.Join(", ", _offer));
                    break;
                case "loot": Console.WriteLine("copies: " + DifficultyTools.RollExploreLootCopies(rest == "ground")); break;
                case "die":
                    Leader.Attributes.SetBaseValue_Float(AttrName.Vitality, 0, false);
                    Leader.TriggerDead();
                    Console.WriteLine($"leader {(Leader.IsDead ? "died" : "lives")}, Vitality {Leader.Attributes.GetBaseValue_Float(AttrName.Vitality)}");
                    break;
                case "buff-add": Leader.Buffs.AddBuff(Leader.InstanceId, Int()); PrintBuffs(); break;
                case "buff-remove": Leader.Buffs.RemoveBuff(Int()); PrintBuffs(); break;
                case "buff-layer": Leader.Buffs.RemoveBuffLayer(Int(), Int(1)); PrintBuffs(); break;
                case "drone": _drone.PlayDroneTimeline(rest); Console.WriteLine("drone shows: " + (_drone.Showing ?? "nothing")); break;
                case "day-end":
                    World._CountUpTimer.TriggerDaySettlement();
                    Console.WriteLine($"day {World._GameTimeManager.GetDay()}, survival points {World._SurvivalResultsManager.GetTotalPoints()}");
                    break;
                case "crisis":
                    World._DynamicEventManager.ResolveCrisisEvent(Int());
                    Console.WriteLine($"crisis Planning Points {World._DynamicEventManager.GetSettlementBeliefPoint()}, survival points {World._SurvivalResultsManager.GetTotalPoints()}");
                    break;
                case "wave":
                    World._TowerWaveManager.StartWave(new TowerWaveManager.WaveRuntimeConfig { HpMultiplier = float.Parse(rest, CultureInfo.InvariantCulture) }, "wave");
                    Console.WriteLine($"wave hp multiplier {World._TowerWaveManager.Running!.HpMultiplier}");
                    break;
                case "trap": Console.WriteLine("trap cost: " + World._TrapManager.GetCaptureDurabilityCost(game.Config._Config_Trap_Dict[Int()])); break;
                case "heat": Console.WriteLine("heat ratio: " + EnvAreaHelper.GetEndlessTalentRatio(rest)); break;
                case "loan-bonus": Console.WriteLine("phone shows loan bonus: " + WebUI_PhoneSMS.GetLoanExtraBonusByLv(Int())); break;
                case "loan-tier": Console.WriteLine("loan tier bonus: " + World._LoanSharkManager.GetExtraTierBonus(Int())); break;
                case "exposure": Console.WriteLine("max exposure bonus: " + World._ProficiencyManager.GetExploreMaxExposureBonus()); break;
                case "travel":
                    var coeff = new VehicleConfig(game.Config._Config_Vehicle_Dict[Int()].TimeCoeff).GetEffectiveTimeCoeff();
                    Console.WriteLine("time coefficient: " + coeff.ToString(CultureInfo.InvariantCulture));
                    break;
                case "salvage":
                    Console.WriteLine("salvage gives: " + string.Join(", ", World._SalvageManager.Salvage(Int()).Select(m => $"{m.Count}x {m.ItemId}")));
                    break;
                case "skill":
                    World._ProficiencyManager.SetSkillLevel(Int(), Int(1));
                    Console.WriteLine($"skill {Int()} at level {World._ProficiencyManager.GetSkillLevel(Int())}");
                    break;
                case "new-run":
                    game.NewRun();
                    Console.WriteLine($"new run, day {World._GameTimeManager.GetDay()}, Planning Points {World._FaithManager.GetFaithPoint()}");
                    break;
                case "show": Show(rest); break;
                default: Console.WriteLine($"unknown command \"{words[0]}\"; help lists them"); break;
            }
            if (game.Battle.Ended is { } ended && !_toldEnded) Console.WriteLine($"game over: {ended.Result}, leading role {ended.RoleConfigId}");
            _toldEnded = game.Battle.Ended is not null;
        }

        private void PrintBuffs() =>
            Console.WriteLine("leader buffs: " + string.Join(", ", Leader.Buffs.All.Select(b => $"{b.config.ID}x{b.BuffCount}")));

        private void Show(string what)
        {
            var config = game.Config;
            switch (what)
            {
                case "talents":
                    foreach (var row in config._Config_Talent_Dict.Values.OrderBy(r => r.ID))
                        Console.WriteLine($"talent row {row.ID}: talent {row.TalentID} lv {row.Lv} cost {row.LvUpCost} buff {row.BuffID} available {row.Available} endless {row.EndlessMode} name {Text(row.Name)}");
                    break;
                case "buffs":
                    foreach (var row in config._Config_Buff_Dict.Values.OrderBy(r => r.ID))
                        Console.WriteLine($"buff {row.ID}: effect {row.EffectConfigId} layers {row.Layer} hidden {row.IsHide}");
                    foreach (var row in config._Config_Effect_Dict.Values.OrderBy(r => r.ID))
                        Console.WriteLine($"effect {row.ID}: {row.ConfigName} IntValue0 {row.IntValue0} IntValue1 {row.IntValue1} FloatValue0 {row.FloatValue0}");
                    break;
                case "settings":
                    foreach (var (key, row) in config._Config_GlobalSetting_Dict)
                        Console.WriteLine($"setting {key}: Params1 {row.Params1} Params2 {row.Params2}");
                    foreach (var (id, row) in config._Config_Vehicle_Dict) Console.WriteLine($"vehicle {id}: price {row.Price}");
                    foreach (var (id, row) in config._Config_DynamicEvent_Dict) Console.WriteLine($"event {id}: Planning Points {row.BeliefPoint}");
                    Console.WriteLine($"cached: survival to belief {GameKey._GlobalSetting_SurvivalToBelief}, record reward {GameKey._GlobalSetting_RecordRewardBelief}, endless start {GameKey._GlobalSetting_EndlessStartBelief}, drone trip {GameKey._GlobalSetting_StrangerTradeDroneRoundtripSec}");
                    break;
                case "save":
                    var save = game.Saves.gameSave!;
                    Console.WriteLine($"save: Planning Points {save.BeliefPoint}, casual {save.Casual}, endless {save.EndlessActive}, challenge {save.ChallengeTargetId}, tags {string.Join(", ", save.Tags)}");
                    Console.WriteLine("talent levels: " + string.Join(", ", save.TalentData.TalentLevelMap.OrderBy(p => p.Key).Select(p => $"{p.Key}={p.Value}")));
                    break;
                case "world":
                    Console.WriteLine($"day {World._GameTimeManager.GetDay()}, paused {World.IsPause}, Planning Points {World._FaithManager.GetFaithPoint()}, survival points {World._SurvivalResultsManager.GetTotalPoints()}, crisis points {World._DynamicEventManager.GetSettlementBeliefPoint()}");
                    Console.WriteLine("skills: " + string.Join(", ", World._ProficiencyManager.SkillLevels.Select(p => $"{p.Key}={p.Value}")));
                    PrintBuffs();
                    foreach (var piece in World._AgentManager.Agents.OfType<Furniture>())
                        Console.WriteLine($"furniture {piece.InstanceId} slot {piece.SlotType}: buffs {string.Join(", ", piece.Buffs.All.Select(b => b.config.ID))}");
                    break;
                case "log": Console.Write(File.ReadAllText(game.LogPath)); break;
                case "claims":
                    foreach (var claim in ExiledToolkit.Claims.All) Console.WriteLine($"{claim.Owner} {claim.Table} {claim.Id} {claim.Field} = {claim.Value}");
                    break;
                case "hooks":
                    foreach (var method in HarmonyLib.Harmony.GetAllPatchedMethods())
                        Console.WriteLine($"hooked {method.DeclaringType?.Name}.{method.Name}");
                    break;
                case "wind":
                    foreach (var (source, boost) in WindPower.WindBoosts.All) Console.WriteLine($"Wind Power boost from {source}: {boost()}");
                    break;
                default: Console.WriteLine("show talents|buffs|settings|save|world|log|claims|hooks|wind"); break;
            }
        }

        private string Text(string key) =>
            game.Config.customCache.EnglishLanguageMap.TryGetValue(key, out var text) ? $"{key} \"{text}\"" : key;
    }

    private const string Help = """
        frames N            N frames pass (half a second each)
        page MESSAGE        the page posts MESSAGE, such as slmod|newloopplus|talents|load
        set SECTION KEY V   sets a value in the mod's config file; reload applies it
        reload              the config file is read again
        lang zh|en          the game's language
        pause               the pause menu opens or closes
        loop-open [MODE]    the loop reward screen opens (mode 0: after a run)
        offer DAY           the day's reward offer; refresh DAY redraws it
        loot [ground]       a find's copies are rolled
        die                 the leader's Vitality drops to 0 and it dies
        buff-add ID, buff-remove ID, buff-layer ID N    the leader's buffs
        drone Dispatch|Return   the drone's timeline plays
        day-end, crisis ID, wave HP, trap ID, heat EFFECT   the run's moments
        loan-bonus LV, loan-tier T      the phone's loan bonus and a loan tier's
        exposure, travel VEHICLE        the exposure bonus and a vehicle's time coefficient
        salvage ITEM        one salvage click on an item
        skill ID LEVEL      the leader's skill reaches LEVEL during the run
        new-run             a new run starts
        show talents|buffs|settings|save|world|log|claims|hooks|wind
        """;
}
