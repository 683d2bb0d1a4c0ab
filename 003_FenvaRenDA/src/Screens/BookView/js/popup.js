/*
 * Linked-content popup (PopupView.html), shown as a window or docked as a tab.
 */
function openLinkedFile(file) {
    popup.showPopupWindow(file, null);
}

// Image paths the host wrote as local disk paths become file URLs.
function fixImagePaths() {
    var imgs = reader.container.querySelectorAll('img[src]'), i, src;
    for (i = 0; i < imgs.length; i++) {
        src = imgs[i].getAttribute('src');
        if (/^\/?[a-z]:[\\\/]/i.test(src)) {
            imgs[i].setAttribute('src', 'file:///' + src.replace(/^\//, '').replace(/\\/g, '/'));
        }
    }
}

function showPopupContent() {
    var data = reader.parse(popupContent.getChapterDataForPopUpView()) || {}, html = data.htmlContent || '', doc;
    if (/<body[\s>]/i.test(html)) {
        doc = new DOMParser().parseFromString(html, 'text/html');
        html = doc.body.innerHTML;
    }
    if (data.cssContent && data.cssContent.indexOf('<style') === 0) {
        document.head.insertAdjacentHTML('beforeend', data.cssContent);
    }
    document.getElementById('popupTitle').textContent = data.chapterTitle || '';
    reader.container.innerHTML = html;
    fixImagePaths();
    reader.chapterId = data.fileName || popupContent.fileName || '';
    reader.chapterTitle = data.chapterTitle || reader.chapterId;
    reader.bodyContent = reader.container.innerHTML;
    reader.applyMarkings();

    var search = data.searchData || null, word = '';
    if (search) { word = search.searchWord || search.search || ''; }
    if (!word) { word = data.searchText || ''; }
    if (word) { reader.highlightSearch(word, search ? search.indexOnPage : 0); }
}

reader.reloadMarkings = function () {
    var top = window.scrollY;
    reader.container.innerHTML = reader.bodyContent;
    reader.pendingAnnotation = null;
    reader.applyMarkings();
    window.scrollTo(0, top);
};

// Changes made here refresh the main page's sidebars (and its markings of this chapter).
reader.onMarkingsChanged = function (kind) {
    popupContent.updateSidebar(kind === 'notes' ? 1 : 2, reader.chapterId, popupContent.instanceIdAsString);
};

var popupView = {
    applySettings: function () {
        reader.fontAndColors(reader.userSettings(), reader.container);
    }
};

var ZENRATOR = {
    // a link in a note opened from this popup: show that chapter in another popup
    getChapterFromPopupLink: function (url) {
        var path = reader.resolveBookPath('', url);
        openLinkedFile(path.file);
    }
};

function startPopup() {
    reader.container = document.getElementById('popupContent');
    reader.noteSource = 2;
    reader.instanceId = function () { return popupContent.instanceIdAsString; };
    reader.loadTexts();
    popupView.applySettings();
    showPopupContent();
    reader.container.addEventListener('click', function (event) {
        reader.onContentClick(event, openLinkedFile);
    });
}

try {
    startPopup();
} catch (e) {
    reader.showMessage(e && e.message ? e.message : String(e));
}
