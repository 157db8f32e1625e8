/*
 * Grants operations on a Team to its own members: any member may Create, while every other
 * operation needs the Owner or Admin permission. The handler never calls Fail, so a user it does
 * not grant can still be authorized by another handler.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Mitevan.CredentialProvisioning.Server.Authorization;

public class TeamAuthorizationHandler : AuthorizationHandler<OperationAuthorizationRequirement, Team>
{
    protected readonly UserManager<ApplicationUser> _userManager;
    protected readonly ITeamService _teamService;

    public TeamAuthorizationHandler(
        UserManager<ApplicationUser> userManager,
        ITeamService teamService)
    {
        _userManager = userManager;
        _teamService = teamService;
    }

    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        OperationAuthorizationRequirement requirement,
        Team resource)
    {
        if (context.User == null || resource == null)
        {
            return Task.CompletedTask;
        }
        
        var userId = _userManager.GetUserId(context.User);
        // Membership is found by matching the Identity user id against TeamMembers, so the
        // collection must be loaded on the resource passed in.
        var member = resource.TeamMembers.FirstOrDefault(m => m.UserId == userId);
        
        if (member != null)
        {
            // Create is granted to any member regardless of permission; non-members fall through
            // with the requirement unmet.
            if (requirement.Name == Definitions.Operations.Create.Name ||
                member.Permission == Definitions.Permissions.Owner ||
                member.Permission == Definitions.Permissions.Admin)
            {
                context.Succeed(requirement);
            }
        }
        
        return Task.CompletedTask;
    }
}
