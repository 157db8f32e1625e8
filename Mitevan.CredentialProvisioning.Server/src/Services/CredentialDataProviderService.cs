/*
 * Finds, runs and deletes the data providers attached to credential templates. Trigger loads a
 * credential with its data and fields. It then selects its template's providers for the given
 * trigger, ordered by priority and optionally filtered by parameter. For each provider it asks the
 * factory for an execution service, finds or creates the tracker for that provider and credential
 * pair, and executes it. All changes are saved once, after the loop. Finally the credential is
 * re-signed through the integrity service when signing is enabled and the credential has data.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class CredentialDataProviderService : CrudService<CredentialDataProvider>, ICredentialDataProviderService
{
    protected readonly ICredentialDataIntegrityService _integrityService;
    protected readonly DataProviderExecutionServiceFactory _factory;

    public CredentialDataProviderService(Microsoft.Extensions.Logging.ILogger<CredentialDataProviderService> logger,
        ICredentialDataIntegrityService integrityService,
        DataProviderExecutionServiceFactory factory,
        CredentialProvisioningContext dbContext) : base(logger, dbContext.CredentialDataProviders, dbContext)
    {
        _integrityService = integrityService;
        _factory = factory;
    }

    public Task<CredentialDataProvider> Get(Guid providerId, bool withFieldLinks = false)
    {
        // The query starts from the full set so that the Include can be added only on request;
        // without withFieldLinks, FieldLinks is not loaded by this query.
        IQueryable<CredentialDataProvider> queryable = _dbSet;
        
        if(withFieldLinks)
        {
            queryable = queryable.Include(p => p.FieldLinks);
        }

        // Returns null when no provider has the given id.
        return queryable.FirstOrDefaultAsync(u => u.Id == providerId);
    }

    public IEnumerable<CredentialDataProvider> GetAll(Guid credtplId)
{
        // The query is deferred, so the filter runs only when the caller enumerates the result.
        return _dbSet.Where(c => c.CredentialTemplateId == credtplId);
    }

    /// <summary>
    /// Runs every provider of the credential's template bound to this trigger, in ascending
    /// Priority order. A null or empty triggerParameter means providers are not filtered by
    /// parameter; otherwise a provider runs when its own parameter is empty or equal to it.
    /// Provider changes are saved once, after the loop.
    /// </summary>
    public async Task Trigger(Guid credId, DataProviderExecutionTrigger trigger, string? triggerParameter = null)
    {
        _logger.LogInformation("Running data provider trigger `{0}` for credential `{1}` with parameter `{2}`...", trigger, credId, triggerParameter);

        // Data and each entry's DataField are loaded so that the execution services and the
        // signing step work on the credential's stored values.
        var cred = _dbContext.Credentials
            .Include(c => c.Data)
            .ThenInclude(c => c.DataField)
            .FirstOrDefault(c => c.Id == credId);
        if (cred != null)
        {
            if (cred.CredentialTemplateId.HasValue)
            {
                IQueryable<CredentialDataProvider> providers = _dbSet
                    .Include(p => p.FieldLinks)
                    .ThenInclude(l => l.DataConversions)
                    .Where(p => p.CredentialTemplateId == cred.CredentialTemplateId && p.ExecutionTrigger == trigger)
                    .OrderBy(p => p.Priority);

                if(!string.IsNullOrEmpty(triggerParameter)) {
                    // This Where is applied after OrderBy, so the Priority ordering still holds
                    // for the filtered providers.
                    providers = providers.Where(p => p.ExecutionTriggerParameter == null || p.ExecutionTriggerParameter == "" || p.ExecutionTriggerParameter == triggerParameter);
                }

                if (providers.Any())
                {
                    // ToList materializes the providers so the loop runs over a fixed list while
                    // it sends further tracker queries through the same context.
                    foreach (var provider in providers.ToList())
                    {
                        // A null result is logged and that provider is skipped; the remaining
                        // providers still run.
                        ICredentialDataProviderExecutionService? execprovider = _factory.CreateExecutionService(provider);

                        if(execprovider != null){

                            // There is at most one tracker per provider and credential pair here:
                            // an existing one is reused on later triggers, otherwise a new one is
                            // created.
                            var tracker = _dbContext.CredentialDataProviderTrackers.FirstOrDefault(t => t.DataProviderId == provider.Id && t.CredentialId == cred.Id);
                            if (tracker == null)
                            {
                                // The execution service decides the tracker's concrete type; the
                                // credential is linked through both its id and the navigation
                                // property.
                                tracker = execprovider.CreateTracker();
                                tracker.CredentialId = cred.Id;
                                tracker.Credential = cred;
                                await _dbContext.CredentialDataProviderTrackers.AddAsync(tracker);
                                _dbContext.CredentialDataProviders.Update(provider);
                            }

                            _logger.LogInformation("Executing data provider `{0}` ({1}) for credential `{2}`...", provider.Name, provider.Id, credId);
                            await execprovider.Execute(tracker, false);

                            // This marks the credential as modified so that changes made during
                            // execution are included in the save below.
                            _dbContext.Update(cred);
                        }else{
                            _logger.LogError("Cannot create the execution service for the data provider.");
                        }
                    }

                    // A single SaveChangesAsync writes the new trackers and the credential changes
                    // for every provider in this run; when no provider matches, nothing is saved
                    // here.
                    await _dbContext.SaveChangesAsync();
                }
            }
            else
            {
                _logger.LogError("Trigger can only run for credentials associated with a template. Skipping credential `{0}`.", credId);
            }

            // Re-signing runs for every known credential, even one without a template or with no
            // matching providers.
            await UpdateCredentialSignature(cred);
        }
        else
        {
            _logger.LogError("Trigger started for an unknown credential ({0}).", credId);
        }
    }

    private async Task UpdateCredentialSignature(Credential? cred)
    {
        // Signing is skipped when integrity is disabled or the credential has no data entries;
        // otherwise it is written with its own SaveChangesAsync, separate from the provider save.
        if (_integrityService.IsEnabled() && cred != null && cred.Data.Count() > 0)
        {
            cred.Signature = _integrityService.Sign(cred);

            _dbContext.Update(cred);
            await _dbContext.SaveChangesAsync();
        }
    }

    public override Task Delete(Guid objId)
    {
        // Field links that reference the provider are queued for removal on the same context
        // before the base Delete runs.
        var links = _dbContext.CredentialDataFieldLinks.Where(c => c.DataProviderId == objId);

        if(links != null)
        {
            _dbContext.CredentialDataFieldLinks.RemoveRange(links);
        }

        return base.Delete(objId);
    }
}
