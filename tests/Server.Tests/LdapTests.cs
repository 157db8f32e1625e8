/*
 * Runs the server with sign-in going through its LDAP backend and checks, against a directory
 * server managed by a shell script, that directory users get the roles their groups map to and
 * that the LDAP data provider reads and writes entry attributes. LdapServer passes the backend
 * settings up to ProvidersServer, then runs the script before any test of the class, because xUnit
 * builds one shared instance of a class fixture. LdapTests inherits the template and credential
 * helpers of ProvisioningTests, so its provider test builds fields, links them to a provider and
 * reads back the values provisioning stored.
 */
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The server signing in through the LDAP backend against the slapd of tests/ldap (started here
/// when it is not running), whose directory is loaded afresh from tests/ldap/directory.ldif.
/// </summary>
public class LdapServer : ProvidersServer
{
    /// <summary>
    /// Host and Port are also used by the provider test and by its own direct connection, so the
    /// server's settings and the test's LDAP calls reach the same directory.
    /// </summary>
    public const string Host = "127.0.0.1";
    public const int Port = 3389;
    /// <summary>
    /// Bind name and password that the data provider test passes as CredentialUser and
    /// CredentialPassword.
    /// </summary>
    public const string Manager = "cn=admin,dc=example,dc=org";
    public const string ManagerPassword = "secret";

    /// <summary>
    /// The upload folder made here goes to the ProvidersServer constructor, which sets it as
    /// Upload:Path and deletes it on disposal; the role mapping ties the Administrator and
    /// TemplateManager roles to two directory groups.
    /// </summary>
    public LdapServer() : base(Directory.CreateTempSubdirectory("credprov-upload").FullName, new()
    {
        ["User:AuthenticationBackend"] = "LDAP",
        ["AuthenticationBackend:Ldap:Server"] = Host,
        ["AuthenticationBackend:Ldap:Port"] = Port.ToString(),
        ["AuthenticationBackend:Ldap:SearchBases:0"] = "ou=people,dc=example,dc=org",
        // The sign-in form asks for an e-mail address: users are found by uid or mail.
        ["AuthenticationBackend:Ldap:Mapping:UserFilter"] = "(&(objectClass=inetOrgPerson)(|(uid={0})(mail={0})))",
        ["AuthenticationBackend:RoleMapping:Administrator"] = "credprov-admins",
        ["AuthenticationBackend:RoleMapping:TemplateManager"] = "credprov-templates",
    })
    {
        // The script is found from the repository root, so the path does not depend on the output
        // folder; start runs before load so that load has a running server, and load gives every
        // run the same entries, including the attribute the provider test writes.
        var script = Path.Combine(RepositoryRoot(), "tests", "ldap", "slapd.sh");
        Run(script, "start");
        Run(script, "load");
    }

    /// <summary>
    /// Walks up from the test binaries' folder until a folder holds the solution file; if none
    /// does, Parent ends up null and the loop throws a NullReferenceException.
    /// </summary>
    public static string RepositoryRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Mitevan.CredentialProvisioning.sln")))
            dir = dir.Parent!;
        return dir.FullName;
    }

    private static void Run(string script, string command)
    {
        using var process = Process.Start(new ProcessStartInfo("bash", [script, command]) { RedirectStandardError = true })!;
        // Standard error is read to the end before WaitForExit, so a script that fills the pipe
        // cannot block while the test waits for it to exit.
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // A non-zero exit fails the fixture's constructor, so every test in the class fails with
        // the script's standard error as the message.
        Assert.True(process.ExitCode == 0, $"slapd.sh {command}: {error}");
    }
}

/// <summary>
/// S14: directory users sign in with the roles their groups map to; the LDAP data provider.
/// </summary>
public class LdapTests(LdapServer server) : ProvisioningTests(server), IClassFixture<LdapServer>
{
    /// <summary>
    /// Returns the raw response, so tests can check both a success and a refusal.
    /// </summary>
    private static async Task<HttpResponseMessage> Authenticate(HttpClient client, string user, string password) =>
        await client.PostAsJsonAsync("/api/User/Authenticate", new { userName = user, password });

