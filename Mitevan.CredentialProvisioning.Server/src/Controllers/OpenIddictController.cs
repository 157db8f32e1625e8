using System.Security.Claims;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Data;
using OpenIddict.Abstractions;
using OpenIddict.Server.AspNetCore;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Controllers;

[ApiController]
[AllowAnonymous]
[Route("api/connect")]
[Tags("OpenId")]
public class OpenIddictController : Controller {
    private readonly CredentialProvisioningContext _db;
    private readonly UserManager<ApplicationUser> _userManager;

    public OpenIddictController(CredentialProvisioningContext db, UserManager<ApplicationUser> userManager) {
        _db = db;
        _userManager = userManager;
    }

    /// <summary>
    /// Adds the owner's roles to the principal as access-token "role" claims, the claim type
    /// OpenIddict validation checks roles with. It does nothing if any
    /// role claim ("role" or ClaimTypes.Role) is already present. A client's owner takes precedence
    /// over the principal's own subject. Any exception leaves the principal as it was.
    /// </summary>
    private async Task EnrichPrincipalRolesAsync(System.Security.Claims.ClaimsPrincipal principal, string? clientId) {
        try {
            var hasRole = principal.Claims.Any(c => c.Type == ClaimTypes.Role || c.Type == "role");
            if (hasRole) {
                return;
            }

            string? ownerId = null;
            // When the client id is known, the owner comes from the OAuthClientOwners row keyed by
            // the OpenIddict application's Id, not by the client id string.
            if (!string.IsNullOrEmpty(clientId) && _db != null) {
                var app = await _db.Set<OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreApplication>()
                                   .FirstOrDefaultAsync(a => a.ClientId == clientId);
                if (app != null) {
                    var owner = await _db.OAuthClientOwners.FindAsync(app.Id);
                    if (owner != null) ownerId = owner.OwnerId;
                }
            }

            // With no client owner, the principal's NameIdentifier or "sub" claim is used as the
            // user id. For client credentials that subject is the client id itself.
            if (ownerId == null) {
                var nameCandidate = principal.Claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier || c.Type == "sub")?.Value;
                if (!string.IsNullOrEmpty(nameCandidate)) ownerId = nameCandidate;
            }

            if (!string.IsNullOrEmpty(ownerId) && _userManager != null) {
                var user = await _userManager.FindByIdAsync(ownerId);
                if (user != null) {
                    var roles = await _userManager.GetRolesAsync(user);
                    // Claims are added only when the identity is a ClaimsIdentity. Otherwise the
                    // roles are silently dropped.
                    var identity = principal.Identity as System.Security.Claims.ClaimsIdentity;
                    if (identity != null) {
                        foreach (var r in roles) {
                            identity.AddClaim(new Claim(OpenIddictConstants.Claims.Role, r).SetDestinations(OpenIddictConstants.Destinations.AccessToken));
                        }
                    }
                }
            }
        } catch {
            // swallow to avoid breaking token issuance - keep behaviour predictable
        }
    }
    /// <summary>Simplistic Autorize endpoint to grand access to OpenID Connect</summary>
    [HttpGet("authorize")]
    public async Task<IActionResult> Authorize() {
        var request = HttpContext.GetOpenIddictServerRequest();
        if (request == null) {
            return BadRequest();
        }
        var responseType = request.ResponseType;
        var scope = request.Scope;
        // An unauthenticated caller is challenged with the default scheme, and the OpenIddict
        // request is resumed after sign-in.
        if (User?.Identity?.IsAuthenticated != true) {
            return Challenge();
        }

        // Echo the requested scopes
        var principal = User;

        if (!string.IsNullOrEmpty(scope)) {
            // Scopes are space-separated as in OAuth 2.0. For example, "openid  profile" yields
            // two scopes because empty entries are removed.
            principal.SetScopes(scope.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        return SignIn(principal, "OpenIddict.Server.AspNetCore");
    }

    /// <summary>Some specific Endpoint neede for the flow exchange between the backend and OpenId provider</summary>
    [HttpPost("token")]
    public async Task<IActionResult> Exchange() {
        var request = HttpContext.GetOpenIddictServerRequest();
        if (request == null) {
            return BadRequest();
        }
        var grantType = request.GrantType;

        // Grant types are compared case-insensitively, and each supported type returns its own
        // SignIn. Any other type falls through to BadRequest.
        if (string.Equals(grantType, OpenIddictConstants.GrantTypes.ClientCredentials, StringComparison.OrdinalIgnoreCase)) {
            // Try to obtain clientId either from the parsed request or from the Authorization Basic header
            string? clientId = request.ClientId ?? null;
            // The Basic header is read only when the request did not already carry a client_id.
            if (string.IsNullOrEmpty(clientId) && Request.Headers.ContainsKey("Authorization")) {
                var auth = Request.Headers["Authorization"].ToString();
                if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) {
                    try {
                        var b64 = auth.Substring(6).Trim();
                        var bytes = Convert.FromBase64String(b64);
                        var str = System.Text.Encoding.UTF8.GetString(bytes);
                        // The split is limited to 2 so a colon inside the secret stays in
                        // parts[1]. For example, "app:a:b" yields client "app".
                        var parts = str.Split(':', 2);
                        if (parts.Length == 2) clientId = parts[0];
                    } catch {
                        // ignore parse errors and continue as anonymous client
                    }
                }
            }

            // Create a ClaimsPrincipal. If clientId is available add it as the subject claim.
            var claimsIdentity = new System.Security.Claims.ClaimsIdentity("OpenIddict.Server.AspNetCore");
            // Without a client id the identity has no subject, and role lookup then finds no
            // owner.
            if (!string.IsNullOrEmpty(clientId)) claimsIdentity.AddClaim(new Claim(OpenIddictConstants.Claims.Subject, clientId).SetDestinations(OpenIddictConstants.Destinations.AccessToken));
            var principal = new System.Security.Claims.ClaimsPrincipal(claimsIdentity);

            var scope = request.Scope;
            if (!string.IsNullOrEmpty(scope)) {
                principal.SetScopes(scope.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }

            // Enrich principal with roles from DB if available
            await EnrichPrincipalRolesAsync(principal, clientId);

            return SignIn(principal, "OpenIddict.Server.AspNetCore");
        }

        if (string.Equals(grantType, OpenIddictConstants.GrantTypes.AuthorizationCode, StringComparison.OrdinalIgnoreCase)) {
            // For authorization_code flows, ensure the authentication scheme was used and that the principal is present
            var result = await HttpContext.AuthenticateAsync("OpenIddict.Server.AspNetCore");
            if (!result.Succeeded || result.Principal == null) {
                return Forbid("OpenIddict.Server.AspNetCore");
            }
            var principal = result.Principal!;

            // Enrich principal with roles from DB if available
            await EnrichPrincipalRolesAsync(principal, null);

            var scope = request.Scope;
            if (!string.IsNullOrEmpty(scope)) {
                principal.SetScopes(scope.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }

            return SignIn(principal, "OpenIddict.Server.AspNetCore");
        }

        return BadRequest("Unsupported grant type");
    }
}
