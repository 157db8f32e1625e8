/*
 * Works the template-management pages the way a browser would. It loads a page, finds the form by
 * part of its action, and posts that form's own fields with only the named values replaced, so
 * antiforgery tokens and hidden ids come from the rendered page. The fixture keeps one signed-in
 * admin browser for all tests and can create further users with chosen roles. New ids are taken
 * from redirect Location headers or from links in the HTML by regular expression. All tests share
 * one database, so each creates its own items and finds them by name. Browser, at the end, does
 * the page reading and form building.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Server.Shared;
using Xunit;

namespace Server.Tests;

/// <summary>
/// S4–S6 from the browser: the CredentialTemplate area's pages (credential templates with data
/// fields, data providers, field links and conversions; fragment templates; keys) used by the
/// seeded admin, a TemplateManager, through the forms the pages send, then the validation and
/// permission paths.
/// </summary>
public class TemplateUiTests(TemplateUiTests.Fixture server) : IClassFixture<TemplateUiTests.Fixture>
{
    /// <summary>
    /// Fixture that adds signed-in browsers on top of the factory. The admin browser is built on
    /// first use and then reused.
    /// </summary>
    public class Fixture : ServerFactory
    {
        /// <summary>
        /// Null until Admin is first called.
        /// </summary>
        private Browser? _admin;

        public async Task<Browser> Admin()
        {
            // Signs in only on the first call. Later calls return the same browser, with its
            // cookies and session.
            if (_admin == null)
            {
                var client = CreateBrowser();
                await SignIn(client, AdminUser, AdminPassword);
                _admin = new Browser(client);
            }
            return _admin;
        }

        /// <summary>A signed-in browser of a new user with the given roles and no team.</summary>
        public async Task<Browser> NewUser(params string[] roles)
        {
            // Each call gets a unique name so users never collide in the shared database. The
            // admin password is reused, so it has to pass the password rules for new users too.
            var name = $"user{Guid.NewGuid():N}@vendor.example";
            using (var scope = Services.CreateScope())
            {
                var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
                var user = new ApplicationUser { UserName = name, Email = name, EmailConfirmed = true };
                // Creation has to succeed for the sign-in below to work.
                Assert.True((await users.CreateAsync(user, AdminPassword)).Succeeded);
                await users.AddToRolesAsync(user, roles);
            }
            var client = CreateBrowser();
            await SignIn(client, name, AdminPassword);
            return new Browser(client);
        }
    }

    /// <summary>
    /// Area prefix of every page URL. The action fragments given to Submit leave it out and match
    /// as substrings of the full action.
    /// </summary>
    private const string Area = "/CredentialTemplate";

    /// <summary>
    /// Matches 8 hex digits and a hyphen followed by 27 hex digits or hyphens, which is the
    /// 36-character lowercase GUID form. A null URL or one without an id gives an empty match, and
    /// Guid.Parse then fails the test.
    /// </summary>
    private static Guid IdIn(string? url) => Guid.Parse(Regex.Match(url ?? "", "[0-9a-f]{8}-[0-9a-f-]{27}").Value);

    /// <summary>
    /// Asserts a redirect and returns its target exactly as sent.
    /// </summary>
    private static string Location(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return response.Headers.Location!.OriginalString;
    }

    /// <summary>
    /// Creates a credential template through the form, owned by the admin's team and linking the
    /// given fragment template ids, and returns the id from the redirect.
    /// </summary>
    private async Task<Guid> CreateTemplate(Browser admin, string name, params string[] fragmentTemplateIds)
    {
        var response = await admin.Submit($"{Area}/CredentialTemplate/Create", "/CredentialTemplate/Create",
            ("Name", name), ("Owner", await TeamId(admin)), ("FragmentTemplateIds", fragmentTemplateIds));
        return IdIn(Location(response));
    }

    /// <summary>
    /// Takes the team id from the owner drop-down on the key create page, using the option whose
    /// text starts with My Company. If no option matches, the result is an empty string.
    /// </summary>
    private static async Task<string> TeamId(Browser browser) =>
        Regex.Match(await browser.Page($"{Area}/CredentialKey/Create"), "<option value=\"([0-9a-f-]{36})\">My Company").Groups[1].Value;

    [Fact]
    public async Task KeysAreListedCreatedEditedClonedAndDeleted()
    {
        var admin = await server.Admin();
        // The seeded key must appear in the admin's list.
        Assert.Contains("Default AES128", await admin.Page($"{Area}/CredentialKey"));

        // Both tags are posted as separate values under the one name.
        var created = await admin.Submit($"{Area}/CredentialKey/Create", "/CredentialKey/Create",
            ("Name", "Door key"), ("Owner", await TeamId(admin)), ("KeyType", "aes128"), ("Value", "00112233445566778899AABBCCDDEEFF"),
            ("Tags", new[] { "doors", "2026" }));
        var id = IdIn(Location(created));
        var details = await admin.Page($"{Area}/CredentialKey/Details/{id}");
        Assert.Contains("Door key", details);
        Assert.Contains(">doors</a>", details);
        // The details page must not show the key's value.
        Assert.DoesNotContain("00112233445566778899AABBCCDDEEFF", details);
        // The tag filter must ignore case, so DOORS finds a key tagged doors.
        Assert.Contains("Door key", await admin.Page($"{Area}/CredentialKey?tag=DOORS"));
        Assert.DoesNotContain("Door key", await admin.Page($"{Area}/CredentialKey?tag=gates"));
        // The modal page must carry a create form that posts to the full create action.
        Assert.Contains("action=\"/CredentialTemplate/CredentialKey/Create\"", await admin.Page($"{Area}/CredentialKey/CreateModal"));

        // The edit form leaves the value empty: saving it keeps the stored value.
        Assert.EndsWith($"/Details/{id}", Location(await admin.Submit($"{Area}/CredentialKey/Edit/{id}", "/CredentialKey/Edit/", ("Name", "Door key 2"))));
        // Reads name and value through the key service in its own scope, because the pages hide
        // the value.
        async Task<(string, string?)> Stored(Guid keyId)
        {
            await using var check = server.Services.CreateAsyncScope();
            var key = await check.ServiceProvider.GetRequiredService<Mitevan.CredentialProvisioning.Server.Shared.Services.ICredentialKeyService>().Get(keyId);
            return (key!.Name, key.Value);
        }
        Assert.Equal(("Door key 2", "00112233445566778899AABBCCDDEEFF"), await Stored(id));

        // The copy keeps the key's value.
        var clone = IdIn(Location(await admin.Submit($"{Area}/CredentialKey/Clone/{id}", "/CredentialKey/Clone/")));
        Assert.NotEqual(id, clone);
        Assert.Equal(("Copy of Door key 2", "00112233445566778899AABBCCDDEEFF"), await Stored(clone));
        // Deleting redirects to the list, which then shows the confirmation message. After that
        // the details page answers 404.
        Assert.EndsWith("/CredentialKey", Location(await admin.Submit($"{Area}/CredentialKey/Delete/{clone}", "/CredentialKey/Delete/")));
        Assert.Contains("Deleted.", await admin.Page($"{Area}/CredentialKey"));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.Get($"{Area}/CredentialKey/Details/{clone}")).StatusCode);
    }

    [Fact]
    public async Task FragmentTemplatesAreCreatedEditedWithParametersClonedAndDeleted()
    {
        var admin = await server.Admin();
        // fragmentType in the query picks the kind of fragment template. A successful create
        // redirects to the content editor tab of the new item.
        var created = await admin.Submit($"{Area}/CredentialFragmentTemplate/Create?fragmentType=Print", "/CredentialFragmentTemplate/Create",
            ("Name", "Visitor card"), ("Owner", await TeamId(admin)), ("FragmentTags", new[] { "visitors" }));
        Assert.EndsWith("#tab-contenteditor", Location(created));
        var id = IdIn(Location(created));

        // The edit page offers two empty parameter rows; a named one is kept, the unnamed one is dropped.
        var saved = await admin.Submit($"{Area}/CredentialFragmentTemplate/Edit/{id}", "/CredentialFragmentTemplate/Edit/",
            ("SerializedContent", "{\"width\":85}"), ("Parameters.Index", new[] { "0" }), ("Parameters[0].Name", "Color"), ("Parameters[0].Value", "blue"));
        // Parameters.Index tells the model binder which indexed rows are posted. Only row 0 is
        // sent, and saving returns to the edit page.
        Assert.EndsWith($"/Edit/{id}", Location(saved));
        var edit = await admin.Page($"{Area}/CredentialFragmentTemplate/Edit/{id}");
        Assert.Contains("value=\"Color\"", edit);
        // The JSON content is shown HTML-encoded inside the page.
        Assert.Contains("{&quot;width&quot;:85}", edit);
        // Saving the page as it is keeps the parameter (posted with its id).
        Location(await admin.Submit($"{Area}/CredentialFragmentTemplate/Edit/{id}", "/CredentialFragmentTemplate/Edit/", ("Parameters.Index", new[] { "0" }), ("Parameters[0].Value", "red")));
        // Only the value is replaced here. The name and the hidden id come from the rendered form,
        // so the existing parameter is updated to red.
        var details = await admin.Page($"{Area}/CredentialFragmentTemplate/Details/{id}");
        Assert.Contains(">red</td>", details);

        var print = await admin.Page($"{Area}/CredentialFragmentTemplate?fragmentType=Print&tag=visitors");
        Assert.Contains("Visitor card", print);
        // The list filtered by the other type must not show it.
        Assert.DoesNotContain("Visitor card", await admin.Page($"{Area}/CredentialFragmentTemplate?fragmentType=RFID"));

        var clone = IdIn(Location(await admin.Submit($"{Area}/CredentialFragmentTemplate/Clone/{id}", "/CredentialFragmentTemplate/Clone/")));
        Assert.Contains(">red</td>", await admin.Page($"{Area}/CredentialFragmentTemplate/Details/{clone}"));
        Assert.Contains("Copy of Visitor card", await admin.Page($"{Area}/CredentialFragmentTemplate"));
        // Deleting a fragment template redirects to the list filtered by the deleted item's type.
        Assert.Contains("fragmentType=Print", Location(await admin.Submit($"{Area}/CredentialFragmentTemplate/Delete/{clone}", "/CredentialFragmentTemplate/Delete/")));
        Assert.DoesNotContain("Copy of Visitor card", await admin.Page($"{Area}/CredentialFragmentTemplate"));
    }

    [Fact]
    public async Task TemplateIsBuiltWithFragmentTemplatesFieldsProvidersLinksAndConversions()
    {
        var admin = await server.Admin();
        // An RFID fragment template is created first so the credential template can link it when
        // it is created.
        var fragment = IdIn(Location(await admin.Submit($"{Area}/CredentialFragmentTemplate/Create?fragmentType=RFID", "/CredentialFragmentTemplate/Create",
            ("Name", "Access chip"), ("Owner", await TeamId(admin)))));
        var template = await CreateTemplate(admin, "Employee", fragment.ToString());
        Assert.Contains("Employee", await admin.Page($"{Area}/CredentialTemplate"));
        var details = await admin.Page($"{Area}/CredentialTemplate/Details/{template}");
        Assert.Contains("Access chip", details);

        // Fragment templates are added and removed on the template.
        Location(await admin.Submit($"{Area}/CredentialTemplate/AddFragmentTemplate/{template}", "/AddFragmentTemplate/", ("fragmentTemplateId", fragment.ToString())));
        // After the same fragment template is added a second time, the details page shows two link
        // rows, each with its own linkId.
        var links = Regex.Matches(await admin.Page($"{Area}/CredentialTemplate/Details/{template}"), "name=\"linkId\" value=\"([^\"]+)\"");
        Assert.Equal(2, links.Count);
        // Posts the remove form with the first link's id, after which one row remains.
        Location(await admin.Submit($"{Area}/CredentialTemplate/Details/{template}", "/RemoveFragmentTemplate/", ("linkId", links[0].Groups[1].Value)));
        Assert.Single(Regex.Matches(await admin.Page($"{Area}/CredentialTemplate/Details/{template}"), "name=\"linkId\""));

        // A data field, then a sequential provider chosen in the type picker.
        var fieldCreated = await admin.Submit($"{Area}/CredentialDataField/Create?credentialTemplateId={template}", "/CredentialDataField/Create", ("Name", "Badge number"));
        // Redirects to the template's data fields tab.
        Assert.EndsWith("#tab-datafields", Location(fieldCreated));
        details = await admin.Page($"{Area}/CredentialTemplate/Details/{template}");
        // The whole match, including the link text, is passed to IdIn, which picks the GUID out of
        // it.
        var field = IdIn(Regex.Match(details, "CredentialDataField/Details/([0-9a-f-]{36})\">Badge number<").Value);
        // The type picker must offer a link for the sequential type.
        Assert.Contains("providerType=sequential", await admin.Page($"{Area}/CredentialDataProvider/Create/{template}"));
        var providerCreated = await admin.Submit($"{Area}/CredentialDataProvider/CreateOfType?credentialTemplateId={template}&providerType=sequential",
            "/CredentialDataProvider/Create", ("Name", "Counter"), ("Start", "1000"), ("Stop", "9999"));
        Assert.EndsWith("#tab-dataproviders", Location(providerCreated));
        details = await admin.Page($"{Area}/CredentialTemplate/Details/{template}");
        var provider = IdIn(Regex.Match(details, "CredentialDataProvider/Details/([0-9a-f-]{36})\">Counter<").Value);
        Assert.Contains("1000", await admin.Page($"{Area}/CredentialDataProvider/Details/{provider}"));
        // The sequential provider must list exactly one output field, GeneratedId, as a JSON
        // array.
        Assert.Equal("[\"GeneratedId\"]", await admin.Page($"{Area}/CredentialDataProvider/GetFieldNames/{provider}"));

        // The field takes the provider's value, padded to 8 digits.
        var linkCreated = await admin.Submit($"{Area}/CredentialDataFieldLink/Create?fieldId={field}", "/CredentialDataFieldLink/Create",
            ("DataProviderId", provider.ToString()), ("FieldName", "GeneratedId"));
        // Creating a link returns to the field's details page.
        Assert.EndsWith($"/CredentialDataField/Details/{field}", Location(linkCreated));
        var link = IdIn(Regex.Match(await admin.Page($"{Area}/CredentialDataField/Details/{field}"), "CredentialDataFieldLink/Details/[0-9a-f-]{36}").Value);
        // The two parameters are posted as separate values of one name. The link page then shows
        // them joined as 8 | 0.
        Location(await admin.Submit($"{Area}/CredentialDataFieldLink/Details/{link}", "/CreateDataConversion/",
            ("dataConversionType", "padLeft"), ("dataConversionParameters", new[] { "8", "0" })));
        var linkPage = await admin.Page($"{Area}/CredentialDataFieldLink/Details/{link}");
        Assert.Contains("8 | 0", linkPage);
        Assert.Contains("Counter</a>", linkPage);

        // The provider's test page runs it.
        var result = await admin.Submit($"{Area}/CredentialDataProvider/Test/{provider}", "/TestResult");
        Assert.Equal(HttpStatusCode.OK, result.StatusCode);
        Assert.Contains("The test succeeded.", await result.Content.ReadAsStringAsync());

        // Edits, then the conversion, link, provider and field are removed again.
        Location(await admin.Submit($"{Area}/CredentialDataField/Edit/{field}", "/CredentialDataField/Edit/", ("DataType", "UnsignedNumber"), ("DefaultValue", "42")));
        Assert.Contains(">42</dd>", await admin.Page($"{Area}/CredentialDataField/Details/{field}"));
        Location(await admin.Submit($"{Area}/CredentialDataProvider/Edit/{provider}", "/CredentialDataProvider/Edit/", ("Name", "Counter 2"), ("Step", "5")));
        Assert.Contains("Counter 2", await admin.Page($"{Area}/CredentialDataProvider/Details/{provider}"));
        // Posts the reset form from the provider's details page. Only the redirect is checked.
        Location(await admin.Submit($"{Area}/CredentialDataProvider/Details/{provider}", "/Reset/"));
        Location(await admin.Submit($"{Area}/CredentialDataFieldLink/Details/{link}", "/DeleteDataConversion/"));
        Assert.DoesNotContain("8 | 0", await admin.Page($"{Area}/CredentialDataFieldLink/Details/{link}"));
        // The link is deleted before its provider and its field, since it refers to both.
        Location(await admin.Submit($"{Area}/CredentialDataFieldLink/Delete/{link}", "/CredentialDataFieldLink/Delete/"));
        Location(await admin.Submit($"{Area}/CredentialDataProvider/Delete/{provider}", "/CredentialDataProvider/Delete/"));
        Location(await admin.Submit($"{Area}/CredentialDataField/Delete/{field}", "/CredentialDataField/Delete/"));
        details = await admin.Page($"{Area}/CredentialTemplate/Details/{template}");
        Assert.DoesNotContain("Badge number", details);
        Assert.DoesNotContain("Counter 2", details);
    }

    [Fact]
    public async Task EveryProviderTypeIsCreatedAndSavedThroughItsEditor()
    {
        var admin = await server.Admin();
        var template = await CreateTemplate(admin, "All providers");
        // Each type gets its own name, P-type, so its details link can be found afterwards.
        string[] types = ["sequential", "random", "datetime", "credentialref", "crypto", "database", "file", "excel", "ldap", "restapi", "soapapi", "console"];
        foreach (var type in types)
        {
            Location(await admin.Submit($"{Area}/CredentialDataProvider/CreateOfType?credentialTemplateId={template}&providerType={type}",
                "/CredentialDataProvider/Create", ("Name", "P-" + type)));
        }

        var details = await admin.Page($"{Area}/CredentialTemplate/Details/{template}");
        foreach (var type in types)
        {
            // The braces are doubled so the interpolated regex keeps its {36} quantifier.
            var provider = IdIn(Regex.Match(details, $"CredentialDataProvider/Details/([0-9a-f-]{{36}})\">P-{type}<").Value);
            Assert.Contains($"P-{type}", await admin.Page($"{Area}/CredentialDataProvider/Details/{provider}"));
            // Each type's edit form, posted unchanged, must pass validation and redirect to
            // details.
            Assert.EndsWith($"/Details/{provider}", Location(await admin.Submit($"{Area}/CredentialDataProvider/Edit/{provider}", "/CredentialDataProvider/Edit/")));
        }
        // An unknown type still answers 200, because Page asserts OK, with the error text in the
        // page.
        Assert.Contains("Unknown data provider type.", await admin.Page($"{Area}/CredentialDataProvider/CreateOfType?credentialTemplateId={template}&providerType=nosuch"));
    }

    [Fact]
    public async Task TemplatesAreEditedClonedWithTheirPartsAndDeleted()
    {
        var admin = await server.Admin();
        var template = await CreateTemplate(admin, "Contractor");
        Location(await admin.Submit($"{Area}/CredentialDataField/Create?credentialTemplateId={template}", "/CredentialDataField/Create", ("Name", "Company")));
        // Editing redirects to the template's details page.
        Assert.EndsWith($"/Details/{template}", Location(await admin.Submit($"{Area}/CredentialTemplate/Edit/{template}", "/CredentialTemplate/Edit/", ("Name", "Contractor 2"))));

        // The clone gets a Copy of prefix on its name and carries the data fields along.
        var clone = IdIn(Location(await admin.Submit($"{Area}/CredentialTemplate/Clone/{template}", "/CredentialTemplate/Clone/")));
        var page = await admin.Page($"{Area}/CredentialTemplate/Details/{clone}");
        Assert.Contains("Copy of Contractor 2", page);
        Assert.Contains(">Company</a>", page);

        Assert.EndsWith("/CredentialTemplate", Location(await admin.Submit($"{Area}/CredentialTemplate/Delete/{clone}", "/CredentialTemplate/Delete/")));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.Get($"{Area}/CredentialTemplate/Details/{clone}")).StatusCode);
    }

    [Fact]
    public async Task InvalidFormsComeBackWithTheirMessages()
    {
        var admin = await server.Admin();
        // Required fields: the form is shown again with the localized message, nothing is stored.
        var template = await admin.Submit($"{Area}/CredentialTemplate/Create", "/CredentialTemplate/Create", ("Name", "No owner"));
        Assert.Equal(HttpStatusCode.OK, template.StatusCode);
        Assert.Contains("The Owner field is required.", await template.Content.ReadAsStringAsync());
        Assert.DoesNotContain("No owner", await admin.Page($"{Area}/CredentialTemplate"));

        var key = await admin.Submit($"{Area}/CredentialKey/Create", "/CredentialKey/Create", ("Owner", await TeamId(admin)));
        Assert.Equal(HttpStatusCode.OK, key.StatusCode);
        Assert.Contains("The Name field is required.", await key.Content.ReadAsStringAsync());

        var fragment = await admin.Submit($"{Area}/CredentialFragmentTemplate/Create", "/CredentialFragmentTemplate/Create", ("Name", "Unowned"));
        Assert.Equal(HttpStatusCode.OK, fragment.StatusCode);
        Assert.Contains("The Owner field is required.", await fragment.Content.ReadAsStringAsync());

        // A failed save of a field link shows the form again with its provider list.
        var tpl = await CreateTemplate(admin, "Invalid forms");
        Location(await admin.Submit($"{Area}/CredentialDataField/Create?credentialTemplateId={tpl}", "/CredentialDataField/Create", ("Name", "F")));
        var field = IdIn(Regex.Match(await admin.Page($"{Area}/CredentialTemplate/Details/{tpl}"), "CredentialDataField/Details/[0-9a-f-]{36}").Value);
        Location(await admin.Submit($"{Area}/CredentialDataProvider/CreateOfType?credentialTemplateId={tpl}&providerType=random", "/CredentialDataProvider/Create", ("Name", "Dice")));
        // Posted as rendered, with no values changed. The save fails, and the form is shown again
        // still listing the Dice provider.
        var link = await admin.Submit($"{Area}/CredentialDataFieldLink/Create?fieldId={field}", "/CredentialDataFieldLink/Create");
        Assert.Equal(HttpStatusCode.OK, link.StatusCode);
        Assert.Contains(">Dice</option>", await link.Content.ReadAsStringAsync());

        // A form posted without its antiforgery token is refused.
        var forged = await admin.Client.PostAsync($"{Area}/CredentialTemplate/Create",
            new FormUrlEncodedContent([new("Name", "Forged"), new("Owner", await TeamId(admin))]));
        // Posting through the raw client bypasses Form, so no antiforgery token is sent and the
        // server answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, forged.StatusCode);
    }

    [Fact]
    public async Task PagesAreRefusedWithoutTheRoleOrTheTeam()
    {
        var admin = await server.Admin();
        // Id of the seeded key, taken from its row in the list by the link text.
        var key = IdIn(Regex.Match(await admin.Page($"{Area}/CredentialKey"), "CredentialKey/Details/[0-9a-f-]{36}\">Default AES128<").Value);

        var anonymous = server.CreateBrowser();
        // An anonymous browser is sent to the login page.
        Assert.StartsWith("/Identity/Account/Login", (await anonymous.GetAsync($"{Area}/CredentialTemplate")).Headers.Location!.AbsolutePath);

        // Without the TemplateManager role the area is refused.
        var user = await server.NewUser("User");
        // A user with only the User role is redirected to access denied.
        Assert.StartsWith("/Identity/Account/AccessDenied", (await user.Get($"{Area}/CredentialKey")).Headers.Location!.AbsolutePath);

        // A TemplateManager outside the owner team sees none of its items and cannot open them.
        var outsider = await server.NewUser("TemplateManager");
        Assert.DoesNotContain("Default AES128", await outsider.Page($"{Area}/CredentialKey"));
        // Every item page for the seeded key must refuse the outsider.
        foreach (var page in new[] { "Details", "Edit", "Delete", "Clone" })
        {
            Assert.StartsWith("/Identity/Account/AccessDenied", (await outsider.Get($"{Area}/CredentialKey/{page}/{key}")).Headers.Location!.AbsolutePath);
        }
        // The delete carries a valid antiforgery token taken from a page the outsider may open.
        // The refusal therefore comes from the team check, not from antiforgery.
        var forbidden = await outsider.Client.PostAsync($"{Area}/CredentialKey/Delete/{key}", new FormUrlEncodedContent([
            new("__RequestVerificationToken", Browser.Token(await outsider.Page($"{Area}/CredentialKey/Create")))]));
        Assert.StartsWith("/Identity/Account/AccessDenied", forbidden.Headers.Location!.AbsolutePath);
        // The key must still exist afterwards.
        Assert.Contains("Default AES128", await admin.Page($"{Area}/CredentialKey/Details/{key}"));

        // With the AI off, the prompt page is refused and there are no suggestions.
        Assert.StartsWith("/Identity/Account/AccessDenied", (await admin.Get($"{Area}/CredentialFragmentTemplate/Prompt?fragmentType=RFID")).Headers.Location!.AbsolutePath);
        Assert.Equal("[]", await admin.Page($"{Area}/CredentialFragmentTemplate/Suggestions?fragmentType=RFID"));
    }
}

/// <summary>
/// A signed-in client that reads pages, takes their links and sends their forms as a browser does: the fields the
/// form holds (inputs, checked boxes, selected options, text areas, antiforgery token), with some
/// values changed.
/// </summary>
public class Browser(HttpClient client)
{
    /// <summary>
    /// Exposed so tests can post directly and bypass the form parsing.
    /// </summary>
    public HttpClient Client { get; } = client;

    public Task<HttpResponseMessage> Get(string url) => Client.GetAsync(url);

    /// <summary>
    /// Asserts 200, naming the URL and status in the failure message, and returns the body.
    /// </summary>
    public async Task<string> Page(string url)
    {
        var response = await Client.GetAsync(url);
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"GET {url}: {response.StatusCode}");
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// The pattern expects the attributes in exactly this order. If no token is found, the result
    /// is an empty string.
    /// </summary>
    public static string Token(string html) =>
        Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    /// <summary>
    /// Sends the first post form of the page whose action contains <paramref name="action"/>; the
    /// values given replace the form's values of their names.
    /// </summary>
    public async Task<HttpResponseMessage> Submit(string pageUrl, string action, params (string Name, OneOrMany Values)[] values)
    {
        // Posts as application/x-www-form-urlencoded to the form's decoded action URL.
        var (url, fields) = await Form(pageUrl, action, values);
        return await Client.PostAsync(url, new FormUrlEncodedContent(fields));
    }

    /// <summary>Sends the form as <see cref="Submit"/> does, with a file in its file field.</summary>
    public async Task<HttpResponseMessage> SubmitFile(string pageUrl, string action, (string Field, string Name, byte[] Content) file, params (string Name, OneOrMany Values)[] values)
    {
        // Form skips file inputs, so the file is added here under its field name, ahead of the
        // other fields, as multipart content.
        var (url, fields) = await Form(pageUrl, action, values);
        var content = new MultipartFormDataContent { { new ByteArrayContent(file.Content), file.Field, file.Name } };
        fields.ForEach(f => content.Add(new StringContent(f.Value), f.Key));
        return await Client.PostAsync(url, content);
    }

    /// <summary>The address of the page's first link whose href starts with <paramref name="href"/>.</summary>
    public async Task<string> Link(string pageUrl, string href)
    {
        // The href prefix is escaped so it matches literally. The captured address is
        // HTML-decoded, turning &amp; back into &.
        var link = Regex.Match(await Page(pageUrl), $"<a\\b[^>]*href=\"({Regex.Escape(href)}[^\"]*)\"");
        Assert.True(link.Success, $"no link {href} in {pageUrl}");
        return WebUtility.HtmlDecode(link.Groups[1].Value);
    }

    private async Task<(string Url, List<KeyValuePair<string, string>> Fields)> Form(string pageUrl, string action, (string Name, OneOrMany Values)[] values)
    {
        var html = await Page(pageUrl);
        // Lazily matches the first form whose action contains the fragment, across lines. The
        // lookahead scans the whole opening tag, so a GET form is skipped wherever method appears
        // in it.
        var form = Regex.Match(html, $"<form(?![^>]*method=\"get\")[^>]*action=\"([^\"]*{Regex.Escape(action)}[^\"]*)\"[^>]*>(.*?)</form>", RegexOptions.Singleline);
        Assert.True(form.Success, $"no form {action} in {pageUrl}");
        var fields = new List<KeyValuePair<string, string>>();
        // A template's fields are not sent.
        var body = Regex.Replace(form.Groups[2].Value, "<template\\b.*?</template>", "", RegexOptions.Singleline);
        // One pattern covers all three field kinds, and the group that succeeded shows which: 1
        // for input, 2 and 3 for select, 4 and 5 for textarea.
        foreach (Match tag in Regex.Matches(body, "<input\\b([^>]*)>|<select\\b([^>]*)>(.*?)</select>|<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
        {
            if (tag.Groups[1].Success)
            {
                var a = Attributes(tag.Groups[1].Value);
                var type = a.GetValueOrDefault("type", "text");
                // Skips what a browser would not send: unnamed or disabled inputs, file inputs,
                // and unchecked checkboxes and radios.
                if (!a.ContainsKey("name") || a.ContainsKey("disabled") || type == "file" || (type is "checkbox" or "radio" && !a.ContainsKey("checked")))
                    continue;
                // A checked box or radio with no value sends on, as browsers do. Any other input
                // without a value sends an empty string.
                fields.Add(new(a["name"], a.GetValueOrDefault("value", type is "checkbox" or "radio" ? "on" : "")));
            }
            else if (tag.Groups[2].Success)
            {
                var options = Regex.Matches(tag.Groups[3].Value, "<option\\b([^>]*)>(.*?)</option>", RegexOptions.Singleline)
                    .Select(o => (Attributes: Attributes(o.Groups[1].Value), Text: o.Groups[2].Value.Trim())).ToList();
                // Takes the option marked selected, or else the first option. A select with no
                // options sends nothing.
                var chosen = options.FirstOrDefault(o => o.Attributes.ContainsKey("selected"));
                if (chosen.Attributes == null && options.Count > 0)
                    chosen = options[0];
                if (chosen.Attributes != null)
                    fields.Add(new(Attributes(tag.Groups[2].Value)["name"], chosen.Attributes.GetValueOrDefault("value", WebUtility.HtmlDecode(chosen.Text))));
            }
            else
            {
                var text = WebUtility.HtmlDecode(tag.Groups[5].Value);
                // One leading newline is dropped, because HTML parsing ignores a newline right
                // after the opening textarea tag.
                fields.Add(new(Attributes(tag.Groups[4].Value)["name"], text.StartsWith('\n') ? text[1..] : text));
            }
        }
        // Every form field with a name given in values is removed, so all of its values are
        // replaced and not only the first. A name the form lacks is simply added.
        fields.RemoveAll(f => values.Any(v => v.Name == f.Key));
        fields.AddRange(values.SelectMany(v => v.Values.Values.Select(value => new KeyValuePair<string, string>(v.Name, value))));
        // The action is decoded because attribute values in the page are HTML-encoded.
        return (WebUtility.HtmlDecode(form.Groups[1].Value), fields);
    }

    /// <summary>
    /// Reads attribute names with optional quoted values, so a bare attribute such as checked gets
    /// an empty value. For a repeated name, the first occurrence wins.
    /// </summary>
    private static Dictionary<string, string> Attributes(string tag) =>
        Regex.Matches(tag, "([\\w.:-]+)(?:=\"([^\"]*)\")?")
            .GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));

    /// <summary>A form value, or several under one name.</summary>
    public readonly struct OneOrMany(string[] values)
    {
        public string[] Values { get; } = values;

        /// <summary>
        /// Lets a single string or an array be written wherever a form value is expected, as in the
        /// tuples Submit takes.
        /// </summary>
        public static implicit operator OneOrMany(string value) => new([value]);

        public static implicit operator OneOrMany(string[] values) => new(values);
    }
}
