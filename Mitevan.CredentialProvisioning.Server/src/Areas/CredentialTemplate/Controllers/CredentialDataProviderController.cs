/*
 * An MVC controller in the CredentialTemplate area that lets users view, create, edit, reset,
 * delete and test credential data providers. Every action that takes an existing id first loads
 * the provider with _service.Get(id, false), returns NotFound when it is null, and then asks the
 * authorization service to approve the matching operation (Read, Create, Update or Delete) against
 * that loaded instance before doing anything else. Create and Edit pick a concrete view model from
 * a provider type string through CreateViewModel. Posted forms are bound by
 * CredentialDataProviderBinder and turned into entities by the view model's Check. Testing obtains
 * an execution service from DataProviderExecutionServiceFactory, fills its parameters from the
 * form, runs it, and reports either success or the exception message.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.Binders;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.Controllers;

/// <summary>
/// The role requirement applies to every action here and comes on top of the per-provider resource
/// checks each action performs.
/// </summary>
[Area("CredentialTemplate")]
[Authorize(Roles="TemplateManager")]
public class CredentialDataProviderController : Microsoft.AspNetCore.Mvc.Controller
{
    /// <summary>
    /// These are the constructor-injected dependencies. They are protected, so a derived controller
    /// can reach them.
    /// </summary>
    protected readonly ILogger<CredentialDataProviderController> _logger;
    protected readonly IAuthorizationService _authorizationService;
    protected readonly ICredentialDataProviderService _service;
    protected readonly DataProviderExecutionServiceFactory _factory;
    protected readonly ICredentialKeyService _keyService;
    /// <summary>
    /// The upload settings are only passed into the view models that take uploads: file, excel and
    /// soapapi.
    /// </summary>
    protected readonly IOptions<UploadSettings> _uploadSettings;
    /// <summary>
    /// These settings are read only by the GET Create action, which exposes AllowSensitive to the
    /// view.
    /// </summary>
    protected readonly IOptions<DataProviderSettings> _dataProviderSettings;
    protected readonly UserManager<ApplicationUser> _userManager;

    public CredentialDataProviderController(ILogger<CredentialDataProviderController> logger, IAuthorizationService authorizationService, ICredentialDataProviderService service, DataProviderExecutionServiceFactory factory, ICredentialKeyService keyService, IOptions<UploadSettings> uploadSettings, IOptions<DataProviderSettings> dataProviderSettings, UserManager<ApplicationUser> userManager)
    {
        _logger = logger;
        _authorizationService = authorizationService;
        _service = service;
        _factory = factory;
        _keyService = keyService;
        _uploadSettings = uploadSettings;
        _dataProviderSettings = dataProviderSettings;
        _userManager = userManager;
    }

    // GET: CredentialDataProviderController/Details/5
    public async Task<IActionResult> Details(Guid id)
    {
        var provider = await _service.Get(id, false);
        if (provider == null)
        {
            return NotFound();
        }

        // The policy is evaluated against the loaded provider rather than just its id, so
        // resource-based rules can inspect its fields. A failure yields ForbidResult, which is
        // handled by the authentication scheme's forbid behaviour.
        var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Read));
        if (!isAuthorized.Succeeded)
        {
            return new ForbidResult();
        }

        return View(provider);
    }

    public async Task<IActionResult> GetFieldNames(Guid id)
    {
        var provider = await _service.Get(id, false);
        if (provider == null)
        {
            return NotFound();
        }

        var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Read));
        if (!isAuthorized.Succeeded)
        {
            return new ForbidResult();
        }

        // The factory can return null for a provider it cannot execute. That case is answered with
        // Problem(), which by default is a 500 problem-details response.
        var service = _factory.CreateExecutionService(provider);
        if (service == null)
        {
            return Problem();
        }

        var names = await service.GetFieldNames();
        // The field names are returned as JSON rather than a view, for use by client-side code.
        return Json(names);
    }

    // GET: CredentialDataProviderController/Create
    public ActionResult Create(Guid id)
    {
        // The ViewData key is the literal property name produced by nameof, so the view must read
        // the same "AllowSensitive" key.
        ViewData[nameof(DataProviderSettings.AllowSensitive)] = _dataProviderSettings.Value.AllowSensitive;
        // The incoming id itself becomes the view's model.
        return View(id);
    }

    /// <summary>
    /// Maps a lowercase type key to a new, empty view model of the matching kind. An unrecognized
    /// key leaves model null, and callers pass that null straight to their view. Edit reuses this
    /// with the stored provider.Type, so these keys must match the stored type values.
    /// </summary>
    protected CredentialDataProviderViewModel? CreateViewModel(string type)
    {
        CredentialDataProviderViewModel? model = null;

        switch (type)
        {
            case "sequential":
                model = new SequentialDataProviderViewModel();
                break;

            case "random":
                model = new RandomDataProviderViewModel();
                break;

            case "credentialref":
                model = new CredentialReferenceDataProviderViewModel();
                break;

            case "ldap":
                model = new LdapDataProviderViewModel();
                break;

            case "database":
                model = new DatabaseDataProviderViewModel();
                break;

            case "file":
                model = new FileDataProviderViewModel(_uploadSettings);
                break;
                
            case "excel":
                model = new ExcelDataProviderViewModel(_uploadSettings);
                break;

            case "datetime":
                model = new DateTimeDataProviderViewModel();
                break;

            case "crypto":
                // The crypto form offers a choice of keys. The list comes from the keys returned
                // for the current user's id, with the remaining three filters passed as null.
                var keys = _keyService.GetAll(_userManager.GetUserId(HttpContext.User), null, null, null);
                var cryptoModel = new CryptoDataProviderViewModel()
                {
                    Keys = new List<SelectListItem>()
                };
                foreach (var key in keys)
                {
                    // Each key becomes one option, with the key Name as its text and its Id as its
                    // value. The null-forgiving operator is safe because Keys was assigned just
                    // above.
                    cryptoModel.Keys!.Add(new SelectListItem(key.Name, key.Id.ToString()));
                }
                model = cryptoModel;
                break;

            case "restapi":
                model = new RestApiDataProviderViewModel();
                break;

            case "console":
                model = new ConsoleDataProviderViewModel();
                break;

            case "soapapi":
                model = new SoapApiDataProviderViewModel(_uploadSettings);
                break;
        }

        return model;
    }

    // GET: CredentialDataProviderController/CreateOfType/5
    public ActionResult CreateOfType(Guid credentialTemplateId, string providerType)
    {
        var model = CreateViewModel(providerType);
        if (model != null)
        {
            // Name is forced to an empty string so the create form starts blank, and the template
            // id links the new provider to its template.
            model.Name = String.Empty;
            model.CredentialTemplateId = credentialTemplateId;
        }
        return View(model);
    }

    // POST: CredentialDataProviderController/Create
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Create([ModelBinder(typeof(CredentialDataProviderBinder))] CredentialDataProviderViewModel model)
    {
        // Any exception thrown by Check, by authorization or by the save is caught below. The
        // posted model is then redisplayed in the CreateOfType view.
        try
        {
            // Let's try to bind the model to an entity
            var entity = model.Check(null);

            // Authorization runs on the built entity before it is saved, so the Create policy sees
            // the submitted values.
            var isAuthorized = (await _authorizationService.AuthorizeAsync(User, entity, Operations.Create));
            if (!isAuthorized.Succeeded)
            {
                return new ForbidResult();
            }

            await _service.Create(entity);

            // Providers attached to a template return to that template's page. Both branches set
            // the same toast and differ only in the redirect target.
            if (entity.CredentialTemplateId != null)
            {
                this.SetToast("ToastCreated");

                // The "#tab-dataproviders" fragment is appended to the generated URL string so the
                // browser opens the data providers tab.
                return new RedirectResult(Url.Action("Details", "CredentialTemplate", new { Id = entity.CredentialTemplateId }) + "#tab-dataproviders");
            }
            else
            {
                this.SetToast("ToastCreated");

                return RedirectToAction(nameof(Details), new { id = entity.Id });
            }
        }
        catch
        {
            return View("CreateOfType", model);
        }
    }

    // GET: CredentialDataProviderController/Edit/5
    public async Task<IActionResult> Edit(Guid id)
    {
        var provider = await _service.Get(id, false);
        if (provider == null)
        {
            return NotFound();
        }

        var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Update));
        if (!isAuthorized.Succeeded)
        {
            return new ForbidResult();
        }

        // The view model is chosen by the stored type, and Load then copies the entity's values
        // into it. An unknown type sends a null model to the view.
        var model = CreateViewModel(provider.Type);
        if (model != null)
        {
            model.Load(provider);
        }
        return View(model);
    }

    // POST: CredentialDataProviderController/Edit/5
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> Edit(Guid id, [ModelBinder(typeof(CredentialDataProviderBinder))] CredentialDataProviderViewModel model)
    {
        try
        {
            var provider = await _service.Get(id, false);
            if (provider == null)
            {
                return NotFound();
            }

            // The stored provider is authorized first. Check then receives the loaded entity,
            // and that same instance is authorized again and saved, so the Update policy also
            // sees the provider with the submitted values already applied.
            var isAuthorizedStored = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Update));
            if (!isAuthorizedStored.Succeeded)
            {
                return new ForbidResult();
            }

            model.Check(provider);

            var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Update));
            if (!isAuthorized.Succeeded)
            {
                return new ForbidResult();
            }

            // The saved instance is the same one that Check mutated and that passed the second
            // authorization.
            await _service.Update(provider);

            this.SetToast("ToastSaved");

            return RedirectToAction(nameof(Details), new { id });
        }
        catch
        {
            // Only thrown exceptions reach this branch, and it redisplays the posted model in the
            // Edit view. NotFound and Forbid results returned earlier are not affected.
            return View(model);
        }
    }

    // POST: CredentialDataProviderController/Reset/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Reset(Guid id)
    {
        var provider = await _service.Get(id, false);
        if (provider == null)
        {
            return NotFound();
        }

        var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Update));
        if (!isAuthorized.Succeeded)
        {
            return new ForbidResult();
        }
        
        // Reset changes the provider in memory, and the Update call persists that change. The
        // redirect follows the same template-or-details rule as Create.
        provider.Reset();
        await _service.Update(provider);

        if (provider.CredentialTemplateId != null)
        {
            this.SetToast("ToastSaved");

            return new RedirectResult(Url.Action("Details", "CredentialTemplate", new { Id = provider.CredentialTemplateId }) + "#tab-dataproviders");
        }
        else
        {
            this.SetToast("ToastSaved");

            return RedirectToAction(nameof(Details), new { id = provider.Id });
        }
    }

    // GET: CredentialDataProviderController/Delete/5
    public async Task<IActionResult> Delete(Guid id)
    {
        var provider = await _service.Get(id, false);
        if (provider == null)
        {
            return NotFound();
        }

        var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Delete));
        if (!isAuthorized.Succeeded)
        {
            return new ForbidResult();
        }

        return View(provider);
    }

    // POST: CredentialDataProviderController/Delete/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(Guid id, IFormCollection collection)
    {
        // A null collection throws before the try block, so that exception is not turned into a
        // redisplayed view.
        ArgumentNullException.ThrowIfNull(collection);

        try
        {
            var provider = await _service.Get(id, false);
            if (provider == null)
            {
                return NotFound();
            }

            var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Delete));
            if (!isAuthorized.Succeeded)
            {
                return new ForbidResult();
            }

            // The provider is deleted by id only after its loaded instance passed the Delete
            // check.
            await _service.Delete(id);

            this.SetToast("ToastDeleted");

            // The redirect uses the template id read from the in-memory provider that was loaded
            // before deletion.
            return new RedirectResult(Url.Action("Details", "CredentialTemplate", new { Id = provider.CredentialTemplateId }) + "#tab-dataproviders");
        }
        catch
        {
            // On failure the provider is loaded again to re-render the confirmation view.
            return View(await _service.Get(id, false));
        }
    }

    /// <summary>
    /// Prepares the test form. It reserves one empty slot for each parameter of the provider's
    /// execution service; for example, a service with 3 parameters yields a Params array of 3
    /// nulls. When the service or its Parameters is null, Params keeps its default.
    /// </summary>
    public async Task<IActionResult> Test(Guid id)
    {
        var provider = await _service.Get(id, false);
        if (provider == null)
        {
            return NotFound();
        }

        var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Read));
        if (!isAuthorized.Succeeded)
        {
            return new ForbidResult();
        }

        var model = new CredentialDataProviderTestViewModel()
        {
            Id = id,
            CredentialTemplateId = provider.CredentialTemplateId
        };

        var service = _factory.CreateExecutionService(provider);
        if (service?.Parameters != null)
        {
            model.Params = new String[service.Parameters.Length];
        }

        return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> TestResult(CredentialDataProviderTestViewModel model)
    {
        // Id is nullable on the posted test form, and a missing id is answered as NotFound.
        if (model.Id == null)
        {
            return NotFound();
        }

        var provider = await _service.Get(model.Id.Value, false);
        if (provider == null)
        {
            return NotFound();
        }

        var isAuthorized = (await _authorizationService.AuthorizeAsync(User, provider, Operations.Read));
        if (!isAuthorized.Succeeded)
        {
            return new ForbidResult();
        }

        var rmodel = new CredentialDataProviderTestResultViewModel()
        {
            Id = model.Id.Value,
            CredentialTemplateId = provider.CredentialTemplateId
        };

        try
        {
            var service = _factory.CreateExecutionService(provider);
            if (service != null)
            {
                // Posted values are copied by position up to the shorter of the two arrays,
                // writing into service.Parameters in place. For example, 2 posted values against 3
                // parameters set only the first two, while 4 posted values against 3 parameters
                // drop the fourth.
                if (model.Params != null && service.Parameters != null)
                {
                    for (int i = 0; i < model.Params.Length && i < service.Parameters.Length; i++)
                    {
                        service.Parameters[i] = model.Params[i];
                    }
                }

                // The execution runs with a freshly created tracker. Any exception it throws is
                // caught below, and its message is shown instead of being propagated.
                await service.Execute(service.CreateTracker(), true);
                // Success is set only when Execute completes without throwing.
                rmodel.Success = true;
            }
            else
            {
                // This fixed text is shown when the factory returns no execution service for the
                // provider.
                rmodel.Message = "Cannot found the execution service for the data provider.";
            }
        }
        catch (Exception ex)
        {
            rmodel.Message = ex.Message;
        }

        return View(rmodel);
    }
}
