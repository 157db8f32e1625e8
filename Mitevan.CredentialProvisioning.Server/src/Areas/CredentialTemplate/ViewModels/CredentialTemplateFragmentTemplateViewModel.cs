/*
 * Carries one credential template and a collection of fragment templates to a view; both
 * properties are required, so every object initializer must set them.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class CredentialTemplateFragmentTemplateViewModel()
{
  [Display(Name = nameof(CredentialTemplate), ResourceType = typeof(Resources))]
  public required Core.Models.CredentialTemplate CredentialTemplate { get; set; }

  public required IEnumerable<CredentialFragmentTemplate> FragmentTemplates { get; set; }
}
