/*
 * Renders a badge for a user id string, putting the raw id in ViewData["userId"] and passing the
 * matching ApplicationUser, if one is found, as the model.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Mitevan.CredentialProvisioning.Server.Shared;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewComponents
{
    [ViewComponent]
    public class UserBadgeViewComponent : ViewComponent
    {
        private UserManager<ApplicationUser> _userManager;

        public UserBadgeViewComponent(UserManager<ApplicationUser> userManager)
        {
            _userManager = userManager;
        }

        public async Task<IViewComponentResult> InvokeAsync(string id)
        {
            this.ViewData["userId"] = id;

            ApplicationUser? user = null;
            // UserManager is only asked when the id parses as a Guid. Any other string leaves the
            // model null, and the view still gets the id from ViewData.
            if (Guid.TryParse(id, out Guid _))
            {
                user = await _userManager.FindByIdAsync(id);
            }

            return View(user);
        }
    }
}
