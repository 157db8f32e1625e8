/*
 * A view model that carries a production set's form fields between controller and view, along with
 * the option lists the view shows as drop-downs and tag choices. Each Display attribute names a
 * property of the Resources class, and the label is read from that property. Every required member
 * must be set in an object initializer, so code that builds this model has to supply all the
 * option lists.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Areas.Credential.Binders;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels
{
    public class ProductionSetViewModel
    {
        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.Identifier),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public Guid? Id { get; set; }

        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.Name),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public string? Name { get; set; }

        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.Credential),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public Guid? CredentialId { get; set; }

        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.Owner),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public Guid? Owner { get; set; }

        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.CredentialAllocation),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public CredentialAllocationStrategy CredentialAllocation { get; set; }

        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.CompletionStrategy),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public CompletionStrategy Completion { get; set; }

        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.DefaultCredentialTemplate),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public Guid? DefaultCredentialTemplate { get; set; }
        /// <summary>
        /// The option lists carry no Display attribute because they are choices to pick from rather
        /// than values the form posts back.
        /// </summary>
        public required SelectList Teams { get; set; }

        public required SelectList CredentialAllocations { get; set; }

        public required SelectList Completions { get; set; }
        public required SelectList CredentialTemplates { get; set; }

        [Display(Name = nameof(Mitevan.CredentialProvisioning.Core.Properties.Resources.Tags),
            ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
        public string[] Tags { get; set; }
        /// <summary>
        /// Lists every tag that can be chosen, while Tags holds only the chosen ones.
        /// </summary>
        public required List<SelectListItem> AllTags { get; set; }

        /// <summary>
        /// The named custom binder fills this list instead of default binding, and the initializer
        /// gives an empty list when the model is created in code.
        /// </summary>
        [ModelBinder(BinderType = typeof(ProductionSetNotificationCollectionBinder))]
        public List<ProductionSetNotificationViewModel> Notifications { get; set; } = new();
    }
}
