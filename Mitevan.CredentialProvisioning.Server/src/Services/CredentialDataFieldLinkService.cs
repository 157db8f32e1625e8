/*
 * Reads credential data field links through the shared CRUD base, and both lookups load each
 * link's data conversions in the same query.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Provides data operations for <see cref="CredentialDataFieldLink"/>.
/// </summary>
/// <param name="logger">Service logger.</param>
/// <param name="dbContext">Database context used to make transactions.</param>
public class CredentialDataFieldLinkService(
    ILogger<CredentialDataFieldLinkService> logger,
    CredentialProvisioningContext dbContext) :
    CrudService<CredentialDataFieldLink>(logger, dbContext.CredentialDataFieldLinks, dbContext),
    ICredentialDataFieldLinkService
{
    /// <inheritdoc/>
    public override async Task<CredentialDataFieldLink?> Get(Guid linkId)
    {
        // Returns null when no link has this id; otherwise the link comes back with its
        // conversions loaded.
        return await _dbSet.Include(l => l.DataConversions).FirstOrDefaultAsync(u => u.Id == linkId);
    }

    /// <inheritdoc />
    public IEnumerable<CredentialDataFieldLink> GetAll(Guid fieldId)
    {
        // The query runs only when the result is enumerated, so this context must still be alive
        // at that point.
        return _dbSet.Where(c => c.DataFieldId == fieldId).Include(l => l.DataConversions);
    }
}
