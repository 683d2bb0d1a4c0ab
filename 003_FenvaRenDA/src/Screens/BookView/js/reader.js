/*
 * Shared code of the reader pages (Details.html and PopupView.html).
 * The registered .NET objects (main, markings, popup, languageResources, ...) are globals
 * provided by the host browser. Character offsets are counted in the text of the content
 * container (its text nodes, in document order).
 */
var reader = {
    container: null,          // element holding the chapter text
    chapterId: '',            // file name of the shown chapter (the markings' chapterId)
    chapterTitle: '',
    bookId: 0,
    noteSource: 1,            // NotePopupInitiator: 1 book view, 2 popup
    texts: {},
    lastClickedMarkId: null,
    pendingAnnotation: null,  // spans waiting for the note of an annotate-with-highlight
    instanceId: function () { return ''; },
    // called after the page changed saved markings; kind is 'highlights' or 'notes'
    onMarkingsChanged: function (kind) { }
};

// Highlight palette ids 1..8 (the C# palettes) and NoteIconColor values 1..13.
reader.highlightHex = { 1: '#F2F0A1', 2: '#C2E189', 3: '#A0D1CA', 4: '#99D6EA', 5: '#E8927C', 6: '#E89CAE', 7: '#DEBED2', 8: '#FDD086' };
reader.annotateHex = { 1: '#F2F0A2', 2: '#C2E188', 3: '#A0D1CB', 4: '#99D6EB', 5: '#E8927D', 6: '#E89CAF', 7: '#DEBED3', 8: '#FDD087' };
reader.defaultNoteHex = '#F0D000'; // NoteIconColor.Yellow (3)

/* ---------- small helpers ---------- */

// Reads a property of an object returned by .NET under its camelCase or PascalCase name.
reader.pick = function (obj, name) {
    if (obj === null || obj === undefined) { return undefined; }
    if (obj[name] !== undefined) { return obj[name]; }
    var pascal = name.charAt(0).toUpperCase() + name.substring(1);
    return obj[pascal];
};

reader.parse = function (json) {
    if (json === null || json === undefined || json === '') { return null; }
    if (typeof json !== 'string') { return json; }
    try { return JSON.parse(json); } catch (e) { return null; }
};

reader.newGuid = function () {
    var b = new Uint8Array(16), i, h = [];
    window.crypto.getRandomValues(b);
    b[6] = (b[6] & 0x0f) | 0x40;
    b[8] = (b[8] & 0x3f) | 0x80;
    for (i = 0; i < 16; i++) { h.push((b[i] + 0x100).toString(16).substring(1)); }
    return h.slice(0, 4).join('') + '-' + h.slice(4, 6).join('') + '-' + h.slice(6, 8).join('') + '-' +
        h.slice(8, 10).join('') + '-' + h.slice(10, 16).join('');
};

reader.loadTexts = function () {
    try { reader.texts = languageResources.getAll() || {}; } catch (e) { reader.texts = {}; }
};

reader.text = function (name, fallback) {
    var v = reader.pick(reader.texts, name);
    return (typeof v === 'string' && v) ? v : fallback;
};

reader.showMessage = function (text) {
    if (!text) { return; }
    var box = document.getElementById('message');
    if (!box) { return; }
    box.textContent = text;
    box.style.display = 'block';
    clearTimeout(reader._messageTimer);
    reader._messageTimer = setTimeout(function () { box.style.display = 'none'; }, 3000);
};

reader.showResultMessage = function (json) {
    var res = reader.parse(json);
    if (res && res.message) { reader.showMessage(res.message); }
    return res;
};

// Resolves an href found in book file baseFile to {file, hash}; file is relative to the OPF folder.
reader.resolveBookPath = function (baseFile, href) {
    var folder = baseFile && baseFile.indexOf('/') >= 0 ? baseFile.substring(0, baseFile.lastIndexOf('/') + 1) : '';
    var u = new URL(href, 'http://book.local/' + encodeURI(folder));
    return {
        file: decodeURIComponent(u.pathname.substring(1)),
        hash: u.hash ? decodeURIComponent(u.hash.substring(1)) : ''
    };
};

reader.isExternalHref = function (href) {
    return /^[a-z][a-z0-9+.\-]*:/i.test(href);
};

