// Stand-in for Mitevan.ServerHelper.ITokenCreationService and its implementation (the maker's
// ServerHelper library, not served): issues JSON web tokens signed with JwtSettings.Key (HMAC-SHA256).
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Mitevan.ServerHelper
{
    public interface ITokenCreationService
    {
        /// <summary>Token for a user id and its roles.</summary>
        string CreateToken(string userId, IList<string> roles, string clientId = null);

        /// <summary>Token holding the given claims; expires after JwtSettings.ExpirationMinutes unless given.</summary>
        string CreateToken(IEnumerable<Claim> claims, DateTime? expires = null, string clientId = null);

        /// <summary>The expiration of a token, or null when it carries none or cannot be read.</summary>
        DateTime? GetExpirationDate(string token);

        /// <summary>Subject, token id and one role claim per role.</summary>
        IEnumerable<Claim> CreateClaims(string userId, IList<string> roles);
    }

    public class TokenCreationService : ITokenCreationService
    {
        private readonly JwtSettings _settings;

        public TokenCreationService(JwtSettings settings)
        {
            if (string.IsNullOrEmpty(settings?.Key))
                throw new ArgumentException("A JWT signing key is required.", nameof(settings));
            _settings = settings;
        }

        public static SymmetricSecurityKey GetSigningKey(JwtSettings settings)
        {
            return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings.Key));
        }

        public IEnumerable<Claim> CreateClaims(string userId, IList<string> roles)
        {
            var claims = new List<Claim>
            {
                new Claim(JwtRegisteredClaimNames.Sub, userId),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
            };
            if (roles != null)
                claims.AddRange(roles.Select(r => new Claim(ClaimTypes.Role, r)));
            return claims;
        }

        public string CreateToken(string userId, IList<string> roles, string clientId = null)
        {
            var claims = new List<Claim>(CreateClaims(userId, roles))
            {
                new Claim(ClaimTypes.NameIdentifier, userId),
            };
            return CreateToken(claims, null, clientId);
        }

        public string CreateToken(IEnumerable<Claim> claims, DateTime? expires = null, string clientId = null)
        {
            var list = claims.ToList();
            if (!string.IsNullOrEmpty(clientId))
                list.Add(new Claim("client_id", clientId));
            var now = DateTime.UtcNow;
            var token = new JwtSecurityToken(
                issuer: _settings.Issuer,
                audience: _settings.Audience,
                claims: list,
                notBefore: now,
                expires: expires ?? now.AddMinutes(_settings.ExpirationMinutes),
                signingCredentials: new SigningCredentials(GetSigningKey(_settings), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        public DateTime? GetExpirationDate(string token)
        {
            var handler = new JwtSecurityTokenHandler();
            if (string.IsNullOrEmpty(token) || !handler.CanReadToken(token))
                return null;
            var jwt = handler.ReadJwtToken(token);
            return jwt.Payload.Expiration.HasValue ? jwt.ValidTo : (DateTime?)null;
        }
    }
}
