using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

// Whether the endless-only heat talent rewards are paid outside endless.
static class EndlessRewardsSetting
{
    /// <summary>
    /// Off until set, and read by the endless reward hooks on every call.
    /// </summary>
    public static bool On { get; set; }
}
