using ExiledToolkit.Game;
using ExiledToolkit.Web;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

internal sealed partial class WebPage
{
    /// <summary>Shows the End Run confirmation in the page.</summary>
    public void Show(ConfirmDialog dialog) => CallEndRun(
        $"confirm({JsText.Literal(dialog.Title)}, {JsText.Literal(dialog.Body)}, {JsText.Literal(dialog.Cancel)}, {JsText.Literal(dialog.Confirm)})");

    /// <summary>Shows or hides the End Run button in the page, labelled in the game's language.</summary>
    public void ShowButton(bool shown) =>
        CallEndRun($"button({(shown ? "true" : "false")}, {JsText.Literal(Texts.Button.Say(GameLanguage.IsChinese()))})");

    /// <summary>
    /// Calls the page script's End Run part (src/Page/endrun.js). When the page has no such script,
    /// the call posts "noscript" itself, and the mod installs the script again. For example,
    /// "button(true, ...)" runs as window.nlpEndRun.button(true, ...).
    /// </summary>
    void CallEndRun(string call) => Call(
        $"window.nlpEndRun ? window.nlpEndRun.{call} : window.slmodPost({JsText.Literal(PageCommand.Prefix + "noscript")})");
}
