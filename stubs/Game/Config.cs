// Stand-in for the game (its config tables, keys, counters and save): plain classes with only the
// fields and methods the mod touches. Like the game's IL2CPP rows, each row has a backing field
// for every value and a property of the value's own name.
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using ExiledToolkit.Game;
using GameCore.HotUpdate.CalculateModule;
using GameCore.HotUpdate.Menu;

namespace GameCore.HotUpdate
{
    public sealed class Config_Talent : Il2CppObjectBase
    {
        public int _ID_k__BackingField, _TalentID_k__BackingField, _Lv_k__BackingField, _Type_k__BackingField,
            _LvUpCost_k__BackingField, _BuffID_k__BackingField, _EndlessMode_k__BackingField,
            _Available_k__BackingField, _ShowType_k__BackingField;
        public string _Name_k__BackingField = "", _Name_Local_k__BackingField = "", _Dec_k__BackingField = "",
            _Dec_Local_k__BackingField = "", _LvParaShow_k__BackingField = "", _LvParaShow_Local_k__BackingField = "",
            _Icon_k__BackingField = "", _WebIcon_k__BackingField = "";

        public int ID { get => _ID_k__BackingField; set => _ID_k__BackingField = value; }
        public int TalentID { get => _TalentID_k__BackingField; set => _TalentID_k__BackingField = value; }
        public int Lv { get => _Lv_k__BackingField; set => _Lv_k__BackingField = value; }
        public int Type { get => _Type_k__BackingField; set => _Type_k__BackingField = value; }
        public int LvUpCost { get => _LvUpCost_k__BackingField; set => _LvUpCost_k__BackingField = value; }
        public int BuffID { get => _BuffID_k__BackingField; set => _BuffID_k__BackingField = value; }
        public int EndlessMode { get => _EndlessMode_k__BackingField; set => _EndlessMode_k__BackingField = value; }
        public int Available { get => _Available_k__BackingField; set => _Available_k__BackingField = value; }
        public int ShowType { get => _ShowType_k__BackingField; set => _ShowType_k__BackingField = value; }
        public string Name { get => _Name_k__BackingField; set => _Name_k__BackingField = value; }
        public string Name_Local { get => _Name_Local_k__BackingField; set => _Name_Local_k__BackingField = value; }
        public string Dec { get => _Dec_k__BackingField; set => _Dec_k__BackingField = value; }
        public string Dec_Local { get => _Dec_Local_k__BackingField; set => _Dec_Local_k__BackingField = value; }
        public string LvParaShow { get => _LvParaShow_k__BackingField; set => _LvParaShow_k__BackingField = value; }
        public string LvParaShow_Local { get => _LvParaShow_Local_k__BackingField; set => _LvParaShow_Local_k__BackingField = value; }
        public string Icon { get => _Icon_k__BackingField; set => _Icon_k__BackingField = value; }
        public string WebIcon { get => _WebIcon_k__BackingField; set => _WebIcon_k__BackingField = value; }
    }

    public sealed class Config_Buff : Il2CppObjectBase
    {
        public int _ID_k__BackingField, _EffectConfigId_k__BackingField, _Layer_k__BackingField = 1;
        public bool _IsHide_k__BackingField;

        public int ID { get => _ID_k__BackingField; set => _ID_k__BackingField = value; }
        public int EffectConfigId { get => _EffectConfigId_k__BackingField; set => _EffectConfigId_k__BackingField = value; }
        public bool IsHide { get => _IsHide_k__BackingField; set => _IsHide_k__BackingField = value; }
        /// <summary>The layers (uses) the buff starts with.</summary>
        public int Layer { get => _Layer_k__BackingField; set => _Layer_k__BackingField = value; }
    }

    public sealed class Config_Effect : Il2CppObjectBase
    {
        public int _ID_k__BackingField, _IntValue0_k__BackingField, _IntValue1_k__BackingField;
        public float _FloatValue0_k__BackingField;
        public string _ConfigName_k__BackingField = "";

        public int ID { get => _ID_k__BackingField; set => _ID_k__BackingField = value; }
        public string ConfigName { get => _ConfigName_k__BackingField; set => _ConfigName_k__BackingField = value; }
        public int IntValue0 { get => _IntValue0_k__BackingField; set => _IntValue0_k__BackingField = value; }
        public int IntValue1 { get => _IntValue1_k__BackingField; set => _IntValue1_k__BackingField = value; }
        public float FloatValue0 { get => _FloatValue0_k__BackingField; set => _FloatValue0_k__BackingField = value; }
    }

    public sealed class Config_Item : Il2CppObjectBase
    {
        public int ID { get; set; }
        public string Icon { get; set; } = "";
        public string WebIcon { get; set; } = "";
        /// <summary>The materials one salvage click gives, one each.</summary>
        public List<int> Salvage { get; set; } = new();
    }

    public sealed class Config_GlobalSetting : Il2CppObjectBase
    {
        public int _Params1_k__BackingField;
        public float _Params2_k__BackingField;

