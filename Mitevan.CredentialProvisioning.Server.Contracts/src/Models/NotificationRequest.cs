/*
 * Subscription request naming a target type and the production-record action it concerns.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class NotificationRequest
{
    public string TargetType { get; set; }

    public ProductionRecordAction Action { get; set; }
}