/* ---------- text offsets ---------- */

reader.textNodes = function (root) {
    var walker = document.createTreeWalker(root, NodeFilter.SHOW_TEXT, null, false), list = [], n;
    while ((n = walker.nextNode())) { list.push(n); }
    return list;
};

reader.offsetOfPoint = function (node, offset) {
    var r = document.createRange();
    r.setStart(reader.container, 0);
    r.setEnd(node, offset);
    return r.toString().length;
};

reader.offsetOfNode = function (node) {
    var r = document.createRange();
    r.setStart(reader.container, 0);
    r.setEndBefore(node);
    return r.toString().length;
};

// {node, offset} of the character position pos in the container text.
reader.pointAtOffset = function (pos) {
    var nodes = reader.textNodes(reader.container), acc = 0, i, len;
    for (i = 0; i < nodes.length; i++) {
        len = nodes[i].nodeValue.length;
        if (pos <= acc + len) { return { node: nodes[i], offset: Math.max(0, pos - acc) }; }
        acc += len;
    }
    if (nodes.length) { return { node: nodes[nodes.length - 1], offset: nodes[nodes.length - 1].nodeValue.length }; }
    return null;
};

// The current selection as character offsets within the container, or null.
reader.selectionOffsets = function () {
    var sel = window.getSelection();
    if (!sel || sel.rangeCount === 0 || sel.isCollapsed) { return null; }
    var range = sel.getRangeAt(0);
    if (!reader.container.contains(range.startContainer) || !reader.container.contains(range.endContainer)) { return null; }
    var start = reader.offsetOfPoint(range.startContainer, range.startOffset);
    var end = reader.offsetOfPoint(range.endContainer, range.endOffset);
    if (end <= start) { return null; }
    return { start: start, end: end, text: range.toString(), range: range };
};

// Wraps the container text between start and end in spans made by makeSpan(); returns the spans.
reader.wrapOffsets = function (start, end, makeSpan) {
    var nodes = reader.textNodes(reader.container), acc = 0, spans = [], i, n, len, s, e, span;
    for (i = 0; i < nodes.length; i++) {
        n = nodes[i];
        len = n.nodeValue.length;
        s = Math.max(start, acc);
        e = Math.min(end, acc + len);
        if (s < e && /\S/.test(n.nodeValue.substring(s - acc, e - acc)) && !reader.inIgnoredElement(n)) {
            if (e - acc < len) { n.splitText(e - acc); }
            if (s - acc > 0) { n = n.splitText(s - acc); }
            span = makeSpan();
            n.parentNode.insertBefore(span, n);
            span.appendChild(n);
            spans.push(span);
        }
        acc += len;
        if (acc >= end) { break; }
    }
    return spans;
};

reader.inIgnoredElement = function (node) {
    var p = node.parentNode;
    return p && /^(STYLE|SCRIPT|TITLE)$/.test(p.nodeName);
};

reader.unwrap = function (el) {
    var parent = el.parentNode;
    if (!parent) { return; }
    while (el.firstChild) { parent.insertBefore(el.firstChild, el); }
    parent.removeChild(el);
    parent.normalize();
};

// Inserts an empty element (icon) at a character position.
reader.insertAtOffset = function (pos, el) {
    var p = reader.pointAtOffset(pos || 0);
    if (!p) { reader.container.appendChild(el); return; }
    var node = p.node;
    if (p.offset > 0 && p.offset < node.nodeValue.length) {
        node = node.splitText(p.offset);
        node.parentNode.insertBefore(el, node);
    } else if (p.offset === 0) {
        node.parentNode.insertBefore(el, node);
    } else {
        node.parentNode.insertBefore(el, node.nextSibling);
    }
};

// Scrolls the reading area so the character position is visible (used by both layouts).
reader.scrollToOffset = function (pos) {
    var p = reader.pointAtOffset(pos || 0);
    if (!p) { return; }
    var r = document.createRange();
    r.setStart(p.node, p.offset);
    r.setEnd(p.node, Math.min(p.offset + 1, p.node.nodeValue.length));
    reader.scrollToRect(r.getBoundingClientRect());
};

reader.scrollToElement = function (el) {
    if (el) { reader.scrollToRect(el.getBoundingClientRect()); }
};

