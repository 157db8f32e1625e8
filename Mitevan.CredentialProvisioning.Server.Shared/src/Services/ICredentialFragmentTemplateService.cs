/*
 * Provides owned CRUD for fragment templates, adding a per-user listing that can be filtered by
 * fragment type, subtype and tag, and cloning a template to a new ID that may be null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialFragmentTemplateService : IOwnedCrudService<CredentialFragmentTemplate>
{
    IEnumerable<CredentialFragmentTemplate> GetAll(string userId, string? fragmentType = null,
                                                   string? fragmentSubType = null,
                                                   string? tagFilter = null);

    Task<Guid?> Clone(Guid tplId);
}
