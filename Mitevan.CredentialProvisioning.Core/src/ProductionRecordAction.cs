namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Actions that generate a production record.
/// </summary>
public enum ProductionRecordAction
{
    /// <summary>
    ///     Trace a <see cref="project" /> creation.
    /// </summary>
    Create,

    /// <summary>
    ///     Trace a <see cref="project" /> update.
    /// </summary>
    Update,

    /// <summary>
    ///     Trace a <see cref="project" /> deletion.
    /// </summary>
    Delete,

    /// <summary>
    ///     Trace a <see cref="Credential" /> production.
    /// </summary>
    Produce,

    /// <summary>
    ///     Trace a <see cref="Credential" /> reprint.
    /// </summary>
    Reprint,

    // The names below are the same actions as the server names them.
    Created = Create,
    Credential = Create,
    Updated = Update,
    StateChanged = Produce
}
