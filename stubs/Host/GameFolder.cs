// Part of the stand-in host: loads the game's tables, save and world from GAMEDIR/game.json and
// registers them as the game's live instances, then starts BepInEx's part: the paths, the loaded
// plug-ins, and New Loop Plus itself.
using System.Text.Json;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.CalculateModule;
using Il2 = Il2CppSystem.Collections.Generic;

namespace Host;

public sealed class GameFolder
{
    public sealed class WorldFile
    {
        public sealed class Agent
        {
            public int ConfigId { get; set; }
            public float Vitality { get; set; }
            public int Slot { get; set; }
        }

        public int Day { get; set; } = 1;
        public int SurvivalPoints { get; set; }
        public int FaithPoints { get; set; }
        public int RecordRewardPaidDay { get; set; } = -1;
        public int ExposureBonus { get; set; }
        public Agent Leader { get; set; } = new();
        public List<Agent> Furniture { get; set; } = [];
        public Dictionary<int, int> Skills { get; set; } = [];
        public Il2.List<MapPoint> MapPoints { get; set; } = new();
    }

    public sealed class GameFile
    {
        public bool WindPower { get; set; }
        public bool Chinese { get; set; }
        public List<Config_Talent> Talents { get; set; } = [];
        public List<Config_Buff> Buffs { get; set; } = [];
        public List<Config_Effect> Effects { get; set; } = [];
        public List<Config_Item> Items { get; set; } = [];
        public Il2.Dictionary<string, Config_GlobalSetting> GlobalSettings { get; set; } = new();
        public Il2.Dictionary<int, Config_Vehicle> Vehicles { get; set; } = new();
        public Il2.Dictionary<int, Config_Trap> Traps { get; set; } = new();
        public Il2.Dictionary<int, Config_DynamicEvent> Events { get; set; } = new();
        public Il2.Dictionary<int, Config_DailyRandom> Days { get; set; } = new();
        public Il2.Dictionary<int, Il2.List<int>> RandomGroups { get; set; } = new();
        public Il2.Dictionary<string, string> TextsEn { get; set; } = new();
        public Il2.Dictionary<string, string> TextsZh { get; set; } = new();
        public GameSaveData Save { get; set; } = new();
        public WorldFile World { get; set; } = new();
    }

    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public required string Dir { get; init; }
    public required GameFile File { get; init; }
    public required ConfigManager Config { get; init; }
    public required GameSaveManager Saves { get; init; }
    public required BattleMain Battle { get; init; }
    public NewLoopPlus.Plugin? Plugin { get; private set; }
    public BattleLogicWorld World => GameSingleton.Existing<BattleLogicWorld>()!;
    public string LogPath => Path.Combine(Paths.BepInExRootPath, "new-loop-plus.log");

    /// <summary>Reads GAMEDIR/game.json and makes its tables, save and world the game's live ones.</summary>
    public static GameFolder Load(string dir)
    {
        var file = JsonSerializer.Deserialize<GameFile>(System.IO.File.ReadAllText(Path.Combine(dir, "game.json")), Options)
            ?? throw new InvalidDataException("game.json is empty");
        var config = new ConfigManager
        {
            _Config_Talent_Dict = ById(file.Talents, row => row.ID),
            _Config_Buff_Dict = ById(file.Buffs, row => row.ID),
            _Config_Effect_Dict = ById(file.Effects, row => row.ID),
            _Config_Item_Dict = ById(file.Items, row => row.ID),
            _Config_GlobalSetting_Dict = file.GlobalSettings,
            _Config_Vehicle_Dict = file.Vehicles,
            _Config_Trap_Dict = file.Traps,
            _Config_DynamicEvent_Dict = file.Events,
            _Config_DailyRandom_Dict = file.Days,
            _Config_RandomGroup_Dict = file.RandomGroups,
            customCache = new CustomCache { EnglishLanguageMap = file.TextsEn, ChineseLanguageMap = file.TextsZh },
        };
        var saves = new GameSaveManager { gameSave = file.Save };
        var battle = new BattleMain();
        GameSingleton.Set(config);
        GameSingleton.Set(saves);
        GameSingleton.Set(battle);
        GameLanguage.Chinese = file.Chinese;
        var game = new GameFolder { Dir = dir, File = file, Config = config, Saves = saves, Battle = battle };
        game.NewRun();
        return game;
    }

    /// <summary>Sets BepInEx's paths under the game folder, and creates and loads New Loop Plus.</summary>
    public NewLoopPlus.Plugin Start()
    {
        // When BepInEx runs inside the game, its preloader sets these paths from the game's
        // executable, and the IL2CPP chainloader finds, constructs and loads every plug-in itself,
        // filling its Plugins table from what it found. Here the paths come from the game folder
        // instead, only New Loop Plus is created and has its Load called directly, and Wind Power
        // counts as loaded just when game.json's WindPower flag is set, as an empty PluginInfo
        // under its GUID.
        Paths.SetGameRoot(Dir);
        if (File.WindPower) IL2CPPChainloader.Instance.Plugins[NewLoopPlus.Core.WindLink.Guid] = new PluginInfo();
        Plugin = new NewLoopPlus.Plugin();
        Plugin.Load();
        return Plugin;
    }

    /// <summary>A new run in a fresh world made from game.json's world.</summary>
    public BattleLogicWorld NewRun()
    {
        var from = File.World;
        var world = new BattleLogicWorld();
        world._CountUpTimer._Day_k__BackingField = from.Day;
        world._SurvivalResultsManager.AddSurvivalPoint(from.SurvivalPoints);
        world._FaithManager.AddFaithPoint(from.FaithPoints, "Start");
        world._FaithManager.RecordRewardPaidDay = from.RecordRewardPaidDay;
        world._ProficiencyManager.ExploreMaxExposureBonus = from.ExposureBonus;
        foreach (var (skill, level) in from.Skills) world._ProficiencyManager.SetSkillLevel(skill, level);
        world._MapManager.Points = from.MapPoints;
        var leader = new LeadingRole { InstanceId = 1, AgentConfigId = from.Leader.ConfigId };
        leader.Attributes.SetBaseValue_Float(AttrName.Vitality, from.Leader.Vitality, false);
        world._AgentManager.Agents.Add(leader);
        var id = 2L;
        foreach (var piece in from.Furniture)
            world._AgentManager.Agents.Add(new Furniture { InstanceId = id++, AgentConfigId = piece.ConfigId, SlotType = piece.Slot });
        Battle.StartRun(world);
        return world;
    }

    /// <summary>Sets one entry in the mod's config file, as a user editing it would; a reload applies it.</summary>
    public void SetConfig(string section, string key, string value)
    {
        var path = Plugin!.Config.ConfigFilePath;
        var current = "";
        var lines = System.IO.File.ReadAllLines(path).Select(line =>
        {
            if (line.StartsWith('[')) current = line.Trim('[', ']');
            return current == section && line.StartsWith(key + " =") ? $"{key} = {value}" : line;
        }).ToList();
        System.IO.File.WriteAllLines(path, lines);
    }

    private static Il2.Dictionary<int, T> ById<T>(IEnumerable<T> rows, Func<T, int> id)
    {
        var table = new Il2.Dictionary<int, T>();
        foreach (var row in rows) table[id(row)] = row;
        return table;
    }
}
