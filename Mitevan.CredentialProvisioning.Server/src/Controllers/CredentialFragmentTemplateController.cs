/*
 * Exposes owned CRUD endpoints for credential fragment templates under api/[controller]/[action].
 * Access is limited to the Administrator, SystemUser or TemplateManager roles, authenticated
 * through Bearer or OpenIddict validation. All behavior comes from OwnedCrudApiController.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Mitevan.ServerHelper;

namespace Mitevan.CredentialProvisioning.Server.Controllers;

[ApiController]
[ManagementApi]
[Route("api/[controller]/[action]")]
[Authorize(Roles = "Administrator,SystemUser,TemplateManager", AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
public class CredentialFragmentTemplateController: OwnedCrudApiController<ICredentialFragmentTemplateService, CredentialFragmentTemplate>
{
    /// <summary>
    /// Only forwards its dependencies to the base controller.
    /// </summary>
    public CredentialFragmentTemplateController(ILogger<CredentialFragmentTemplateController> logger, IAuthorizationService authorizationService, UserManager<Shared.ApplicationUser> userManager, ICredentialFragmentTemplateService service, IProductionRecordService recordService) : base(logger, authorizationService, userManager, service, recordService)
    {
    }
}
