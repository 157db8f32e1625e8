/*
 * Entity for one fragment of a credential, stored with attributes that configure keys, foreign
 * keys, JSON output and localized display names. A fragment belongs to a Credential through
 * CredentialId and may point to a template link and a dynamic fragment template, each by an
 * optional foreign key. It carries its own provisioning State, an optional StateReason, a priority
 * and a FragmentDescription. Clone makes an unsaved copy that keeps the foreign-key ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models
{
    public class CredentialFragment : ICrudObject<Guid>, ICloneable
    {
        /// <summary>
        /// The database generates this key, so new instances can leave it empty.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        [Display(Name = "Identifier", ResourceType = typeof(Properties.Resources))]
        public Guid Id { get; set; }

        [ForeignKey("Credential")]
        [Required]
        public Guid CredentialId { get; set; }
        [JsonIgnore]
        [Display(Name = "Credential", ResourceType = typeof(Properties.Resources))]
        public Credential? Credential { get; set; }

        [ForeignKey("FragmentTemplateLink")]
        public Guid? FragmentTemplateLinkId { get; set; }
        [Display(Name = "CredentialFragmentTemplate", ResourceType = typeof(Properties.Resources))]
        public CredentialTemplateFragmentTemplate? FragmentTemplateLink { get; set; }

        /// <summary>
        /// Read-only pass-through to the link's template id; it returns null whenever
        /// FragmentTemplateLink is not loaded or not set.
        /// </summary>
        [Obsolete("Use FragmentTemplateLink.")]
        [NotMapped]
        public Guid? FragmentTemplateId
        {
            get
            {
                return FragmentTemplateLink?.FragmentTemplateId;
            }
        }

        /// <summary>
        /// Not mapped and left out of JSON, so it only works when FragmentTemplateLink was loaded
        /// along with the fragment.
        /// </summary>
        [Obsolete("Use FragmentTemplateLink.")]
        [NotMapped]
        [JsonIgnore]
        public CredentialFragmentTemplate? FragmentTemplate
        {
            get
            {
                return FragmentTemplateLink?.FragmentTemplate;
            }
        }
        [Required]
        [Display(Name = "State", ResourceType = typeof(Properties.Resources))]
        public ProvisioningState State { get; set; }

        [Display(Name = "StateReason", ResourceType = typeof(Properties.Resources))]
        public string? StateReason { get; set; }

        [Required]
        public FragmentDescription FragmentDescription { get; set; } = new FragmentDescription();

        [Display(Name = "LastUpdate", ResourceType = typeof(Properties.Resources))]
        public DateTime LastUpdate { get; set; }

        [Display(Name = "Priority", ResourceType = typeof(Properties.Resources))]
        public int Priority { get; set; }

        [ForeignKey("DynamicFragmentTemplate")]
        public Guid? DynamicFragmentTemplateId { get; set; }

        public DynamicFragmentTemplate? DynamicFragmentTemplate { get; set; }

        /// <summary>
        /// LastUpdate starts at the creation time in UTC; other fields keep their defaults.
        /// </summary>
        public CredentialFragment()
        {
            LastUpdate = DateTime.UtcNow;
        }

        /// <summary>
        /// Id stays Guid.Empty and the navigation objects stay null, so the copy only references
        /// related rows by id. FragmentDescription is cloned rather than shared, LastUpdate is
        /// reset to now, and StateReason is not carried over.
        /// </summary>
        public object Clone()
        {
            return new CredentialFragment
            {
                CredentialId = CredentialId,
                FragmentTemplateLinkId = FragmentTemplateLinkId,
                FragmentDescription = (FragmentDescription)FragmentDescription.Clone(),
                State = State,
                LastUpdate = DateTime.UtcNow,
                Priority = Priority,
                DynamicFragmentTemplateId = DynamicFragmentTemplateId
            };
        }
    }
}
