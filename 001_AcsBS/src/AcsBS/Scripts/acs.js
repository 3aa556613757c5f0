/* acs.js: the one shared script of the AcsBS pages.
   POSTs to a controller's AJAX dispatcher (<Controller>/Ajax<Name>?method=...) and shows what comes back. */
var acs = {
    root: '/',   // site root, set by the layout

    /** value of query-string parameter n of this page ('' if absent) */
    q: function (n) {
        var m = new RegExp('[?&]' + n + '=([^&#]*)', 'i').exec(location.search);
        return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
    },

    /** POST data (object of fields) to url (relative to the site root); cb(result parsed as JSON or text, raw text) */
    ajax: function (url, data, cb) {
        var x = new XMLHttpRequest(), p = [];
        for (var k in data || {}) {
            var v = data[k];
            if (v === null || v === undefined) v = '';
            if (typeof v === 'object') v = JSON.stringify(v);
            p.push(encodeURIComponent(k) + '=' + encodeURIComponent(v));
        }
        x.open('POST', url.charAt(0) === '/' ? url : acs.root + url, true);
        x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
        x.onreadystatechange = function () {
            if (x.readyState !== 4) return;
            var r = x.responseText;
            try { r = JSON.parse(x.responseText); } catch (e) { }
            if (cb) cb(r, x.responseText, x.status);
        };
        x.send(p.join('&'));
    },

    /** named fields of form id as an object (checkbox: 1/0; inputs made for objects are parsed back) */
    form: function (id) {
        var o = {}, f = document.getElementById(id).elements;
        for (var i = 0; i < f.length; i++) {
            var e = f[i];
            if (!e.name) continue;
            if (e.type === 'checkbox') o[e.name] = e.checked ? 1 : 0;
            else if (e.getAttribute('data-json')) { try { o[e.name] = JSON.parse(e.value); } catch (x) { o[e.name] = e.value; } }
            else o[e.name] = e.value;
        }
        return o;
    },

    /** set the fields of form id from object o; keys the form lacks get an input of their own */
    fill: function (id, o) {
        var f = document.getElementById(id);
        if (!o || typeof o !== 'object') return;
        for (var k in o) {
            var v = o[k], e = f.elements[k];
            if (!e) {
                var l = document.createElement('label');
                l.appendChild(document.createTextNode(' ' + k + ' '));
                e = document.createElement('input');
                e.name = k;
                if (v !== null && typeof v === 'object') e.setAttribute('data-json', '1');
                l.appendChild(e);
                f.appendChild(l);
            }
            if (e.length && !e.tagName) e = e[0];
            if (v !== null && typeof v === 'object') v = JSON.stringify(v);
            if (v === null || v === undefined) v = '';
            if (e.type === 'checkbox') e.checked = v == 1 || v === true || v === 'true';
            else if (e.tagName === 'SELECT') {
                var has = false;
                for (var i = 0; i < e.options.length; i++) if (e.options[i].value == v) has = true;
                if (!has) e.options.add(new Option(v, v));
                e.value = v;
            }
            else e.value = v;
        }
    },

    /** the rows in a result: an array, {data:[...]}, {rows|list:[...]}, or one object as one row */
    rows: function (r) {
        if (!r || typeof r !== 'object') return [];
        if (r.length !== undefined) return r;
        var d = r.data || r.rows || r.list || r.Table;
        if (typeof d === 'string') { try { d = JSON.parse(d); } catch (e) { } }
        if (d && d.length !== undefined && typeof d !== 'string') return d;
        if (d && typeof d === 'object') return [d];
        return [r];
    },

    /** render rows as a table in element id; acts = [[text, fn(row)], ...]; check: add a checkbox per row (checked if row._sel) */
    table: function (id, rows, acts, check) {
        var el = document.getElementById(id), cols = [], h = '<table border="1"><tr>', i, j, k;
        for (i = 0; i < rows.length; i++) if (rows[i] === null || typeof rows[i] !== 'object') rows[i] = { value: rows[i] };
        el._rows = rows;
        for (i = 0; i < rows.length; i++) for (k in rows[i]) if (k !== '_sel' && cols.indexOf(k) < 0) cols.push(k);
        if (check) h += '<th></th>';
        for (j = 0; j < cols.length; j++) h += '<th>' + acs.esc(cols[j]) + '</th>';
        h += (acts && acts.length ? '<th></th>' : '') + '</tr>';
        for (i = 0; i < rows.length; i++) {
            h += '<tr>' + (check ? '<td><input type="checkbox" data-i="' + i + '"' + (rows[i]._sel ? ' checked' : '') + '></td>' : '');
            for (j = 0; j < cols.length; j++) {
                var v = rows[i][cols[j]];
                h += '<td>' + acs.esc(v !== null && typeof v === 'object' ? JSON.stringify(v) : v) + '</td>';
            }
            if (acts && acts.length) {
                h += '<td>';
                for (k = 0; k < acts.length; k++) h += '<a href="#" data-i="' + i + '" data-a="' + k + '">' + acs.esc(acts[k][0]) + '</a> ';
                h += '</td>';
            }
            h += '</tr>';
        }
        el.innerHTML = h + '</table>' + rows.length;
        el.onclick = function (ev) {
            var a = ev.target;
            if (a.tagName !== 'A' || !a.getAttribute('data-a')) return;
            ev.preventDefault();
            acts[+a.getAttribute('data-a')][1](rows[+a.getAttribute('data-i')]);
        };
    },

    /** the rows whose checkbox is ticked in the table of element id; with field: their values of that field */
    checked: function (id, field) {
        var el = document.getElementById(id), b = el.getElementsByTagName('input'), r = [];
        for (var i = 0; i < b.length; i++) {
            if (!b[i].checked) continue;
            var row = el._rows[+b[i].getAttribute('data-i')];
            r.push(field ? row[field] : row);
        }
        return r;
    },

    /** show a result as text in element id */
    show: function (id, r, text) {
        document.getElementById(id || 'msg').textContent = text !== undefined ? text : (typeof r === 'object' ? JSON.stringify(r) : r);
    },

    /** post the fields of the query form (plus extra) to url and show the rows that come back in element out */
    list: function (url, formId, out, acts, extra, check) {
        var d = formId ? acs.form(formId) : {};
        for (var k in extra || {}) d[k] = extra[k];
        acs.ajax(url, d, function (r, text) {
            var rows = acs.rows(r);
            if (!rows.length && text && typeof r !== 'object') { acs.show(out, r, text); return; }
            acs.table(out, rows, acts, check);
        });
    },

    /** post form formId to url as data=JSON(fields) (opt.arr: as a one-row array; opt.flat: the fields themselves;
        opt.state: name of the key field, sets _state added/modified; opt.extra: more parameters); show the answer in #msg */
    save: function (url, formId, opt) {
        opt = opt || {};
        var o = acs.form(formId), d;
        if (opt.state) o._state = o[opt.state] ? 'modified' : 'added';
        if (opt.flat) d = o;
        else d = { data: opt.arr ? [o] : o };
        for (var k in opt.extra || {}) d[k] = opt.extra[k];
        acs.ajax(url, d, function (r, text) { acs.show(opt.msg || 'msg', r, text || 'OK'); if (opt.done) opt.done(r); });
    },

    /** get one record from url (data: its parameters) and fill form formId with it */
    load: function (url, data, formId) {
        acs.ajax(url, data, function (r) {
            var rows = acs.rows(r);
            if (rows.length) acs.fill(formId, rows[0]);
        });
    },

    /** call url with data and show the answer in #msg (or element out) */
    call: function (url, data, out) {
        acs.ajax(url, data, function (r, text) { acs.show(out || 'msg', r, text || 'OK'); });
    },

    /** row field f, else the row's id/ID */
    id: function (r, f) {
        var v = r[f];
        if (v === undefined || v === null || v === '') v = r.id !== undefined ? r.id : r.ID;
        return v === undefined || v === null ? '' : v;
    },

    /** a row as a query string (for edit pages that take their record from the address) */
    qs: function (r) {
        var p = [];
        for (var k in r) if (r[k] === null || typeof r[k] !== 'object') p.push(encodeURIComponent(k) + '=' + encodeURIComponent(r[k] === null ? '' : r[k]));
        return p.join('&');
    },

    /** fill form formId from this page's query string */
    fillq: function (formId) {
        var o = {}, p = location.search.substring(1).split('&');
        for (var i = 0; i < p.length; i++) {
            if (!p[i]) continue;
            var kv = p[i].split('=');
            o[decodeURIComponent(kv[0])] = decodeURIComponent((kv[1] || '').replace(/\+/g, ' '));
        }
        acs.fill(formId, o);
    },

    /** load the list at url and fill form formId with the row whose field f equals v */
    pick: function (url, data, f, v, formId) {
        if (v === '') return;
        acs.ajax(url, data, function (r) {
            var rows = acs.rows(r);
            for (var i = 0; i < rows.length; i++) if (String(acs.id(rows[i], f)) === String(v)) { acs.fill(formId, rows[i]); return; }
        });
    },

    /** fill select name of form formId with options from the rows at url (value field vf, text field tf) */
    opts: function (formId, name, url, vf, tf) {
        var s = document.getElementById(formId).elements[name];
        acs.ajax(url, {}, function (r) {
            var rows = acs.rows(r), v = s.value;
            for (var i = 0; i < rows.length; i++) s.options.add(new Option(rows[i][tf] + ' (' + rows[i][vf] + ')', rows[i][vf]));
            s.value = v;
        });
    },

    /** POST form formId (with its file input) as multipart to url; show the answer in #msg */
    upload: function (url, formId, cb) {
        var x = new XMLHttpRequest();
        x.open('POST', acs.root + url, true);
        x.onreadystatechange = function () {
            if (x.readyState !== 4) return;
            acs.show('msg', x.responseText, x.responseText || 'OK');
            if (cb) cb(x.responseText);
        };
        x.send(new FormData(document.getElementById(formId)));
    },

    /** open the WebSocket push on port (this page's host, path "/"); each push {index,cmd,value} is added as a row to the table
        of element out (or given to out(row) when out is a function); a card event (cmd Event carrying a SaveTimeStamp) is read
        back through GetCardEventSaveTimeStamp */
    push: function (port, out) {
        var rows = [], ws = new WebSocket('ws://' + location.hostname + ':' + port + '/');
        var add = typeof out === 'function' ? out : function (r) { rows.unshift(r); acs.table(out, rows); };
        ws.onmessage = function (e) {
            var m = e.data, v;
            try { m = JSON.parse(m); v = JSON.parse(m.value); } catch (x) { }
            if (m.cmd === 'Event' && v && v.SaveTimeStamp)
                acs.ajax('AjaxReport/AjaxReport?method=GetCardEventSaveTimeStamp', { TimeStamp: v.SaveTimeStamp }, function (r) { add(r && r.data ? r.data : v); });
            else add(m);
        };
        return ws;
    },

    /** go to page url (relative to the site root) */
    go: function (url) { location.href = acs.root + url; },

    esc: function (v) {
        return v === null || v === undefined ? '' : String(v).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
    }
};
