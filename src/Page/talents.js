// New Loop Plus: the Talents tab. Opening it asks the mod for its data; the talents file is
// edited as text beside the game's talents and the file's problems; Save sends the text, and the
// mod answers saved or not saved with why.
(function () {
  var old = document.getElementById('slnlp-talents');
  if (old) old.remove();

  var root = document.createElement('div');
  root.id = 'slnlp-talents';
  root.style.cssText = 'position:fixed;top:8px;right:8px;z-index:99998;color:#eee;font:13px sans-serif';
  root.innerHTML =
    '<button class="tab">Talents</button>' +
    '<div class="panel" style="display:none;background:rgba(20,20,20,.95);padding:8px;gap:8px">' +
    '<div><textarea spellcheck="false" style="width:560px;height:70vh;font:12px monospace"></textarea>' +
    '<div><button class="save">Save</button> <span class="answer"></span></div></div>' +
    '<div style="width:320px;max-height:75vh;overflow:auto">' +
    '<b>Problems</b><ul class="problems"></ul><b>Game talents</b><pre class="game"></pre></div>' +
    '</div>';
  document.body.appendChild(root);

  function find(name) { return root.querySelector('.' + name); }
  var panel = find('panel');
  var text = root.querySelector('textarea');
  var answer = find('answer');

  find('tab').onclick = function () {
    var open = panel.style.display === 'none';
    panel.style.display = open ? 'flex' : 'none';
    if (open) {
      answer.textContent = '';
      window.slmodPost('slmod|newloopplus|talents|load');
    }
  };
  find('save').onclick = function () {
    answer.textContent = '…';
    window.slmodPost('slmod|newloopplus|talents|save|' + text.value);
  };

  window.__slnlpTalents = {
    // d: { game, scripts, icons, file (null when it does not parse), problems, windPower }
    data: function (d) {
      // A file that does not parse comes as null: the text being edited is kept.
      if (d.file !== null) text.value = JSON.stringify(d.file, null, 2);
      var problems = find('problems');
      problems.innerHTML = '';
      (d.problems.length ? d.problems : ['none']).forEach(function (p) {
        var li = document.createElement('li');
        li.textContent = p;
        problems.appendChild(li);
      });
      find('game').textContent = d.game.map(function (t) {
        return t.id + '  ' + t.name.en + ' / ' + t.name.zh + '  (' + t.levels.length + ' levels)';
      }).join('\n');
    },
    saved: function (ok, message) {
      answer.style.color = ok ? '#8f8' : '#f88';
      answer.style.whiteSpace = 'pre-line';
      answer.textContent = message;
    }
  };
})();
