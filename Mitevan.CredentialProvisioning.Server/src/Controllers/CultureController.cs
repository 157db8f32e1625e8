/*
 * Stores the chosen interface culture in the standard localization cookie, which is marked
 * essential and kept for one year, and then redirects back. Only "en" and "fr" are accepted, and
 * any other value is quietly replaced by "en".
 */
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;

namespace Mitevan.CredentialProvisioning.Server.Controllers;

[Microsoft.AspNetCore.Authorization.AllowAnonymous]
public class CultureController : Controller
{
    private static readonly HashSet<string> SupportedCultures = new(StringComparer.OrdinalIgnoreCase) { "en", "fr" };

    [HttpGet]
    public IActionResult Set(string culture, string? returnUrl = null)
    {
        // The set compares without regard to case, so "FR" passes and is written to the cookie
        // exactly as the caller sent it.
        if (!SupportedCultures.Contains(culture))
            culture = "en";

        Response.Cookies.Append(
            CookieRequestCultureProvider.DefaultCookieName,
            CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture)),
            new CookieOptions
            {
                IsEssential = true,
                SameSite = SameSiteMode.Lax,
                Expires = DateTimeOffset.UtcNow.AddYears(1)
            });

        // A null or non-local returnUrl sends the user to "/", since LocalRedirect throws on a
        // non-local target.
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl! : "/");
    }
}
