using System.Collections.Generic;
using ExiledToolkit.Game;
using GameCore.HotUpdate.Battle.Logic;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>
/// Gives the home's doors and windows the reinforcement buff picked for each
/// group of rules.
///
/// The buffs on a piece of furniture feed its defence multiplier, so a buff
/// added here lowers the damage it takes.
/// </summary>
internal sealed class DoorWindowReinforcement
{
    private const float CheckSeconds = 2f;

    // Furniture slot types for doors and windows.
    private const int DoorSlot = 8;
    private const int WindowSlot = 9;

    private readonly IReadOnlyList<IReadOnlyList<ReinforceRule>> _groups;
    private readonly Action<string> _log;

    /// <summary>
    /// Starts at zero, so the first Tick with a non-negative time does a check.
    /// </summary>
    private float _nextCheckAt;

    public DoorWindowReinforcement(
        IReadOnlyList<IReadOnlyList<ReinforceRule>> groups, Action<string> log)
    {
        _groups = groups;
        _log = log;
    }

    /// <summary>
    /// Called from a frame hook. This looks for work at most every CheckSeconds.
    /// Furniture that already has the buff is skipped, so a later look reaches
    /// furniture that appeared since.
    /// </summary>
    public void Tick(float now)
    {
        if (now < _nextCheckAt)
        {
            return;
        }

        // Set before the world lookup, so a missing world or leader also waits CheckSeconds before
        // the next try.
        _nextCheckAt = now + CheckSeconds;

        AgentManager? agents = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager;
        LeadingRole? leader = agents?.GetLeadingRole();
        BuffComponent? buffs = leader is null
            ? null
            : AgentTools.GetAgentComponent<BuffComponent>(leader);

        if (agents is null || leader is null || buffs is null)
        {
            return;
        }

        int applied = 0;
        foreach (IReadOnlyList<ReinforceRule> group in _groups)
        {
            // The rule check runs against the leading role's buffs. A group with no pick adds
            // nothing.
            int? buff = Reinforcement.Pick(group, buffs.IsBuffConfigExist);
            if (buff is int chosen)
            {
                // Each group can add its own buff, so one door can carry one buff per group. The
                // leader is recorded as the releaser.
                applied += Reinforce(agents, DoorSlot, chosen, leader.InstanceId)
                    + Reinforce(agents, WindowSlot, chosen, leader.InstanceId);
            }
        }

        // Only pieces that newly got a buff are counted, so the log stays quiet once everything is
        // reinforced.
        if (applied > 0)
        {
            _log($"reinforced {applied} doors and windows");
        }
    }

    /// <summary>
    /// Every living furniture in one slot that has not got the buff yet gets
    /// it. Returns how many did.
    /// </summary>
    private static int Reinforce(
        AgentManager agents, int slot, int buff, long releaserId)
    {
        Il2CppSystem.Collections.Generic.List<Furniture> pieces =
            agents.GetHomeFurnituresBySlotType(slot);

        var applied = 0;

        // A null list counts as no furniture.
        for (int i = 0; pieces != null && i < pieces.Count; i++)
        {
            Furniture? piece = pieces[i];
            BuffComponent? buffs = piece is null || piece.IsDead
                ? null
                : AgentTools.GetAgentComponent<BuffComponent>(piece);

            // This check stops a buff being added again on every Tick, and it makes the count hold
            // only new additions.
            if (buffs != null && !buffs.IsBuffConfigExist(buff))
            {
                buffs.AddBuff(releaserId, buff);
                applied++;
            }
        }

        return applied;
    }
}
