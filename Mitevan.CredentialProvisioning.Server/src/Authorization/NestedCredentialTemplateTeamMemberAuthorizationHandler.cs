/*
 * Authorizes operations on resources nested under a credential template by checking the requesting
 * user's rights on the parent template. Resources with no template id, or with an empty one, are
 * left undecided.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Identity;

namespace Mitevan.CredentialProvisioning.Server.Authorization;

public class NestedCredentialTemplateTeamMemberAuthorizationHandler<TResource>
    : AuthorizationHandler<OperationAuthorizationRequirement, TResource> where TResource : INestedCredentialTemplate
{
    protected readonly UserManager<ApplicationUser> _userManager;
    protected readonly ICredentialTemplateService _credTplService;

    public NestedCredentialTemplateTeamMemberAuthorizationHandler(
        UserManager<ApplicationUser> userManager,
        ICredentialTemplateService credTplService)
    {
        _userManager = userManager;
        _credTplService = credTplService;
    }
    
    protected override async Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        OperationAuthorizationRequirement requirement,
        TResource resource)
    {
        if (context.User == null || resource == null) return;
        if (!resource.CredentialTemplateId.HasValue) return;
        if (resource.CredentialTemplateId == Guid.Empty) return;

        // Only the final flag of the five is true; a null result leaves the requirement undecided.
        var tpl = await _credTplService.Get(
            resource.CredentialTemplateId.Value, 
            false, 
            false, 
            false, 
            false, 
            true);
        
        if (tpl == null) return;
        
        var userId = _userManager.GetUserId(context.User);
        // Read is checked as Read on the template; every other operation, such as Create or Delete
        // on the nested item, needs Update on the template.
        var operation = requirement.Name == Definitions.Operations.Read.Name
            ? requirement.Name
            : Definitions.Operations.Update.Name;
        
        // Unlike TeamMemberAuthorizationHandler, this passes null for the team-service argument of
        // the shared static Check.
        var authorized = await Mitevan.CredentialProvisioning.Server.Authorization.TeamMemberAuthorizationHandler.Check(
            userId,
            tpl, 
            operation,
            null);
        
        if (authorized)
        {
            context.Succeed(requirement);
        }
    }
}
