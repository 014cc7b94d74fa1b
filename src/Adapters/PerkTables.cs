/*
 * Keeps the game's live config rows in step with the bought perk amounts, checking at most once
 * per CheckSeconds of the caller's clock. Each check reads the amounts into one Amounts record;
 * when it differs from the last, the three ScaledValues are rescaled and ExploreTravelHooks gets
 * the exposure and travel cut. The rows are then rewritten in the ConfigManager dictionaries, and
 * each scaled global setting is also copied into its GameKey field through GameCache.Next. The
 * scaling delegates all read _amounts, so it must hold the new record before any Rescale.
 */
using System;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.CalculateModule;
using GameCore.HotUpdate.Menu;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>Scales the game's settings by the bought loop perks: the drone trip time, the
/// cooking quality bonuses, the affinity a basket gives, vehicle hire prices and the
/// multi-pot unlock level. The game reads these configs live.</summary>
internal sealed class PerkTables
{
    private const float CheckSeconds = 1f;

    private readonly Action<string> _log;
    private readonly ScaledValues<string, int> _whole;
    private readonly ScaledValues<string, float> _multiPot;
    private readonly ScaledValues<int, int> _vehiclePrice;
    private Amounts _amounts;
    /// <summary>
    /// Starts at 0, so the first Tick with a non-negative time runs a check.
    /// </summary>
    private float _nextCheckAt;

    public PerkTables(Action<string> log)
    {
        _log = log;
        _whole = new ScaledValues<string, int>(ScaleWhole);
        // The vehicle key is ignored, so every vehicle gets the same discount.
        _vehiclePrice = new ScaledValues<int, int>((_, price) => PerkSettings.VehiclePrice(price, _amounts.VehicleDiscount));
        _multiPot = new ScaledValues<string, float>((_, level) => PerkSettings.MultiPotLevel(level, _amounts.LevelsSooner));
    }

