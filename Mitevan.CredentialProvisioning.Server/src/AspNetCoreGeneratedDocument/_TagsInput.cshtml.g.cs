#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Areas_CredentialTemplate_Views_Shared__TagsInput : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            
            #nullable restore
#line (1,4)-(1,20) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
string tagFieldName = ViewData["TagFieldName"] as string ?? "Tags";

#line default
#line hidden
#nullable disable
            
            #nullable restore
#line (2,4)-(2,52) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
string[] existingTags = ViewData["ExistingTags"] as string[] ?? Array.Empty<string>();

#line default
#line hidden
#nullable disable
            
            #nullable restore
#line (3,4)-(3,92) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
IEnumerable<SelectListItem> suggestions = ViewData["Suggestions"] as IEnumerable<SelectListItem> ?? new List<SelectListItem>();

#line default
#line hidden
#nullable disable
            
            #nullable restore
#line (5,4)-(5,31) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
string chipsId = tagFieldName + "_chips";

#line default
#line hidden
#nullable disable
            
            #nullable restore
#line (6,4)-(6,32) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
string inputId = tagFieldName + "_input";

#line default
#line hidden
#nullable disable
            
            #nullable restore
#line (7,4)-(7,36) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
string datalistId = tagFieldName + "_datalist";

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
<div class=""mb-3"">
    <label");
            BeginWriteAttribute("for", " for=\"", 607, "\"", 621, 1);
            WriteAttributeValue("", 613, 
#nullable restore
#line (10,12)-(10,20) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
inputId

#line default
#line hidden
#nullable disable
            , 613, 8, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"form-label\">");
            Write(
#nullable restore
#line (10,43)-(10,114) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Html.DisplayName(tagFieldName == "FragmentTags" ? "FragmentTags" : "Tags")

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("</label>\r\n    <div>\r\n        <div");
            BeginWriteAttribute("id", " id=\"", 750, "\"", 763, 1);
            WriteAttributeValue("", 755, 
#nullable restore
#line (12,20)-(12,28) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
chipsId

#line default
#line hidden
#nullable disable
            , 755, 8, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"mb-2 app-tag-chips\">\r\n");
#nullable restore
#line (13,22)-(22,20) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
                
                if (existingTags != null)
                {
                    foreach (var t in existingTags)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <span class=\"app-tag\" data-tag=\"");
#nullable restore
#line (16,56)-(16,58) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Write(t);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">");
#nullable restore
#line (16,60)-(16,62) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Write(t);

#line default
#line hidden
#nullable disable
            WriteLiteral("<button type=\"button\" class=\"app-tag-remove remove-tag\"");
            BeginWriteAttribute("title", " title=\"", 1030, "\"", 1058, 1);
            WriteAttributeValue("", 1038, 
#nullable restore
#line (16,124)-(16,148) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Localizer["Remove"]

#line default
#line hidden
#nullable disable
            , 1038, 20, false);
            EndWriteAttribute();
            BeginWriteAttribute("aria-label", " aria-label=\"", 1059, "\"", 1092, 1);
            WriteAttributeValue("", 1072, 
#nullable restore
#line (16,151)-(16,175) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Localizer["Remove"]

#line default
#line hidden
#nullable disable
            , 1072, 20, false);
            EndWriteAttribute();
            WriteLiteral("><i class=\"bi bi-x-lg\" aria-hidden=\"true\"></i></button></span>\r\n                    <input type=\"hidden\"");
            BeginWriteAttribute("name", " name=\"", 1197, "\"", 1217, 1);
            WriteAttributeValue("", 1204, 
#nullable restore
#line (17,41)-(17,51) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
tagFieldName

#line default
#line hidden
#nullable disable
            , 1204, 13, false);
            EndWriteAttribute();
            BeginWriteAttribute("value", " value=\"", 1218, "\"", 1228, 1);
            WriteAttributeValue("", 1226, 
#nullable restore
#line (17,65)-(17,67) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
t

#line default
#line hidden
#nullable disable
            , 1226, 2, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n");
#nullable restore
#line (18,23)-(18,24) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
                    }
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n\r\n        <input");
            BeginWriteAttribute("id", " id=\"", 1300, "\"", 1313, 1);
            WriteAttributeValue("", 1305, 
#nullable restore
#line (25,21)-(25,29) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
inputId

#line default
#line hidden
#nullable disable
            , 1305, 8, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"form-control\"");
            BeginWriteAttribute("list", " list=\"", 1335, "\"", 1353, 1);
            WriteAttributeValue("", 1342, 
#nullable restore
#line (25,50)-(25,61) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
datalistId

#line default
#line hidden
#nullable disable
            , 1342, 11, false);
            EndWriteAttribute();
            BeginWriteAttribute("placeholder", " placeholder=\"", 1354, "\"", 1401, 1);
            WriteAttributeValue("", 1368, 
#nullable restore
#line (25,79)-(25,113) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Localizer["AddTagAndPressEnter"]

#line default
#line hidden
#nullable disable
            , 1368, 33, false);
            EndWriteAttribute();
            WriteLiteral(" />\r\n        <datalist");
            BeginWriteAttribute("id", " id=\"", 1424, "\"", 1440, 1);
            WriteAttributeValue("", 1429, 
#nullable restore
#line (26,21)-(26,32) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
datalistId

#line default
#line hidden
#nullable disable
            , 1429, 11, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line (27,22)-(29,16) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
                
                foreach (var item in suggestions)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("option", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "24948a5ac806adc7df17a207c4a321d0087b2874be19aed4a9dd1e368fd55dab11872", async() => {
#nullable restore
#line (31,22)-(31,31) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Write(item.Text);

#line default
#line hidden
#nullable disable
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper);
            BeginWriteTagHelperAttribute();
#nullable restore
#line (31,38)-(31,48) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
WriteLiteral(item.Value);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line (32,18)-(33,18) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
                }
                

#line default
#line hidden
#nullable disable
            WriteLiteral("        </datalist>\r\n\r\n        ");
            Write(
#nullable restore
#line (35,10)-(35,71) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Html.ValidationMessage(tagFieldName, null, new { @class = "text-danger" })

#line default
#line hidden
#nullable disable
            );
            WriteLiteral(@"
    </div>
</div>

<script>
    (function(){
        var chips = document.getElementById('");
            Write(
#nullable restore
#line (42,47)-(42,55) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
chipsId

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\');\r\n        var input = document.getElementById(\'");
            Write(
#nullable restore
#line (43,46)-(43,54) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
inputId

#line default
#line hidden
#nullable disable
            );
            WriteLiteral(@"');

        function addTag(value){
            if (!value) return;
            value = value.trim();
            if (!value) return;
            // prevent duplicates
            var exists = [].slice.call(chips.querySelectorAll('input[name=""' + '");
            Write(
#nullable restore
#line (51,80)-(51,91) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
tagFieldName

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\' + \'\"]\')).some(function(i){ return i.value === value; });\r\n            if (exists) return;\r\n\r\n            var span = document.createElement(\'span\');\r\n            span.className = \'app-tag\';\r\n            span.setAttribute(\'data-tag\', value);\r\n            span.textContent = value;\r\n\r\n            var btn = document.createElement(\'button\');\r\n            btn.type = \'button\';\r\n            btn.className = \'app-tag-remove remove-tag\';\r\n            btn.title = \'");
            Write(
#nullable restore
#line (62,28)-(62,47) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Localizer["Remove"]

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\';\r\n            btn.setAttribute(\'aria-label\',\'");
            Write(
#nullable restore
#line (63,46)-(63,65) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
Localizer["Remove"]

#line default
#line hidden
#nullable disable
            );
            WriteLiteral(@"');
            btn.innerHTML = '<i class=""bi bi-x-lg"" aria-hidden=""true""></i>';
            btn.addEventListener('click', function(){ removeTag(value, span); });

            span.appendChild(btn);

            var hidden = document.createElement('input');
            hidden.type = 'hidden';
            hidden.name = '");
            Write(
#nullable restore
#line (69,27)-(69,38) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
tagFieldName

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\';\r\n            hidden.value = value;\r\n\r\n            chips.appendChild(span);\r\n            chips.appendChild(hidden);\r\n        }\r\n\r\n        function removeTag(value, spanEl){\r\n            if (spanEl && spanEl.parentNode) spanEl.parentNode.removeChild(spanEl);\r\n            var inputs = [].slice.call(chips.querySelectorAll(\'input[name=\"\' + \'");
            Write(
#nullable restore
#line (78,81)-(78,92) 1 "/app/ServerHelper/CredentialAPI/Areas/CredentialTemplate/Views/Shared/_TagsInput.cshtml"
tagFieldName

#line default
#line hidden
#nullable disable
            );
            WriteLiteral(@"' + '""]'));
            for (var i=0;i<inputs.length;i++){
                if (inputs[i].value === value){ inputs[i].parentNode.removeChild(inputs[i]); break; }
            }
        }

        if (input){
            input.addEventListener('keydown', function(e){
                if (e.key === 'Enter' || e.key === ','){
                    e.preventDefault();
                    addTag(input.value);
                    input.value = '';
                }
            });

            input.addEventListener('blur', function(e){
                if (input.value) { addTag(input.value); input.value = ''; }
            });
        }

        // delegate remove clicks for server-rendered chips
        if (chips){
            chips.addEventListener('click', function(e){
                var btn = e.target && e.target.closest('.remove-tag');
                if (btn){
                    var span = btn.closest('span[data-tag]');
                    if (span){ removeTag(span.getAttribute('data-tag'), span); }
                }
            });
        }
    })();
</script>
");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Localization.IStringLocalizer<Mitevan.CredentialProvisioning.Server.SharedResource> Localizer { get; private set; }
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
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    }
}
#pragma warning restore 1591
