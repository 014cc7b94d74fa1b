using System.Reflection;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// writes the default talents file on first start, reads it at each game start
// and reports what it read
internal static class TalentFileStore
{
    // the default ships inside the mod so a fresh install needs nothing
    private const string DefaultResource = "NewLoopPlus.talents.default.json";

    public static TalentFile Load(string path, Action<string> log)
    {
        try
        {
            if (!File.Exists(path))
            {
                // The file is written only when missing, so an edited file is never overwritten.
                File.WriteAllText(path, DefaultText());
                log("wrote the default talents file to " + path);
            }
            var parsed = TalentFile.Parse(File.ReadAllText(path));
            foreach (var problem in parsed.Problems)
                log("talents file: " + problem);
            return parsed;
        }
        catch (Exception e)
        {
            // Any failure, including a missing built-in default, leaves the game's talent costs
            // unscaled.
            log("talents file could not be read, so no talent changes apply: " + e.Message);
            return TalentFile.Empty;
        }
    }

    private static string DefaultText()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        using Stream stream = assembly.GetManifestResourceStream(DefaultResource)
            ?? throw new InvalidOperationException("the default talents file is missing from the mod");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
