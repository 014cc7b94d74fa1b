// Stand-in for the game's battle (one run): the world and its managers, agents and their buffs,
// the day's reward offer, and the screens the mod hooks. Only the fields and methods the mod
// touches; each method the mod patches does what its name says in the plainest way.
using System.Runtime.CompilerServices;
using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using Sys = System.Collections.Generic;

namespace GameCore.HotUpdate.Battle
{
    public enum BattleResult { Win, Out }

    public enum GameMode { Normal, Shelter }

    public sealed class BattleMain
    {
        public bool _IsLoadingFinished = true;

        public bool IsGameOver { get; private set; }

        /// <summary>How the run ended and the role it ended with, once it has.</summary>
        public (BattleResult Result, int RoleConfigId)? Ended { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GameOver(BattleResult result, int roleConfigId, BaseAgent? killer, Il2CppSystem.Nullable<UnityEngine.Vector3> position,
            int reason, bool isQuit)
        {
            IsGameOver = true;
            Ended = (result, roleConfigId);
        }

        /// <summary>Starts a new run in <paramref name="world"/>: the run's counters start at 0, the leader
        /// gets the buff of each loop reward level the save holds, and a new endless game starts with its
        /// Planning Points.</summary>
        public void StartRun(BattleLogicWorld world)
        {
            IsGameOver = false;
            Ended = null;
            GameCounter.Clear();
            GameSingleton.Set(world);
            var save = GameSingleton.Existing<GameSaveManager>()?.gameSave;
            var configs = GameSingleton.Existing<ConfigManager>();
            if (save is null || configs is null) return;
            var leader = world._AgentManager.GetLeadingRole();
            foreach (var (talent, level) in save.TalentData.TalentLevelMap.ToList())
                if (leader is not null && configs.GetTalentConfig(talent, level) is { } row && configs.Get_Config_Buff(row.BuffID) is not null)
                    leader.Buffs.AddBuff(leader.InstanceId, row.BuffID);
            if (save.EndlessActive) world._FaithManager.AddFaithPoint(GameKey.GlobalSetting_EndlessStartBelief, "EndlessStart");
        }
    }

    public static class EnvAreaHelper
    {
        /// <summary>What an endless heat reward pays: the leader's buffs running that effect, in pure endless only.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetEndlessTalentRatio(string effect) =>
            GameKey.IsPureEndlessActive && GameSingleton.Existing<BattleLogicWorld>()?._AgentManager.GetLeadingRole() is { } leader
                ? leader.Buffs.GetTalentEffectRatio(effect)
                : 0f;
    }
}

namespace GameCore.HotUpdate.Battle.Logic
{
    public sealed class BattleLogicWorld
    {
        public AgentManager _AgentManager = new();
        public CountUpTimer _CountUpTimer = new();
        public GameTimeManager _GameTimeManager;
        public SurvivalResultsManager _SurvivalResultsManager = new();
        public DynamicEventManager _DynamicEventManager = new();
        public FaithManager _FaithManager = new();
        public ProficiencyManager _ProficiencyManager = new();
        public TrapManager _TrapManager = new();
        public TowerWaveManager _TowerWaveManager = new();
        public LoanSharkManager _LoanSharkManager = new();
        public SurvivalPlanningComponent _SurvivalPlanningComponent = new();
        public SalvageManager _SalvageManager = new();
        public MapManager _MapManager = new();
        public bool IsPause;
        public GameMode GameModeKey;

        public BattleLogicWorld() => _GameTimeManager = new(_CountUpTimer);
    }

    public enum AttrName { Vitality }

    public class BaseAgent : Il2CppObjectBase
    {
        public long InstanceId { get; set; }
        public int AgentConfigId { get; set; }
        public bool IsDead { get; set; }
        public BuffComponent Buffs { get; } = new();
        public AttributeComponent Attributes { get; } = new();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TriggerDead() => IsDead = true;
    }

    public sealed class LeadingRole : BaseAgent;

    public sealed class Furniture : BaseAgent
    {
        public int SlotType { get; set; }
    }

    public static class AgentTools
    {
        public static T? GetAgentComponent<T>(BaseAgent agent) where T : class =>
            agent.Buffs as T ?? agent.Attributes as T;
    }

    public sealed class AgentManager
    {
        public Sys.List<BaseAgent> Agents { get; } = [];

        public LeadingRole? GetLeadingRole() => Agents.OfType<LeadingRole>().FirstOrDefault();

        public List<Furniture> GetHomeFurnituresBySlotType(int slotType) =>
            new(Agents.OfType<Furniture>().Where(piece => piece.SlotType == slotType));
    }

    public sealed class AttributeComponent
    {
        private readonly Sys.Dictionary<AttrName, float> _values = [];

        public float GetBaseValue_Float(AttrName name) => _values.TryGetValue(name, out var value) ? value : 0f;

        public void SetBaseValue_Float(AttrName name, float value, bool notify) => _values[name] = value;
    }

    /// <summary>One buff on an agent: its config, its layers (uses) and who released it.</summary>
    public sealed class BuffArg
    {
        public Config_Buff config = new();
        public int BuffCount;
        public long releaserId;
        public int EffectBtArgsID;
    }

