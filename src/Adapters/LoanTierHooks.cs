using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// Loan tiers past level 3 of the challenge assessment talent: the level the phone
// shows the bonus for, and the bonus tiers 4 to 6 pay, read from the talent's
// higher levels.
static class LoanTierHooks
{
    // The assessment talent.
    public const int TalentId = 1011;

    private const string Consequence = "the bigger loans stay at level 3";

    private static PatchKit? _hooks;
    private static bool _hooked;

    // The talent's level in this save.
    public static int Owned { get; private set; }

    // Ready before the save is read; nothing is changed until the level is over 3.
    public static void Prepare(PatchKit hooks) => _hooks = hooks;

    // Patches the readers, once on the first use whose level is over 3.
    public static void Use(int owned)
    {
        Owned = owned;
        // Owned is updated on every call, so after the first patch the hooks read the current
        // save's level.
        if (_hooks is null || owned <= PerkSettings.PhoneLoanLevels || _hooked)
        {
            return;
        }
        // The flag is set before patching, so a failed patch is not tried again.
        _hooked = true;
        _hooks.Patch(typeof(LoanTierHooks), typeof(WebUI_PhoneSMS), nameof(WebUI_PhoneSMS.GetLoanExtraBonusByLv),
            null, nameof(BeforeShownBonus), null, null, "", Consequence);
        _hooks.Patch(typeof(LoanTierHooks), typeof(LoanSharkManager), nameof(LoanSharkManager.GetExtraTierBonus),
            null, null, nameof(AfterTierBonus), null, "", Consequence);
    }

    // The level the phone shows the bonus for, limited by the owned level.
    private static void BeforeShownBonus(ref int __0)
    {
        // As a prefix, this rewrites the level before the game reads it.
        __0 = PerkSettings.LoanLevel(__0, Owned);
    }

    // Tiers 4 to 6 pay the effect value of the talent's matching level.
    private static void AfterTierBonus(int __0, ref int __result)
    {
        // Tiers outside 4 to 6, and levels of 3 or less, keep the game's value.
        if (Owned <= PerkSettings.PhoneLoanLevels || __0 < 4 || __0 > 6)
        {
            return;
        }
        var configs = GameSingleton.Existing<ConfigManager>();
        // The tier minus 3, passed through LoanLevel with the owned level, picks the talent level,
        // so tier 5 starts from 2.
        var talent = configs?.GetTalentConfig(TalentId, PerkSettings.LoanLevel(__0 - PerkSettings.PhoneLoanLevels, Owned));
        var buff = talent is not null && talent._BuffID_k__BackingField > 0
            ? configs!.Get_Config_Buff(talent._BuffID_k__BackingField)
            : null;
        var effect = buff is not null && buff._EffectConfigId_k__BackingField > 0
            ? configs!.Get_Config_Effect(buff._EffectConfigId_k__BackingField)
            : null;
        // If any link from talent to buff to effect is missing, the game's bonus is kept.
        if (effect is not null)
        {
            __result = effect._IntValue0_k__BackingField;
        }
    }
}
