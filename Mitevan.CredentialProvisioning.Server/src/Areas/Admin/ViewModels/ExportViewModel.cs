/*
 * Carries the admin export form: a name, an optional description and four arrays of selected ids,
 * each paired with a SelectList that supplies the choices. Labels come from the Resources class by
 * property name.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Mitevan.CredentialProvisioning.Core.Properties;
using Mitevan.SharedServices;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels;

public class ExportViewModel
{
    /// <summary>
    /// Each Display label is read from the static Resources property with this name, not from the
    /// literal text.
    /// </summary>
    [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = nameof(Resources.Description), ResourceType = typeof(Resources))]
    public string? Description { get; set; }

    /// <summary>
    /// These four arrays hold the ids posted back from the form. Each one pairs with the SelectList
    /// of the same kind below.
    /// </summary>
    [Display(Name = nameof(Resources.SelectedProductionSets), ResourceType = typeof(Resources))]
    public Guid[] SelectedProductionSets { get; set; }

    [Display(Name = nameof(Resources.SelectedCredentialTemplates), ResourceType = typeof(Resources))]
    public Guid[] SelectedCredentialTemplates { get; set; }

    [Display(Name = nameof(Resources.SelectedFragmentTemplates), ResourceType = typeof(Resources))]
    public Guid[] SelectedFragmentTemplates { get; set; }

    [Display(Name = nameof(Resources.SelectedKeys), ResourceType = typeof(Resources))]
    public Guid[] SelectedKeys { get; set; }

    /// <summary>
    /// With required, any object initializer must set all four option lists, or the code does not
    /// compile.
    /// </summary>
    public required SelectList ProductionSets { get; set; }
    public required SelectList CredentialTemplates { get; set; }
    public required SelectList FragmentTemplates { get; set; }
    public required SelectList Keys { get; set; }
}