// Default: scroll the element into view; the main page replaces it for the single-page layout.
reader.scrollToRect = function (rect) {
    var scroller = reader.scroller || document.scrollingElement || document.body;
    var top = scroller === document.scrollingElement || scroller === document.body ? 0 : scroller.getBoundingClientRect().top;
    scroller.scrollTop += rect.top - top - 20;
};

/* ---------- markings on the page ---------- */

reader.markSelector = 'span.zen-mark[data-id]';

reader.makeMarkSpan = function (rec) {
    return function () {
        var span = document.createElement('span');
        span.className = rec.className;
        span.setAttribute('data-id', rec.id);
        span.setAttribute('data-type', rec.type);
        span.setAttribute('data-color', rec.color);
        if (rec.noteId) { span.setAttribute('data-noteId', rec.noteId); }
        return span;
    };
};

reader.markRecord = function (type, paletteId, start, end, isAnnotation) {
    var className = type === 2 ? 'zen-mark underline' : 'zen-mark hilitecolor-' + paletteId;
    if (isAnnotation) { className += ' hilitecolor-note'; }
    return {
        id: reader.newGuid(), type: type, start: start, end: end, className: className,
        // stored colour is the NoteIconColor matching the palette (LightYellow=6 ... LightOrange=13)
        color: type === 2 ? '' : String(paletteId + 5), noteId: null
    };
};

reader.spansOf = function (id) {
    return reader.container.querySelectorAll('span.zen-mark[data-id="' + id + '"]');
};

// Reads a marking back from its spans on the page.
reader.recordFromSpans = function (id) {
    var spans = reader.spansOf(id);
    if (!spans.length) { return null; }
    var first = spans[0], last = spans[spans.length - 1];
    var start = reader.offsetOfNode(first);
    var end = reader.offsetOfNode(last) + last.textContent.length;
    return {
        id: id, type: parseInt(first.getAttribute('data-type'), 10), start: start, end: end,
        className: first.className, color: first.getAttribute('data-color') || '',
        noteId: first.getAttribute('data-noteId')
    };
};

reader.applyRecord = function (rec) {
    return reader.wrapOffsets(rec.start, rec.end, reader.makeMarkSpan(rec));
};

reader.removeMark = function (id) {
    var spans = reader.spansOf(id), i;
    for (i = 0; i < spans.length; i++) { reader.unwrap(spans[i]); }
};

// outerHTML of a span without other markings or search hits nested in it.
reader.cleanOuterHtml = function (span) {
    var clone = span.cloneNode(true), inner = clone.querySelectorAll('span.zen-mark, span.search-hit'), i;
    for (i = inner.length - 1; i >= 0; i--) { reader.unwrap(inner[i]); }
    return { outer: clone.outerHTML, inner: clone.innerHTML };
};

// All highlight/underline markings of the chapter as positions for markings.addHighLightOrUnderline.
reader.collectMarkings = function () {
    var spans = reader.container.querySelectorAll(reader.markSelector), ids = [], seen = {}, list = [], i, id;
    for (i = 0; i < spans.length; i++) {
        id = spans[i].getAttribute('data-id');
        // an annotate-with-highlight whose note is not saved yet is not a marking
        if (spans[i].classList.contains('hilitecolor-note') && !spans[i].getAttribute('data-noteId')) { continue; }
        if (!seen[id]) { seen[id] = true; ids.push(id); }
    }
    for (i = 0; i < ids.length; i++) {
        var rec = reader.recordFromSpans(ids[i]);
        var parts = reader.spansOf(ids[i]), outer = '', inner = '', text = '', j, html;
        for (j = 0; j < parts.length; j++) {
            html = reader.cleanOuterHtml(parts[j]);
            outer += html.outer;
            inner += html.inner;
            text += parts[j].textContent;
        }
        list.push({
            syncGuid: rec.id,
            type: rec.type,
            color: rec.color,
            chapterId: reader.chapterId,
            chapter: reader.chapterTitle,
            CharIndexStart: rec.start,
            CharIndexEnd: rec.end,
            textLength: rec.end - rec.start,
            content: text,
            selectionOuterHtml: outer,
            selectionInnerHtml: inner
        });
    }
    return list;
};

