namespace NewLoopPlus.Core;

/// <summary>
/// The optional link to Wind Power: a talent that also raises the score it
/// gives.
///
/// Wind Power exposes one static Add(string, Func&lt;float&gt;) on
/// WindPower.WindBoosts, looked up by name in the loaded assemblies.
/// </summary>
public static class WindLink
{
    public const string Guid = "com.dev.survivallog.windpower";
    public const string TypeName = "WindPower.WindBoosts";

    /// <summary>
    /// Registers the multiplier. False - and no effect anywhere - when the
    /// method is not there, which is the same as Wind Power not being
    /// installed.
    /// </summary>
    public static bool Add(
        IEnumerable<System.Reflection.Assembly> assemblies,
        string source,
        Func<float> multiplier)
    {
        System.Reflection.MethodInfo? add = Find(assemblies);
        if (add is null)
        {
            return false;
        }

        // Exceptions thrown by Wind Power's Add are not caught here. They reach the caller wrapped
        // by Invoke.
        add.Invoke(null, [source, multiplier]);
        return true;
    }

    /// <summary>
    /// One plus the share, never below one; NaN gives exactly one.
    /// </summary>
    public static float Multiplier(double share) =>
        double.IsNaN(share) ? 1f : 1f + (float)Math.Max(0, share);

    /// <summary>
    /// The file without any talent that gives the wind-power effect.
    /// </summary>
    public static TalentFile WithoutWind(TalentFile file) =>
        file with
        {
            Talents = file.Talents
                .Where(talent => talent.Gives.All(give => !IsWind(give)))
                .ToList(),
        };

    private static bool IsWind(GiveEntry give) => give.Effect == "nlp:wind-power";

    private static System.Reflection.MethodInfo? Find(
        IEnumerable<System.Reflection.Assembly> assemblies)
    {
        foreach (System.Reflection.Assembly assembly in assemblies)
        {
            Type? type;
            // GetType can throw for an assembly whose types fail to load. That assembly is skipped
            // so the search goes on.
            try
            {
                type = assembly.GetType(TypeName);
            }
            catch (Exception)
            {
                continue;
            }

            // Only the exact (string, Func<float>) signature matches. The first assembly that has
            // it wins.
            System.Reflection.MethodInfo? method = type?.GetMethod(
                "Add",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static,
                null,
                [typeof(string), typeof(Func<float>)],
                null);

            if (method is not null)
            {
                return method;
            }
        }

        return null;
    }
}
