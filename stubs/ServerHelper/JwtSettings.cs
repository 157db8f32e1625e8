// Stand-in for Mitevan.ServerHelper.JwtSettings (the maker's ServerHelper library, not served):
// the key material and names of the JSON web tokens the server issues and checks.
namespace Mitevan.ServerHelper
{
    public class JwtSettings
    {
        /// <summary>Symmetric signing key (HMAC-SHA256), at least 32 characters.</summary>
        public string Key { get; set; }
        public string Issuer { get; set; }
        public string Audience { get; set; }
        /// <summary>Lifetime of an issued token.</summary>
        public int ExpirationMinutes { get; set; } = 60;
    }
}
