namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Defines <see cref="ProductionToken" /> state.
/// </summary>
public enum ProductionTokenState
{
    /// <summary>
    ///     A <see cref="ProductionToken" /> is valid when it can be used.
    /// </summary>
    Valid = 0,

    /// <summary>
    ///     A <see cref="ProductionToken" /> is revoked when it is not used anymore and marked as invalid for any further use.
    /// </summary>
    Revoked = 1,

    /// <summary>
    ///     A <see cref="ProductionToken" /> is expired when its lifetime is reached.
    /// </summary>
    Expired = 2,

    /// <summary>
    ///     A <see cref="ProductionToken" /> is consumed when it was used up.
    /// </summary>
    Consumed = 3,

    // The names below are the same states as the views name them.
    Active = Valid,
    New = Valid,
    Pending = Valid,
    Canceled = Revoked
}
