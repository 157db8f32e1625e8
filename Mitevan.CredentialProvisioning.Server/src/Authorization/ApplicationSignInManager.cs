/*
 * Extends ASP.NET Core Identity's sign-in so disabled users are refused, password sign-in can be
 * handed to an optional authentication backend, and successful sign-ins record when they happened.
 * PasswordSignInAsync looks up the backend per request. When a backend is present, it turns the
 * backend's principal into a local user, brings that user's roles and default team into line, and
 * then calls SignInOrTwoFactorAsync. The override of that method stamps LastLoginUtc on any full
 * success that passes through it.
 */
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;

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
    /// The base checks run first, such as the confirmed email or account required by
    /// IdentityOptions.SignIn; a user who passes them is still refused while IsDisabled is set.
    /// </summary>
    public override async Task<bool> CanSignInAsync(ApplicationUser user)
    {
        var canSignIn = await base.CanSignInAsync(user);
        if (!canSignIn)
            return false;

        return !user.IsDisabled;
    }

    /// <summary>
    /// With an authentication backend (User:AuthenticationBackend), the backend checks the password,
    /// as api/User/Authenticate does; the local user of the backend's id is then created when
    /// missing, given the backend's roles and the default team, and signed in.
    /// </summary>
    public override async Task<SignInResult> PasswordSignInAsync(string userName, string password, bool isPersistent, bool lockoutOnFailure)
    {
        // GetService returns null when no backend is registered, and then the stock Identity
        // password flow runs unchanged.
        var backend = Context.RequestServices.GetService<IAuthenticationBackendService>();
        if (backend == null)
            return await base.PasswordSignInAsync(userName, password, isPersistent, lockoutOnFailure);

        // A rejected login gives a null principal. The id is read from the principal's user-id
        // claim, and a missing or empty id fails before the user store is touched.
        var principal = backend.Login(userName, password);
        var id = principal == null ? null : UserManager.GetUserId(principal);
        if (string.IsNullOrEmpty(id))
            return SignInResult.Failed;

        var user = await UserManager.FindByIdAsync(id);
        if (user == null)
        {
            // The local user takes the backend's id so that later FindByIdAsync calls match it. It
            // is created without a password, and its name falls back to the typed user name when
            // the principal has no Name claim.
            user = new ApplicationUser
            {
                Id = id,
                UserName = principal!.FindFirstValue(ClaimTypes.Name) ?? userName,
                Email = principal.FindFirstValue(ClaimTypes.Email),
            };
            if (!(await UserManager.CreateAsync(user)).Succeeded)
                return SignInResult.Failed;
        }

        // Roles are synced in both directions. For example, backend roles {Administrator, User}
        // and local roles {User, Reader} remove Reader, add Administrator and leave User alone;
        // Distinct keeps duplicate role claims from being added twice.
        var roles = principal!.FindAll(ClaimTypes.Role).Select(c => c.Value).Distinct().ToList();
        var current = await UserManager.GetRolesAsync(user);
        await UserManager.RemoveFromRolesAsync(user, current.Except(roles));
        await UserManager.AddToRolesAsync(user, roles.Except(current));
        // The default team permission is Admin only when the backend's roles include
        // Administrator, otherwise Read; ITeamService comes from GetService and so may be null.
        await UserManagerExtensions.AddToDefaultTeam(id, Context.RequestServices.GetRequiredService<IOptions<UserSettings>>().Value,
            Context.RequestServices.GetService<ITeamService>(), roles.Contains("Administrator") ? Permissions.Admin : Permissions.Read);

        return await SignInOrTwoFactorAsync(user, isPersistent);
    }

    protected override async Task<SignInResult> SignInOrTwoFactorAsync(ApplicationUser user, bool isPersistent,
        string? loginProvider = null, bool bypassTwoFactor = false)
    {
        // The base call decides between a full sign-in, a two-factor prompt, lockout or refusal.
        // Only a Succeeded result updates LastLoginUtc, so results such as RequiresTwoFactor leave
        // it unchanged.
        var result = await base.SignInOrTwoFactorAsync(user, isPersistent, loginProvider, bypassTwoFactor);
        if (result.Succeeded)
        {
            user.LastLoginUtc = DateTime.UtcNow;
            await UserManager.UpdateAsync(user);
        }
        return result;
    }
}
