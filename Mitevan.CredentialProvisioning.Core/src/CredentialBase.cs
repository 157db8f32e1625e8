using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Root of the credential hierarchy: a named record holding data values and their signature.
/// </summary>
public class CredentialBase : ICrudObject
{
    public CredentialBase()
    {
        Data = new HashSet<CredentialDataValue>();
        LastUpdate = CreationDate = DateTime.UtcNow;
    }

    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
    public Guid Id { get; set; }

    [Required]
    [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = nameof(Resources.CreationDate), ResourceType = typeof(Resources))]
    public DateTime CreationDate { get; set; }

    [Display(Name = nameof(Resources.LastUpdate), ResourceType = typeof(Resources))]
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// Signature of the data values.
    /// </summary>
    public string? Signature { get; set; }

    /// <summary>
    /// Data values, one per data field.
    /// </summary>
    public virtual ICollection<CredentialDataValue> Data { get; set; }

    public virtual object Clone()
    {
        return new CredentialBase
        {
            Name = Name,
            Data = Data?.Select(d => (CredentialDataValue)d.Clone()).ToList() ?? []
        };
    }
}
