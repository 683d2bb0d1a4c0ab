/*
 * Main reader page (Details.html): opens the book, shows chapters, table of contents,
 * reference map (bookmarks, highlights, notes), search results and the visited-chapter history.
 */
var book = {
    details: null,
    chapters: [],        // spine order, linear and non-linear
    chaptersAll: [],     // linear reading order
    bodyContent: '',
    singlePage: false,
    history: [],         // visited chapters: {file, start}
    historyIndex: -1,
    searchText: ''
};

function byId(id) { return document.getElementById(id); }

function isShown(el) { return el.style.display !== 'none'; }

function showPanel(id, show) { byId(id).style.display = show ? '' : 'none'; }

/* ---------- chapters ---------- */

// Chapter file name for a name resolved from the root (TOC, links from notes).
function findChapter(name) {
    var i, c;
    for (i = 0; i < book.chapters.length; i++) { if (book.chapters[i] === name) { return name; } }
    for (i = 0; i < book.chapters.length; i++) {
        c = book.chapters[i];
        if (endsWith(c, '/' + name) || endsWith(name, '/' + c)) { return c; }
    }
    return name;
}

function endsWith(s, tail) { return s.length >= tail.length && s.substring(s.length - tail.length) === tail; }

function spineIndex() {
    var i, c, id = reader.chapterId;
    for (i = 0; i < book.chaptersAll.length; i++) {
        c = book.chaptersAll[i];
        if (c === id || c === book.requested || endsWith(id, '/' + c) || endsWith(c, '/' + id)) { return i; }
    }
    return -1;
}

function firstHeading() {
    var h = reader.container.querySelector('h1, h2, h3, h4');
    return h ? h.textContent.replace(/\s+/g, ' ').trim() : '';
}

// Character offset of the text at the top of the reading area.
function topOffset() {
    var c = reader.container, rect = c.getBoundingClientRect(), r, nodes, i, b, range = document.createRange();
    r = document.caretRangeFromPoint ? document.caretRangeFromPoint(rect.left + 60, rect.top + 30) : null;
    if (r && r.startContainer.nodeType === 3 && c.contains(r.startContainer)) {
        return reader.offsetOfPoint(r.startContainer, r.startOffset);
    }
    nodes = reader.textNodes(c);
    for (i = 0; i < nodes.length; i++) {
        if (!/\S/.test(nodes[i].nodeValue)) { continue; }
        range.selectNodeContents(nodes[i]);
        b = range.getBoundingClientRect();
        if (book.singlePage ? b.right > rect.left : b.bottom > rect.top) { return reader.offsetOfNode(nodes[i]); }
    }
    return 0;
}

// Runs fn once the chapter's images have loaded (they move the text below them).
function afterImages(fn) {
    var imgs = reader.container.querySelectorAll('img'), left = 0, i;
    function done() { left--; if (left === 0) { fn(); } }
    for (i = 0; i < imgs.length; i++) {
        if (!imgs[i].complete) {
            left++;
            imgs[i].addEventListener('load', done);
            imgs[i].addEventListener('error', done);
        }
    }
    if (left === 0) { fn(); }
}

// Shows a chapter. opts: start (char offset), fragment (element id), searchWord/searchIndex,
// noteId, fromHistory (do not push onto the visited stack).
function openChapter(fileName, opts) {
    opts = opts || {};
    var data = reader.parse(bookView.getChapter(fileName));
    if (!data || !data.success) {
        reader.showMessage(fileName);
        return false;
    }
    if (!opts.fromHistory) { rememberPosition(); }

    byId('bookBase').setAttribute('href', data.baseUrl || '');
    byId('bookStyle').textContent = data.cssContent || '';
    book.bodyContent = data.bodyContent || '';
    book.requested = fileName;
    reader.container.innerHTML = book.bodyContent;
    reader.container.scrollTop = 0;
    reader.container.scrollLeft = 0;
    reader.chapterId = data.fileName || fileName;
    reader.chapterTitle = data.title || firstHeading() || reader.chapterId;
    reader.pendingAnnotation = null;
    reader.lastClickedMarkId = null;
    reader.clearUndo();
    reader.applyMarkings();
    reader.layout();

    var start = opts.start || 0;
    function place() {
        if (opts.searchWord) { reader.highlightSearch(opts.searchWord, opts.searchIndex); }
        else if (opts.noteId) { reader.scrollToElement(reader.container.querySelector('span.note-icon[data-id="' + opts.noteId + '"]')); }
        else if (opts.fragment) { reader.scrollToFragment(opts.fragment); }
        else if (start) { reader.scrollToOffset(start); }
    }
    place();
    if (opts.fragment || opts.searchWord || opts.noteId) { start = topOffset(); }
    afterImages(function () { if (!opts.searchWord) { place(); } });

    if (!opts.fromHistory) { pushHistory(reader.chapterId, start); }
    historyActivity.addLastPageRead(JSON.stringify({
        chapterId: reader.chapterId,
        chapter: reader.chapterTitle,
        CharIndexStart: start,
        CharIndexEnd: start,
        bookID: book.details.bookId
    }));
    updateHistoryButtons();
    return true;
}