        public int Params1 { get => _Params1_k__BackingField; set => _Params1_k__BackingField = value; }
        public float Params2 { get => _Params2_k__BackingField; set => _Params2_k__BackingField = value; }
    }

    public sealed class Config_Trap : Il2CppObjectBase
    {
        public int ID { get; set; }
        public int CaptureDurabilityCost { get; set; }
    }

    /// <summary>A crisis or event and the Planning Points resolving it pays (a penalty is negative).</summary>
    public sealed class Config_DynamicEvent : Il2CppObjectBase
    {
        public int _BeliefPoint_k__BackingField;

        public int BeliefPoint { get => _BeliefPoint_k__BackingField; set => _BeliefPoint_k__BackingField = value; }
    }

    /// <summary>A day's reward groups and how many rewards each gives.</summary>
    public sealed class Config_DailyRandom : Il2CppObjectBase
    {
        public List<int> RandomPlanID { get; set; } = new();
        public List<int> RandomAmount { get; set; } = new();
    }

    public sealed class CustomCache
    {
        public Dictionary<string, string> EnglishLanguageMap { get; set; } = new();
        public Dictionary<string, string> ChineseLanguageMap { get; set; } = new();
    }

    public sealed class ConfigManager
    {
        public Dictionary<int, Config_Talent> _Config_Talent_Dict = new();
        public Dictionary<int, Config_Buff> _Config_Buff_Dict = new();
        public Dictionary<int, Config_Effect> _Config_Effect_Dict = new();
        public Dictionary<int, Config_Item> _Config_Item_Dict = new();
        public Dictionary<string, Config_GlobalSetting> _Config_GlobalSetting_Dict = new();
        public Dictionary<int, Config_Vehicle> _Config_Vehicle_Dict = new();
        public Dictionary<int, Config_Trap> _Config_Trap_Dict = new();
        public Dictionary<int, Config_DynamicEvent> _Config_DynamicEvent_Dict = new();
        public Dictionary<int, Config_DailyRandom> _Config_DailyRandom_Dict = new();
        /// <summary>The reward groups: each group's rewards in the order they are drawn.</summary>
        public Dictionary<int, List<int>> _Config_RandomGroup_Dict = new();
        public CustomCache customCache = new();

        public Config_DailyRandom? GetDailyRandomConfig(int day) => Find(_Config_DailyRandom_Dict, day);

        public Config_Talent? GetTalentConfig(int talentId, int lv) =>
            _Config_Talent_Dict.Values.FirstOrDefault(row => row.TalentID == talentId && row.Lv == lv);

        public Config_Buff? Get_Config_Buff(int id) => Find(_Config_Buff_Dict, id);

        public Config_Effect? Get_Config_Effect(int id) => Find(_Config_Effect_Dict, id);

        private static T? Find<T>(Dictionary<int, T> table, int id) where T : class =>
            table.TryGetValue(id, out var row) ? row : null;
    }

    /// <summary>The game's global setting keys, and its cached copies of their values (0 until first read).</summary>
    public static class GameKey
    {
        public static readonly string Key_GlobalSetting_StrangerTradeDroneRoundtripSec = "StrangerTradeDroneRoundtripSec";
        public static readonly string Key_GlobalSetting_CookingQuality_FreshBonus = "CookingQuality_FreshBonus";
        public static readonly string Key_GlobalSetting_CookingQuality_ExactMatchBonus = "CookingQuality_ExactMatchBonus";
        public static readonly string Key_GlobalSetting_Neighbor_AffinitySend = "Neighbor_AffinitySend";
        public static readonly string Key_GlobalSetting_Companion_AffinitySend = "Companion_AffinitySend";
        public static readonly string Key_GlobalSetting_CookingMultiPot_UnlockLevel = "CookingMultiPot_UnlockLevel";
        public static readonly string Key_GlobalSetting_SurvivalToBelief = "SurvivalToBelief";
        public static readonly string Key_GlobalSetting_RecordRewardBelief = "RecordRewardBelief";
        public static readonly string Key_GlobalSetting_EndlessStartBelief = "EndlessStartBelief";

        public static int _GlobalSetting_StrangerTradeDroneRoundtripSec, _GlobalSetting_CookingQuality_FreshBonus,
            _GlobalSetting_CookingQuality_ExactMatchBonus, _GlobalSetting_Neighbor_AffinitySend,
            _GlobalSetting_Companion_AffinitySend, _GlobalSetting_RecordRewardBelief, _GlobalSetting_EndlessStartBelief;
        public static float _GlobalSetting_CookingMultiPot_UnlockLevel, _GlobalSetting_SurvivalToBelief;

