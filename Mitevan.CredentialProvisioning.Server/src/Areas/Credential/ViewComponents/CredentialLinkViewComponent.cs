/*
 * Renders one credential as a link: InvokeAsync looks the credential up by id through the injected
 * service and hands it to the default view.
 */
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewComponents
{
    [ViewComponent]
    public class CredentialLinkViewComponent : ViewComponent
    {
        private ICredentialService _service;

        public CredentialLinkViewComponent(ICredentialService service)
        {
            _service = service;
        }

        public async Task<IViewComponentResult> InvokeAsync(Guid id)
        {
            // The id is set before the lookup, so the view still has it if the service returns no
            // credential.
            ViewData["Id"] = id;

            var credential = await _service.Get(id);

            return View(credential);
        }
    }
}
