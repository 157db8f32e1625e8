/*
 * Checks the server's startup against a fresh database, its web sign-in and culture switch, and
 * its token API. xUnit creates one Fixture for this class and passes it to every test, so all four
 * tests share one host and one database. None of them may depend on the order the others run in.
 * Web tests use the factory's browser client, which must keep the sign-in between requests. API
 * tests use a plain client and a bearer header.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Xunit;

namespace Server.Tests;

/// <summary>
/// S1 start, S2 web sign-in and culture switch, and the API's token sign-in, on the real start
/// against PostgreSQL.
/// </summary>
public class StartTests : IClassFixture<StartTests.Fixture>
{
    /// <summary>
    /// Empty subclass that serves as the class fixture type. xUnit builds it once and hands the
    /// same instance to each test of this class.
    /// </summary>
    public class Fixture : ServerFactory { }

    private readonly Fixture _server;

    public StartTests(Fixture server)
    {
        _server = server;
    }

    [Fact]
    public async Task FreshDatabaseGetsSchemaAndSeed()
    {
        // The returned client is discarded. The call is made only so the server is started, and
        // the assertions below read what startup left in the database.
        _server.CreateClient();
        using var scope = _server.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<CredentialProvisioningContext>();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();

        // Names are sorted before comparing because the query has no fixed order. The admin check
        // below expects every one of these roles except SystemUser.
        Assert.Equal(["Administrator", "CredentialManager", "SystemUser", "TemplateManager", "User"],
            await context.Roles.Select(r => r.Name!).OrderBy(n => n).ToListAsync());
        var admin = await users.FindByNameAsync(ServerFactory.AdminUser);
        Assert.NotNull(admin);
        Assert.True(await users.CheckPasswordAsync(admin, ServerFactory.AdminPassword));
        Assert.Equal(["Administrator", "CredentialManager", "TemplateManager", "User"], (await users.GetRolesAsync(admin)).Order());
        // SingleAsync also asserts that exactly one team exists, since it throws on zero teams or
        // on more than one.
        var team = await context.Teams.Include(t => t.TeamMembers).SingleAsync();
        Assert.Equal("My Company", team.Name);
        Assert.Equal(("Owner", admin.Id), (team.TeamMembers.Single().Permission, team.TeamMembers.Single().UserId));
        // The OwnerId filter leaves out keys owned by any other team.
        Assert.Equal(["Default 2K3DES", "Default AES128"], await context.Keys.Where(k => k.OwnerId == team.Id).Select(k => k.Name!).OrderBy(n => n).ToListAsync());
    }

    [Fact]
    public async Task HomeRedirectsToSignInThenAdminSignsInAndSwitchesCulture()
    {
        var browser = _server.CreateBrowser();

        // An anonymous request to the root must be answered with a redirect to the login page, not
        // with the page itself.
        var home = await browser.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
        Assert.StartsWith("/Identity/Account/Login", home.Headers.Location!.PathAndQuery);

        // An accepted form sign-in answers with a redirect. A refused one returns the form again
        // with 200, as the wrong-password test shows.
        var signIn = await ServerFactory.SignIn(browser, ServerFactory.AdminUser, ServerFactory.AdminPassword);
        Assert.Equal(HttpStatusCode.Redirect, signIn.StatusCode);
        var page = await browser.GetStringAsync("/");
        Assert.Contains(ServerFactory.AdminUser, page);
        Assert.Contains("<h1>Home</h1>", page);

        // The redirect goes to the given returnUrl. The following load shows the French lang
        // attribute and title, so the chosen culture has to last across requests made by the same
        // browser.
        var culture = await browser.GetAsync("/Culture/Set?culture=fr&returnUrl=/");
        Assert.Equal("/", culture.Headers.Location!.OriginalString);
        page = await browser.GetStringAsync("/");
        Assert.Contains("<html lang=\"fr\">", page);
        Assert.Contains("<h1>Accueil</h1>", page);
    }

    [Fact]
    public async Task WrongPasswordIsRefusedByTheFormAndTheApi()
    {
        var browser = _server.CreateBrowser();
        var signIn = await ServerFactory.SignIn(browser, ServerFactory.AdminUser, "wrong");
        // The form is shown again and no session starts, so the next request to the root still
        // redirects.
        Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("/")).StatusCode);

        var api = await _server.CreateClient().PostAsJsonAsync("api/User/Authenticate",
            new AuthenticateWithUserPwdRequest { UserName = ServerFactory.AdminUser, Password = "wrong" });
        // Only failure is checked here, not a particular status code.
        Assert.False(api.IsSuccessStatusCode);
    }

    [Fact]
    public async Task ApiTokenOpensServerInfo()
    {
        var client = _server.CreateClient();
        // Without a bearer token the API answers 401 instead of redirecting to the login page as
        // the web pages do.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/ServerInfo/GetAttributes")).StatusCode);

        var response = await client.PostAsJsonAsync("api/User/Authenticate",
            new AuthenticateWithUserPwdRequest { UserName = ServerFactory.AdminUser, Password = ServerFactory.AdminPassword });
        response.EnsureSuccessStatusCode();
        var token = await response.Content.ReadFromJsonAsync<AuthenticationToken>();
        Assert.False(string.IsNullOrEmpty(token!.TokenValue));
        // The comparison with UtcNow expects the expiration to be a UTC time in the future.
        Assert.True(token.Expiration > DateTime.UtcNow);

        // The header is set on the client's defaults, so every later request from this client
        // carries the token.
        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token.TokenValue);
        var attributes = await client.GetAsync("api/ServerInfo/GetAttributes");
        Assert.Equal(HttpStatusCode.OK, attributes.StatusCode);
        // Nothing has been added here, so the body must be an empty JSON array.
        Assert.Equal("[]", await attributes.Content.ReadAsStringAsync());
    }
}