    public sealed class BuffComponent
    {
        private readonly Sys.List<BuffArg> _buffs = [];

        public Sys.IReadOnlyList<BuffArg> All => _buffs;

        /// <summary>Plays the buff with the layers its config starts with.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddBuff(long releaserId, int buffId)
        {
            var config = GameSingleton.Existing<ConfigManager>()?.Get_Config_Buff(buffId)
                ?? throw new Sys.KeyNotFoundException($"there is no buff {buffId}");
            PlayBuff(releaserId, config, -1f, Math.Max(1, config.Layer), false);
        }

        public void PlayBuff(long releaserId, Config_Buff config, float duration, int layers, bool isRefresh) =>
            _buffs.Add(new BuffArg { config = config, BuffCount = layers, releaserId = releaserId, EffectBtArgsID = config.ID });

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveBuff(int effectBtArgsId) => _buffs.RemoveAll(buff => buff.EffectBtArgsID == effectBtArgsId);

        /// <summary>A buff whose layer is used comes off whole, whatever layers it had left.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveBuffLayer(int buffId, int removeCnt) => _buffs.RemoveAll(buff => buff.config.ID == buffId);

        public List<BuffArg> SearchBuffListByBuffId(int buffId) => new(_buffs.Where(buff => buff.config.ID == buffId));

        public bool IsBuffConfigExist(int buffId) => _buffs.Any(buff => buff.config.ID == buffId);

        /// <summary>The share (FloatValue0) of every buff whose effect runs <paramref name="effect"/>.</summary>
        public float GetTalentEffectRatio(string effect)
        {
            var configs = GameSingleton.Existing<ConfigManager>();
            return _buffs.Select(buff => configs?.Get_Config_Effect(buff.config.EffectConfigId))
                .Where(row => row?.ConfigName == effect).Sum(row => row!.FloatValue0);
        }
    }

    public sealed class CountUpTimer
    {
        public int _Day_k__BackingField = 1;

        /// <summary>The day ends: the next day begins.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TriggerDaySettlement() => _Day_k__BackingField++;
    }

    public sealed class GameTimeManager(CountUpTimer timer)
    {
        public int GetDay() => timer._Day_k__BackingField;
    }

    public sealed class SurvivalResultsManager
    {
        private int _points;

        public void AddSurvivalPoint(int points) => _points += points;

        public int GetTotalPoints() => _points;
    }

    public sealed class DynamicEventManager
    {
        private int _belief;

        /// <summary>A crisis is survived: it is counted, and its Planning Points are kept for the run's end.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResolveCrisisEvent(int eventId)
        {
            GameCounter.SetCounter("crisis.survived", GameCounter.GetCounter("crisis.survived") + 1);
            if (GameSingleton.Existing<ConfigManager>()?._Config_DynamicEvent_Dict is { } events && events.TryGetValue(eventId, out var row))
                _belief += row.BeliefPoint;
        }

        public int GetSettlementBeliefPoint() => _belief;
    }

    public sealed class FaithManager
    {
        private int _points;

        /// <summary>The last day the record reward was paid for; -1 when never.</summary>
        public int RecordRewardPaidDay = -1;

        public int GetFaithPoint() => _points;

        /// <summary>Adds Planning Points; a casual save takes none.</summary>
        public bool AddFaithPoint(int points, string reason)
        {
            if (GameSingleton.Existing<GameSaveManager>()?.gameSave is { } save && GameKey.IsCasualSave(save)) return false;
            _points += points;
            return true;
        }
    }

    public sealed class ProficiencyManager
    {
        public int ExploreMaxExposureBonus;
        public Sys.Dictionary<int, int> SkillLevels = [];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetExploreMaxExposureBonus() => ExploreMaxExposureBonus;

        public int GetSkillLevel(int skill) => SkillLevels.TryGetValue(skill, out var level) ? level : 0;

        public void SetSkillLevel(int skill, int level) => SkillLevels[skill] = level;
    }

    /// <summary>A vehicle on a trip.</summary>
    public sealed class VehicleConfig(float timeCoeff)
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetEffectiveTimeCoeff() => timeCoeff;
    }

