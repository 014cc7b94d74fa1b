// Stand-in for the Unity engine: components made by AddComponent get Update called once a frame,
// and each frame moves the clock on.
using System.Collections.Generic;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class MonoBehaviour(IntPtr pointer) : Il2CppObjectBase(pointer);

    public static class Time
    {
        /// <summary>Seconds since the game started, whatever the time scale.</summary>
        public static float unscaledTime { get; internal set; }

        /// <summary>0 while the game's clock stands still.</summary>
        public static float timeScale { get; set; } = 1f;
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
    }

    /// <summary>The engine's frame loop.</summary>
    public static class Engine
    {
        private static readonly List<MonoBehaviour> Components = [];

        public static T Add<T>() where T : MonoBehaviour
        {
            var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero)!;
            Components.Add(component);
            return component;
        }

        /// <summary>Moves the clock on by <paramref name="seconds"/> and calls each component's Update.</summary>
        public static void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            foreach (var component in Components.ToList())
                component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
        }
    }
}

// The mod imports this namespace but names nothing in it, so it holds one empty class for the
// import to find.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager;
}
