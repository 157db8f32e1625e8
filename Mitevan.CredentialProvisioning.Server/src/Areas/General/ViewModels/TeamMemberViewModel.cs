using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.General.ViewModels;

/// <summary>
/// Form adding a user (by user name) to a team with a permission (Read, Admin or Owner).
/// </summary>
public class TeamMemberViewModel
{
    public Guid TeamId { get; set; }

    [Display(Name = nameof(Resources.Username), ResourceType = typeof(Resources))]
    public string? Username { get; set; }

    [Display(Name = nameof(Resources.Permission), ResourceType = typeof(Resources))]
    public string? Permission { get; set; }
}
