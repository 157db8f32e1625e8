/*
 * Stores production tokens in the AuthTokens set through the shared CRUD base. On create, each
 * token gets a new GUID string as its id, overwriting any id the caller set. Tokens can be listed
 * for every production set or for one set.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class ProductionTokenService(ILogger<ProductionTokenService> logger, IOptions<ProductionTokenSettings> tokenSettings, CredentialProvisioningContext dbContext)
: CrudService<ProductionToken, string>(logger, dbContext.AuthTokens, dbContext), IProductionTokenService
{
    private readonly IOptions<ProductionTokenSettings> _tokenSettings = tokenSettings;

    public override async Task<string> Create(ProductionToken token)
    {
        token.Id = GenerateTokenCode();

        return await base.Create(token);
    }

    private static string GenerateTokenCode()
    {
        return Guid.NewGuid().ToString();
    }

    public IEnumerable<ProductionToken> GetAll(Guid? prodsetId)
    {
        // Because the set is typed as IEnumerable, the Where below runs in memory over the
        // enumerated tokens.
        IEnumerable<ProductionToken> lst = this._dbSet;
        // A null or Guid.Empty id returns every token unfiltered.
        if (prodsetId is not null && prodsetId != Guid.Empty)
            lst = lst.Where(t => t.ProductionSetId == prodsetId.Value);
        return lst;
    }
}
