// The client functions the screens' markup calls. Each posts FormData to its element's data-action
// (or a form's action) with the antiforgery header, and puts the JSON envelope
// {status, message, data, redirectUrl} where the markup says.

function token() {
    const input = document.querySelector('input[name="__RequestVerificationToken"]');
    return input ? input.value : '';
}

// Posts and answers the envelope; a failed request answers status false.
async function send(el, body) {
    try {
        const res = await fetch(el.dataset.action || el.getAttribute('action'), { method: 'POST', body: body, headers: { RequestVerificationToken: token() } });
        return await res.json();
    } catch (e) {
        return { status: false, message: e.message };
    }
}

// The element's own value (name=value; data-value="x" as Data=x) and the [data-value] fields in scope.
function values(el, scope) {
    const body = new FormData();
    if (el.dataset.value) body.append('Data', el.dataset.value);
    if (el.name && el.value !== undefined) body.append(el.name, el.value);
    if (scope) scope.querySelectorAll('[data-value][name]').forEach(x => body.append(x.name, x.value));
    return body;
}

// Shows the message in the form's #error, or as an alert when there is none.
function note(el, r) {
    const p = el && el.querySelector && el.querySelector('#error');
    if (p) { p.textContent = r.message || ''; p.className = r.status ? 'text-success' : 'text-danger'; }
    else if (!r.status) alert(r.message);
}

function done(r, reload) {
    if (!r.status) return;
    if (r.redirectUrl) location.href = r.redirectUrl;
    else if (reload) location.reload();
}

function put(el, v) {
    v = v == null ? '' : v;
    // ISO dates: the day for date inputs and midnight values, else the day and time.
    if (/^\d{4}-\d\d-\d\dT/.test(v)) v = el.type === 'date' || v.includes('T00:00:00') ? v.slice(0, 10) : v.slice(0, 19).replace('T', ' ');
    if (el.tagName === 'INPUT' || el.tagName === 'SELECT' || el.tagName === 'TEXTAREA') el.value = v;
    else el.textContent = v;
}

// Fills every element of scope whose id is a key of data.
function fill(scope, data) {
    for (const key in data) scope.querySelectorAll('[id="' + key + '"]').forEach(el => put(el, data[key]));
}

// Renders the answer's rows into the table body: each row is a copy of the body's first row,
// with each [id] element filled from the item's property of that name (and #index numbered).
function rows(id, list, append) {
    const body = document.getElementById(id);
    body._row = body._row || body.rows[0].cloneNode(true);
    if (!append) body.innerHTML = '';
    (list || []).forEach((item, i) => {
        const row = body._row.cloneNode(true);
        row.querySelectorAll('[id]').forEach(el => el.id === 'index' ? put(el, i + 1) : el.id in item && put(el, item[el.id]));
        body.appendChild(row);
    });
}

// formRequest(form, reload = true): posts the form; on success follows redirectUrl or reloads.
async function formRequest(form, reload = true) {
    const r = await send(form, new FormData(form));
    note(form, r);
    done(r, reload !== false);
}

// elementFormRequest(form, append, targetId): posts the form and renders the rows into targetId.
async function elementFormRequest(form, append, id) {
    const r = await send(form, new FormData(form));
    r.status ? rows(id, r.data, append) : note(form, r);
}

// elementButtonRequest(el, targetId, append): posts the element's value and renders the rows.
async function elementButtonRequest(el, id, append) {
    const r = await send(el, values(el));
    r.status ? rows(id, r.data, append) : note(null, r);
}

// modalButtonRequest(el, modalId, show): posts the [data-value] fields of el, fills the modal.
async function modalButtonRequest(el, id, show) {
    const r = await send(el, values(el, el));
    if (!r.status) return note(null, r);
    const modal = document.getElementById(id);
    fill(modal, r.data);
    if (show) bootstrap.Modal.getOrCreateInstance(modal).show();
}

// selectFormRequest(select, targetId): posts the select's value; the answer's items
// ({name, value} or {name}) become the options of targetId, after its empty-valued placeholder.
async function selectFormRequest(el, id) {
    const r = await send(el, values(el));
    if (!r.status) return note(null, r);
    const target = (el.form || document).querySelector('#' + id);
    target.querySelectorAll('option:not([value=""])').forEach(o => o.remove());
    (r.data || []).forEach(x => target.add(new Option(x.name, x.value != null ? x.value : x.name)));
}

// A select that fills another and already has a value (the first country) fills it at page start.
document.addEventListener('DOMContentLoaded', () => document.querySelectorAll('select[onchange^="selectFormRequest"]').forEach(s => s.value && s.dispatchEvent(new Event('change'))));

// setSelectValueToHidden(select, hiddenId): the chosen option's text into the form's hidden field.
function setSelectValueToHidden(el, id) {
    (el.form || document).querySelector('#' + id).value = el.selectedIndex < 0 ? '' : el.options[el.selectedIndex].text;
}

// buttonRequest(el, reload, scopeId): posts the [data-value] fields of el's form (or of scopeId).
async function buttonRequest(el, reload, id) {
    const form = el.form || document.getElementById(id);
    const r = await send(el, values(el, form));
    note(form, r);
    done(r, reload);
}

// fileRequest(el, extension, download, withFields): posts (with the form's [data-value] fields)
// and opens the answered file, or saves it as document.<extension>.
async function fileRequest(el, extension, download, withFields) {
    const res = await fetch(el.dataset.action, { method: 'POST', body: values(el, withFields ? el.closest('form') : null), headers: { RequestVerificationToken: token() } });
    if (!res.ok || (res.headers.get('content-type') || '').includes('json')) return note(null, res.ok ? await res.json() : { status: false, message: res.statusText });
    const url = URL.createObjectURL(await res.blob());
    if (!download) return window.open(url);
    const a = document.createElement('a');
    a.href = url;
    a.download = 'document.' + extension;
    a.click();
}
