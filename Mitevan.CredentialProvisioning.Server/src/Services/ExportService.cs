/*
 * Moves project content between teams as JSON. Export collects the chosen objects, untracked, into
 * a ProjectPackage; LoadPackage deserializes one and rewires its link references; Import writes it
 * into a team. Import runs in a fixed order of keys, fragment templates, credential templates and
 * production sets, because the fragment and parameter id maps are read when rewriting credential
 * template links and the template map when rewriting production sets. Decide turns each
 * ImportOptions behaviour into whether to write an object and under which id.
 */
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Exports keys, fragment templates, credential templates and production sets as a project
/// package (JSON), and imports such a package into a team following the ImportOptions behaviour
/// of each kind of object.
/// </summary>
public class ExportService(ILogger<ExportService> logger, CredentialProvisioningContext dbContext)
{
    /// <summary>
    /// The package holds the selected objects, plus the fragment templates the selected credential
    /// templates link to.
    /// </summary>
    public async Task<ProjectPackage> Export(string name, string? description, string owner,
        Guid[]? productionSets, Guid[]? credentialTemplates, Guid[]? fragmentTemplates, Guid[]? keys)
    {
        // Null selections become empty arrays, so the Contains filters below simply match nothing.
        productionSets ??= [];
        credentialTemplates ??= [];
        fragmentTemplates ??= [];
        keys ??= [];

        // Credential templates load untracked with their links, link parameters, dynamic
        // templates, fields with their links and conversions, and providers, one query per
        // collection.
        var templates = await dbContext.CredentialTemplates.AsNoTracking()
            .Include(t => t.FragmentTemplates).ThenInclude(l => l.Parameters)
            .Include(t => t.DynamicFragmentTemplates)
            .Include(t => t.DataFields).ThenInclude(f => f.FieldLinks).ThenInclude(l => l.DataConversions)
            .Include(t => t.DataProviders)
            .AsSplitQuery()
            .Where(t => credentialTemplates.Contains(t.Id)).ToArrayAsync();

        // Union removes duplicates: selecting fragment A plus a template linking A and B exports A
        // and B once each.
        var fragmentIds = fragmentTemplates.Union(templates.SelectMany(t => t.FragmentTemplates).Select(l => l.FragmentTemplateId)).ToArray();

        return new ProjectPackage
        {
            Metadata = new ProjectMetadata { Name = name, Description = description, Owner = owner, Version = 1 },
            Content = new ProjectContent
            {
                Keys = await dbContext.Keys.AsNoTracking().Where(k => keys.Contains(k.Id)).ToArrayAsync(),
                FragmentTemplates = await dbContext.CredentialFragmentTemplates.AsNoTracking().Include(f => f.Parameters)
                    .Where(f => fragmentIds.Contains(f.Id)).ToArrayAsync(),
                CredentialTemplates = templates,
                ProductionSets = await dbContext.ProductionSets.AsNoTracking().Include(p => p.Notifications)
                    .Where(p => productionSets.Contains(p.Id)).ToArrayAsync(),
            }
        };
    }

    /// <summary>
    /// Reads a package and points the fragment-template links of its credential templates at the
    /// package's fragment templates. Null when the stream holds no package.
    /// </summary>
    public async Task<ProjectPackage?> LoadPackage(Stream stream)
    {
        // Uses the options from LCPSerializationHelper; a JSON null or a package without content
        // gives null.
        var package = await JsonSerializer.DeserializeAsync<ProjectPackage>(stream, LCPSerializationHelper.CreateSerializerOptions());
        if (package?.Content == null)
            return null;

        foreach (var link in package.Content.CredentialTemplates?.SelectMany(t => t.FragmentTemplates ?? []) ?? [])
        {
            // A link whose fragment template is not in the package gets a null FragmentTemplate.
            link.FragmentTemplate = package.Content.FragmentTemplates?.FirstOrDefault(f => f.Id == link.FragmentTemplateId)!;
        }
        return package;
    }

    public async Task Import(Stream stream, Guid owner, ImportOptions options)
    {
        var package = await LoadPackage(stream) ?? throw new InvalidDataException("The file is not a project package.");
        // Stream imports record no user id.
        await Import(package, owner, options, null);
    }

