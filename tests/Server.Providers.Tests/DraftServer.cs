using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace Server.Providers.Tests;

// Draft start helper, to be replaced by the issue-3 helper.
public class DraftServer : WebApplicationFactory<Program>
{
    private readonly Dictionary<string, string?> _settings;
    public string ConnectionString { get; }

    public DraftServer(Dictionary<string, string?>? settings = null)
    {
        ConnectionString = $"Host=127.0.0.1;Port=5432;Database=credprov_prov_{Guid.NewGuid():N};Username=credprov;Password=credprov";
        _settings = settings ?? [];
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../003_MitevanCredentialProvisioningSer"));
        builder.UseContentRoot(root);
        builder.UseSetting("ConnectionStrings:CredentialProvisioning", ConnectionString);
        builder.UseSetting("Database:Provider", "PostgreSQL");
        builder.UseSetting("Database:UseMigration", "false");
        foreach (var (k, v) in _settings) builder.UseSetting(k, v);
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        NpgsqlConnection.ClearAllPools();
        var db = new NpgsqlConnectionStringBuilder(ConnectionString).Database;
        await using var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" }.ConnectionString);
        await conn.OpenAsync();
        await using var cmd = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{db}\" WITH (FORCE)", conn);
        await cmd.ExecuteNonQueryAsync();
    }
}
