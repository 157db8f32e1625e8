/*
 * Creates team entities whose collections are ready to use as soon as a team is built, and clones
 * a team into a fresh, unsaved team. The constructor fills every collection with an empty List.
 * Clone copies the name and rebuilds the memberships as new TeamMember objects pointing at the
 * copy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Group of users that owns templates, keys, production sets and credentials.
/// </summary>
public class Team : ICrudObject
{
    public Team()
    {
        // Every owned collection starts as an empty List, so code can add to a new team without a
        // null check before anything is loaded or saved.
        TeamMembers = new List<TeamMember>();
        CredentialTemplates = new List<CredentialTemplate>();
        FragmentTemplates = new List<CredentialFragmentTemplate>();
        Keys = new List<CredentialKey>();
        ProductionSets = new List<ProductionSet>();
        Credentials = new List<Credential>();
        LastUpdate = DateTime.UtcNow;
    }
    
    /// <summary>
    /// Marked as database-generated, so a team built in code keeps Guid.Empty until it is saved.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)] [Key]
    [Display(Name = "Identifier", ResourceType = typeof(Resources))]
    public Guid Id
    {
        get; 
        set;
    }

    [Required]
    [MaxLength(256)]
    [Display(Name = "Name", ResourceType = typeof(Resources))]
    public string Name
    {
        get; 
        set;
    }
        
    [Display(Name = "Date", ResourceType = typeof(Resources))]
    public DateTime LastUpdate
    {
        get; set;
    }

    public virtual ICollection<TeamMember> TeamMembers
    {
        get; 
        set;
    }

    public virtual ICollection<CredentialTemplate> CredentialTemplates
    {
        get; 
        set;
    }
    public virtual ICollection<CredentialFragmentTemplate> FragmentTemplates
    {
        get; 
        set;
    }
    public virtual ICollection<CredentialKey> Keys
    {
        get; 
        set;
    }
    public virtual ICollection<ProductionSet> ProductionSets
    {
        get; 
        set;
    }
    public virtual ICollection<Credential> Credentials
    {
        get; 
        set;
    }

    /// <summary>
    /// Returns null when Name was never set, since the constructor leaves it unassigned.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// The clone copies only the name and memberships. All owned entity collections start empty.
    /// </summary>
    public object Clone()
    {
        // The object initializer runs after the constructor, so the Lists the constructor created
        // are replaced here by HashSets. A cloned team therefore holds different collection types
        // than a team made with new.
        Team t = new Team()
        {
            Name = Name,
            LastUpdate = DateTime.UtcNow,
            TeamMembers = new HashSet<TeamMember>(),
            CredentialTemplates = new HashSet<CredentialTemplate>(),
            FragmentTemplates = new HashSet<CredentialFragmentTemplate>(),
            Keys = new HashSet<CredentialKey>(),
            ProductionSets = new HashSet<ProductionSet>(),
            Credentials = new HashSet<Credential>()
        };

        // Members are bound to the new team object. TeamId is still empty at this point because
        // the clone has no Id yet.
        if (TeamMembers != null)
        {
            foreach (var m in TeamMembers)
            {
                // New TeamMember objects are created rather than reused, so the source team's
                // memberships are never moved or changed.
                var member = new TeamMember()
                {
                    UserId = m.UserId,
                    Permission = m.Permission,
                    Team = t,
                    TeamId = t.Id
                };
                t.TeamMembers.Add(member);
            }
        }

        return t;
    }
}
