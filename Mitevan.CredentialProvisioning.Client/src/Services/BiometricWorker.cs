/*
 * Adapts a biometric capture API to the generic worker contract: connecting and disconnecting do
 * nothing, and producing means one capture call mapped to a provisioning state.
 */
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker.API;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System.Threading;

namespace Mitevan.CredentialProvisioning.Client.Services
{
    public class BiometricWorker : Worker.API.Worker
    {
        protected readonly ILogger _logger;

        public BiometricWorker(ILogger logger, IWorkerAPI api) : base(api)
        {
            _logger = logger;
        }

        public override Task Connect() => Task.CompletedTask;
        public override Task Disconnect() => Task.CompletedTask;

        /// <summary>
        /// fragmentTemplateId and itemId are forwarded to Capture, and true maps to Success while
        /// false maps to Error. When the API is not an IBiometricWorkerAPI, the error is logged and
        /// Error is returned; onBeforeCompletion still runs in both cases before returning.
        /// </summary>
        public override async Task<ProvisioningState> Produce(string fragmentTemplateId, string itemId, CancellationTokenSource cancel, bool isLatest = true, Func<Task>? onBeforeCompletion = null)
        {
            ProvisioningState? state = null;
            if (API is IBiometricWorkerAPI bioapi)
            {
                var success = await bioapi.Capture(fragmentTemplateId, itemId);
                state = success ? ProvisioningState.Success : ProvisioningState.Error;
            }
            else
            {
                _logger.LogError("API instance doesn't match IBiometricWorkerAPI");
            }
            if (onBeforeCompletion != null)
            {
                await onBeforeCompletion();
            }
            return state ?? ProvisioningState.Error;
        }

        public const int MAX_TIMEOUT = 240000;
    }
}
