/*
 * Looks up one credential data provider by id through the injected service and renders the result
 * with this component's default view, so a page can show that provider inline.
 */
using System.Threading.Tasks;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewComponents;

[ViewComponent]
public class CredentialDataProviderLinkViewComponent : ViewComponent
{
    private ICredentialDataProviderService _service;

    public CredentialDataProviderLinkViewComponent(ICredentialDataProviderService service)
    {
        _service = service;
    }

    public async Task<IViewComponentResult> InvokeAsync(Guid id)
    {
        // The awaited result goes to the view as its model with no check, so the view has to
        // handle whatever the service returns for an unknown id.
        var model = await _service.Get(id, false);

        return View(model);
    }
}
