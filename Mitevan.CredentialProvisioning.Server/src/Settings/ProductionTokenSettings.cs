namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "ProductionToken" section.
/// </summary>
public class ProductionTokenSettings
{
    /// <summary>
    /// A token in use is kept valid for at least one more hour.
    /// </summary>
    public bool DynamicExpirationDate { get; set; } = true;
}
