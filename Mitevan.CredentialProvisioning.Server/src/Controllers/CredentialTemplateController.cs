/*
 * Exposes credential templates through the management API to the Administrator, SystemUser and
 * TemplateManager roles, signed in by JWT bearer or OpenIddict tokens. It overrides the
 * single-item read so that a template comes back with its full content.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Controllers
{
    [ApiController]
    [ManagementApi]
    [Route("api/[controller]/[action]")]
    [Authorize(Roles = "Administrator,SystemUser,TemplateManager",
        AuthenticationSchemes = JwtBearerDefaults.AuthenticationScheme + "," + OpenIddict.Validation.AspNetCore.OpenIddictValidationAspNetCoreDefaults.AuthenticationScheme)]
    public class CredentialTemplateController : OwnedCrudApiController<ICredentialTemplateService, CredentialTemplate>
    {
        public CredentialTemplateController(ILogger<CredentialTemplateController> logger, IAuthorizationService authorizationService, UserManager<ApplicationUser> userManager, ICredentialTemplateService service, IProductionRecordService recordService)
            : base(logger, authorizationService, userManager, service, recordService) { }

        /// <summary>
        /// Loads fragments, data fields, providers and field links, but not the owner. An unknown
        /// id answers 404 before any authorization check, and a template the user may not read is
        /// refused with a forbid result.
        /// </summary>
        public override async Task<ActionResult<CredentialTemplate>> Get(Guid objId)
        {
            var obj = await _service.Get(objId, withFragments: true, withDataFields: true, withDataProviders: true, withFieldLinks: true, withOwner: false);
            if (obj == null) return NotFound();
            var authorization = await _authorizationService.AuthorizeAsync(User, obj, Operations.Read);
            if (!authorization.Succeeded) return new ForbidResult();
            return obj;
        }
    }
}
