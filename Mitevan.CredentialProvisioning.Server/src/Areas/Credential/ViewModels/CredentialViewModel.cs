/*
 * Form model for a credential's name, template and owner: the template and owner are nullable ids
 * chosen from the two SelectLists, and the display labels come from the shared resources.
 */
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels
{
    public class CredentialViewModel
    {
        [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
        public required string Name { get; set; }

        [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
        public Guid? CredentialTemplate { get; set; }

        /// <summary>
        /// The team chosen in the Teams drop-down.
        /// </summary>
        [Display(Name = nameof(Resources.Owner), ResourceType = typeof(Resources))]
        public Guid? Owner { get; set; }

        /// <summary>
        /// Options for the Owner drop-down; being required, it must be supplied every time the
        /// model is built.
        /// </summary>
        public required SelectList Teams { get; set; }

        public required SelectList CredentialTemplates { get; set; }
    }
}
