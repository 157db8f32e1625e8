/*
 * Request to test a credential template's data provider, naming both by id and carrying the
 * parameter values as strings in Params.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels
{
    public class CredentialDataProviderTestViewModel
    {
        [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
        public Guid? Id { get; set; }

        [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
        public Guid? CredentialTemplateId { get; set; }

        public string[]? Params { get; set; }
    }
}
