using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Source of credential data, run on its execution trigger by priority; its values reach the data
/// fields through field links. The discriminators are the subtypes' DISCRIMINATOR constants.
/// </summary>
[JsonPolymorphic(IgnoreUnrecognizedTypeDiscriminators = false, UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
[JsonDerivedType(typeof(ConsoleDataProvider), ConsoleDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(CredentialReferenceDataProvider), CredentialReferenceDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(CryptoDataProvider), CryptoDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(DatabaseDataProvider), DatabaseDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(DateTimeDataProvider), DateTimeDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(ExcelDataProvider), ExcelDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(FileDataProvider), FileDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(LdapDataProvider), LdapDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(RandomDataProvider), RandomDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(RestApiDataProvider), RestApiDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(SequentialDataProvider), SequentialDataProvider.DISCRIMINATOR)]
[JsonDerivedType(typeof(SoapApiDataProvider), SoapApiDataProvider.DISCRIMINATOR)]
public abstract class CredentialDataProvider : INestedCredentialTemplate
{
    protected CredentialDataProvider()
    {
        FieldLinks = new HashSet<CredentialDataFieldLink>();
        DataTrackers = new HashSet<CredentialDataProviderTracker>();
        LastUpdate = DateTime.UtcNow;
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
    public Guid Id { get; set; }

    [Required]
    [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    /// <summary>
    /// Providers of one trigger run in ascending priority.
    /// </summary>
    [Display(Name = nameof(Resources.Priority), ResourceType = typeof(Resources))]
    public int Priority { get; set; }

    [Display(Name = nameof(Resources.ExecutionTrigger), ResourceType = typeof(Resources))]
    public DataProviderExecutionTrigger ExecutionTrigger { get; set; }

    /// <summary>
    /// Narrows the trigger, such as the name of the changed field.
    /// </summary>
    [Display(Name = nameof(Resources.ExecutionTriggerParameter), ResourceType = typeof(Resources))]
    public string? ExecutionTriggerParameter { get; set; }

    [ForeignKey(nameof(CredentialTemplate))]
    public Guid? CredentialTemplateId { get; set; }

    [JsonIgnore]
    [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
    public CredentialTemplate? CredentialTemplate { get; set; }

    [JsonIgnore]
    public virtual ICollection<CredentialDataFieldLink> FieldLinks { get; set; }

    [JsonIgnore]
    public virtual ICollection<CredentialDataProviderTracker> DataTrackers { get; set; }

    [Display(Name = nameof(Resources.LastUpdate), ResourceType = typeof(Resources))]
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// The discriminator of the provider type.
    /// </summary>
    [JsonIgnore]
    [NotMapped]
    public abstract string Type { get; }

    /// <summary>
    /// A sensitive provider runs outside code or reads outside data.
    /// </summary>
    [JsonIgnore]
    [NotMapped]
    public virtual bool IsSensitive => false;

    /// <summary>
    /// Clears the provider's state, such as its latest index.
    /// </summary>
    public virtual void Reset()
    {
        LastUpdate = DateTime.UtcNow;
    }

    /// <summary>
    /// The clone has the same settings, no identifier, no links and no trackers.
    /// </summary>
    public virtual object Clone()
    {
        var result = (CredentialDataProvider)MemberwiseClone();
        result.Id = Guid.Empty;
        result.FieldLinks = new HashSet<CredentialDataFieldLink>();
        result.DataTrackers = new HashSet<CredentialDataProviderTracker>();
        result.LastUpdate = DateTime.UtcNow;
        return result;
    }
}
