/*
 * Maps the LDAP data provider form to an LdapDataProvider and back. Check copies server, port,
 * bind credentials, search base and filter, attribute lists, record and failure options and the
 * parameter count onto the provider, then hands it to base.Check. Load does the reverse after
 * base.Load. Both directions swap a null attribute list for an empty array, so neither side is
 * left holding null there.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class LdapDataProviderViewModel : CredentialDataProviderViewModel
{
    public override string Type => "LDAP";

    [Display(Name = nameof(Server), ResourceType = typeof(Resources))]
    public string? Server { get; set; }

    /// <summary>
    /// Defaults to 389, the standard LDAP port; the value is copied as is, with no range check.
    /// </summary>
    [Display(Name = nameof(Port), ResourceType = typeof(Resources))]
    public int Port { get; set; } = 389;

    [Display(Name = "Username", ResourceType = typeof(Resources))]
    public string? CredentialUser { get; set; }

    [Display(Name = "Password", ResourceType = typeof(Resources))]
    public string? CredentialPassword { get; set; }

    [Display(Name = "Domain", ResourceType = typeof(Resources))]
    public string? CredentialDomain { get; set; }

    [Display(Name = nameof(DistinguishedName), ResourceType = typeof(Resources))]
    public string? DistinguishedName { get; set; }

    [Display(Name = nameof(Filter), ResourceType = typeof(Resources))]
    public string? Filter { get; set; }

    [Display(Name = nameof(ReadAttributes), ResourceType = typeof(Resources))]
    public string[] ReadAttributes { get; set; } = [];

    [Display(Name = nameof(WriteAttributes), ResourceType = typeof(Resources))]
    public string[] WriteAttributes { get; set; } = [];

    /// <summary>
    /// Null leaves AlwaysRecord unset on the provider; any number passes through unchanged.
    /// </summary>
    [Display(Name = nameof(AlwaysRecord), ResourceType = typeof(Resources))]
    public int? AlwaysRecord { get; set; }

    [Display(Name = nameof(FailIfNoDataRetrieved), ResourceType = typeof(Resources))]
    public bool FailIfNoDataRetrieved { get; set; }

    /// <summary>
    /// Zero by default, unlike the file provider form, which starts at 1.
    /// </summary>
    [Display(Name = nameof(Parameters), ResourceType = typeof(Resources))]
    public uint Parameters { get; set; }

    public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
    {
        // Without a provider a new LdapDataProvider is created; a provider of any other type
        // reaches base.Check untouched.
        provider ??= new LdapDataProvider();
        if (provider is LdapDataProvider ldap)
        {
            ldap.Server = Server;
            ldap.Port = Port;
            ldap.CredentialUser = CredentialUser;
            ldap.CredentialPassword = CredentialPassword;
            ldap.CredentialDomain = CredentialDomain;
            ldap.DistinguishedName = DistinguishedName;
            ldap.Filter = Filter;
            // A null list becomes an empty array, so the provider always gets an array.
            ldap.ReadAttributes = ReadAttributes ?? [];
            ldap.WriteAttributes = WriteAttributes ?? [];
            ldap.AlwaysRecord = AlwaysRecord;
            ldap.FailIfNoDataRetrieved = FailIfNoDataRetrieved;
            ldap.Parameters = Parameters;
        }
        return base.Check(provider);
    }

    public override void Load(CredentialDataProvider provider)
    {
        // Base values load first; the LDAP fields follow only for an LdapDataProvider, so any
        // other provider type leaves them at their current values.
        base.Load(provider);
        if (provider is LdapDataProvider ldap)
        {
            Server = ldap.Server;
            Port = ldap.Port;
            CredentialUser = ldap.CredentialUser;
            CredentialPassword = ldap.CredentialPassword;
            CredentialDomain = ldap.CredentialDomain;
            DistinguishedName = ldap.DistinguishedName;
            Filter = ldap.Filter;
            ReadAttributes = ldap.ReadAttributes ?? [];
            WriteAttributes = ldap.WriteAttributes ?? [];
            AlwaysRecord = ldap.AlwaysRecord;
            FailIfNoDataRetrieved = ldap.FailIfNoDataRetrieved;
            Parameters = ldap.Parameters;
        }
    }
}