    /// <summary>Checks once a second, so a changed perk is seen without restarting.</summary>
    public void Tick(float now)
    {
        // With now = 5.0, the check runs and sets the next one to 6.0, so a call at 5.5 returns
        // here and one at 6.0 runs.
        if (now < _nextCheckAt) return;
        _nextCheckAt = now + CheckSeconds;
        // Runs on every check, before the offered test, so the loan tier follows the talent level
        // even when none of these perks are offered.
        LoanTierHooks.Use(Perks.Level(LoanTierHooks.TalentId));
        // Going on when _amounts is not default lets perks that stop being offered fall back to 0,
        // since Perks.Value returns 0 for them, and the settings be rescaled from that.
        if (!IsAnyOffered() && _amounts == default) return;

        // Positional: DronePilot fills TripCut, FamilyRecipe fills both CookingBonus and
        // LevelsSooner, and the four shares are rounded to four places, so smaller differences do
        // not count as a change.
        var amounts = new Amounts(
            Perks.Whole(NlpEffect.DronePilot),
            Perks.Whole(NlpEffect.FamilyRecipe),
            (int)Math.Round(Perks.Value(NlpEffect.FamilyRecipe, NlpPerks.SecondWhole)),
            Perks.Whole(NlpEffect.GoodNeighbor),
            Math.Round(Perks.Share(NlpEffect.VehicleDiscount), 4),
            Perks.Whole(NlpEffect.MaxExposure),
            Math.Round(Perks.Share(NlpEffect.TravelTime), 4),
            Math.Round(Perks.Share(NlpEffect.DroneSpeed), 4));

        // Record equality compares all eight fields, so any single changed amount rescales every
        // table.
        if (amounts != _amounts)
        {
            _amounts = amounts;
            _whole.Rescale();
            _multiPot.Rescale();
            _vehiclePrice.Rescale();
            ExploreTravelHooks.Use(amounts.Exposure, amounts.TravelCut);
            _log($"loop reward amounts: {amounts}");
        }

        // With no ConfigManager yet the new amounts are still kept, and the rows are written on a
        // later check.
        var config = GameSingleton.Existing<ConfigManager>();
        if (config == null) return;

        // Whole returns what the row holds after scaling, and that value is mirrored into the
        // matching GameKey field when GameCache.Next yields one.
        int? trip = Whole(config, GameKey.Key_GlobalSetting_StrangerTradeDroneRoundtripSec,
                          "a drone trip now takes {0} seconds (game: {1})");
        if (trip is { } seconds &&
            GameCache.Next<int>(GameKey._GlobalSetting_StrangerTradeDroneRoundtripSec, seconds) is { } tripNow)
            GameKey._GlobalSetting_StrangerTradeDroneRoundtripSec = tripNow;

        int? quality = Whole(config, GameKey.Key_GlobalSetting_CookingQuality_FreshBonus,
                             "fresh ingredients now add {0} cooking quality (game: {1})");
        if (quality is { } bonus &&
            GameCache.Next<int>(GameKey._GlobalSetting_CookingQuality_FreshBonus, bonus) is { } freshNow)
            GameKey._GlobalSetting_CookingQuality_FreshBonus = freshNow;

        int? exactMatch = Whole(config, GameKey.Key_GlobalSetting_CookingQuality_ExactMatchBonus,
                             "an exact recipe now adds {0} cooking quality (game: {1})");
        if (exactMatch is { } match &&
            GameCache.Next<int>(GameKey._GlobalSetting_CookingQuality_ExactMatchBonus, match) is { } matchNow)
            GameKey._GlobalSetting_CookingQuality_ExactMatchBonus = matchNow;

        int? neighbor = Whole(config, GameKey.Key_GlobalSetting_Neighbor_AffinitySend,
                              "a basket now gives the neighbor {0} affinity (game: {1})");
        if (neighbor is { } givenToNeighbor &&
            GameCache.Next<int>(GameKey._GlobalSetting_Neighbor_AffinitySend, givenToNeighbor) is { } neighborNow)
            GameKey._GlobalSetting_Neighbor_AffinitySend = neighborNow;

        int? companion = Whole(config, GameKey.Key_GlobalSetting_Companion_AffinitySend,
                               "a basket now gives the companion {0} affinity (game: {1})");
        if (companion is { } givenToCompanion &&
            GameCache.Next<int>(GameKey._GlobalSetting_Companion_AffinitySend, givenToCompanion) is { } companionNow)
            GameKey._GlobalSetting_Companion_AffinitySend = companionNow;

        VehiclePrices(config);

        float? multiPot = MultiPot(config);
        if (multiPot is { } unlockLevel &&
            GameCache.Next<float>(GameKey._GlobalSetting_CookingMultiPot_UnlockLevel, unlockLevel) is { } unlockNow)
            GameKey._GlobalSetting_CookingMultiPot_UnlockLevel = unlockNow;
    }

    /// <summary>Scales one setting's Params1. Returns what the key now holds, null when the key is missing.</summary>
    private int? Whole(ConfigManager config, string key, string written)
    {
        var settings = config._Config_GlobalSetting_Dict;
        // A missing key, dictionary or row skips both the row and the GameKey copy.
        if (key == null || settings == null || !settings.TryGetValue(key, out var row) || row == null) return null;

        // Next is given the row's current Params1, and the row is written, reported and logged
        // only when it yields a value.
        if (_whole.Next(key, row._Params1_k__BackingField) is { } value)
        {
            row._Params1_k__BackingField = value;
            Reported.Scaled(_whole, key, nameof(Config_GlobalSetting), key, nameof(Config_GlobalSetting.Params1));
            _log(string.Format(written, value, _whole.Original(key)));
        }
        // Returns the scaled value even on checks that wrote nothing, so the GameKey copy is still
        // offered it.
        return _whole.Scaled(key);
    }

