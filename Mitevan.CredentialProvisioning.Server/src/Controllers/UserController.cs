/*
 * Handles user lookup, token issuance and password change, by default only for Administrator and
 * SystemUser callers. Authenticate, which is anonymous, first settles the user name, which may
 * come from an HTTP header, then checks the model and the calling station. It then takes one of
 * two paths. With an authentication backend, it issues a JWT from the backend principal's claims
 * after adding the user to the default team. Without one, it runs the local Identity checks in
 * order (lockout, disabled, password, two-factor), resets the failure count, stamps the last login
 * and issues a JWT from the user id and roles. ChangePassword is refused whenever a backend is
 * configured.
 */
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.ServerHelper;
using Mitevan.SharedServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Security.Claims;
using System.Threading.Tasks;


namespace Mitevan.CredentialProvisioning.Server.Controllers;
using Mitevan.CredentialProvisioning.Server.Shared;

[ApiController]
[Route("api/[controller]/[action]")]
[Authorize(Roles = "Administrator,SystemUser",
    AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
public class UserController : ApiController
{
    private readonly ILogger<UserController> _logger;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly IAuthenticationBackendService _authBackendService;
    private readonly IOptions<UserSettings> _userSettings;
    private readonly ITeamService _teamService;
    /// <summary>
    /// Creates the JWTs and reads their expiration dates back for the response.
    /// </summary>
    private readonly ITokenCreationService _jwtService;

    public UserController(ILogger<UserController> logger,
            UserManager<ApplicationUser> userManager,
            IOptions<UserSettings> userSettings,
            ITokenCreationService jwtService,
            ITeamService teamService,
            IAuthenticationBackendService? authBackendService = null)
    {
        _logger = logger;
        _userManager = userManager;
        // Null when no backend is registered; Authenticate and ChangePassword branch on this to
        // choose between backend accounts and local Identity accounts.
        _authBackendService = authBackendService;
        _userSettings = userSettings;
        _teamService = teamService;
        _jwtService = jwtService;
    }

    [HttpGet(Name = "GetUserById")]
    public async Task<ApplicationUser?> GetById(Guid userId)
    {
        // A missing user gives null, which ASP.NET Core's default formatters send as 204 No
        // Content.
        return await _userManager.FindByIdAsync(userId.ToString());
    }

    [HttpGet(Name = "GetUser")]
    public async Task<ApplicationUser?> Get(string userName)
    {
        return await _userManager.FindByNameAsync(userName);
    }

    [HttpPost(Name = "Authenticate")]
    [AllowAnonymous]
    public async Task<ActionResult<AuthenticationToken>> Authenticate(AuthenticateWithUserPwdRequest request)
    {
        // With a header configured, its value replaces the body's user name unless
        // AllowUsernameSelection is on and the body already has a name. With selection off, the
        // header always wins, and a missing header gives an empty name.
        var httpHeader = _userSettings.Value.UsernameHttpHeader;
        if (!string.IsNullOrEmpty(httpHeader))
        {
            if (!_userSettings.Value.AllowUsernameSelection || string.IsNullOrEmpty(request.UserName))
            {
                var val = HttpContext.Request.Headers.ContainsKey(httpHeader)
                    ? (string)HttpContext.Request.Headers[httpHeader]
                    : string.Empty;
                request.UserName = val ?? string.Empty;
            }
        }

        // Model validation reflects the request as it was bound, before the header substitution
        // above.
        if (!ModelState.IsValid)
        {
            _logger.LogError("Bad credentials.");
            return Unauthorized();
        }

        // The station check runs before any credential is looked at, so a refused station never
        // reaches the backend or the user store.
        if (!CheckStationIsAllowed())
        {
            _logger.LogError("The station is unauthorized.");
            return Unauthorized();
        }

        if (_authBackendService != null)
        {
            // A null principal means the backend rejected the credentials.
            var backendResult = _authBackendService.Login(request.UserName, request.Password);
            if (backendResult == null)
            {
                return Unauthorized();
            }

            var principal = backendResult;

            var id = _userManager.GetUserId(principal);
            if (string.IsNullOrEmpty(id))
            {
                _logger.LogError("The authentication passed but the returned user doesn't have " +
                                   "a valid identifier.");
                return Unauthorized();
            }
            // A caller holding the Administrator role claim joins the default team with Admin
            // permission, and everyone else with Read.
            var isAdmin = principal.HasClaim(ClaimTypes.Role, "Administrator");

            var defaultRole = isAdmin ? Permissions.Admin : Permissions.Read;
            await UserManagerExtensions.AddToDefaultTeam(id, _userSettings.Value, _teamService, defaultRole);
            // This token carries the backend principal's claims as they are, not roles read from
            // the local store.
            var jwtStr = _jwtService.CreateToken(principal.Claims, null, request.ClientId);
            return Ok(new AuthenticationToken
            {
                TokenValue = jwtStr,
                Expiration = _jwtService.GetExpirationDate(jwtStr)
            });
        }

        var user = await _userManager.FindByNameAsync(request.UserName);
        if (user == null)
        {
            return BadRequest("Bad credentials");
        }

        // Lockout is checked before the password, so a locked-out user is turned away even with
        // the correct password.
        if (_userManager.SupportsUserLockout && await _userManager.IsLockedOutAsync(user))
        {
            return BadRequest($"User is locked out.");
        }

        if (user.IsDisabled)
        {
            return BadRequest("User is disabled.");
        }

        // Each wrong password adds to the failed-access count, which Identity uses to lock the
        // account once its configured threshold is reached.
        var isAuthenticated = await _userManager.CheckPasswordAsync(user, request.Password);
        if (!isAuthenticated)
        {
            if (_userManager.SupportsUserLockout)
            {
                await _userManager.AccessFailedAsync(user);
            }
            return BadRequest("Bad credentials");
        }


        //If the user has 2FA enabled, validate the received token.
        if (_userManager.SupportsUserTwoFactor && await _userManager.GetTwoFactorEnabledAsync(user))
        {
            // Any valid provider that verifies the token is enough. A missing token counts as a
            // failed attempt and raises the failure count just as a wrong password does.
            var providers = await _userManager.GetValidTwoFactorProvidersAsync(user);
            bool success = false;
            if (!string.IsNullOrEmpty(request.TwoFactorToken))
            {
                foreach (var provider in providers)
                {
                    if (await _userManager.VerifyTwoFactorTokenAsync(user, provider, request.TwoFactorToken))
                    {
                        success = true;
                        break;
                    }
                }
            }
            if (!success)
            {
                if (_userManager.SupportsUserLockout)
                {
                    await _userManager.AccessFailedAsync(user);
                }
                return BadRequest("Invalid 2FA token.");
            }
        }

        // The failure count is cleared only after the password and any second factor have both
        // passed.
        if (_userManager.SupportsUserLockout)
        {
            await _userManager.ResetAccessFailedCountAsync(user);
        }

        // Update last login timestamp
        user.LastLoginUtc = DateTime.UtcNow;
        await _userManager.UpdateAsync(user);

        // Unlike the backend path, these roles are read from the local store when the token is
        // created.
        var roles = await _userManager.GetRolesAsync(user);
        var jwt = _jwtService.CreateToken(user.Id, roles, request.ClientId);

        return Ok(new AuthenticationToken
        {
            TokenValue = jwt,
            Expiration = _jwtService.GetExpirationDate(jwt),
        });
    }

    [HttpPost(Name = "ChangePassword")]
    public async Task<ActionResult> ChangePassword(string oldPassword, string newPassword)
    {
        if (_authBackendService != null)
        {
            return BadRequest("Password change is not allowed when using an external " +
                              "authentication backend.");
        }

        // The user is resolved from the id claim in the caller's token.
        var user = await _userManager.GetUserAsync(User);
        if (user == null)
        {
            return BadRequest("Bad credentials");
        }

        if (user.IsDisabled)
        {
            return BadRequest("User is disabled.");
        }

        var checkPasswordResult = await _userManager.CheckPasswordAsync(user, oldPassword);
        if (!checkPasswordResult)
        {
            return BadRequest("Bad credentials");
        }

        // After the old password is verified, a reset token is generated on the spot, so the new
        // password goes through ResetPasswordAsync and its validators; a new password that breaks
        // the policy returns 400.
        string passwordResetToken = await _userManager.GeneratePasswordResetTokenAsync(user);
        var resetResult = await _userManager.ResetPasswordAsync(user,
            passwordResetToken, newPassword);

        if (!resetResult.Succeeded)
        {
            return BadRequest("Password change failed.");
        }

        return Ok();
    }

    private bool CheckStationIsAllowed()
    {
        // For this product code, only connections from the local machine are allowed.
        var plan = MaintenancePlan.GetSingletonInstance();
        // A null plan compares unequal here, so every station is allowed. With the matching code,
        // a missing remote address also counts as not allowed.
        if (plan?.GetProductCode() == "29907")
        {
            var remote = Request.HttpContext.Connection.RemoteIpAddress?.ToString();
            if (remote == "127.0.0.1" || remote == "::1")
                return true;
            return false;
        }

        return true;
    }
}
