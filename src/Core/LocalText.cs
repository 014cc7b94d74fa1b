namespace NewLoopPlus.Core;

/// <summary>经 LocalizationRegion 登记的文本，界面按游戏语言取一份。</summary>
public sealed record LocalText(string En, string Zh);