        public static int GlobalSetting_StrangerTradeDroneRoundtripSec => Cached(ref _GlobalSetting_StrangerTradeDroneRoundtripSec, Key_GlobalSetting_StrangerTradeDroneRoundtripSec);
        public static int GlobalSetting_CookingQuality_FreshBonus => Cached(ref _GlobalSetting_CookingQuality_FreshBonus, Key_GlobalSetting_CookingQuality_FreshBonus);
        public static int GlobalSetting_CookingQuality_ExactMatchBonus => Cached(ref _GlobalSetting_CookingQuality_ExactMatchBonus, Key_GlobalSetting_CookingQuality_ExactMatchBonus);
        public static int GlobalSetting_Neighbor_AffinitySend => Cached(ref _GlobalSetting_Neighbor_AffinitySend, Key_GlobalSetting_Neighbor_AffinitySend);
        public static int GlobalSetting_Companion_AffinitySend => Cached(ref _GlobalSetting_Companion_AffinitySend, Key_GlobalSetting_Companion_AffinitySend);
        public static int GlobalSetting_RecordRewardBelief => Cached(ref _GlobalSetting_RecordRewardBelief, Key_GlobalSetting_RecordRewardBelief);
        public static int GlobalSetting_EndlessStartBelief => Cached(ref _GlobalSetting_EndlessStartBelief, Key_GlobalSetting_EndlessStartBelief);

        public static float GlobalSetting_CookingMultiPot_UnlockLevel =>
            _GlobalSetting_CookingMultiPot_UnlockLevel != 0 ? _GlobalSetting_CookingMultiPot_UnlockLevel
                : _GlobalSetting_CookingMultiPot_UnlockLevel = Row(Key_GlobalSetting_CookingMultiPot_UnlockLevel)?.Params2 ?? 0;

        public static float GlobalSetting_SurvivalToBelief =>
            _GlobalSetting_SurvivalToBelief != 0 ? _GlobalSetting_SurvivalToBelief
                : _GlobalSetting_SurvivalToBelief = Row(Key_GlobalSetting_SurvivalToBelief)?.Params2 ?? 0;

        /// <summary>True while the run is an endless game and nothing else.</summary>
        public static bool IsPureEndlessActive =>
            GameSingleton.Existing<GameSaveManager>()?.gameSave is { EndlessActive: true, ChallengeTargetId: 0 };

        public static bool IsCasualSave(GameSaveData save) => save.Casual;

        private static int Cached(ref int cache, string key) => cache != 0 ? cache : cache = Row(key)?.Params1 ?? 0;

        private static Config_GlobalSetting? Row(string key) =>
            GameSingleton.Existing<ConfigManager>()?._Config_GlobalSetting_Dict is { } rows && rows.TryGetValue(key, out var row) ? row : null;
    }

    /// <summary>The run's named counters; a new run starts them all at 0.</summary>
    public static class GameCounter
    {
        private static readonly System.Collections.Generic.Dictionary<string, int> Counters = [];

        public static int GetCounter(string key) => Counters.TryGetValue(key, out var value) ? value : 0;

        public static void SetCounter(string key, int value) => Counters[key] = value;

        public static void Clear() => Counters.Clear();
    }

    /// <summary>The run just played, as the save keeps it.</summary>
    public sealed class RunProgress
    {
        public bool IsFaithSettled { get; set; }
        /// <summary>The stages the run's end has paid, as the save file lists them.</summary>
        public int[] SettledStages { get; set; } = [];
        [System.Text.Json.Serialization.JsonIgnore]
        public Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<int> FaithSettledStages => SettledStages;
        /// <summary>The Planning Points the run's end paid.</summary>
        public int FaithSettledTotal { get; set; }
    }

    public sealed class GameSaveData : Il2CppObjectBase
    {
        public int ChallengeTargetId { get; set; }
        public bool EndlessActive { get; set; }
        public bool Casual { get; set; }
        /// <summary>The Planning Points the save holds between runs.</summary>
        public int BeliefPoint { get; set; }
        public RunProgress? CurSave { get; set; }
        public TalentData TalentData { get; set; } = new();
        /// <summary>The unlock tags the save holds, such as a trading post's.</summary>
        public List<string> Tags { get; set; } = new();

        public bool HasTag(string tag) => Tags.Contains(tag);

        public void AddTag(string tag)
        {
            if (!HasTag(tag)) Tags.Add(tag);
        }
    }

    public sealed class GameSaveManager
    {
        public GameSaveData? gameSave;
        /// <summary>True while a major rebirth is being committed, when the loop screen reopens without a new loop.</summary>
        public bool IsMajorRebirthCommitWindow;
    }
}

namespace GameCore.HotUpdate.CalculateModule
{
    using Il2CppInterop.Runtime.InteropTypes;

    public sealed class Config_Vehicle : Il2CppObjectBase
    {
        public int _Price_k__BackingField;

        public int Price { get => _Price_k__BackingField; set => _Price_k__BackingField = value; }
        /// <summary>How much of a trip's time the vehicle takes: 1 is on foot.</summary>
        public float TimeCoeff { get; set; } = 1f;
    }
}

namespace GameCore.HotUpdate.Menu
{
    using Il2CppSystem.Collections.Generic;

    public sealed class TalentData
    {
        /// <summary>The level bought of each loop reward, by talent id.</summary>
        public Dictionary<int, int> TalentLevelMap { get; set; } = new();
    }
}
