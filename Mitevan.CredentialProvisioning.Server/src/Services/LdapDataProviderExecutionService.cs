/*
 * Fills credential fields from an LDAP directory and writes chosen credential values back to it.
 * Execute binds to the configured server and searches below the base distinguished name with a
 * filter built from the credential. It picks one entry by position, copies the read attributes
 * into the credential, and hands each write attribute to the base class with a callback that sends
 * a modify request. CreateTracker gives each tracker the next position, so successive trackers
 * step through the search results unless AlwaysRecord pins one. A failure to find data is logged
 * and throws only when FailIfNoDataRetrieved is set.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.DirectoryServices.Protocols;
using System.Net;



#pragma warning disable CA1416
namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class LdapDataProviderExecutionService : CredentialDataProviderExecutionService<LdapDataProvider>
    {
        public LdapDataProviderExecutionService(LdapDataProvider provider, ICredentialService credService, ILogger? logger)
            : base(provider, credService, logger)
        {
        }

        /// <summary>
        /// LatestIndex is read and then advanced on the shared provider: with LatestIndex 0, the
        /// first tracker gets 0, the next gets 1, and so on.
        /// </summary>
        public override CredentialDataProviderTracker CreateTracker()
        {
            return new LdapDataProviderTracker()
            {
                DataProvider = _provider,
                DataProviderId = _provider.Id,
                Index = _provider.LatestIndex++
            };
        }

        public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
        {
            if (tracker is LdapDataProviderTracker ldapTracker)
            {
                SyncParameters(tracker);
                using (var connection = new LdapConnection(new LdapDirectoryIdentifier(_provider.Server, _provider.Port),
                    new NetworkCredential(_provider.CredentialUser, _provider.CredentialPassword, _provider.CredentialDomain)))
                {
                    // A domain account signs in by Negotiate; without a domain, the user is a
                    // distinguished name bound with its password (LDAP v3 simple bind).
                    connection.AuthType = string.IsNullOrEmpty(_provider.CredentialDomain) ? AuthType.Basic : AuthType.Negotiate;
                    connection.SessionOptions.ProtocolVersion = 3;
                    // The filter's placeholders are filled from the credential and the search
                    // covers the whole subtree. Write attributes are requested as well, so
                    // SetLDAPValue can tell whether an attribute already exists on the entry.
                    var request = new SearchRequest(_provider.DistinguishedName, SetParameters(_provider.Filter, tracker.Credential), SearchScope.Subtree,
                        _provider.ReadAttributes.Union(_provider.WriteAttributes).ToArray());

                    var response = (SearchResponse)connection.SendRequest(request);


                    if (response != null)
                    {
                        // A non-success code is only logged, and processing goes on with whatever
                        // entries came back.
                        if (response.ResultCode != ResultCode.Success)
                        {
                            _logger.LogWarning($"Ldap Response returned code: `{response.ResultCode}` with error `{response.ErrorMessage}`");
                        }
                        if (response.Entries.Count < 1)
                        {
                            var error = "No entries on the LDAP response.";
                            if (!string.IsNullOrEmpty(response.ErrorMessage))
                            {
                                error += $" Error: {response.ErrorMessage}";
                            }
                            _logger.LogInformation(error);
                            // Without FailIfNoDataRetrieved, an empty result falls through to the
                            // index check below, which also misses and logs a second message.
                            if (_provider.FailIfNoDataRetrieved)
                            {
                                throw new Exception(error);
                            }
                        }

                        // AlwaysRecord, when set, pins the same entry for every tracker. Example:
                        // with AlwaysRecord null, tracker index 2 and three entries, entry 2 is
                        // used; with two entries the else branch runs.
                        int index = _provider.AlwaysRecord ?? ldapTracker.Index;

                        if (index < response.Entries.Count)
                        {
                            var entry = response.Entries[index];

                            if (!runDry)
                            {
                                foreach (var attribute in _provider.ReadAttributes)
                                {
                                    // An attribute missing from the entry, or one with no values,
                                    // is stored as null.
                                    await SetToCredentialValues(tracker, attribute, GetLDAPValue(connection, entry, attribute));
                                }

                                foreach (var attribute in _provider.WriteAttributes)
                                {
                                    // Each invocation of the callback sends its own modify request
                                    // over this connection, so it only works while the using block
                                    // keeps the connection open.
                                    SetToDataProviderValues(tracker, attribute, (field, value) =>
                                    {
                                        SetLDAPValue(connection, entry, attribute, value);
                                    });
                                }
                            }
                        }
                        else
                        {
                            var error = $"Cannot found LDAP entry matching the expected result index.";
                            _logger.LogInformation(error);
                            if (_provider.FailIfNoDataRetrieved)
                            {
                                throw new Exception(error);
                            }
                        }
                    }
                    else
                    {
                        _logger.LogWarning("Ldap Response is null.");
                        if (_provider.FailIfNoDataRetrieved)
                        {
                            throw new Exception("No LDAP response, the request probably failed.");
                        }
                    }
                }
            }
        }

        private string? GetLDAPValue(LdapConnection connection, SearchResultEntry entry, string attributeName)
        {
            if (entry.Attributes.Contains(attributeName))
            {
                // Only the first value of a multi-valued attribute is returned, converted to a
                // string.
                var r = entry.Attributes[attributeName].GetValues(typeof(string));
                if (r != null && r.Length > 0)
                {
                    return r[0].ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Existing attributes are replaced and new ones are added, and a null value is sent as an
        /// empty string. The local entry is updated too, so later reads of this entry object see
        /// the new value.
        /// </summary>
        private void SetLDAPValue(LdapConnection connection, SearchResultEntry entry, string attributeName, object? value)
        {
            var directoryAttributeModification = new DirectoryAttributeModification();


            if (entry.Attributes.Contains(attributeName))
            {
                entry.Attributes[attributeName].Clear();
                entry.Attributes[attributeName].Add(value?.ToString() ?? string.Empty);
                directoryAttributeModification.Operation = DirectoryAttributeOperation.Replace;
            }
            else
            {
                _logger.LogInformation($"LDAP Entry doesn't yet contains attribute `{attributeName}`.");
                directoryAttributeModification.Operation = DirectoryAttributeOperation.Add;
            }

            directoryAttributeModification.Name = attributeName;
            directoryAttributeModification.Add(value?.ToString() ?? string.Empty);

            var modRequest = new ModifyRequest(entry.DistinguishedName, directoryAttributeModification);
            connection.SendRequest(modRequest);
        }

        public override async Task<string[]> GetFieldNames()
        {
            var s = await base.GetFieldNames();

            // Union drops duplicates, so an attribute listed for both reading and writing, or
            // already among the base names, appears once.
            return s.Union(_provider.ReadAttributes).Union(_provider.WriteAttributes).ToArray();
        }
    }
}
