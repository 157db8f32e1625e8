namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

/// <summary>
/// Major event pushed to the notification hub's clients.
/// </summary>
public class NotificationMessage
{
    public string Title { get; set; }

    public string? Subtitle { get; set; }

    public string? Message { get; set; }

    /// <summary>
    /// "info", "success" or "warning".
    /// </summary>
    public string Level { get; set; }
}
