using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// State a data provider keeps for one credential; subtypes add what each provider records.
/// </summary>
public class CredentialDataProviderTracker : ICloneable
{
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    public Guid Id { get; set; }

    [ForeignKey(nameof(Credential))]
    public Guid CredentialId { get; set; }

    [JsonIgnore]
    public Credential? Credential { get; set; }

    [ForeignKey(nameof(DataProvider))]
    public Guid DataProviderId { get; set; }

    [JsonIgnore]
    public CredentialDataProvider? DataProvider { get; set; }

    /// <summary>
    /// The clone keeps every recorded value and both foreign keys, without the navigations.
    /// </summary>
    public virtual object Clone()
    {
        var result = (CredentialDataProviderTracker)MemberwiseClone();
        result.Credential = null;
        result.DataProvider = null;
        return result;
    }
}
