/*
 * Stores user-owned credential fragment templates together with their parameter rows. Create and
 * Update first give every parameter an id and bind it to its template. Update then compares the
 * stored parameter ids with the given ones to mark each row as deleted, modified or added. Clone
 * copies a template under a new name with cleared ids and sends it through Create. GetAll narrows
 * a user's templates by type and subtype in the query, and by tag on the loaded objects.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Shared.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class CredentialFragmentTemplateService : OwnedCrudService<CredentialFragmentTemplate>, ICredentialFragmentTemplateService
{
    public CredentialFragmentTemplateService(Microsoft.Extensions.Logging.ILogger<CredentialFragmentTemplateService> logger, 
        CredentialProvisioningContext dbContext) : base(logger, dbContext.CredentialFragmentTemplates, dbContext)
    {
        
    }

    public override Task<CredentialFragmentTemplate> Get(Guid tplId)
    {
        // Parameters are loaded eagerly so that Clone copies them; SingleOrDefaultAsync throws if
        // more than one row matches.
        return _dbContext.CredentialFragmentTemplates
            .Include(t => t.Parameters)
            .SingleOrDefaultAsync(t => t.Id == tplId);
    }

    public override async Task<Guid> Create(CredentialFragmentTemplate obj)
    {
        // The template id is set before AssignParameterIds, so that parameters get the real
        // foreign key rather than Guid.Empty.
        if (obj.Id == Guid.Empty)
        {
            obj.Id = Guid.NewGuid();
        }

        AssignParameterIds(obj);

        return await base.Create(obj);
    }

    public override async Task Update(CredentialFragmentTemplate obj)
    {
        // Parameters without an id get a new one here, which is absent from existingParameterIds,
        // so the loop below marks them as Added.
        AssignParameterIds(obj);

        // Remove deleted parameters.
        // Read untracked: the given parameters may be other instances of the same rows.
        var existingParameters = await _dbContext.Set<CredentialFragmentTemplateParameter>()
            .Where(p => p.CredentialFragmentTemplateId == obj.Id).AsNoTracking().ToListAsync();
        var existingParameterIds = existingParameters.Select(p => p.Id).ToHashSet();
        var currentParameterIds = obj.Parameters.Select(p => p.Id).ToHashSet();
        // Example: stored parameters {A, B} and given parameters {B, C} give A Deleted, B Modified
        // and C Added.
        foreach (var item in existingParameters.Where(p => !currentParameterIds.Contains(p.Id)))
        {
            _dbContext.Entry(item).State = EntityState.Deleted;
        }

        // States are set explicitly per entry, so obj and its parameters can arrive detached from
        // the context.
        _dbContext.Entry(obj).State = EntityState.Modified;
        foreach (var item in obj.Parameters)
        {
            _dbContext.Entry(item).State = existingParameterIds.Contains(item.Id) ? EntityState.Modified : EntityState.Added;
        }

        // LastUpdate is set after obj is marked Modified, so the new timestamp is included in the
        // save.
        obj.LastUpdate = DateTime.UtcNow;

        await _dbContext.SaveChangesAsync();
    }

    private static void AssignParameterIds(CredentialFragmentTemplate template)
    {
        foreach (var parameter in template.Parameters)
        {
            if (parameter.Id == Guid.Empty)
            {
                parameter.Id = Guid.NewGuid();
            }
            // The foreign key is overwritten on every parameter, including parameters copied from
            // another template.
            parameter.CredentialFragmentTemplateId = template.Id;
        }
    }

    public async Task<Guid?> Clone(Guid tplId)
    {
        var original = await Get(tplId);

        if(original == null)
          return null;
        
        var clone = original.Clone() as CredentialFragmentTemplate;

        // Clearing the id makes Create assign a fresh one, so the clone does not collide with the
        // original row.
        clone.Id = Guid.Empty;
        clone.Name = "Copy of " + clone.Name;
        // The parameters' copies keep their source's ids, which the source still holds.
        foreach (var parameter in clone.Parameters)
        {
            parameter.Id = Guid.Empty;
        }

        // Create assigns new ids to the clone and to each of its parameters, and links the
        // parameters to the clone.
        await Create(clone);
        await _dbContext.SaveChangesAsync();

        return clone.Id;
    }

    public IEnumerable<CredentialFragmentTemplate> GetAll(string userId, string? fragmentType = null, string? fragmentSubType = null, string? tagFilter = null)
    {
        var queryable = GetAllQueryable(userId);

        if(!string.IsNullOrEmpty(fragmentType))
        {
            queryable = queryable.Where(t => t.FragmentDescription.Type == fragmentType);
        }

        if (!string.IsNullOrEmpty(fragmentSubType))
        {
            queryable = queryable.Where(t => t.FragmentDescription.SubType == fragmentSubType);
        }

        if (!string.IsNullOrEmpty(tagFilter))
        {
            // The tag test runs on loaded objects after AsEnumerable, while the type and subtype
            // filters above still run in the database query.
            return queryable.AsEnumerable().Where(c => c.FragmentDescription.Tags != null && c.FragmentDescription.Tags.Contains(tagFilter));
        }

        // Without a tag filter, the result is still an unexecuted query.
        return queryable;
    }
}
