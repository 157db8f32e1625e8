/*
 * Provides owned CRUD for credential templates, plus management of the fragment templates linked
 * to them. Fragment links are added with optional parameters, reordered by a list of link IDs,
 * have their priorities reset, generate missing data fields, or are deleted. Dynamic fragment
 * templates are added and removed, matched for an owner against a credential, and allocated to a
 * credential.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialTemplateService : IOwnedCrudService<CredentialTemplate>
{
    Task<CredentialTemplate> Get(Guid templateId, bool withFragments, bool withDataFields,
                                 bool withDataProviders, bool withFieldLinks, bool withOwner);

    Task AddFragmentTemplate(Guid templateId, Guid fragmentTplId,
                             IEnumerable<CredentialFragmentTemplateParameter>? parameters = null);

    Task<bool> ReorderFragmentTemplates(Guid templateId, IReadOnlyList<Guid> linkIds);
    Task ResetFragmentTemplatePriorities(Guid templateId);
    Task GenerateMissingDataFields(Guid templateId, Guid linkId);

    Task DeleteFragmentTemplate(Guid templateId, Guid linkId);

    IEnumerable<CredentialFragmentTemplate> GetMatchingFragmentTemplates(Guid ownerId, Credential cred,
                                                                         DynamicFragmentTemplate dyn);

    Task AllocateDynamicFragmentTemplates(Guid templateId, Credential cred);

    Task AddDynamicFragmentTemplate(Guid templateId, DynamicFragmentTemplate dyn);

    Task DeleteDynamicFragmentTemplate(Guid templateId, Guid fragmentTplId);
    Task<Guid?> Clone(Guid tplId);
}
