/*
 * Result of testing a credential template's data provider: the ids, whether the test succeeded,
 * and an optional message to show.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels
{
    public class CredentialDataProviderTestResultViewModel
    {
        [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
        public Guid? Id { get; set; }

        [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
        public Guid? CredentialTemplateId { get; set; }

        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
