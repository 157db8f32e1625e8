using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models.DataProvider;

/// <summary>
/// Represents a crypto data provider for the Credential Management application.
/// </summary>
public class CryptoDataProvider : CredentialDataProvider
{
    /// <summary>
    /// The discriminator for the credential crypto data provider.
    /// </summary>
    public const string DISCRIMINATOR = "crypto";

    /// <summary>
    /// Gets or sets the optional identifier of the key used for encryption, decryption, or signing.
    /// </summary>
    [ForeignKey("Key")]
    public Guid? KeyId { get; set; }

    /// <summary>
    /// Gets or sets the optional key used for encryption, decryption, or signing.
    /// </summary>
    [JsonIgnore]
    [Display(Name = "Key", ResourceType = typeof(Resources))]
    public CredentialKey Key { get; set; }

    /// <summary>
    /// Gets or sets the cryptographic properties used by this crypto data provider.
    /// </summary>
    public CryptoProperties Crypto { get; set; }

    /// <summary>
    /// Gets the type of the credential data provider.
    /// </summary>
    [JsonIgnore]
    public override string Type { get => DISCRIMINATOR; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CryptoDataProvider"/> class.
    /// </summary>
    public CryptoDataProvider()
    {
        // Crypto is always created, so it is non-null on new instances; Key and KeyId stay null
        // until assigned.
        Crypto = new CryptoProperties();
    }
}
