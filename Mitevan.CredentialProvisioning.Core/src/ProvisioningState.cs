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
    Disabled,

    // The names below are the same states as the server, the client and the workers name them.
    // A record waiting for, or in, production (the server accepts a state change only from it).
    Queued = Default,
    Processing = Default,
    NotProduced = Default,
    Pending = Default,
    InProgress = Default,
    Idle = Default,
    Active = Default,
    Running = Default,
    Empty = Default,
    Authorized = Default,

    // A produced record.
    Produced = Completed,
    Received = Completed,
    Success = Completed,

    // A record whose production failed.
    Failure = Failed,
    Error = Failed,

    // A record whose production was stopped.
    Canceled = Disabled,
    Stopped = Disabled
}
