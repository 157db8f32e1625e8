using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a credential reference data provider for the Credential Management application.
/// </summary>
public class CredentialReferenceDataProvider : CredentialDataProvider
{
    /// <summary>
    /// The discriminator for the credential reference data provider.
    /// </summary>
    public const string DISCRIMINATOR = "credentialref";

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type => DISCRIMINATOR;

    /// <summary>
    /// Initializes a new instance of the <see cref="CredentialReferenceDataProvider"/> class.
    /// </summary>
    public CredentialReferenceDataProvider() { }
}
