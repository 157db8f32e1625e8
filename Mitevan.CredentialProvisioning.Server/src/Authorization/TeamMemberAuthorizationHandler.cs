/*
 * Authorizes operations on any IOwnedCrudObject by delegating the decision to the static Check on
 * the non-generic TeamMemberAuthorizationHandler, passing the user id, the resource, the operation
 * name and the team service.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Identity;

namespace Mitevan.CredentialProvisioning.Server.Authorization;

public class TeamMemberAuthorizationHandler<TResource>
    : AuthorizationHandler<OperationAuthorizationRequirement, TResource> where TResource : IOwnedCrudObject
{
    protected readonly UserManager<ApplicationUser> _userManager;
    protected readonly ITeamService _teamService;

    public TeamMemberAuthorizationHandler(
        UserManager<ApplicationUser> userManager,
        ITeamService teamService)
    {
        _userManager = userManager;
        _teamService = teamService;
    }

    protected override async Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        OperationAuthorizationRequirement requirement,
        TResource resource)
    {
        // A missing user or resource leaves the requirement undecided rather than failed.
        if (context.User == null || resource == null) return;
        
        var userId = _userManager.GetUserId(context.User);
        // The requirement name is passed through unchanged, unlike the nested handler, which
        // narrows it to Read or Update.
        var authorized = await TeamMemberAuthorizationHandler.Check(
            userId,
            resource, 
            requirement.Name, 
            _teamService);

        if (authorized)
        {
            context.Succeed(requirement);
        }
    }
}
