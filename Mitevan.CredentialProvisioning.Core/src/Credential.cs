using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Credential owned by a team, built from a credential template and produced through its fragments.
/// </summary>
public class Credential : CredentialBase, IOwnedCrudObject
{
    public Credential()
    {
        Fragments = new HashSet<CredentialFragment>();
        ProductionSets = new HashSet<ProductionSet>();
        DataTrackers = new HashSet<CredentialDataProviderTracker>();
        LockEntries = new HashSet<CredentialLockEntry>();
    }

    [ForeignKey(nameof(Owner))]
    public Guid OwnerId { get; set; }

    [JsonIgnore]
    [Display(Name = nameof(Resources.Owner), ResourceType = typeof(Resources))]
    public Team? Owner { get; set; }

    [ForeignKey(nameof(CredentialTemplate))]
    public Guid? CredentialTemplateId { get; set; }

    [JsonIgnore]
    [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
    public CredentialTemplate? CredentialTemplate { get; set; }

    [Display(Name = nameof(Resources.State), ResourceType = typeof(Resources))]
    public ProvisioningState State { get; set; }

    [Display(Name = nameof(Resources.StateReason), ResourceType = typeof(Resources))]
    public string? StateReason { get; set; }

    /// <summary>
    /// A locked credential is being produced by a client.
    /// </summary>
    public bool Locked { get; set; }

    /// <summary>
    /// Set once the dynamic fragments were allocated.
    /// </summary>
    public bool Initialized { get; set; }

    public bool Reviewed { get; set; }

    public virtual ICollection<CredentialFragment> Fragments { get; set; }

    public virtual ICollection<ProductionSet> ProductionSets { get; set; }

    [JsonIgnore]
    public virtual ICollection<CredentialDataProviderTracker> DataTrackers { get; set; }

    public virtual ICollection<CredentialLockEntry> LockEntries { get; set; }

    /// <summary>
    /// The copy is a new, unlocked credential of the same template and owner, with copies of the
    /// data values.
    /// </summary>
    public override object Clone()
    {
        return new Credential
        {
            Name = Name,
            OwnerId = OwnerId,
            CredentialTemplateId = CredentialTemplateId,
            State = State,
            Data = Data?.Select(d => (CredentialDataValue)d.Clone()).ToList() ?? []
        };
    }
}
