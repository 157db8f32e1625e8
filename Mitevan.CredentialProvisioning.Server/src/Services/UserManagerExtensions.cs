/*
 * Extends ASP.NET Core Identity user creation. After UserManager creates a user, the user is given
 * the configured default roles and, when a team service and a default team are set, is added to
 * that team. AddToDefaultTeam can also be called on its own for an existing user id.
 */
using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Services;

public static class UserManagerExtensions
{
    public static async Task<IdentityResult> CreateAsync<TUser>(this UserManager<TUser> userManager, TUser user, string? password, UserSettings userSettings, ITeamService? teamService = null) where TUser : class
    {
        var ir = await userManager.CreateAsync(user, password);
        if (ir.Succeeded)
        {
            // A null or empty DefaultRoles list falls back to the single role "User".
            string[] roles = (userSettings.DefaultRoles != null) && (userSettings.DefaultRoles.Length != 0) ? userSettings.DefaultRoles : ["User"];

            foreach (string role in roles)
            {
                await userManager.AddToRoleAsync(user, role);
            }

            string uid = await userManager.GetUserIdAsync(user!);
            await AddToDefaultTeam(uid, userSettings, teamService);
        }

        // Only the creation result is returned, and the role and team steps run only when creation
        // succeeded.
        return ir;
    }

    public static async Task AddToDefaultTeam(string userId, UserSettings userSettings, ITeamService? teamService, string permission = "Read")
    {
        if (teamService != null && !string.IsNullOrEmpty(userSettings.DefaultTeam))
        {
            // Try to parse as GUID first
            Team? team;
            // DefaultTeam may hold a GUID or a team name, and a name picks the first team whose
            // Name matches exactly.
            if (Guid.TryParse(userSettings.DefaultTeam, out var teamId))
            {
                team = await teamService.Get(teamId);
            }
            else
            {
                team = teamService.GetAll(null).Where(t => t.Name == userSettings.DefaultTeam).FirstOrDefault();
            }

            bool teamFound = (team != null);
            // An existing membership is left as it is, so calling this twice adds the user once.
            if (teamFound && (!await teamService.IsMember(team!.Id, userId)))
            {
                await teamService.AddMember(new TeamMember { TeamId = team.Id, UserId = userId, Permission = permission });
            }
        }
    }
}
