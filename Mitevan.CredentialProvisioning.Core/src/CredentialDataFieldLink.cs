using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Links a data field to the value named FieldName of a data provider, through data conversions
/// applied in order.
/// </summary>
public class CredentialDataFieldLink : ICrudObject
{
    public CredentialDataFieldLink()
    {
        DataConversions = new List<FieldDataConversion>();
        LastUpdate = DateTime.UtcNow;
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    public Guid Id { get; set; }

    [ForeignKey(nameof(DataField))]
    public Guid DataFieldId { get; set; }

    [JsonIgnore]
    [Display(Name = nameof(Resources.DataField), ResourceType = typeof(Resources))]
    public CredentialDataField DataField { get; set; }

    [ForeignKey(nameof(DataProvider))]
    public Guid? DataProviderId { get; set; }

    [JsonIgnore]
    [Display(Name = nameof(Resources.DataProvider), ResourceType = typeof(Resources))]
    public CredentialDataProvider? DataProvider { get; set; }

    /// <summary>
    /// Name of the value taken from the data provider.
    /// </summary>
    [Required]
    [Display(Name = nameof(Resources.FieldName), ResourceType = typeof(Resources))]
    public string FieldName { get; set; }

    public virtual ICollection<FieldDataConversion> DataConversions { get; set; }

    [Display(Name = nameof(Resources.LastUpdate), ResourceType = typeof(Resources))]
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// The clone gets no identifier and copies of the data conversions; it keeps the field and
    /// provider references for the caller to repoint.
    /// </summary>
    public object Clone()
    {
        return new CredentialDataFieldLink
        {
            DataFieldId = DataFieldId,
            DataField = DataField,
            DataProviderId = DataProviderId,
            DataProvider = DataProvider,
            FieldName = FieldName,
            DataConversions = DataConversions?.Select(c => (FieldDataConversion)c.Clone()).ToList() ?? []
        };
    }
}
