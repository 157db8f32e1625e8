/*
 * Renders an admin reference page that shows the site's UI building blocks with fixed sample data:
 * colour token swatches, buttons, status badges, a progress bar, a facts list with copy and tags,
 * a sortable table with pagination, an empty state, a sample form, alerts and toast triggers.
 * ExecuteAsync writes the HTML top to bottom, mixing literal markup, strings from the injected
 * Localizer, and partial views rendered through RenderPartialTagHelperAsync. That helper and the
 * form block share one execution-context field and a lazily created scope manager, so each Begin
 * is paired with an End before the next tag helper starts. A Scripts section wires the toast
 * buttons to window.appToast in the browser.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Mitevan.CredentialProvisioning.Core.Models;
    using Mitevan.CredentialProvisioning.Server;
    using Mitevan.CredentialProvisioning.Server.Models;
    using Mitevan.CredentialProvisioning.Server.Shared.Models;
    using Microsoft.AspNetCore.Razor;

    /// <summary>
    /// The Identifier metadata links this class to the Components.cshtml view path under the Admin
    /// area's System folder.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/Admin/Views/System/Components.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Areas_Admin_Views_System_Components : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// These attributes are static, so every page instance shares them. Their values are the
        /// partial view names that RenderPartialTagHelperAsync casts to string. Attribute 0
        /// (_StatusBadge) is used both by the badge row and by the table rows.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_0 = new TagHelperAttribute("name", "_StatusBadge", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_1 = new TagHelperAttribute("name", "_ProductionSetProgress", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_2 = new TagHelperAttribute("name", "_CopyButton", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_3 = new TagHelperAttribute("name", "_TagsDisplay", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_4 = new TagHelperAttribute("name", "_SortIndicator", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_5 = new TagHelperAttribute("name", "_Pagination", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_6 = new TagHelperAttribute("name", "_EmptyState", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The class value is an HtmlString, so it is written as-is without HTML encoding. It is
        /// added only to the sample form.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_7 = new TagHelperAttribute("class", new HtmlString("card app-panel app-form mb-4"), HtmlAttributeValueStyle.DoubleQuotes);

        /// <summary>
        /// Holds the context for the tag helper currently running. Each Begin replaces it and each
        /// End restores the enclosing one. Because the partial helper and the form block both use
        /// it, their scopes must not interleave.
        /// </summary>
        private TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// A single runner serves every tag helper run on this page.
        /// </summary>
        private TagHelperRunner __tagHelperRunner = new TagHelperRunner();
        private TagHelperScopeManager __backed__tagHelperScopeManager;
        private PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        private FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;

        /// <summary>
        /// Built on first use. It takes the page's start and end writing-scope methods so that tag
        /// helper child content is buffered instead of being written straight to the response.
        /// </summary>
        private TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }

        /// <summary>
        /// Renders one self-closing partial element. It opens a scope with empty child content,
        /// creates a fresh PartialTagHelper, and sets its Name and Model. It records both as tag
        /// helper attributes, runs the helper, writes the output, and closes the scope. Every call
        /// site passes its own uniqueId. The model is typed object, so tuples and arrays arrive
        /// boxed and the partial decides how to read them.
        /// </summary>
        private async Task RenderPartialTagHelperAsync(string uniqueId, TagHelperAttribute nameAttribute, object model, HtmlAttributeValueStyle modelValueStyle)
        {
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", TagMode.SelfClosing, uniqueId, () => Task.CompletedTask);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            // The cast requires the attribute value to be a string. All the name attributes above
            // are built from string literals.
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)nameAttribute.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(nameAttribute);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = model;
            // modelValueStyle only affects how the recorded attribute is quoted. The sort
            // indicator call passes SingleQuotes, and every other call passes DoubleQuotes.
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, modelValueStyle);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the partial helper leaves the content untouched, the empty child content is run
            // and set as the output. This ensures Output has content before it is written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops this scope and returns the enclosing context. The field is then ready for
            // the next Begin.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }

        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
    // Stores the localized title in ViewData under "Title". The page header below writes the same
    // localized text separately.
    ViewData["Title"] = Localizer["ComponentReference"];
    // Each name produces a chip and a caption. For example, "brand" gives the class
    // "app-swatch-chip app-swatch-brand" and the caption "--app-brand".
    var swatches = new[] { "brand", "brand-emphasis", "brand-subtle", "canvas", "surface", "surface-muted", "state-success", "state-danger", "state-warning", "state-info", "state-neutral" };
    // The array holds values of two different enum types plus a plain string, so it is typed
    // object[]. Each of the eight entries becomes one _StatusBadge model.
    object[] sampleStates = new object[] { ProvisioningState.Pending, ProvisioningState.InProgress, ProvisioningState.Failed, ProvisioningState.Canceled, ProductionTokenState.Canceled, ProductionTokenState.Consumed, ProductionTokenState.Expired, "Locked" };
    // This fixed id is shown as text in the facts list and is also passed as the _CopyButton
    // model.
    var sampleId = "6f1c2a9e-3b7d-4e21-9a0c-5d8e7f6a1b23";
    // An empty dictionary, passed as the third element of the _Pagination model.
    IDictionary<string, string> noRouteValues = new Dictionary<string, string>();

            WriteLiteral("\r\n<div class=\"app-page-header\">\r\n    <h1 class=\"app-page-title\"><i class=\"bi bi-grid-1x2\" aria-hidden=\"true\"></i> ");
            Write(Localizer["ComponentReference"]);
            WriteLiteral("</h1>\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\"><code>--app-*</code> tokens</h2>\r\n<div class=\"card app-panel mb-4\">\r\n    <div class=\"card-body app-swatches\">\r\n");
            foreach (var name in swatches)
            {
            WriteLiteral("            <figure class=\"app-swatch\">\r\n                <span");
            // Writes a class attribute built from three parts, and the final argument 3 is that
            // part count. The other numbers are source positions and lengths. With "canvas" the
            // result is class="app-swatch-chip app-swatch-canvas".
            BeginWriteAttribute("class", " class=\"", 1481, "\"", 1522, 3);
            WriteAttributeValue("", 1489, "app-swatch-chip", 1489, 15, true);
            WriteAttributeValue(" ", 1504, "app-swatch-", 1505, 12, true);
            // The false flag marks name as a runtime value rather than literal markup, so it is
            // HTML-encoded.
            WriteAttributeValue("", 1516, name, 1516, 6, false);
            EndWriteAttribute();
            WriteLiteral(" aria-hidden=\"true\"></span>\r\n                <figcaption class=\"app-mono\">--app-");
            Write(name);
            WriteLiteral("</figcaption>\r\n            </figure>\r\n");
            }
            WriteLiteral("    </div>\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\">Buttons</h2>\r\n<div class=\"card app-panel mb-4\">\r\n    <div class=\"card-body d-flex flex-wrap gap-2\">\r\n        <button type=\"button\" class=\"btn btn-primary\"><i class=\"bi bi-plus-lg\" aria-hidden=\"true\"></i> ");
            Write(Localizer["CreateNew"]);
            WriteLiteral("</button>\r\n        <button type=\"button\" class=\"btn btn-outline-secondary\">");
            Write(Localizer["Edit"]);
            WriteLiteral("</button>\r\n        <button type=\"button\" class=\"btn btn-outline-danger\"><i class=\"bi bi-trash\" aria-hidden=\"true\"></i> ");
            Write(Localizer["Delete"]);
            // The Save button is rendered with the disabled attribute to show the disabled style.
            WriteLiteral("</button>\r\n        <button type=\"button\" class=\"btn btn-primary\" disabled>");
            Write(Localizer["Save"]);
            WriteLiteral("</button>\r\n        <button type=\"button\" class=\"btn btn-link\">");
            Write(Localizer["Cancel"]);
            WriteLiteral("</button>\r\n    </div>\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\"><code>_StatusBadge</code></h2>\r\n<div class=\"card app-panel mb-4\">\r\n    <div class=\"card-body d-flex flex-wrap gap-2\">\r\n");
            foreach (var state in sampleStates)
            {
            WriteLiteral("            ");
            // Each state is wrapped in the same three-element tuple, with (string)null and false.
            // Only the first element changes between badges.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab12743", __tagHelperAttribute_0, (state, (string)null, false), HtmlAttributeValueStyle.DoubleQuotes);
            WriteLiteral("\r\n");
            }
            WriteLiteral("    </div>\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\"><code>_ProductionSetProgress</code></h2>\r\n<div class=\"card app-panel mb-4\">\r\n    <div class=\"card-body\">\r\n        ");
            // The sample counts are 120 total, 84 completed and 6 failed, which leaves 30 in
            // neither group.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab15320", __tagHelperAttribute_1, new ProductionSetProgressViewModel
  {
      Counts = new ProductionSetCounts { Total = 120, Completed = 84, Failed = 6 }
  }, HtmlAttributeValueStyle.DoubleQuotes);
            WriteLiteral("\r\n    </div>\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\"><code>.app-facts</code>, <code>_CopyButton</code>, <code>_TagsDisplay</code></h2>\r\n<div class=\"card app-panel mb-4\">\r\n    <div class=\"card-body\">\r\n        <dl class=\"app-facts\">\r\n            <div>\r\n                <dt>");
            Write(Localizer["Name"]);
            WriteLiteral("</dt>\r\n                <dd>Badge 2026</dd>\r\n            </div>\r\n            <div>\r\n                <dt>Id</dt>\r\n                <dd class=\"app-mono\">");
            Write(sampleId);
            WriteLiteral(" ");
            // The copy button sits right after the id text, separated by the single space written
            // just before it.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab18553", __tagHelperAttribute_2, sampleId, HtmlAttributeValueStyle.DoubleQuotes);
            WriteLiteral("</dd>\r\n            </div>\r\n            <div class=\"app-facts-wide\">\r\n                <dt>Tags</dt>\r\n                <dd>");
            // Three sample tags are passed as a string array.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab20356", __tagHelperAttribute_3, new[] { "rfid", "visitors", "2026" }, HtmlAttributeValueStyle.DoubleQuotes);
            WriteLiteral("</dd>\r\n            </div>\r\n        </dl>\r\n    </div>\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\"><code>.app-table-card</code>, <code>_SortIndicator</code>, <code>_Pagination</code></h2>\r\n<div class=\"table-responsive app-table-card mb-2\">\r\n    <table class=\"table table-hover align-middle mb-0\">\r\n        <thead>\r\n            <tr>\r\n                <th scope=\"col\"><a href=\"#\" class=\"app-sort-link\">");
            Write(Localizer["Name"]);
            WriteLiteral(" ");
            // The model is the tuple ("Name", "asc"). This is the only partial call whose model
            // attribute uses single quotes.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab23192", __tagHelperAttribute_4, ("Name", "asc"), HtmlAttributeValueStyle.SingleQuotes);
            WriteLiteral("</a></th>\r\n                <th scope=\"col\">");
            Write(Localizer["Description"]);
            WriteLiteral("</th>\r\n                <th scope=\"col\"><span class=\"visually-hidden\">");
            Write(Localizer["Actions"]);
            WriteLiteral("</span></th>\r\n            </tr>\r\n        </thead>\r\n        <tbody>\r\n");
            // Builds three rows, "Badge 1" to "Badge 3". Row 2 gets ProvisioningState.Failed and
            // rows 1 and 3 get InProgress.
            for (var i = 1; i <= 3; i++)
            {
            WriteLiteral("                <tr>\r\n                    <td><a href=\"#\">Badge ");
            Write(i);
            WriteLiteral("</a></td>\r\n                    <td>");
            // The cast gives the conditional the type object, so the tuple has the same shape as
            // the badge models in the loop above.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab26330", __tagHelperAttribute_0, (i == 2 ? (object)ProvisioningState.Failed : ProvisioningState.InProgress, (string)null, false), HtmlAttributeValueStyle.DoubleQuotes);
            WriteLiteral("</td>\r\n                    <td>\r\n                        <div class=\"app-row-actions\">\r\n                            <button type=\"button\" class=\"btn btn-sm btn-outline-danger\"");
            // The delete button shows only an icon. aria-label and title both carry the localized
            // "Delete" text, so assistive technology and hover tooltips still have a name for it.
            BeginWriteAttribute("aria-label", " aria-label=\"", 4883, "\"", 4916, 1);
            WriteAttributeValue("", 4896, Localizer["Delete"], 4896, 20, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 4917, "\"", 4945, 1);
            WriteAttributeValue("", 4925, Localizer["Delete"], 4925, 20, false);
            EndWriteAttribute();
            WriteLiteral("><i class=\"bi bi-trash\" aria-hidden=\"true\"></i></button>\r\n                        </div>\r\n                    </td>\r\n                </tr>\r\n");
            }
            WriteLiteral("        </tbody>\r\n    </table>\r\n</div>\r\n<div class=\"mb-4\">\r\n    ");
            // The model is a tuple of the integers 1 and 5 and the empty route-value dictionary.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab30100", __tagHelperAttribute_5, (1, 5, noRouteValues), HtmlAttributeValueStyle.DoubleQuotes);
            WriteLiteral("\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\"><code>_EmptyState</code></h2>\r\n<div class=\"mb-4\">\r\n    ");
            // .Value unwraps the LocalizedString, so the partial receives a plain string.
            await RenderPartialTagHelperAsync("c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab31901", __tagHelperAttribute_6, Localizer["NoResults"].Value, HtmlAttributeValueStyle.DoubleQuotes);
            WriteLiteral("\r\n</div>\r\n\r\n<h2 class=\"app-section-heading\"><code>.app-form</code></h2>\r\n");
            // Opens a start-and-end form scope. The lambda is the form's child content, which is
            // buffered through the scope manager and run only when the output content is
            // requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c9eb8ef1cfd07fb713e919dabdb9d1af65a098fa3d49f1b9f1173fedb7df74ab33679", async() => {
                WriteLiteral(@"
    <div class=""card-body"">
        <div class=""mb-3"">
            <label for=""sample-name"" class=""form-label app-required"">");
                Write(Localizer["Name"]);
                WriteLiteral(@"</label>
            <input id=""sample-name"" class=""form-control"" required />
        </div>
        <div class=""mb-3"">
            <label for=""sample-invalid"" class=""form-label"">");
                Write(Localizer["Description"]);
                // The input is styled as invalid, and aria-describedby points at the feedback div
                // below. The localized NoResults text serves as the sample message.
                WriteLiteral("</label>\r\n            <input id=\"sample-invalid\" class=\"form-control is-invalid\" value=\"?\" aria-describedby=\"sample-invalid-feedback\" />\r\n            <div id=\"sample-invalid-feedback\" class=\"invalid-feedback\">");
                Write(Localizer["NoResults"]);
                WriteLiteral(@"</div>
        </div>
        <details class=""app-form-advanced"">
            <summary>");
                Write(Localizer["AdvancedOptions"]);
                WriteLiteral("</summary>\r\n            <div class=\"app-form-advanced-body\">\r\n                <div class=\"form-check mb-3\">\r\n                    <input id=\"sample-check\" type=\"checkbox\" class=\"form-check-input\" />\r\n                    <label for=\"sample-check\" class=\"form-check-label\">");
                Write(Localizer["Description"]);
                WriteLiteral(@"</label>
                </div>
            </div>
        </details>
    </div>
    <div class=""card-footer app-form-footer"">
        <button type=""button"" class=""btn btn-link"">");
                Write(Localizer["Cancel"]);
                WriteLiteral("</button>\r\n        <button type=\"button\" class=\"btn btn-primary\">");
                Write(Localizer["Save"]);
                WriteLiteral("</button>\r\n    </div>\r\n");
            }
            );
            // Both helpers must be added, along with the class attribute, before RunAsync. The
            // runner only processes the helpers and attributes already registered on the context.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // The class is added as a plain HTML attribute, not a tag helper property, so it
            // passes through to the rendered form element.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_7);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If neither helper set the content, the buffered child content above is run here and
            // becomes the form body.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // Restores the enclosing context so that later tag helpers start from a clean scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"

<h2 class=""app-section-heading"">Alerts, <code>appToast</code></h2>
<div class=""card app-panel mb-4"">
    <div class=""card-body"">
");
            // Produces four alerts. For example, "warning" gives class="alert alert-warning" with
            // the text "alert-warning".
            foreach (var level in new[] { "info", "success", "warning", "danger" })
            {
                WriteLiteral("            <div");
                BeginWriteAttribute("class", " class=\"", 7070, "\"", 7096, 3);
                WriteAttributeValue("", 7078, "alert", 7078, 5, true);
                WriteAttributeValue(" ", 7083, "alert-", 7084, 7, true);
WriteAttributeValue("", 7090, level, 7090, 6, false);
                EndWriteAttribute();
                WriteLiteral(">alert-");
                     Write(level);
                WriteLiteral("</div>\r\n");
            }
            WriteLiteral("        <div class=\"d-flex flex-wrap gap-2\">\r\n");
            // The same four levels produce buttons whose data-app-sample-toast attribute holds the
            // level. The script below reads that attribute.
            foreach (var level in new[] { "info", "success", "warning", "danger" })
            {
                WriteLiteral("                <button type=\"button\" class=\"btn btn-outline-secondary\" data-app-sample-toast=\"");
                Write(level);
                WriteLiteral("\">appToast ");
                Write(level);
                WriteLiteral("</button>\r\n");
            }
            WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n\r\n");
            // Registers the Scripts section instead of writing it in place. On click, each toast
            // button passes its level as both level and subtitle and its text as the message, for
            // example "appToast info". window.appToast must be defined on the page by then.
            DefineSection("Scripts", async() => {
                WriteLiteral(@"
    <script>
        document.querySelectorAll('[data-app-sample-toast]').forEach(function (button) {
            button.addEventListener('click', function () {
                var level = button.getAttribute('data-app-sample-toast');
                window.appToast({ level: level, title: 'appToast', subtitle: level, message: button.textContent });
            });
        });
    </script>
");
            }
            );
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies every localized string on this page, looked up by key against SharedResource.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Localization.IStringLocalizer<global::Mitevan.CredentialProvisioning.Server.SharedResource> Localizer { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
