/*
 * Renders the paged credential list: a toolbar, an optional delete-all form, a GET filter bar, a
 * table whose columns grow with the data fields found on the current page, pagination and a CSV
 * import dialog. ExecuteAsync first derives shared values from the IndexList model: formatted date
 * bounds, the role check, field names and labels, and route values. It then writes markup strictly
 * in page order, so every later block reads those locals. The current filters, search text, page
 * size and page index are echoed into sort links, hidden form inputs and the export link. A script
 * section keeps a hidden boolean input in step with the import dialog's checkbox.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.Extensions.Localization;
    using Mitevan.CredentialProvisioning.Server;
    using Mitevan.CredentialProvisioning.Core.Models;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Credential/Views/Credential/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed partial class Areas_Credential_Views_Credential_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Mitevan.CredentialProvisioning.Server.Contracts.Models.IndexList<Mitevan.CredentialProvisioning.Core.Models.Credential>>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole page in one pass. Values that several blocks need are computed up
        /// front, then markup is appended in output order, so moving a block moves it on the page.
        /// Each awaited partial or view component is written at the point where it is awaited.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            // Only the four date bounds count here; the search text is not part of either flag.
            var hasDateFilter = Model.CreationDateAfter != null || Model.CreationDateBefore != null
                || Model.LastUpdateAfter != null || Model.LastUpdateBefore != null;
            // hasFilter decides whether the Reset Filters link appears. A search string on its own
            // leaves it false, so a search with no state or date filter shows no reset link. An
            // empty state filter string counts as no filter.
            var hasFilter = !string.IsNullOrEmpty(Model.StateFilter) || hasDateFilter;
            // Dates are formatted as yyyy-MM-dd, the value format an HTML date input accepts. The
            // same strings are reused in the filter inputs, the hidden fields and the links. A
            // null bound stays null.
            var creationDateAfter = Model.CreationDateAfter?.ToString("yyyy-MM-dd");
            var creationDateBefore = Model.CreationDateBefore?.ToString("yyyy-MM-dd");
            var lastUpdateAfter = Model.LastUpdateAfter?.ToString("yyyy-MM-dd");
            var lastUpdateBefore = Model.LastUpdateBefore?.ToString("yyyy-MM-dd");
            // Only toggles markup: the delete-all menu item and form, and each row's delete
            // button, are written only for users in this role.
            var isCredentialManager = User.IsInRole(HelperConstant.CredentialManagementRole);

            // Collect all unique dynamic data-field names across the page.
            var allFields = Model.Items
                .SelectMany(c => c.Data ?? Enumerable.Empty<CredentialDataValue>())
                .Select(d => d.DataField.Name)
                .Distinct()
                .OrderBy(x => x)
                .ToList();

            // The same list drives both the header cells and the row cells, in name order. It
            // holds only names found in the current page's items, so a field that no listed
            // credential carries gets no column, and the column set can change from page to page.
            var dynamicFields = allFields;
            // Maps field name to header text for the dynamic columns.
            var fieldLabels = new Dictionary<string, string>();
            foreach (var d in Model.Items.SelectMany(c => c.Data ?? Enumerable.Empty<CredentialDataValue>()))
            {
                // The first data value seen for a field supplies its label, and a later
                // DisplayName for the same name is ignored. A null DisplayName falls back to the
                // name, so a field named serial with no display name is headed serial.
                if (!fieldLabels.ContainsKey(d.DataField.Name))
                    fieldLabels[d.DataField.Name] = d.DataField.DisplayName ?? d.DataField.Name;
            }

            // Used for headers and data-column-label attributes; a name with no entry returns
            // itself unchanged.
            string FieldLabel(string field) => fieldLabels.TryGetValue(field, out var label) ? label : field;

            // Base route values for the sort links: all filters, the search text and the page
            // size, but no page index and no sort order. A null page size becomes a null entry.
            IDictionary<string, string?> pageRouteValues = new Dictionary<string, string?>
            {
                ["stateFilter"] = Model.StateFilter,
                ["searchString"] = Model.SearchString,
                ["creationDateAfter"] = creationDateAfter,
                ["creationDateBefore"] = creationDateBefore,
                ["lastUpdateAfter"] = lastUpdateAfter,
                ["lastUpdateBefore"] = lastUpdateBefore,
                ["pageSize"] = Model.PageSize?.ToString(),
            };

            // Copies the base dictionary on each call, so the sortOrder added for one header never
            // leaks into the next. The sort order comes from ViewData under the given key and is
            // null when that key is absent.
            IDictionary<string, string?> SortRouteValues(string sortKey) =>
                new Dictionary<string, string?>(pageRouteValues) { ["sortOrder"] = ViewData[sortKey]?.ToString() };

            ViewData["Title"] = "Credentials";
            string? stateFilter = Model.StateFilter;
            // Fixed states offered in the filter. Matching against the current filter below is
            // case-insensitive, so a filter of pending selects Pending.
            string[] stateOptions = new[] { "New", "Pending", "ProductionInProgress", "Produced", "Delivered_Immediately", "Expired" };

            // Create New and Production Sets name their controller and the Credential area
            // explicitly. Later Url.Action calls that give only an action resolve against the
            // current route.
            WriteLiteral("\r\n<h2 class=\"app-page-title app-page-title--budgeted\">Credentials</h2>\r\n\r\n<div class=\"d-flex flex-wrap gap-2 mb-3\">\r\n    <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
            WriteAttributeValue("", 0, Url.Action("Create", "Credential", new { area = "Credential" }), 0, 0, false);
            EndWriteAttribute();
            WriteLiteral(">Create New</a>\r\n    <a class=\"btn btn-outline-secondary\"");
            BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
            WriteAttributeValue("", 0, Url.Action("Index", "ProductionSet", new { area = "Credential" }), 0, 0, false);
            EndWriteAttribute();
            WriteLiteral(@">Production Sets</a>
    <div class=""dropdown"">
        <button class=""btn btn-outline-secondary dropdown-toggle"" type=""button"" data-bs-toggle=""dropdown"" aria-expanded=""false"">Actions</button>
        <ul class=""dropdown-menu"">
            <li><button type=""button"" class=""dropdown-item"" data-bs-toggle=""modal"" data-bs-target=""#importCsvModal"">Import from CSV</button></li>
");
            // The menu item and the delete-all-credentials form it refers to share this condition,
            // so the link is only written when that form is too. An empty page offers no bulk
            // delete.
            if (isCredentialManager && Model.Items.Any())
            {
                WriteLiteral("            <li><a class=\"dropdown-item text-danger\" data-app-confirm-form=\"#delete-all-credentials\"");
                BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, Url.Action("DeleteAll"), 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(">Delete this page</a></li>\r\n");
            }
            WriteLiteral("        </ul>\r\n    </div>\r\n    ");
            // The bulk-actions partial sits in the same toolbar row, after the Actions dropdown.
            Write(await Html.PartialAsync("_BulkActions"));
            WriteLiteral("\r\n</div>\r\n");

            if (isCredentialManager && Model.Items.Any())
            {
                // Posts to DeleteAll with an antiforgery token and the current list state in
                // hidden fields. An absent state filter is written as an empty string.
                WriteLiteral("<form id=\"delete-all-credentials\" method=\"post\"");
                BeginWriteAttribute("action", " action=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, Url.Action("DeleteAll"), 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n    ");
                Write(Html.AntiForgeryToken());
                // The post carries the current filters, search, page size and page index. An absent
                // page size is sent as 10, the same default the page-size selector uses.
                WriteLiteral("\r\n    <input type=\"hidden\" name=\"stateFilter\"");
                BeginWriteAttribute("value", " value=\"", 8050, "\"", 8083, 1);
                WriteAttributeValue("", 8058, Model.StateFilter ?? "", 8058, 25, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    <input type=\"hidden\" name=\"searchString\"");
                BeginWriteAttribute("value", " value=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, Model.SearchString, 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    <input type=\"hidden\" name=\"creationDateAfter\"");
                BeginWriteAttribute("value", " value=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, creationDateAfter, 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    <input type=\"hidden\" name=\"creationDateBefore\"");
                BeginWriteAttribute("value", " value=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, creationDateBefore, 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    <input type=\"hidden\" name=\"lastUpdateAfter\"");
                BeginWriteAttribute("value", " value=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, lastUpdateAfter, 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    <input type=\"hidden\" name=\"lastUpdateBefore\"");
                BeginWriteAttribute("value", " value=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, lastUpdateBefore, 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    <input type=\"hidden\" name=\"pageIndex\"");
                BeginWriteAttribute("value", " value=\"", 0, "\"", 0, 1);
                // A missing page index is posted as 1.
                WriteAttributeValue("", 0, Model.PageIndex ?? 1, 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n    <input type=\"hidden\" name=\"pageSize\"");
                BeginWriteAttribute("value", " value=\"", 8168, "\"", 8201, 1);
                WriteAttributeValue("", 8176, Model.PageSize ?? 10, 8176, 25, false);
                EndWriteAttribute();
                WriteLiteral(" />\r\n</form>\r\n");
            }

            // GET filter form. Submitting it puts pageSize, stateFilter, the four dates and
            // searchString in the query string, with no page index or sort order.
            WriteLiteral("\r\n<form method=\"get\" class=\"app-filter-bar\" role=\"search\">\r\n  <div class=\"row g-2\">\r\n    <div class=\"col-auto\">\r\n        <select class=\"form-select form-select-sm\" name=\"pageSize\" aria-label=\"Page size\">\r\n");
            // Page size choices. A model size outside this list, say 30, marks 10 as selected
            // instead, while the hidden fields in the two post forms still send 30.
            int[] pageSizeOptions = new[] { 10, 25, 50, 100 };
            int currentPageSize = Model.PageSize ?? 10;
            if (!pageSizeOptions.Contains(currentPageSize))
                currentPageSize = pageSizeOptions[0];

            foreach (var pageSize in pageSizeOptions)
            {
                if (pageSize == currentPageSize)
                {
                    WriteLiteral("            <option");
                    BeginWriteAttribute("value", " value=\"", 2621, "\"", 2639, 1);
                    WriteAttributeValue("", 2629, pageSize, 2629, 10, false);
                    EndWriteAttribute();
                    WriteLiteral(" selected>");
                    Write(pageSize);
                    WriteLiteral("</option>\r\n");
                }
                else
                {
                    WriteLiteral("            <option");
                    BeginWriteAttribute("value", " value=\"", 2802, "\"", 2820, 1);
                    WriteAttributeValue("", 2810, pageSize, 2810, 10, false);
                    EndWriteAttribute();
                    WriteLiteral(">");
                    Write(pageSize);
                    WriteLiteral("</option>\r\n");
                }
            }

            WriteLiteral("        </select>\r\n    </div>\r\n    <div class=\"col-auto\">\r\n        <select class=\"form-select form-select-sm\" name=\"stateFilter\" aria-label=\"Filter by state\">\r\n");
            // All states is selected only when no filter is set. A filter that matches none of the
            // options leaves no option marked selected.
            if (string.IsNullOrEmpty(stateFilter))
            {
                WriteLiteral("            <option value=\"\" selected>All states</option>\r\n");
            }
            else
            {
                WriteLiteral("            <option value=\"\">All states</option>\r\n");
            }
            foreach (var state in stateOptions)
            {
                WriteLiteral("            <option");
                BeginWriteAttribute("value", " value=\"", 4392, "\"", 4407, 1);
                WriteAttributeValue("", 4400, state, 4400, 7, false);
                EndWriteAttribute();
                if (string.Equals(stateFilter, state, StringComparison.OrdinalIgnoreCase))
                {
                    WriteLiteral(" selected");
                }
                WriteLiteral(">");
                Write(state);
                WriteLiteral("</option>\r\n");
            }

            // Each date input is filled with the yyyy-MM-dd string computed above, so a submitted
            // bound reappears in its field.
            WriteLiteral("        </select>\r\n    </div>\r\n    <div class=\"col-auto\">\r\n        <input type=" +
"\"date\" class=\"form-control form-control-sm app-filter-date\" name=\"creationDateAf" +
"ter\"");
            BeginWriteAttribute("value", " value=\"", 4728, "\"", 4753, 1);
            WriteAttributeValue("", 4736, creationDateAfter, 4736, 17, false);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Creation date after\" title=\"Creation date after\" />\r\n    </div>\r\n  " +
"  <div class=\"col-auto\">\r\n        <input type=\"date\" class=\"form-control form-co" +
"ntrol-sm app-filter-date\" name=\"creationDateBefore\"");
            BeginWriteAttribute("value", " value=\"", 4996, "\"", 5022, 1);
            WriteAttributeValue("", 5004, creationDateBefore, 5004, 18, false);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Creation date before\" title=\"Creation date before\" />\r\n    </div" +
">\r\n    <div class=\"col-auto\">\r\n        <input type=\"date\" class=\"form-control for" +
"m-control-sm app-filter-date\" name=\"lastUpdateAfter\"");
            BeginWriteAttribute("value", " value=\"", 5273, "\"", 5297, 1);
            WriteAttributeValue("", 5281, lastUpdateAfter, 5281, 16, false);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Last update after\" title=\"Last update after\" />\r\n    </div>\r\n    <" +
"div class=\"col-auto\">\r\n        <input type=\"date\" class=\"form-control form-contr" +
"ol-sm app-filter-date\" name=\"lastUpdateBefore\"");
            BeginWriteAttribute("value", " value=\"", 5535, "\"", 5562, 1);
            WriteAttributeValue("", 5543, lastUpdateBefore, 5543, 19, false);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Last update before\" title=\"Last update before\" />\r\n    </div>\r\n    <div class=\"col-auto app-filter-search-row\">\r\n        <input type=\"text\"" +
" class=\"form-control form-control-sm\" name=\"searchString\"");
            BeginWriteAttribute("value", " value=\"", 6493, "\"", 6520, 1);
            WriteAttributeValue("", 6501, Model.SearchString, 6501, 19, false);
            EndWriteAttribute();
            WriteLiteral(" placeholder=\"Search data…\" aria-label=\"Search\" />\r\n    </div>\r\n    <div class=\"c" +
"ol-auto\">\r\n        <button type=\"submit\" class=\"btn btn-sm btn-outline-primary\">Sear" +
"ch</button>\r\n    </div>\r\n    <div class=\"col-auto\">\r\n");
            // The reset link goes to Index with no route values, dropping every filter, the search
            // text, the page size and the sort.
            if (hasFilter)
            {
                WriteLiteral("            <a class=\"app-filter-reset\"");
                BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, Url.Action("Index"), 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(">Reset Filters</a>\r\n");
            }
            WriteLiteral("    </div>\r\n  </div>\r\n</form>\r\n");

            WriteLiteral(@"
<div class=""table-responsive""><table class=""table"">
    <thead>
        <tr>
            <th scope=""col""></th>
");
            // Each sortable header pairs its visible label with the ViewData key that holds the
            // sort order its link should request. The same key is passed to _SortIndicator.
            foreach (var (label, sortKey) in new[] { ("State", "StateSortParam"), ("Created At", "CreationDateSortParam"), ("Last Update", "LastUpdateSortParam") })
            {
                WriteLiteral("            <th scope=\"col\">\r\n                <a class=\"app-sort-link\"");
                BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
                WriteAttributeValue("", 0, Url.Action("Index", SortRouteValues(sortKey)), 0, 0, false);
                EndWriteAttribute();
                WriteLiteral(">");
                Write(label);
                WriteLiteral("</a>\r\n                ");
                Write(await Html.PartialAsync("_SortIndicator", sortKey));
                WriteLiteral("\r\n            </th>\r\n");
            }
            // One header per dynamic field, in the same order the row loop uses for its cells.
            foreach (var f in dynamicFields)
            {
                WriteLiteral("            <th scope=\"col\">");
                Write(FieldLabel(f));
                WriteLiteral("</th>\r\n");
            }

            WriteLiteral("        </tr>\r\n    </thead>\r\n");
            // With no items, _EmptyState is written in place of a tbody, while the header row and
            // the table wrapper still render.
            if (!Model.Items.Any())
            {
                WriteLiteral("        ");
                Write(await Html.PartialAsync("_EmptyState"));
                WriteLiteral("\r\n");
            }
            else
            {
                WriteLiteral("        <tbody>\r\n");
                foreach (var item in Model.Items)
                {
                    // Per-row lookup from field name to data value. ToDictionary throws
                    // ArgumentException if one credential has two values with the same field name.
                    var fieldValues = (item.Data ?? Enumerable.Empty<CredentialDataValue>()).ToDictionary(d => d.DataField.Name);

                    WriteLiteral("                <tr>\r\n                    <td data-column-label=\"\">\r\n    " +
"                    <div class=\"btn-group\">\r\n                            <a class=\"fw-semibold\"");
                    BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
                    WriteAttributeValue("", 0, Url.Action("Details", new { id = item.Id }), 0, 0, false);
                    EndWriteAttribute();
                    WriteLiteral(">Details</a>\r\n");
                    // Per-row delete link to the Delete action with the credential id; its title
                    // names that id.
                    if (isCredentialManager)
                    {
                        WriteLiteral("                                    <a class=\"btn btn-sm btn-outline-danger\"");
                        BeginWriteAttribute("href", " href=\"", 0, "\"", 0, 1);
                        WriteAttributeValue("", 0, Url.Action("Delete", new { id = item.Id }), 0, 0, false);
                        EndWriteAttribute();
                        BeginWriteAttribute("title", " title=\"", 0, "\"", 0, 1);
                        WriteAttributeValue("", 0, $"Delete credential {item.Id}", 0, 0, false);
                        EndWriteAttribute();
                        WriteLiteral(">\r\n                                        <i class=\"bi bi-trash\" aria-hidden=\"true\"></i>\r\n                                    </a>\r\n");
                    }

                    WriteLiteral("                        </div>\r\n                    </td>\r\n                   " +
" <td data-column-label=\"State\">\r\n                        ");
                    Write(await Html.PartialAsync("_StatusBadge", item.State));
                    WriteLiteral("\r\n                    </td>\r\n                    <td data-column-label=\"Creat" +
"ed At\">\r\n                        <time datetime=\"");
                    // The datetime attribute gets the round-trip o form, while the visible text
                    // uses the value's default string conversion.
                    Write(item.CreationDate.ToString("o"));
                    WriteLiteral("\">");
                    Write(item.CreationDate);
                    WriteLiteral("</time>\r\n                    </td>\r\n                    <td data-column-label=" +
"\"Last Update\">\r\n                        <time datetime=\"");
                    Write(item.LastUpdate.ToString("o"));
                    WriteLiteral("\">");
                    Write(item.LastUpdate);
                    WriteLiteral("</time>\r\n                    </td>\r\n");
                    // Every dynamic column gets exactly one cell in every row, so cells stay
                    // aligned with the headers even when a credential lacks a field.
                    foreach (var f in dynamicFields)
                    {
                        // Text branch: the field is present, is not a BlobRef and has no rendering
                        // override. Write HTML-encodes the value.
                        if (fieldValues.TryGetValue(f, out var dataValue)
                            && dataValue.DataField.DataType != DataFieldType.BlobRef
                            && dataValue.DataField.OverrideRendering == null)
                        {
                            WriteLiteral("                    <td");
                            BeginWriteAttribute("data-column-label", " data-column-label=\"", 11710, "\"", 11753, 1);
                            WriteAttributeValue("", 11730, FieldLabel(f), 11730, 23, false);
                            EndWriteAttribute();
                            WriteLiteral(">");
                            Write(dataValue.Value);
                            WriteLiteral("</td>\r\n");
                        }
                        else if (fieldValues.TryGetValue(f, out var imgValue)
                                 && !string.IsNullOrEmpty(imgValue.Value)
                                 && string.Equals(imgValue.DataField.OverrideRendering, "image", StringComparison.OrdinalIgnoreCase))
                        {
                            WriteLiteral("                    <td");
                            BeginWriteAttribute("data-column-label", " data-column-label=\"", 12342, "\"", 12385, 1);
                            WriteAttributeValue("", 12362, FieldLabel(f), 12362, 23, false);
                            EndWriteAttribute();
                            WriteLiteral(">\r\n                        <img class=\"img-thumbnail\" style=\"max-height" +
": 80px\"");
                            BeginWriteAttribute("src", " src=\"", 12456, "\"", 12520, 1);
                            WriteAttributeValue("", 12462, Url.Action("GetImage", new { referenceType = imgValue.DataField.BlobReferenceType, reference = imgValue.Value }), 12462, 56, false);
                            EndWriteAttribute();
                            WriteLiteral(" alt=\"Image\" />\r\n                    </td>\r\n");
                        }
                        else
                        {
                            WriteLiteral("                    <td");
                            BeginWriteAttribute("data-column-label", " data-column-label=\"", 12781, "\"", 12824, 1);
                            WriteAttributeValue("", 12801, FieldLabel(f), 12801, 23, false);
                            EndWriteAttribute();
                            WriteLiteral("></td>\r\n");
                        }
                    }

                    WriteLiteral("                </tr>\r\n");
                }

                WriteLiteral("        </tbody>\r\n");
            }

            WriteLiteral("</table>\r\n</div>\r\n\r\n");
            // The pagination partial receives the whole model, not just the page numbers.
            Write(await Html.PartialAsync("_Pagination", Model));

            // Import dialog: a multipart post to ImportCsv carrying an antiforgery token.
            WriteLiteral(@"
<div class=""modal fade"" id=""importCsvModal"" aria-hidden=""true"" aria-labelledby=""importCsvModalLabel"" tabindex=""-1"">
    <div class=""modal-dialog modal-dialog-centered"">
        <form class=""modal-content"" id=""importCsvForm"" method=""post"" enctype=""multipart/form-data""");
            BeginWriteAttribute("action", " action=\"", 0, "\"", 0, 1);
            WriteAttributeValue("", 0, Url.Action("ImportCsv"), 0, 0, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n            ");
            Write(Html.AntiForgeryToken());
            WriteLiteral(@"
            <div class=""modal-header"">
                <h1 class=""modal-title fs-5"" id=""importCsvModalLabel"">Import from CSV</h1>
                <button type=""button"" class=""btn-close"" data-bs-dismiss=""modal"" aria-label=""Close""></button>
            </div>
            <div class=""modal-body"">
                ");
            // The template link sends the filters, the search text, the page size and the page
            // index to ExportCsv. Unlike the hidden fields below, a null page size or page index
            // is passed as null, not defaulted.
            Write(Html.ActionLink("Download template", "ExportCsv", new { stateFilter = Model.StateFilter, creationDateAfter = creationDateAfter, creationDateBefore = creationDateBefore, lastUpdateAfter = lastUpdateAfter, lastUpdateBefore = lastUpdateBefore, searchString = Model.SearchString, pageSize = Model.PageSize, pageIndex = Model.PageIndex }, new { @class = "btn-sm", role = "button" }));
            // These hidden fields repeat the current list state in the import post, with page size
            // 10 and page index 1 when they are absent.
            WriteLiteral("\r\n                <input type=\"hidden\" name=\"stateFilter\"");
            BeginWriteAttribute("value", " value=\"", 14066, "\"", 14093, 1);
            WriteAttributeValue("", 14074, Model.StateFilter, 14074, 19, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n                <input type=\"hidden\" name=\"creationDateAfter\"");
            BeginWriteAttribute("value", " value=\"", 14176, "\"", 14201, 1);
            WriteAttributeValue("", 14184, creationDateAfter, 14184, 17, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n                <input type=\"hidden\" name=\"creationDateBefore\"");
            BeginWriteAttribute("value", " value=\"", 14279, "\"", 14305, 1);
            WriteAttributeValue("", 14287, creationDateBefore, 14287, 18, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n                <input type=\"hidden\" name=\"lastUpdateAfter\"");
            BeginWriteAttribute("value", " value=\"", 14384, "\"", 14408, 1);
            WriteAttributeValue("", 14392, lastUpdateAfter, 14392, 16, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n                <input type=\"hidden\" name=\"lastUpdateBefore\"");
            BeginWriteAttribute("value", " value=\"", 14488, "\"", 14515, 1);
            WriteAttributeValue("", 14496, lastUpdateBefore, 14496, 19, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n                <input type=\"hidden\" name=\"searchString\"");
            BeginWriteAttribute("value", " value=\"", 14589, "\"", 14616, 1);
            WriteAttributeValue("", 14597, Model.SearchString, 14597, 19, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n                <input type=\"hidden\" name=\"pageSize\"");
            BeginWriteAttribute("value", " value=\"", 14701, "\"", 14734, 1);
            WriteAttributeValue("", 14709, Model.PageSize ?? 10, 14709, 25, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n                <input type=\"hidden\" name=\"pageIndex\"");
            BeginWriteAttribute("value", " value=\"", 14816, "\"", 14851, 1);
            WriteAttributeValue("", 14824, Model.PageIndex ?? 1, 14824, 27, false);
            EndWriteAttribute();
            // The checkbox has no name, so only the hidden IgnoreInterdependency input is posted.
            // It starts as False and the script below rewrites it.
            WriteLiteral(@" />
                <div class=""mb-3"">
                    <label for=""csvFile"" class=""form-label"">Choose a CSV file</label>
                    <input type=""file"" class=""form-control"" id=""csvFile"" name=""CsvFile"" accept="".csv,text/csv"" required />
                </div>
                <div class=""mb-3 form-check"">
                    <input type=""checkbox"" class=""form-check-input"" id=""ignoreInterdependencyCheckbox"" data-bs-target=""#ignoreInterdependencyCheckboxValue"" />
                    <label class=""form-check-label"" for=""ignoreInterdependencyCheckbox"">Ignore interdependencies between entities</label>
                    <input type=""hidden"" id=""ignoreInterdependencyCheckboxValue"" name=""IgnoreInterdependency"" value=""False"" />
                </div>
                <div class=""mb-3"">
                    <input type=""submit"" value=""Validate"" class=""btn btn-outline-secondary"" />
                    <input type=""submit"" value=""Import"" class=""btn btn-primary"" />
                </div>
            </div>
            <div class=""modal-footer"">
                ");
            // Close button for the dialog. The anonymous object names the dialog id, the element
            // kind, and the button's label and classes.
            Write(await Component.InvokeAsync("DialogDismiss", new
            {
                DialogId = "importCsvModal",
                DialogElement = "modal",
                ButtonLabel = "Close",
                ButtonClass = "btn btn-secondary",
            }));
            WriteLiteral("            </div>\r\n        </form>\r\n    </div>\r\n</div>\r\n\r\n\r\n");
            // The layout decides where this section is rendered. The script finds the checkbox and
            // the hidden input by id, so those ids must match the modal markup. On page load and
            // on each change it writes the checkbox's checked state, true or false, into the
            // hidden input.
            DefineSection("scripts", async () => {
                WriteLiteral("\r\n    <script>\r\ndocument.addEventListener(\"DOMContentLoaded\", function() {\r\n    // u" +
"pdate boolean input button and value on initial page load\r\n    document.getE" +
"lementById(\"ignoreInterdependencyCheckboxValue\").value = document.getElementB" +
"yId(\"ignoreInterdependencyCheckbox\").checked;\r\n});\r\n\r\n// update boolean input" +
" value when button is toggled\r\ndocument.getElementById(\"ignoreInterdependency" +
"Checkbox\").addEventListener(\"change\", function (event) {\r\n    const target = " +
"document.querySelector(this.dataset.bsTarget)\r\n    target.value = this.checked" +
"\r\n});\r\n    </script>\r\n");
            }
            );
        }
        #pragma warning restore 1998

        /// <summary>
        /// These properties are set by injection before ExecuteAsync runs; default! only satisfies
        /// nullable analysis. Url, Component and Html are the ones this page calls.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Localization.IStringLocalizer<global::Mitevan.CredentialProvisioning.Server.SharedResource> Localizer { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Mitevan.CredentialProvisioning.Server.Contracts.Models.IndexList<Mitevan.CredentialProvisioning.Core.Models.Credential>> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