/* ---------- visited-chapter history ---------- */

function rememberPosition() {
    if (book.historyIndex >= 0 && reader.chapterId) { book.history[book.historyIndex].start = topOffset(); }
}

function pushHistory(file, start) {
    book.history = book.history.slice(0, book.historyIndex + 1);
    if (book.history.length && book.history[book.history.length - 1].file === file) {
        book.history[book.history.length - 1].start = start;
    } else {
        book.history.push({ file: file, start: start });
    }
    book.historyIndex = book.history.length - 1;
}

function updateHistoryButtons() {
    historyActivity.setPreviousNextButtons(book.historyIndex > 0, book.historyIndex < book.history.length - 1);
}

function moveInHistory(step) {
    var target = book.historyIndex + step, entry;
    if (target < 0 || target >= book.history.length) { return; }
    rememberPosition();
    book.historyIndex = target;
    entry = book.history[target];
    openChapter(entry.file, { start: entry.start, fromHistory: true });
}

/* ---------- layout and settings ---------- */

reader.layout = function () {
    var c = reader.container, w;
    if (book.singlePage) {
        c.classList.add('single-page');
        w = c.clientWidth;
        c.style.webkitColumnWidth = c.style.columnWidth = w + 'px';
        c.style.webkitColumnGap = c.style.columnGap = '0px';
        c.scrollLeft = Math.round(c.scrollLeft / w) * w;
    } else {
        c.classList.remove('single-page');
        c.style.webkitColumnWidth = c.style.columnWidth = '';
        c.style.webkitColumnGap = c.style.columnGap = '';
    }
};

reader.scrollToRect = function (rect) {
    var c = reader.container, cr = c.getBoundingClientRect(), w;
    if (book.singlePage) {
        w = c.clientWidth;
        c.scrollLeft = Math.floor((rect.left - cr.left + c.scrollLeft) / w) * w;
    } else {
        c.scrollTop += rect.top - cr.top - 20;
    }
};

function setPanelWidth(id, width) {
    if (width && width > 0) { byId(id).style.width = width + 'px'; }
}

function applyUserSettings() {
    var s = reader.userSettings();
    reader.fontAndColors(s, reader.container);
    book.singlePage = reader.pick(s, 'pageView') === 2;
    setPanelWidth('refPanel', reader.pick(s, 'referenceMapWidth'));
    setPanelWidth('tocPanel', reader.pick(s, 'tableOfContentWidth'));
    setPanelWidth('searchPanel', reader.pick(s, 'searchResultWidth'));
    reader.layout();
}

function panelWidth(id) {
    var el = byId(id);
    return el.offsetWidth || parseFloat(el.style.width) || null;
}

/* ---------- table of contents ---------- */

function loadToc(html) {
    var holder = byId('tocContent'), doc;
    if (html && /<body[\s>]/i.test(html)) {
        doc = new DOMParser().parseFromString(html, 'text/html');
        html = doc.body.innerHTML;
    }
    holder.innerHTML = html || '';
}

function onTocClick(event) {
    var a = event.target.closest('a[href]'), href, path;
    if (!a) { return; }
    event.preventDefault();
    href = a.getAttribute('href');
    if (reader.isExternalHref(href)) { return; }
    path = reader.resolveBookPath('', href);
    openChapter(findChapter(path.file), { fragment: path.hash });
}

/* ---------- reference map ---------- */

var sidebarSources = {
    bookmarks: function () { return markings.getBookmarks(book.details.bookId); },
    highlights: function () { return markings.getHighlights(); },
    notes: function () { return markings.getNotes(); }
};

function loadSidebar(kind) {
    var res = reader.parse(sidebarSources[kind]());
    byId(kind + 'List').innerHTML = res && res.success ? res.markup : '';
}

reader.refreshSidebar = function (kind) {
    if (isShown(byId('refPanel'))) { loadSidebar(kind); }
};

