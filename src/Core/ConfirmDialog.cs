namespace NewLoopPlus.Core;

/// <summary>
/// The text of a confirmation question and its two answers.
/// </summary>
public sealed record ConfirmDialog(string Title, string Body, string Cancel, string Confirm);
