/*
 * Describes the review step of an import draft. It holds ImportOptions and four lists of items,
 * one per kind, each with a selected flag.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.SharedServices;

namespace Mitevan.CredentialProvisioning.Server.Areas.Admin.ViewModels;

public class ImportReviewViewModel
{
    public string DraftId { get; set; } = string.Empty;
    /// <summary>
    /// Starts as a new default instance, so it is never null before binding.
    /// </summary>
    public ImportOptions Options { get; set; } = new();

    public List<ImportReviewItemViewModel> ProductionSets { get; set; } = [];
    public List<ImportReviewItemViewModel> CredentialTemplates { get; set; } = [];
    public List<ImportReviewItemViewModel> FragmentTemplates { get; set; } = [];
    public List<ImportReviewItemViewModel> Keys { get; set; } = [];
}

public class ImportReviewItemViewModel
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so each item counts as selected until it is set false.
    /// </summary>
    public bool Selected { get; set; } = true;
}
