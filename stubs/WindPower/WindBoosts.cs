// Stand-in for Wind Power, the other plug-in: it keeps the boosts other mods hand it for its
// turbines.
using System.Collections.Generic;
namespace WindPower
{
    public static class WindBoosts
    {
        private static readonly Dictionary<string, Func<float>> Given = [];

        public static IReadOnlyDictionary<string, Func<float>> All => Given;

        /// <summary>A boost to the turbines' score, asked for each time it is used.</summary>
        public static void Add(string source, Func<float> boost) => Given[source] = boost;
    }
}
