/*
 * Renders a production set as a link by fetching it by id through the injected service and passing
 * it to the default view, with the id in ViewData.
 */
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewComponents
{
    [ViewComponent]
    public class ProductionSetLinkViewComponent : ViewComponent
    {
        protected readonly IProductionSetService _service;

        public ProductionSetLinkViewComponent(IProductionSetService service)
        {
            _service = service;
        }

        public async Task<IViewComponentResult> InvokeAsync(Guid id)
        {
            var productionSet = await _service.Get(id);

            // When no set is found, the bare id is written as plain text instead of rendering the
            // view.
            if (productionSet == null)
                return Content(id.ToString());

            ViewData["Id"] = id;

            return View(productionSet);
        }
    }
}
