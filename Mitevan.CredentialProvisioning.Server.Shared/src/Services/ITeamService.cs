/*
 * Declares team operations on top of the Guid-keyed create, read, update and delete of
 * ICrudService: adding, reading and deleting members by member id, membership checks by team and
 * user, per-user listing and cloning.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ITeamService : ICrudService<Team>
{
    Task<Guid>               AddMember(TeamMember member);
    Task<TeamMember>         GetMember(Guid       memberId);
    Task<bool>               IsMember(Guid        teamId, string userId);
    Task                     DeleteMember(Guid    memberId);
    /// <summary>
    /// Unlike the other members, this returns its result directly rather than as a Task.
    /// </summary>
    IEnumerable<Team>        GetAll(string        userId);
    /// <summary>
    /// Returns the clone's id, or null when no clone was made.
    /// </summary>
    Task<Guid?>              Clone(Guid           teamId);
}
