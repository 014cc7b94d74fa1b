// New Loop Plus: the End Run button in the pause menu and its confirmation dialog.
// The mod calls nlpEndRun.button(shown, label) and nlpEndRun.confirm(title, body, cancel, ok).
// The page sends "ask" when the button is pressed and "end" when the end is confirmed.
(function () {
  function send(verb) { window.slmodPost("slmod|newloopplus|" + verb); }

  // One box a part, found again when this script runs a second time.
  function box(id, css) {
    var el = document.getElementById(id);
    if (!el) {
      el = document.createElement("div");
      el.id = id;
      el.style.cssText = css + ";display:none";
      document.body.appendChild(el);
    }
    return el;
  }

  function button(text, onClick) {
    var el = document.createElement("button");
    el.textContent = text;
    el.onclick = onClick;
    return el;
  }

  window.nlpEndRun = {
    button: function (shown, label) {
      var el = box("nlp-endrun-button", "position:fixed;top:16px;left:16px;z-index:10000");
      el.replaceChildren(button(label, function () { send("ask"); }));
      el.style.display = shown ? "block" : "none";
    },
    confirm: function (title, body, cancel, ok) {
      var el = box("nlp-endrun-dialog", "position:fixed;top:30%;left:50%;transform:translateX(-50%);" +
        "z-index:10001;max-width:480px;padding:16px;background:#222;color:#eee;white-space:pre-line");
      var head = document.createElement("h3");
      var text = document.createElement("p");
      head.textContent = title;
      text.textContent = body;
      function close() { el.style.display = "none"; }
      el.replaceChildren(head, text, button(cancel, close), button(ok, function () { close(); send("end"); }));
      el.style.display = "block";
    }
  };
  send("ready");
})();
