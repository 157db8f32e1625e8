using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

/// <summary>
/// Authentication with a user name and a password, and a two-factor token where the user has one.
/// </summary>
public class AuthenticateWithUserPwdRequest : AuthenticateRequest
{
    public string UserName { get; set; }

    [Required]
    public string Password { get; set; }

    public string? TwoFactorToken { get; set; }
}
