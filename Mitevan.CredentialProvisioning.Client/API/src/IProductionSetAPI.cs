using Mitevan.CredentialProvisioning.Core.Models;
using Refit;

namespace Mitevan.CredentialProvisioning.API;

/// <summary>Production sets; relative to "{server}/api/ProductionSet".</summary>
[Headers("Authorization: Bearer")]
public interface IProductionSetAPI
{
    /// <summary>The signed-in user's sets, only those in the given state when one is given.</summary>
    [Get("/GetAllFiltered")]
    Task<IEnumerable<ProductionSet>> GetAll(ProvisioningState? filterState);
}
