using System.Reflection;
using ExiledToolkit.Game;
using ExiledToolkit.Web;
using NewLoopPlus.Core;

namespace NewLoopPlus.Adapters;

/// <summary>The mod's page script in the game's web UI.</summary>
internal sealed partial class WebPage(Action<string> log) : IRunPage
{
    // every page script ships inside the mod under this prefix: src/Page/talents.js is
    // NewLoopPlus.Page.talents.js
    private const string ScriptPrefix = "NewLoopPlus.Page.";

    private const float CheckSeconds = 5f;

    // A page that lost the script (reloaded, say) has no talents handler, so it asks for the
    // script again and EndRunTicker installs it.
    private const string Check =
        "window.__slnlpTalents||window.slmodPost(\"" + PageCommand.Prefix + "noscript\")";

    private bool _installed;
    private float _nextCheckAt;

    /// <summary>Runs the mod's page script in the game's web UI.</summary>
    public void Install()
    {
        // Name order, so endrun.js runs before talents.js every time.
        Assembly assembly = Assembly.GetExecutingAssembly();
        var names = assembly.GetManifestResourceNames()
            .Where(name => name.StartsWith(ScriptPrefix, StringComparison.Ordinal) && name.EndsWith(".js", StringComparison.Ordinal))
            .OrderBy(name => name, StringComparer.Ordinal)
            .ToList();
        foreach (var name in names)
        {
            using Stream stream = assembly.GetManifestResourceStream(name)!;
            using var reader = new StreamReader(stream);
            PageScripts.Run(reader.ReadToEnd());
        }
        _installed = true;
        log("page scripts installed: " + string.Join(", ", names.Select(name => name[ScriptPrefix.Length..])));
    }

    /// <summary>Keeps the page script in the game's web UI.</summary>
    public void KeepInstalled(float now)
    {
        // The first call installs; after that the page is checked every CheckSeconds, the first
        // check CheckSeconds after the first call (installed at 0.5 s, checked at 5.5 s, 10.5 s...).
        if (!_installed)
        {
            Install();
            _nextCheckAt = now + CheckSeconds;
            return;
        }
        if (now < _nextCheckAt) return;
        _nextCheckAt = now + CheckSeconds;
        PageScripts.Run(Check);
    }

    /// <summary>Runs one script call in the page.</summary>
    public void Call(string script) => PageScripts.Run(script);

    /// <summary>Shows the player a short text from New Loop Plus.</summary>
    public void Toast(string text)
    {
        // The text comes first in the script, so it reads at the start of a long line.
        var shown = Texts.Source.Say(GameLanguage.IsChinese()) + ": " + text;
        log("told the player: " + text);
        PageScripts.Run("(function(){var t=" + JsText.Literal(shown) + ";var d=document.createElement('div');" +
            "d.textContent=t;d.style.cssText='position:fixed;top:12px;left:50%;transform:translateX(-50%);" +
            "z-index:99999;padding:8px 14px;background:rgba(0,0,0,.85);color:#fff;border-radius:4px';" +
            "document.body.appendChild(d);setTimeout(function(){d.remove()},5000)})()");
    }
}
