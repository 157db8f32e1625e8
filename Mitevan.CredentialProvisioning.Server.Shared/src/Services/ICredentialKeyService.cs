/*
 * Provides owned CRUD for credential keys, with a per-user listing that can be narrowed by scope,
 * update time and associated data values, plus cloning that may yield no ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialKeyService : IOwnedCrudService<CredentialKey>
{
    IEnumerable<CredentialKey> GetAll(string userId, CredentialKeyScope? scope = null, DateTime? updatedAfter = null,
                                      IEnumerable<CredentialDataValue>? data = null);

    Task<Guid?> Clone(Guid keyId);
}
