/*
 * Serves the HTTP API through which production clients work on one production set, identified by a
 * production token string passed to each action. CreateToken issues a token for a set the caller
 * can see, and GetProductionSets lists the sets open for production. Most other actions resolve
 * the token through GetProductionToken, which checks it and records its use, and then through
 * GetProductionSet. They then confirm that the credential or fragment belongs to the set's
 * Processing credentials before reading or changing it. Credential allocation needs a license key
 * and runs under a per-set ResourceLocker. State changes go to the production state service and
 * are logged as production records. GetWorker picks worker settings by fragment type and, for
 * server-side workers, uses a Refit client to authenticate, upload the template, variant and keys,
 * and optionally queue the credential.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using OpenIddict.Validation.AspNetCore;
using Mitevan.ServerHelper;
using Refit;
using System.Net.Http.Json;
using System.Security.Claims;

namespace Mitevan.CredentialProvisioning.Server.Controllers
{
    /// <summary>
    /// Callers need any one of the Administrator, SystemUser or User roles, authenticated by either
    /// JWT bearer or OpenIddict validation. Each action is reached at api/ProductionToken/{action}.
    /// </summary>
    [ApiController]
    [Route("api/[controller]/[action]")]
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Administrator,SystemUser,User",
                   AuthenticationSchemes = $"{JwtBearerDefaults.AuthenticationScheme},{OpenIddictValidationAspNetCoreDefaults.AuthenticationScheme}")]
    public class ProductionTokenController : ApiController
    {
        private readonly ILogger<ProductionTokenController> _logger;
        /// <summary>
        /// Stores the production tokens. It is used to create tokens, look them up by their string
        /// and save last-use and expiry changes.
        /// </summary>
        private readonly IProductionTokenService _service;
        private readonly IProductionSetService _prodsetService;
        private readonly ICredentialService _credentialService;
        private readonly IProductionRecordService _recordService;
        private readonly ICredentialFragmentTemplateService _credentialFragmentTemplateService;
        private readonly ICredentialKeyService _credentialKeyService;
        private readonly IProductionStateService _productionStateService;
        /// <summary>
        /// Builds a descriptor from a fragment description. GetCredentialFragmentKeys uses it to
        /// learn whether a fragment type uses keys.
        /// </summary>
        private readonly CredentialFragmentTemplateDescriptorFactory _descriptorFactoryService;
        private readonly UserManager<ApplicationUser> _userManager;
        /// <summary>
        /// Worker configuration keyed by fragment description type, such as "RFID". Its Policy
        /// decides whether the server drives the worker or the client does.
        /// </summary>
        private readonly IOptions<WorkersSettings> _workersSettings;
        /// <summary>
        /// Only DynamicExpirationDate is read from these settings, inside GetProductionToken.
        /// </summary>
        private readonly IOptions<ProductionTokenSettings> _prodTokenSettings;

        public ProductionTokenController(
            ILogger<ProductionTokenController> logger,
            UserManager<ApplicationUser> userManager,
            IProductionTokenService service,
            IProductionSetService prodsetService,
            ICredentialService credentialService,
            ICredentialFragmentTemplateService credentialFragmentTemplateService,
            ICredentialKeyService credentialKeyService,
            IProductionRecordService recordService,
            IProductionStateService productionStateService,
            CredentialFragmentTemplateDescriptorFactory descriptorFactoryService,
            IOptions<WorkersSettings> workersSettings,
            IOptions<ProductionTokenSettings> prodTokenSettings)
        {
            _logger = logger;
            _service = service;
            _prodsetService = prodsetService;
            _credentialService = credentialService;
            _recordService = recordService;
            _credentialFragmentTemplateService = credentialFragmentTemplateService;
            _credentialKeyService = credentialKeyService;
            _productionStateService = productionStateService;
            _descriptorFactoryService = descriptorFactoryService;
            _userManager = userManager;
            _workersSettings = workersSettings;
            _prodTokenSettings = prodTokenSettings;
        }

        [HttpPost(Name = nameof(CreateToken))]
        public virtual async Task<ActionResult<string>> CreateToken(ProductionTokenRequest request)
        {
            // The token is only built here. It is not stored until _service.Create, so an early
            // return below leaves nothing behind.
            var token = new ProductionToken()
            {
                Name = request.Name,
                ExpirationDate = request.ExpirationDate
            };

            // A missing id and Guid.Empty are both rejected with 400 before any ownership lookup.
            if (request.ProductionSetId == null || request.ProductionSetId == Guid.Empty) return BadRequest("Production Set is undefined");

            var requestedSetId = request.ProductionSetId.Value;
            // Ownership check: the set must be among those GetAll returns for the caller's user
            // id. An unknown set and someone else's set both give 401.
            if (!_prodsetService.GetAll(_userManager.GetUserId(HttpContext.User)).Any(p => p.Id == requestedSetId))
            {
                return Unauthorized();
            }

            // The null-forgiving operator holds because a null ProductionSetId was rejected above.
            token.ProductionSetId = request.ProductionSetId!.Value;

            // The value returned by Create is sent back to the client as the body. The client then
            // passes it as the token in the other actions.
            var id = await _service.Create(token);

            return Ok(id);
        }

        [HttpGet(Name = nameof(GetProductionSets))]
        public virtual ActionResult<IEnumerable<ProductionSet>> GetProductionSets([FromQuery] string[]? tags = null)
        {
            // Only sets still in Processing state and with a non-empty name are listed. Completed,
            // failed or unnamed sets are hidden from clients.
            var prodsets = _prodsetService.GetAll(_userManager.GetUserId(HttpContext.User))
                                .Where(p => p.State == ProvisioningState.Processing && !string.IsNullOrEmpty(p.Name));

            if (tags != null && tags.Length > 0)
            {
                // A set matches if it shares at least one tag with the query, compared as
                // case-sensitive strings. For example, tags {a,b} match ?tags=b&tags=c but not
                // ?tags=B. Sets with null Tags drop out whenever a tag filter is given.
                prodsets = prodsets.Where(p => p.Tags != null && p.Tags.Intersect(tags).Any());
            }

            return Ok(prodsets);
        }

        /// <summary>
        /// Shared token resolver used by every token-based action. An unknown token throws
        /// UnauthorizedAccessException with no message. The validity checks can be skipped, and by
        /// default each call saves a new LastUseDate. Callers turn the exception into a 401
        /// response.
        /// </summary>
        protected async Task<ProductionToken> GetProductionToken(string token, bool updateLastUse = true, bool checkValidity = true)
        {
            var tok = await _service.Get(token) ?? throw new UnauthorizedAccessException();

            if (checkValidity)
            {
                // Any state other than Valid is refused, whatever the expiration date.
                if (tok.State != ProductionTokenState.Valid)
                {
                    throw new UnauthorizedAccessException("The production token is not valid anymore.");
                }

                // A null ExpirationDate means the token never expires. Otherwise it is compared
                // with the current UTC time.
                if (tok.ExpirationDate.HasValue && tok.ExpirationDate < DateTime.UtcNow)
                {
                    throw new UnauthorizedAccessException("The production token has expired.");
                }
            }

            if (updateLastUse)
            {
                tok.LastUseDate = DateTime.UtcNow;

                // Sliding expiry: the date only moves later, and only for tokens that already have
                // one. Used at 10:00, a token expiring at 10:20 becomes 11:00. One expiring at
                // 12:00 is unchanged, and one with no date keeps none.
                if (_prodTokenSettings.Value.DynamicExpirationDate)
                {
                    var expDate = DateTime.UtcNow.AddMinutes(60);

                    if (tok.ExpirationDate != null && tok.ExpirationDate < expDate)
                    {
                        tok.ExpirationDate = expDate;
                    }
                }

                // The write happens on every resolve with updateLastUse set. Requests that resolve
                // the token twice, such as CreateCredential, save it twice.
                await _service.Update(tok);
            }

            return tok;
        }

        /// <summary>
        /// Returns the token record itself, optionally after waiting for its production set to
        /// leave Processing. The final lookup skips the validity checks, so a revoked or expired
        /// token can still be read along with its state. Only an unknown token gives 401.
        /// </summary>
        [HttpGet(Name = nameof(GetProductionToken))]
        public virtual async Task<ActionResult<ProductionToken>> GetProductionToken(CancellationToken cancellationToken, string token, bool waitForProductionCompletion)
        {
            if (waitForProductionCompletion)
            {
                // The linked source cancels when the client aborts or after 90 seconds, whichever
                // comes first.
                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                cts.CancelAfter(TimeSpan.FromSeconds(90));

                bool leave = false;

                // At most 90 s / 250 ms = 360 polls run. Each one re-validates the token and saves
                // its last use through GetProductionSet.
                while (!cts.IsCancellationRequested && !leave)
                {
                    ProductionSet prodset;
                    try
                    {
                        prodset = await GetProductionSet(token);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // An invalid or expired token, or a missing set, ends the wait early. The
                        // lookup below still runs and, without validity checks, usually returns
                        // the token.
                        break;
                    }

                    if (prodset.State != ProvisioningState.Processing)
                    {
                        leave = true;
                    }
                    else
                    {
                        // The delay does not take the cancellation token, so a cancel is noticed
                        // at the next loop check, up to 250 ms later.
                        await Task.Delay(250);
                    }
                }

            }

            try
            {
                var tok = await GetProductionToken(token, updateLastUse: true, checkValidity: false);

                return Ok(tok);
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// Resolves the token with full checks and a last-use update, then loads its set with
        /// credentials. A missing set is reported as UnauthorizedAccessException, so callers answer
        /// 401 rather than 404.
        /// </summary>
        protected async Task<ProductionSet> GetProductionSet(string token)
        {
            var tok = await GetProductionToken(token);
            var prodset = await _prodsetService.Get(tok.ProductionSetId, withCredentials: true, withProdTokens: false, withOwner: false);

            return prodset ?? throw new UnauthorizedAccessException("Cannot find associated ProductionSet.");
        }

        protected async Task<IEnumerable<Credential>> GetCredentials(string token)
        {
            var prodset = await GetProductionSet(token);
            // Only credentials still in Processing count as reachable from the token.
            // CheckCredentialIsOnToken relies on this, so finished or failed credentials are
            // refused by the per-credential actions.
            return prodset.Credentials.Where(c => c.State == ProvisioningState.Processing);
        }

        /// <summary>
        /// Creates one credential in the token's set on the client's request, then links it, logs
        /// it and locks it to the caller. A locked set gives 409, and a missing license, a bad
        /// token or a non-Client allocation strategy gives 401.
        /// </summary>
        [HttpPost(Name = "CreateCredentialOnToken")]
        public virtual async Task<ActionResult<ObjectIdResponse<Guid?>>> CreateCredential(string token)
        {
            try
            {
                // License gate: with no license key registered, the action is refused before the
                // token is even resolved.
                var mp = SharedServices.MaintenancePlan.GetSingletonInstance();

                if (string.IsNullOrEmpty(mp.LicenseKey))
                {
                    throw new UnauthorizedAccessException("Please register the Mitevan Credential Provisioning Server installation first to be able to use this feature.");
                }

                // The token is resolved here and again inside GetProductionSet, so both checks run
                // and last use is written twice.
                var tok = await GetProductionToken(token);
                var prodset = await GetProductionSet(token);

                if (prodset.Locked)
                {
                    throw new InvalidOperationException("Production Set is locked.");
                }

                // Only sets whose allocation strategy is Client let clients create credentials.
                // GetNextCredentialId handles the Infinite strategy instead.
                if (prodset.CredentialAllocation != CredentialAllocationStrategy.Client)
                {
                    throw new UnauthorizedAccessException("The credential allocation strategy doesn't allow credential allocation from client.");
                }

                // Serializes allocation per production set. Acquire is outside the try, so Release
                // in finally runs only after the lock was really taken.
                ResourceLocker.Acquire(tok.ProductionSetId);
                try
                {
                    // The new credential takes its template and owner from the set, so its data
                    // and keys follow the set's defaults.
                    var credId = await _credentialService.Create(new Credential()
                    {
                        Name = "New Credential",
                        CredentialTemplateId = prodset.DefaultCredentialTemplateId,
                        OwnerId = prodset.OwnerId,
                        LastUpdate = DateTime.UtcNow
                    });

                    // The credential is linked to the set before it is locked. Only then is it
                    // visible to GetCredentials and the membership checks.
                    await _prodsetService.AddCredential(prodset.Id, credId);
                    await _recordService.CreateAndNotify(new ProductionRecord()
                    {
                        LastUpdate = DateTime.UtcNow,
                        Action = ProductionRecordAction.Created,
                        Client = "API",
                        TargetType = "Credential",
                        TargetId = credId,
                        Message = $"Credential created from the client on production set `{prodset.Name}`.",
                        UserId = _userManager.GetUserId(HttpContext.User)
                    });
                    // The OpenIddict authorized-party claim identifies the client application. It
                    // is null when the claim is absent, for example with plain JWT bearer tokens.
                    var appid = (HttpContext.User.Identity as ClaimsIdentity)?.FindFirst(OpenIddict.Abstractions.OpenIddictConstants.Claims.AuthorizedParty)?.Value;
                    // The fresh credential is locked to the calling user and application, so it is
                    // marked as taken when the id is returned.
                    await _credentialService.Lock(credId, _userManager.GetUserId(HttpContext.User), appid);

                    return Ok(new ObjectIdResponse<Guid?>() { Id = credId });
                }
                finally
                {
                    ResourceLocker.Release(tok.ProductionSetId);
                }
            }
            catch (UnauthorizedAccessException ue)
            {
                // Token, license and strategy failures become 401 with their message.
                return Unauthorized(ue.Message);
            }
            catch (InvalidOperationException ioe)
            {
                // InvalidOperationException, raised here for a locked set, becomes 409 Conflict.
                // Other exceptions are not caught.
                return Conflict(ioe.Message);
            }
        }

        /// <summary>
        /// Hands out the next credential of the set and locks it to the caller. When none is left
        /// and the set's strategy is Infinite, a new one is created first. The rules for credId and
        /// included live in the production set service.
        /// </summary>
        [HttpGet(Name = nameof(GetNextCredentialId))]
        public virtual async Task<ActionResult<ObjectIdResponse<Guid?>>> GetNextCredentialId(string token, Guid? credId = null, bool included = false)
        {
            try
            {
                var mp = SharedServices.MaintenancePlan.GetSingletonInstance();

                // Same license gate as CreateCredential.
                if (string.IsNullOrEmpty(mp.LicenseKey))
                {
                    throw new UnauthorizedAccessException("Please register the Mitevan Credential Provisioning Server installation first to be able to use this feature.");
                }

                var tok = await GetProductionToken(token);

                // The lookup, any creation and the locking all happen under the per-set lock. This
                // keeps two clients from picking or creating the same next credential.
                ResourceLocker.Acquire(tok.ProductionSetId);
                try
                {
                    var nextId = await _prodsetService.GetNextCredentialId(tok.ProductionSetId, credId, included);

                    if (nextId == null)
                    {
                        // Loaded only on the empty path. This resolves the token again while the
                        // lock is held.
                        var prodset = await GetProductionSet(token);

                        if (prodset.CredentialAllocation == CredentialAllocationStrategy.Infinite)
                        {
                            // The locked-set check only guards automatic creation. Handing out an
                            // existing credential is not blocked by it.
                            if (prodset.Locked)
                            {
                                throw new InvalidOperationException("Production Set is locked.");
                            }

                            _logger.LogInformation("No next credential but production lifetime set to Automatic, creating a new one...");

                            // Automatically created credentials take the set's default template
                            // and owner, like those from CreateCredential.
                            nextId = await _credentialService.Create(new Credential()
                            {
                                Name = "Automatically Created Credential",
                                CredentialTemplateId = prodset.DefaultCredentialTemplateId,
                                OwnerId = prodset.OwnerId,
                                LastUpdate = DateTime.UtcNow
                            });

                            if (nextId != null)
                            {
                                // Creation is followed by linking and a production record, in the
                                // same order as in CreateCredential.
                                await _prodsetService.AddCredential(prodset.Id, nextId!.Value);
                                await _recordService.CreateAndNotify(new ProductionRecord()
                                {
                                    LastUpdate = DateTime.UtcNow,
                                    Action = ProductionRecordAction.Created,
                                    Client = "API",
                                    TargetType = "Credential",
                                    TargetId = nextId!.Value,
                                    Message = $"Credential automatically created following the Infinite lifetime of the production set `{prodset.Name}`.",
                                    UserId = _userManager.GetUserId(HttpContext.User)
                                });
                            }
                        }
                    }

                    if (nextId != null)
                    {
                        // Whether the credential already existed or was just created, it is locked
                        // to the calling user and authorized-party application.
                        var appid = (HttpContext.User.Identity as ClaimsIdentity)?.FindFirst(OpenIddict.Abstractions.OpenIddictConstants.Claims.AuthorizedParty)?.Value;
                        await _credentialService.Lock(nextId!.Value, _userManager.GetUserId(HttpContext.User), appid);
                    }

                    // When nothing is available and no credential is created, the response is 200
                    // with a null Id.
                    return Ok(new ObjectIdResponse<Guid?>() { Id = nextId });
                }
                finally
                {
                    ResourceLocker.Release(tok.ProductionSetId);
                }
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpGet(Name = nameof(GetPreviousCredentialId))]
        public virtual async Task<ActionResult<ObjectIdResponse<Guid?>>> GetPreviousCredentialId(string token, Guid credId)
        {
            try
            {
                var credentials = await GetCredentials(token);
                // Walks the set's Processing credentials in their loaded order up to credId and
                // keeps the unlocked ones. With [A locked, B, C, D] and credId D, this gives B, C
                // and returns C. If credId is first the result is null. If it is absent, the whole
                // list is scanned.
                var prevCredential = credentials.TakeWhile(c => c.Id != credId).Where(c => c.State == ProvisioningState.Processing && !c.Locked);

                return Ok(new ObjectIdResponse<Guid?>() { Id = prevCredential.LastOrDefault()?.Id });
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// Membership test used by most per-credential actions. The credential must be among the
        /// token set's Processing credentials. Token or set failures throw
        /// UnauthorizedAccessException instead of returning false.
        /// </summary>
        protected async Task<bool> CheckCredentialIsOnToken(string token, Guid credId)
        {
            var credentials = await GetCredentials(token);

            return credentials.Any(c => c.Id == credId);
        }

        [HttpGet(Name = "GetTokenCredential")]
        public virtual async Task<ActionResult<CredentialBase>> GetCredential(string token, Guid credId)
        {
            try
            {
                // Not belonging to the token gives a bare 401. Token failures give a 401 carrying
                // the exception message.
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                var credential = await _credentialService.Get(credId);

                return credential == null ? NotFound() : Ok(credential);
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpGet(Name = "GetTokenCredentialData")]
        public virtual async Task<ActionResult<IEnumerable<CredentialDataValue>>> GetCredentialData(string token, Guid credId, DateTime? updatedAfter = null)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                // All data values of the credential. These include fields the client cannot
                // update, since that flag is only checked on writes.
                var data = _credentialService.GetAllData(credId);

                if (updatedAfter != null)
                {
                    // The comparison is strict. With updatedAfter 12:00:00, a value updated at
                    // exactly 12:00:00 is left out and one at 12:00:01 is kept.
                    data = data.Where(d => d.LastUpdate > updatedAfter.Value);
                }

                return Ok(data);
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// PUT variant: for this API controller, the string value binds from the query string.
        /// </summary>
        [HttpPut(Name = nameof(UpdateCredentialDataValue))]
        public virtual Task<IActionResult> UpdateCredentialDataValue(string token, Guid credId, Guid dataId, string value)
        {
            return UpdateCredentialDataValue_(token, credId, dataId, value);
        }

        /// <summary>
        /// POST variant: the value is read from the request body, for values too long or awkward
        /// for a query string. Both variants share one implementation.
        /// </summary>
        [HttpPost(Name = nameof(UpdateCredentialDataValueEx))]
        public virtual Task<IActionResult> UpdateCredentialDataValueEx(string token, Guid credId, Guid dataId, [FromBody] string value)
        {
            return UpdateCredentialDataValue_(token, credId, dataId, value);
        }

        protected async Task<IActionResult> UpdateCredentialDataValue_(string token, Guid credId, Guid dataId, string value)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                // The data item is searched only within this credential. A dataId belonging to
                // another credential is not found and is refused like a forbidden field.
                var data = _credentialService.GetAllData(credId).Where(d => d.Id == dataId).FirstOrDefault();

                // Both a missing field and a field without AllowUpdateByClient give 401, so the
                // client cannot tell them apart.
                if (data == null || !data.DataField.AllowUpdateByClient)
                {
                    return Unauthorized();
                }

                // The value is stored as given. No type or format check is made here.
                data.Value = value;

                await _credentialService.UpdateData(data);

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpPut(Name = nameof(UpdateCredentialDataValueByName))]
        public virtual Task<IActionResult> UpdateCredentialDataValueByName(string token, Guid credId, string name, string value)
        {
            return UpdateCredentialDataValueByName_(token, credId, name, value);
        }

        [HttpPost(Name = nameof(UpdateCredentialDataValueByNameEx))]
        public virtual Task<IActionResult> UpdateCredentialDataValueByNameEx(string token, Guid credId, string name, [FromBody] string value)
        {
            return UpdateCredentialDataValueByName_(token, credId, name, value);
        }

        /// <summary>
        /// Same flow as updating by id, but the field is matched by DataField.Name with
        /// case-sensitive string equality. If several fields share a name, the first one returned
        /// wins.
        /// </summary>
        protected virtual async Task<IActionResult> UpdateCredentialDataValueByName_(string token, Guid credId, string name, string value)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                // First matching data value by field name, in the order GetAllData returns them.
                var data = _credentialService.GetAllData(credId).Where(d => d.DataField.Name == name).FirstOrDefault();

                if (data == null || !data.DataField.AllowUpdateByClient)
                {
                    return Unauthorized();
                }

                data.Value = value;

                await _credentialService.UpdateData(data);

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpGet(Name = nameof(GetMissingDynamicFragmentTemplates))]
        public virtual async Task<ActionResult<IDictionary<Guid, CredentialFragmentTemplateBase[]?>>> GetMissingDynamicFragmentTemplates(string token, Guid credId)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                // A null result from the service becomes 404. An empty dictionary is returned as
                // is.
                var tplsets = await _credentialService.GetMissingDynamicFragmentTemplates(credId);

                if (tplsets == null)
                {
                    return NotFound();
                }

                // Each template is cut down to Id, Name and FragmentDescription, so the client
                // gets no other template properties.
                var res = tplsets.ToDictionary(kvp => kvp.Key,
                    kvp => kvp.Value.Select(tpl => new CredentialFragmentTemplateBase()
                    {
                        Id = tpl.Id,
                        Name = tpl.Name,
                        FragmentDescription = tpl.FragmentDescription
                    }).ToArray());

                return Ok(res);
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// Attaches a fragment to the credential for dynamic template dynId, built from the
        /// template fragmentTemplateId the client chose. The credential must be on the token and
        /// not yet reviewed, and the template must share its owner.
        /// </summary>
        [HttpPut(Name = nameof(CreateManualDynamicFragment))]
        public virtual async Task<ActionResult<Guid?>> CreateManualDynamicFragment(string token, Guid credId, Guid dynId, Guid fragmentTemplateId)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                // Loaded without production sets, data or locks, since only Reviewed and OwnerId
                // are needed.
                var credential = await _credentialService.Get(credId, withProductionSets: false, withData: false, withLocks: false);

                if (credential == null)
                {
                    return NotFound();
                }

                // Once a credential is marked as reviewed, its fragments can no longer be added by
                // the client.
                if (credential.Reviewed)
                {
                    _logger.LogError("Credential `{0}` is already marked as reviewed.", credId);
                    return Unauthorized();
                }

                var fragmentTemplate = await _credentialFragmentTemplateService.Get(fragmentTemplateId);

                // Owner matching stops a client from attaching a template owned by someone else.
                // Both a missing template and a different owner give 401.
                if (fragmentTemplate == null || credential.OwnerId != fragmentTemplate.OwnerId)
                {
                    return Unauthorized();
                }

                // The fragment copies the template's parameter values and a clone of its
                // description, so later edits to the template do not change this fragment. A null
                // DefaultPriority becomes priority 0.
                var fragmentId = await _credentialService.AddFragment(new CredentialFragment()
                {
                    CredentialId = credId,
                    FragmentTemplateLink = new CredentialTemplateFragmentTemplate
                    {
                        FragmentTemplateId = fragmentTemplateId,
                        Parameters = fragmentTemplate.Parameters.Select(p => new CredentialTemplateFragmentTemplateParameter { CredentialFragmentTemplateParameterId = p.Id, Value = p.Value }).ToList(),
                        LastUpdate = DateTime.UtcNow
                    },
                    DynamicFragmentTemplateId = dynId,
                    FragmentDescription = fragmentTemplate.FragmentDescription.Clone() as FragmentDescription,
                    Priority = fragmentTemplate.DefaultPriority.GetValueOrDefault(0),
                    LastUpdate = DateTime.UtcNow
                });

                return Ok(fragmentId);
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpGet(Name = nameof(GetCredentialFragments))]
        public virtual async Task<ActionResult<IEnumerable<CredentialFragmentResponse>>> GetCredentialFragments(string token, Guid credId)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                var credential = await _credentialService.Get(credId);

                // Fragments are sorted by ascending Priority, so 0 comes before 10. OrderBy is
                // stable, so equal priorities keep their stored order.
                return credential == null ? NotFound() : Ok(credential.Fragments.OrderBy(f => f.Priority));
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpPut(Name = nameof(PrepareCredentialFragment))]
        public virtual async Task<IActionResult> PrepareCredentialFragment(string token, Guid fragmentId)
        {
            // Only checks that the fragment exists and that its credential is in the token's set,
            // then answers 200.
            try
            {
                var prodset = await GetProductionSet(token);
                var fragment = await _credentialService.GetFragment(fragmentId, false);

                if (fragment == null)
                {
                    return NotFound();
                }

                // Unlike GetCredentials, this list holds the set's credentials in every state.
                // Contains uses the Credential type's equality.
                if (!prodset.Credentials.Contains(fragment.Credential))
                {
                    return Unauthorized();
                }

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpPut(Name = nameof(ChangeCredentialState))]
        public virtual async Task<IActionResult> ChangeCredentialState(string token, Guid credId, ProvisioningState state, string? stateReason = null)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                // The credential is reloaded because the state check below and the state service
                // need its current record.
                var credential = await _credentialService.Get(credId);

                if (credential == null)
                {
                    return NotFound();
                }

                // Only a credential still in Processing may change state, so the client can set a
                // final state once.
                if (credential.State != ProvisioningState.Processing)
                {
                    return Unauthorized("Credential State is not default.");
                }

                // The state is changed before the record is written. If the change throws, no
                // record is made.
                await _productionStateService.ChangeCredentialState(credential, state, stateReason);
                await _recordService.CreateAndNotify(new ProductionRecord()
                {
                    LastUpdate = DateTime.UtcNow,
                    Action = ProductionRecordAction.StateChanged,
                    Client = "API",
                    TargetType = "Credential",
                    TargetId = credential.Id,
                    Message = $"Credential state changed to `{state}`.",
                    UserId = _userManager.GetUserId(HttpContext.User)
                });

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpPut(Name = nameof(ReleaseCredentialLock))]
        public virtual async Task<IActionResult> ReleaseCredentialLock(string token, Guid credId)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                var credential = await _credentialService.Get(credId);

                if (credential == null)
                {
                    return NotFound();
                }

                // Releasing does nothing for an unlocked or non-Processing credential, but still
                // answers 200, so repeated calls are harmless.
                if (credential.State == ProvisioningState.Processing && credential.Locked)
                {
                    await _credentialService.ReleaseLock(credential.Id);
                }

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpPut(Name = nameof(ChangeCredentialFragmentState))]
        public virtual async Task<IActionResult> ChangeCredentialFragmentState(string token, Guid fragmentId, ProvisioningState state, string? stateReason = null)
        {
            try
            {
                // The fragment is looked up before the token is checked, so an unknown fragment
                // gives 404 even with a bad token.
                var fragment = await _credentialService.GetFragment(fragmentId, withTemplate: false);

                if (fragment == null)
                {
                    return NotFound();
                }

                // As with credentials, only a fragment still in Processing may change state.
                if (fragment.State != ProvisioningState.Processing)
                {
                    return Unauthorized("Fragment State is not default.");
                }

                if (!await CheckCredentialIsOnToken(token, fragment.CredentialId))
                {
                    return Unauthorized();
                }

                await _productionStateService.ChangeCredentialFragmentState(fragment, state, stateReason);
                // The record targets the parent credential, not the fragment, and names the
                // fragment by its description type.
                await _recordService.CreateAndNotify(new ProductionRecord()
                {
                    LastUpdate = DateTime.UtcNow,
                    Action = ProductionRecordAction.StateChanged,
                    Client = "API",
                    TargetType = "Credential",
                    TargetId = fragment.CredentialId,
                    Message = $"Credential Fragment (type {fragment.FragmentDescription.Type}) state changed to `{state}`.",
                    UserId = _userManager.GetUserId(HttpContext.User)
                });

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpPut(Name = nameof(ChangeProductionSetState))]
        public virtual async Task<IActionResult> ChangeProductionSetState(string token, ProvisioningState state, string? stateReason = null)
        {
            try
            {
                var prodset = await GetProductionSet(token);

                if (prodset == null)
                {
                    return Unauthorized();
                }

                // A set whose state is no longer Processing cannot be changed again from the
                // client.
                if (prodset.State != ProvisioningState.Processing)
                {
                    return Unauthorized("Production Set State is not default.");
                }

                // Sets with the Never completion strategy cannot have their state changed from the
                // client while in production.
                if ( prodset.Completion == CompletionStrategy.Never )
                {
                    return Unauthorized("Production Set Completion is set to Never, state cannot be changed during production.");
                }

                await _productionStateService.ChangeProductionSetState(prodset, state, stateReason);
                await _recordService.CreateAndNotify(new ProductionRecord()
                {
                    LastUpdate = DateTime.UtcNow,
                    Action = ProductionRecordAction.StateChanged,
                    Client = "API",
                    TargetType = "ProductionSet",
                    TargetId = prodset.Id,
                    Message = $"ProductionSet state changed to `{state}`.",
                    UserId = _userManager.GetUserId(HttpContext.User)
                });

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// Tells the client how to reach the worker for a fragment. The worker is chosen by the
        /// fragment template's description type. A fragment without a template, or a type without
        /// worker settings, gives 400.
        /// </summary>
        [HttpGet(Name = nameof(GetWorker))]
        public virtual async Task<ActionResult<GetWorkerResponse>> GetWorker(string token, Guid fragmentId)
        {
            try
            {
                // Loaded with its template, because the worker type and the template upload both
                // need it.
                var fragment = await _credentialService.GetFragment(fragmentId, withTemplate: true);

                if (fragment == null)
                {
                    return NotFound();
                }

                if (!await CheckCredentialIsOnToken(token, fragment.CredentialId))
                {
                    return Unauthorized();
                }

                if (fragment.FragmentTemplate != null)
                {
                    var workerSettings = _workersSettings.Value.Get(fragment.FragmentTemplate.FragmentDescription.Type);

                    if (workerSettings != null)
                    {
                        // For server-side workers this also uploads the template and may queue the
                        // credential before answering.
                        return Ok(await GetWorkerResponse(fragment, workerSettings));
                    }
                }

                return BadRequest();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// Returns a full fragment template, but only for types whose worker policy is Client. Some
        /// Processing credential on the token must also have a fragment made from that template.
        /// </summary>
        [HttpGet(Name = "GetTokenCredentialFragmentTemplate")]
        public virtual async Task<ActionResult<CredentialFragmentTemplate>> GetCredentialFragmentTemplate(string token, Guid fragmentTemplateId)
        {
            try
            {
                // The template is loaded before the token is checked, so an unknown template gives
                // 404 even with a bad token.
                var fragmentTemplate = await _credentialFragmentTemplateService.Get(fragmentTemplateId);

                if (fragmentTemplate == null)
                {
                    return NotFound();
                }

                var workerSettings = _workersSettings.Value.Get(fragmentTemplate.FragmentDescription.Type);

                if (workerSettings == null || workerSettings.Policy != WorkerPolicy.Client)
                {
                    return Unauthorized();
                }

                var credentials = await GetCredentials(token);

                // Any fragment of any reachable credential is enough. The check is not tied to one
                // credential.
                if (!credentials.Any(c => c.Fragments.Where(f => f.FragmentTemplateId == fragmentTemplateId).Any()))
                {
                    return Unauthorized();
                }

                return Ok(fragmentTemplate);
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// Returns credential keys in one of two modes. With fragmentId, the fragment's type must
        /// use keys: Volatile scope derives keys from the credential's data, and Global scope needs
        /// a Client worker policy. Without fragmentId, only Global keys for the calling user are
        /// given, under the "RFID" worker's Client policy. In both modes, keys are limited to the
        /// set's owner.
        /// </summary>
        [HttpGet(Name = "GetTokenCredentialFragmentKeys")]
        public virtual async Task<ActionResult<CredentialKey[]>> GetCredentialFragmentKeys(string token,
                                                                                           Guid? fragmentId,
                                                                                           CredentialKeyScope scope,
                                                                                           DateTime? updatedAfter = null,
                                                                                           [FromQuery] Guid[]? keyIds = null)
        {
            try
            {
                CredentialFragmentTemplate? fragmentTemplate;
                CredentialFragmentTemplateDescriptorService? descriptor;
                string? userId = null;

                IEnumerable<CredentialDataValue>? data = null;

                if (fragmentId.HasValue)
                {
                    var fragment = await _credentialService.GetFragment(fragmentId.Value);
                    if (fragment == null)
                    {
                        return NotFound();
                    }

                    // The fragment's credential must be a Processing credential of the token's
                    // set, otherwise 401.
                    var credential = (await GetCredentials(token)).Where(c => c.Id == fragment.CredentialId).FirstOrDefault();
                    if (credential == null)
                    {
                        return Unauthorized();
                    }

                    if (!fragment.FragmentTemplateId.HasValue)
                    {
                        return BadRequest();
                    }

                    fragmentTemplate = await _credentialFragmentTemplateService.Get(fragment.FragmentTemplateId.Value);

                    // A template that is missing or has no description gives an empty key list
                    // instead of an error.
                    if (fragmentTemplate?.FragmentDescription == null)
                    {
                        return Ok(Array.Empty<CredentialKey>());
                    }

                    descriptor = _descriptorFactoryService.Create(fragmentTemplate.FragmentDescription);

                    // Fragment types whose descriptor does not use keys also get an empty list.
                    if (descriptor == null || !descriptor.UseKeys)
                    {
                        return Ok(Array.Empty<CredentialKey>());
                    }

                    if (scope == CredentialKeyScope.Volatile)
                    {
                        // Volatile keys are derived from the credential's data values, so the data
                        // is loaded once and passed to the key service.
                        data = _credentialService.GetAllData(credential.Id).ToList();
                    }
                    else if (scope == CredentialKeyScope.Global)
                    {
                        var workerSettings = _workersSettings.Value.Get(fragmentTemplate.FragmentDescription.Type);

                        if (workerSettings == null || workerSettings.Policy != WorkerPolicy.Client)
                        {
                            return Unauthorized();
                        }
                    }
                    else
                    {
                        return Unauthorized("Bad key scope.");
                    }
                }
                else
                {
                    // userId is only set in this branch. In the fragment branch it stays null when
                    // passed to the key service.
                    userId = _userManager.GetUserId(HttpContext.User);

                    if (string.IsNullOrEmpty(userId))
                    {
                        return Unauthorized();
                    }

                    if (scope != CredentialKeyScope.Global)
                    {
                        return Unauthorized("Bad key scope.");
                    }

                    // The no-fragment mode is tied to the "RFID" worker settings, whatever the
                    // set's fragments are.
                    var workerSettings = _workersSettings.Value.Get("RFID");

                    if (workerSettings == null || workerSettings.Policy != WorkerPolicy.Client)
                    {
                        return Unauthorized();
                    }
                }

                var keys = _credentialKeyService.GetAll(userId, scope, updatedAfter, data);

                // This runs in both modes, so a valid token is needed even when no fragment is
                // given. A bad token ends in 401 here.
                var prodset = await GetProductionSet(token);

                if (prodset != null)
                {
                    // Keys are limited to the owner of the token's set, so clients only see keys
                    // of that owner.
                    keys = keys.Where(k => k.OwnerId == prodset.OwnerId);
                }

                if (keyIds != null)
                {
                    // A non-null keyIds limits the result to those ids. An empty array matches no
                    // key and yields an empty list.
                    keys = keys.Where(k => keyIds.Contains(k.Id));
                }

                return Ok(keys);
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        [HttpPut(Name = nameof(NotifyCredentialQueued))]
        public virtual async Task<IActionResult> NotifyCredentialQueued(string token, Guid credId)
        {
            try
            {
                if (!await CheckCredentialIsOnToken(token, credId))
                {
                    return Unauthorized();
                }

                var credential = await _credentialService.Get(credId);

                if (credential == null)
                {
                    return NotFound();
                }

                // The credential is reloaded and handed to the service as an entity, not by id.
                // Any further effect is up to the service.
                await _credentialService.Queued(credential);

                return Ok();
            }
            catch (UnauthorizedAccessException ue)
            {
                return Unauthorized(ue.Message);
            }
        }

        /// <summary>
        /// Builds the worker answer according to the worker policy. For Server, it authenticates,
        /// makes sure the worker has the template, variant and keys, and can queue the credential.
        /// Cloud throws NotSupportedException, which GetWorker does not catch. Client and unknown
        /// policies return a null Address and no token.
        /// </summary>
        protected async Task<GetWorkerResponse> GetWorkerResponse(CredentialFragment fragment, WorkerSettings workerSettings)
        {
            var response = new GetWorkerResponse();
            var fragmentTemplateLink = fragment.FragmentTemplateLink;
            var fragmentTemplate = fragmentTemplateLink.FragmentTemplate;

            switch (workerSettings.Policy)
            {
                case WorkerPolicy.Server:
                    // The client is given the public address when one is set. The server itself
                    // always calls the worker at its internal Address.
                    response.Address = string.IsNullOrEmpty(workerSettings.PublicAddress) ? workerSettings.Address : workerSettings.PublicAddress;
                    // First authentication has no context. It is replaced below when the
                    // credential is queued from the server.
                    response.AuthToken = await CreateWorkerAuthToken(workerSettings.Address, workerSettings.GetApiKey(), null);

                    var refitConfig = CreateRefitSettings();

                    // The getter reads response.AuthToken each time a request is sent. With no API
                    // key configured, the token is null and an empty header value is sent.
                    refitConfig.AuthorizationHeaderValueGetter = (req, cancel) => ValueTask.FromResult(response.AuthToken?.TokenValue ?? string.Empty);

                    var worker = RestService.For<Worker.API.IWorkerAPI>(workerSettings.Address, refitConfig);
                    // The template revision is its LastUpdate in Unix seconds. For example,
                    // 1970-01-01 00:01:40 UTC gives 100, so any update of a second or more makes
                    // the worker reload.
                    long revision = ((DateTimeOffset)fragmentTemplate.LastUpdate).ToUnixTimeSeconds();

                    // Upload is skipped when the worker already has this id at this revision.
                    if (!await worker.HasTemplate(fragmentTemplate.Id.ToString(), revision))
                    {
                        // Without content the upload cannot proceed. The InvalidOperationException
                        // is not mapped by GetWorker.
                        var content = fragmentTemplate.Content ?? throw new InvalidOperationException("Fragment template content is empty.");

                        var res = await worker.LoadTemplate(fragmentTemplate.Id.ToString(),
                                                            content,
                                                            revision);

                        if (fragmentTemplate.FragmentDescription.Type == "RFID" && !fragmentTemplate.FragmentDescription.IsRFIDLowFrequency())
                        {
                            // Global keys of the template's owner are pushed only together with a
                            // fresh upload of an RFID template that is not low-frequency.
                            var keys = _credentialKeyService.GetAll(null, scope: CredentialKeyScope.Global)
                                                            .Where(k => k.OwnerId == fragmentTemplate.OwnerId);

                            await worker.LoadKeys(keys.ToArray());
                        }
                    }

                    if (fragmentTemplateLink.VariantCode != null)
                    {
                        revision = ((DateTimeOffset)fragmentTemplateLink.LastUpdate).ToUnixTimeMilliseconds();

                        // A variant is sent only when the worker lacks this template-and-variant
                        // pair. Its parameters are the link's effective parameters.
                        if (!await worker.HasTemplateVariant(fragmentTemplate.Id.ToString(), fragmentTemplateLink.VariantCode))
                        {
                            var res = await worker.LoadTemplateVariant(fragmentTemplate.Id.ToString(),
                                                                       fragmentTemplateLink.VariantCode,
                                                                       fragmentTemplateLink.EffectiveParameters.ToArray());
                        }
                    }

                    if (workerSettings.QueueFromServer)
                    {
                        // With its data: the queue item and the Volatile keys are made from it.
                        var credential = await _credentialService.Get(fragment.CredentialId, withProductionSets: false, withData: true, withLocks: false);

                        if (credential != null)
                        {
                            // The server credential, loaded with its data, is converted to the
                            // worker's format. A null result skips queuing and clears the token.
                            var data = WorkerCredentialBase.FromServerCredential(credential);
                            
                            if (data != null)
                            {
                                // Volatile keys are derived from this credential's data and
                                // limited to the template owner. They are attached only when there
                                // is at least one.
                                var keys = _credentialKeyService.GetAll(null, scope: CredentialKeyScope.Volatile, data: credential.Data)
                                                                .Where(k => k.OwnerId == fragmentTemplate.OwnerId)
                                                                .ToArray();
                                
                                if (keys != null && keys.Length > 0)
                                {
                                    data.VolatileKeys = keys;
                                }
                                
                                // The queue item is created for this template and variant. Its id
                                // becomes the context of a second authentication, whose token
                                // replaces the first in the response.
                                var id = await worker.AddToQueue(fragmentTemplate.Id.ToString(), data, fragmentTemplateLink.VariantCode);
                                response.AuthToken = await CreateWorkerAuthToken(workerSettings.Address, workerSettings.GetApiKey(), id.Id);
                            }
                            else
                            {
                                // With nothing queued, no auth token is returned to the client.
                                response.AuthToken = null;
                            }
                        }
                        else
                        {
                            response.AuthToken = null;
                        }
                    }

                    break;

                case WorkerPolicy.Cloud:
                    throw new NotSupportedException("Cloud worker policy is not supported.");

                case WorkerPolicy.Client:
                default:
                    // Client-policy workers are run by the client itself, so no address or token
                    // is given.
                    response.Address = null;
                    break;
            }

            return response;

        }

        /// <summary>
        /// A new settings object per client, so setting the authorization getter in
        /// GetWorkerResponse does not affect clients built elsewhere.
        /// </summary>
        private static RefitSettings CreateRefitSettings()
        {
            return new RefitSettings()
            {
                ContentSerializer = new SystemTextJsonContentSerializer(LCPSerializationHelper.CreateSerializerOptions())
            };
        }

        protected async Task<Contracts.Models.AuthenticationToken?> CreateWorkerAuthToken(string address, string apiKey, string? context)
        {
            // With no API key configured, no request is made and the caller gets a null token.
            if (string.IsNullOrEmpty(apiKey))
            {
                return null;

            }

            var worker = RestService.For<Worker.API.IWorkerAPI>(address, CreateRefitSettings());

            // Context is passed through unchanged. It is null on the first authentication and the
            // queue item id after queuing.
            return await worker.Authenticate(new Contracts.Models.AuthenticateWithAPIKeyRequest()
            {
                ApiKey = apiKey,
                Context = context
            });
        }
    }
}
