/*
 * Exposes Team CRUD through the shared CrudApiController. Create makes the calling user the new
 * team's Owner, and GetAll asks the service for teams by the caller's id. Requests pass
 * EnableManagementApiMiddleware because of ManagementApi. For OAuth2 tokens, they also need scopes
 * such as api_team_create from ApiScopeAuthorizationFilter.
 */
using System.CodeDom;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks.Sources;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Server.Controllers;

/// <summary>
/// The route template yields paths such as api/Team/Create; the caller needs any one of the three
/// roles, authenticated by either listed scheme.
/// </summary>
[ApiController]
[ManagementApi]
[Route("api/[controller]/[action]")]
[Authorize(
    Roles = "Administrator,SystemUser,TemplateManager",
    AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
public class TeamController : CrudApiController<ITeamService, Team>
{
    public TeamController(
        ILogger<TeamController> logger,
        IAuthorizationService authorizationService,
        UserManager<ApplicationUser> userManager,
        ITeamService service,
        IProductionRecordService recordService) : base(logger, authorizationService, userManager, service, recordService)
    {
    }

    [HttpPost(Name="CreateTeam")]
    public override Task<ActionResult<Guid>> Create(Team team)
    {
        var currentUid = _userManager.GetUserId(HttpContext.User);
        
        // A caller with no resolvable user id fails with a plain exception rather than an HTTP
        // error result.
        if (string.IsNullOrEmpty(currentUid))
        {
            throw new Exception("Current user is invalid.");
        }
        
        // The creator is added as Owner before saving, so TeamAuthorizationHandler later grants
        // them every operation on the team.
        team.TeamMembers.Add(new TeamMember()
        {
            UserId = currentUid,
            Permission = Authorization.Definitions.Permissions.Owner
        });
        
        return base.Create(team);
    }

    
    [HttpGet(Name = "GetAllTeam")]
    public virtual IEnumerable<Team> GetAll()
    {
        // The current user's id is handed to the service, which decides which teams that user
        // sees.
        return _service.GetAll(_userManager.GetUserId(HttpContext.User));
    }
}
