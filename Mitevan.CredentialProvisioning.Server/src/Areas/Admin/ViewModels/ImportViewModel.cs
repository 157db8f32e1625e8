using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels;

/// <summary>
/// Form of an import: a package file, or a project of a configured repository, imported into the
/// Owner team. Teams and Repositories only carry the options shown.
/// </summary>
public class ImportViewModel
{
    public SelectList? Teams { get; set; }

    public SelectList? Repositories { get; set; }

    public IFormFile? File { get; set; }

    public string? Repository { get; set; }

    public string? Project { get; set; }

    [Display(Name = nameof(Resources.Owner), ResourceType = typeof(Resources))]
    public Guid Owner { get; set; }

    public ImportOptions Options { get; set; } = new();
}
