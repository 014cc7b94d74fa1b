namespace NewLoopPlus.Core;

/// <summary>An open group of talents and how many places it takes in the rotation.</summary>
public readonly record struct RewardGroup(int Id, int Amount);

/// <summary>Draws one talent from a group, given what the page already shows; null when the group yields none.</summary>
public delegate int? RewardDraw(int group, IReadOnlyList<int> shown);
