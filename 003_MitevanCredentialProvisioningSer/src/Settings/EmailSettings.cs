namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "Email" section.
/// </summary>
public class EmailSettings
{
    /// <summary>
    /// Email notifications of production sets are sent (through the registered email sender).
    /// </summary>
    public bool Enabled { get; set; }
}
