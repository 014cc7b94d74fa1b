using ExiledToolkit.Game;
using GameCore.HotUpdate;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>Takes off the loop reward levels the game doesn't have, and refunds them.</summary>
internal static class UninstallPrep
{
    internal static Action<string> Log = _ => { };

    private static bool _on;
    /// <summary>Null until the talent tables are loaded, so nothing is taken off before the game's
    /// own top levels are known.</summary>
    private static IReadOnlyDictionary<int, int>? _gameLevels;
    /// <summary>The Pointer of each save already taken care of, so a save is changed once however
    /// long the setting stays on. A newly loaded save is a new object with a Pointer of its own.</summary>
    private static readonly HashSet<nint> Done = new();

    /// <summary>Turning the setting off only stops it: levels already taken off stay off.</summary>
    public static void Set(bool on) => _on = on;

    /// <summary>The game's own top level of each talent, before the talents file changed anything.</summary>
    public static void UseGameLevels(IReadOnlyDictionary<int, int> levels) => _gameLevels = levels;

    public static void Tick(float now)
    {
        if (!_on || _gameLevels is not { } gameLevels) return;
        var save = GameSingleton.Existing<GameSaveManager>()?.gameSave;
        var config = GameSingleton.Existing<ConfigManager>();
        var owned = save?.TalentData?.TalentLevelMap;
        if (save == null || config == null || owned == null || !Done.Add(save.Pointer)) return;

        // Copied first, because the reverts below change the save's map.
        var levels = new Dictionary<int, int>();
        var rows = owned.GetEnumerator();
        while (rows.MoveNext()) levels[rows.Current.Key] = rows.Current.Value;

        // A talent the game's tables don't have is one New Loop Plus adds: its top level is 0, so
        // every level comes off. For example, 1011 at 5 with the game's top at 3 refunds the cost
        // of levels 4 and 5 and is set back to 3.
        var steps = Uninstall.Plan(levels, id => gameLevels.TryGetValue(id, out var top) ? top : 0,
            (id, level) => config.GetTalentConfig(id, level)?.LvUpCost ?? 0);
        foreach (var revert in steps.Reverts)
        {
            if (revert.ToLevel == 0)
            {
                owned.Remove(revert.TalentId);
                Log($"uninstall prep: talent {revert.TalentId} taken out (was level {levels[revert.TalentId]})");
            }
            else
            {
                owned[revert.TalentId] = revert.ToLevel;
                Log($"uninstall prep: talent {revert.TalentId} set back from level {levels[revert.TalentId]} to {revert.ToLevel}");
            }
        }

        save.BeliefPoint += steps.Refund;
        Log(steps.Reverts.Count == 0
            ? "uninstall prep: this save has no levels the game doesn't have"
            : $"uninstall prep: {steps.Refund} Planning Points refunded, the save now holds {save.BeliefPoint}; save the game, quit, and remove NewLoopPlus.dll");
    }
}
