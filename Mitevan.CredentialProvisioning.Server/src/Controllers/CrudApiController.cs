/*
 * Generic base for create, read, update and delete endpoints, where T1 is the service that stores
 * T2 objects. Every action follows one path: it loads the object through the service when one
 * exists, asks the authorization service to check the Operations requirement against that object,
 * and then either returns Forbid or hands the call to the service. Update is the most involved
 * action. It checks the stored copy first and, for owned objects, the posted copy as well. It then
 * clears the database context's change tracker and detaches the owner before it saves.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Controllers
{
    /// <summary>
    /// Get, Update and Delete look objects up by Guid, so T2 must carry the Id that the service
    /// uses as its key.
    /// </summary>
    public abstract class CrudApiController<T1, T2> : ApiController where T1 : ICrudService<T2>
        where T2 : ICrudObject
    {
        protected readonly ILogger _logger;
        protected readonly IAuthorizationService _authorizationService;
        protected readonly UserManager<ApplicationUser> _userManager;
        protected readonly T1 _service;
        protected readonly IProductionRecordService _recordService;

        protected CrudApiController(ILogger logger, IAuthorizationService authorizationService,
            UserManager<ApplicationUser> userManager, T1 service,
            IProductionRecordService recordService)
        {
            _logger = logger;
            _authorizationService = authorizationService;
            _userManager = userManager;
            _service = service;
            _recordService = recordService;
        }

        [HttpPost(Name = "Create[controller]")]
        public virtual async Task<ActionResult<Guid>> Create(T2 obj)
        {
            // Nothing is stored yet, so the posted object itself is what gets authorized; on
            // success the Guid the service returns becomes the response body.
            var authorization = await _authorizationService.AuthorizeAsync(User, obj, Operations.Create);
            if (!authorization.Succeeded)
                return new ForbidResult();
            return await _service.Create(obj);
        }

        [HttpPost(Name = "Update[controller]")]
        public virtual async Task<IActionResult> Update(T2 obj)
        {
            // The stored object decides who may change it; an owned object may only be moved to an
            // owner the caller may update as well.
            var stored = await _service.Get(obj.Id);
            // An unknown id answers 404 before any authorization check runs.
            if (stored == null) return NotFound();
            var authorization = await _authorizationService.AuthorizeAsync(User, stored, Operations.Update);
            // The second check runs only when the first one passed; for objects that are not
            // owned, the result from the stored copy alone decides.
            if (authorization.Succeeded && obj is IOwnedCrudObject)
                authorization = await _authorizationService.AuthorizeAsync(User, obj, Operations.Update);
            if (!authorization.Succeeded)
                return new ForbidResult();
            else
            {
                // The stored copy read for the check is let go, so the posted object is the one saved; so is the
                // owner the check loaded onto it, whose collections may still hold that copy.
                HttpContext.RequestServices.GetRequiredService<CredentialProvisioningContext>().ChangeTracker.Clear();
                if (obj is IOwnedCrudObject owned) owned.Owner = null;
                await _service.Update(obj);
                return new OkResult();
            }
        }

        [HttpGet(Name = "Get[controller]")]
        public virtual async Task<ActionResult<T2>> Get(Guid objId)
        {
            var obj = await _service.Get(objId);
            if (obj == null) return NotFound();
            // Reading needs Operations.Read on the loaded object, and a missing object gives 404
            // before 403 is ever considered.
            var authorization = await _authorizationService.AuthorizeAsync(User, obj, Operations.Read);
            if (!authorization.Succeeded) return new ForbidResult();
            return obj;
        }

        [HttpDelete(Name = "Delete[controller]")]
        public virtual async Task<IActionResult> Delete(Guid objId)
        {
            var obj = await _service.Get(objId);
            if (obj == null) return NotFound();
            var authorization = await _authorizationService.AuthorizeAsync(User, obj, Operations.Delete);
            if (!authorization.Succeeded)
                return new ForbidResult();

            else
            {
                // The service is given the id, not the loaded object, so it deletes by key.
                await _service.Delete(objId);
                return new OkResult();
            }
        }
    }
}
