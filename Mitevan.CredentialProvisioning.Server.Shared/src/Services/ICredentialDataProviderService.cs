/*
 * Provides CRUD for credential data providers, with optional field-link loading, listing by
 * credential template, and triggering the providers for one credential with a trigger kind and an
 * optional parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialDataProviderService : ICrudService<CredentialDataProvider>
{
    Task<CredentialDataProvider> Get(Guid providerId, bool withFieldLinks = false);
    IEnumerable<CredentialDataProvider> GetAll(Guid credtplId);
    Task Trigger(Guid credId, DataProviderExecutionTrigger trigger, string? triggerParameter = null);
}
