namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public enum ProductionAgentStateKind
{
    /// <summary>
    /// Enum values are sent as camel-case names, so renaming a member changes the wire format.
    /// </summary>
    Idle,
    Running,
    Paused,

    // An agent connected and waiting for production.
    Ready = Idle
}
