using UnityEngine;

namespace NewLoopPlus.Adapters;

// Runs every scaling check each frame with the game's unscaled time. A check that fails is
// logged, each distinct failure once, and the other checks still run.
public sealed class ScaleTicker : MonoBehaviour
{
    internal static System.Action<string> Log = _ => { };
    internal static readonly List<System.Action<float>> Checks = new();
    private static readonly HashSet<string> ReportedFailures = new();

    public ScaleTicker(System.IntPtr pointer) : base(pointer) { }

    private void Update()
    {
        foreach (var check in Checks)
        {
            try { check(Time.unscaledTime); }
            catch (System.Exception ex)
            {
                if (ReportedFailures.Add(ex.GetType().FullName + ": " + ex.Message))
                {
                    Log("a scaling check failed (each distinct failure reported once): " + ex);
                }
            }
        }
    }
}
