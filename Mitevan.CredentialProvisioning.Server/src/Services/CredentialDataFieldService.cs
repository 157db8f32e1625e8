/*
 * Reads credential data fields and renames the field names that links refer to. A field can be
 * loaded alone, or with its links and each link's conversions. A rename walks the template's
 * reference data providers, updates each matching link and saves all changes in one call.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Provides data operations for <see cref="CredentialDataField"/>.
/// </summary>
/// <param name="logger">Service logger.</param>
/// <param name="dbContext">Database context used to make transactions.</param>
public class CredentialDataFieldService(
    ILogger<CredentialDataFieldService> logger,
    CredentialProvisioningContext dbContext) :
    CrudService<CredentialDataField>(logger, dbContext.CredentialDataFields, dbContext),
    ICredentialDataFieldService
{
    /// <inheritdoc />
     public async Task<CredentialDataField?> Get(Guid fieldId, bool withLinks = false)
    {
        var query = _dbContext.CredentialDataFields.AsQueryable();
        if (withLinks)
        {
            // Links and conversions are loaded only on request, so the default lookup fetches just
            // the field row.
            query = query.Include(f => f.FieldLinks).ThenInclude(l => l.DataConversions);
        }

        // Null when no field has this id.
        return await query.FirstOrDefaultAsync(u => u.Id == fieldId);
    }

    /// <inheritdoc />
    public IEnumerable<CredentialDataField> GetAll(Guid credtplId)
    {
        // Deferred query that runs when enumerated.
        return _dbSet.Where(c => c.CredentialTemplateId == credtplId);
    }

    /// <inheritdoc />
    public async Task UpdateFieldNameReference(Guid credtplId, string currentField, string newField)
    {
        // Only reference-type providers of this template are kept; OfType drops all other provider
        // kinds.
        var providerIds = await _dbContext.CredentialDataProviders.
        Where(c => c.CredentialTemplateId == credtplId).
        OfType<CredentialReferenceDataProvider>().Select(c => c.Id).ToListAsync();

        foreach (var pid in providerIds)
        {
            // For example, a rename from FirstName to GivenName picks this provider's links whose
            // FieldName is FirstName.
            var list = await _dbContext.CredentialDataFieldLinks.Where(f =>
            f.DataProviderId != null && f.DataProviderId == pid && f.FieldName == currentField).ToListAsync();

            foreach (var link in list)
            {
                link.FieldName = newField;

                _dbContext.Update(link);
            }
        }

        // One save commits all renames together; if no link matched, nothing is written.
        await _dbContext.SaveChangesAsync();
    }
}
