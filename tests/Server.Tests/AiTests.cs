/*
 * Tests the Prompt page that generates a fragment template through the language model. AiServer is
 * the shared fixture: it picks one free loopback port, writes it into the AI settings given to the
 * server factory, and starts or stops a chat server on that same port on demand. A test can
 * therefore take the model away between loading the page and posting to it. Each test signs in,
 * gets the antiforgery token and the first team, then posts a prompt and checks the redirect, the
 * page text or the refusal.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Server.Data;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The server with AI on (Ollama provider) and its workspace (003's ai/ folder), pointed at the
/// language-model stand-in of stubs/OllamaServer on a loopback port of its own.
/// </summary>
public class AiServer : ServerFactory
{
    /// <summary>
    /// The port is chosen once and passed to the private constructor, so the settings and Endpoint
    /// use the same value.
    /// </summary>
    public AiServer() : this(FreePort()) { }

    private AiServer(int port) : base(new Dictionary<string, string?>
    {
        ["AI:Enabled"] = "true",
        ["AI:Provider"] = "Ollama",
        ["AI:Ollama:Endpoint"] = $"http://127.0.0.1:{port}",
        ["AI:Ollama:Model"] = "stand-in",
        ["AI:TimeoutSeconds"] = "10",
        ["AI:WorkspacePath"] = Path.Combine(LdapServer.RepositoryRoot(), "Mitevan.CredentialProvisioning.Server", "ai"),
    })
    {
        Endpoint = $"http://127.0.0.1:{port}";
    }

    public string Endpoint { get; }

    public WebApplication? LanguageModel { get; private set; }

    public async Task StartLanguageModel()
    {
        // A second start keeps the running server. StopLanguageModel clears the property, so a
        // later start creates a new one.
        if (LanguageModel != null)
            return;
        LanguageModel = OllamaServer.ChatServer.Create(["--urls", Endpoint]);
        await LanguageModel.StartAsync();
    }

    public async Task StopLanguageModel()
    {
        if (LanguageModel != null)
            await LanguageModel.DisposeAsync();
        LanguageModel = null;
    }

    private static int FreePort()
    {
        // Port 0 makes the OS pick a free port, and the probe is stopped at once to leave that
        // port for the chat server.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    protected override void Dispose(bool disposing)
    {
        // The chat server is stopped before the base factory is disposed, blocking on the task
        // because Dispose is synchronous.
        StopLanguageModel().GetAwaiter().GetResult();
        base.Dispose(disposing);
    }
}

/// <summary>
/// S5 (AI): the Prompt page generates a fragment template through the chat client; AI off or its
/// server down.
/// </summary>
public class AiTests(AiServer server) : IClassFixture<AiServer>
{
    private async Task<(HttpClient Browser, string Token, Guid Team, string Page)> OpenPromptPage(ServerFactory factory, string fragmentType)
    {
        var browser = factory.CreateBrowser();
        await ServerFactory.SignIn(browser, ServerFactory.AdminUser, ServerFactory.AdminPassword);
        var page = await browser.GetStringAsync($"/CredentialTemplate/CredentialFragmentTemplate/Prompt?fragmentType={fragmentType}");
        // The form's hidden antiforgery token is cut out of the HTML so the POST below can send it
        // back.
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        using var scope = factory.Services.CreateScope();
        // The first team in the database is sent as the owner of the generated template.
        var team = await scope.ServiceProvider.GetRequiredService<CredentialProvisioningContext>().Teams.Select(t => t.Id).FirstAsync();
        return (browser, token, team, page);
    }

    private static Task<HttpResponseMessage> PostPrompt(HttpClient browser, string token, Guid team, string fragmentType, string prompt) =>
        browser.PostAsync($"/CredentialTemplate/CredentialFragmentTemplate/Prompt?fragmentType={fragmentType}", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["prompt"] = prompt,
            ["owner"] = team.ToString(),
            ["__RequestVerificationToken"] = token,
        }));

    [Fact]
    public async Task Prompt_generates_a_print_template_from_the_language_model()
    {
        await server.StartLanguageModel();
        var (browser, token, team, page) = await OpenPromptPage(server, "Print");
        Assert.Contains("Employee badge", page);

        var response = await PostPrompt(browser, token, team, "Print", "An employee badge with FirstName, LastName and the Photo.");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // A successful generation redirects to the new template's Edit page, and the id is taken
        // from the Location header.
        var id = Guid.Parse(Regex.Match(response.Headers.Location!.OriginalString, "/CredentialTemplate/CredentialFragmentTemplate/Edit/([0-9a-f-]+)").Groups[1].Value);
        using var scope = server.Services.CreateScope();
        var template = await scope.ServiceProvider.GetRequiredService<CredentialProvisioningContext>().CredentialFragmentTemplates.SingleAsync(t => t.Id == id);
        // The stored content must name exactly FirstName and LastName, in that order.
        Assert.Equal(["FirstName", "LastName"], Regex.Matches(template.SerializedContent!, "\"name\": \"(\\w+)\"").Select(m => m.Groups[1].Value));
    }

    [Fact]
    public async Task Prompt_with_the_language_model_down_says_the_template_could_not_be_generated()
    {
        await server.StartLanguageModel();
        var (browser, token, team, _) = await OpenPromptPage(server, "RFID");
        // The page is loaded while the model runs and the model is stopped afterwards, so only the
        // POST meets a server that is down.
        await server.StopLanguageModel();

        var response = await PostPrompt(browser, token, team, "RFID", "Read the card serial number and write EmployeeId.");

        // The failure is shown on the page with status 200, not as a redirect.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("The template could not be generated.", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Prompt_with_AI_off_is_refused()
    {
        // A plain ServerFactory has AI off. It is a separate server, disposed at the end of this
        // test.
        using var factory = new ServerFactory();
        var browser = factory.CreateBrowser();
        await ServerFactory.SignIn(browser, ServerFactory.AdminUser, ServerFactory.AdminPassword);

        var response = await browser.GetAsync("/CredentialTemplate/CredentialFragmentTemplate/Prompt?fragmentType=Print");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.StartsWith("/Identity/Account/AccessDenied", response.Headers.Location!.PathAndQuery);
    }
}
