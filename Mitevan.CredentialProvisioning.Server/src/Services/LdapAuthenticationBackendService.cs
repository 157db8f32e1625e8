/*
 * Checks a username and password against an LDAP directory and returns a ClaimsPrincipal carrying
 * application roles, or null when the check fails. In Active mode the directory login service does
 * the check itself. In every other mode the user entry is first found through an escaped search
 * filter. Its StoredPassword is then compared with the password, either as plain text or as a hex
 * digest that may carry a seed prefix. On success the user's group claims are turned into role
 * claims. When no role matches, the configured default roles are used instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Visus.LdapAuthentication;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Settings are read through IOptions.Value at each use, so every login sees the values currently
/// bound.
/// </summary>
public class LdapAuthenticationBackendService : IAuthenticationBackendService
{
    private readonly ILdapAuthenticationService _authService;
    private readonly ILdapSearchService<LdapUserExtended> _searchService;
    private readonly IOptions<LdapOptions> _ldapOptions;
    private readonly IOptions<AuthenticationBackendSettings> _backendSettings;
    private readonly IOptions<UserSettings> _userSettings;
    private readonly Microsoft.Extensions.Logging.ILogger<LdapAuthenticationBackendService> _logger;

    public LdapAuthenticationBackendService(
        ILdapAuthenticationService authService, 
        ILdapSearchService<LdapUserExtended> searchService,
        IOptions<LdapOptions> ldapOptions,
        IOptions<AuthenticationBackendSettings> backendSettings,
        IOptions<UserSettings> userSettings,
        Microsoft.Extensions.Logging.ILogger<LdapAuthenticationBackendService> logger)
    {
        _authService = authService;
        _searchService = searchService;
        _ldapOptions = ldapOptions;
        _backendSettings = backendSettings;
        _userSettings = userSettings;
        _logger = logger;
    }

    /// <summary>
    /// Returns null when no user matches, the password does not match or the method has no hasher.
    /// Exceptions from the directory services are not caught here.
    /// </summary>
    public ClaimsPrincipal? Login(string username, string password)
    {
        ILdapUser? user = null;

        // Active mode hands both credentials to the login service. The search and local comparison
        // below only run for the other methods.
        if (_backendSettings.Value.Method == AuthenticationBackendMethod.Active)
        {
            user = _authService.Login(username, password);
        }
        else
        {
            // For offline/hash comparisons, we have to search the directory to fetch the user object,
            // which then contains the StoredPassword property matching the schema mapping.
            var searchFilter = string.Format(_ldapOptions.Value.Mapping.UserFilter, EscapeLdapFilterValue(username));
            // The escaped username fills the {0} slot of the configured UserFilter, so a username
            // such as "a*b" is sent as "a\2ab" and matches literally.
            var users = _searchService.GetUsers(searchFilter);
            // Only the first entry returned is used. An empty result leaves user null, so the
            // login fails without a log entry.
            var foundUser = users.FirstOrDefault();

            if (foundUser != null)
            {
                // Plain mode compares the stored attribute with the typed password byte for byte,
                // with no hashing.
                if (_backendSettings.Value.Method == AuthenticationBackendMethod.Plain)
                {
                    // Verify Plain password
                    if (FixedTimeStringEquals(foundUser.StoredPassword, password))
                    {
                        user = foundUser;
                    }
                    else
                    {
                        _logger.LogInformation("Password check (Plain method) failed.");
                    }
                }
                else
                {
                    // Select the hash algorithm
                    HashAlgorithm? hasher = null;
                    // Methods other than Md5, Sha1 and Sha256 leave hasher null. The hash branch
                    // is then skipped, so the login fails silently.
                    switch (_backendSettings.Value.Method)
                    {
                        case AuthenticationBackendMethod.Md5:
                            hasher = System.Security.Cryptography.MD5.Create();
                            break;
                        case AuthenticationBackendMethod.Sha1:
                            hasher = System.Security.Cryptography.SHA1.Create();
                            break;
                        case AuthenticationBackendMethod.Sha256:
                            hasher = System.Security.Cryptography.SHA256.Create();
                            break;
                    }

                    if (hasher != null)
                    {
                        var passwordToHash = password;

                        // Prepend an optional seed read from a property of the matched user object
                        if (_backendSettings.Value.Seed == AuthenticationBackendSeed.Concat)
                        {
                            if (!string.IsNullOrEmpty(_backendSettings.Value.SeedField))
                            {
                                // Reflection looks up a public property on the runtime type of the
                                // found user, using the exact, case-sensitive name given in
                                // SeedField.
                                var prop = foundUser.GetType().GetProperty(_backendSettings.Value.SeedField);
                                if (prop != null)
                                {
                                    var seedValue = prop.GetValue(foundUser)?.ToString();
                                    if (!string.IsNullOrEmpty(seedValue))
                                    {
                                        // For example, a seed of "s1" and a password of "pw" are
                                        // hashed as "s1pw". A missing or empty seed value falls
                                        // back to hashing the bare password.
                                        passwordToHash = seedValue + passwordToHash;
                                    }
                                }
                                else
                                {
                                    _logger.LogWarning("Seed Field cannot be found on the matched user object.");
                                }
                            }
                            else
                            {
                                _logger.LogWarning("Seed required but no Seed Field defined.");
                            }
                        }

                        // The password is hashed as UTF-8 bytes, so the stored digest must have
                        // been built over the same encoding.
                        var hashBytes = hasher.ComputeHash(Encoding.UTF8.GetBytes(passwordToHash));
                        // Convert.ToHexString emits uppercase digits, for example 64 characters
                        // for SHA-256. Both sides are lowered before the comparison, so a stored
                        // digest in either case matches.
                        var hashHex = Convert.ToHexString(hashBytes);
                        
                        // Compare hex digest with the StoredPassword field
                        if (FixedTimeStringEquals(foundUser.StoredPassword?.ToLowerInvariant(), hashHex?.ToLowerInvariant()))
                        {
                            user = foundUser;
                        }
                        else
                        {
                            _logger.LogInformation("Password check ({0} method with seed type {1}) failed.", _backendSettings.Value.Method, _backendSettings.Value.Seed);
                        }
                    }
                }
            }
        }

        // Both paths end here with an ILdapUser. Its claims principal supplies the group claims
        // that the role mapping reads.
        if (user != null)
        {
            var claimsPrincipal = user.ToClaimsPrincipal();
            
            // Map LDAP groups to application roles
            GroupToRoleClaims(
                claimsPrincipal, 
                _backendSettings.Value.RoleMapping, 
                _userSettings.Value.DefaultRoles);

            return claimsPrincipal;
        }

        return null;
    }

    /// <summary>
    /// Compares two strings in time that does not depend on their content.
    /// </summary>
    private static bool FixedTimeStringEquals(string? a, string? b)
    {
        // A null on either side compares equal only when both are null. This keeps the byte
        // conversion from receiving null.
        if (a == null || b == null)
        {
            return a == b;
        }

        // FixedTimeEquals returns false for arrays of different length. Equal-length inputs are
        // compared without an early exit.
        return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));
    }

    /// <summary>
    /// Escapes the characters that have a special meaning in an LDAP search filter.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        // Null or empty input is returned as is. string.Format then inserts an empty value into
        // the filter.
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        var escaped = new StringBuilder(value.Length);
        // Backslash, asterisk, parentheses and NUL become a backslash followed by two hex digits,
        // as LDAP filter syntax requires. All other characters, including non-ASCII ones, pass
        // through unchanged.
        foreach (var c in value)
        {
            switch (c)
            {
                case '\\':
                    escaped.Append("\\5c");
                    break;
                case '*':
                    escaped.Append("\\2a");
                    break;
                case '(':
                    escaped.Append("\\28");
                    break;
                case ')':
                    escaped.Append("\\29");
                    break;
                case '\0':
                    escaped.Append("\\00");
                    break;
                default:
                    escaped.Append(c);
                    break;
            }
        }
        return escaped.ToString();
    }

    /// <summary>
    /// Group to role claims.
    /// </summary>
    private static void GroupToRoleClaims(
        ClaimsPrincipal claimsPrincipal, 
        RoleMappingSettings? roleMapping, 
        IEnumerable<string>? defaultRoles)
    {
        // Roles are collected here before being attached. The same role can be added more than
        // once when several mapped groups grant it.
        var groupClaims = new List<Claim>();

        if (roleMapping != null)
        {
            // Administrator Group to Administrator Role
            GroupToRoleClaim(
                claimsPrincipal, 
                groupClaims,
                roleMapping.Administrator,
                "Administrator");
            // With HasAllRolesBelow set, each group also grants every lower role. For example, the
            // Administrator group then also yields TemplateManager, CredentialManager and User.
            if (roleMapping.HasAllRolesBelow)
            {
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.Administrator,
                    "TemplateManager");
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.Administrator,
                    "CredentialManager");
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.Administrator,
                    "User");
            }

            // System Group to System User Role
            GroupToRoleClaim(
                claimsPrincipal, 
                groupClaims,
                roleMapping.SystemUser,
                "SystemUser");
            if (roleMapping.HasAllRolesBelow)
            {
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.SystemUser,
                    "TemplateManager");
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.SystemUser,
                    "CredentialManager");
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.SystemUser,
                    "User");
            }

            // Template Group to Template Manager Role
            GroupToRoleClaim(
                claimsPrincipal, 
                groupClaims,
                roleMapping.TemplateManager,
                "TemplateManager");
            if (roleMapping.HasAllRolesBelow)
            {
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.TemplateManager,
                    "User");
            }

            // Credential Group to Credential Manager Role
            GroupToRoleClaim(
                claimsPrincipal, 
                groupClaims,
                roleMapping.CredentialManager,
                "CredentialManager");
            if (roleMapping.HasAllRolesBelow)
            {
                GroupToRoleClaim(
                    claimsPrincipal, 
                    groupClaims,
                    roleMapping.CredentialManager,
                    "User");
            }

            // User Group to User Role
            GroupToRoleClaim(
                claimsPrincipal, 
                groupClaims,
                roleMapping.User,
                "User");

            // Static promotion of the configured users...
            if (roleMapping.ElevateUsers != null && claimsPrincipal.Identity != null && roleMapping.ElevateUsers.Contains(claimsPrincipal.Identity.Name))
            {
                // Listed users get Administrator, plus the lower roles when HasAllRolesBelow is
                // set, by an exact match on Identity.Name and regardless of their groups. These
                // roles also stop the defaults from being applied.
                groupClaims.Add(new Claim(ClaimTypes.Role, "Administrator"));
                if (roleMapping.HasAllRolesBelow)
                {
                    groupClaims.Add(new Claim(ClaimTypes.Role, "TemplateManager"));
                    groupClaims.Add(new Claim(ClaimTypes.Role, "CredentialManager"));
                    groupClaims.Add(new Claim(ClaimTypes.Role, "User"));
                }
            }
        }

        // If no role could be mapped, assign default roles
        if (defaultRoles != null && groupClaims.Count == 0)
        {
            // Defaults apply only when no group or elevation produced a role. When roleMapping is
            // null, they always apply.
            foreach (var role in defaultRoles)
            {
                groupClaims.Add(new Claim(ClaimTypes.Role, role));
            }
        }

        if (groupClaims.Count > 0)
        {
            // The roles go into a second ClaimsIdentity created without an authentication type, so
            // the principal's first identity is unchanged. IsInRole checks still see these roles,
            // because it checks every identity using the default Role claim type.
            claimsPrincipal.AddIdentity(new ClaimsIdentity(groupClaims));
        }
    }
    
    /// <summary>
    /// Group to role claim.
    /// </summary>
    private static void GroupToRoleClaim(
        ClaimsPrincipal claimsPrincipal, 
        IList<Claim> claims,
        string? group,
        string role)
    {
        // A group is granted only when the principal holds a GroupSid claim whose value equals the
        // configured string exactly. Empty or null mappings never grant anything.
        if (!string.IsNullOrEmpty(group) && 
            claimsPrincipal.HasClaim(ClaimTypes.GroupSid, group))
        {
            claims.Add(new Claim(ClaimTypes.Role, role));
        }
    }
}
