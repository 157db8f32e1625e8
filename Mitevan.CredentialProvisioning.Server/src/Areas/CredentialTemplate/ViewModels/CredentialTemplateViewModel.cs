/*
 * Form model for creating or editing a credential template. It validates the name and owner and
 * holds the lists the view needs to select a team and fragment templates.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class CredentialTemplateViewModel()
{
  [Display(Name = "Identifier", ResourceType = typeof(Resources))]
  public Guid? Id { get; set; }

  [Required]
  [MaxLength(256)]
  [Display(Name = nameof(Name), ResourceType = typeof(Resources))]
  public string? Name { get; set; }

  /// <summary>
  /// Owner is nullable so that a value that is not sent stays null and fails Required, instead of
  /// binding as an empty Guid.
  /// </summary>
  [Required]
  [Display(Name = nameof(Owner), ResourceType = typeof(Resources))]
  public Guid? Owner { get; set; }

  public List<Guid> FragmentTemplateIds { get; set; } = [];

  public bool GenerateDataFields { get; set; } = true;

  public SelectList? Teams { get; set; }

  public IList<CredentialFragmentTemplate>? AvailableFragmentTemplates { get; set; }
}
