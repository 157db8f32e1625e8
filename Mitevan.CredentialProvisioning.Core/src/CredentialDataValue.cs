/*
 * Entity holding one credential's text value for one data field, linked to both by foreign keys,
 * with a timestamp that starts at construction time in UTC.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Value of one data field for one credential, stored as text.
/// </summary>
public class CredentialDataValue : ICrudObject
{
    public CredentialDataValue()
    {
        LastUpdate = DateTime.UtcNow;
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    public Guid Id { get; set; }

    [ForeignKey(nameof(Credential))]
    public Guid CredentialId { get; set; }

    /// <summary>
    /// Not serialized, so the JSON of a value carries only CredentialId and no back reference to
    /// the credential.
    /// </summary>
    [JsonIgnore]
    public CredentialBase? Credential { get; set; }

    [ForeignKey(nameof(DataField))]
    public Guid DataFieldId { get; set; }

    [Display(Name = nameof(Resources.DataField), ResourceType = typeof(Resources))]
    public CredentialDataField DataField { get; set; }

    [Display(Name = nameof(Resources.Value), ResourceType = typeof(Resources))]
    public string? Value { get; set; }

    [Display(Name = nameof(Resources.LastUpdate), ResourceType = typeof(Resources))]
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// The copy keeps the field and value, with no credential.
    /// </summary>
    public object Clone()
    {
        // Id and CredentialId stay at their defaults and LastUpdate is set anew by the
        // constructor, so the copy can be attached to another credential and stored as a new row.
        return new CredentialDataValue
        {
            DataFieldId = DataFieldId,
            DataField = DataField,
            Value = Value
        };
    }
}
