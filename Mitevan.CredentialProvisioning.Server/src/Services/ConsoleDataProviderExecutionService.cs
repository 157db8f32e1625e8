/*
 * Runs a configured console application for a credential and stores its result in two extra data
 * fields, Output and ReturnCode. Execute first syncs and fills the parameters. It then starts the
 * process without a shell, captures its standard output and waits for the exit code, which it logs
 * before deciding whether to fail.
 */
using System.Diagnostics;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Runs the application with its arguments (%{PARAMn} filled from the credential) and gives its
/// standard output and return code. A non-zero return code fails the provider unless
/// HandleReturnCode is set, as HandleHttpCode does for a REST provider. A dry run starts nothing.
/// </summary>
public class ConsoleDataProviderExecutionService(ConsoleDataProvider provider, ICredentialService credService, ILogger logger)
    : CredentialDataProviderExecutionService<ConsoleDataProvider>(provider, credService, logger)
{
    private const string FIELD_OUTPUT = "Output";
    private const string FIELD_RETURN_CODE = "ReturnCode";

    public override async Task<string[]> GetFieldNames()
    {
        // Output and ReturnCode are appended after whatever names the base class gives.
        var fields = new List<string>(await base.GetFieldNames()) { FIELD_OUTPUT, FIELD_RETURN_CODE };
        return fields.ToArray();
    }

    public override CredentialDataProviderTracker CreateTracker() => new ConsoleDataProviderTracker
    {
        DataProvider = _provider,
        DataProviderId = _provider.Id
    };

    public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
    {
        // Any other tracker type is ignored without error.
        if (tracker is not ConsoleDataProviderTracker)
            return;

        SyncParameters(tracker);
        var application = SetParameters(_provider.Application, tracker.Credential);
        var arguments = SetParameters(_provider.Arguments, tracker.Credential) ?? string.Empty;
        // Parameters are still synced and substituted on a dry run or when no application is set;
        // only the process start is skipped.
        if (string.IsNullOrEmpty(application) || runDry)
            return;

        var startInfo = new ProcessStartInfo(application, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
        };
        using var process = Process.Start(startInfo) ?? throw new Exception($"Cannot start `{application}`.");
        // Standard output is read to the end before waiting for exit, so a process that fills the
        // output pipe is not left blocked waiting for a reader.
        var output = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();

        _logger.LogInformation("Application `{0}` returned code {1}.", application, process.ExitCode);
        if (process.ExitCode != 0 && !_provider.HandleReturnCode)
        {
            throw new Exception($"The application returned the error code `{process.ExitCode}`.");
        }

        await SetToCredentialValues(tracker, FIELD_RETURN_CODE, process.ExitCode);
        // Trailing CR and LF are removed, so "42" followed by a line break is stored as "42"; a
        // handled non-zero code is stored just as zero would be.
        await SetToCredentialValues(tracker, FIELD_OUTPUT, output.TrimEnd('\r', '\n'));
    }
}
