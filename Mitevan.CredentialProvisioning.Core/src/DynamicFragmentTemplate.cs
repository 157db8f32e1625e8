using Mitevan.CredentialProvisioning.Core.Properties;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Dynamic fragment template.
/// </summary>
/// <remarks>
/// Indicates which credential fragment description element value overrides shall be applied.
/// </remarks>
public class DynamicFragmentTemplate : ICloneable
{
    /// <summary>
    /// Primary key.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
    public Guid Id { get; set; }

    /// <summary>
    /// Fragment description.
    /// </summary>
    [Required]
    public FragmentDescription FragmentDescription { get; set; } = new();

    /// <summary>
    /// Match type.
    /// </summary>
    [Display(Name = nameof(Resources.MatchType), ResourceType = typeof(Resources))]
    public DynamicMatchType MatchType { get; set; } = DynamicMatchType.ByName;

    /// <summary>
    /// Indicates whether a result value of the template is mandatory.
    /// </summary>
    [Display(Name = nameof(Resources.Required), ResourceType = typeof(Resources))]
    public bool Required { get; set; } = true;

    /// <summary>
    /// Data field identifier.
    /// </summary>
    [ForeignKey(nameof(DataField))]
    public Guid? DataFieldId { get; set; }

    /// <summary>
    /// Data field.
    /// </summary>
    [JsonIgnore]
    [Display(Name = nameof(Resources.DataField), ResourceType = typeof(Resources))]
    public CredentialDataField DataField { get; set; }

    /// <summary>
    /// Second data field identifier.
    /// </summary>
    [ForeignKey(nameof(DataField2))]
    public Guid? DataField2Id { get; set; }

    /// <summary>
    /// Second data field.
    /// </summary>
    [JsonIgnore]
    [Display(Name = nameof(Resources.DataField2), ResourceType = typeof(Resources))]
    public CredentialDataField DataField2 { get; set; }

    /// <summary>
    /// Prefix for the match value.
    /// </summary>
    [MaxLength(128)]
    [Display(Name = nameof(Resources.MatchPrefix), ResourceType = typeof(Resources))]
    public string MatchPrefix { get; set; }

    /// <summary>
    /// Prefix for the second match value.
    /// </summary>
    [MaxLength(128)]
    [Display(Name = nameof(Resources.MatchPrefix2), ResourceType = typeof(Resources))]
    public string MatchPrefix2 { get; set; }

    /// <summary>
    /// Manual allocation mode indicator.
    /// </summary>
    [Display(Name = nameof(Resources.ManualAllocation), ResourceType = typeof(Resources))]
    public bool ManualAllocation { get; set; }

    /// <summary>
    /// Indicates whether all data fields are required to evaluate the dynamic fragment template.
    /// </summary>
    [Display(Name = nameof(Resources.AllFieldsRequired), ResourceType = typeof(Resources))]
    public bool AllFieldsRequired { get; set; }

    /// <summary>
    /// Credential template's identifier.
    /// </summary>
    [ForeignKey(nameof(CredentialTemplate))]
    [Required]
    public Guid CredentialTemplateId { get; set; }

    /// <summary>
    /// Credential template.
    /// </summary>
    [JsonIgnore]
    [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
    public CredentialTemplate CredentialTemplate { get; set; }

    /// <summary>
    /// Clones the dynamic fragment template.
    /// </summary>
    /// <returns>Cloned dynamic fragment template.</returns>
    public object Clone()
    {
        // Id and the template link are not copied, so the caller has to attach the clone. The data
        // field references still point at the source fields until they are remapped.
        return new DynamicFragmentTemplate()
        {
            FragmentDescription = (FragmentDescription)FragmentDescription.Clone(),
            MatchType = MatchType,
            Required = Required,
            DataFieldId = DataFieldId,
            DataField = DataField,
            DataField2Id = DataField2Id,
            DataField2 = DataField2,
            MatchPrefix = MatchPrefix,
            MatchPrefix2 = MatchPrefix2,
            ManualAllocation = ManualAllocation,
            AllFieldsRequired = AllFieldsRequired
        };
    }
}
