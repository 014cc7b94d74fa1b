namespace NewLoopPlus.Core;

/// <summary>Tops a talent advance's offer page up to its target from the talents
/// still open, drawing from the open groups in rotation.</summary>
public static class OfferFill
{
    /// <param name="offered">The offer as it will be when the advance hands it over,
    /// in the order it opens. May be empty.</param>
    /// <param name="target">The number of talents the page should offer.</param>
    /// <param name="groups">The open groups. Order and amount make the rotation.</param>
    /// <param name="draw">Draws a talent from a group, given what the page already shows.</param>
    /// <returns>The talents added to <i>offered</i> to bring it up to the target.
    /// Empty when no group yields anything that is not already shown.</returns>
    public static IReadOnlyList<int> TopUp(IReadOnlyList<int> offered, int target,
        IReadOnlyList<RewardGroup> groups, RewardDraw draw)
    {
        // Works on a copy so the caller's list is untouched. Each draw also sees the talents drawn
        // before it.
        var shown = offered.ToList();
        var added = new List<int>();

        Fill(shown, added, target, Rotation(groups), draw);

        return added;
    }

    /// <summary>Tops the page up first with <paramref name="unseen"/> draws and then,
    /// if the page is not empty, with <paramref name="seenBefore"/> draws.</summary>
    public static IReadOnlyList<int> TopUpRefresh(IReadOnlyList<int> offered, int target,
        IReadOnlyList<RewardGroup> groups, RewardDraw unseen, RewardDraw seenBefore)
    {
        var shown = offered.ToList();
        var added = new List<int>();
        var rotation = Rotation(groups);

        Fill(shown, added, target, rotation, unseen);
        // An empty page after the unseen pass is returned as is. Seen-before draws never fill a
        // page alone.
        if (shown.Count == 0) return added;

        // The second pass starts the rotation from its head again and with no exhausted groups.
        Fill(shown, added, target, rotation, seenBefore);

        return added;
    }

    private static void Fill(List<int> shown, List<int> added, int target,
        IReadOnlyList<int> rotation, RewardDraw draw)
    {
        // Nothing is drawn when the target is already met. An empty rotation gives zero kinds, so
        // the loop never runs and never takes a modulo by zero.
        var exhausted = new HashSet<int>();
        var kinds = rotation.Distinct().Count();
        for (var index = 0; shown.Count < target && exhausted.Count < kinds; index++)
        {
            // Groups (7,2) and (9,1) rotate as 7, 7, 9, 7, … Groups with an amount of zero or less
            // are left out.
            var id = rotation[index % rotation.Count];
            if (exhausted.Contains(id)) continue;

            var drawn = draw(id, shown);
            // A group that yields nothing, or yields a talent already shown, is skipped for the
            // rest of this pass.
            if (drawn is not { } drawnId || shown.Contains(drawnId))
            {
                exhausted.Add(id);
                continue;
            }

            shown.Add(drawnId);
            added.Add(drawnId);
        }
    }

    /// <summary>Each open group's id repeated by its amount.</summary>
    private static IReadOnlyList<int> Rotation(IReadOnlyList<RewardGroup> groups) =>
        groups.Where(group => group.Amount > 0)
              .SelectMany(group => Enumerable.Repeat(group.Id, group.Amount))
              .ToList();
}
