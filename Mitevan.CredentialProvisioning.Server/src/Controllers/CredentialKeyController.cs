/*
 * Exposes credential keys through a management API for administrators, system users and template
 * managers, building on a generic owned CRUD base controller. Get reuses the base lookup and its
 * checks, then blanks the key's Value before returning it. GetAllFiltered lists the caller's keys,
 * optionally narrowed by key type, and returns only their id and name.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Controllers
{
    /// <summary>
    /// A caller authenticated by either listed scheme needs any one of the three roles.
    /// </summary>
    [ApiController]
    [ManagementApi]
    [Route("api/[controller]/[action]")]
    [Authorize(Roles =
            nameof(BuiltInRoleNames.Administrator) + "," +
            nameof(BuiltInRoleNames.SystemUser) + "," +
            nameof(BuiltInRoleNames.TemplateManager),
        AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
    public class CredentialKeyController(
        ILogger<CredentialKeyController> logger,
        IAuthorizationService authorizationService,
        UserManager<ApplicationUser> userManager,
        ICredentialKeyService service,
        IProductionRecordService recordService
    ) : OwnedCrudApiController<ICredentialKeyService, CredentialKey>(logger, authorizationService, userManager, service, recordService)
    {
        [HttpGet(Name = "Get[controller]")]
        public override async Task<ActionResult<CredentialKey>> Get(Guid objId)
        {
            var result = await base.Get(objId);

            // The actual key value is never sent to the client.
            if (result.Value != null)
            {
                // Only Value is cleared, and all other fields are returned unchanged.
                result.Value.Value = null;
            }

            // NotFound and Forbid pass through as they are.
            return result;
        }

        [HttpGet(Name = "GetAllCredentialKeysFiltered")]
        public virtual IEnumerable<CredentialKeyItem> GetAllFiltered([FromQuery] string[]? keyTypes)
        {
            // The caller's user id, read from the request's claims principal, is what scopes
            // GetAll.
            var keys = _service.GetAll(_userManager.GetUserId(HttpContext.User));
            // Without keyTypes (the query binds a missing array as an empty one) every owned key is
            // returned.
            if (keyTypes is { Length: > 0 })
                keys = keys.Where(k => keyTypes.Contains(k.KeyType));
            // The projection is deferred LINQ, so filtering and mapping run only when the response
            // is serialized.
            return keys.Select(k => new CredentialKeyItem
            {
                Id = k.Id,
                Name = k.Name
            });
        }
    }
}
