namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Defines the provisioning state of a <see cref="ProductionRecord" />.
/// </summary>
public enum ProvisioningState
{
    /// <summary>
    ///     The record is pending.
    /// </summary>
    Default,

    /// <summary>
    ///     The provisioning is completed.
    /// </summary>
    Completed,

    /// <summary>
    ///     The provisioning has failed.
    /// </summary>
    Failed,

    /// <summary>
    ///     The production was disabled.
    /// </summary>
    Disabled
}
