namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Represents an object that may be created, updated or deleted from <see cref="MitevanProvisioningWorker" />.
/// </summary>
public interface IOwnedCrudObject : ICrudObject
{
    /// <summary>
    ///     Unique identifier of the owner of this instance.
    /// </summary>
    public Guid OwnerId { get; set; }

    /// <summary>
    ///     Owner.
    /// </summary>
    public Team? Owner { get; set; }
}
