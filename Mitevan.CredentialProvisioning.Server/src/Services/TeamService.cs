/*
 * Manages teams and their membership rows on top of the generic CRUD base and the database
 * context. Changes to members are saved right away. Deleting a member protects the last owner, and
 * Get and Clone load teams together with their members.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Defines methods to manage teams and their members
/// </summary>
public class TeamService : CrudService<Team>, ITeamService
{
    public TeamService(
        ILogger<TeamService> logger,
        CredentialProvisioningContext dbContext) : base(logger, dbContext.Teams, dbContext)
    {
    }

    /// <summary>
    /// The Id is read after the save, so any key set during AddAsync or SaveChanges is returned.
    /// </summary>
    public async Task<Guid> AddMember(TeamMember member)
    {
        await _dbContext.TeamMembers.AddAsync(member);
        await _dbContext.SaveChangesAsync();
        return member.Id;
    }

    /// <summary>
    /// Returns null when no member has that Id.
    /// </summary>
    public Task<TeamMember> GetMember(
        Guid memberId) => _dbContext.TeamMembers
        .Where(f => f.Id == memberId)
        .FirstOrDefaultAsync();

    public Task<bool> IsMember(
        Guid teamId,
        string userId) => _dbContext.TeamMembers
        .Where(f => f.TeamId == teamId && f.UserId == userId)
        .AnyAsync();

    /// <summary>
    /// An unknown memberId does nothing. An owner can be removed only while another owner exists:
    /// with two owners the count is 2 and removal goes ahead, with one it throws. If the member's
    /// team cannot be found, the removal goes ahead.
    /// </summary>
    public async Task DeleteMember(Guid memberId)
    {
        var member = await _dbContext.TeamMembers.FirstOrDefaultAsync(u => u.Id == memberId);
        if (member != null)
        {
            if (member.Permission == Permissions.Owner)
            {
                var team = await _dbContext.Teams.Include(t => t.TeamMembers).FirstOrDefaultAsync(t => t.Id == member.TeamId);
                if (team != null)
                {
                    var ownerCount = team.TeamMembers.Count(m => m.Permission == Permissions.Owner);
                    if (ownerCount <= 1)
                    {
                        throw new InvalidOperationException("Cannot delete the last owner of the team.");
                    }
                }
            }
            _dbContext.TeamMembers.Remove(member);
            await _dbContext.SaveChangesAsync();
        }
    }

    public override Task<Team> Get(Guid teamId) => _dbContext.Teams
        .Include(t => t.TeamMembers)
        .FirstOrDefaultAsync(u => u.Id == teamId);

    /// <summary>
    /// A null or empty userId returns every team. The result is an unexecuted query that runs
    /// against the database when it is enumerated.
    /// </summary>
    public IEnumerable<Team> GetAll(
        string userId)
    {
        var query = _dbContext.Teams as IQueryable<Team>;

        if (!string.IsNullOrEmpty(userId))
        {
            query = query.Where(t => t.TeamMembers.Any(m => m.UserId == userId));
        }

        return query;
    }

    /// <summary>
    /// Returns null when the team does not exist. Otherwise the copy gets Guid.Empty as its Id and
    /// a prefixed name, so "Ops" becomes "Copy of Ops". Its Id is read after Create and the save.
    /// </summary>
    public async Task<Guid?> Clone(Guid teamId)
    {
        var item = await Get(teamId);
        if (item is null) return null;

        var newItem = item.Clone() as Team;
        newItem.Id = Guid.Empty;
        newItem.Name = $"Copy of {newItem.Name}";
        await Create(newItem);
        await _dbContext.SaveChangesAsync();

        return newItem.Id;
    }
}
