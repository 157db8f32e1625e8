/*
 * Provides CRUD for credential data fields, with optional eager loading of links, listing by
 * credential template, and renaming a field reference within one template.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialDataFieldService : ICrudService<CredentialDataField>
{
    Task<CredentialDataField> Get(Guid fieldId, bool withLinks = false);

    IEnumerable<CredentialDataField> GetAll(Guid credtplId);

    Task UpdateFieldNameReference(Guid credtplId, string currentField, string newField);
}