reader.saveMarkings = function () {
    var list = reader.collectMarkings(), res;
    if (list.length) {
        res = reader.showResultMessage(markings.addHighLightOrUnderline(JSON.stringify(list)));
    } else {
        res = reader.showResultMessage(markings.deleteAllHighLightsAndUnderlines(reader.chapterId));
    }
    reader.onMarkingsChanged('highlights');
    return res;
};

reader.makeIcon = function (kind, id, color) {
    var el = document.createElement('span');
    el.className = kind === 'bookmark' ? 'bookmark-icon' : 'note-icon note-color-' + (color || 'blank');
    el.setAttribute('data-id', id);
    el.setAttribute('contenteditable', 'false');
    return el;
};

// Re-applies the saved markings of the shown chapter.
reader.applyMarkings = function () {
    var res = reader.parse(markings.getMarkings(reader.chapterId)), list, i, m, type, start, end, outer, palette, rec, noteMatch;
    list = res && res.markupsJSON ? res.markupsJSON : [];
    for (i = 0; i < list.length; i++) {
        m = list[i];
        type = m.type;
        start = m.CharIndexStart || 0;
        end = m.CharIndexEnd || (start + (m.textLength || 0));
        if (type === 2 || type === 3) {
            if (end <= start) { continue; }
            outer = m.selectionOuterHtml || '';
            palette = parseInt(m.color, 10) - 5;
            if (!(palette >= 1 && palette <= 8)) { palette = 1; }
            rec = reader.markRecord(type, palette, start, end, outer.indexOf('hilitecolor-note') >= 0);
            rec.id = m.syncGuid;
            rec.color = m.color || rec.color;
            noteMatch = /data-noteid\s*=\s*["']([^"']+)["']/i.exec(outer);
            if (noteMatch) { rec.noteId = noteMatch[1]; }
            reader.applyRecord(rec);
        } else if (type === 1) {
            reader.insertAtOffset(start, reader.makeIcon('bookmark', m.syncGuid));
        } else if (type === 4 || type === 10) {
            reader.insertAtOffset(start, reader.makeIcon('note', m.syncGuid, m.color));
        }
    }
};

/* ---------- undo / redo ---------- */

reader.undoStack = [];
reader.redoStack = [];

reader.pushUndo = function (entry) {
    reader.undoStack.push(entry);
    if (reader.undoStack.length > 50) { reader.undoStack.shift(); }
    reader.redoStack = [];
    utils.checkUndoManager();
};

reader.clearUndo = function () {
    reader.undoStack = [];
    reader.redoStack = [];
    utils.checkUndoManager();
};

// Entry that adds (isAdd) or removes a set of markings; each direction re-saves the chapter.
reader.markEntry = function (records, isAdd) {
    function put() {
        for (var i = 0; i < records.length; i++) {
            // a removed row keeps its guid as removed, so a re-added marking gets a new one
            records[i].id = reader.newGuid();
            reader.applyRecord(records[i]);
        }
        reader.saveMarkings();
    }
    function take() {
        for (var i = 0; i < records.length; i++) { reader.removeMark(records[i].id); }
        reader.saveMarkings();
    }
    return { undo: isAdd ? take : put, redo: isAdd ? put : take };
};

/* ---------- marking commands ---------- */

reader.requireSelection = function () {
    var sel = reader.selectionOffsets();
    if (!sel) { reader.showMessage(reader.text('pleaseSelectSomeTextFirst', 'Please select some text first.')); }
    return sel;
};

reader.addMark = function (type, paletteId) {
    var sel = reader.requireSelection();
    if (!sel) { return; }
    var rec = reader.markRecord(type, paletteId || 1, sel.start, sel.end, false);
    if (!reader.applyRecord(rec).length) { return; }
    window.getSelection().removeAllRanges();
    reader.saveMarkings();
    reader.pushUndo(reader.markEntry([reader.recordFromSpans(rec.id)], true));
};

// Ids of markings touched by the selection, or the last clicked one; filter(span) picks the kind.
reader.targetMarkIds = function (filter) {
    var ids = [], seen = {}, spans = reader.container.querySelectorAll(reader.markSelector), i, id;
    var sel = window.getSelection(), range = sel && sel.rangeCount && !sel.isCollapsed ? sel.getRangeAt(0) : null;
    for (i = 0; i < spans.length; i++) {
        id = spans[i].getAttribute('data-id');
        if (!filter(spans[i]) || seen[id]) { continue; }
        if ((range && range.intersectsNode(spans[i])) || (!range && id === reader.lastClickedMarkId)) {
            seen[id] = true;
            ids.push(id);
        }
    }
    return ids;
};

