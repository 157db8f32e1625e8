/*
 * Looks up one credential data field by id through the injected service and renders the result
 * with this component's default view, so a page can show that field inline.
 */
using System.Threading.Tasks;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewComponents;

[ViewComponent]
public class CredentialDataFieldLinkViewComponent : ViewComponent
{
    private ICredentialDataFieldService _service;

    public CredentialDataFieldLinkViewComponent(ICredentialDataFieldService service)
    {
        _service = service;
    }

    public async Task<IViewComponentResult> InvokeAsync(Guid id)
    {
        // The awaited result goes to the view as its model with no check, so an id that matches
        // nothing reaches the view unchanged.
        var model = await _service.Get(id, false);

        return View(model);
    }
}
