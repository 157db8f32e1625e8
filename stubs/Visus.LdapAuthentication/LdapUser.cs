// Stand-in for the Visus.LdapAuthentication package (not served): the directory user, the attributes
// that map its properties to LDAP attributes per schema and to claims, and its claims principal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Claims;

namespace Visus.LdapAuthentication
{
    /// <summary>Schema names a property can be mapped under.</summary>
    public static class Schema
    {
        public const string ActiveDirectory = "Active Directory";
        public const string IdentityManagementForUnix = "IDMU";
        public const string Rfc2307 = "RFC 2307";
    }

    /// <summary>The LDAP attribute a property is read from under one schema.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class LdapAttributeAttribute : Attribute
    {
        public LdapAttributeAttribute(string schema, string name)
        {
            Schema = schema;
            Name = name;
        }

        public string Schema { get; }
        public string Name { get; }
    }

    /// <summary>A claim type the property's value is issued as.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ClaimAttribute : Attribute
    {
        public ClaimAttribute(string type)
        {
            Type = type;
        }

        public string Type { get; }
    }

    public interface ILdapUser
    {
        string Identity { get; }
        string AccountName { get; }
        string DisplayName { get; }
        string EmailAddress { get; }
        IEnumerable<string> Groups { get; }
        ClaimsPrincipal ToClaimsPrincipal();
    }

    public class LdapUserBase : ILdapUser
    {
        [LdapAttribute(Schema.ActiveDirectory, "objectSid")]
        [LdapAttribute(Schema.IdentityManagementForUnix, "uidNumber")]
        [LdapAttribute(Schema.Rfc2307, "uidNumber")]
        [Claim(ClaimTypes.PrimarySid)]
        [Claim(ClaimTypes.NameIdentifier)]
        public string Identity { get; set; }

        [LdapAttribute(Schema.ActiveDirectory, "sAMAccountName")]
        [LdapAttribute(Schema.IdentityManagementForUnix, "sAMAccountName")]
        [LdapAttribute(Schema.Rfc2307, "uid")]
        [Claim(ClaimTypes.Name)]
        [Claim(ClaimTypes.WindowsAccountName)]
        public string AccountName { get; set; }

        [LdapAttribute(Schema.ActiveDirectory, "displayName")]
        [LdapAttribute(Schema.IdentityManagementForUnix, "displayName")]
        [LdapAttribute(Schema.Rfc2307, "displayName")]
        [Claim(ClaimTypes.GivenName)]
        public string DisplayName { get; set; }

        [LdapAttribute(Schema.ActiveDirectory, "mail")]
        [LdapAttribute(Schema.IdentityManagementForUnix, "mail")]
        [LdapAttribute(Schema.Rfc2307, "mail")]
        [Claim(ClaimTypes.Email)]
        public string EmailAddress { get; set; }

        /// <summary>The groups' distinguished names; each group gives a GroupSid claim for its DN and one for its CN.</summary>
        [LdapAttribute(Schema.ActiveDirectory, "memberOf")]
        [LdapAttribute(Schema.IdentityManagementForUnix, "memberOf")]
        [LdapAttribute(Schema.Rfc2307, "memberOf")]
        public IEnumerable<string> Groups { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Issues the claims of every mapped property. A claim type that a property of a derived class
        /// supplies is not issued again from the base class.
        /// </summary>
        public virtual ClaimsPrincipal ToClaimsPrincipal()
        {
            var claims = new List<Claim>();
            var filled = new HashSet<string>();
            for (var type = GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                var issued = new HashSet<string>();
                foreach (var prop in props)
                {
                    if (!(prop.GetValue(this) is string value) || string.IsNullOrEmpty(value))
                        continue;
                    foreach (var c in prop.GetCustomAttributes<ClaimAttribute>())
                    {
                        if (filled.Contains(c.Type))
                            continue;
                        claims.Add(new Claim(c.Type, value));
                        issued.Add(c.Type);
                    }
                }
                filled.UnionWith(issued);
            }

            foreach (var group in Groups ?? Array.Empty<string>())
            {
                claims.Add(new Claim(ClaimTypes.GroupSid, group));
                var cn = group.Split(',').FirstOrDefault(p => p.Trim().StartsWith("CN=", StringComparison.OrdinalIgnoreCase));
                if (cn != null)
                    claims.Add(new Claim(ClaimTypes.GroupSid, cn.Trim().Substring(3)));
            }

            return new ClaimsPrincipal(new ClaimsIdentity(claims, "LDAP", ClaimTypes.Name, ClaimTypes.Role));
        }
    }
}
