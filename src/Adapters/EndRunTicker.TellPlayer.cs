using ExiledToolkit.Game;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

public sealed partial class EndRunTicker
{
    /// <summary>Tells the player that End Run failed.</summary>
    private static void TellPlayer(WebPage page) => page.Toast(Texts.Failed.Say(GameLanguage.IsChinese()));
}
