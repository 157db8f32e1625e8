/*
 * Extends the ASP.NET Core Identity user with a nullable last-login time in UTC, a preferred
 * language and a disabled flag, each labelled through resource-based display names.
 */
using System.ComponentModel.DataAnnotations;

using Mitevan.CredentialProvisioning.Core.Properties;

using Microsoft.AspNetCore.Identity;

namespace Mitevan.CredentialProvisioning.Server.Shared;

public class ApplicationUser : IdentityUser
{
    [Display(Name = "LastLogin", ResourceType = typeof(Resources))]
    public DateTime? LastLoginUtc { get; set; }

    [Display(Name = "Language", ResourceType = typeof(Resources))]
    public string? Language { get; set; }

    [Display(Name = "IsDisabled", ResourceType = typeof(Resources))]
    public bool IsDisabled { get; set; }
}
