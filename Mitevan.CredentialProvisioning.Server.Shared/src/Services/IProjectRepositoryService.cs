/*
 * Lists project metadata with an optional filter and fetches one project package by ID, which may
 * return null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface IProjectRepositoryService
{
    Task<IEnumerable<ProjectMetadata>> GetAll(string? filter = null);

    Task<ProjectPackage?> Get(string projectId);
}
