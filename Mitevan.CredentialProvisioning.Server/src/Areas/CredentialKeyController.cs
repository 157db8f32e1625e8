/*
 * An MVC controller in the CredentialTemplate area that lists, shows, creates, edits, deletes and
 * clones credential keys through ICredentialKeyService. Every action that targets one key loads it
 * first and returns 404 when it is missing. It then asks IAuthorizationService whether the user
 * may perform the matching operation on that key before it renders or changes anything. Posted
 * forms go through CheckViewModel, which checks the owner team and copies form fields onto a new
 * or already loaded entity. When a post fails with an exception, the action renders its view again
 * instead of surfacing the error.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;
using Mitevan.CredentialProvisioning.Server.Areas;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Shared.Utils;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas
{
    /// <summary>
    /// Only users in the TemplateManager role reach any action here, and the per-key authorization
    /// checks below apply on top of that role check.
    /// </summary>
    [Area("CredentialTemplate")]
    [Authorize(Roles = "TemplateManager")]
    public class CredentialKeyController : Controller
    {
        protected readonly ILogger<CredentialKeyController> _logger;
        protected readonly IAuthorizationService _authorizationService;
        protected readonly ICredentialKeyService _service;
        protected readonly ITeamService _teamService;
        protected readonly ICredentialFragmentTemplateService _fragmentService;
        protected readonly IProductionSetService _productionSetService;
        protected readonly ITagService _tagService;
        protected readonly UserManager<ApplicationUser> _userManager;

        public CredentialKeyController(ILogger<CredentialKeyController> logger, IAuthorizationService authorizationService, UserManager<ApplicationUser> userManager, ICredentialKeyService service, ITeamService teamService, ICredentialFragmentTemplateService fragmentService, IProductionSetService productionSetService, ITagService tagService)
        {
            _logger = logger;
            _authorizationService = authorizationService;
            _service = service;
            _teamService = teamService;
            _productionSetService = productionSetService;
            _fragmentService = fragmentService;
            _tagService = tagService;
            _userManager = userManager;
        }

        // GET: CredentialKeyController
        public ActionResult Index(string? tag = null)
        {
            ViewData["Avatar"] = "keys";
            ViewData["CurrentTag"] = tag;
            // The key set comes from the service for the current user, and the tag filter is
            // applied to that result afterwards.
            var keys = _service.GetAll(_userManager.GetUserId(HttpContext.User), null, null, null);

            if (!string.IsNullOrEmpty(tag))
            {
                // The match ignores case, so tag "Prod" selects a key tagged "prod". A key whose
                // Tags is null is dropped, because `?.Any` yields null and `null == true` is
                // false.
                keys = keys.Where(k => k.Tags?.Any(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase)) == true);
            }

            return View(keys);
        }

        public IActionResult GetAll()
        {
            var keys = _service.GetAll(_userManager.GetUserId(HttpContext.User), null, null, null);

            // Only Id and Name are projected, so the JSON list carries no other key fields.
            var res = keys.Select(k => new

                    Contracts.Models.CredentialKeyItem()
                    {
                        Id = k.Id,
                        Name = k.Name
                    });

            return Json(res);
        }

        // GET: CredentialKeyController/Details/5
        public async Task<IActionResult> Details(Guid id)
        {
            var key = await _service.Get(id);
            if (key == null)
            {
                return NotFound();
            }

            var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Read);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            return View(key);
        }


        /// <summary>
        /// Teams come from the team service for the current user, with Id as the option value and
        /// Name as the shown text.
        /// </summary>
        protected SelectList CreateTeamList()
        {
            return new SelectList(_teamService.GetAll(_userManager.GetUserId(HttpContext.User)).ToList(), "Id", "Name");
        }

        // GET: CredentialKeyController/Create
        public ActionResult Create()
        {
            return View(new CredentialKeyViewModel()
            {
                Name = string.Empty,
                Teams = CreateTeamList(),
                AllTags = _tagService.GetAllTags(_userManager.GetUserId(HttpContext.User), null).Select(t => new SelectListItem(t, t)).ToList()
            });
        }

        /// <summary>
        /// Dropdown data is not part of the bound form, so it is rebuilt before any redisplay of a
        /// posted model.
        /// </summary>
        private CredentialKeyViewModel FillLists(CredentialKeyViewModel model)
        {
            model.Teams = CreateTeamList();
            model.AllTags = _tagService.GetAllTags(_userManager.GetUserId(HttpContext.User), null).Select(t => new SelectListItem(t, t)).ToList();
            return model;
        }

        // GET: CredentialKeyController/CreateModal
        public ActionResult CreateModal()
        {
            // The modal gets an empty tag list, unlike the full Create page, which loads every tag
            // for the user.
            return PartialView("_CreateModal", new CredentialKeyViewModel()
            {
                Name = string.Empty,
                Teams = CreateTeamList(),
                AllTags = new List<SelectListItem>()
            });
        }

        /// <summary>
        /// Throws a plain Exception when the owner is missing or the team cannot be loaded; the
        /// POST actions catch it and redisplay the form. When a key is passed in, that tracked
        /// instance is changed in place and returned.
        /// </summary>
        private async Task<CredentialKey> CheckViewModel(CredentialKeyViewModel model, CredentialKey? key = null)
        {

            // Both a null owner and Guid.Empty are rejected.
            if (model.Owner == null || model.Owner == Guid.Empty)
                throw new Exception("The key requires a team's owner.");

            var team = await _teamService.Get(model.Owner.Value) ?? throw new Exception("Cannot found the associated team owner.");

            // COMMON

            key ??= new CredentialKey() { Name = model.Name };
            key.Name = model.Name;
            // The `!` is safe here because the check above already excluded null.
            key.OwnerId = model.Owner!.Value;
            key.Owner = team;
            key.KeyType = model.KeyType;
            key.KeyStoreType = model.KeyStoreType;
            key.KeyStore = model.KeyStore;
            key.KeyStoreReference = model.KeyStoreReference;
            key.DumpFromKeyStore = model.DumpFromKeyStore;
            // The form can only switch exportability off. For example, true with a posted false
            // becomes false, but a key that is already false stays false whatever the form sends.
            if(key.Exportable)
                key.Exportable = model.Exportable;
            // Value is overwritten only for the "database" store type and a non-empty input, so an
            // empty field keeps the stored value.
            if(model.KeyStoreType == "database" && !string.IsNullOrEmpty(model.Value))
                key.Value = model.Value;
            key.Version = model.Version;
            if (model.KeyStoreType == "database" && !string.IsNullOrEmpty(model.Scope))
            {
                // The parse ignores case. An unknown scope name makes it throw, and the caller's
                // catch turns that into a redisplay.
                key.Scope = Enum.Parse<CredentialKeyScope>(model.Scope, true);
                key.ScopeDiversifier = model.ScopeDiversifier;
            }
            else
            {
                // For any other store type, or an empty scope, the scope falls back to its default
                // and the diversifier is cleared.
                key.Scope = default;
                key.ScopeDiversifier = null;
            }
            // Tags are normalised by TagUtils.CleanTags before they are stored.
            key.Tags = TagUtils.CleanTags(model.Tags);

            return key;
        }


        // POST: CredentialKeyController/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(CredentialKeyViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(FillLists(model));
            }

            try
            {
                var key = await CheckViewModel(model);

                // Authorization runs against the built entity, so the owner team from the form is
                // already set when membership is checked.
                var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Create);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                var id = await _service.Create(key);

                this.SetToast("ToastCreated");

                return RedirectToAction(nameof(Details), new { id });
            }
            catch
            {
                // Any exception from CheckViewModel, the authorization call or Create ends up
                // here. The form is shown again without a model error or a log entry.
                return View(FillLists(model));
            }
        }

        // GET: CredentialKeyController/Edit/5
        public async Task<IActionResult> Edit(Guid id)
        {
            var key = await _service.Get(id);

            if (key == null)
            {
                return NotFound();
            }

            var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Update);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            var model = new CredentialKeyViewModel()
            {
                Id = key.Id,
                Name = key.Name,
                Owner = key.OwnerId,
                KeyType = key.KeyType,
                KeyStoreType = key.KeyStoreType,
                KeyStore = key.KeyStore,
                KeyStoreReference = key.KeyStoreReference,
                DumpFromKeyStore = key.DumpFromKeyStore,
                Value = key.Value,
                Exportable = key.Exportable,
                Version = key.Version,
                Scope = key.Scope.ToString(),
                ScopeDiversifier = key.ScopeDiversifier,
                Teams = CreateTeamList(),
                AllTags = _tagService.GetAllTags(_userManager.GetUserId(HttpContext.User), key.Tags).Select(t => new SelectListItem(t, t)).ToList(),
                Tags = key.Tags
            };

            return View(model);
        }

        // POST: CredentialKeyController/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(Guid id, CredentialKeyViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(FillLists(model));
            }

            try
            {
                var key = await _service.Get(id);
                if (key == null)
                {
                    return NotFound();
                }

                // This first check uses the key as it is stored, so it is made against the current
                // owner team.
                var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Update);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                // This call may move the key to another team, so the key is modified before the
                // second check.
                await CheckViewModel(model, key);

                // Checking again after the changes means the user needs Update on both the old and
                // the new owner team.
                authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Update);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                await _service.Update(key);

                this.SetToast("ToastSaved");

                return RedirectToAction(nameof(Details), new { id });
            }
            catch
            {
                return View(FillLists(model));
            }
        }

        // GET: CredentialKeyController/Delete/5
        public async Task<IActionResult> Delete(Guid id)
        {
            var key = await _service.Get(id);

            if (key == null)
            {
                return NotFound();
            }

            var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Delete);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            return View(key);
        }

        // POST: CredentialKeyController/Delete/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(Guid id, IFormCollection collection)
        {
            // This guard sits outside the try block, so a null collection is not turned into a
            // redisplay.
            ArgumentNullException.ThrowIfNull(collection);
            try
            {
                var key = await _service.Get(id);
                if (key == null)
                {
                    return NotFound();
                }

                var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Delete);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                await _service.Delete(id);

                this.SetToast("ToastDeleted");

                return RedirectToAction(nameof(Index));
            }
            catch
            {
                // After a failure the key is fetched again for the confirmation view. If it no
                // longer exists, the view receives null.
                return View(await _service.Get(id));
            }
        }

        public async Task<IActionResult> Clone(Guid id)
        {
            var key = await _service.Get(id);

            if (key == null)
            {
                return NotFound();
            }

            // Showing the clone page requires Create permission on the source key.
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Create);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            return View(key);
        }

        // POST: CredentialKeyController/Clone/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Clone(Guid id, IFormCollection collection)
        {
            ArgumentNullException.ThrowIfNull(collection);
            CredentialKey? key = null;
            try
            {
                key = await _service.Get(id);
                if (key == null)
                {
                    return NotFound();
                }

                // The posted clone needs both Read and Create on the source key, and each failure
                // returns Forbid.
                var authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Read);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                authorizationResult = await _authorizationService.AuthorizeAsync(User, key, Operations.Create);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                // The service makes the copy and returns its id, and the user is sent straight to
                // editing the new key.
                var newId = await _service.Clone(id);

                this.SetToast("ToastCloned");

                return new RedirectResult(Url.Action("Edit", new { id = newId }));
            }
            catch
            {
                // If the exception was thrown by Get itself, key is still null here.
                return View(key);
            }
        }
    }
}
