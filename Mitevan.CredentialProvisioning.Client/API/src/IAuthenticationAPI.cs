using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Refit;

namespace Mitevan.CredentialProvisioning.API;

/// <summary>
/// User sign-in on the server; relative to "{server}/api" (server routes api/User/[action]).
/// </summary>
public interface IAuthenticationAPI
{
    /// <summary>Signs in with a user name, a password and, when the user has it on, a 2FA token.</summary>
    [Post("/User/Authenticate")]
    Task<AuthenticationToken> Authenticate([Body] AuthenticateWithUserPwdRequest request);

    /// <summary>Changes the signed-in user's password (both passwords travel in the query).</summary>
    [Post("/User/ChangePassword")]
    [Headers("Authorization: Bearer")]
    Task ChangePassword([Query] string oldPassword, [Query] string newPassword);
}
