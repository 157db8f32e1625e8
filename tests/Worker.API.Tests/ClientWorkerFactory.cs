/*
 * Builds, from the shared worker API, a worker that needs no connection setup and whose Produce
 * runs one biometric capture for a fragment template and queue. It then runs the optional callback
 * and turns the capture's boolean result into Success or Error.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker.API;

namespace Worker.API.Tests;

/// <summary>
/// A client's worker factory, as the operator client builds its biometric worker on 011.
/// </summary>
public class ClientWorkerFactory : WorkerFactory
{
    public override Mitevan.CredentialProvisioning.Worker.API.Worker CreateWorker(string address, string? authToken, SslConnectionConfig? sslConfig, ProxyConnectionConfig? proxyConfig, FragmentDescription fragmentDescription)
    {
        return new ClientBiometricWorker(CreateWorkerAPI(address, authToken, sslConfig, proxyConfig, fragmentDescription.Type));
    }
}

public class ClientBiometricWorker : Mitevan.CredentialProvisioning.Worker.API.Worker
{
    public ClientBiometricWorker(IWorkerAPI api) : base(api)
    {
    }

    public override Task Connect() => Task.CompletedTask;

    public override Task Disconnect() => Task.CompletedTask;

    public override async Task<ProvisioningState> Produce(string fragmentTemplateId, string queueId, CancellationTokenSource cancel, bool isLatest = true, Func<Task>? onBeforeCompletion = null)
    {
        // The cast requires the API built by CreateWorkerAPI to implement IBiometricWorkerAPI;
        // otherwise it throws InvalidCastException before any callback runs.
        var success = await ((IBiometricWorkerAPI)API).Capture(fragmentTemplateId, queueId);
        // The callback runs after every completed capture, successful or not, and before the state
        // is returned.
        if (onBeforeCompletion != null)
            await onBeforeCompletion();
        return success ? ProvisioningState.Success : ProvisioningState.Error;
    }
}
