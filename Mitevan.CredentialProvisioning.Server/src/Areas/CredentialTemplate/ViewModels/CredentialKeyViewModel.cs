using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

/// <summary>
/// Form of a credential key. Teams and AllTags only carry the options shown and are rebuilt after
/// a post.
/// </summary>
public class CredentialKeyViewModel
{
    public Guid? Id { get; set; }

    [Required]
    [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = nameof(Resources.Owner), ResourceType = typeof(Resources))]
    public Guid? Owner { get; set; }

    public SelectList? Teams { get; set; }

    public List<SelectListItem>? AllTags { get; set; }

    [Display(Name = nameof(Resources.Tags), ResourceType = typeof(Resources))]
    public string[]? Tags { get; set; }

    [Display(Name = nameof(KeyType), ResourceType = typeof(Resources))]
    public string? KeyType { get; set; }

    /// <summary>
    /// "database" keeps the value in the database; other stores hold it elsewhere.
    /// </summary>
    [Display(Name = nameof(KeyStoreType), ResourceType = typeof(Resources))]
    public string? KeyStoreType { get; set; } = "database";

    [Display(Name = nameof(KeyStore), ResourceType = typeof(Resources))]
    public string? KeyStore { get; set; }

    [Display(Name = nameof(KeyStoreReference), ResourceType = typeof(Resources))]
    public string? KeyStoreReference { get; set; }

    [Display(Name = nameof(DumpFromKeyStore), ResourceType = typeof(Resources))]
    public bool DumpFromKeyStore { get; set; }

    [Display(Name = nameof(Resources.Value), ResourceType = typeof(Resources))]
    public string? Value { get; set; }

    [Display(Name = nameof(Exportable), ResourceType = typeof(Resources))]
    public bool Exportable { get; set; }

    [Display(Name = nameof(Version), ResourceType = typeof(Resources))]
    public byte? Version { get; set; }

    /// <summary>
    /// Name of a CredentialKeyScope member.
    /// </summary>
    [Display(Name = "KeyScope", ResourceType = typeof(Resources))]
    public string? Scope { get; set; }

    [Display(Name = "KeyScopeDiversifier", ResourceType = typeof(Resources))]
    public string? ScopeDiversifier { get; set; }
}
