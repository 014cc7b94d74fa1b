using System;
using System.Collections.Generic;
using System.Linq;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Menu;
using Il2CppInterop.Runtime.Runtime;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>Talent facts the game owns, and the level the player bought; all read live.</summary>
internal static class Perks
{
    /// <summary>
    /// Empty until Grants is set, so every effect reads as not offered and every Value as 0.
    /// </summary>
    private static IReadOnlyList<NlpGrant> _grants = Array.Empty<NlpGrant>();

    public static IReadOnlyList<NlpGrant> Grants { set => _grants = value; }

    /// <summary>Whether this effect was offered at all. Lets a patch leave a setting the
    /// game built for a loop without this perk untouched.</summary>
    public static bool IsOffered(string effect) => _grants.Any(grant => grant.Effect == effect);

    public static double Value(string effect, string field)
    {
        // Never offered: nothing was bought, so nothing is owed.
        if (!IsOffered(effect)) return 0;

        var owned = GameSingleton.Existing<GameSaveManager>()?.gameSave?.TalentData?.TalentLevelMap;
        if (owned == null) return 0;

        // A talent the save does not hold counts as level 0.
        return NlpPerks.Value(_grants, talentId => owned.ContainsKey(talentId) ? owned[talentId] : 0, effect, field);
    }

    /// <summary>The level the player has bought of a talent, else 0.</summary>
    public static int Level(int talentId)
    {
        var owned = GameSingleton.Existing<GameSaveManager>()?.gameSave?.TalentData?.TalentLevelMap;
        return owned != null && owned.ContainsKey(talentId) ? owned[talentId] : 0;
    }

    /// <summary>IntValue0/FloatValue0 of the grant.</summary>
    public static int Whole(string effect) => (int)Math.Round(Value(effect, NlpPerks.Whole));

    public static double Share(string effect) => Value(effect, NlpPerks.Share);
}
