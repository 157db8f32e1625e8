using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace Server.Tests;

/// <summary>
/// Starts the server in-process through its own Program against a database of its own on the
/// local PostgreSQL (created by the start, dropped on dispose), so every run begins on a fresh
/// database. The PostgreSQL server is the one of 003's db-setup.sh; CREDPROV_TEST_PG overrides its
/// connection string (without a database name). Settings may be overridden by "Section:Key" names.
/// </summary>
public class ServerFactory : WebApplicationFactory<Program>
{
    public const string AdminUser = "demo@vendor.example";
    public const string AdminPassword = "P@ssword1";

    private static readonly string ServerConnection =
        Environment.GetEnvironmentVariable("CREDPROV_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=credprov;Password=credprov";

    private readonly IDictionary<string, string?> _settings;

    public ServerFactory(IDictionary<string, string?>? settings = null)
    {
        _settings = settings ?? new Dictionary<string, string?>();
        DatabaseName = "credprov_test_" + Guid.NewGuid().ToString("N");
        ConnectionString = ServerConnection + ";Database=" + DatabaseName;
    }

    public string DatabaseName { get; }

    public string ConnectionString { get; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:CredentialProvisioning", ConnectionString);
        foreach (var setting in _settings)
        {
            builder.UseSetting(setting.Key, setting.Value);
        }
    }

    /// <summary>
    /// A client keeping cookies, not following redirects.
    /// </summary>
    public HttpClient CreateBrowser() =>
        CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });

    /// <summary>
    /// Signs in through the account page's form; returns the response to the form's post.
    /// </summary>
    public static async Task<HttpResponseMessage> SignIn(HttpClient browser, string user, string password)
    {
        var page = await browser.GetStringAsync("/Identity/Account/Login");
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await browser.PostAsync("/Identity/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["Input.Email"] = user,
            ["Input.Password"] = password,
            ["__RequestVerificationToken"] = token,
        }));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            NpgsqlConnection.ClearAllPools();
            // The drop is tidying only: when the server's own background work still holds the
            // database, it is tried again, then left for the next cluster reset.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    using var connection = new NpgsqlConnection(ServerConnection + ";Database=postgres");
                    connection.Open();
                    using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{DatabaseName}\" WITH (FORCE)", connection);
                    command.ExecuteNonQuery();
                    return;
                }
                catch (PostgresException) when (attempt < 3)
                {
                    Thread.Sleep(1000);
                }
                catch (PostgresException)
                {
                    return;
                }
            }
        }
    }
}