reader.removeMarks = function (filter) {
    var ids = reader.targetMarkIds(filter), records = [], i;
    if (!ids.length) {
        reader.showMessage(reader.text('pleaseSelectSomeTextFirst', 'Please select some text first.'));
        return [];
    }
    for (i = 0; i < ids.length; i++) {
        records.push(reader.recordFromSpans(ids[i]));
        reader.removeMark(ids[i]);
    }
    window.getSelection().removeAllRanges();
    reader.lastClickedMarkId = null;
    return records;
};

reader.positionOfSelection = function (sel, type) {
    var holder = document.createElement('div');
    holder.appendChild(sel.range.cloneContents());
    return {
        type: type,
        chapterId: reader.chapterId,
        chapter: reader.chapterTitle,
        CharIndexStart: sel.start,
        CharIndexEnd: sel.end,
        textLength: sel.end - sel.start,
        content: sel.text,
        selectionInnerHtml: holder.innerHTML,
        selectionOuterHtml: holder.innerHTML
    };
};

reader.noteIds = function () {
    var icons = reader.container.querySelectorAll('span.note-icon[data-id], span.bookmark-icon[data-id]'), ids = [], i;
    for (i = 0; i < icons.length; i++) { ids.push(icons[i].getAttribute('data-id')); }
    return ids;
};

reader.openExistingNote = function (id) {
    var res = reader.parse(markings.getMarkings(reader.chapterId)), list = res && res.markupsJSON ? res.markupsJSON : [], i;
    for (i = 0; i < list.length; i++) {
        if (String(list[i].syncGuid).toLowerCase() === String(id).toLowerCase()) {
            popup.showExistingNotePopup(JSON.stringify(list[i]), reader.noteSource, reader.instanceId());
            return;
        }
    }
};

reader.highlightSearch = function (word, index) {
    var old = reader.container.querySelectorAll('span.search-hit'), i, text, lower, pos, hits = [];
    for (i = old.length - 1; i >= 0; i--) { reader.unwrap(old[i]); }
    if (!word) { return; }
    text = reader.container.textContent;
    lower = text.toLowerCase();
    word = word.toLowerCase();
    pos = lower.indexOf(word);
    while (pos >= 0) { hits.push(pos); pos = lower.indexOf(word, pos + word.length); }
    for (i = hits.length - 1; i >= 0; i--) {
        reader.wrapOffsets(hits[i], hits[i] + word.length, function () {
            var s = document.createElement('span');
            s.className = 'search-hit';
            return s;
        });
    }
    if (hits.length) { reader.scrollToOffset(hits[Math.min(Math.max(index || 0, 0), hits.length - 1)]); }
};

// Click handling shared by both pages: marks, note icons, images and links in the content.
reader.onContentClick = function (event, openLinkedFile) {
    var target = event.target, a, href, path;
    var mark = target.closest ? target.closest('span.zen-mark[data-id]') : null;
    if (mark) { reader.lastClickedMarkId = mark.getAttribute('data-id'); }
    if (target.classList.contains('note-icon')) {
        event.preventDefault();
        reader.openExistingNote(target.getAttribute('data-id'));
        return;
    }
    a = target.closest ? target.closest('a[href]') : null;
    if (a) {
        event.preventDefault();
        href = a.getAttribute('href');
        if (href.charAt(0) === '#') {
            reader.scrollToFragment(decodeURIComponent(href.substring(1)));
        } else if (reader.isExternalHref(href)) {
            if (/^(https?|mailto):/i.test(href)) { window.open(href); }
        } else {
            path = reader.resolveBookPath(reader.chapterId, href);
            if (path.file === reader.chapterId) { reader.scrollToFragment(path.hash); }
            else { openLinkedFile(path.file, path.hash); }
        }
        return;
    }
    if (target.nodeName === 'IMG' && window.image) {
        event.preventDefault();
        image.showImageWindow(target.src);
    }
};

