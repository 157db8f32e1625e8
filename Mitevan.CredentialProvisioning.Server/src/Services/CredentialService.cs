/*
 * Manages credentials and their fragments, data values and locks through the Entity Framework
 * context shared with the owned-CRUD base class. Creating a credential follows a fixed sequence.
 * The base service saves the credential first. Queued fragments are then added, either from the
 * template's fragment links or from an explicit list of fragment template ids. Next, default data
 * values are seeded for the template's data fields, and finally the data provider OnCreate trigger
 * fires. Cloning either copies rows directly or reuses that creation path. UpdateData and Queued
 * also fire data provider triggers, for record changes and status changes respectively.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class CredentialService : OwnedCrudService<Credential>, ICredentialService
{
    private readonly ICredentialTemplateService _credentialTemplateService;
    private readonly ICredentialDataProviderService _credentialDataProviderService;

    public CredentialService(ILogger<CredentialService> logger,
        ICredentialTemplateService credentialTemplateService,
        ICredentialDataProviderService credentialDataProviderService,
        CredentialProvisioningContext dbContext)
        : base(logger, dbContext.Credentials, dbContext)
    {
        _credentialTemplateService = credentialTemplateService;
        _credentialDataProviderService = credentialDataProviderService;
    }

    /// <summary>
    /// Returns at most `take` credentials linked to the production set, newest CreationDate first;
    /// with the default of 10, an eleventh-newest match is dropped. A null userId applies no team
    /// filter, so credentials of every owner qualify.
    /// </summary>
    public async Task<IEnumerable<Credential>> GetByProductionSet(Guid productionSetId,
        string? userId, int take = 10)
    {
        IQueryable<Credential> query = _dbSet.AsQueryable();

        if (userId is not null)
        {
            // Keeps only credentials whose owner has a team member with this user id.
            query = query.Where(c => c.Owner.TeamMembers.Any(m => m.UserId == userId));
        }

        query = query.Where(c => c.ProductionSets.Any(ps => ps.Id == productionSetId));

        return await query.OrderByDescending(c => c.CreationDate)
            .Take(take)
            .ToListAsync();
    }

    /// <summary>
    /// Routes to the two-argument Create with a null override list, so fragments come from the
    /// template's own links.
    /// </summary>
    public override Task<Guid> Create(Credential cred)
    {
        return Create(cred, null);
    }

    /// <summary>
    /// Loads the template with its fragments and none of the other optional navigations; Create and
    /// GetMissingDynamicFragmentTemplates rely on it.
    /// </summary>
    protected async Task<CredentialTemplate?> GetCredentialTemplate(Guid templateId)
    {
        return await _credentialTemplateService.Get(templateId,
            withFragments: true,
            withDataFields: false,
            withDataProviders: false,
            withFieldLinks: false,
            withOwner: false);
    }

    public async Task<Guid> Create(Credential cred, IEnumerable<Guid>? overrideFragmentTemplates)
    {
        // The base create runs first; the fragments, data values and trigger below all use cred.Id
        // as it stands after this call.
        await base.Create(cred);

        // An already attached template navigation is preferred; the database is only queried when
        // it is null and an id is set.
        CredentialTemplate? template = cred.CredentialTemplate;
        if (template == null && cred.CredentialTemplateId != null)
        {
            template = await GetCredentialTemplate(cred.CredentialTemplateId.Value);
        }

        // A non-null override list, even an empty one, replaces the template's links entirely; an
        // empty list creates no fragments. With neither a template nor a list, no fragments are
        // made, but data values are still seeded below.
        if (template != null && overrideFragmentTemplates == null)
        {
            foreach (CredentialTemplateFragmentTemplate fragmentTplLink in template.FragmentTemplates)
            {
                // Each fragment points at the existing template link but receives a Clone() of the
                // description rather than the same instance. Priority falls back to 0 when the
                // fragment template has no default.
                _dbContext.CredentialFragments.Add(new CredentialFragment
                {
                    FragmentTemplateLinkId = fragmentTplLink.Id,
                    FragmentTemplateLink = fragmentTplLink,
                    LastUpdate = DateTime.UtcNow,
                    State = ProvisioningState.Queued,
                    FragmentDescription = fragmentTplLink
                        .FragmentTemplate.FragmentDescription.Clone() as FragmentDescription,
                    CredentialId = cred.Id,
                    Priority = fragmentTplLink.FragmentTemplate.DefaultPriority ?? 0,
                });
            }

            await _dbContext.SaveChangesAsync();
        }
        else if (overrideFragmentTemplates != null)
        {
            foreach (Guid fragmentTplId in overrideFragmentTemplates)
            {
                // Ids that match no fragment template are skipped silently.
                CredentialFragmentTemplate? tpl = _dbContext.CredentialFragmentTemplates.SingleOrDefault(c => c.Id == fragmentTplId);
                if (tpl != null)
                {
                    // Here a new link entity is built for each fragment, carrying copies of the
                    // fragment template's parameter values, instead of reusing a link from a
                    // credential template.
                    _dbContext.CredentialFragments.Add(new CredentialFragment
                    {
                        FragmentTemplateLink = new CredentialTemplateFragmentTemplate()
                        {
                            FragmentTemplateId = tpl.Id,
                            Parameters = tpl.Parameters.Select(p => new CredentialTemplateFragmentTemplateParameter { CredentialFragmentTemplateParameterId = p.Id, Value = p.Value }).ToList(),
                            LastUpdate = DateTime.UtcNow,
                        },
                        LastUpdate = DateTime.UtcNow,
                        State = ProvisioningState.Queued,
                        FragmentDescription = tpl.FragmentDescription.Clone() as FragmentDescription,
                        CredentialId = cred.Id,
                        Priority = tpl.DefaultPriority ?? 0,
                    });
                }
            }

            await _dbContext.SaveChangesAsync();
        }
        
        await RecreateDataValues(cred);
        
        // Fires only after fragments and data values are saved, so providers run against the
        // completed credential.
        await _credentialDataProviderService.Trigger(cred.Id, DataProviderExecutionTrigger.OnCreate);

        return cred.Id;
    }

    /// <summary>
    /// Adds a value only for template data fields that have none for this credential, seeded with
    /// the field's DefaultValue; existing values are left untouched, so repeated calls add nothing
    /// new. Each field costs one existence query.
    /// </summary>
    public async Task RecreateDataValues(Credential cred)
    {
        List<CredentialDataField> dataFields = await _dbContext.CredentialDataFields
            .Where(c => c.CredentialTemplateId == cred.CredentialTemplateId)
            .ToListAsync();
        
        foreach (var dataField in dataFields)
        {
            var dataValueExists = await _dbContext.CredentialDataValues
                .Where(c => c.DataFieldId == dataField.Id &&
                            c.CredentialId == cred.Id)
                .AnyAsync();
            
            if (!dataValueExists)
            {
                await _dbContext.CredentialDataValues.AddAsync(new CredentialDataValue
                {
                    CredentialId = cred.Id,
                    Credential = cred,
                    DataFieldId = dataField.Id,
                    DataField = dataField,
                    Value = dataField.DefaultValue,
                });
            }
        }
        
        // One save commits all values added by the loop.
        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Returns null when the source is missing. A hard copy duplicates fragments, provider trackers
    /// and data values row by row. A soft copy runs the full Create and then copies values into the
    /// fields it seeded.
    /// </summary>
    public async Task<Guid?> Clone(Guid credId, bool hardCopy)
    {
        Credential? cred = await Get(credId, false, withData: true);
        if (cred == null) return null;

        // Only template, name and owner carry over, and the state starts as Queued; production
        // sets and lock entries are not copied.
        Credential newCred = new()
        {
            CredentialTemplateId = cred.CredentialTemplateId,
            Name = cred.Name,
            OwnerId = cred.OwnerId,
            State = ProvisioningState.Queued
        };

        if (hardCopy)
        {
            // Skips template fragment generation, default value seeding and the OnCreate trigger,
            // because fragments and values are copied explicitly below.
            await base.Create(newCred); // don't use the overriden Create
            
            foreach (CredentialFragment fragment in cred.Fragments)
            {
                // Copied fragments keep priority and dynamic fragment template id, and get a
                // cloned template link (null if the source had none) and a cloned description.
                await _dbContext.CredentialFragments.AddAsync(new CredentialFragment
                {
                    FragmentTemplateLink = fragment.FragmentTemplateLink?.Clone() as CredentialTemplateFragmentTemplate,
                    LastUpdate = DateTime.UtcNow,
                    State = ProvisioningState.Queued,
                    FragmentDescription = fragment.FragmentDescription.Clone() as FragmentDescription,
                    CredentialId = newCred.Id,
                    Priority = fragment.Priority,
                    DynamicFragmentTemplateId = fragment.DynamicFragmentTemplateId,
                });
            }
            
            List<CredentialDataProviderTracker> trackers = await _dbContext.CredentialDataProviderTrackers
                .Where(t => t.CredentialId == credId)
                .ToListAsync();

            foreach (CredentialDataProviderTracker tracker in trackers)
            {
                // Trackers whose Clone() does not yield a tracker are skipped. Each clone gets a
                // new Id so it is inserted as a new row instead of reusing the source's key.
                if (tracker.Clone() is not CredentialDataProviderTracker clone)
                    continue;
                clone.Id = Guid.NewGuid();
                clone.CredentialId = newCred.Id;
                await _dbContext.CredentialDataProviderTrackers.AddAsync(clone);
            }
            
            foreach (CredentialDataValue data in cred.Data)
            {
                // Only ids are set, not the navigations, so the new value links to the same data
                // field.
                await _dbContext.CredentialDataValues.AddAsync(new CredentialDataValue
                {
                    CredentialId = newCred.Id,
                    DataFieldId = data.DataFieldId,
                    LastUpdate = DateTime.UtcNow,
                    Value = data.Value,
                });
            }
            
            // One save commits the copied fragments, trackers and values together.
            await _dbContext.SaveChangesAsync();
        }
        else
        {
            // This generates template fragments, seeds default values and fires OnCreate before
            // any source values are copied.
            await Create(newCred); // override Create
            
            foreach (CredentialDataValue data in cred.Data)
            {
                // Only fields that Create seeded are overwritten; a source value whose field is
                // not in the template is dropped.
                CredentialDataValue? newData = _dbContext.CredentialDataValues
                    .Where(v => v.CredentialId == newCred.Id && v.DataFieldId == data.DataFieldId)
                    .FirstOrDefault();
                if (newData != null)
                {
                    newData.Value = data.Value;
                    _dbContext.CredentialDataValues.Update(newData);
                }
            }
            await _dbContext.SaveChangesAsync();
        }
        
        return newCred.Id;
    }

    /// <summary>
    /// The status-changed trigger always fires first. Dynamic fragment allocation runs once, only
    /// for templated credentials not yet initialized; persisting Initialized = true makes later
    /// calls skip it.
    /// </summary>
    public async Task Queued(Credential cred)
    {
        await _credentialDataProviderService.Trigger(cred.Id, DataProviderExecutionTrigger.OnCredentialStatusChanged);
        
        if (cred.CredentialTemplateId.HasValue &&
            cred.Initialized == false)
        {
            await _credentialTemplateService.AllocateDynamicFragmentTemplates(cred.CredentialTemplateId.Value, cred);
            cred.Initialized = true;
            await Update(cred);
        }
    }

    /// <summary>
    /// Returns null for an unknown id; otherwise sets Locked and records who locked it in one save,
    /// returning the lock entry's id. Locking again adds another entry.
    /// </summary>
    public async Task<Guid?> Lock(Guid credId, string? userId, string? clientId)
    {
        Credential? cred = await Get(credId);

        if (cred == null) return null;
        cred.Locked = true;
        _dbContext.Credentials.Update(cred);

        CredentialLockEntry lockEntry = new CredentialLockEntry
        {
            CredentialId = credId,
            CreationDate = DateTime.UtcNow,
            UserId = userId,
            ClientId = clientId
        };
        await _dbContext.CredentialLocks.AddAsync(lockEntry);
        await _dbContext.SaveChangesAsync();

        return lockEntry.Id;
    }

    /// <summary>
    /// Unlocks only a credential that is both Queued and Locked; a missing credential or any other
    /// state is a no-op. Lock entries are kept.
    /// </summary>
    public async Task ReleaseLock(Guid credId)
    {
        Credential? cred = await Get(credId);

        if (cred is
            {
                State: ProvisioningState.Queued,
                Locked: true
            })
        {
            cred.Locked = false;
            _dbContext.Credentials.Update(cred);
            await _dbContext.SaveChangesAsync();
        }
    }

    public async Task<Guid> AddFragment(CredentialFragment fragment)
    {
        await _dbContext.CredentialFragments.AddAsync(fragment);
        await _dbContext.SaveChangesAsync();

        return fragment.Id;
    }

    public Task<CredentialFragment?> GetFragment(Guid fragmentId, bool withTemplate = false)
    {
        IQueryable<CredentialFragment> query = _dbContext.CredentialFragments;
        // The link is always loaded; withTemplate additionally loads the fragment template behind
        // it.
        if (withTemplate)
            query = query.Include(f => f.FragmentTemplateLink)
                .ThenInclude(l => l!.FragmentTemplate);
        else
            query = query.Include(f => f.FragmentTemplateLink);

        return query
            .Where(f => f.Id == fragmentId)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Stamps LastUpdate before saving; unlike UpdateData, no provider trigger fires.
    /// </summary>
    public async Task UpdateFragment(CredentialFragment fragment)
    {
        fragment.LastUpdate = DateTime.UtcNow;
        _dbContext.CredentialFragments.Update(fragment);
        await _dbContext.SaveChangesAsync();
    }

    public async Task DeleteFragment(Guid fragmentId)
    {
        CredentialFragment? fragment = await _dbContext.CredentialFragments
            .FirstOrDefaultAsync(u => u.Id == fragmentId);

        // An unknown id is a no-op.
        if (fragment is not null)
        {
            _dbContext.CredentialFragments.Remove(fragment);
            await _dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Returns a deferred query, so each enumeration hits the database and needs the context to
    /// still be alive.
    /// </summary>
    public IEnumerable<CredentialDataValue> GetAllData(Guid credId)
    {
        return _dbContext.CredentialDataValues
            .Include(c => c.DataField)
            .Where(c => c.CredentialId == credId);
    }

    public Task<CredentialDataValue?> GetData(Guid dataId)
    {
        return _dbContext.CredentialDataValues
            .Include(c => c.DataField)
            .Where(c => c.Id == dataId)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// data.DataField must be loaded, because its Name is passed to the trigger; GetData includes
    /// it. The trigger fires after the save, so providers read the new value.
    /// </summary>
    public async Task UpdateData(CredentialDataValue data)
    {
        _logger.LogInformation("Updating Data`{0}`...", data.Id);
        
        data.LastUpdate = DateTime.UtcNow;
        _dbContext.CredentialDataValues.Update(data);
        await _dbContext.SaveChangesAsync();
        
        await _credentialDataProviderService.Trigger(data.CredentialId, DataProviderExecutionTrigger.OnRecordChanged, data.DataField.Name);
    }

    public async Task DeleteData(Guid dataId)
    {
        CredentialDataValue? data = await _dbContext.CredentialDataValues
            .FirstOrDefaultAsync(u => u.Id == dataId);

        // An unknown id is a no-op.
        if (data is not null)
        {
            _dbContext.CredentialDataValues.Remove(data);
            await _dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Loads fragments and their links only, with no production sets, data or locks.
    /// </summary>
    public override Task<Credential?> Get(Guid objId)
    {
        return Get(objId, false);
    }

    public IEnumerable<Credential> GetAll(string userId,
        bool withProductionSets,
        bool withData = false,
        bool withLocks = false)
    {
        // The base queryable supplies the user-based filtering, and the optional includes are
        // layered on top; the result stays a deferred query.
        IQueryable<Credential> query = GetAllQueryable(userId);
        if (withProductionSets)
            query = query.Include(c => c.ProductionSets);

        if (withData)
            query = query.Include(c => c.Data)
                .ThenInclude(c => c.DataField);

        if (withLocks)
            query = query.Include(c => c.LockEntries);

        return query;
    }

    public Task<Credential?> Get(Guid credId,
        bool withProductionSets,
        bool withData = false,
        bool withLocks = false)
    {
        IQueryable<Credential> query = _dbContext.Credentials;

        // The filtered include sorts Fragments by ascending Priority, so a fragment with priority
        // 0 comes before one with 5.
        query = query.Include(c => c.Fragments.OrderBy(f => f.Priority))
            .ThenInclude(f => f.FragmentTemplateLink);

        if (withProductionSets)
            query = query.Include(c => c.ProductionSets);

        if (withData)
            query = query.Include(c => c.Data)
                .ThenInclude(c => c.DataField);

        if (withLocks)
            query = query.Include(c => c.LockEntries);

        return query.Where(u => u.Id == credId).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Returns null when the credential is missing or untemplated, or its template is not found,
    /// and returns an empty map for reviewed credentials. Otherwise it maps each dynamic fragment
    /// template with no fragment on the credential to the fragment templates that can fill it.
    /// </summary>
    public async Task<IDictionary<Guid, IEnumerable<CredentialFragmentTemplate>>?> GetMissingDynamicFragmentTemplates(Guid credId)
    {
        Credential? cred = await Get(credId, false, withData: true);
        if (cred == null || !cred.CredentialTemplateId.HasValue) return null;

        CredentialTemplate? tpl = await GetCredentialTemplate(cred.CredentialTemplateId.Value);
        if (tpl == null) return null;
        
        Dictionary<Guid, IEnumerable<CredentialFragmentTemplate>> missing = new();
        
        if (!cred.Reviewed)
        {
            // Compares each dynamic template's Id against the fragments'
            // DynamicFragmentTemplateId. For example, if the template has dynamics A and B and a
            // fragment carries A, only B remains.
            IEnumerable<DynamicFragmentTemplate> unallocatedDyns = tpl.DynamicFragmentTemplates.ExceptBy(cred.Fragments
                .Where(f => f.DynamicFragmentTemplateId != null)
                .Select(f => f.DynamicFragmentTemplateId), f => f.Id);

            foreach (DynamicFragmentTemplate dyn in unallocatedDyns)
            {
                var fragTpls = _credentialTemplateService.GetMatchingFragmentTemplates(cred.OwnerId, cred, dyn);
                missing.Add(dyn.Id, fragTpls);
            }
        }
        
        return missing;
    }
}