reader.onMarkingsChanged = function (kind) { reader.refreshSidebar(kind); };

reader.reloadMarkings = function () {
    var top = topOffset();
    reader.container.innerHTML = book.bodyContent;
    reader.pendingAnnotation = null;
    reader.applyMarkings();
    reader.layout();
    reader.scrollToOffset(top);
};

function onSidebarClick(event) {
    var item = event.target.closest('li.sidebar-item'), chapter, start;
    if (!item) { return; }
    event.preventDefault();
    chapter = item.getAttribute('data-chapter');
    start = parseInt(item.getAttribute('data-start'), 10) || 0;
    if (chapter) { openChapter(chapter, { start: start }); }
}

/* ---------- search ---------- */

function runSearch(text, includeNotes, chapterId) {
    var results = byId('searchResults');
    if (!text || !String(text).trim()) {
        reader.showMessage(reader.text('pleaseEnterSomeText', 'Please enter some text.'));
        return;
    }
    book.searchText = String(text).trim();
    showPanel('searchPanel', true);
    results.textContent = '…';
    bookSearch.search(book.details.bookId, String(text), !!includeNotes, chapterId || '').then(function (json) {
        renderSearch(reader.parse(json) || {});
    }, function (err) {
        results.textContent = String(err && err.message ? err.message : err);
    });
}

function renderSearch(res) {
    var results = byId('searchResults'), sections, s, items, i, item, lastChapter, counters = {}, el, file, link, count = 0;
    results.innerHTML = '';
    sections = [
        [reader.text('contentSearchResults', 'Content search results'), (reader.pick(res, 'results1Title') || []).concat(reader.pick(res, 'results2') || [])],
        [reader.text('notesSearchResults', 'Notes search results'), reader.pick(res, 'results3Notes') || []]
    ];
    for (s = 0; s < sections.length; s++) {
        items = sections[s][1];
        if (!items.length) { continue; }
        el = document.createElement('h3');
        el.textContent = sections[s][0];
        results.appendChild(el);
        lastChapter = null;
        for (i = 0; i < items.length; i++) {
            item = items[i];
            if (reader.pick(item, 'chapterName') !== lastChapter) {
                lastChapter = reader.pick(item, 'chapterName');
                el = document.createElement('h4');
                el.textContent = lastChapter || '';
                results.appendChild(el);
            }
            file = reader.pick(item, 'fileName');
            el = document.createElement('div');
            el.className = 'search-result';
            el.innerHTML = reader.pick(item, 'displayText') || '';
            el.setAttribute('data-file', file);
            link = el.querySelector('a.notesLink');
            if (link) {
                el.setAttribute('data-note', link.id.trim());
            } else {
                counters[file] = counters[file] === undefined ? 0 : counters[file] + 1;
                el.setAttribute('data-index', counters[file]);
            }
            results.appendChild(el);
            count++;
        }
    }
    if (!count) {
        el = document.createElement('p');
        el.textContent = reader.text('noSearchResultsFound', 'No search results found.');
        results.appendChild(el);
    }
}

function onSearchClick(event) {
    var item = event.target.closest('.search-result');
    if (!item) { return; }
    event.preventDefault();
    if (item.getAttribute('data-note')) {
        openChapter(item.getAttribute('data-file'), { noteId: item.getAttribute('data-note') });
    } else {
        openChapter(item.getAttribute('data-file'), {
            searchWord: book.searchText,
            searchIndex: parseInt(item.getAttribute('data-index'), 10) || 0
        });
    }
}

function closeSearch() {
    showPanel('searchPanel', false);
    reader.highlightSearch('');
    main.clearSearchText();
}

/* ---------- functions the host calls ---------- */

var ZENRATOR = {
    showHideTableofContent: function () {
        showPanel('tocPanel', !isShown(byId('tocPanel')));
    },
    showHideReferenceMap: function () {
        var show = !isShown(byId('refPanel'));
        showPanel('refPanel', show);
        if (show) { loadSidebar('bookmarks'); loadSidebar('highlights'); loadSidebar('notes'); }
    },
    prevClickHandler: function () {
        var c = reader.container, i;
        if (book.singlePage && c.scrollLeft > 0) { c.scrollLeft -= c.clientWidth; return; }
        i = spineIndex();
        if (i > 0) { openChapter(book.chaptersAll[i - 1]); }
    },
    nextClickHandler: function () {
        var c = reader.container, i;
        if (book.singlePage && c.scrollLeft + c.clientWidth < c.scrollWidth - 1) { c.scrollLeft += c.clientWidth; return; }
        i = spineIndex();
        if (i + 1 < book.chaptersAll.length) { openChapter(book.chaptersAll[i + 1]); }
    },
    applyUserSettings: function () {
        var top = topOffset();
        applyUserSettings();
        reader.scrollToOffset(top);
    },
    getChapterFromPopupLink: function (url) {
        var path = reader.resolveBookPath('', url);
        openChapter(findChapter(path.file), { fragment: path.hash });
    }
};

