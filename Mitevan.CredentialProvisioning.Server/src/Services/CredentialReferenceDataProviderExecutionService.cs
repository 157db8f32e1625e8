/*
 * Fills a credential's fields from values the same credential already holds. Field names come from
 * the template the provider points at. Execute walks the provider's field links, looks up each
 * named value for the tracker's credential and writes it through the base class unless the run is
 * dry.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Data Provider Execution service for a `Credential Reference` Data Provider.
/// </summary>
public class CredentialReferenceDataProviderExecutionService : CredentialDataProviderExecutionService<CredentialReferenceDataProvider>
{
    protected readonly CredentialProvisioningContext _dbContext;

    public CredentialReferenceDataProviderExecutionService(
        CredentialReferenceDataProvider provider,
        ICredentialService credService,
        ILogger logger,
        CredentialProvisioningContext dbContext) : base(provider, credService, logger)
    {
        _dbContext = dbContext;
    }

    /// <inheritdoc />
    public override Task<string[]> GetFieldNames()
    {
        // Loads the provider's template with its data fields; SingleOrDefault throws if more than
        // one template matches the Id.
        var templ = _dbContext.CredentialTemplates.Where(c => c.Id == _provider.CredentialTemplateId)
                              .Include(c => c.DataFields).SingleOrDefault();
        if (templ != null)
        {
            return Task.FromResult(templ.DataFields.Select(c => c.Name).ToArray());
        }
        else
        {
            // A missing template gives no field names rather than an error.
            return Task.FromResult(Array.Empty<string>());
        }
    }

    /// <inheritdoc />
    public override CredentialDataProviderTracker CreateTracker()
    {
        return new CredentialReferenceDataProviderTracker()
        {
            DataProvider = _provider,
            DataProviderId = _provider.Id,
        };
    }

    /// <inheritdoc />
    public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
    {
        // Trackers of any other type are ignored, so Execute then does nothing.
        if (tracker is CredentialReferenceDataProviderTracker refTracker)
        {
            foreach (var fieldLink in _provider.FieldLinks)
            {
                // Looked up for the tracker's own credential; on a dry run the value is still read
                // but not written.
                var refValue = GetReferencedFieldValue(tracker.CredentialId, fieldLink.FieldName);

                if (!runDry)
                {
                    await SetToCredentialValue(fieldLink, tracker, refValue);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first stored value of this credential whose field has the given name, or null
    /// when there is none; values with no field are filtered out.
    /// </summary>
    private object? GetReferencedFieldValue(Guid credId, string fieldName)
    {
        var refValue = _dbContext.CredentialDataValues
                                 .Where(c => c.CredentialId == credId)
                                 .Include(c => c.DataField)
                                 .Where(c => c.DataField != null && c.DataField.Name == fieldName)
                                 .FirstOrDefault();
        return refValue?.Value;
    }
}
