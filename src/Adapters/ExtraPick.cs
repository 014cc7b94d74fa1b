using System;
using System.Collections.Generic;
using ExiledToolkit.Game;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Core;

using Il2Collections = Il2CppSystem.Collections.Generic;
using Il2Int = Il2CppSystem.Collections.Generic.List<int>;

namespace NewLoopPlus.Adapters;

// The extra pick: rewards added to the game's end-of-day and refresh offers, drawn
// from the day's configured groups with the game's own draw for a group.
static class ExtraPick
{
    // The parameters of the two GetRandomSurvivalPlanIds overloads: the day's draw and the refresh.
    private static readonly System.Type[] DayParameters =
    {
        typeof(int), typeof(Il2Collections.ICollection<int>), typeof(int), typeof(int),
    };

    private static readonly System.Type[] RefreshParameters =
    {
        typeof(int), typeof(Il2Int), typeof(Il2Int), typeof(Il2Collections.ICollection<int>), typeof(int), typeof(int),
    };

    private static PatchKit? _hooks;

    public static void Apply(PatchKit hooks, Action<string> log)
    {
        _log = log;
        _hooks = hooks;
        Hook(hooks, DayParameters, nameof(AddToDayRewards), "the end of the day");
        Hook(hooks, RefreshParameters, nameof(AddToRefresh), "a refresh");
    }

    private static void Hook(PatchKit hooks, System.Type[] parameters, string postfix, string when)
    {
        // Both overloads get only a postfix, which sees the game's finished offer list.
        hooks.Patch(
            typeof(ExtraPick),
            typeof(SurvivalPlanningComponent), nameof(SurvivalPlanningComponent.GetRandomSurvivalPlanIds), parameters,
            default, null, postfix, null, "",
            "Extra Pick adds nothing to " + when);
    }

    // The pick as the game makes it: the same draw GetRandomIdsFromGroup with a group
    // of one.
    private static void AddToDayRewards(
        SurvivalPlanningComponent __instance, int day,
        Il2Collections.ICollection<int> cooldownIds, Il2Int __result)
    {
        try
        {
            // Each extra reward is one draw of a single id from a group, given what is already
            // offered. An empty draw gives null.
            var draw = new RewardDraw((group, offered) =>
                First(__instance.GetRandomIdsFromGroup(group, 1, day, ToGame(offered), cooldownIds)));
            TopUp(__instance, day, __result, "end of day",
                (offered, target, groups) => OfferFill.TopUp(offered, target, groups, draw));
        }
        catch (Exception ex) { _hooks?.Fail("adding Extra Pick rewards when the day ends", ex); }
    }

    // The same, for a refresh: first a draw that leaves out what is on display, then
    // one that does not.
    private static void AddToRefresh(
        SurvivalPlanningComponent __instance, int day,
        Il2Int displayedIds, Il2Int buyedIds, Il2Collections.ICollection<int> cooldownIds, Il2Int __result)
    {
        try
        {
            // The displayed ids are passed to this draw and replaced by null in the second one,
            // which is the only difference between the two.
            var unseen = new RewardDraw((group, offered) => First(
                __instance.GetRandomIdsFromGroup(group, 1, day, displayedIds, buyedIds, ToGame(offered), cooldownIds)));
            var seenBefore = new RewardDraw((group, offered) => First(
                __instance.GetRandomIdsFromGroup(group, 1, day, null, buyedIds, ToGame(offered), cooldownIds)));
            TopUp(__instance, day, __result, "refresh",
                (offered, target, groups) => OfferFill.TopUpRefresh(offered, target, groups, unseen, seenBefore));
        }
        catch (Exception ex) { _hooks?.Fail("adding Extra Pick rewards on a refresh", ex); }
    }

    private static void TopUp(SurvivalPlanningComponent planning, int day, Il2Int? offered, string when,
        Func<IReadOnlyList<int>, int, IReadOnlyList<RewardGroup>, IReadOnlyList<int>> fill)
    {
        // With no extra-pick level, no result list, or no groups for the day, the game's offer is
        // left as it was.
        var extra = Perks.Whole(NlpEffect.ExtraPick);
        if (extra <= 0 || planning is null || offered is null || DayGroups(day) is not { } groups)
        {
            return;
        }
        // For example, a game offer of 3 with an extra of 2 gives a target of 5.
        var target = offered.Count + extra;
        // The fill works on a copy, and only the ids it returns are appended, which can be fewer
        // than the extra. The log shows how many.
        var added = fill(FromGame(offered), target, groups);
        foreach (var id in added)
        {
            offered.Add(id);
        }
        _log($"day {day} {when}: Extra Pick added {added.Count} of {extra} rewards");
    }

    // The day's groups and amounts, read from the configuration of the day. Null when
    // the day has no round or the two lists do not line up.
    private static IReadOnlyList<RewardGroup>? DayGroups(int day)
    {
        var daily = GameSingleton.Existing<ConfigManager>()?.GetDailyRandomConfig(day);
        var groups = daily?.RandomPlanID;
        var amounts = daily?.RandomAmount;
        if (groups is null || amounts is null || groups.Count == 0 || amounts.Count == 0)
        {
            return null;
        }
        var result = new List<RewardGroup>();
        // Entries past the shorter list are dropped, so 3 groups with 2 amounts give 2 groups.
        for (int i = 0; i < groups.Count && i < amounts.Count; i++)
        {
            result.Add(new RewardGroup(groups[i], amounts[i]));
        }
        return result;
    }

    // The first reward of a group's draw, or nothing when it is empty.
    private static int? First(Il2Int? rewards)
    {
        return rewards is { Count: > 0 } ? rewards[0] : null;
    }

    private static List<int> FromGame(Il2Int rewards)
    {
        var result = new List<int>(rewards.Count);
        for (int i = 0; i < rewards.Count; i++)
        {
            result.Add(rewards[i]);
        }
        return result;
    }

    private static Il2Int ToGame(IReadOnlyList<int> rewards)
    {
        var result = new Il2Int();
        foreach (var id in rewards)
        {
            result.Add(id);
        }
        return result;
    }

    private static Action<string> _log = _ => { };
}
