/*
 * Extends the generic CRUD controller for objects that have an owner. It adds list endpoints that
 * pass the signed-in user's id to the service's GetAll, so each caller gets the result for their
 * own id rather than a global list.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Server.Controllers;

public abstract class OwnedCrudApiController<T1, T2> : CrudApiController<T1, T2>
    where T1 : IOwnedCrudService<T2> where T2 : IOwnedCrudObject {
    protected OwnedCrudApiController(ILogger logger,
        IAuthorizationService authorizationService,
        UserManager<ApplicationUser> userManager,
        T1 service,
        IProductionRecordService recordService)
        : base(logger, authorizationService, userManager, service, recordService) { }

    [HttpGet(Name = "GetAll[controller]")]
    public virtual IEnumerable<T2> GetAll() {
        return _service.GetAll(_userManager.GetUserId(HttpContext.User));
    }

    [HttpGet(Name = "GetAllIds[controller]")]
    public virtual Guid[] GetAllIds() {
        // Builds on GetAll, so the ids come from the same user-keyed list.
        return GetAll().Select(x => x.Id).ToArray();
    }
}