    /// <summary>
    /// Imports into the owner team. Per kind: Skip imports nothing; SkipIfExisting keeps an
    /// object whose id exists; AlwaysCopy always adds a copy under a new id; CopyIfExisting adds a
    /// copy only when the id exists; OverrideIfExisting replaces the existing object;
    /// OverrideIfNewer replaces it only when the package's is more recent. References between the
    /// imported objects follow the ids they get.
    /// </summary>
    public async Task Import(ProjectPackage package, Guid owner, ImportOptions options, string? userId)
    {
        var content = package.Content;
        logger.LogInformation("Importing project `{0}` into team `{1}`...", package.Metadata?.Name, owner);

        // These map package ids to imported ids; each kind fills its map as it is imported, and
        // the kinds that follow read it.
        var fragmentIds = new Dictionary<Guid, Guid>();
        var parameterIds = new Dictionary<Guid, Guid>();
        var templateIds = new Dictionary<Guid, Guid>();

        foreach (var key in content.Keys ?? [])
        {
            var existing = await dbContext.Keys.FindAsync(key.Id);
            var (import, newId) = Decide(options.Keys, existing != null, existing?.LastUpdate, key.LastUpdate, key.Id);
            if (!import) continue;
            // Overriding deletes the stored key so the package copy can be added under the same
            // id; a copy under a new id leaves the stored key in place.
            if (existing != null && newId == key.Id) dbContext.Keys.Remove(existing);
            key.Id = newId;
            key.OwnerId = owner;
            key.Owner = null;
            dbContext.Keys.Add(key);
        }
        // Saved before fragment templates, as is every later stage, so later lookups and foreign
        // keys see earlier rows.
        await dbContext.SaveChangesAsync();

        foreach (var fragment in content.FragmentTemplates ?? [])
        {
            var existing = await dbContext.CredentialFragmentTemplates.Include(f => f.Parameters).SingleOrDefaultAsync(f => f.Id == fragment.Id);
            var (import, newId) = Decide(options.FragmentTemplates, existing != null, existing?.LastUpdate, fragment.LastUpdate, fragment.Id);
            // A skipped fragment template maps to its own id, so links to it keep pointing at the
            // stored one.
            fragmentIds[fragment.Id] = import ? newId : fragment.Id;
            // Parameters start mapped to themselves and are remapped below when they get another
            // id.
            foreach (var p in fragment.Parameters)
                parameterIds[p.Id] = p.Id;
            if (!import) continue;

            if (existing != null && newId == fragment.Id)
            {
                // Linked credential templates keep their links: the values are replaced in place.
                existing.Name = fragment.Name;
                existing.Notes = fragment.Notes;
                existing.DefaultPriority = fragment.DefaultPriority;
                existing.SerializedContent = fragment.SerializedContent;
                existing.Preview = fragment.Preview;
                existing.FragmentDescription = fragment.FragmentDescription;
                existing.OwnerId = owner;
                existing.LastUpdate = DateTime.UtcNow;
                foreach (var p in fragment.Parameters)
                {
                    // Parameters are matched by name; a stored parameter the package lacks is
                    // kept, and a new one gets a fresh id.
                    var stored = existing.Parameters.FirstOrDefault(x => x.Name == p.Name);
                    if (stored != null) { stored.Value = p.Value; stored.Description = p.Description; parameterIds[p.Id] = stored.Id; }
                    else { var copy = (CredentialFragmentTemplateParameter)p.Clone(); copy.Id = Guid.NewGuid(); parameterIds[p.Id] = copy.Id; existing.Parameters.Add(copy); }
                }
                continue;
            }

            var clone = (CredentialFragmentTemplate)fragment.Clone();
            clone.Id = newId;
            clone.OwnerId = owner;
            clone.Owner = null!;
            // Clone and package parameters are paired by position, and keep their ids only when
            // the template keeps its id.
            foreach (var (p, original) in clone.Parameters.Zip(fragment.Parameters))
            {
                p.Id = newId == fragment.Id ? original.Id : Guid.NewGuid();
                p.CredentialFragmentTemplateId = newId;
                parameterIds[original.Id] = p.Id;
            }
            dbContext.CredentialFragmentTemplates.Add(clone);
        }
        await dbContext.SaveChangesAsync();

        foreach (var template in content.CredentialTemplates ?? [])
        {
            var existing = await dbContext.CredentialTemplates.FindAsync(template.Id);
            var (import, newId) = Decide(options.CredentialTemplates, existing != null, existing?.LastUpdate, template.LastUpdate, template.Id);
            // As with fragments, a skipped template maps to its own id, which production sets then
            // keep.
            templateIds[template.Id] = import ? newId : template.Id;
            if (!import) continue;
            if (existing != null && newId == template.Id)
            {
                // The stored template is deleted and saved before the replacement with the same id
                // is added.
                dbContext.CredentialTemplates.Remove(existing);
                await dbContext.SaveChangesAsync();
            }

            // The package refers to providers and fields by id; the clone needs the references.
            foreach (var field in template.DataFields ?? [])
            {
                foreach (var link in field.FieldLinks ?? [])
                {
                    link.DataField = field;
                    link.DataProvider = template.DataProviders?.FirstOrDefault(p => p.Id == link.DataProviderId);
                }
            }
            foreach (var dyn in template.DynamicFragmentTemplates ?? [])
            {
                dyn.DataField = template.DataFields?.FirstOrDefault(f => f.Id == dyn.DataFieldId)!;
                dyn.DataField2 = template.DataFields?.FirstOrDefault(f => f.Id == dyn.DataField2Id)!;
            }

            var clone = (CredentialTemplate)template.Clone();
            clone.Id = newId;
            clone.OwnerId = owner;
            clone.Owner = null!;
            foreach (var link in clone.FragmentTemplates)
            {
                link.CredentialTemplateId = newId;
                // Links follow the fragment template's imported id, e.g. a copy's new id under
                // AlwaysCopy.
                link.FragmentTemplateId = fragmentIds.GetValueOrDefault(link.FragmentTemplateId, link.FragmentTemplateId);
                foreach (var p in link.Parameters)
                {
                    // Link parameters become new rows: the id is emptied, the navigation dropped,
                    // and the foreign key follows parameterIds, falling back to the package id.
                    p.Id = Guid.Empty;
                    p.Parameter = null!;
                    p.CredentialFragmentTemplateParameterId = parameterIds.GetValueOrDefault(p.CredentialFragmentTemplateParameterId, p.CredentialFragmentTemplateParameterId);
                }
            }
            // Each template is saved on its own, so a failure on a later one leaves the earlier
            // ones imported.
            dbContext.CredentialTemplates.Add(clone);
            await dbContext.SaveChangesAsync();
        }

        foreach (var set in content.ProductionSets ?? [])
        {
            var existing = await dbContext.ProductionSets.FindAsync(set.Id);
            var (import, newId) = Decide(options.ProductionSets, existing != null, existing?.LastUpdate, set.LastUpdate, set.Id);
            if (!import) continue;
            if (existing != null && newId == set.Id)
            {
                dbContext.ProductionSets.Remove(existing);
                await dbContext.SaveChangesAsync();
            }

            var clone = (ProductionSet)set.Clone();
            clone.Id = newId;
            clone.OwnerId = owner;
            clone.Owner = null!;
            // Imported sets always start unlocked, whatever the package says.
            clone.Locked = false;
            clone.DefaultCredentialTemplate = null!;
            // A default template imported under a new id is followed; one absent from the package
            // keeps its id.
            if (clone.DefaultCredentialTemplateId.HasValue)
                clone.DefaultCredentialTemplateId = templateIds.GetValueOrDefault(clone.DefaultCredentialTemplateId.Value, clone.DefaultCredentialTemplateId.Value);
            dbContext.ProductionSets.Add(clone);
            await dbContext.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Whether to import an object, and under which id (a new one for a copy).
    /// </summary>
    private static (bool Import, Guid Id) Decide(EntityImportBehavior behavior, bool exists, DateTime? existingDate, DateTime packageDate, Guid id)
    {
        // For an object that exists, Skip gives (false, id), CopyIfExisting gives (true, new id),
        // and OverrideIfNewer imports only when the package date is later. For an absent object,
        // every behaviour but Skip imports it, all under the same id except AlwaysCopy, which
        // always takes a new id.
        return behavior switch
        {
            EntityImportBehavior.Skip => (false, id),
            EntityImportBehavior.AlwaysCopy => (true, Guid.NewGuid()),
            EntityImportBehavior.CopyIfExisting => (true, exists ? Guid.NewGuid() : id),
            EntityImportBehavior.OverrideIfExisting => (true, id),
            EntityImportBehavior.OverrideIfNewer => (!exists || packageDate > existingDate, id),
            _ => (!exists, id),
        };
    }
}
