/*
 * Announces a production set's state change asynchronously, with an optional reason.
 */
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface IProductionSetNotificationService
{
    Task NotifyStateChangeAsync(ProductionSet productionSet, ProvisioningState state, string? stateReason);
}
