/*
 * Create and edit form model for a credential fragment template. The posted fields carry the name,
 * owner, type, tags, priority, display and preview settings, serialized content and parameters.
 * The option lists for teams, sub-types and tags are filled in by the code that builds the model
 * and are kept out of validation.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.ModelBinding.Validation;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels
{
    public class CredentialFragmentTemplateViewModel
    {
        [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
        public Guid? Id { get; set; }

        /// <summary>
        /// The required keyword forces code that builds the model to set Name, while [Required]
        /// makes model validation reject a missing or empty posted value.
        /// </summary>
        [Required]
        [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
        public required string Name { get; set; }

        /// <summary>
        /// Owner is nullable so that [Required] can flag a post without an owner; a non-nullable
        /// Guid would default to Guid.Empty and pass.
        /// </summary>
        [Required]
        [Display(Name = nameof(Resources.Owner), ResourceType = typeof(Resources))]
        public Guid? Owner { get; set; }

        /// <summary>
        /// Teams, FragmentSubTypes and AllFragmentTags are option lists for the form and must be
        /// set whenever the model is built.
        /// </summary>
        // Option lists are not posted: a required member is otherwise validated as a required field.
        [ValidateNever]
        public required SelectList Teams { get; set; }

        [Display(Name = nameof(Resources.FragmentType), ResourceType = typeof(Resources))]
        public string? FragmentType { get; set; }

        [Display(Name = nameof(Resources.FragmentSubType), ResourceType = typeof(Resources))]
        public string? FragmentSubType { get; set; }

        [Display(Name = nameof(Resources.FragmentTags), ResourceType = typeof(Resources))]
        public string[]? FragmentTags { get; set; }

        /// <summary>
        /// The name here is a literal key rather than nameof, so the label lookup depends on a
        /// resource entry with exactly this name.
        /// </summary>
        [Display(Name = "DefaultPriority", ResourceType = typeof(Resources))]
        public int? DefaultPriority { get; set; }

        [Display(Name = nameof(Resources.FragmentDisplayedType), ResourceType = typeof(Resources))]
        public string? Displayed { get; set; }

        [Display(Name = nameof(Resources.Preview), ResourceType = typeof(Resources))]
        public string? Preview { get; set; }

        [ValidateNever]
        public required List<SelectListItem> FragmentSubTypes { get; set; }

        [ValidateNever]
        public required List<SelectListItem> AllFragmentTags { get; set; }

        [Display(Name = nameof(Resources.Content), ResourceType = typeof(Resources))]
        public string? SerializedContent { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<CredentialFragmentTemplateParameter> Parameters { get; set; } = [];
    }
}
