/*
 * Runs from Tick, which at most once a second asks the sweep gate whether the talent table needs
 * another pass. On a pass it writes scaled costs into matching rows, then tells the gate which
 * keys now differ from their original cost. ScaledValues holds each key's original and scaled
 * cost, read back through Original and Scaled.
 */
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// the game's talent tree keeps its own price list for loop rewards
// (Config_Talent rows with _Type_k__BackingField == 1). Once a second each such
// row's LvUpCost is given the cost multipliers, so the game's own reads of the
// field charge the scaled price. The row and talent codes are never changed.
internal sealed class TalentCosts
{
    private const float CheckSeconds = 1f;
    private const int LoopRewardType = 1;

    private readonly CostMultipliers _multipliers;
    private readonly Action<string> _log;
    private readonly ScaledValues<(int Row, int Talent), int> _costs;
    private readonly SweepGate<(int Row, int Talent), int> _gate = new();
    /// <summary>
    /// Starts at zero, so the first Tick always checks.
    /// </summary>
    private float _nextCheckAt;

    public TalentCosts(CostMultipliers multipliers, Action<string> log)
    {
        _multipliers = multipliers;
        _log = log;
        // Only the talent code and the cost reach the multiplier; the row ID just keeps keys
        // apart.
        _costs = new ScaledValues<(int Row, int Talent), int>(
            (row, cost) => multipliers.Cost(row.Talent, cost));
    }

    public void Tick(float now)
    {
        if (now < _nextCheckAt)
            return;
        _nextCheckAt = now + CheckSeconds;

        var rows = GameSingleton.Existing<ConfigManager>()?._Config_Talent_Dict;
        // The pass is skipped when the table is absent or empty, or when the gate, given the
        // table's native address, its count and a cost reader, does not report it due.
        if (rows == null || rows.Count == 0
            || !_gate.IsDue(rows.Pointer.ToInt64(), rows.Count,
                key => CostOf(rows, key)))
            return;

        int scaled = 0;
        var changed = new List<((int Row, int Talent) Key, int Cost)>();
        foreach (var entry in rows.Values)
        {
            if (entry == null || entry._Type_k__BackingField != LoopRewardType)
                continue;
            var key = (entry._ID_k__BackingField, entry._TalentID_k__BackingField);
            // Next yields null when no write is wanted for this key and cost.
            if (_costs.Next(key, entry._LvUpCost_k__BackingField) is { } next)
            {
                entry._LvUpCost_k__BackingField = next;
                Reported.Scaled(_costs, key, "Config_Talent", entry._ID_k__BackingField, "LvUpCost");
                scaled++;
            }
            // Collects every key whose current scaled cost differs from its original, including
            // rows written in earlier passes.
            if (_costs.Scaled(key) is { } current && current != _costs.Original(key))
                changed.Add((key, current));
        }
        _gate.Swept(rows.Pointer.ToInt64(), rows.Count, changed);

        if (scaled > 0)
            _log($"{scaled} loop reward levels now cost {_multipliers.Overall:0.##}x the game's price, "
                + $"{_multipliers.PerTalent.Count} talents with their own multiplier");
    }

    private static int? CostOf(Il2CppSystem.Collections.Generic.Dictionary<int, Config_Talent> rows,
        (int Row, int Talent) key)
    {
        // A missing row, or one that now holds another talent code, yields null instead of a cost.
        if (!rows.ContainsKey(key.Row) || rows[key.Row] is not { } entry
            || entry._TalentID_k__BackingField != key.Talent)
            return null;
        return entry._LvUpCost_k__BackingField;
    }
}
