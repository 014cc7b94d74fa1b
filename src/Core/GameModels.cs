/*
 * Immutable records for talent entries, their per-level rows and icon pairs, plus a closed result
 * type returned by a check before a save is written; a talent's level list may be null.
 */
namespace NewLoopPlus.Core;

/// <summary>
/// 词条节点。
/// </summary>
/// <param name="Id">词条唯一 ID。</param>
/// <param name="LevelText">等级效果文本。</param>
/// <param name="Levels">各等级定义。</param>
public sealed record GameTalent(
    int Id,
    int Type,
    int Endless,
    int Available,
    int Show,
    string WebIcon,
    string Icon,
    LocalText Name,
    LocalText LevelText,
    IReadOnlyList<GameLevel>? Levels);

/// <summary>词条等级行：费用、Buff、效果文本、脚本、数值列表。</summary>
public sealed record GameLevel(
    int Lv,
    int Cost,
    int Buff,
    LocalText Description,
    string Script,
    IReadOnlyList<FieldSet> Values);

/// <summary>词条图标 + 网页端图标。</summary>
public sealed record GameIcon(string WebIcon, string Icon);

/// <summary>存档写入前的校验结果：写入、命中限制拒绝。</summary>
public abstract record SaveCheck
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so every SaveCheck is either
    /// Write or Refused.
    /// </summary>
    private SaveCheck()
    {
    }

    /// <summary>
    /// Holds the text to write when the check passes.
    /// </summary>
    public sealed record Write(string Text) : SaveCheck;

    /// <summary>
    /// Holds the limits that blocked the write.
    /// </summary>
    public sealed record Refused(IReadOnlyList<string> Problems) : SaveCheck;
}
