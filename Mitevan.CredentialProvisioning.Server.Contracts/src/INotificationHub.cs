/*
 * Hub methods a notification client calls to subscribe to or unsubscribe from production-record
 * notifications.
 */
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Mitevan.CredentialProvisioning.Server.Contracts;

public interface INotificationHub
{
    Task RegisterForProductionRecords(NotificationRequest request);

    Task UnRegisterForProductionRecords(NotificationRequest request);
}
