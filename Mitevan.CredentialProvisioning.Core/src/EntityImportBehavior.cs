namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Specifies how the entity import service handle existing entities.
/// </summary>
public enum EntityImportBehavior
{
    /// <summary>
    ///     Indicates to always use a copy of the entity.
    /// </summary>
    AlwaysCopy,

    /// <summary>
    ///     Indicates to copy the entity only if it exists in the destination system.
    /// </summary>
    CopyIfExisting,

    /// <summary>
    ///     Indicates to use the existing instance of the imported entity in the destination system.
    /// </summary>
    SkipIfExisting,

    /// <summary>
    ///     Indicates to override the existing instance of the imported entity in the destination system.
    /// </summary>
    OverrideIfExisting,

    /// <summary>
    ///     Indicates to override the existing instance of the imported entity in the destination system only if it is older.
    ///     Copy for non existing instance.
    /// </summary>
    OverrideIfNewer,
    /// <summary>
    /// Indicates that the entity is not imported at all.
    /// </summary>
    Skip
}
