/*
 * Provides CRUD for credential data field links, plus listing the links for a given field ID.
 */
using System;
using System.Collections.Generic;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialDataFieldLinkService : ICrudService<CredentialDataFieldLink>
{
    IEnumerable<CredentialDataFieldLink> GetAll(Guid fieldId);
}
