using Mitevan.CredentialProvisioning.Server.Shared;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;

namespace Mitevan.CredentialProvisioning.Server.Authorization;
using System.Threading.Tasks;

/// <summary>
/// Custom SignInManager that extends the base functionality.
/// SignInManager handles all sign-in operations including:
/// - Password sign-in (both synchronous and asynchronous)
/// - External/social login via OAuth providers
/// - Two-factor authentication
/// </summary>
public class ApplicationSignInManager : SignInManager<ApplicationUser>
{
    public ApplicationSignInManager(
        UserManager<ApplicationUser> userManager,
        IHttpContextAccessor contextAccessor,
        IUserClaimsPrincipalFactory<ApplicationUser> claimsFactory,
        IOptions<IdentityOptions> optionsAccessor,
        ILogger<SignInManager<ApplicationUser>> logger,
        IAuthenticationSchemeProvider schemes,
        IUserConfirmation<ApplicationUser> confirmation)
        : base(userManager, contextAccessor, claimsFactory, optionsAccessor, logger, schemes, confirmation)
    {
    }

    /// <summary>
    /// Base checks run first; a disabled user is refused even when those checks pass.
    /// </summary>
    public override async Task<bool> CanSignInAsync(ApplicationUser user)
    {
        var canSignIn = await base.CanSignInAsync(user);
        if (!canSignIn)
            return false;

        return !user.IsDisabled;
    }

    protected override async Task<SignInResult> SignInOrTwoFactorAsync(ApplicationUser user, bool isPersistent,
        string? loginProvider = null, bool bypassTwoFactor = false)
    {
        // Only a completed sign-in sets LastLoginUtc. Results that require two-factor, are locked
        // out or are not allowed are not Succeeded and leave it unchanged.
        var result = await base.SignInOrTwoFactorAsync(user, isPersistent, loginProvider, bypassTwoFactor);
        if (result.Succeeded)
        {
            user.LastLoginUtc = DateTime.UtcNow;
            await UserManager.UpdateAsync(user);
        }
        return result;
    }
}
