// Stand-in for the Visus.LdapAuthentication package (not served): options, user search and login
// (search the user's entry, then bind as that entry with the password) over System.DirectoryServices.Protocols.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Visus.LdapAuthentication
{
    /// <summary>
    /// Provides LDAP user search and password login over System.DirectoryServices.Protocols. Each
    /// call opens a connection bound as the configured account, or anonymously when none is set. It
    /// then searches every configured base, or the root when there is none, over the whole subtree.
    /// It maps each found entry onto the TUser properties that carry an LdapAttributeAttribute for
    /// the configured schema. Login searches with UserFilter on the escaped name, then binds a
    /// second connection as the found entry's distinguished name with the given password; an
    /// LdapException from that bind gives null. AddLdapAuthentication registers both services as
    /// scoped.
    /// </summary>
    public class LdapMapping
    {
        /// <summary>Search filter of a user; {0} is replaced by the (escaped) login name.</summary>
        public string UserFilter { get; set; } = "(&(objectClass=person)(uid={0}))";
    }

    public class LdapOptions
    {
        public string Server { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 389;
        public bool IsSsl { get; set; }
        public bool IsNoCertificateCheck { get; set; }
        /// <summary>Distinguished name and password of the account that searches; anonymous when empty.</summary>
        public string User { get; set; }
        public string Password { get; set; }
        public string[] SearchBases { get; set; } = Array.Empty<string>();
        /// <summary>One of the Schema names: selects which LdapAttribute of each property applies.</summary>
        public string Schema { get; set; } = Visus.LdapAuthentication.Schema.Rfc2307;
        public LdapMapping Mapping { get; set; } = new LdapMapping();
        public int TimeoutSeconds { get; set; } = 10;
    }

    public interface ILdapSearchService<TUser> where TUser : class, ILdapUser, new()
    {
        IEnumerable<TUser> GetUsers(string filter);
    }

    public interface ILdapAuthenticationService
    {
        /// <summary>The user when the password binds, else null.</summary>
        ILdapUser Login(string username, string password);
    }

    public class LdapSearchService<TUser> : ILdapSearchService<TUser> where TUser : class, ILdapUser, new()
    {
        private readonly LdapOptions _options;

        public LdapSearchService(IOptions<LdapOptions> options)
        {
            _options = options.Value;
        }

        public IEnumerable<TUser> GetUsers(string filter)
        {
            using (var connection = LdapConnector.Connect(_options, _options.User, _options.Password))
            {
                return LdapConnector.Search<TUser>(connection, _options, filter).Select(e => LdapConnector.Map<TUser>(e, _options.Schema)).ToList();
            }
        }
    }

    public class LdapAuthenticationService<TUser> : ILdapAuthenticationService where TUser : class, ILdapUser, new()
    {
        private readonly LdapOptions _options;

        public LdapAuthenticationService(IOptions<LdapOptions> options)
        {
            _options = options.Value;
        }

        public ILdapUser Login(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                return null;
            SearchResultEntry entry;
            using (var connection = LdapConnector.Connect(_options, _options.User, _options.Password))
            {
                entry = LdapConnector.Search<TUser>(connection, _options, string.Format(_options.Mapping.UserFilter, LdapConnector.Escape(username))).FirstOrDefault();
            }
            if (entry == null)
                return null;
            try
            {
                using (LdapConnector.Connect(_options, entry.DistinguishedName, password))
                {
                    return LdapConnector.Map<TUser>(entry, _options.Schema);
                }
            }
            catch (LdapException)
            {
                return null;
            }
        }
    }

    internal static class LdapConnector
    {
        public static LdapConnection Connect(LdapOptions options, string user, string password)
        {
            var connection = new LdapConnection(new LdapDirectoryIdentifier(options.Server, options.Port))
            {
                AuthType = string.IsNullOrEmpty(user) ? AuthType.Anonymous : AuthType.Basic,
                Timeout = TimeSpan.FromSeconds(options.TimeoutSeconds),
            };
            connection.SessionOptions.ProtocolVersion = 3;
            if (options.IsSsl)
            {
                connection.SessionOptions.SecureSocketLayer = true;
                if (options.IsNoCertificateCheck)
                    connection.SessionOptions.VerifyServerCertificate = (c, cert) => true;
            }
            try
            {
                if (string.IsNullOrEmpty(user))
                    connection.Bind();
                else
                    connection.Bind(new NetworkCredential(user, password));
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Searches each base for the entries of the filter, with the attributes TUser maps (named, since
        /// operational attributes such as memberOf come only when asked for).
        /// </summary>
        public static IEnumerable<SearchResultEntry> Search<TUser>(LdapConnection connection, LdapOptions options, string filter)
        {
            var attributes = typeof(TUser).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .SelectMany(p => p.GetCustomAttributes<LdapAttributeAttribute>())
                .Where(a => a.Schema == options.Schema).Select(a => a.Name).Distinct().ToArray();
            var bases = options.SearchBases?.Length > 0 ? options.SearchBases : new[] { string.Empty };
            foreach (var searchBase in bases)
            {
                var response = (SearchResponse)connection.SendRequest(new SearchRequest(searchBase, filter, SearchScope.Subtree, attributes));
                foreach (SearchResultEntry entry in response.Entries)
                    yield return entry;
            }
        }

        public static TUser Map<TUser>(SearchResultEntry entry, string schema) where TUser : new()
        {
            var user = new TUser();
            foreach (var prop in typeof(TUser).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var map = prop.GetCustomAttributes<LdapAttributeAttribute>().FirstOrDefault(a => a.Schema == schema);
                if (map == null || !prop.CanWrite)
                    continue;
                var attribute = entry.Attributes.Values.Cast<DirectoryAttribute>()
                    .FirstOrDefault(a => string.Equals(a.Name, map.Name, StringComparison.OrdinalIgnoreCase));
                if (attribute == null)
                    continue;
                var values = Enumerable.Range(0, attribute.Count).Select(i => ToText(attribute.Name, attribute[i])).ToArray();
                if (prop.PropertyType == typeof(string))
                    prop.SetValue(user, values.FirstOrDefault());
                else if (prop.PropertyType.IsAssignableFrom(typeof(string[])))
                    prop.SetValue(user, values);
            }
            return user;
        }

        private static string ToText(string name, object value)
        {
            if (value is string s)
                return s;
            var bytes = (byte[])value;
            return string.Equals(name, "objectSid", StringComparison.OrdinalIgnoreCase) ? SidToString(bytes) : Convert.ToBase64String(bytes);
        }

        /// <summary>S-revision-authority-subauthorities, from the binary form of a security identifier.</summary>
        private static string SidToString(byte[] sid)
        {
            if (sid.Length < 8)
                return Convert.ToBase64String(sid);
            long authority = 0;
            for (var i = 2; i < 8; i++)
                authority = (authority << 8) | sid[i];
            var text = new StringBuilder($"S-{sid[0]}-{authority}");
            for (var i = 0; i < sid[1] && 8 + i * 4 + 4 <= sid.Length; i++)
                text.Append('-').Append(BitConverter.ToUInt32(sid, 8 + i * 4));
            return text.ToString();
        }

        public static string Escape(string value)
        {
            var escaped = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }
    }

    public static class LdapServiceCollectionExtensions
    {
        /// <summary>Registers the search and login services for TUser, with options from configure.</summary>
        public static IServiceCollection AddLdapAuthentication<TUser>(this IServiceCollection services, Action<LdapOptions> configure)
            where TUser : class, ILdapUser, new()
        {
            services.Configure(configure);
            services.AddScoped<ILdapSearchService<TUser>, LdapSearchService<TUser>>();
            services.AddScoped<ILdapAuthenticationService, LdapAuthenticationService<TUser>>();
            return services;
        }
    }
}
