/*
 * Chooses the request culture from the signed-in user's stored Language for ASP.NET Core request
 * localization. Anonymous requests, unsupported languages and a missing UserManager all return
 * null, which leaves the choice to the other providers.
 */
using Mitevan.CredentialProvisioning.Server.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Provides user profile based culture resolution for authenticated users.
/// </summary>
public sealed class UserProfileRequestCultureProvider : RequestCultureProvider
{
    /// <summary>
    /// Matching ignores case, so a stored "FR" is accepted.
    /// </summary>
    private static readonly HashSet<string> SupportedLanguages = new(StringComparer.OrdinalIgnoreCase)
    {
        "en",
        "fr"
    };

    public override async Task<ProviderCultureResult?> DetermineProviderCultureResult(HttpContext httpContext)
    {
        if (httpContext.User.Identity?.IsAuthenticated != true)
        {
            return null;
        }

        try
        {
            // GetService returns null rather than throwing when UserManager is not registered.
            var userManager = httpContext.RequestServices.GetService<UserManager<ApplicationUser>>();
            var user = userManager == null ? null : await userManager.GetUserAsync(httpContext.User);
            var culture = user?.Language;

            if (string.IsNullOrWhiteSpace(culture) || !SupportedLanguages.Contains(culture))
            {
                return null;
            }

            // Normalize to the culture's canonical name.
            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(culture);
            // The canonical name, for example "fr", is used as both the formatting culture and the
            // UI culture.
            return new ProviderCultureResult(cultureInfo.Name, cultureInfo.Name);
        }
        catch (InvalidOperationException)
        {
            // Keep login/public pages resilient if culture resolution is unavailable.
            return null;
        }
    }
}