    /// <summary>The Cooking level multi-pot cooking unlocks at, held in Params2. Returns what
    /// the key now holds, null when the key is missing.</summary>
    private float? MultiPot(ConfigManager config)
    {
        string key = GameKey.Key_GlobalSetting_CookingMultiPot_UnlockLevel;
        var settings = config._Config_GlobalSetting_Dict;
        if (key == null || settings == null || !settings.TryGetValue(key, out var row) || row == null) return null;

        // Same pattern as Whole, but on the float Params2 through its own ScaledValues.
        if (_multiPot.Next(key, row._Params2_k__BackingField) is { } level)
        {
            row._Params2_k__BackingField = level;
            Reported.Scaled(_multiPot, key, nameof(Config_GlobalSetting), key, nameof(Config_GlobalSetting.Params2));
            _log($"multi-pot cooking now unlocks at Cooking {level:0} (game: {_multiPot.Original(key):0})");
        }
        return _multiPot.Scaled(key);
    }

    /// <summary>
    /// Only these seven effects keep checks going while _amounts is still default.
    /// </summary>
    private static bool IsAnyOffered() => Perks.IsOffered(NlpEffect.FamilyRecipe) || Perks.IsOffered(NlpEffect.DronePilot) ||
        Perks.IsOffered(NlpEffect.GoodNeighbor) || Perks.IsOffered(NlpEffect.VehicleDiscount) ||
        Perks.IsOffered(NlpEffect.MaxExposure) || Perks.IsOffered(NlpEffect.TravelTime) || Perks.IsOffered(NlpEffect.DroneSpeed);

    /// <summary>Scales a whole-number setting by the perk it belongs to: the drone trip,
    /// the affinity per basket, else the cooking quality bonus.</summary>
    private int ScaleWhole(string key, int value)
    {
        // Chosen by key: the drone trip uses both the DronePilot cut and the DroneSpeed share, the
        // two affinity keys share GoodNeighbor, and every other key, both cooking bonuses among
        // them, goes to the FamilyRecipe bonus.
        if (key == GameKey.Key_GlobalSetting_StrangerTradeDroneRoundtripSec)
            return PerkSettings.TripSeconds(value, _amounts.TripCut, _amounts.DroneCut);
        if (key == GameKey.Key_GlobalSetting_Neighbor_AffinitySend || key == GameKey.Key_GlobalSetting_Companion_AffinitySend)
            return PerkSettings.AffinityPerBasket(value, _amounts.Affinity);
        return PerkSettings.CookingBonus(value, _amounts.CookingBonus);
    }

    /// <summary>Scales each vehicle row's hire price by the vehicle discount.</summary>
    private void VehiclePrices(ConfigManager config)
    {
        var vehicles = config._Config_Vehicle_Dict;
        if (vehicles == null) return;

        // Walks every vehicle row by its key, and rows that are null are skipped.
        var rows = vehicles.GetEnumerator();
        while (rows.MoveNext())
        {
            var pair = rows.Current;
            Config_Vehicle row = pair.Value;
            if (row == null) continue;

            // Each vehicle is tracked under its own key, so prices are scaled one row at a time.
            if (_vehiclePrice.Next(pair.Key, row._Price_k__BackingField) is { } price)
            {
                row._Price_k__BackingField = price;
                Reported.Scaled(_vehiclePrice, pair.Key, nameof(Config_Vehicle), pair.Key, nameof(Config_Vehicle.Price));
                _log($"vehicle {pair.Key} now costs {price} (game: {_vehiclePrice.Original(pair.Key)})");
            }
        }
    }

    /// <summary>
    /// An all-zero record is the default that the offered test compares against, meaning nothing is
    /// held yet.
    /// </summary>
    private readonly record struct Amounts(
        int TripCut, int CookingBonus, int LevelsSooner, int Affinity, double VehicleDiscount,
        int Exposure, double TravelCut, double DroneCut);
}
