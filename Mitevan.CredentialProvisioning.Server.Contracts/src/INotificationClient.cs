using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Mitevan.CredentialProvisioning.Server.Contracts;

/// <summary>
///     This is the hub client API that the server can call
/// </summary>
public interface INotificationClient
{
    /// <summary>
    ///     Notify about a major event
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    Task ReceiveNotification(NotificationMessage message);

    /// <summary>
    ///     Notify that one or more agents changed their state/context.
    /// </summary>
    Task ReceiveProductionAgentUpdate();
}
