namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Represents an object that may be created, updated or deleted from <see cref="MitevanProvisioningWorker" />.
/// </summary>
public interface ICrudObject<T> : ICloneable
{
    /// <summary>
    ///     Unique identifier of the object.
    /// </summary>
    public T Id { get; set; }

    /// <summary>
    ///     Last update of the current object.
    /// </summary>
    public DateTime LastUpdate { get; set; }
}

/// <summary>
///     Represents a create, read, update and delete object identified by a <see cref="Guid" />.
/// </summary>
public interface ICrudObject : ICrudObject<Guid>
{
}
