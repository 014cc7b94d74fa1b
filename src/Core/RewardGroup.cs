namespace NewLoopPlus.Core;

/// <summary>An open group of talents and how many places it takes in the rotation.</summary>
public readonly record struct RewardGroup(int Id, int Amount);
