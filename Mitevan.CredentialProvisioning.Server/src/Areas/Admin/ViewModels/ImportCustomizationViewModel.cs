/*
 * Holds the parameter values an admin enters for an import draft identified by DraftId. Each entry
 * also names the credential and fragment template that the parameter belongs to.
 */
using Mitevan.SharedServices;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels;

public class ImportCustomizationViewModel
{
    public string DraftId { get; set; } = string.Empty;
    public List<ImportParameterViewModel> Parameters { get; set; } = [];
}

public class ImportParameterViewModel
{
    public Guid CredentialTemplateId { get; set; }
    public string CredentialTemplateName { get; set; } = string.Empty;
    public Guid FragmentTemplateId { get; set; }
    public string FragmentTemplateName { get; set; } = string.Empty;
    public Guid ParameterId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Starts as null until a value is supplied.
    /// </summary>
    public string? Value { get; set; }
}
