/*
 * Fetches one credential fragment template by id and renders it with this component's default
 * view. The lookup goes through the generic CRUD interface, not the service's own members.
 */
using System.Threading.Tasks;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewComponents;

[ViewComponent]
public class CredentialFragmentTemplateLinkViewComponent : ViewComponent
{
    private ICredentialFragmentTemplateService _service;

    public CredentialFragmentTemplateLinkViewComponent(ICredentialFragmentTemplateService service)
    {
        _service = service;
    }

    public async Task<IViewComponentResult> InvokeAsync(Guid id)
    {
        // Holding the service in an ICrudService<CredentialFragmentTemplate, Guid> variable makes
        // the call below bind to the one-argument Get declared on that interface.
        ICrudService<CredentialFragmentTemplate, Guid> crud = _service;
        var model = await crud.Get(id);

        return View(model);
    }
}
