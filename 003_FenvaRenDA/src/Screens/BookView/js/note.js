/*
 * Note editor (NoteView.html). The registered "note" object holds the note (a position),
 * its JSON-quoted syncGuid, isNew and the colour the opener suggested (colorHexValue).
 */
// NoteIconColor values 1..13 with the colours shown for them (see css/reader.css).
var noteColors = [
    { id: 1, name: 'Blue', hex: '#4A90D9' },
    { id: 2, name: 'Green', hex: '#5CB85C' },
    { id: 3, name: 'Yellow', hex: '#F0D000' },
    { id: 4, name: 'Orange', hex: '#F0A030' },
    { id: 5, name: 'Red', hex: '#D9534F' },
    { id: 6, name: 'LightYellow', hex: '#F2F0A2' },
    { id: 7, name: 'BrightGreen', hex: '#C2E188' },
    { id: 8, name: 'LightTurquoise', hex: '#A0D1CB' },
    { id: 9, name: 'LightBlue', hex: '#99D6EB' },
    { id: 10, name: 'LightRed', hex: '#E8927D' },
    { id: 11, name: 'LightPink', hex: '#E89CAF' },
    { id: 12, name: 'LightPurple', hex: '#DEBED3' },
    { id: 13, name: 'LightOrange', hex: '#FDD087' }
];

var texts = {};

function pick(obj, name) {
    if (obj === null || obj === undefined) { return undefined; }
    if (obj[name] !== undefined) { return obj[name]; }
    return obj[name.charAt(0).toUpperCase() + name.substring(1)];
}

function text(name, fallback) {
    var v = pick(texts, name);
    return (typeof v === 'string' && v) ? v : fallback;
}

// Colour to preselect: the note's own colour, else the suggested hex (the highlight palettes
// differ from these only in the last digit, so the first five digits are compared).
function initialColor(position) {
    var color = parseInt(pick(position, 'color'), 10), hex = (note.colorHexValue || '').toUpperCase().substring(0, 6), i;
    if (color >= 1 && color <= 13) { return color; }
    for (i = 0; i < noteColors.length; i++) {
        if (hex && noteColors[i].hex.toUpperCase().substring(0, 6) === hex) { return noteColors[i].id; }
    }
    return 3;
}

function selectedColor() {
    var checked = document.querySelector('input[name="noteColor"]:checked');
    return checked ? parseInt(checked.value, 10) : 3;
}

function buildColors(selected) {
    var box = document.getElementById('noteColors'), i, label, input, swatch;
    for (i = 0; i < noteColors.length; i++) {
        label = document.createElement('label');
        label.title = text(noteColors[i].name.charAt(0).toLowerCase() + noteColors[i].name.substring(1), noteColors[i].name);
        input = document.createElement('input');
        input.type = 'radio';
        input.name = 'noteColor';
        input.value = noteColors[i].id;
        input.checked = noteColors[i].id === selected;
        swatch = document.createElement('span');
        swatch.className = 'note-swatch note-swatch-' + noteColors[i].id;
        label.appendChild(input);
        label.appendChild(swatch);
        box.appendChild(label);
    }
}

// Turns web addresses typed as plain text into links.
function linkify(root) {
    var walker = document.createTreeWalker(root, NodeFilter.SHOW_TEXT, null, false), nodes = [], n, i, m, a, re = /(https?:\/\/|www\.)[^\s<]+/i;
    while ((n = walker.nextNode())) {
        if (!(n.parentNode.closest && n.parentNode.closest('a'))) { nodes.push(n); }
    }
    for (i = 0; i < nodes.length; i++) {
        n = nodes[i];
        while ((m = re.exec(n.nodeValue))) {
            var link = n.splitText(m.index);
            n = link.splitText(m[0].length);
            a = document.createElement('a');
            a.href = m[0];
            if (!/^https?:/i.test(m[0])) { a.setAttribute('href', 'http://' + m[0]); }
            link.parentNode.insertBefore(a, link);
            a.appendChild(link);
        }
    }
}

function noteHtml() {
    var box = document.getElementById('noteText');
    linkify(box);
    return box.innerHTML;
}

function startNote() {
    var position = note.note, isNew = note.isNew;
    try { texts = languageResources.getAll() || {}; } catch (e) { texts = {}; }
    document.title = text('note', 'Note');
    document.getElementById('noteText').innerHTML = pick(position, 'note') || '';
    buildColors(initialColor(position));

    var save = document.getElementById('noteSave'), del = document.getElementById('noteDelete'), close = document.getElementById('noteClose');
    save.textContent = text('save', 'Save');
    del.textContent = text('remove', 'Remove');
    close.textContent = text('close', 'Close');
    if (isNew) { del.style.display = 'none'; }

    save.addEventListener('click', function () {
        var html = JSON.stringify(noteHtml());
        if (isNew) { note.create(selectedColor(), html); } else { note.update(selectedColor(), html); }
    });
    del.addEventListener('click', function () {
        note.delete(note.syncGuid, pick(position, 'type') === 10);
    });
    close.addEventListener('click', function () { note.close(); });

    // links in the note open through the host (book links go to the reader, web links to the browser)
    document.getElementById('noteText').addEventListener('click', function (event) {
        var a = event.target.closest('a[href]');
        if (!a) { return; }
        event.preventDefault();
        note.goToUrl(a.href);
    });
}

startNote();
