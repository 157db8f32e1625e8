using System.Data;
using System.Data.Common;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Runs the provider's SQL (%{PARAMn} filled from the credential, like the other providers'
/// texts) on its connection. A query gives the columns of one row of its result: the tracker's row
/// (each credential takes the next one) or AlwaysRecord. A non-query runs the command and gives no
/// value. OleDb connections work on Windows only.
/// </summary>
public class DatabaseDataProviderExecutionService(DatabaseDataProvider provider, ICredentialService credService, ILogger logger)
    : CredentialDataProviderExecutionService<DatabaseDataProvider>(provider, credService, logger)
{
    public override CredentialDataProviderTracker CreateTracker() => new DatabaseDataProviderTracker
    {
        DataProvider = _provider,
        DataProviderId = _provider.Id,
        Index = _provider.LatestIndex++
    };

    public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
    {
        if (tracker is not DatabaseDataProviderTracker dbTracker)
            return;

        SyncParameters(tracker);
        var sql = SetParameters(_provider.Query, tracker.Credential);
        if (string.IsNullOrEmpty(sql))
        {
            _logger.LogWarning("No query configured, skipping execution.");
            return;
        }

        await using var connection = CreateConnection();
        await connection.OpenAsync();
        await using var command = connection.CreateCommand();
        command.CommandText = sql;

        if (_provider.ExecutionType == DatabaseDataProviderExecutionType.NonQuery)
        {
            // The command changes data: a dry run only checks that the connection opens.
            if (!runDry)
            {
                var count = await command.ExecuteNonQueryAsync();
                _logger.LogInformation("Database command affected {0} row(s).", count);
            }
            return;
        }

        var rowIndex = _provider.AlwaysRecord ?? dbTracker.Index;
        await using var reader = await command.ExecuteReaderAsync();
        ulong current = 0;
        while (await reader.ReadAsync())
        {
            if (current++ < rowIndex)
                continue;

            if (!runDry)
            {
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var value = await reader.IsDBNullAsync(i) ? null : reader.GetValue(i);
                    await SetToCredentialValues(tracker, reader.GetName(i), value);
                }
            }
            return;
        }

        var message = $"The expected row wasn't found (index: {rowIndex}).";
        _logger.LogInformation(message);
        if (_provider.FailIfNoDataRetrieved)
        {
            throw new Exception(message);
        }
    }

    /// <summary>
    /// The query's column names, read from its result schema without running it; a query that
    /// cannot be read that way leaves only the parameters.
    /// </summary>
    public override async Task<string[]> GetFieldNames()
    {
        var list = new List<string>(await base.GetFieldNames());
        if (_provider.ExecutionType == DatabaseDataProviderExecutionType.Query && !string.IsNullOrEmpty(_provider.Query))
        {
            try
            {
                await using var connection = CreateConnection();
                await connection.OpenAsync();
                await using var command = connection.CreateCommand();
                command.CommandText = SetParameters(_provider.Query, null);
                await using var reader = await command.ExecuteReaderAsync(CommandBehavior.SchemaOnly);
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    list.Add(reader.GetName(i));
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Cannot read the query's columns: {0}", ex.Message);
            }
        }
        return [.. list];
    }

    private DbConnection CreateConnection() => _provider.Driver switch
    {
#pragma warning disable CA1416 // OleDb is Windows-only; elsewhere it throws PlatformNotSupportedException.
        DatabaseDataProviderDriver.OleDb => new System.Data.OleDb.OleDbConnection(_provider.ConnectionString),
#pragma warning restore CA1416
        DatabaseDataProviderDriver.SqlServer => new Microsoft.Data.SqlClient.SqlConnection(_provider.ConnectionString),
        DatabaseDataProviderDriver.Sqlite => new Microsoft.Data.Sqlite.SqliteConnection(_provider.ConnectionString),
        DatabaseDataProviderDriver.PostgreSql => new Npgsql.NpgsqlConnection(_provider.ConnectionString),
        _ => throw new NotSupportedException($"Database driver `{_provider.Driver}` is not supported.")
    };
}
