using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

internal sealed partial class WebPage
{
    /// <summary>Shows the End Run confirmation in the page.</summary>
    public void Show(ConfirmDialog dialog)
    {
    }
}
