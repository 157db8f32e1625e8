using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels;

/// <summary>
/// Define the production set notification channels.
/// </summary>
public enum ProductionSetNotificationChannel
{
    /// <summary>
    /// Numeric values are explicit so stored or serialized channels keep their meaning if members
    /// are reordered.
    /// </summary>
    Email = 0,
    Rest = 1
}
