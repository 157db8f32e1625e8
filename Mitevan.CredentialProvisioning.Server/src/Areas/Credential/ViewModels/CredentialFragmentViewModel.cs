/*
 * Pairs a credential with the fragment templates the view can offer for it; both members are
 * required, so every object initializer must set them.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels
{
    public class CredentialFragmentViewModel
    {
        [Display(Name = nameof(Resources.Credential), ResourceType = typeof(Resources))]
        public required Mitevan.CredentialProvisioning.Core.Models.Credential Credential { get; set; }

        public required IEnumerable<CredentialFragmentTemplate> FragmentTemplates { get; set; }
    }
}
