/* Script shared by every page. The pages run in the IE8 document mode of the WebBrowser
   control: no addEventListener, no ES5 array methods, no getElementsByClassName. The form
   calls the functions below through InvokeScript and passes view models as JSON strings. */

var Domains = {};

window.onerror = function (message, url, line) {
    try {
        window.external.OnJavaScriptError(message + ' (' + url + ':' + line + ')');
    } catch (e) { }
    return true;
};

function $(id) {
    return document.getElementById(id);
}

function esc(text) {
    return String(text === null || text === undefined ? '' : text)
        .replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
}

function show(id, visible) {
    var element = $(id);
    if (element) element.style.display = visible ? '' : 'none';
}

/* The document of the tab frame in main.html; null in the tab pages themselves. */
function tabDocument() {
    var frame = $('tabFrame');
    try {
        return frame ? frame.contentWindow.document : null;
    } catch (e) {
        return null;
    }
}

/* Looks in this document first, then in the tab's frame. */
function findElement(id) {
    var element = $(id), frameDocument = tabDocument();
    if (!element && frameDocument) element = frameDocument.getElementById(id);
    return element;
}

function elementsByClassName(doc, className) {
    var all = doc.getElementsByTagName('*'), found = [], i;
    for (i = 0; i < all.length; i++) {
        if ((' ' + all[i].className + ' ').indexOf(' ' + className + ' ') >= 0) found.push(all[i]);
    }
    return found;
}

function SetElementInnerHtml(id, value) {
    var element = findElement(id);
    if (element) element.innerHTML = value;
}

/* value is script literal text, such as 'none' with its quotes, or true. */
function SetElementProperty(id, property, value) {
    var target = findElement(id), path = property.split('.'), i;
    if (!target) return;
    for (i = 0; i < path.length - 1; i++) target = target[path[i]];
    target[path[path.length - 1]] = eval('(' + value + ')');
}

function SetElementPropertyByClassName(className, property, value) {
    var docs = [document, tabDocument()], d, i, elements;
    for (d = 0; d < docs.length; d++) {
        if (!docs[d]) continue;
        elements = elementsByClassName(docs[d], className);
        for (i = 0; i < elements.length; i++) {
            try {
                elements[i].style[property] = value;
            } catch (e) { }
        }
    }
}

function callObjectMethodOnDomain(domain, objectName, method, json) {
    var model = Domains[domain] && Domains[domain][objectName];
    if (model && model[method]) model[method](json ? JSON.parse(json) : null);
}

function callObjectMethodInIframeDomain(domain, objectName, method, json) {
    var frame = $('tabFrame');
    if (frame && frame.contentWindow.callObjectMethodOnDomain) {
        frame.contentWindow.callObjectMethodOnDomain(domain, objectName, method, json);
    }
}

/* Delete key: the browser's own shortcuts are off, so the selected text is removed here. */
function emptySelectedTextArea() {
    var element = document.activeElement;
    if (element && (element.tagName === 'INPUT' || element.tagName === 'TEXTAREA') && document.selection) {
        document.selection.createRange().text = '';
    }
}

/* Tab pages tell the form that they loaded. */
function pageLoaded() {
    window.external.OnCompleteLoading(location.pathname);
}

/* The ElementClicked call of the form for the clicked element. */
function elementClicked(element) {
    window.external.ElementClicked(element.innerText || '', element.id, element.className, element.parentNode.className || '');
}