desktop.callHistoryPrev = function () { moveInHistory(-1); };
desktop.callHistoryNext = function () { moveInHistory(1); };

desktop.bookmark = function () {
    var start = topOffset(), p = reader.pointAtOffset(start), snippet = reader.container.textContent.substring(start, start + 200);
    var res = reader.showResultMessage(markings.addBookmark(JSON.stringify({
        type: 1,
        bookID: book.details.bookId,
        chapterId: reader.chapterId,
        chapter: reader.chapterTitle,
        CharIndexStart: start,
        CharIndexEnd: start,
        content: snippet.replace(/\s+/g, ' ').trim()
    })));
    if (res && res.success && p) {
        reader.insertAtOffset(start, reader.makeIcon('bookmark', res.markingSyncGuid));
        reader.refreshSidebar('bookmarks');
    }
};

desktop.bookContentSearch = function (text, includeNotes) { runSearch(text, includeNotes, ''); };
desktop.bookContentSearchAdvanced = function (text, includeNotes, chapterId) { runSearch(text, includeNotes, chapterId); };

desktop.saveSidebarDimensions = function () {
    main.saveSidebarDimensions(JSON.stringify({
        ReferenceMapWidth: panelWidth('refPanel'),
        TableOfContentWidth: panelWidth('tocPanel'),
        SearchResultWidth: panelWidth('searchPanel')
    }));
};

/* ---------- start ---------- */

function setLabels() {
    byId('tocTitle').textContent = reader.text('tableOfContents', 'Table of contents');
    byId('refTitle').textContent = reader.text('referenceMap', 'Reference map');
    byId('bookmarksTitle').textContent = reader.text('bookmarks', 'Bookmarks');
    byId('highlightsTitle').textContent = reader.text('highlights', 'Highlights');
    byId('notesTitle').textContent = reader.text('notes', 'Notes');
    byId('searchTitle').textContent = reader.text('contentSearchResults', 'Search results');
    var close = reader.text('close', 'Close'), buttons = document.querySelectorAll('.panel-close'), i;
    for (i = 0; i < buttons.length; i++) { buttons[i].title = close; }
}

function startBook() {
    var d = main.details(), position, first;
    reader.container = byId('zenrator-book-content');
    reader.noteSource = 1;
    reader.instanceId = function () { return bookDetailsViewModelInstanceId.value; };
    reader.loadTexts();
    setLabels();

    book.details = {
        title: reader.pick(d, 'title'),
        bookId: reader.pick(d, 'bookId'),
        toc: reader.pick(d, 'toc')
    };
    book.chapters = reader.parse(reader.pick(d, 'orderedChapters')) || [];
    book.chaptersAll = reader.parse(reader.pick(d, 'orderedChaptersAll')) || book.chapters;
    document.title = book.details.title || document.title;
    loadToc(book.details.toc);

    applyUserSettings();

    position = reader.parse(reader.pick(d, 'positionData'));
    first = book.chaptersAll.length ? book.chaptersAll[0] : book.chapters[0];
    if (!(position && position.chapterId && openChapter(position.chapterId, { start: position.CharIndexStart || 0 })) && first) {
        openChapter(first);
    }

    byId('tocContent').addEventListener('click', onTocClick);
    byId('refPanel').addEventListener('click', onSidebarClick);
    byId('searchResults').addEventListener('click', onSearchClick);
    byId('searchClose').addEventListener('click', closeSearch);
    byId('tocClose').addEventListener('click', ZENRATOR.showHideTableofContent);
    byId('refClose').addEventListener('click', ZENRATOR.showHideReferenceMap);
    reader.container.addEventListener('click', function (event) {
        reader.onContentClick(event, function (file) { popup.showPopupWindow(file, null); });
    });
    window.addEventListener('resize', function () { reader.layout(); });
}

try {
    startBook();
} catch (e) {
    reader.showMessage(e && e.message ? e.message : String(e));
}
