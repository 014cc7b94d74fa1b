using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewLoopPlus.Tests;

/// <summary>
/// The sample game from the host, copied to a folder of its own, with New Loop Plus loaded once for the
/// whole test run (Harmony's hooks are process-wide). The config file is written before the start,
/// so the settings read only at start are set: endless rewards everywhere, and the loop reward costs.
/// </summary>
internal static class TestGame
{
    private static readonly Lazy<GameFolder> Started = new(() =>
    {
        var dir = Path.Combine(Path.GetTempPath(), "nlp-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "sample", "game.json"), Path.Combine(dir, "game.json"));
        File.WriteAllText(Path.Combine(dir, "BepInEx", "config", Plugin.Guid + ".cfg"), """
            [Loop]
            EndlessRewardsEverywhere = true
            [Costs]
            CostMultiplier = 0.5
            TalentCostOverrides = 1011:2, 2010:half, 1002:3
            """);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(dir, true);
        var game = GameFolder.Load(dir);
        game.Start();
        return game;
    });

    public static GameFolder Game => Started.Value;

    public static BattleLogicWorld World => Game.World;

    public static LeadingRole Leader => World._AgentManager.GetLeadingRole()!;

    public static GameSaveData Save => Game.Saves.gameSave!;

    /// <summary>Lets <paramref name="seconds"/> of frames pass, enough for every once-a-second check.</summary>
    public static void Frames(float seconds = 2.5f)
    {
        _ = Game;
        for (var left = seconds; left > 0; left -= 0.5f) UnityEngine.Engine.Frame(0.5f);
    }

    public static string Log => File.ReadAllText(Game.LogPath);

    /// <summary>Sets a value in the config file and reloads it, as a player editing it in game would.</summary>
    public static void SetConfig(string section, string key, string value)
    {
        Game.SetConfig(section, key, value);
        Game.Plugin!.Config.Reload();
    }

    /// <summary>The save owns the talent at that level until the result is disposed.</summary>
    public static IDisposable Own(int talentId, int level)
    {
        var levels = Save.TalentData.TalentLevelMap;
        int? before = levels.TryGetValue(talentId, out var had) ? had : null;
        levels[talentId] = level;
        return new Undo(() =>
        {
            if (before is { } was) levels[talentId] = was;
            else levels.Remove(talentId);
        });
    }

    private sealed class Undo(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }
}
