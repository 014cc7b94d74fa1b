namespace NewLoopPlus.Core;

/// <summary>The two ways a companion's exploring drone is shown.</summary>
public static class DroneShow
{
    /// <summary>
    /// Compared with ordinary string equality, so the case must match exactly.
    /// </summary>
    public const string Dispatch = "Dispatch";
    public const string Return = "Return";

    /// <summary>True when Return is asked for while Dispatch is playing.</summary>
    public static bool ForgetsDeparture(string asked, string playing)
        => asked == Return && playing == Dispatch;
}