    public sealed class TrapManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetCaptureDurabilityCost(Config_Trap trap) => trap.CaptureDurabilityCost;
    }

    public sealed class TowerWaveManager
    {
        public sealed class WaveRuntimeConfig
        {
            public float HpMultiplier = 1f;
        }

        public WaveRuntimeConfig? Running { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartWave(WaveRuntimeConfig config, string waveId) => Running = config;
    }

    public sealed class LoanSharkManager
    {
        /// <summary>The extra bonus of a loan tier: the effect of that level of the loan talent, tiers 1 to 3.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetExtraTierBonus(int tier) => tier is >= 1 and <= 3 ? BonusOfLevel(tier) : 0;

        /// <summary>IntValue0 of the effect of that level of talent 1011, 0 when it has none.</summary>
        public static int BonusOfLevel(int lv)
        {
            var configs = GameSingleton.Existing<ConfigManager>();
            var buff = configs?.GetTalentConfig(1011, lv) is { } talent ? configs.Get_Config_Buff(talent.BuffID) : null;
            return buff is not null && configs!.Get_Config_Effect(buff.EffectConfigId) is { } effect ? effect.IntValue0 : 0;
        }
    }

    public static class DifficultyTools
    {
        /// <summary>How many copies of a find the player gets.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int RollExploreLootCopies(bool isGroundLoot) => 1;
    }

    public sealed class SurvivalPlanningComponent
    {
        /// <summary>The day's offer: from each of the day's groups, its amount of rewards.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<int> GetRandomSurvivalPlanIds(int day, ICollection<int> cooldownIds, int limit, int seed) =>
            Offer(day, (group, amount, offered) => GetRandomIdsFromGroup(group, amount, day, offered, cooldownIds));

        /// <summary>A refresh: the same, leaving out what is on display and what was bought.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<int> GetRandomSurvivalPlanIds(int day, List<int> displayedIds, List<int> buyedIds, ICollection<int> cooldownIds,
            int limit, int seed) =>
            Offer(day, (group, amount, offered) => GetRandomIdsFromGroup(group, amount, day, displayedIds, buyedIds, offered, cooldownIds));

        /// <summary>Up to <paramref name="count"/> rewards of a group, in the group's order, leaving out those excluded.</summary>
        public List<int> GetRandomIdsFromGroup(int groupId, int count, int day, ICollection<int>? exclude, ICollection<int>? cooldownIds) =>
            GetRandomIdsFromGroup(groupId, count, day, null, null, exclude, cooldownIds);

        public List<int> GetRandomIdsFromGroup(int groupId, int count, int day, List<int>? displayedIds, List<int>? buyedIds,
            ICollection<int>? exclude, ICollection<int>? cooldownIds)
        {
            var group = GameSingleton.Existing<ConfigManager>()?._Config_RandomGroup_Dict is { } groups && groups.TryGetValue(groupId, out var ids)
                ? ids : new List<int>();
            ICollection<int>?[] left = [displayedIds, buyedIds, exclude, cooldownIds];
            return new(group.Where(id => !left.Any(list => list?.Contains(id) == true)).Take(count));
        }

        private static List<int> Offer(int day, Func<int, int, List<int>, List<int>> draw)
        {
            var offer = new List<int>();
            var daily = GameSingleton.Existing<ConfigManager>()?.GetDailyRandomConfig(day);
            for (var i = 0; daily is not null && i < daily.RandomPlanID.Count && i < daily.RandomAmount.Count; i++)
                foreach (var id in draw(daily.RandomPlanID[i], daily.RandomAmount[i], offer)) offer.Add(id);
            return offer;
        }
    }

    public sealed class ItemAmount
    {
        public int ItemId;
        public int Count;
    }

    public sealed class SalvageManager
    {
        /// <summary>One salvage click on an item: one of each of its materials.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<ItemAmount> Salvage(int itemId) =>
            new(GameSingleton.Existing<ConfigManager>()?._Config_Item_Dict is { } items && items.TryGetValue(itemId, out var item)
                ? item.Salvage.Select(material => new ItemAmount { ItemId = material, Count = 1 })
                : []);
    }

    /// <summary>A point on the map, the loop it opens in and the unlock tag it carries.</summary>
    public sealed class MapPoint
    {
        public int Loop { get; set; }
        public string? PointTag { get; set; }
    }

    public sealed class MapManager
    {
        public List<MapPoint> Points { get; set; } = new();
    }
}

namespace GameCore.HotUpdate.Battle.Show
{
    /// <summary>How an agent is shown; a companion's exploring drone plays a timeline as it leaves and returns.</summary>
    public sealed class AgentModel
    {
        public string? _droneTimelineWhich;

        /// <summary>The timeline on show, null while the drone is hidden.</summary>
        public string? Showing { get; private set; }

        /// <summary>A return asked for while the departure is still remembered as playing is not shown.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlayDroneTimeline(string which)
        {
            if (which == "Return" && _droneTimelineWhich == "Dispatch")
            {
                Showing = null;
                return;
            }
            _droneTimelineWhich = which;
            Showing = which;
        }
    }
}

namespace GameCore.HotUpdate.ReduxUI
{
    using GameCore.HotUpdate.Battle.Logic;

    /// <summary>The pause menu's close action.</summary>
    public static class Ac_OutSetting_Close
    {
        public static void SendAction()
        {
            if (GameSingleton.Existing<BattleLogicWorld>() is { } world) world.IsPause = false;
        }
    }

    public sealed class Ac_RebirthUpgrade_Open
    {
        public int OpenMode;
    }

    /// <summary>The loop reward screen.</summary>
    public sealed class Reducer_Web_RebirthUpgrade
    {
        public bool IsOpen { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RA_Open(Ac_RebirthUpgrade_Open ac) => IsOpen = true;
    }

    public static class WebUI_PhoneSMS
    {
        /// <summary>The loan bonus the phone shows for a level of the loan talent.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetLoanExtraBonusByLv(int lv) => LoanSharkManager.BonusOfLevel(lv);
    }
}
