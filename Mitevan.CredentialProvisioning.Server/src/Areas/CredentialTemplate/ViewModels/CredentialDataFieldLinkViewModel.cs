/*
 * Form model linking a data field of a credential template to a data provider, each identified by
 * id, together with the field's name.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels
{
    public class CredentialDataFieldLinkViewModel
    {
        [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
        public Guid? Id { get; set; }

        [Display(Name = nameof(Resources.CredentialTemplate), ResourceType = typeof(Resources))]
        public Guid CredentialTemplateId { get; set; }

        [Display(Name = nameof(Resources.DataField), ResourceType = typeof(Resources))]
        public Guid DataFieldId { get; set; }

        [Display(Name = nameof(Resources.DataProvider), ResourceType = typeof(Resources))]
        public Guid? DataProviderId { get; set; }

        [Display(Name = nameof(Resources.FieldName), ResourceType = typeof(Resources))]
        public string? FieldName { get; set; }

        /// <summary>
        /// Options the view offers for DataProviderId; because DataProviderId is nullable, a link
        /// may have no provider chosen.
        /// </summary>
        public SelectList? DataProviders { get; set; }
    }
}
