/*
 * Renders a link view for one credential template, loading it by id through
 * ICredentialTemplateService and passing it as the model. When link is false, ViewData["link"] is
 * set to false; otherwise the key is left unset.
 */
using Microsoft.AspNetCore.Mvc;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewComponents
{
    [ViewComponent]
    public class CredentialTemplateLinkViewComponent : ViewComponent
    {
        private ICredentialTemplateService _service;

        public CredentialTemplateLinkViewComponent(ICredentialTemplateService service)
        {
            _service = service;
        }

        public async Task<IViewComponentResult> InvokeAsync(Guid id, bool link = true)
        {
            if (!link)
            {
                this.ViewData["link"] = false;
            }

            // The null-forgiving operator only silences the compiler, so an unknown id reaches the
            // view as a null model.
            Core.Models.CredentialTemplate credentialTemplate = (await _service.Get(id))!;

            return View(credentialTemplate);
        }
    }
}
