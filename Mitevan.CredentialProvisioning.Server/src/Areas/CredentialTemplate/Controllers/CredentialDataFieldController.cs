/*
 * Serves the create, view, edit and delete pages for credential data fields to users in the
 * TemplateManager role. Each action that works on a stored field first loads it through
 * ICredentialDataFieldService. It then asks IAuthorizationService about the matching Operations
 * value and returns NotFound or ForbidResult before anything changes. CheckViewModel copies posted
 * view models onto a new or loaded field. The POST actions redirect on success and show the form
 * or confirmation page again when any exception is thrown.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.Controllers
{
    /// <summary>
    /// The role check covers every action, and the per-field authorization inside each action is
    /// added on top of it.
    /// </summary>
    [Area("CredentialTemplate")]
    [Authorize(Roles = "TemplateManager")]
    public class CredentialDataFieldController(ILogger<CredentialDataFieldController> logger, ICredentialDataFieldService service, IAuthorizationService authorizationService) : Controller
    {
        protected readonly ILogger<CredentialDataFieldController> _logger = logger;
        protected readonly IAuthorizationService _authorizationService = authorizationService;
        protected readonly ICredentialDataFieldService _service = service;

        public async Task<IActionResult> Details(Guid id)
        {
            CredentialDataField? field = await _service.Get(id, true);
            if (field == null)
            {
                return NotFound();
            }

            // The resource check needs the loaded field, so it follows the null check; an unknown
            // id gets a 404 before authorization is asked.
            var authorizationResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Read);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            return View(field);
        }

        /// <summary>
        /// The GET form starts with an empty name and Text as the data type, tied to the template
        /// id given in the request.
        /// </summary>
        public ActionResult Create(Guid credentialTemplateId)
        {
            return View(new CredentialDataFieldViewModel
            {
                Name = string.Empty,
                CredentialTemplateId = credentialTemplateId,
                DataType = Core.Models.DataFieldType.Text.ToString()
            });
        }

        /// <summary>
        /// Writes the posted values onto field, or onto a new field when none is passed, and
        /// returns it. Id is not copied, so an edited field keeps its stored identity. DataType
        /// must parse as a DataFieldType member; a null or unknown name throws, and the calling
        /// POST actions catch that.
        /// </summary>
        private Core.Models.CredentialDataField CheckViewModel(CredentialDataFieldViewModel model, Core.Models.CredentialDataField? field = null)
        {
            if (field == null)
            {
                field = new Core.Models.CredentialDataField();
            }

            field.CredentialTemplateId = model.CredentialTemplateId;
            field.Name = model.Name;
            field.DataType = Enum.Parse<DataFieldType>(model.DataType!);
            field.DefaultValue = model.DefaultValue;
            field.OverrideRendering = model.OverrideRendering;
            field.AllowUpdateByClient = model.AllowUpdateByClient;

            return field;
        }

        // POST: CredentialTemplate/CredentialDataField/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(CredentialDataFieldViewModel model)
        {
            try
            {
                // Authorization is checked on the unsaved field built from the form, before Create
                // stores anything.
                CredentialDataField field = CheckViewModel(model);

                var authorizationResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Create);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                await _service.Create(field);

                // A field with no template goes to its own Details page. A field in a template
                // goes back to that template's Details page, opened on the data fields tab by the
                // #tab-datafields fragment.
                if (field.CredentialTemplateId == null)
                {
                    this.SetToast("ToastCreated");
                    return RedirectToAction("Details", new { id = field.Id });
                }
                else
                {
                    this.SetToast("ToastCreated");
                    return new RedirectResult(Url.Action("Details", "CredentialTemplate", new { id = field.CredentialTemplateId }) + "#tab-datafields");
                }
            }
            catch
            {
                // Any exception, including an unparsable DataType, shows the form again with the
                // posted values.
                return View(model);
            }
        }

        // GET: CredentialTemplate/CredentialDataField/Edit/5
        public async Task<IActionResult> Edit(Guid id)
        {
            CredentialDataField? field = await _service.Get(id);
            if (field == null)
            {
                return NotFound();
            }

            var authorizationResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Update);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            // DataType is sent to the form as the enum member name, which is the same text
            // CheckViewModel parses back on POST.
            CredentialDataFieldViewModel model = new CredentialDataFieldViewModel
            {
                Id = field.Id,
                CredentialTemplateId = field.CredentialTemplateId,
                Name = field.Name,
                DataType = field.DataType.ToString(),
                DefaultValue = field.DefaultValue,
                OverrideRendering = field.OverrideRendering,
                AllowUpdateByClient = field.AllowUpdateByClient,
            };
            return View(model);
        }

        // POST: CredentialTemplate/CredentialDataField/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(Guid id, CredentialDataFieldViewModel model)
        {
            try
            {
                CredentialDataField? field = await _service.Get(id);
                if (field == null)
                {
                    return NotFound();
                }

                var authorizationResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Update);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                // Kept before CheckViewModel overwrites Name, because the old name is the value
                // UpdateFieldNameReference has to search for.
                string fieldNameLookup = field.Name;

                // If the field is a part of a template, and the name changed then we need to fix
                // any references to the field name that may be present.

                CheckViewModel(model, field);
                // Checked again after the posted values are applied, so changed values such as a
                // new CredentialTemplateId must also pass the Update requirement. Nothing has been
                // saved at this point.
                authorizationResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Update);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }
                await _service.Update(field);

                // Only fields in a template get their name references rewritten. This runs after
                // Update, so if it throws, the field stays saved and the catch still shows the
                // form.
                if (field.CredentialTemplateId != null)
                {
                    await _service.UpdateFieldNameReference(field.CredentialTemplateId!.Value, fieldNameLookup, field.Name);
                }

                this.SetToast("ToastSaved");
                // Both template and standalone fields return to this field's own Details page
                // after an edit.
                return RedirectToAction("Details", new { id });
            }
            catch
            {
                return View(model);
            }
        }

        // GET: CredentialTemplate/CredentialDataField/Delete/5
        public async Task<IActionResult> Delete(Guid id)
        {
            CredentialDataField? field = await _service.Get(id);
            if (field == null)
            {
                return NotFound();
            }

            var authorizationResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Delete);
            if (!authorizationResult.Succeeded)
            {
                return new ForbidResult();
            }

            return View(field);
        }

        // POST: CredentialTemplate/CredentialDataField/Delete/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(Guid id, IFormCollection collection)
        {
            try
            {
                CredentialDataField? field = await _service.Get(id);
                if (field == null)
                {
                    return NotFound();
                }

                var authorizationResult = await _authorizationService.AuthorizeAsync(User, field, Operations.Delete);
                if (!authorizationResult.Succeeded)
                {
                    return new ForbidResult();
                }

                // The field was loaded before Delete, so its CredentialTemplateId is still
                // available for the redirect below.
                await _service.Delete(id);
                this.SetToast("ToastDeleted");
                return new RedirectResult(Url.Action("Details", "CredentialTemplate", new { id = field.CredentialTemplateId }) + "#tab-datafields");
            }
            catch
            {
                // The confirmation page is shown again with the field, as the GET shows it.
                return View(await _service.Get(id));
            }
        }
    }
}
