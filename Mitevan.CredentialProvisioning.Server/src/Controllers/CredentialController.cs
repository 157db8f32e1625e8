/*
 * Exposes credential endpoints on top of the shared CRUD controller: a filtered listing and an
 * extended create that builds a credential inside a production set. The create step looks up the
 * production set, rejects it if locked, then holds a ResourceLocker lock on its id. While the lock
 * is held, it creates the credential, links it to the set, fills matching data fields and writes a
 * production record. A finally block releases the lock. UnauthorizedAccessException maps to 401
 * and InvalidOperationException maps to 409.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Mitevan.ServerHelper;

namespace Mitevan.CredentialProvisioning.Server.Controllers
{
    [ApiController]
    [ManagementApi]
    [Route("api/[controller]/[action]")]
    [Authorize(Roles = "Administrator,SystemUser,CredentialManager", AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
    public class CredentialController : CrudApiController<ICredentialService, Credential>
    {
        /// <summary>
        /// Used to load the target production set and to attach the new credential to it.
        /// </summary>
        private readonly IProductionSetService _prodsetService;

        public CredentialController(ILogger<CredentialController> logger, IAuthorizationService authorizationService, UserManager<Shared.ApplicationUser> userManager, ICredentialService service, IProductionSetService prodsetService, IProductionRecordService recordService) : base(logger, authorizationService, userManager, service, recordService)
        {
            _prodsetService = prodsetService;
        }

        [HttpGet(Name = "GetAllCredentialFiltered")]
        public virtual IEnumerable<Credential> GetAllFiltered(ProvisioningState? filterState, Guid? prodsetId, DateTime? lastUpdateGreaterThan, int? limit)
        {
            // The flag passed to GetAll is set only when the caller filters by production set.
            var userControlled = prodsetId is not null;

            IEnumerable<Credential> query = _service.GetAll(_userManager.GetUserId(HttpContext.User), userControlled, true, false);

            if (filterState is not null)
            {
                query = query.Where(c => c.State == filterState!.Value);
            }

            if(prodsetId is not null)
            {
                query = query.Where(c => c.ProductionSets.FirstOrDefault(p => p.Id == prodsetId) is not null);
            }

            // A default DateTime, which is DateTime.MinValue, counts as no filter.
            if (lastUpdateGreaterThan is not null && lastUpdateGreaterThan != default(DateTime))
            {
                query = query.Where(c => c.LastUpdate > lastUpdateGreaterThan);
            }

            // Zero or negative limits are ignored. Take runs after every filter, so limit=5
            // returns the first five matching credentials.
            if (limit is not null && limit > 0)
            {
                query = query.Take(limit.Value);
            }

            return query;
        }

        [HttpPost(Name = "CreateCredentialExtended")]
        public virtual async Task<ActionResult<ObjectIdResponse<Guid?>>> CreateExtended(CredentialRequest cred)
        {
            try
            {
                // A missing production set is turned into a 401 by the catch below.
                var prodset = await _prodsetService.Get(cred.ProductionSetId, true, false, false) ?? throw new UnauthorizedAccessException("Cannot find associated ProductionSet.");
                
                if(prodset.Locked)
                {
                    throw new InvalidOperationException("Production Set is locked.");
                }

                // The Locked check above runs before this lock is taken. The lock covers every
                // later step until the finally block.
                ResourceLocker.Acquire(prodset.Id, -1);
                
                try
                {
                    // Falls back to "New Credential" when the label is null or empty. The template
                    // and owner are copied from the production set.
                    var credId = await _service.Create(new Credential()
                    {
                        Name = !string.IsNullOrEmpty(cred.Credential?.Label) ? cred.Credential!.Label! : "New Credential",
                        CredentialTemplateId = prodset.DefaultCredentialTemplateId,
                        OwnerId = prodset.OwnerId,
                        LastUpdate = DateTime.UtcNow
                    });

                    await _prodsetService.AddCredential(prodset.Id, credId);

                    if (cred.Credential?.Data is not null)
                    {
                        // Each key is matched case-sensitively against data field names, and keys
                        // with no matching field are skipped. GetAllData is queried again for each
                        // key.
                        var data = (IDictionary<string, object?>)cred.Credential!.Data!;

                        foreach (var key in data.Keys)
                        {
                            var field = _service.GetAllData(credId).Where(d => d.DataField.Name == key).FirstOrDefault();

                            if (field is not null)
                            {
                                // Values are stored as their ToString text, and a null value
                                // clears the field.
                                field.Value = data[key]?.ToString();
                                await _service.UpdateData(field);
                            }
                        }
                    }

                    // The record is written only after the credential is linked and its data is
                    // stored.
                    await _recordService.CreateAndNotify(new ProductionRecord()
                    {
                        LastUpdate = DateTime.UtcNow,
                        Action = ProductionRecordAction.Credential,
                        Client = "API",
                        TargetType = "Credential",
                        TargetId = credId,
                        Message = $"Credential created from the API on production set `{prodset.Name}`.",
                        UserId = _userManager.GetUserId(HttpContext.User)!
                    });

                    return Ok(new ObjectIdResponse<Guid?>() { Id = credId });
                }
                finally
                {
                    // Runs on every exit, including exceptions, so the production set's lock is
                    // always released.
                    ResourceLocker.Release(prodset.Id);
                }
            }
            catch (UnauthorizedAccessException e) { return Unauthorized(e.Message); }
            catch (InvalidOperationException e) { return Conflict(e.Message); }
        }
    }
}
