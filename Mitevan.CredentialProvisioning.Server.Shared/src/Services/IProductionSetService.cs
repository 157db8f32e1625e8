/*
 * Provides owned CRUD for production sets, with optional eager loading, cloning, adding and
 * removing member credentials, and looking up a next credential ID. It also supplies the figures
 * behind progress views: completed and failed counts for several sets at once, per-state counts,
 * locked, initialized and reviewed counts, and a chart series with a requested point count.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface IProductionSetService : IOwnedCrudService<ProductionSet>
{
    Task<ProductionSet> Get(Guid prodsetId, bool withCredentials, bool withProdTokens, bool withOwner);

    Task<Guid?> Clone(Guid prodsetId);

    Task<Guid?> GetNextCredentialId(Guid prodsetId, Guid? credId, bool included);
    Task AddCredential(Guid prodsetId, Guid credId);
    Task DeleteCredential(Guid prodsetId, Guid credId);

    Task<IDictionary<Guid, ProductionSetCounts>> GetCredentialCounts(IEnumerable<Guid> prodsetIds);

    Task<IDictionary<ProvisioningState, int>> GetStateCounts(Guid prodsetId);

    Task<(int locked, int initialized, int reviewed)> GetFlagCounts(Guid prodsetId);

    /// <summary>
    /// Success/failure series for the progress chart.
    /// </summary>
    Task<ProductionSetProgressSeries> GetProgressSeries(Guid prodsetId, int pointCount);
}
