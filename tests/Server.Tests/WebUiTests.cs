/*
 * Drives the server's pages over HTTP as a signed-in user, the way a browser would, and checks the
 * database after each step. PageBrowser adds two things to Browser: posts that carry the
 * anti-forgery token of another page, so an action can be reached when its own page no longer
 * offers the form, and Follow, which requires a redirect and loads its target. WebUiServer is the
 * shared fixture: a fresh upload folder, the logs view switched on, and a file log seeded with two
 * lines. WebUiTests walk the main flows through links and forms, while WebUiRuleTests create their
 * data through services and check refusals, the set lock and form validation.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Xunit;

namespace Server.Tests;

/// <summary>
/// A signed-in <see cref="Browser"/> on the server's pages. Post and PostFile send what a page does
/// not offer (a form left open before the set was locked, a value with no option) with the
/// anti-forgery token of another page.
/// </summary>
public sealed class PageBrowser(HttpClient client) : Browser(client)
{
    /// <summary>
    /// Sign-in succeeds with a redirect, so anything else fails here rather than later on the first
    /// page.
    /// </summary>
    public static async Task<PageBrowser> SignIn(ServerFactory server, string user = ServerFactory.AdminUser, string password = ServerFactory.AdminPassword)
    {
        var client = server.CreateBrowser();
        var response = await ServerFactory.SignIn(client, user, password);
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return new PageBrowser(client);
    }

    /// <summary>
    /// Posts the fields to the url with the token of the page at formPage.
    /// </summary>
    public async Task<HttpResponseMessage> Post(string formPage, string url, params (string Name, string Value)[] fields)
    {
        // The token is read from formPage, not from url. This lets a post reach an action whose
        // page does not show the form, such as the edit of a locked set.
        var token = Token(await Page(formPage));
        return await Client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))
            .Append(new("__RequestVerificationToken", token))));
    }

    /// <summary>
    /// A multipart form with the token first, then the file under fileField with fileName, then
    /// each plain field as its own part, in the given order.
    /// </summary>
    public async Task<HttpResponseMessage> PostFile(string formPage, string url, string fileField, string fileName, byte[] content, params (string Name, string Value)[] fields)
    {
        var form = new MultipartFormDataContent
        {
            { new StringContent(Token(await Page(formPage))), "__RequestVerificationToken" },
            { new ByteArrayContent(content), fileField, fileName }
        };
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value), name);
        return await Client.PostAsync(url, form);
    }

    /// <summary>
    /// The toast of the page a redirect leads to.
    /// </summary>
    public async Task<string> Follow(HttpResponseMessage response)
    {
        // On failure the message carries the request URI, status and body, so a re-shown form or
        // an error page shows what the server answered.
        Assert.True(response.StatusCode == HttpStatusCode.Redirect, $"{response.RequestMessage?.RequestUri}: {response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        // Location is used as written, a relative path, and loaded with Page.
        return await Page(response.Headers.Location!.OriginalString);
    }
}

public class WebUiServer : ProvidersServer
{
    /// <summary>
    /// A new temp file per fixture. The constructor seeds it with the two lines that the log
    /// download must start with.
    /// </summary>
    public string LogFile { get; } = Path.GetTempFileName();

    /// <summary>
    /// A new upload folder per fixture, and the AllowLogsView feature switched on for the logs
    /// pages.
    /// </summary>
    public WebUiServer() : base(Directory.CreateTempSubdirectory("credprov-upload").FullName,
        new() { ["Features:AllowLogsView"] = "true" })
    {
        File.WriteAllLines(LogFile, ["first line", "last line"]);
    }

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        // The base configuration runs first, and the log path is set after it.
        base.ConfigureWebHost(builder);
        builder.UseSetting("Logging:File:Path", LogFile);
    }
}

/// <summary>
/// S3 dashboard and agents, S7 teams, S8 credentials, S9 production sets, S10 administration: the
/// pages through the running server with the signed-in administrator.
/// </summary>
public class WebUiTests(WebUiServer server) : ProvisioningTests(server), IClassFixture<WebUiServer>
{
    /// <summary>
    /// Goes through the set list's Create link and form, posting manual allocation and default
    /// completion. The redirect points at the new set's page, and the id is the last path segment,
    /// so Guid.Parse fails if anything but that page answers.
    /// </summary>
    private async Task<Guid> CreateSet(PageBrowser browser, string name, Guid? templateId = null)
    {
        var teamId = await TeamId();
        var response = await browser.Submit(await browser.Link("/Credential/ProductionSet", "/Credential/ProductionSet/Create"), "/Credential/ProductionSet/Create",
            ("Name", name), ("Owner", teamId.ToString()), ("DefaultCredentialTemplate", templateId?.ToString() ?? ""),
            ("CredentialAllocation", "Manual"), ("Completion", "Default"));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return Guid.Parse(response.Headers.Location!.OriginalString.Split('/').Last());
    }

    /// <summary>
    /// Each call opens a new scope and reads with AsNoTracking, so it sees what the pages have
    /// saved so far. Credentials with their data and field names, tokens and notifications are all
    /// loaded.
    /// </summary>
    private Task<ProductionSet> Set(Guid id) => Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets
        .Include(p => p.Credentials).ThenInclude(c => c.Data).ThenInclude(d => d.DataField)
        .Include(p => p.ProductionTokens).Include(p => p.Notifications)
        .AsNoTracking().SingleAsync(p => p.Id == id));

    [Fact]
    public async Task ProductionSetGetsCredentialsCreatedAddedAndImportedFromCsv()
    {
        var browser = await PageBrowser.SignIn(Server);
        var templateId = await Template([Field("Email"), Field("Badge", "B-0")]);
        var setId = await CreateSet(browser, "Visitors 2026", templateId);
        var details = $"/Credential/ProductionSet/Details/{setId}";
        Assert.Contains("Visitors 2026", await browser.Page(details));

        // A credential created from the set's credentials belongs to it, with the set's template.
        var index = await browser.Link(details, "/Credential/Credential?productionSet=");
        var created = await browser.Submit(await browser.Link(index, "/Credential/Credential/Create"), "/Credential/Credential/Create",
            ("Name", "Ada"), ("Owner", (await TeamId()).ToString()), ("CredentialTemplate", templateId.ToString()));
        Assert.Contains("Ada", await browser.Follow(created));

        // An existing credential of the team is picked and added.
        var existing = await NewCredential(templateId);
        // The picker page must list the credential just made for the team, by its id.
        var picker = await browser.Link(details, "/Credential/ProductionSet/AddCredential/");
        Assert.Contains(existing.ToString(), await browser.Page(picker));
        await browser.Follow(await browser.Submit(picker, "/Credential/ProductionSet/AddCredential/", ("credentialIds", existing.ToString())));

        // The CSV header is read for the mapping, then the rows are imported.
        var csv = Encoding.UTF8.GetBytes("Full name,Mail\r\nBob,bob@example.org\r\n\"Lovelace, Ada\",ada@example.org\r\n");
        // PreviewCsvMapping answers with the header's column names as a JSON array; only the first
        // line matters for it.
        var preview = await browser.Client.PostAsync("/Credential/Credential/PreviewCsvMapping",
            new MultipartFormDataContent { { new ByteArrayContent(csv), "csvFile", "people.csv" } });
        Assert.Equal(["Full name", "Mail"], await preview.Content.ReadFromJsonAsync<string[]>());
        // csvColumns and importFields pair up by position: Full name to Name, Mail to Email, and
        // an empty column to Badge. Badge therefore keeps the template default B-0, as the
        // assertion on the first CSV row shows.
        var imported = await browser.Follow(await browser.SubmitFile(index, "/Credential/Credential/ImportCsv", ("csvFile", "people.csv", csv),
            ("csvColumns", new[] { "Full name", "Mail", "" }), ("importFields", new[] { "Name", "Email", "Badge" })));
        Assert.Contains("Lovelace, Ada", imported);
        Assert.Contains("bob@example.org", imported);

        var set = await Set(setId);
        // Four credentials: the one created on the page, the one added from the picker, which
        // appears under the name Credential, and the two CSV rows. The quoted field stays one name
        // with its comma.
        Assert.Equal(["Ada", "Bob", "Credential", "Lovelace, Ada"], set.Credentials.Select(c => c.Name).Order());
        var bob = set.Credentials.Single(c => c.Name == "Bob");
        Assert.Equal(("bob@example.org", "B-0"), (bob.Data.Single(d => d.DataField.Name == "Email").Value, bob.Data.Single(d => d.DataField.Name == "Badge").Value));

        // The export lists the same credentials, a column per field.
        var export = Encoding.UTF8.GetString(await browser.Client.GetByteArrayAsync($"/Credential/Credential/ExportCsv?productionSet={setId}&sortOrder=CreationDate"));
        // The export starts with a UTF-8 byte order mark, then Name and the field columns. Line
        // endings are normalised before the check, and a value holding a comma is quoted.
        Assert.StartsWith("\uFEFFName,Badge,Email\n", export.ReplaceLineEndings("\n"));
        Assert.Contains("\"Lovelace, Ada\",B-0,ada@example.org", export);

        // A credential deleted from the list brings back the set's list; then the set is deleted.
        var deleted = await browser.Submit(await browser.Link(index, "/Credential/Credential/Delete/"), "/Credential/Credential/Delete/");
        // The first Delete link of the list is used. The redirect goes back to the same list URL,
        // set filter included, and the set drops from 4 credentials to 3.
        Assert.Equal(index, deleted.Headers.Location?.OriginalString);
        Assert.Equal(3, (await Set(setId)).Credentials.Count);
        // "Delete this page" on a searched list deletes the credentials listed, and no other.
        await browser.Follow(await browser.Submit(index + "&searchString=Bob", "/Credential/Credential/DeleteAll"));
        // Only the one row the search listed is gone, so 3 becomes 2.
        Assert.DoesNotContain("Bob", (await Set(setId)).Credentials.Select(c => c.Name));
        Assert.Equal(2, (await Set(setId)).Credentials.Count);
        var setDeleted = await browser.Submit(await browser.Link(details, "/Credential/ProductionSet/Delete/"), "/Credential/ProductionSet/Delete/");
        Assert.Equal(HttpStatusCode.Redirect, setDeleted.StatusCode);
        Assert.False(await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.AnyAsync(p => p.Id == setId)));
    }

    [Fact]
    public async Task ProductionTokenIsCreatedAndRunOnAConnectedAgent()
    {
        var browser = await PageBrowser.SignIn(Server);
        var setId = await CreateSet(browser, "Badges");
        // n = 2 asks for two tokens, and both start Valid.
        await browser.Follow(await browser.Submit($"/Credential/ProductionSet/Details/{setId}", "/Credential/ProductionSet/CreateProductionToken/", ("n", "2")));
        var tokens = (await Set(setId)).ProductionTokens.ToList();
        Assert.Equal(2, tokens.Count);
        Assert.All(tokens, t => Assert.Equal(ProductionTokenState.Valid, t.State));

        // An agent signs in to the hub with an API token and registers.
        var auth = await Server.CreateClient().PostAsJsonAsync("api/User/Authenticate",
            new AuthenticateWithUserPwdRequest { UserName = ServerFactory.AdminUser, Password = ServerFactory.AdminPassword });
        // The JWT from the API sign-in is the hub's access token.
        var jwt = (await auth.Content.ReadFromJsonAsync<AuthenticationToken>())!.TokenValue;
        // The hub client goes through the test server's in-memory handler with long polling only.
        // await using stops the connection at the end of the test.
        await using var agent = new HubConnectionBuilder()
            .WithUrl(new Uri(Server.Server.BaseAddress, "production-agent"), options =>
            {
                options.HttpMessageHandlerFactory = _ => Server.Server.CreateHandler();
                options.Transports = HttpTransportType.LongPolling;
                options.AccessTokenProvider = () => Task.FromResult<string?>(jwt);
            })
            .Build();
        // Completes with the token id the server sends in StartProduction; TrySetResult ignores
        // any later call.
        var started = new TaskCompletionSource<string>();
        agent.On<string>("StartProduction", token => started.TrySetResult(token));
        await agent.StartAsync();
        // RegisterAgent returns true for the agent id agent-1. After this the set page lists the
        // station by its name.
        Assert.True(await agent.InvokeAsync<bool>("RegisterAgent", new ProductionAgentRegistration("agent-1", "Station 1", "printer")));

        var details = await browser.Page($"/Credential/ProductionSet/Details/{setId}");
        Assert.Contains("Station 1", details);
        // Runs the first token on agent-1. The page shows a status message, and the agent must get
        // StartProduction with that token id within 10 seconds.
        var run = await browser.Follow(await browser.Submit($"/Credential/ProductionSet/Details/{setId}", "/Credential/ProductionSet/RunProductionToken/",
            ("token", tokens[0].Id), ("agentId", "agent-1")));
        Assert.Contains("role=\"status\"", run);
        Assert.Equal(tokens[0].Id, await started.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        // Producing, the agent shows on the dashboard with its set, and the agents page pauses and stops it.
        Assert.True(await agent.InvokeAsync<bool>("UpdateState", new ProductionAgentState(ProductionAgentStateKind.Running, null, tokens[0].Id)));
        var home = await browser.Page("/");
        Assert.Contains("Station 1", home);
        Assert.Contains($"/Credential/ProductionSet/Details/{setId}", home);
        var commands = new List<string>();
        // The callbacks run on the connection's threads, so the list is locked. They are
        // registered before the Pause and Stop posts, so no command can arrive unseen.
        agent.On("PauseProduction", () => { lock (commands) commands.Add("pause"); });
        agent.On("StopProduction", () => { lock (commands) commands.Add("stop"); });
        foreach (var handler in new[] { "Pause", "Stop" })
        {
            // Each handler is posted to the agents page with that page's own token, and the page
            // must still list the agent afterwards.
            var page = await browser.Follow(await browser.Submit("/ProductionAgents", $"handler={handler}"));
            Assert.Contains("Station 1", page);
        }
        // Polls every 100 ms for up to 10 seconds until both commands have arrived, then requires
        // them in the order they were posted.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (commands.Count < 2 && DateTime.UtcNow < deadline)
            await Task.Delay(100);
        Assert.Equal(["pause", "stop"], commands);
    }

    [Fact]
    public async Task ProjectIsExportedThenImported()
    {
        var browser = await PageBrowser.SignIn(Server);
        var setId = await CreateSet(browser, "Exported set");

        // Exports the project with one set. The answer is the package itself as lcpexport.json,
        // status 200 rather than a redirect.
        var export = await browser.Submit("/Admin/Export/Export", "/Admin/Export/Export",
            ("Name", "Project"), ("Description", "A set"), ("SelectedProductionSets", setId.ToString()));
        Assert.Equal(HttpStatusCode.OK, export.StatusCode);
        Assert.Equal("lcpexport.json", export.Content.Headers.ContentDisposition?.FileName?.Trim('"'));
        var package = await export.Content.ReadAsByteArrayAsync();

        // Importing the package for the admin's team with AlwaysCopy must copy the set. The
        // redirect goes to the review page, which lists it.
        var import = await browser.SubmitFile("/Admin/Export/Import", "/Admin/Export/Import", ("File", "lcpexport.json", package),
            ("Owner", (await TeamId()).ToString()), ("Options.ProductionSets", "AlwaysCopy"));
        var review = await browser.Follow(import);
        Assert.Contains("Exported set", review);
        // Selecting the first set on the review confirms the import. The count of 2 means the
        // original and the copy; EndsWith also accepts a copy whose name has something before the
        // set name.
        var done = await browser.Submit(import.Headers.Location!.OriginalString, "/Admin/Export/Review", ("ProductionSets[0].Selected", "true"));
        Assert.Equal(HttpStatusCode.Redirect, done.StatusCode);
        Assert.Equal(2, await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.CountAsync(p => p.Name.EndsWith("Exported set"))));
    }

    [Fact]
    public async Task TeamGetsAMember()
    {
        var browser = await PageBrowser.SignIn(Server);
        // The user is created directly through UserManager, so it exists for the member search
        // without a sign-up page.
        await Scoped(sp => sp.GetRequiredService<UserManager<ApplicationUser>>().CreateAsync(
            new ApplicationUser { UserName = "grace@vendor.example", Email = "grace@vendor.example" }, "P@ssword1"));

        var created = await browser.Submit(await browser.Link("/General/Team", "/General/Team/Create"), "/General/Team/Create", ("Name", "Printers"));
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);
        var teamPage = created.Headers.Location!.OriginalString;
        Assert.Contains("Printers", await browser.Page("/General/Team"));

        // GetUsernames answers the search term with the matching user names as JSON, and only the
        // new user matches.
        Assert.Equal(["grace@vendor.example"], await browser.Client.GetFromJsonAsync<string[]>("/General/Team/GetUsernames?term=grace"));
        var addMember = await browser.Link(teamPage, "/General/Team/AddMember/");
        var details = await browser.Follow(await browser.Submit(addMember, "/General/Team/AddMember/", ("Username", "grace@vendor.example"), ("Permission", "Read")));
        Assert.Contains("grace@vendor.example", details);
        // The list counts the creator and the new member.
        Assert.Matches(">Printers</a></td>\\s*<td>2</td>", await browser.Page("/General/Team"));

        // A second add of the same user is refused on the form.
        var again = await browser.Submit(addMember, "/General/Team/AddMember/", ("Username", "grace@vendor.example"), ("Permission", "Read"));
        // A refused add re-shows the form with status 200 and an error, rather than redirecting.
        Assert.Equal(HttpStatusCode.OK, again.StatusCode);
        Assert.Contains("already a member", await again.Content.ReadAsStringAsync());

        // Deleting the team through its Delete link redirects, and the team disappears from the
        // list.
        Assert.Equal(HttpStatusCode.Redirect, (await browser.Submit(await browser.Link(teamPage, "/General/Team/Delete/"), "/General/Team/Delete/")).StatusCode);
        Assert.DoesNotContain("Printers", await browser.Page("/General/Team"));
    }

    [Fact]
    public async Task DashboardAndAdministrationPagesOpen()
    {
        var browser = await PageBrowser.SignIn(Server);
        var setId = await CreateSet(browser, "Dashboard set");

        var home = await browser.Page("/");
        Assert.Contains("Dashboard set", home);
        // The dashboard must list the new set and render the active production sets block.
        Assert.Contains("id=\"active-production-sets\"", home);

        // The production record page, filtered to production sets, names the set.
        Assert.Contains("Dashboard set", await browser.Page("/Admin/ProductionRecord?targetTypeFilter=ProductionSet"));
        Assert.Contains("1.10.0", await browser.Page("/Admin/System/Details"));
        // The server writes its own log after the lines that were in the file.
        Assert.Contains("[INF]", await browser.Page("/Admin/System/Logs"));
        Assert.StartsWith("first line\nlast line\n", (await browser.Client.GetStringAsync("/Admin/System/DownloadLogs")).ReplaceLineEndings("\n"));
        Assert.Contains("_ProductionSetProgress", await browser.Page("/Admin/System/Components"));
        // Every link of these pages, from the layout on, opens a page.
        await NewCredential(await Template([Field("Email")]));
        // The credential made first gives the crawled lists something to show. The crawl then runs
        // breadth-first from the home page and the set's page: seen holds every URL ever queued,
        // and it stops at 150 so a page full of links cannot keep it going.
        var seen = new HashSet<string> { "/" };
        var queue = new Queue<string>(["/", $"/Credential/ProductionSet/Details/{setId}"]);
        while (queue.Count > 0 && seen.Count < 150)
        {
            var url = queue.Dequeue();
            var response = await browser.Client.GetAsync(url);
            // Redirects count as the page opening; they are not followed.
            Assert.True(response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Redirect, $"{url}: {response.StatusCode}");
            // The gallery's sample links lead nowhere.
            if (response.Content.Headers.ContentType?.MediaType != "text/html" || url == "/Admin/System/Components")
                continue;
            // Only HTML pages other than the gallery get here; other answers, such as downloads,
            // are checked for their status only.
            var html = await response.Content.ReadAsStringAsync();
            // No page may link or post into the API routes.
            Assert.DoesNotMatch("(href|action)=\"/api/", html);
            // Only links starting with / are taken, cut at any # fragment. HtmlDecode turns
            // encoded ampersands in query strings back into &, so the URL matches the one the page
            // means.
            foreach (Match link in Regex.Matches(html, "<a [^>]*href=\"(/[^\"#]*)"))
            {
                var href = WebUtility.HtmlDecode(link.Groups[1].Value);
                // Follows only the page areas and the root, never the log download. seen.Add
                // returns false for a repeat, so each URL is visited once.
                if (Regex.IsMatch(href, "^/(Credential|General|Admin|ProductionAgents|$)") && !href.StartsWith("/Admin/System/DownloadLogs") && seen.Add(href))
                    queue.Enqueue(href);
            }
        }
        // The crawl must have reached the team list and the set's credential list.
        Assert.Contains("/General/Team", seen);
        Assert.Contains($"/Credential/Credential?productionSet={setId}", seen);

        // The licence stand-in refuses every key; the page says so.
        var register = await browser.Submit("/Admin/System/Register", "/Admin/System/Register", ("LicenseKey", "ABCD-EFGH"), ("VerificationCode", "1234"));
        Assert.Equal(HttpStatusCode.OK, register.StatusCode);
        Assert.Contains("Licence registration failed.", await register.Content.ReadAsStringAsync());
    }
}

/// <summary>
/// Who may do what, the lock of a production set, and the forms' checks.
/// </summary>
public class WebUiRuleTests(WebUiServer server) : ProvisioningTests(server), IClassFixture<WebUiServer>
{
    /// <summary>
    /// Creates the set through IProductionSetService rather than the page, so a set can start
    /// locked and with a template without any form.
    /// </summary>
    private async Task<Guid> NewSet(string name, bool locked = false, Guid? templateId = null)
    {
        var teamId = await TeamId();
        return await Scoped(sp => sp.GetRequiredService<Mitevan.CredentialProvisioning.Server.Shared.Services.IProductionSetService>()
            .Create(new ProductionSet { Name = name, OwnerId = teamId, Locked = locked, DefaultCredentialTemplateId = templateId }));
    }

    [Fact]
    public async Task PagesRefuseUsersWithoutRoleOrTeam()
    {
        // A confirmed user in the User role who belongs to no team: signed in, but outside the
        // admin's team.
        await Scoped(async sp =>
        {
            var users = sp.GetRequiredService<UserManager<ApplicationUser>>();
            var user = new ApplicationUser { UserName = "outsider@vendor.example", Email = "outsider@vendor.example", EmailConfirmed = true };
            await users.CreateAsync(user, "P@ssword1");
            await users.AddToRoleAsync(user, "User");
        });
        var setId = await NewSet("Admin's set");
        var credentialId = await NewCredential(await Template([Field("Email")]));
        var outsider = await PageBrowser.SignIn(Server, "outsider@vendor.example", "P@ssword1");

        // The admin pages and the admin team's set and credential pages must all redirect to
        // AccessDenied. An answer of 200 or 404 fails the test.
        foreach (var page in new[] { "/Admin/System/Details", "/Admin/Export/Export", "/General/Team", $"/Credential/Credential/Delete/{credentialId}",
                     $"/Credential/ProductionSet/Details/{setId}", $"/Credential/Credential/Details/{credentialId}", $"/Credential/Credential/Index?productionSet={setId}" })
        {
            var response = await outsider.Client.GetAsync(page);
            Assert.True(response.StatusCode == HttpStatusCode.Redirect && response.Headers.Location!.OriginalString.Contains("AccessDenied"), $"{page}: {response.StatusCode}");
        }
        // The outsider's lists hold nothing of the admin's team.
        Assert.DoesNotContain("Admin's set", await outsider.Page("/Credential/ProductionSet"));
    }

    [Fact]
    public async Task LockedSetKeepsItsSettingsAndCredentials()
    {
        var browser = await PageBrowser.SignIn(Server);
        var templateId = await Template([Field("Email")]);
        var setId = await NewSet("Locked set", templateId: templateId);
        var details = $"/Credential/ProductionSet/Details/{setId}";
        // ToggleLock flips the lock, so this first call locks the set, which was made unlocked.
        await browser.Follow(await browser.Submit(details, "/Credential/ProductionSet/ToggleLock/"));
        Assert.True((await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.AsNoTracking().SingleAsync(p => p.Id == setId))).Locked);

        // The edit page of a locked set redirects back to the set's details.
        var edit = await browser.Client.GetAsync($"/Credential/ProductionSet/Edit/{setId}");
        Assert.Equal(details, edit.Headers.Location!.OriginalString);
        // Post takes its token from the details page, since the locked set offers no edit form.
        // The rename is refused with an alert.
        var renamed = await browser.Post(details, $"/Credential/ProductionSet/Edit/{setId}", ("Name", "Renamed"), ("Owner", (await TeamId()).ToString()));
        Assert.Contains("role=\"alert\"", await browser.Follow(renamed));
        var credentialId = await NewCredential(templateId);
        // Adding a credential and importing a CSV into the locked set are posted the same way, and
        // both must leave it unchanged.
        await browser.Follow(await browser.Post(details, $"/Credential/ProductionSet/AddCredential/{setId}", ("credentialIds", credentialId.ToString())));
        await browser.Follow(await browser.PostFile(details, "/Credential/Credential/ImportCsv", "csvFile", "a.csv", Encoding.UTF8.GetBytes("Name\nAda\n"),
            ("productionSet", setId.ToString())));

        var set = await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.Include(p => p.Credentials).AsNoTracking().SingleAsync(p => p.Id == setId));
        // The name is unchanged and there are no credentials, so none of the three posts touched
        // the set.
        Assert.Equal(("Locked set", 0), (set.Name, set.Credentials.Count));

        // Unlocked, it takes them.
        await browser.Follow(await browser.Submit(details, "/Credential/ProductionSet/ToggleLock/"));
        // Once the set is unlocked, the picker link is on the page again and the add goes through.
        await browser.Follow(await browser.Submit(await browser.Link(details, "/Credential/ProductionSet/AddCredential/"), "/Credential/ProductionSet/AddCredential/",
            ("credentialIds", credentialId.ToString())));
        Assert.Single((await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.Include(p => p.Credentials).AsNoTracking().SingleAsync(p => p.Id == setId))).Credentials);
    }

    [Fact]
    public async Task FormsRefuseMissingOrWrongValues()
    {
        var browser = await PageBrowser.SignIn(Server);
        var teamId = (await TeamId()).ToString();
        // The set count taken first lets the test show that the refused creates saved nothing.
        var before = await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.CountAsync());

        // An empty name re-shows the form with status 200 instead of redirecting.
        var noName = await browser.Submit("/Credential/ProductionSet/Create", "/Credential/ProductionSet/Create", ("Name", ""), ("Owner", teamId));
        Assert.Equal(HttpStatusCode.OK, noName.StatusCode);
        // Notifications.index gives the row keys of a list posted with named rows. Row a is a Rest
        // notification with an invalid Uri, which the form refuses with the absolute URI message.
        var badUri = await browser.Submit("/Credential/ProductionSet/Create", "/Credential/ProductionSet/Create", ("Name", "Notified"), ("Owner", teamId),
            ("Notifications.index", "a"), ("Notifications[a].Type", "Rest"), ("Notifications[a].Request.Uri", "not a uri"));
        Assert.Contains("absolute URI", await badUri.Content.ReadAsStringAsync());
        Assert.Equal(before, await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.CountAsync()));

        // Notifications keep their kind and states.
        var created = await browser.Submit("/Credential/ProductionSet/Create", "/Credential/ProductionSet/Create", ("Name", "Notified"), ("Owner", teamId),
            ("Notifications.index", "a"), ("Notifications[a].Type", "Rest"), ("Notifications[a].Request.Uri", "http://127.0.0.1:9/hook"), ("Notifications[a].States", "Completed"),
            ("Notifications.index", "b"), ("Notifications[b].Type", "Email"), ("Notifications[b].States", "Failed"));
        // The redirect's last segment is the new set's id.
        var id = Guid.Parse(created.Headers.Location!.OriginalString.Split('/').Last());
        var notifications = await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.Include(p => p.Notifications).AsNoTracking().SingleAsync(p => p.Id == id));
        // Each notification becomes a kind and its single state. OrderByDescending on the kind
        // puts rest before email, matching the expected order.
        Assert.Equal([("rest", ProvisioningState.Completed), ("email", ProvisioningState.Failed)],
            notifications.Notifications.Select(n => (n is RestProductionSetNotification ? "rest" : "email", n.States.Single())).OrderByDescending(n => n.Item1));

        // An edit keeps a notification by its id, drops the ones not posted and saves one added on the page (its row as the page's template makes it).
        var restId = notifications.Notifications.OfType<RestProductionSetNotification>().Single().Id;
        // Row a keeps the Rest notification by posting its id, with a new Uri and state. Row n1
        // carries an empty Guid, the way a row added on the page does, and the earlier email row b
        // is not posted at all.
        await browser.Follow(await browser.Submit($"/Credential/ProductionSet/Edit/{id}", "/Credential/ProductionSet/Edit/", ("Name", "Renamed"),
            ("Notifications.index", new[] { "a", "n1" }), ("Notifications[a].Type", "Rest"), ("Notifications[a].Id", restId.ToString()),
            ("Notifications[a].Request.Uri", "http://127.0.0.1:9/other"), ("Notifications[a].States", "Failed"),
            ("Notifications[n1].Type", "Email"), ("Notifications[n1].Id", Guid.Empty.ToString()), ("Notifications[n1].States", "Completed")));
        var edited = await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets.Include(p => p.Notifications).AsNoTracking().SingleAsync(p => p.Id == id));
        var kept = edited.Notifications.OfType<RestProductionSetNotification>().Single();
        Assert.Equal(("Renamed", restId, "http://127.0.0.1:9/other", ProvisioningState.Failed), (edited.Name, kept.Id, kept.Request.Uri, kept.States.Single()));
        var added = edited.Notifications.OfType<EmailProductionSetNotification>().Single();
        Assert.Equal((2, ProvisioningState.Completed), (edited.Notifications.Count, added.States.Single()));
        // The Email notification is a new row, not the one created earlier, which the edit
        // dropped.
        Assert.DoesNotContain(notifications.Notifications, n => n.Id == added.Id);

        // Post sends a credential with a name but no owner, and the form is re-shown with status
        // 200.
        var noOwner = await browser.Post("/Credential/Credential/Create", "/Credential/Credential/Create", ("Name", "Nobody's"));
        Assert.Equal(HttpStatusCode.OK, noOwner.StatusCode);
        // The list's create dialog.
        var team = (await browser.Submit("/General/Team/CreateModal", "/General/Team/Create", ("Name", "Members"))).Headers.Location!.OriginalString.Split('/').Last();
        // The team's id is the last segment of the redirect from the dialog's create. An unknown
        // user name is then refused on the add form with a not-found message.
        var unknown = await browser.Submit($"/General/Team/AddMember/{team}", "/General/Team/AddMember/", ("Username", "nobody@vendor.example"), ("Permission", "Read"));
        Assert.Contains("cannot be found", await unknown.Content.ReadAsStringAsync());
        // A Permission outside the known values makes the action answer 400.
        var badPermission = await browser.Post($"/General/Team/AddMember/{team}", $"/General/Team/AddMember/{team}", ("Username", ServerFactory.AdminUser), ("Permission", "God"));
        Assert.Equal(HttpStatusCode.BadRequest, badPermission.StatusCode);
    }

    [Fact]
    public async Task CsvImportUpdatesByIdentifierAndKeepsZipFiles()
    {
        var browser = await PageBrowser.SignIn(Server);
        // Photo is a Binary field rendered as an image and Scan is a BlobRef, so the same file is
        // stored in two ways.
        var photo = new CredentialDataField { Name = "Photo", DataType = DataFieldType.Binary, OverrideRendering = "image" };
        var scan = new CredentialDataField { Name = "Scan", DataType = DataFieldType.BlobRef };
        var templateId = await Template([Field("Email"), photo, scan]);
        var setId = await NewSet("Imports", templateId: templateId);
        var index = $"/Credential/Credential/Index?productionSet={setId}";

        // Columns taken by their names when none is mapped; a row without name is left out.
        await browser.Follow(await browser.SubmitFile(index, "/Credential/Credential/ImportCsv",
            ("csvFile", "a.csv", Encoding.UTF8.GetBytes("Name,Email\nAda,ada@old.example\n,nobody@example.org\n"))));
        // With Email as identifier, the row updates Ada; the ZIP's files fill the image fields.
        var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
        using var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, which writes the
        // archive out, so ToArray after the block gets a complete ZIP.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            // The CSV sits in data/ and refers to the image by a path relative to its own folder,
            // which matches the entry data/img/.
            using (var writer = new StreamWriter(archive.CreateEntry("data/people.csv").Open()))
                writer.Write("Name,Email,Photo,Scan\nAda L.,ada@old.example,img/ada.png,img/ada.png\n");
            using var entry = archive.CreateEntry("data/img/ada.png").Open();
            entry.Write(png);
        }
        // With uniqueIdentifierField Email, the row matches the credential imported before by its
        // email. The set keeps a single credential, renamed, while the row without a name from the
        // first import was never added.
        await browser.Follow(await browser.SubmitFile(index, "/Credential/Credential/ImportCsv", ("csvFile", "people.zip", zip.ToArray()), ("uniqueIdentifierField", "Email"),
            ("csvColumns", new[] { "Name", "Email", "Photo", "Scan" }), ("importFields", new[] { "Name", "Email", "Photo", "Scan" })));

        var credential = (await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().ProductionSets
            .Include(p => p.Credentials).ThenInclude(c => c.Data).ThenInclude(d => d.DataField).AsNoTracking().SingleAsync(p => p.Id == setId))).Credentials.Single();
        var values = credential.Data.ToDictionary(d => d.DataField.Name, d => d.Value);
        Assert.Equal("Ada L.", credential.Name);
        // The Binary field stores the file's bytes as the upper-case hex string that
        // Convert.ToHexString gives.
        Assert.Equal(Convert.ToHexString(png), values["Photo"]);
        // The BlobRef field stores a path relative to the fixture's upload folder, and the file
        // there holds the same bytes.
        Assert.Equal(png, File.ReadAllBytes(Path.Combine(((ProvidersServer)Server).UploadPath, values["Scan"]!)));

        // The page shows both images; a file outside the upload folder is not served.
        var details = await browser.Page($"/Credential/Credential/Details/{credential.Id}");
        // The Binary image is inlined on the page as a base64 data URI.
        Assert.Contains("data:image/png;base64,", details);
        // GetImage serves the uploaded file by its upload reference, with the image/png type.
        var image = await browser.Client.GetAsync($"/Credential/Credential/GetImage?referenceType=upload&reference={Uri.EscapeDataString(values["Scan"]!)}");
        Assert.Equal((HttpStatusCode.OK, "image/png"), (image.StatusCode, image.Content.Headers.ContentType?.MediaType));
        // A reference that climbs out of the upload folder answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await browser.Client.GetAsync("/Credential/Credential/GetImage?referenceType=upload&reference=../../etc/passwd")).StatusCode);
    }

    [Fact]
    public async Task TokensAreRevokedDeletedAndOnlyValidOnesRun()
    {
        var browser = await PageBrowser.SignIn(Server);
        var setId = await NewSet("Tokens");
        var details = $"/Credential/ProductionSet/Details/{setId}";
        // n = 3 makes three tokens for the set, read back by id.
        await browser.Follow(await browser.Submit(details, "/Credential/ProductionSet/CreateProductionToken/", ("n", "3")));
        var tokens = await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().AuthTokens.Where(t => t.ProductionSetId == setId).Select(t => t.Id).ToListAsync());

        // Posted with a token, Revoke closes only that token.
        await browser.Follow(await browser.Submit(details, "/Credential/ProductionSet/RevokeProductionToken/", ("token", tokens[0])));
        // Running the revoked token is refused with an alert.
        var revoked = await browser.Follow(await browser.Post(details, $"/Credential/ProductionSet/RunProductionToken/{setId}", ("token", tokens[0]), ("agentId", "agent-x")));
        Assert.Contains("role=\"alert\"", revoked);
        // A valid token on an agent that is not connected is refused too.
        Assert.Contains("role=\"alert\"", await browser.Follow(await browser.Post(details, $"/Credential/ProductionSet/RunProductionToken/{setId}", ("token", tokens[1]), ("agentId", "agent-x"))));

        // Deleting the closed tokens leaves the valid ones; revoking all closes them.
        await browser.Follow(await browser.Submit(details, "/Credential/ProductionSet/DeleteProductionToken/"));
        // Posted with no token, Delete removes the closed tokens. Only one was revoked, so 2
        // remain.
        Assert.Equal(2, await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().AuthTokens.CountAsync(t => t.ProductionSetId == setId)));
        // Posted with no token, Revoke closes every token of the set.
        await browser.Follow(await browser.Submit(details, "/Credential/ProductionSet/RevokeProductionToken/"));
        Assert.True(await Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().AuthTokens.Where(t => t.ProductionSetId == setId).AllAsync(t => t.State == ProductionTokenState.Revoked)));
    }
}
