/*
 * Names each effect a talent level can carry with a fixed key, and All lists every one of them.
 * NlpPerks matches a grant's Effect against these keys with exact, case-sensitive equality.
 */
namespace NewLoopPlus.Core;

/// <summary>The effects a talent level can carry.</summary>
public static class NlpEffect
{
    public const string Interest = "interest";
    public const string SafetyNet = "safety-net";
    public const string ExtraPick = "extra-pick";
    public const string CrisisVeteran = "crisis-veteran";
    public const string SecondWind = "second-wind";
    public const string LuckyFinds = "lucky-finds";
    /// <summary>
    /// Inside NlpEffect this simple name refers to the constant, not to the MuscleMemory class in
    /// the same namespace.
    /// </summary>
    public const string MuscleMemory = "muscle-memory";
    public const string ScoutsNotes = "scouts-notes";
    public const string Tinkerer = "tinkerer";
    public const string FamilyRecipe = "family-recipe";
    public const string DronePilot = "drone-pilot";
    public const string GoodNeighbor = "good-neighbor";
    public const string MaxExposure = "max-exposure";
    public const string VehicleDiscount = "vehicle-discount";
    public const string TravelTime = "travel-time";
    public const string DroneSpeed = "drone-speed";
    public const string WindPower = "wind-power";

    /// <summary>
    /// Holds all seventeen keys in declaration order; a key added above is left out of All unless
    /// it is also listed here.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        Interest, SafetyNet, ExtraPick, CrisisVeteran, SecondWind, LuckyFinds,
        MuscleMemory, ScoutsNotes, Tinkerer, FamilyRecipe, DronePilot, GoodNeighbor,
        MaxExposure, VehicleDiscount, TravelTime, DroneSpeed, WindPower,
    ];
}
