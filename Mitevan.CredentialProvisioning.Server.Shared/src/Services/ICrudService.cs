using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

/// <summary>
/// T2 is the id type of the object.
/// </summary>
public interface ICrudService<T1, T2> where T1 : ICrudObject<T2>
{
    Task<T2> Create(T1 obj);

    Task Update(T1 obj);

    Task<T1> Get(T2 objId);

    Task Delete(T2 objId);
}

/// <summary>
/// Create, read, update and delete of objects identified by a <see cref="System.Guid" />.
/// </summary>
public interface ICrudService<T> : ICrudService<T, Guid> where T : ICrudObject
{
}
