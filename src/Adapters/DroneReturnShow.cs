using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Show;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// A drone back from a very short trip can stay invisible. When the departure
// timeline is still remembered as playing, the return timeline is not shown.
// Forgetting the departure lets the return play.
static class DroneReturnShow
{
    private static PatchKit? _hooks;

    public static void Apply(PatchKit hooks)
    {
        // Kept so a failure inside the prefix can still be reported through the same kit.
        _hooks = hooks;
        hooks.Patch(
            typeof(DroneReturnShow),
            typeof(AgentModel), nameof(AgentModel.PlayDroneTimeline), new[] { typeof(string) },
            nameof(BeforePlay), null, null,
            "", "a drone back from a very short trip can stay invisible");
    }

    private static void BeforePlay(AgentModel __instance, string? __0)
    {
        try
        {
            // This runs before the game's method, so clearing the remembered departure here lets
            // that same call play the return.
            if (DroneShow.ForgetsDeparture(__0, __instance._droneTimelineWhich))
            {
                __instance._droneTimelineWhich = null;
            }
        }
        catch (System.Exception ex) { _hooks?.Fail("keeping a drone visible after a short trip", ex); }
    }
}
