// Stand-in for BepInEx, the plug-in loader (IL2CPP build): its attributes, paths, the base plug-in
// with its config file and log, and the chain loader's list of loaded plug-ins.
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string guid, string minimumVersion) { }

        public BepInDependency(string guid, DependencyFlags flags) { }
    }

    public static class Paths
    {
        /// <summary>The game's BepInEx folder.</summary>
        public static string BepInExRootPath { get; private set; } = "BepInEx";

        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");

        /// <summary>Sets the game folder, as BepInEx finds it at start.</summary>
        public static void SetGameRoot(string gameDir)
        {
            BepInExRootPath = Path.Combine(gameDir, "BepInEx");
            Directory.CreateDirectory(ConfigPath);
        }
    }

    public class PluginInfo;
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>Gives the plug-in its log and its config file, named after its GUID.</summary>
        protected BasePlugin()
        {
            var about = GetType().GetCustomAttribute<BepInPlugin>()!;
            Log = new ManualLogSource(about.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, about.GUID + ".cfg"), true);
        }

        public ManualLogSource Log { get; }

        public ConfigFile Config { get; }

        public abstract void Load();

        public T AddComponent<T>() where T : UnityEngine.MonoBehaviour => UnityEngine.Engine.Add<T>();
    }

    public sealed class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();

        /// <summary>The loaded plug-ins by GUID.</summary>
        public Dictionary<string, PluginInfo> Plugins { get; } = [];
    }
}
