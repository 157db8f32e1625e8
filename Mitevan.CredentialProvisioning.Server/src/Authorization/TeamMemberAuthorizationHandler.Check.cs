/*
 * Decides whether a user may perform an operation on a team-owned resource, using that user's
 * permission in the owning team. When a team service is supplied and Owner is not loaded, it fills
 * in the resource's Owner, and possibly its OwnerId, as a side effect.
 */
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Microsoft.AspNetCore.Authorization;

namespace Mitevan.CredentialProvisioning.Server.Authorization
{
    public static class TeamMemberAuthorizationHandler
    {
        public static async Task<bool> Check(string? userId, IOwnedCrudObject resource, string operation, ITeamService? teamService = null)
        {
            if (!string.IsNullOrEmpty(userId))
            {
                if(resource.Owner == null && teamService != null)
                {
                    // If OwnerId is unset, the first team the user's GetAll returns becomes the
                    // owner, so a resource without an owner is assigned to that team.
                    if(resource.OwnerId != default)
                        resource.Owner = await teamService.Get(resource.OwnerId);
                    else
                    {
                        var team = teamService.GetAll(userId).FirstOrDefault();
                        if (team != null)
                            resource.Owner = await teamService.Get(team.Id);
                        if (resource.Owner != null)
                            resource.OwnerId = resource.Owner.Id;
                    }
                }

                if(resource.Owner != null) {
                    // The first member entry whose UserId matches decides the outcome, through
                    // Permissions.Check.
                    var member = resource.Owner.TeamMembers.FirstOrDefault(m => m.UserId == userId);
                    if (member != null)
                    {
                        return Permissions.Check(member.Permission, operation);
                    }
                }
            }

            // An empty user id, an owner that cannot be resolved, or a user who is not a member
            // all deny.
            return false;
        }
    }
}
