/*
 * Decides whether a starting belief bonus is owed at the start of a loop, and caps it.
 */
namespace NewLoopPlus.Core;

public static class StartingBonus
{
    /// <summary>SceneService.initByOpenMode 的入参：0 是从标题进一局。</summary>
    public const int AfterRunMode = 0;

    /// <summary>原始游戏里开局信念点上限是 100000，买入物不该绕开这条线。</summary>
    public const int Max = 100_000;

    public static bool IsLoopStart(int openMode, bool isAlreadyWaiting) =>
        openMode == AfterRunMode && !isAlreadyWaiting;

    /// <summary>
    /// Null when this is not a loop start or the bonus is zero or negative; a bonus of 250000
    /// yields 100000.
    /// </summary>
    public static int? Due(int openMode, bool isAlreadyWaiting, int bonus) =>
        IsLoopStart(openMode, isAlreadyWaiting) && bonus > 0 ? Math.Min(bonus, Max) : null;
}
