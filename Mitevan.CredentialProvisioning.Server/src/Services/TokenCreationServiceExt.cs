/*
 * Extends ITokenCreationService to build a token for an identity user: it collects the service's
 * own claims plus the user's id, name and email claims, creates the token for an optional client,
 * and reads the expiration back from the issued token.
 */
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.ServerHelper;
using Microsoft.AspNetCore.Identity;
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;
using System.Security.Claims;

namespace Mitevan.CredentialProvisioning.Server.Services;

public static class TokenCreationServiceExt
{
	public static AuthenticationToken CreateToken(this ITokenCreationService svc, IdentityUser<string> user, IList<string> roles, string clientId = null)
	{
		var tokenValue = svc.CreateToken(CreateClaims(svc, user, roles), null, clientId);

		return new AuthenticationToken
		{
			TokenValue = tokenValue,
			Expiration = svc.GetExpirationDate(tokenValue)
		};
	}

	/// <summary>
	/// The service's claims come first. The three identity claims use the standard WS claim-type
	/// URIs, and a null user name or email becomes an empty string.
	/// </summary>
	private static Claim[] CreateClaims(ITokenCreationService svc, IdentityUser<string> user, IList<string> roles = null)
	{
		var claims = new List<Claim>(svc.CreateClaims(user.Id, roles))
			{
				new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", user.Id.ToString()),
				new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", user.UserName ?? string.Empty),
				new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress", user.Email ?? string.Empty),
			};

		return claims.ToArray();
	}
}
