/*
 * Lets a signed-in user create OAuth clients, rotate their secrets and delete them through the
 * OpenIddict application manager. Ownership is recorded twice: once as an "owner" property on the
 * application, and once as an OAuthClientOwners row keyed by the application's database Id. Rotate
 * and delete first find the application entity by client id. They then require that the mapping
 * row names the current user before they touch the manager. Secrets are generated on the server
 * and appear only in the responses.
 */
using System.Text.Json;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using OpenIddict.Abstractions;

namespace Mitevan.CredentialProvisioning.Server.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize(AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
public class OAuthClientsController : ControllerBase
{
    private readonly IOpenIddictApplicationManager _appManager;
    private readonly UserManager<ApplicationUser> _users;
    private readonly CredentialProvisioningContext _db;

    public OAuthClientsController(
        IOpenIddictApplicationManager appManager,
        UserManager<ApplicationUser> users,
        CredentialProvisioningContext db)
    {
        _appManager = appManager;
        _users = users;
        _db = db;
    }

    /// <summary>
    /// Request body for Create: a null or empty ClientId gets a generated one, and the null arrays
    /// count as empty.
    /// </summary>
    public class CreateClientModel
    {
        public string? ClientId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string[]? GrantTypes { get; set; }
        public string[]? Scopes { get; set; }
        public string[]? RedirectUris { get; set; }
    }

    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CreateClientModel model)
    {
        var user = await _users.GetUserAsync(User);
        if (user == null) return Unauthorized();

        // Guid "N" format is 32 hex digits without hyphens; the same format serves both the id and
        // the secret.
        var clientId = string.IsNullOrEmpty(model.ClientId) ? Guid.NewGuid().ToString("N") : model.ClientId;
        var clientSecret = Guid.NewGuid().ToString("N");

        var descriptor = new OpenIddictApplicationDescriptor
        {
            ClientId = clientId,
            DisplayName = model.Name,
            ClientSecret = clientSecret,
        };

        // Client credentials is the default: GrantTypes that are null or [] still get it, while
        // ["authorization_code"] alone does not.
        if ((model.GrantTypes?.Length ?? 0) == 0 || model.GrantTypes!.Any(g => g == "client_credentials"))
            descriptor.Permissions.Add(OpenIddictConstants.Permissions.GrantTypes.ClientCredentials);
        if (model.GrantTypes?.Any(g => g == "authorization_code") == true)
        {
            descriptor.Permissions.Add(OpenIddictConstants.Permissions.GrantTypes.AuthorizationCode);
            descriptor.Permissions.Add(OpenIddictConstants.Permissions.ResponseTypes.Code);
            // Redirect URIs are kept only for authorization-code clients, and each one must be
            // absolute, otherwise the Uri constructor throws before anything is stored.
            if (model.RedirectUris != null)
            {
                foreach (var r in model.RedirectUris)
                    descriptor.RedirectUris.Add(new Uri(r, UriKind.Absolute));
            }
        }

        // Every client gets the token and authorization endpoint permissions, whatever grant types
        // it asked for.
        descriptor.Permissions.Add(OpenIddictConstants.Permissions.Endpoints.Token);
        descriptor.Permissions.Add(OpenIddictConstants.Permissions.Endpoints.Authorization);

        if (model.Scopes != null)
        {
            // Each scope becomes a permission carrying OpenIddict's scope prefix, so "api" becomes
            // "scp:api".
            foreach (var s in model.Scopes)
                descriptor.Permissions.Add(OpenIddictConstants.Permissions.Prefixes.Scope + s);
        }

        // The quotes make the user id parse as a JSON string element rather than as raw JSON.
        descriptor.Properties["owner"] = JsonDocument.Parse("\"" + user.Id + "\"").RootElement;

        await _appManager.CreateAsync(descriptor);

        // The stored row is read back to get its database Id, which keys the ownership mapping; if
        // either lookup comes back null, no mapping is written, and rotate or delete will then
        // answer Forbid for this client.
        var app = await _appManager.FindByClientIdAsync(clientId);
        if (app != null)
        {
            var ownerApp = await _db.Set<OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreApplication>()
                .FirstOrDefaultAsync(a => a.ClientId == clientId);
            if (ownerApp != null)
            {
                var mapping = new OAuthClientOwner { ApplicationId = ownerApp.Id, OwnerId = user.Id };
                _db.OAuthClientOwners.Add(mapping);
                await _db.SaveChangesAsync();
            }
        }

        // Among these actions, only Create and RotateSecret return the plain secret, and only once
        // each.
        return Ok(new { clientId, clientSecret });
    }

    [HttpPost("{clientId}/rotate")]
    public async Task<IActionResult> RotateSecret(string clientId)
    {
        var user = await _users.GetUserAsync(User);
        if (user == null) return Unauthorized();

        var ownerApp = await _db.Set<OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreApplication>()
            .FirstOrDefaultAsync(a => a.ClientId == clientId);
        if (ownerApp == null) return NotFound();

        // The lookup uses the application's database Id, the same value written to ApplicationId
        // when the client was created.
        var mapping = await _db.OAuthClientOwners.FindAsync(ownerApp.Id);
        // A missing mapping and a different owner both give 403.
        if (mapping == null || mapping.OwnerId != user.Id) return Forbid();

        var app = await _appManager.FindByClientIdAsync(clientId);
        if (app == null) return NotFound();

        var newSecret = Guid.NewGuid().ToString("N");

        var descriptor = new OpenIddictApplicationDescriptor();
        // PopulateAsync copies the existing settings into the descriptor, so the update replaces
        // only the secret and keeps the permissions, redirect URIs and properties.
        await _appManager.PopulateAsync(descriptor, app);

        descriptor.ClientSecret = newSecret;

        await _appManager.UpdateAsync(app, descriptor);

        return Ok(new { clientId, clientSecret = newSecret });
    }

    [HttpDelete("{clientId}")]
    public async Task<IActionResult> DeleteClient(string clientId)
    {
        var user = await _users.GetUserAsync(User);
        if (user == null) return Unauthorized();

        var ownerApp = await _db.Set<OpenIddict.EntityFrameworkCore.Models.OpenIddictEntityFrameworkCoreApplication>()
            .FirstOrDefaultAsync(a => a.ClientId == clientId);
        if (ownerApp == null) return NotFound();

        var mapping = await _db.OAuthClientOwners.FindAsync(ownerApp.Id);
        if (mapping == null || mapping.OwnerId != user.Id) return Forbid();

        var app = await _appManager.FindByClientIdAsync(clientId);
        if (app == null) return NotFound();

        // The application is deleted through the manager first; the mapping row is removed
        // afterwards in a separate save.
        await _appManager.DeleteAsync(app);
        _db.OAuthClientOwners.Remove(mapping);
        await _db.SaveChangesAsync();

        return NoContent();
    }

    // fallback for clients that cannot send proper DELETE
    [HttpPost("{clientId}/delete")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public Task<IActionResult> DeleteClientForm(string clientId)
    {
        // Delegating keeps the ownership checks and responses identical to the DELETE route, and
        // this form stays hidden from API explorer.
        return DeleteClient(clientId);
    }
}
