/*
 * Extends Guid-keyed CRUD for owned objects with a listing of all objects for a user ID.
 */
using System.Collections.Generic;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface IOwnedCrudService<T> : ICrudService<T> where T : IOwnedCrudObject
{
    IEnumerable<T> GetAll(string userId);
}
