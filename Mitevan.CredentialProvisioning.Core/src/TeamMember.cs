using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Represents an user member of a team in the Credential Management application.
/// </summary>
public class TeamMember
{
    /// <summary>
    /// Gets or sets the identifier of the Team Member in the Credential Management application.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity), Key]
    [Display(Name = "Identifier", ResourceType = typeof(Resources))]
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the user member in the Credential Management application.
    /// </summary>
    [Required, MaxLength(450)]
    public string UserId { get; set; }

    /// <summary>
    /// Gets or sets the permission of the user member in the Credential Management application.
    /// </summary>
    [Required, MaxLength(256)]
    [Display(Name = "Permission", ResourceType = typeof(Resources))]
    public string Permission { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the Team that the Team Member is part of.
    /// </summary>
    [ForeignKey("Team"), Required]
    public Guid TeamId { get; set; }

    /// <summary>
    /// Gets or sets the Team that the Team Member is part of.
    /// </summary>
    // The team lists its members: serializing the way back would loop.
    [JsonIgnore]
    [Display(Name = "Team", ResourceType = typeof(Resources))]
    public Team Team { get; set; }
}
