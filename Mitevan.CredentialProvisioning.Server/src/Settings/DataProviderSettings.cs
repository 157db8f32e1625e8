namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "DataProvider" section.
/// </summary>
public class DataProviderSettings
{
    /// <summary>
    /// Sensitive data providers (those running outside code or reading outside data) may be created.
    /// </summary>
    public bool AllowSensitive { get; set; }
}