reader.scrollToFragment = function (id) {
    if (!id) { return; }
    var el = document.getElementById(id);
    if (!el || !reader.container.contains(el)) { el = reader.container.querySelector('[name="' + id.replace(/"/g, '\\"') + '"]'); }
    reader.scrollToElement(el);
};

reader.fontAndColors = function (settings, target) {
    var size = reader.pick(settings, 'fontSize'), px = reader.pick(settings, 'fontSizePx');
    if (size) { target.style.fontSize = size + 'px'; } else if (px) { target.style.fontSize = px; }
    if (reader.pick(settings, 'setDefault') === true) {
        document.body.style.backgroundColor = '';
        document.body.style.color = '';
    } else {
        document.body.style.backgroundColor = reader.pick(settings, 'backgroundColor') || '';
        document.body.style.color = reader.pick(settings, 'fontColor') || '';
    }
};

reader.userSettings = function () {
    var data = reader.parse(main.applyUserSettings());
    return data ? (data.settings || {}) : {};
};

/* ---------- functions the host calls (both pages) ---------- */

var utils = {
    changeFontSize: function (n) {
        if (n === undefined || n === null || isNaN(n)) { return; }
        reader.container.style.fontSize = n + 'px';
        if (reader.layout) { reader.layout(); }
    },
    checkUndoManager: function () {
        try {
            main.hasUndo(reader.undoStack.length > 0);
            main.hasRedo(reader.redoStack.length > 0);
        } catch (e) { /* host objects not bound */ }
    }
};

var menubar = {
    generateReport: function () {
        var sel = reader.selectionOffsets(), fromContent = 'false', holder, images, i;
        if (sel) {
            holder = document.createElement('div');
            holder.appendChild(sel.range.cloneContents());
            fromContent = 'true';
        } else {
            holder = reader.container.cloneNode(true);
        }
        // the host reads images by their resolved address, not the chapter-relative one
        images = holder.querySelectorAll('img');
        for (i = 0; i < images.length; i++) { images[i].setAttribute('src', images[i].src); }
        main.generatePDF(JSON.stringify({ ReportContent: holder.innerHTML, ReportTitle: reader.chapterTitle, FromContent: fromContent }));
    }
};

var desktop = {
    callHighlight: function (colorId) { reader.addMark(3, colorId); },
    callUnderLine: function () { reader.addMark(2, 0); },
    removeHighlight: function () {
        var records = reader.removeMarks(function (s) { return !s.classList.contains('hilitecolor-note'); });
        if (!records.length) { return; }
        reader.saveMarkings();
        reader.pushUndo(reader.markEntry(records, false));
    },
    callAnnotateWithHighlight: function (colorId) {
        var sel = reader.requireSelection(), pending = reader.pendingAnnotation, i, spans;
        if (!sel) { return; }
        // a previous annotation whose note was never saved is dropped
        if (pending) {
            spans = reader.spansOf(pending.id);
            for (i = spans.length - 1; i >= 0; i--) { if (!spans[i].getAttribute('data-noteId')) { reader.unwrap(spans[i]); } }
        }
        var position = reader.positionOfSelection(sel, 10);
        var rec = reader.markRecord(3, colorId || 1, sel.start, sel.end, true);
        reader.applyRecord(rec);
        position.color = rec.color;
        reader.pendingAnnotation = { id: rec.id };
        window.getSelection().removeAllRanges();
        popup.showNewNotePopup(JSON.stringify(position), reader.annotateHex[colorId] || reader.annotateHex[1], reader.noteSource, reader.instanceId());
    },
    removeAnnotateWithHighlight: function () {
        var records = reader.removeMarks(function (s) { return s.classList.contains('hilitecolor-note'); }), gone = {}, keep, icons, i;
        if (!records.length) { return; }
        for (i = 0; i < records.length; i++) { if (records[i].noteId) { gone[records[i].noteId.toLowerCase()] = true; } }
        reader.saveMarkings();
        // the notes of the removed annotations go too: keep every other note/bookmark of the chapter
        keep = reader.noteIds().filter(function (id) { return !gone[id.toLowerCase()]; });
        markings.markNotesAndBookmarkForDeletion(reader.chapterId, JSON.stringify(keep));
        icons = reader.container.querySelectorAll('span.note-icon[data-id]');
        for (i = 0; i < icons.length; i++) {
            if (gone[icons[i].getAttribute('data-id').toLowerCase()]) { icons[i].parentNode.removeChild(icons[i]); }
        }
        reader.onMarkingsChanged('notes');
    },
    callNote: function (instanceId) {
        var sel = reader.requireSelection();
        if (!sel) { return; }
        var position = reader.positionOfSelection(sel, 4);
        popup.showNewNotePopup(JSON.stringify(position), reader.defaultNoteHex, reader.noteSource, instanceId || reader.instanceId());
    },
    undo: function () {
        var entry = reader.undoStack.pop();
        if (entry) { entry.undo(); reader.redoStack.push(entry); }
        utils.checkUndoManager();
    },
    redo: function () {
        var entry = reader.redoStack.pop();
        if (entry) { entry.redo(); reader.undoStack.push(entry); }
        utils.checkUndoManager();
    },
    webSearch: function () {
        return window.getSelection().toString();
    },
    shareOnFB: function () {
        var text = window.getSelection().toString();
        if (!text) { reader.showMessage(reader.text('pleaseSelectSomeTextFirst', 'Please select some text first.')); return; }
        popup.shareOnFacebook(text);
    },
    shareOnGooglePlus: function () {
        var culture = languageResources.getGooglePlusShareCulture(reader.text('googlePlusShareCulture', 'en-US'));
        window.open('https://plus.google.com/share?hl=' + encodeURIComponent(culture) + '&url=' + encodeURIComponent('http://store.example/'));
    },
    // The host may call these on any reader page; the main page also refreshes its lists.
    updateNotesSidebar: function (fileName) { reader.refreshFromHost('notes', fileName); },
    updateHighlightsSidebar: function (fileName) { reader.refreshFromHost('highlights', fileName); }
};

// Re-renders the markings when another window changed those of the shown chapter.
reader.refreshFromHost = function (kind, fileName) {
    if (fileName === reader.chapterId && reader.reloadMarkings) { reader.reloadMarkings(); }
    if (reader.refreshSidebar) { reader.refreshSidebar(kind); }
};

function noteAdded(syncGuid, message, color, startIndex, kind) {
    var existing = reader.container.querySelector('span.note-icon[data-id="' + syncGuid + '"]');
    if (!existing) { reader.insertAtOffset(startIndex, reader.makeIcon('note', syncGuid, color)); }
    reader.showMessage(message);
    reader.onMarkingsChanged(kind);
}

var noteModule = {
    addNoteOnPage_wpf: function (syncGuid, message, content, color, startIndex, selectionOuterHtml) {
        noteAdded(syncGuid, message, color, startIndex, 'notes');
    },
    updateNoteOnPage_wpf: function (syncGuid, isSuccess, message, color) {
        var icon = reader.container.querySelector('span.note-icon[data-id="' + syncGuid + '"]');
        if (icon) { icon.className = 'note-icon note-color-' + color; }
        reader.showMessage(message);
        reader.onMarkingsChanged('notes');
    },
    removeNoteFromPage_wpf: function (isSuccess, message, syncGuid) {
        var icons = reader.container.querySelectorAll('span.note-icon[data-id="' + syncGuid + '"]'), spans, i;
        for (i = 0; i < icons.length; i++) { icons[i].parentNode.removeChild(icons[i]); }
        // an annotate-with-highlight note takes its highlight with it, saved without it
        spans = reader.container.querySelectorAll('span.zen-mark[data-noteId="' + syncGuid + '"]');
        for (i = spans.length - 1; i >= 0; i--) { reader.unwrap(spans[i]); }
        if (spans.length) { reader.saveMarkings(); }
        reader.showMessage(message);
        reader.onMarkingsChanged('notes');
    }
};

var noteModuleWithHighlight = {
    addNoteOnPage_wpf: function (syncGuid, message, content, color, startIndex, selectionOuterHtml) {
        var pending = reader.pendingAnnotation, spans, i;
        if (pending) {
            spans = reader.spansOf(pending.id);
            for (i = 0; i < spans.length; i++) { spans[i].setAttribute('data-noteId', syncGuid); }
            reader.pendingAnnotation = null;
            reader.saveMarkings();
        }
        noteAdded(syncGuid, message, color, startIndex, 'notes');
    }
};
