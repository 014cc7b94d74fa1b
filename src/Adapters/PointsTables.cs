using ExiledToolkit.Game;
using GameCore.HotUpdate;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>Scales the game's Planning Points values by the multipliers: the survival-to-belief
/// rate, the record reward per day, each crisis and event reward, and the endless starting points.
/// The game reads these configs live.</summary>
internal sealed class PointsTables
{
    private const float CheckSeconds = 1f;

    private readonly Action<string> _log;
    private readonly ScaledValues<string, float> _rate;
    private readonly ScaledValues<string, int> _whole;
    private readonly ScaledValues<int, int> _events;
    /// <summary>The five settings, as last handed to Use.</summary>
    private PointsMultipliers _chosen = PointsMultipliers.None;
    /// <summary>What the values are scaled by: the settings with Crisis Veteran's share on the
    /// crisis multiplier. Null until the first check, so that check rescales.</summary>
    private PointsMultipliers? _applied;
    private double _veteran;
    /// <summary>
    /// Starts at 0, so the first Tick checks at once.
    /// </summary>
    private float _nextCheckAt;

    public PointsTables(Action<string> log)
    {
        _log = log;
        // The scalers read _applied, which Tick sets before any value is scaled.
        _rate = new ScaledValues<string, float>((_, rate) => _applied!.SurvivalRate(rate));
        _whole = new ScaledValues<string, int>((key, points) => key == GameKey.Key_GlobalSetting_EndlessStartBelief
            ? _applied!.EndlessGrant(points) : _applied!.RecordPerDay(points));
        _events = new ScaledValues<int, int>((_, points) => _applied!.EventReward(points));
    }

    /// <summary>Takes the five settings; the next check rescales by them.</summary>
    public void Use(PointsMultipliers multipliers) => _chosen = multipliers;

    /// <summary>Checks once a second, so a changed setting or a bought Crisis Veteran level is
    /// seen without restarting.</summary>
    public void Tick(float now)
    {
        if (now < _nextCheckAt) return;
        _nextCheckAt = now + CheckSeconds;

        // Rounded to 4 places so float noise is not taken as a change. For example, Crisis
        // Veteran's 0.25 with a crisis setting of 2 scales crisis rewards by 2.5.
        var veteran = Math.Round(Perks.Share(NlpEffect.CrisisVeteran), 4);
        var applied = _chosen.WithCrisisBonus(veteran);
        if (applied != _applied)
        {
            // Assigned before Rescale because the scalers read _applied.
            _applied = applied;
            _rate.Rescale();
            _whole.Rescale();
            _events.Rescale();
            if (veteran != _veteran)
                _log(veteran > 0 ? $"Crisis Veteran raises the crisis multiplier by {veteran:0.##%}" : "Crisis Veteran no longer raises the crisis multiplier");
            _veteran = veteran;
        }

        var config = GameSingleton.Existing<ConfigManager>();
        if (config == null) return;

        // A missing key gives null and leaves the GameKey field as it is. Otherwise the scaled row
        // value is also offered to that field.
        if (Rate(config) is { } rate && GameCache.Next<float>(GameKey._GlobalSetting_SurvivalToBelief, rate) is { } rateNow)
            GameKey._GlobalSetting_SurvivalToBelief = rateNow;

        int? record = Whole(config, GameKey.Key_GlobalSetting_RecordRewardBelief,
                            "the record reward is now {0} Planning Points a day (game: {1})");
        if (record is { } perDay && GameCache.Next<int>(GameKey._GlobalSetting_RecordRewardBelief, perDay) is { } recordNow)
            GameKey._GlobalSetting_RecordRewardBelief = recordNow;

        int? endless = Whole(config, GameKey.Key_GlobalSetting_EndlessStartBelief,
                             "an endless game now starts with {0} Planning Points (game: {1})");
        if (endless is { } start && GameCache.Next<int>(GameKey._GlobalSetting_EndlessStartBelief, start) is { } endlessNow)
            GameKey._GlobalSetting_EndlessStartBelief = endlessNow;

        Events(config);
    }

    /// <summary>The survival-to-belief rate, held in Params2. Returns what the key now holds,
    /// null when the key is missing.</summary>
    private float? Rate(ConfigManager config)
    {
        string key = GameKey.Key_GlobalSetting_SurvivalToBelief;
        var settings = config._Config_GlobalSetting_Dict;
        if (key == null || settings == null || !settings.TryGetValue(key, out var row) || row == null) return null;

        if (_rate.Next(key, row._Params2_k__BackingField) is { } rate)
        {
            row._Params2_k__BackingField = rate;
            Reported.Scaled(_rate, key, nameof(Config_GlobalSetting), key, nameof(Config_GlobalSetting.Params2));
            _log($"a survival point now turns into {rate:0.####} Planning Points (game: {_rate.Original(key):0.####})");
        }
        return _rate.Scaled(key);
    }

    /// <summary>Scales one setting's Params1. Returns what the key now holds, null when the key is missing.</summary>
    private int? Whole(ConfigManager config, string key, string written)
    {
        var settings = config._Config_GlobalSetting_Dict;
        if (key == null || settings == null || !settings.TryGetValue(key, out var row) || row == null) return null;

        if (_whole.Next(key, row._Params1_k__BackingField) is { } value)
        {
            row._Params1_k__BackingField = value;
            Reported.Scaled(_whole, key, nameof(Config_GlobalSetting), key, nameof(Config_GlobalSetting.Params1));
            _log(string.Format(written, value, _whole.Original(key)));
        }
        return _whole.Scaled(key);
    }

    /// <summary>Scales each crisis and event row's reward. A penalty (a negative reward) stays as it is.</summary>
    private void Events(ConfigManager config)
    {
        var events = config._Config_DynamicEvent_Dict;
        if (events == null) return;

        var rows = events.GetEnumerator();
        while (rows.MoveNext())
        {
            var pair = rows.Current;
            Config_DynamicEvent row = pair.Value;
            if (row == null) continue;

            // Keyed by event id, so each row's game reward is kept and scaled separately.
            if (_events.Next(pair.Key, row._BeliefPoint_k__BackingField) is { } points)
            {
                row._BeliefPoint_k__BackingField = points;
                Reported.Scaled(_events, pair.Key, nameof(Config_DynamicEvent), pair.Key, nameof(Config_DynamicEvent.BeliefPoint));
                _log($"event {pair.Key} now rewards {points} Planning Points (game: {_events.Original(pair.Key)})");
            }
        }
    }
}
