/*
 * Holds form state for choosing a prompt for a fragment type: the offered suggestions, the picked
 * prompt, and an optional owning team picked from a list.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;
using Mitevan.CredentialProvisioning.Server.Services;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class PromptViewModel
{
    public string FragmentType { get; set; }

    /// <summary>
    /// Starts as an empty list, so views can enumerate it even when no suggestions were set.
    /// </summary>
    public List<PromptSuggestion> SuggestedPrompts { get; set; } = [];

    [Display(Name = nameof(Resources.Owner), ResourceType = typeof(Resources))]
    public Guid? Owner { get; set; }

    /// <summary>
    /// Marked required, so the language forces every object initializer to supply the team list.
    /// </summary>
    public required SelectList Teams { get; set; }

    public string SelectedPrompt { get; set; }
}
