/*
 * Renders pieces of the credential index page through the enclosing page instance held in `page`:
 * the body of the CSV/ZIP import modal, an inline script, and short localized fragments such as
 * button captions, option text and hidden `productionSet` inputs. Each method only appends to the
 * page's current output, so where a fragment lands depends on when the page calls it. The import
 * markup and the script depend on each other through shared element ids (`csvFile`,
 * `mapping-fields`, `uniqueIdentifierField`, `importSubmitBtn` and the preview and warning ids),
 * so renaming an id on one side silently breaks the other. The script posts the chosen file to
 * `PreviewCsvMapping`, gets back a list of headers, and builds the `csvColumns` and `importFields`
 * inputs. The form then submits those inputs together with `uniqueIdentifierField` and
 * `productionSet`.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Mitevan.CredentialProvisioning.Server;
    using Mitevan.CredentialProvisioning.Server.Areas.Credential.Pages;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Localization;
    using Mitevan.CredentialProvisioning.Server.Contracts.Models;
    using Mitevan.CredentialProvisioning.Core.Models;

    internal sealed partial class Areas_Credential_Views_Credential_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mitevan.CredentialProvisioning.Server.Contracts.Models.IndexList<Mitevan.CredentialProvisioning.Core.Models.Credential>>
    {
        private sealed partial class ContentWriters
        {
            /// <summary>
            /// Writes the header, body and footer of the import modal. The file input is the only
            /// visible control. The error alert, the mapping section and the submit button are all
            /// rendered hidden, and the script reveals them depending on the outcome of the header
            /// preview.
            /// </summary>
            internal async Task WriteImportModalContentAsync()
            {
                page.WriteLiteral("\r\n                    <div class=\"modal-header\">\r\n                        <h2 class=\"modal-title h5\" id=\"importCsvModalLabel\">");
                page.Write(page.Localizer["ImportCredentialsCsv"]);
                page.WriteLiteral("</h2>\r\n                        <button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"modal\"");
                // The close button's aria-label goes through the attribute writer, so the
                // localized text is emitted as an encoded attribute value rather than as raw
                // markup.
                page.BeginWriteAttribute("aria-label", " aria-label=\"", 25228, "\"", 25260, 1);
                page.WriteAttributeValue("", 25241, page.Localizer["Close"], 25241, 19, false);
                page.EndWriteAttribute();
                page.WriteLiteral("></button>\r\n                    </div>\r\n                    <div class=\"modal-body\">\r\n                        <div class=\"mb-3\">\r\n                            <label for=\"csvFile\" class=\"form-label\">");
                page.Write(page.Localizer["CsvFile"]);
                // Both `.csv` and `.zip` are accepted. The script shows a client-side row preview
                // only for `.csv` names, while the column mapping comes from the server for either
                // kind.
                page.WriteLiteral("</label>\r\n                            <input class=\"form-control\" type=\"file\" id=\"csvFile\" name=\"csvFile\" accept=\".csv,.zip\" required aria-describedby=\"csvFileHelp\" />\r\n                            <div id=\"csvFileHelp\" class=\"form-text\">");
                page.Write(page.Localizer["CsvFileHelp"]);
                // Unhidden by the script only when the preview request fails or its response is
                // not OK.
                page.WriteLiteral("</div>\r\n                        </div>\r\n                        <div id=\"import-preview-error\" class=\"alert alert-danger\" role=\"alert\" hidden>");
                page.Write(page.Localizer["CsvPreviewError"]);
                // The whole mapping area stays hidden until the server has returned headers. This
                // keeps the mapping selects and the submit button out of view for a file that
                // could not be read.
                page.WriteLiteral("</div>\r\n                        <div id=\"import-fields-mapping\" hidden>\r\n                            <div id=\"import-semicolon-warning\" class=\"alert alert-warning\" hidden>");
                page.Write(page.Localizer["CsvSemicolonWarning"]);
                page.WriteLiteral("</div>\r\n                            <div id=\"import-preview\" class=\"mb-3\" hidden>\r\n                                <h3 class=\"app-fieldset-legend\" id=\"import-preview-title\">");
                page.Write(page.Localizer["CsvPreviewTitle"]);
                // The head and body are empty on purpose: `showPreview` clears them and fills them
                // with the first records of the file each time a CSV is chosen.
                page.WriteLiteral("</h3>\r\n                                <div class=\"table-responsive app-table-card\">\r\n                                    <table class=\"table table-sm mb-0 text-nowrap\" aria-labelledby=\"import-preview-title\">\r\n                                        <thead><tr id=\"import-preview-head\"></tr></thead>\r\n                                        <tbody id=\"import-preview-body\"></tbody>\r\n                                    </table>\r\n                                </div>\r\n                            </div>\r\n                            <fieldset class=\"mb-3\">\r\n                                <legend class=\"app-fieldset-legend\">");
                page.Write(page.Localizer["MapCsvColumns"]);
                page.WriteLiteral("</legend>\r\n                                <div class=\"row g-2 small text-body-secondary fw-semibold\" aria-hidden=\"true\">\r\n                                    <div class=\"col-5\">");
                page.Write(page.Localizer["CredentialField"]);
                page.WriteLiteral("</div>\r\n                                    <div class=\"col-7\">");
                page.Write(page.Localizer["CsvColumn"]);
                // The "not mapped" caption is carried in a data attribute, so the script can label
                // its empty first option with server-localized text instead of hardcoding it.
                page.WriteLiteral("</div>\r\n                                </div>\r\n                                <div id=\"mapping-fields\" data-not-mapped=\"");
                page.Write(page.Localizer["NotMapped"]);
                // Shown whenever the select for the credential name is still on the empty "not
                // mapped" option; the visibility is recomputed by `updateNameWarning`.
                page.WriteLiteral("\"></div>\r\n                                <div id=\"import-name-warning\" class=\"alert alert-warning mb-0 mt-2\" aria-live=\"polite\" hidden>");
                page.Write(page.Localizer["CsvNameNotMapped"]);
                page.WriteLiteral("</div>\r\n                            </fieldset>\r\n                            <div class=\"mb-3\">\r\n                                <label for=\"uniqueIdentifierField\" class=\"form-label\">");
                page.Write(page.Localizer["UniqueIdentifierField"]);
                // The script treats the first option rendered here as the "none" choice: it clones
                // that option once and then rebuilds the list from it plus one option per field on
                // every successful preview.
                page.WriteLiteral("</label>\r\n                                <select class=\"form-select\" id=\"uniqueIdentifierField\" name=\"uniqueIdentifierField\" aria-describedby=\"uniqueIdentifierFieldHelp\">\r\n                                    ");
                // Opens a tag helper scope for that first option. Its inner content comes from
                // `WriteOptionContentAsync`, and the delegate is cached in `optionContent` so it
                // is created only on the first render.
                page.__tagHelperExecutionContext = page.__tagHelperScopeManager.Begin("option", TagMode.StartTagAndEndTag, "bb74fdbdbce926ab5f1a653d7470d34cec7608a8f280c1558130c5b457f7d910146980", optionContent ?? (optionContent = new Func<Task>(WriteOptionContentAsync)));
                page.__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = page.CreateTagHelper<OptionTagHelper>();
                page.__tagHelperExecutionContext.Add(page.__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
                page.__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = (string)__tagHelperAttribute_10.Value;
                page.__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_10);
                await page.__tagHelperRunner.RunAsync(page.__tagHelperExecutionContext);
                // When no tag helper has replaced the content, the child content is rendered here
                // so the output written next is complete.
                if (!page.__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await page.__tagHelperExecutionContext.SetOutputContentAsync();
                }
                page.Write(page.__tagHelperExecutionContext.Output);
                // Closes the scope opened above and restores the outer execution context. Each
                // `Begin` must be matched by exactly one `End`.
                page.__tagHelperExecutionContext = page.__tagHelperScopeManager.End();
                page.WriteLiteral("\r\n                                </select>\r\n                                <div id=\"uniqueIdentifierFieldHelp\" class=\"form-text\">");
                page.Write(page.Localizer["UniqueIdentifierFieldHelp"]);
                page.WriteLiteral("</div>\r\n                            </div>\r\n                        </div>\r\n                        <input type=\"hidden\" name=\"productionSet\"");
                // Carries the current `ProductionSet` from view data, so the import is submitted
                // for the same set the page is showing.
                page.BeginWriteAttribute("value", " value=\"", 28364, "\"", 28398, 1);
                page.WriteAttributeValue("", 28372, page.ViewData["ProductionSet"], 28372, 26, false);
                page.EndWriteAttribute();
                page.WriteLiteral(" />\r\n                    </div>\r\n                    <div class=\"modal-footer\">\r\n                        <button type=\"button\" class=\"btn btn-outline-secondary\" data-bs-dismiss=\"modal\">");
                page.Write(page.Localizer["Cancel"]);
                // The submit button stays hidden until a mapping has been built, which blocks
                // submitting a file whose headers were never read.
                page.WriteLiteral("</button>\r\n                        <button type=\"submit\" class=\"btn btn-primary\" id=\"importSubmitBtn\" hidden><i class=\"bi bi-upload\" aria-hidden=\"true\"></i> ");
                page.Write(page.Localizer["Import"]);
                page.WriteLiteral("</button>\r\n                    </div>\r\n                ");
            }

            #pragma warning disable 1998
            /// <summary>
            /// Emits the page's inline script. Nothing in it is awaited, so all of the output is
            /// written synchronously.
            /// </summary>
            internal async Task WriteScriptsAsync()
            {
// The first handler is a single click listener on the document. A button carrying
// `data-app-check-all` or `data-app-check-none` holds a CSS selector; every checkbox inside the
// matched element is set to checked for "all" and unchecked for "none". The import block that
// follows returns at once when the page has no `csvFile` input.
page.WriteLiteral("\r\n    <script>\r\n        // Export: select all / none\r\n        document.addEventListener(\'click\', function (event) {\r\n            const button = event.target.closest(\'[data-app-check-all], [data-app-check-none]\');\r\n            if (!button) {\r\n                return;\r\n            }\r\n            const all = button.hasAttribute(\'data-app-check-all\');\r\n            const list = document.querySelector(button.getAttribute(all ? \'data-app-check-all\' : \'data-app-check-none\'));\r\n            list.querySelectorAll(\'input[type=\"checkbox\"]\').forEach(function (checkbox) {\r\n                checkbox.checked = all;\r\n            });\r\n        });\r\n\r\n        // Import: once a CSV or ZIP file is chosen, read its header and let the user map each credential field to a column\r\n        (function () {\r\n            const fileInput = document.getElementById(\'csvFile\');\r\n            if (!fileInput) {\r\n                return;\r\n            }\r\n            const fieldLabels = ");
// Serialized to JSON and written raw so it becomes a JavaScript object literal. HTML-encoding the
// quotes would break the script.
page.Write(page.Html.Raw(page.Json.Serialize(fieldLabels)));
page.WriteLiteral(@";
            // In the mapping, ""Name"" is the credential name, not a person's name
            const importLabels = Object.assign({}, fieldLabels, { Name: ");
// `.Value` serializes the localized string itself, so the `Name` override is a plain JSON string.
page.Write(page.Html.Raw(page.Json.Serialize(page.Localizer["CredentialNameField"].Value)));
page.WriteLiteral(@" });
            const allFields = ['Name'].concat(");
// The data fields follow `Name`, so `Name` is always at index 0. Its select therefore always gets
// the id `csvColumn_0`, which `updateNameWarning` looks up.
page.Write(page.Html.Raw(page.Json.Serialize(dynamicFields)));
// `normalize` applies NFD, strips combining marks, trims and lowercases, so "Prénom " becomes
// "prenom". `parseCsv` splits on commas and line breaks outside quotes and unescapes doubled
// quotes: `a,"b,""c"""` CRLF `1,2` yields `[["a","b,\"c\""],["1","2"]]`. It stops once
// `maxRecords` records exist. The preview asks for `previewRows + 1`, which is six: the header
// plus five rows. A file with only a header shows no table. Only the first 64 KiB is read, after
// any BOM is stripped, so the last preview row can be cut short.
page.WriteLiteral(@");
            const mappingDiv = document.getElementById('mapping-fields');
            const mappingSection = document.getElementById('import-fields-mapping');
            const error = document.getElementById('import-preview-error');
            const submit = document.getElementById('importSubmitBtn');
            const uniqueIdSelect = document.getElementById('uniqueIdentifierField');
            const noneOption = uniqueIdSelect.options[0].cloneNode(true);
            const semicolonWarning = document.getElementById('import-semicolon-warning');
            const nameWarning = document.getElementById('import-name-warning');
            const preview = document.getElementById('import-preview');
            const previewRows = 5;

            // Opened from the production set page (""Import CSV…"" links to #import)
            if (window.location.hash === '#import') {
                bootstrap.Modal.getOrCreateInstance(document.getElementById('importCsvModal')).show();
            }

            function label(field) {
                return importLabels[field] || field;
            }

            // Case and accents ignored: ""nom du badge"", ""Prénom"" and ""PRENOM"" match their field
            function normalize(text) {
                return String(text).normalize('NFD').replace(/[\u0300-\u036f]/g, '').trim().toLowerCase();
            }

            // Field name or its label in the mapping (""Nom du badge""), not the generic label ""Nom"": a data field may be called ""Nom""
            function matchingHeader(field, headers) {
                const names = [field, label(field)].map(normalize);
                return headers.find(function (h) {
                    return names.indexOf(normalize(h)) >= 0;
                });
            }

            // First records of the file, comma separated as on the server (quotes handled, line breaks inside quotes too)
            function parseCsv(text, maxRecords) {
                const records = [];
                let record = [];
                let value = '';
                let quoted = false;
                for (let i = 0; i < text.length && records.length < maxRecords; i++) {
                    const c = text[i];
                    if (quoted) {
                        if (c === '""' && text[i + 1] === '""') {
                            value += '""';
                            i++;
                        } else if (c === '""') {
                            quoted = false;
                        } else {
                            value += c;
                        }
                    } else if (c === '""') {
                        quoted = true;
                    } else if (c === ',') {
                        record.push(value);
                        value = '';
                    } else if (c === '\n' || c === '\r') {
                        if (c === '\r' && text[i + 1] === '\n') {
                            i++;
                        }
                        record.push(value);
                        records.push(record);
                        record = [];
                        value = '';
                    } else {
                        value += c;
                    }
                }
                if (records.length < maxRecords && (value || record.length)) {
                    record.push(value);
                    records.push(record);
                }
                return records;
            }

            function showPreview(file) {
                preview.hidden = true;
                if (!file.name.toLowerCase().endsWith('.csv')) {
                    return;
                }
                const reader = new FileReader();
                reader.onload = function () {
                    const records = parseCsv(String(reader.result).replace(/^\uFEFF/, ''), previewRows + 1);
                    if (records.length < 2) {
                        return;
                    }
                    const head = document.getElementById('import-preview-head');
                    const body = document.getElementById('import-preview-body');
                    head.replaceChildren();
                    body.replaceChildren();
                    records[0].forEach(function (h) {
                        const th = document.createElement('th');
                        th.scope = 'col';
                        th.textContent = h;
                        head.appendChild(th);
                    });
                    records.slice(1).forEach(function (values) {
                        const tr = document.createElement('tr');
                        values.forEach(function (v) {
                            const td = document.createElement('td');
                            td.textContent = v;
                            tr.appendChild(td);
                        });
                        body.appendChild(tr);
                    });
                    preview.hidden = false;
                };
                // The header and a few rows are enough
                reader.readAsText(file.slice(0, 64 * 1024));
            }

            function updateNameWarning() {
                const nameSelect = document.getElementById('csvColumn_0');
                nameWarning.hidden = !nameSelect || nameSelect.value !== '';
            }

            function option(value, text, selected) {
                const opt = document.createElement('option');
                opt.value = value;
                opt.text = text;
                opt.selected = !!selected;
                return opt;
            }

            fileInput.addEventListener('change', function () {
                mappingSection.hidden = true;
                submit.hidden = true;
                error.hidden = true;
                if (!fileInput.files.length) {
                    return;
                }
                showPreview(fileInput.files[0]);
                const formData = new FormData();
                formData.append('csvFile', fileInput.files[0]);
                fetch('");
// The script posts the chosen file to this URL, generated for the `PreviewCsvMapping` action in
// the `Credential` area. Each new selection first hides the mapping, the submit button and the
// error, so results from a previous file do not linger.
page.Write(page.Url.Action("PreviewCsvMapping", "Credential", new { area = "Credential" }));
// A non-OK response throws, so the catch shows the error alert. On success, one row is built per
// field. Each select lists "not mapped" first and then every header, preselecting the header that
// `matchingHeader` finds; when nothing matches, the empty option stays selected. Each select is
// paired with a hidden `importFields` input, so the posted `csvColumns` and `importFields` values
// line up by position. The semicolon warning appears only for a single header containing ";", such
// as "Name;Email".
page.WriteLiteral(@"', { method: 'POST', body: formData })
                    .then(function (resp) {
                        if (!resp.ok) {
                            throw new Error(resp.statusText);
                        }
                        return resp.json();
                    })
                    .then(function (headers) {
                        mappingDiv.replaceChildren();
                        allFields.forEach(function (field, index) {
                            const row = document.createElement('div');
                            row.className = 'row g-2 align-items-center mb-2';
                            const labelCol = document.createElement('label');
                            labelCol.className = 'col-5 col-form-label';
                            labelCol.htmlFor = 'csvColumn_' + index;
                            labelCol.textContent = label(field);
                            const selectCol = document.createElement('div');
                            selectCol.className = 'col-7';
                            const select = document.createElement('select');
                            select.name = 'csvColumns';
                            select.id = 'csvColumn_' + index;
                            select.className = 'form-select';
                            select.appendChild(option('', mappingDiv.getAttribute('data-not-mapped')));
                            const match = matchingHeader(field, headers);
                            headers.forEach(function (h) {
                                select.appendChild(option(h, h, h === match));
                            });
                            if (field === 'Name') {
                                select.addEventListener('change', updateNameWarning);
                            }
                            const hidden = document.createElement('input');
                            hidden.type = 'hidden';
                            hidden.name = 'importFields';
                            hidden.value = field;
                            selectCol.append(select, hidden);
                            row.append(labelCol, selectCol);
                            mappingDiv.appendChild(row);
                        });
                        uniqueIdSelect.replaceChildren(noneOption.cloneNode(true));
                        allFields.forEach(function (field) {
                            uniqueIdSelect.appendChild(option(field, label(field)));
                        });
                        // A single column holding "";"" = file saved with semicolons, which the server does not split
                        semicolonWarning.hidden = !(headers.length === 1 && headers[0].indexOf(';') >= 0);
                        updateNameWarning();
                        mappingSection.hidden = false;
                        submit.hidden = false;
                    })
                    .catch(function () {
                        error.hidden = false;
                    });
            });
        })();
    </script>
");
            }

            /// <summary>
            /// Writes only the localized "all states" caption, used as the inner content of an
            /// option.
            /// </summary>
            internal async Task WriteAllStatesOptionAsync()
            {
                page.Write(page.Localizer["AllStates"]);
            }

            /// <summary>
            /// Writes the reset button's caption: an x icon hidden from screen readers, then the
            /// localized word.
            /// </summary>
            internal async Task WriteResetButtonContentAsync()
            {
                page.WriteLiteral("<i class=\"bi bi-x-lg\" aria-hidden=\"true\"></i> ");
                page.Write(page.Localizer["Reset"]);
            }

            /// <summary>
            /// Emits a hidden `productionSet` input with the view data value, so the current set is
            /// kept when the surrounding form is submitted.
            /// </summary>
            internal async Task WriteFilterProductionSetInputAsync()
            {
                page.WriteLiteral("\r\n                                        <input type=\"hidden\" name=\"productionSet\"");
                page.BeginWriteAttribute("value", " value=\"", 21079, "\"", 21113, 1);
                page.WriteAttributeValue("", 21087, page.ViewData["ProductionSet"], 21087, 26, false);
                page.EndWriteAttribute();
                page.WriteLiteral(" />\r\n                                    ");
            }

            /// <summary>
            /// Writes only the localized "none" caption. This is the text of the first
            /// unique-identifier option that the script clones.
            /// </summary>
            internal async Task WriteNoneOptionAsync()
            {
                page.Write(page.Localizer["NoneOption"]);
            }

            /// <summary>
            /// Writes the localized caption for the production sets link.
            /// </summary>
            internal async Task WriteProductionSetsLinkContentAsync()
            {
                page.Write(page.Localizer["ProductionSets"]);
            }

            /// <summary>
            /// Writes the create button's caption: a plus icon hidden from screen readers, then the
            /// localized text.
            /// </summary>
            internal async Task WriteCreateNewButtonContentAsync()
            {
                page.WriteLiteral("<i class=\"bi bi-plus-lg\" aria-hidden=\"true\"></i> ");
                page.Write(page.Localizer["CreateNew"]);
            }

            /// <summary>
            /// Writes the delete-all button's caption: a trash icon hidden from screen readers,
            /// then the localized text.
            /// </summary>
            internal async Task WriteDeleteAllButtonContentAsync()
            {
                page.WriteLiteral("<i class=\"bi bi-trash\" aria-hidden=\"true\"></i> ");
                page.Write(page.Localizer["DeleteAll"]);
            }

            /// <summary>
            /// Emits another hidden `productionSet` input from view data, so whichever form
            /// contains it posts the current set.
            /// </summary>
            internal async Task WriteProductionSetInputAsync()
            {
                page.WriteLiteral("\r\n                    <input type=\"hidden\" name=\"productionSet\"");
                page.BeginWriteAttribute("value", " value=\"", 7840, "\"", 7874, 1);
                page.WriteAttributeValue("", 7848, page.ViewData["ProductionSet"], 7848, 26, false);
                page.EndWriteAttribute();
                page.WriteLiteral(" />\r\n                ");
            }
            #pragma warning restore 1998
        }
    }
}
#pragma warning restore 1591
