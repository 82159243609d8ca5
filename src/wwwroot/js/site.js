'use strict';
// The helpers every page shares: plain fetch, no client library.

// Posts a form, FormData or plain object to url; answers the parsed JSON, else the text.
async function post(url, data) {
  const body = data instanceof HTMLFormElement ? new FormData(data) : data instanceof FormData ? data : new URLSearchParams(data);
  const text = await (await fetch(url, { method: 'POST', body })).text();
  try { return JSON.parse(text); } catch { return text; }
}

// Shows an answer on the page.
function show(answer) { document.getElementById('msg').textContent = answer; }

function esc(value) { return String(value ?? '').replace(/[&<>"']/g, c => '&#' + c.charCodeAt(0) + ';'); }

// A button that runs code (code uses single quotes only).
function btn(text, code) { return `<button type="button" onclick="${code}">${text}</button>`; }

function img(folder, name) { return name ? `<img src="/uploads/${folder}/${esc(name)}" height="40">` : ''; }

// Fills a table body with a row for each item; cells(item) gives the row's cells as HTML.
function fill(id, items, cells) {
  document.getElementById(id).innerHTML = items.map(i => '<tr><td>' + cells(i).join('</td><td>') + '</td></tr>').join('');
}

// Fills a select from a list action.
async function options(id, url, value, text) {
  const items = await post(url);
  document.getElementById(id).innerHTML = items.map(i => `<option value="${i[value]}">${esc(i[text])}</option>`).join('');
  return items;
}

// Puts an item's fields into the form's fields of the same (PascalCase) names; the file stays empty.
async function edit(formId, url, data) {
  const form = document.getElementById(formId), item = await post(url, data);
  for (const field of form.elements) {
    const key = field.name && field.name[0].toLowerCase() + field.name.slice(1);
    if (field.type !== 'file' && key in item) field.value = item[key] ?? '';
  }
  form.scrollIntoView();
}

// Empties a form, its hidden id (the first field) too.
function blank(form) { form.reset(); form.elements[0].value = ''; }

// Adds, or Edits when the form's first field holds an id; shows the answer and reloads on "OK".
async function save(form, addUrl, editUrl, reload) {
  const answer = await post(form.elements[0].value ? editUrl : addUrl, form);
  show(answer);
  if (answer === 'OK') { blank(form); reload(); }
}

// Runs a row's action after an optional question; shows the answer and reloads.
async function act(url, data, reload, question) {
  if (question && !confirm(question)) return;
  show(await post(url, data));
  reload();
}

// Asks for a new password and posts it with the row's id.
function askPassword(url, data, reload) {
  const password = prompt('New password');
  if (password) act(url, { ...data, password }, reload);
}
