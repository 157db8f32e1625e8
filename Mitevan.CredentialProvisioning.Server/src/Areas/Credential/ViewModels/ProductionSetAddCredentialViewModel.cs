/*
 * Form model for adding a credential to a production set: both ids are nullable so an unselected
 * value binds as null, and ProductionSets supplies the drop-down options.
 */
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels
{
    public class ProductionSetAddCredentialViewModel
    {
        [Display(Name = nameof(Resources.ProductionSet), ResourceType = typeof(Resources))]
        public Guid? ProductionSetId { get; set; }

        [Display(Name = nameof(Resources.Credential), ResourceType = typeof(Resources))]
        public Guid? CredentialId { get; set; }

        public required SelectList ProductionSets { get; set; }
    }
}
