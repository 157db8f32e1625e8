/*
 * Serves the pages that create, view, edit and delete links between a credential data field and a
 * data provider's field name, and that add or remove data conversions on a link. Every action
 * resolves the link's data field and authorizes the user against that field rather than the link,
 * mostly through the CheckAuthorization helpers, which return null to mean proceed. Successful
 * writes redirect to the owning field's details page, while failed Create and Edit posts re-render
 * the form with a rebuilt provider dropdown. The conversion actions swallow exceptions and return
 * to the link's details page unless authorization or a lookup fails.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataConversion;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Primitives;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.Controllers;

/// <summary>
/// The role check admits the user to the controller, and each action then adds a resource-based
/// check against the data field.
/// </summary>
[Area("CredentialTemplate")]
[Authorize(Roles = "TemplateManager")]
public class CredentialDataFieldLinkController : Controller
{
    protected readonly ILogger<CredentialDataFieldLinkController> _logger;
    protected readonly IAuthorizationService _authorizationService;
    protected readonly ICredentialDataFieldLinkService _service;
    protected readonly ICredentialDataFieldService _fieldService;
    protected readonly IFieldDataConversionService _convService;
    protected readonly ICredentialDataProviderService _providerService;

    /// <summary>
    /// Each dependency is stored as given, with no null checks.
    /// </summary>
    public CredentialDataFieldLinkController(
        ILogger<CredentialDataFieldLinkController> logger,
        IAuthorizationService authorizationService,
        ICredentialDataFieldLinkService service,
        ICredentialDataFieldService fieldService,
        ICredentialDataProviderService providerService,
        IFieldDataConversionService convService
    )
    {
        _logger = logger;
        _authorizationService = authorizationService;
        _service = service;
        _fieldService = fieldService;
        _convService = convService;
        _providerService = providerService;
    }

    /// <summary>
    /// Check if access is granted for a datafieldlink based on the requested operation
    /// </summary>
    /// <param name="id">Id of the datafieldlink</param>
    /// <param name="requirement">Operation to be validated</param>
    /// <returns>Task result</returns>
    private async Task<IActionResult?> CheckAuthorization(Guid id, OperationAuthorizationRequirement requirement)
    {
        // A missing link is passed on as null, which the other overload turns into NotFound.
        var link = await _service.Get(id);
        return await CheckAuthorization(link, requirement);
    }

    /// <summary>
    /// Check if access is granted for a datafieldlink based on the requested operation
    /// </summary>
    /// <param name="link">Datafieldlink object</param>
    /// <param name="requirement">Operation to be validated</param>
    /// <returns>Task result</returns>
    private async Task<IActionResult?> CheckAuthorization(CredentialDataFieldLink? link, OperationAuthorizationRequirement requirement)	
    {
        if(link is null)
        {
            return NotFound();
        }

		// A link whose field cannot be loaded is treated as a bad request, not as a missing
		// resource, because the link itself exists.
		var field = await _fieldService.Get(link.DataFieldId, false);
		if(field is null)
		{
			return BadRequest();
		}

		// Only fields that belong to a credential template are accepted.
		if(!field.CredentialTemplateId.HasValue)
		{
            return BadRequest();
		}

		// The policy is evaluated against the field, so permissions on a link always follow its
		// field's permissions.
		var result = await _authorizationService.AuthorizeAsync(User, field, requirement);
        if (!result.Succeeded)
        {
            return Forbid();
        }
		// Null tells the caller that every check passed and it may continue.
		return null;
    }

    // GET: CredentialDataFieldLink/Create
    /// <summary>
    /// Link to create a new datafieldlink
    /// </summary>
    /// <param name="fieldId">Id of the datafield</param>
    /// <returns>Task result, which includes the new link's form</returns>
    public async Task<IActionResult> Create(Guid fieldId)
    {

        var field = await _fieldService.Get(fieldId, false);
        if (field is null)
        {
            return NotFound();
        }

        // The template id is needed below to load the providers for the dropdown.
        if(!field.CredentialTemplateId.HasValue) 
        {
            return BadRequest();
        }

        // Adding a link counts as updating the field, so this form checks Update, while the
        // matching POST checks Create.
        var result = await _authorizationService.AuthorizeAsync(User, field, Operations.Update);
        if (!result.Succeeded)
        {
            return Forbid();
        }

        // The dropdown offers only providers that belong to the field's template.
        return View(new CredentialDataFieldLinkViewModel
        {
            CredentialTemplateId = field.CredentialTemplateId.Value,
            DataFieldId = fieldId,
            DataProviders = CreateProviderList(field.CredentialTemplateId.Value)
        });

    }

    protected SelectList CreateProviderList(Guid credtplid)
    {
        // Id becomes each option's value and Name its display text; ToList runs the provider query
        // once.
        return new SelectList(_providerService.GetAll(credtplid).ToList(), "Id", "Name");
    }

    /// <summary>
    /// Fill a datafieldlink object with the data of the viewmodel received as parameter
    /// </summary>
    /// <param name="model">Viewmodel containing the link data</param>
    /// <param name="link">Existing datafieldlink to update, or null to create a new one</param>
    /// <returns>DataFieldLink object</returns>
    private static CredentialDataFieldLink CheckViewModel(CredentialDataFieldLinkViewModel model, CredentialDataFieldLink? link = null)
    {
        if(link is null)
        {
            // Without an existing link a new one is created, so the same method serves both Create
            // and Edit.
            link = new CredentialDataFieldLink();
        }
        link.DataFieldId    = model.DataFieldId;
        // The provider is overwritten only when one was posted: on edit an empty selection keeps
        // the current provider, and on create the new link keeps its default.
        if(model.DataProviderId.HasValue) 
        {
            link.DataProviderId = model.DataProviderId.Value;
        }
        link.FieldName      = model.FieldName;
        return link;
    }

    // POST: CredentialDataFieldLink/Create
    [HttpPost]
    [ValidateAntiForgeryToken]
    /// <summary>
    /// Create a new datafieldlink
    /// </summary>
    /// <param name="model">Viewmodel with the associated data</param>
    /// <returns>Task result</returns>
    public async Task<IActionResult> Create(CredentialDataFieldLinkViewModel model)
    {
        try
        {
            // The link is built from the posted model first, so authorization is judged on the
            // field named by the posted DataFieldId.
            var link = CheckViewModel(model);
            {
				var result = await CheckAuthorization(link, Operations.Create);
				if(result is not null)
				{
					// Authorization failures are returned from inside the try and are not turned
					// into a form redisplay.
					return result;
				}
			}

        	await _service.Create(link);
            this.SetToast("ToastCreated");
            return RedirectToAction(nameof(CredentialDataFieldController.Details), "CredentialDataField", new { id = link.DataFieldId });
        }
        catch
        {
            // The provider list is not posted back; the form needs it again.
            model.DataProviders = CreateProviderList(model.CredentialTemplateId);
            // Any exception from the checks or the service lands here and redisplays the form with
            // the posted values.
            return View(model);
        }
    }

    public async Task<IActionResult> Edit(Guid id)
    {
        var link = await _service.Get(id);
        if(link is null)
        {
            return NotFound();
        }
        var field = await _fieldService.Get(link.DataFieldId, false);
        if(field is null)
        {
            return BadRequest();
        }

        if(!field.CredentialTemplateId.HasValue) 
        {
            return BadRequest();
        }

        var authResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Update);
        if (!authResult.Succeeded)
        {
            return Forbid();
        }

        var model = new CredentialDataFieldLinkViewModel
        {
            Id = link.Id,
            CredentialTemplateId = field.CredentialTemplateId.Value,
            DataFieldId = link.DataFieldId,
            DataProviderId = link.DataProviderId,
            FieldName = link.FieldName,
            DataProviders = CreateProviderList(field.CredentialTemplateId.Value)
        };
        return View(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(Guid id, CredentialDataFieldLinkViewModel model)
    {
        try
        {

            // The stored link is loaded, not the posted Id, so the route id decides which record
            // is updated.
            var link = await _service.Get(id);
            if (link is null)
            {
                return NotFound();
            }
			{
				// The first check requires Update rights on the field the link currently belongs
				// to.
				var result = await CheckAuthorization(link, Operations.Update);
				if(result is not null)
				{
					return result;
				}
			}

        	CheckViewModel(model, link);
			{
				// The check runs again after the model is applied, because the post may move the
				// link to a different DataFieldId; both the old and the new field must allow
				// Update.
				var result = await CheckAuthorization(link, Operations.Update);
				if(result is not null)
				{
					return result;
				}
			}

			await _service.Update(link);
            this.SetToast("ToastSaved");
            return RedirectToAction(nameof(CredentialDataFieldController.Details), "CredentialDataField", new { id = link.DataFieldId });
        }
        catch
        {
            // The provider list is not posted back; the form needs it again.
            model.DataProviders = CreateProviderList(model.CredentialTemplateId);
            return View(model);
        }
    }

    public async Task<IActionResult> Details(Guid id)
    {
        var link = await _service.Get(id);
        if (link is null)
        {
            return NotFound();
        }
        {
			// Viewing a link requires Read rights on its field.
			var result = await CheckAuthorization(link, Operations.Read);
			if(result is not null)
			{
				return result;
			}
		}

        return View(link);
    }

    public async Task<IActionResult> Delete(Guid id)
    {

        var link = await _service.Get(id);
        if (link is null)
        {
            return NotFound();
        }
        {
			// The confirmation page is only shown when the user may delete from the field.
			var result = await CheckAuthorization(link, Operations.Delete);
			if(result is not null)
			{
				return result;
			}
		}

        return View(link);
    }

    // POST: CredentialDataFieldLink/Delete/5
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(Guid id, IFormCollection collection)
    {
        // This sits outside the try, so a null collection throws instead of falling back to the
        // view.
        ArgumentNullException.ThrowIfNull(collection);

        try
        {

            var link = await _service.Get(id);
            if (link is null)
            {
                return NotFound();
            }

			{
				var result = await CheckAuthorization(link, Operations.Delete);
				if(result is not null)
				{
					return result;
				}
			}

        	await _service.Delete(id);
            this.SetToast("ToastDeleted");
            // The field id comes from the entity loaded before deletion, so the redirect still
            // works after the record is gone.
            return RedirectToAction(nameof(CredentialDataFieldController.Details), "CredentialDataField", new { id = link.DataFieldId });
        }
        catch
        {
            // The link is reloaded for the confirmation view; if it has disappeared, the view
            // receives null.
            return View(await _service.Get(id));
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult?> CreateDataConversion(Guid id, IFormCollection collection)
    {
        try
        {
			// Adding a conversion needs Update rights on the link's field; a missing link yields
			// NotFound.
			var result = await CheckAuthorization(id, Operations.Update);
			if(result is not null)
			{
				return result;
			}

            // Only the first posted value is used; a missing or empty type creates nothing.
            var type = collection["dataConversionType"].FirstOrDefault();       
            if(!string.IsNullOrEmpty(type))
            {
                // Unknown type names map to null and are silently ignored.
                FieldDataConversion? conversion = type switch {
                        "hexStringToNumber" => new HexStringToNumberDataConversion(),
                        "inverseHexString" => new InverseHexStringDataConversion(),
                        "numberToHex" => new NumberToHexStringDataConversion(),
                        "toLower" => new ToLowerDataConversion(),
                        "toUpper" => new ToUpperDataConversion(),
                        "concat" => new ConcatDataConversion(),
                        "subString" => new SubStringDataConversion(),
                        "padLeft" => new PadLeftDataConversion(),
                        "padRight" => new PadRightDataConversion(),
                        "equals" => new EqualsDataConversion(),
                        "base64encode" => new Base64EncodeDataConversion(),
                        "base64decode" => new Base64DecodeDataConversion(),
                        "strtohexstr" => new StringToHexStringDataConversion(),
                        "hexstrtostr" => new HexStringToStringDataConversion(),
                        "truncateRight" => new TruncateRightDataConversion(),
                        "decimalAddition" => new DecimalAdditionDataConversion(),
                        _ => null
                };
                
                if(conversion is not null) 
                {
                    var parameters = collection["dataConversionParameters"];
                    if(parameters.Count > 0)
                    {
                        if(conversion.Parameters is not null) 
                        {
                            // Parameters are copied by position up to the shorter length; for
                            // example, three posted values and a two-slot Parameters array copy
                            // indexes 0 and 1 and drop the third.
                            for(var i=0; (i<parameters.Count && i<conversion.Parameters.Length); i++)
                            {
                                // A null posted entry leaves that slot at the conversion's default
                                // value.
                                if (parameters[i] is not null)
                                {
                                    conversion.Parameters[i] = parameters[i]!;
                                }
                            }
                        }
                    }
                    // The conversion is tied to the link id from the route, not to anything in the
                    // form.
                    conversion.FieldLinkId = id;
                    await _convService.Create(conversion);
                }
            }
        }
        catch
        {
        }

        // Every path that reaches here, including caught exceptions, returns to the link's details
        // page.
        return RedirectToAction(nameof(Details), new { id = id });
    }
    
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult?> DeleteDataConversion(Guid id, IFormCollection collection)
    {
        try
        {
			// Removing a conversion needs Delete rights on the link's field.
			var result = await CheckAuthorization(id, Operations.Delete);
			if(result is not null)
			{
				return result;
			}

            // Only the first posted id is used, and an absent or empty value deletes nothing.
            var convIds = collection["conversion.Id"];
            if(!StringValues.IsNullOrEmpty(convIds))
            {
                // A malformed id makes the Guid constructor throw; the empty catch then turns this
                // into a plain redirect with nothing deleted.
                var convId = new Guid(convIds[0]!);
                var conversion = await _convService.Get(convId);
                if(conversion is null)
                {
                    return NotFound();
                }
                // This stops a user authorized for this link from deleting a conversion that
                // belongs to another link.
                if(conversion.FieldLinkId != id)
                {
                    return BadRequest();
                }
                await _convService.Delete(convId);
            }
        }
        catch
        {
        }
        // The redirect happens whether or not a conversion was deleted.
        return RedirectToAction(nameof(Details), new { id = id });
    }

}
