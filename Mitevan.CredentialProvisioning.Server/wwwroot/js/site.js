// Plain behaviour of the server's pages (no framework): busy forms, confirmations, copy buttons,
// bulk selection, create forms opened in a dialog, and provider field names for field links.
(function () {
    // A form marked data-app-busy disables its submit buttons once sent, so it is not posted twice.
    document.addEventListener('submit', function (e) {
        var form = e.target;
        var submitter = e.submitter;
        var confirmText = submitter && submitter.getAttribute('data-app-confirm') || form.getAttribute('data-app-confirm');
        if (confirmText && !window.confirm(confirmText)) {
            e.preventDefault();
            return;
        }
        // List inputs (one value per input) left empty are not sent, nor the rows whose key input
        // (data-app-drop-row) is empty.
        form.querySelectorAll('[data-app-drop-empty]').forEach(function (input) {
            if (!input.value.trim()) { input.disabled = true; }
        });
        form.querySelectorAll('[data-app-drop-row]').forEach(function (input) {
            if (!input.value.trim()) {
                input.closest('tr').querySelectorAll('input').forEach(function (i) { i.disabled = true; });
            }
        });
        if (form.hasAttribute('data-app-busy')) {
            setTimeout(function () {
                form.querySelectorAll('button[type=submit]').forEach(function (b) { b.disabled = true; });
            }, 0);
        }
    });

    document.addEventListener('click', function (e) {
        // Copy button (_CopyButton)
        var copy = e.target.closest('[data-app-copy]');
        if (copy && navigator.clipboard) {
            navigator.clipboard.writeText(copy.getAttribute('data-app-copy'));
        }

        // A link marked data-app-modal loads its page (a partial form) into the dialog.
        var opener = e.target.closest('[data-app-modal]');
        if (opener) {
            e.preventDefault();
            var dialog = document.getElementById('app-modal');
            fetch(opener.getAttribute('data-app-modal'), { credentials: 'same-origin' })
                .then(function (r) { return r.text(); })
                .then(function (html) {
                    dialog.innerHTML = html;
                    dialog.showModal();
                });
        }
        if (e.target.closest('[data-app-modal-close]')) {
            document.getElementById('app-modal').close();
        }
    });

    // Bulk selection (_BulkActions): shows the bar while rows named "ids" are checked.
    document.addEventListener('change', function (e) {
        if (e.target.matches('[data-app-select-all]')) {
            e.target.closest('form').querySelectorAll('input[name=ids]').forEach(function (c) { c.checked = e.target.checked; });
        }
        var form = e.target.closest('form');
        var bar = form && form.querySelector('[data-app-bulk]');
        if (bar) {
            var count = form.querySelectorAll('input[name=ids]:checked').length;
            bar.hidden = count === 0;
            bar.querySelector('[data-app-bulk-count]').textContent = count;
        }
    });

    // Field links: the names a data provider offers (GetFieldNames) are suggested for FieldName.
    window.appLoadProviderFieldNames = function (select, datalistId, urlTemplate) {
        var list = document.getElementById(datalistId);
        list.innerHTML = '';
        if (!select.value) return;
        fetch(urlTemplate.replace('__id__', encodeURIComponent(select.value)), { credentials: 'same-origin' })
            .then(function (r) { return r.ok ? r.json() : []; })
            .then(function (names) {
                (names || []).forEach(function (name) {
                    var option = document.createElement('option');
                    option.value = name;
                    list.appendChild(option);
                });
            })
            .catch(function () { });
    };

    // Toasts fade out after a few seconds.
    setTimeout(function () {
        document.querySelectorAll('.app-toast').forEach(function (t) { t.remove(); });
    }, 6000);
})();
