using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Credential template fragment template parameter.
/// </summary>
/// <remarks>
/// Used to override fragment template parameters in credential template fragment templates.
/// </remarks>
public class CredentialTemplateFragmentTemplateParameter : ICrudObject
{
    /// <summary>
    /// Identifier.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public Guid Id { get; set; }

    /// <summary>
    /// Credential template fragment template's identifier.
    /// </summary>
    [ForeignKey(nameof(CredentialTemplateFragmentTemplate))]
    public Guid CredentialTemplateFragmentTemplateId { get; set; }

    /// <summary>
    /// Credential template fragment template.
    /// </summary>
    [JsonIgnore]
    public CredentialTemplateFragmentTemplate CredentialTemplateFragmentTemplate { get; set; }

    /// <summary>
    /// Credential fragment template parameter's identifier.
    /// </summary>
    [ForeignKey(nameof(Parameter))]
    public Guid CredentialFragmentTemplateParameterId { get; set; }

    /// <summary>
    /// Credential fragment template parameter.
    /// </summary>
    [JsonIgnore]
    public CredentialFragmentTemplateParameter Parameter { get; set; }

    /// <summary>
    /// Value.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Clones the parameter.
    /// </summary>
    /// <returns>A clone of the parameter.</returns>
    public object Clone()
    {
        // Like the parent Clone, this leaves the Id empty so a new one is generated. CredentialTemplate.Clone then
        // overwrites the parent identifier.
        return new CredentialTemplateFragmentTemplateParameter()
        {
            Id = Guid.Empty,
            CredentialTemplateFragmentTemplateId = CredentialTemplateFragmentTemplateId,
            CredentialFragmentTemplateParameterId = CredentialFragmentTemplateParameterId,
            Parameter = Parameter,
            Value = Value,
            LastUpdate = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Date of last update.
    /// </summary>
    public DateTime LastUpdate { get; set; } = DateTime.UtcNow;
}
