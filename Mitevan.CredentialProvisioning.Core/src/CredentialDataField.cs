using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Data field of a credential template, filled by users or by data providers through field links.
/// </summary>
public class CredentialDataField : INestedCredentialTemplate
{
    public CredentialDataField()
    {
        FieldLinks = new HashSet<CredentialDataFieldLink>();
        LastUpdate = DateTime.UtcNow;
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
    public Guid Id { get; set; }

    [Required]
    [Display(Name = nameof(Resources.FieldName), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = nameof(Resources.DataType), ResourceType = typeof(Resources))]
    public DataFieldType DataType { get; set; }

    [Display(Name = nameof(Resources.DefaultValue), ResourceType = typeof(Resources))]
    public string? DefaultValue { get; set; }

    /// <summary>
    /// Rendering that replaces the one of the data type, such as "Image".
    /// </summary>
    [Display(Name = nameof(Resources.OverrideRendering), ResourceType = typeof(Resources))]
    public string? OverrideRendering { get; set; }

    [Display(Name = nameof(Resources.AllowUpdateByClient), ResourceType = typeof(Resources))]
    public bool AllowUpdateByClient { get; set; }

    [ForeignKey(nameof(CredentialTemplate))]
    public Guid? CredentialTemplateId { get; set; }

    [JsonIgnore]
    [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
    public CredentialTemplate? CredentialTemplate { get; set; }

    public virtual ICollection<CredentialDataFieldLink> FieldLinks { get; set; }

    [Display(Name = nameof(Resources.LastUpdate), ResourceType = typeof(Resources))]
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// The clone gets no identifier and keeps the template; its links are left for the caller to
    /// rebuild.
    /// </summary>
    public object Clone()
    {
        return new CredentialDataField
        {
            Name = Name,
            DataType = DataType,
            DefaultValue = DefaultValue,
            OverrideRendering = OverrideRendering,
            AllowUpdateByClient = AllowUpdateByClient,
            CredentialTemplateId = CredentialTemplateId,
            CredentialTemplate = CredentialTemplate
        };
    }
}