    [Fact]
    public async Task Directory_user_signs_in_through_the_form_with_the_role_of_its_group()
    {
        var browser = Server.CreateBrowser();

        // The form is given the mail address; the UserFilter finds the entry through its mail
        // attribute.
        var signIn = await ServerFactory.SignIn(browser, "alice@example.org", "alice-pass");

        // A redirect means the form accepted the credentials; the home page then shows the
        // signed-in user name.
        Assert.Equal(HttpStatusCode.Redirect, signIn.StatusCode);
        Assert.Contains("</i> alice</span>", await browser.GetStringAsync("/"));
        await Scoped(async sp =>
        {
            var users = sp.GetRequiredService<UserManager<ApplicationUser>>();
            // The local user is found by the id 10001, so sign-in stored the directory user under
            // that id; Assert.Equal on the role list also checks there is exactly one role.
            var alice = await users.FindByIdAsync("10001");
            Assert.Equal(["Administrator"], await users.GetRolesAsync(alice!));
        });
    }

    [Fact]
    public async Task Directory_user_authenticates_through_the_api_with_the_role_of_its_group()
    {
        var response = await Authenticate(Server.CreateClient(), "bob", "bob-pass");

        response.EnsureSuccessStatusCode();
        // The token is only read, not validated, since the test checks just its claims.
        var token = new JwtSecurityTokenHandler().ReadJwtToken((await response.Content.ReadFromJsonAsync<AuthenticationToken>())!.TokenValue);
        Assert.Equal("10002", token.Claims.Single(c => c.Type == ClaimTypes.NameIdentifier).Value);
        Assert.Equal(["TemplateManager"], token.Claims.Where(c => c.Type == ClaimTypes.Role).Select(c => c.Value));
    }

    [Fact]
    public async Task Wrong_password_or_unknown_user_is_refused()
    {
        var client = Server.CreateClient();
        // A known user with another user's password and an unknown user are both answered with
        // 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Authenticate(client, "bob", "alice-pass")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Authenticate(client, "nobody", "nobody-pass")).StatusCode);

        var browser = Server.CreateBrowser();
        var signIn = await ServerFactory.SignIn(browser, "carol@example.org", "wrong");
        // A refused form answers 200, the form shown again, rather than a redirect, and the
        // browser stays signed out, so the home page redirects.
        Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("/")).StatusCode);
    }

    [Fact]
    public async Task Ldap_provider_reads_attributes_into_fields_and_writes_back()
    {
        // The Login default fills %{PARAM0} in the provider's Filter, so the search looks for that
        // uid under the people base.
        var login = Field("Login", "bob");
        var mail = Field("Mail");
        var employee = Field("Employee");
        var room = Field("Room", "B-204");
        // The provider binds as the manager, reads mail and employeeNumber into their linked
        // fields and writes the Room field's value to roomNumber.
        var provider = Provider(new LdapDataProvider
        {
            Server = LdapServer.Host,
            Port = LdapServer.Port,
            CredentialUser = LdapServer.Manager,
            CredentialPassword = LdapServer.ManagerPassword,
            DistinguishedName = "ou=people,dc=example,dc=org",
            Filter = "(uid=%{PARAM0})",
            Parameters = 1,
            ReadAttributes = ["mail", "employeeNumber"],
            WriteAttributes = ["roomNumber"],
            AlwaysRecord = 0,
        });
        Link(provider, "PARAM0", login);
        Link(provider, "mail", mail);
        Link(provider, "employeeNumber", employee);
        Link(provider, "roomNumber", room);

        var values = await Provision([login, mail, employee, room], provider);

        Assert.Equal(("bob@example.org", "1002"), (values["Mail"], values["Employee"]));
        // The write is checked over a separate anonymous LDAP version 3 connection, with a
        // base-scope search on the entry itself.
        using var connection = new LdapConnection(new LdapDirectoryIdentifier(LdapServer.Host, LdapServer.Port)) { AuthType = AuthType.Anonymous };
        connection.SessionOptions.ProtocolVersion = 3;
        var entry = ((SearchResponse)connection.SendRequest(new SearchRequest("uid=bob,ou=people,dc=example,dc=org", "(objectClass=*)", SearchScope.Base, "roomNumber"))).Entries[0];
        // Entries[0] takes the one entry the base search returns, whose roomNumber must now hold
        // the Room default.
        Assert.Equal("B-204", entry.Attributes["roomNumber"][0]);
    }
}
