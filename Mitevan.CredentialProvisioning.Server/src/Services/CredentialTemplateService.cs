/*
 * Reads and changes credential templates through one EF Core context. It loads a template with
 * only the related data asked for and orders fragment-template links by a numeric priority that
 * new links extend and reordering renumbers from 0. It fills missing data fields from a fragment
 * descriptor, resolves dynamic fragment templates against a credential's data values and copies
 * whole templates. Every changing method saves its own changes before it returns, and
 * AllocateDynamicFragmentTemplates relies on GetMatchingFragmentTemplates for its matching.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Credential templates: their fragment-template links (with parameters and priorities), dynamic
/// fragment templates, data fields and providers.
/// </summary>
public class CredentialTemplateService : OwnedCrudService<CredentialTemplate>, ICredentialTemplateService
{
    protected readonly CredentialFragmentTemplateDescriptorFactory _descriptorFactory;

    public CredentialTemplateService(Microsoft.Extensions.Logging.ILogger<CredentialTemplateService> logger,
        CredentialFragmentTemplateDescriptorFactory descriptorFactory,
        CredentialProvisioningContext dbContext) : base(logger, dbContext.CredentialTemplates, dbContext)
    {
        _descriptorFactory = descriptorFactory;
    }

    /// <summary>
    /// The single-id read loads every relation, the owner and its team members included.
    /// </summary>
    public override Task<CredentialTemplate> Get(Guid objId)
    {
        return Get(objId, true, true, true, true, true);
    }

    /// <summary>
    /// Each flag adds its includes to the query. withFieldLinks only has effect together with
    /// withDataFields or withDataProviders. The result is null when no template has the id.
    /// </summary>
    public async Task<CredentialTemplate> Get(Guid templateId, bool withFragments, bool withDataFields,
        bool withDataProviders, bool withFieldLinks, bool withOwner)
    {
        IQueryable<CredentialTemplate> query = _dbSet;
        if (withFragments)
        {
            // Links come ordered by Priority; the second include of FragmentTemplates only adds
            // the link parameters and their parameter definitions to the same collection.
            query = query.Include(t => t.FragmentTemplates.OrderBy(l => l.Priority))
                    .ThenInclude(l => l.FragmentTemplate).ThenInclude(f => f.Parameters)
                .Include(t => t.FragmentTemplates).ThenInclude(l => l.Parameters).ThenInclude(p => p.Parameter)
                .Include(t => t.DynamicFragmentTemplates);
        }
        if (withDataFields)
        {
            query = query.Include(t => t.DataFields);
            if (withFieldLinks)
                query = query.Include(t => t.DataFields).ThenInclude(f => f.FieldLinks).ThenInclude(l => l.DataConversions);
        }
        if (withDataProviders)
        {
            query = query.Include(t => t.DataProviders);
            if (withFieldLinks)
                query = query.Include(t => t.DataProviders).ThenInclude(p => p.FieldLinks).ThenInclude(l => l.DataConversions);
        }
        if (withOwner)
        {
            query = query.Include(t => t.Owner).ThenInclude(o => o.TeamMembers);
        }
        // AsSplitQuery loads each included collection with its own SQL query instead of one wide
        // join.
        return await query.AsSplitQuery().SingleOrDefaultAsync(t => t.Id == templateId);
    }

    /// <summary>
    /// The new link comes last; its parameters default to the fragment template's own values.
    /// </summary>
    public async Task AddFragmentTemplate(Guid templateId, Guid fragmentTplId,
        IEnumerable<CredentialFragmentTemplateParameter>? parameters = null)
    {
        var fragmentTpl = await _dbContext.CredentialFragmentTemplates.Include(f => f.Parameters)
            .SingleOrDefaultAsync(f => f.Id == fragmentTplId)
            ?? throw new Exception("Cannot found the fragment template.");

        // An empty link set gives null, which becomes -1, so the first link gets priority 0; with
        // links at priorities 0, 1 and 4 the new one gets 5.
        var priority = await _dbContext.Set<CredentialTemplateFragmentTemplate>()
            .Where(l => l.CredentialTemplateId == templateId)
            .Select(l => (int?)l.Priority).MaxAsync() ?? -1;

        var link = new CredentialTemplateFragmentTemplate
        {
            CredentialTemplateId = templateId,
            FragmentTemplateId = fragmentTplId,
            FragmentTemplate = fragmentTpl,
            Priority = priority + 1,
            LastUpdate = DateTime.UtcNow,
        };
        link.SetParameters(parameters ?? fragmentTpl.Parameters, fragmentTpl.Parameters);

        _dbContext.Set<CredentialTemplateFragmentTemplate>().Add(link);
        await _dbContext.SaveChangesAsync();
    }

    public async Task<bool> ReorderFragmentTemplates(Guid templateId, IReadOnlyList<Guid> linkIds)
    {
        var links = await _dbContext.Set<CredentialTemplateFragmentTemplate>()
            .Where(l => l.CredentialTemplateId == templateId).ToListAsync();

        // The new order must name every link of the template exactly once.
        if (links.Count != linkIds.Count || linkIds.Distinct().Count() != linkIds.Count
            || links.Any(l => !linkIds.Contains(l.Id)))
        {
            // Any mismatch, such as a missing, foreign or repeated id, returns false and leaves
            // every priority unchanged.
            return false;
        }

        foreach (var link in links)
        {
            // Each link's priority becomes its index in the list, so [B, A] gives B 0 and A 1.
            link.Priority = linkIds.ToList().IndexOf(link.Id);
            link.LastUpdate = DateTime.UtcNow;
        }
        await _dbContext.SaveChangesAsync();
        return true;
    }

    public async Task ResetFragmentTemplatePriorities(Guid templateId)
    {
        var links = await _dbContext.Set<CredentialTemplateFragmentTemplate>()
            .Include(l => l.FragmentTemplate)
            .Where(l => l.CredentialTemplateId == templateId).ToListAsync();

        var i = 0;
        // Links are sorted by the fragment template's DefaultPriority (null counts as 0), ties
        // stay in their current priority order, and the result is renumbered from 0. For example,
        // A with default 5, B with default null at priority 1, and C with default 0 at priority 0
        // become C 0, B 1, A 2.
        foreach (var link in links.OrderBy(l => l.FragmentTemplate?.DefaultPriority ?? 0).ThenBy(l => l.Priority))
        {
            link.Priority = i++;
        }
        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Adds the data fields the linked fragment template describes (through its descriptor
    /// service) that the credential template lacks, compared by name ignoring case.
    /// </summary>
    public async Task GenerateMissingDataFields(Guid templateId, Guid linkId)
    {
        // Only fragments and data fields are loaded, which is all the name comparison needs.
        var template = await Get(templateId, true, true, false, false, false)
            ?? throw new Exception("Cannot found the credential template.");
        var link = template.FragmentTemplates.SingleOrDefault(l => l.Id == linkId)
            ?? throw new Exception("Cannot found the fragment template link.");

        var descriptor = _descriptorFactory.Create(link.FragmentTemplate.FragmentDescription);
        // A fragment description with no descriptor adds nothing.
        if (descriptor == null)
            return;

        var existing = template.DataFields.Select(f => f.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var field in descriptor.GenerateFields(link.FragmentTemplate))
        {
            // HashSet.Add returns false for a name already present, so a generated field is
            // skipped whether it matches an existing field or an earlier generated one; "Name" and
            // "NAME" count as the same.
            if (existing.Add(field.Name))
            {
                // The empty id makes the field a new row under this template.
                field.Id = Guid.Empty;
                field.CredentialTemplateId = templateId;
                _dbContext.CredentialDataFields.Add(field);
            }
        }
        await _dbContext.SaveChangesAsync();
    }

    public async Task DeleteFragmentTemplate(Guid templateId, Guid linkId)
    {
        var link = await _dbContext.Set<CredentialTemplateFragmentTemplate>()
            .SingleOrDefaultAsync(l => l.Id == linkId && l.CredentialTemplateId == templateId);
        // A link that doesn't exist or belongs to another template is ignored without error.
        if (link != null)
        {
            _dbContext.Remove(link);
            await _dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Fragment templates of the owner team of the same fragment type whose id, name or tags (per
    /// MatchType) equal the match value: the prefix followed by the credential's value of the
    /// data field; with a second data field, either value may match (both must be set when
    /// AllFieldsRequired).
    /// </summary>
    public IEnumerable<CredentialFragmentTemplate> GetMatchingFragmentTemplates(Guid ownerId, Credential cred,
        DynamicFragmentTemplate dyn)
    {
        var values = new List<string>();
        var v1 = GetMatchValue(cred, dyn.DataFieldId, dyn.MatchPrefix);
        var v2 = GetMatchValue(cred, dyn.DataField2Id, dyn.MatchPrefix2);
        // With AllFieldsRequired, a configured field that has no value stops all matching, even if
        // the other field has one.
        if (dyn.AllFieldsRequired && ((dyn.DataFieldId.HasValue && v1 == null) || (dyn.DataField2Id.HasValue && v2 == null)))
            return [];
        if (v1 != null) values.Add(v1);
        if (v2 != null) values.Add(v2);
        // With no value to match against, no fragment template is returned.
        if (values.Count == 0)
            return [];

        var type = dyn.FragmentDescription?.Type;
        // Owner and fragment type are filtered in the query, and a null type accepts every type;
        // the match itself runs in memory on the loaded candidates.
        var candidates = _dbContext.CredentialFragmentTemplates
            .Include(f => f.Parameters)
            .Where(f => f.OwnerId == ownerId && (type == null || f.FragmentDescription.Type == type))
            .AsEnumerable();

        // All three modes ignore case. By id, the value is compared with the id's default string
        // form, so the same GUID in upper or lower case matches. The list is built here, so the
        // query runs during this call.
        return candidates.Where(f => dyn.MatchType switch
        {
            DynamicMatchType.ById => values.Any(v => string.Equals(v, f.Id.ToString(), StringComparison.OrdinalIgnoreCase)),
            DynamicMatchType.ByTag => f.FragmentDescription?.Tags != null && values.Any(v => f.FragmentDescription.Tags.Contains(v, StringComparer.OrdinalIgnoreCase)),
            _ => values.Any(v => string.Equals(v, f.Name, StringComparison.OrdinalIgnoreCase)),
        }).ToList();
    }

    private string? GetMatchValue(Credential cred, Guid? dataFieldId, string? prefix)
    {
        if (!dataFieldId.HasValue)
            return null;
        // A value already loaded on the credential is used first; the database is queried only
        // when none is found there or its value is null.
        var value = cred.Data?.FirstOrDefault(d => d.DataFieldId == dataFieldId)?.Value
            ?? _dbContext.CredentialDataValues.Where(d => d.CredentialId == cred.Id && d.DataFieldId == dataFieldId)
                .Select(d => d.Value).FirstOrDefault();
        // An empty value yields null rather than the bare prefix; prefix "badge-" with value "42"
        // gives "badge-42".
        return string.IsNullOrEmpty(value) ? null : (prefix ?? string.Empty) + value;
    }

    /// <summary>
    /// Adds to the credential one fragment per dynamic fragment template (not manually allocated)
    /// from the first matching fragment template. A required template without a match fails.
    /// </summary>
    public async Task AllocateDynamicFragmentTemplates(Guid templateId, Credential cred)
    {
        // Dynamic templates marked for manual allocation are never allocated here.
        var dyns = await _dbContext.Set<DynamicFragmentTemplate>()
            .Where(d => d.CredentialTemplateId == templateId && !d.ManualAllocation).ToListAsync();

        foreach (var dyn in dyns)
        {
            var alreadyAllocated = await _dbContext.CredentialFragments
                .AnyAsync(f => f.CredentialId == cred.Id && f.DynamicFragmentTemplateId == dyn.Id);
            // A dynamic template that already has a fragment on this credential is skipped, so
            // calling again adds only what is missing.
            if (alreadyAllocated)
                continue;

            var fragmentTpl = GetMatchingFragmentTemplates(cred.OwnerId, cred, dyn).FirstOrDefault();
            if (fragmentTpl == null)
            {
                // The exception is thrown before the final save, so fragments added earlier in
                // this call are not saved by this method.
                if (dyn.Required)
                    throw new Exception($"No fragment template matches the dynamic fragment template `{dyn.Id}`.");
                continue;
            }

            // The new fragment gets its own link, which carries copies of the fragment template's
            // parameter values. It also gets a cloned fragment description, the template's default
            // priority or 0, and the Queued state.
            _dbContext.CredentialFragments.Add(new CredentialFragment
            {
                CredentialId = cred.Id,
                FragmentTemplateLink = new CredentialTemplateFragmentTemplate
                {
                    FragmentTemplateId = fragmentTpl.Id,
                    Parameters = fragmentTpl.Parameters.Select(p => new CredentialTemplateFragmentTemplateParameter { CredentialFragmentTemplateParameterId = p.Id, Value = p.Value }).ToList(),
                    LastUpdate = DateTime.UtcNow,
                },
                DynamicFragmentTemplateId = dyn.Id,
                FragmentDescription = fragmentTpl.FragmentDescription.Clone() as FragmentDescription,
                Priority = fragmentTpl.DefaultPriority ?? 0,
                State = ProvisioningState.Queued,
                LastUpdate = DateTime.UtcNow,
            });
        }
        await _dbContext.SaveChangesAsync();
    }

    public async Task AddDynamicFragmentTemplate(Guid templateId, DynamicFragmentTemplate dyn)
    {
        // The given template id replaces any id already set on the dynamic template.
        dyn.CredentialTemplateId = templateId;
        _dbContext.Set<DynamicFragmentTemplate>().Add(dyn);
        await _dbContext.SaveChangesAsync();
    }

    public async Task DeleteDynamicFragmentTemplate(Guid templateId, Guid fragmentTplId)
    {
        var dyn = await _dbContext.Set<DynamicFragmentTemplate>()
            .SingleOrDefaultAsync(d => d.Id == fragmentTplId && d.CredentialTemplateId == templateId);
        if (dyn != null)
        {
            _dbContext.Remove(dyn);
            await _dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Copies the template with its links, dynamic templates, fields, providers and field links
    /// under a new id, named "Copy of ...".
    /// </summary>
    public async Task<Guid?> Clone(Guid tplId)
    {
        // The graph is loaded untracked, so the context holds none of the original entities when
        // the copy is created.
        var original = await _dbSet.AsNoTracking()
            .Include(t => t.FragmentTemplates).ThenInclude(l => l.Parameters)
            .Include(t => t.DynamicFragmentTemplates)
            .Include(t => t.DataFields).ThenInclude(f => f.FieldLinks).ThenInclude(l => l.DataConversions)
            .Include(t => t.DataProviders).ThenInclude(p => p.FieldLinks)
            .AsSplitQuery()
            .SingleOrDefaultAsync(t => t.Id == tplId);
        if (original == null)
            return null;

        var clone = (CredentialTemplate)original.Clone();
        // The id is cleared and the Owner navigation dropped before Create; a template named
        // "Badges" becomes "Copy of Badges".
        clone.Id = Guid.Empty;
        clone.Owner = null!;
        clone.Name = "Copy of " + clone.Name;

        await Create(clone);
        // Null when no template has the id; otherwise the id the copy holds after Create.
        return clone.Id;
    }
}
