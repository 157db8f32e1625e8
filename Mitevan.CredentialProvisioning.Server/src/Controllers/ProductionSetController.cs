/*
 * Exposes production sets to callers who authenticate with Bearer or OpenIddict validation and
 * hold one of four roles. Reads go through the service's user-keyed GetAll before any data is
 * returned. Update refuses locked sets and then defers to the base class. SetLocked loads the set,
 * authorizes an Update on it, stores the new flag and writes a production record for the owner.
 */
using System.Security.Claims;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Mitevan.CredentialProvisioning.Server.Shared;

namespace Mitevan.CredentialProvisioning.Server.Controllers;

[ApiController]
[ManagementApi]
[Authorize(AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore",
    Roles = "Administrator,SystemUser,CredentialManager,User")]
[Route("api/[controller]/[action]")]
public class ProductionSetController : OwnedCrudApiController<IProductionSetService, ProductionSet> {
    public ProductionSetController(ILogger<ProductionSetController> logger,
        IAuthorizationService authorizationService,
        UserManager<ApplicationUser> userManager,
        IProductionSetService service,
        IProductionRecordService recordService)
        : base(logger, authorizationService, userManager, service, recordService) {
    }

    [HttpGet(Name = "GetProductionSetExtended")]
    public virtual async Task<ProductionSet?> GetExtended(Guid prodsetId, bool includeCredentials) {
        var userId = _userManager.GetUserId(HttpContext.User);
        // The set must be among the caller's GetAll results. An unknown id and one the caller does
        // not get back both return null.
        if (!_service.GetAll(userId).Any(x => x.Id == prodsetId)) {
            return null;
        }
        // includeCredentials is passed through, and the two other flags stay false.
        return await _service.Get(prodsetId, includeCredentials, false, false);
    }

    [HttpGet(Name = "GetAllProductionSetFiltered")]
    public virtual IEnumerable<ProductionSet> GetAllFiltered(ProvisioningState? filterState = null) {
        var prodsets = _service.GetAll(_userManager.GetUserId(HttpContext.User));
        // Without filterState every set for the user is returned. With it, Where filters the
        // sequence lazily.
        if (filterState.HasValue) {
            prodsets = prodsets.Where(x => x.State == filterState.Value);
        }
        return prodsets;
    }

    [HttpPost(Name = "UpdateProductionSet")]
    public override async Task<IActionResult> Update(ProductionSet obj) {
        // Locked is read from the stored copy, not from obj. A client therefore cannot unlock a
        // set by sending Locked = false through Update.
        ProductionSet? prodset = await _service.Get(obj.Id);
        if (prodset == null) {
            return NotFound();
        }
        if (prodset.Locked) {
            return Conflict("Production Set is locked.");
        }
        return await base.Update(obj);
    }

    [HttpPost(Name = "SetProductionSetLocked")]
    public virtual async Task<IActionResult> SetLocked(Guid prodsetId, bool locked) {
        var prodset = await _service.Get(prodsetId);
        if (prodset == null) {
            return NotFound();
        }

        // Access here is decided by the authorization service for Operations.Update on the loaded
        // set, not by GetAll membership.
        var authorizationResult = await _authorizationService.AuthorizeAsync(User, prodset, Operations.Update);
        if (!authorizationResult.Succeeded) {
            return new ForbidResult();
        }

        prodset.Locked = locked;
        // The set is saved before the record is created. If the update throws, no record is
        // written.
        await _service.Update(prodset);

        // The record names the API as client and the current user. The message depends on the new
        // flag, and the record is sent with prodset.OwnerId.
        await _recordService.CreateAndNotify(
            new ProductionRecord {
                LastUpdate = DateTime.UtcNow,
                Action = ProductionRecordAction.Updated,
                Client = "API",
                TargetType = "ProductionSet",
                TargetId = prodset.Id,
                Message = locked ? $"Production Set `{prodset.Name}` locked using the API." : $"Production Set `{prodset.Name}` unlocked using the API.",
                UserId = _userManager.GetUserId(HttpContext.User)
            },
            prodset.OwnerId
        );
        return Ok();
    }
}
