/*
 * Turns a username and password into a claims principal for sign-in.
 */
using System.Security.Claims;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface IAuthenticationBackendService
{
    ClaimsPrincipal Login(string username, string password);
}
