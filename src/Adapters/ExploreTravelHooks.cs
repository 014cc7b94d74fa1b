using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// The two explore bonuses, added through hooks on the game's getters: the max
// exposure bonus and the vehicle's effective time coefficient.
static class ExploreTravelHooks
{
    private static PatchKit? _hooks;
    private static bool _exposureHooked;
    private static bool _travelHooked;

    // The bonuses the talent adds.
    public static int ExposureAdded { get; private set; }
    public static double TravelCut { get; private set; }

    // The hooks are ready to use; nothing is applied until a bonus is on.
    public static void Prepare(PatchKit hooks) => _hooks = hooks;

    // Sets what the hooks add, patching each one - once - the first time there is anything
    // to add.
    public static void Use(int exposureAdded, double travelCut)
    {
        ExposureAdded = exposureAdded;
        TravelCut = travelCut;
        // The values are stored even without hooks, and a later Use after Prepare still patches.
        if (_hooks is null)
        {
            return;
        }
        if (exposureAdded > 0 && !_exposureHooked)
        {
            // The flag is set before patching, so a failed patch is not tried again.
            _exposureHooked = true;
            _hooks.Patch(typeof(ExploreTravelHooks), typeof(ProficiencyManager), nameof(ProficiencyManager.GetExploreMaxExposureBonus),
                null, null, nameof(AfterExposureBonus), null, "", "the max exposure reward adds nothing");
        }
        if (travelCut > 0d && !_travelHooked)
        {
            _travelHooked = true;
            _hooks.Patch(typeof(ExploreTravelHooks), typeof(VehicleConfig), nameof(VehicleConfig.GetEffectiveTimeCoeff),
                null, null, nameof(AfterTimeCoeff), null, "", "the travel time reward cuts nothing");
        }
    }

    // Postfix the exposure bonus getter.
    private static void AfterExposureBonus(ref int __result)
    {
        // A patched hook stays in place, so setting a bonus back to 0 turns it off here instead.
        if (ExposureAdded <= 0)
        {
            return;
        }
        __result = PerkSettings.ExposureBonus(__result, ExposureAdded);
    }

    // Postfix the travel time coefficient getter.
    private static void AfterTimeCoeff(ref float __result)
    {
        if (TravelCut <= 0d)
        {
            return;
        }
        __result = PerkSettings.TravelCoeff(__result, TravelCut);
    }
}
