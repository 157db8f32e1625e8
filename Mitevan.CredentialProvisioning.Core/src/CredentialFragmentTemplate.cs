/*
 * Template entities for credential fragments. The base class holds the key, the name and a
 * FragmentDescription. The owned template adds a team owner, an optional default priority, notes,
 * a preview and a list of named parameters. Its Content is stored as a JSON string in
 * SerializedContent, and Content converts to and from that string on each access. Clone copies the
 * template together with its parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models
{
    public class CredentialFragmentTemplateBase
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        [Display(Name = "Identifier", ResourceType = typeof(Properties.Resources))]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(256)]
        [Display(Name = "Name", ResourceType = typeof(Properties.Resources))]
        public string? Name { get; set; }

        [Required]
        public FragmentDescription FragmentDescription { get; set; } = new FragmentDescription();
    }

    public class CredentialFragmentTemplate : CredentialFragmentTemplateBase, IOwnedCrudObject, ICloneable
    {
        [ForeignKey("Owner")]
        public Guid OwnerId { get; set; }

        [JsonIgnore]
        [Display(Name = "Owner", ResourceType = typeof(Properties.Resources))]
        public Team? Owner { get; set; }

        [Display(Name = "LastUpdate", ResourceType = typeof(Properties.Resources))]
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// The constructor sets this to an empty list, and Clone relies on it being non-null.
        /// </summary>
        public ICollection<CredentialFragmentTemplateParameter> Parameters { get; set; }

        [Display(Name = "DefaultPriority", ResourceType = typeof(Properties.Resources))]
        public int? DefaultPriority { get; set; }

        [Display(Name = "Content", ResourceType = typeof(Properties.Resources))]
        [JsonIgnore]
        public string? SerializedContent { get; set; }

        /// <summary>
        /// Each get deserializes SerializedContent again, so the result is a JsonElement rather
        /// than the object that was assigned, and changing it does not change the stored text.
        /// </summary>
        [Display(Name = "Content", ResourceType = typeof(Properties.Resources))]
        [NotMapped]
        public object? Content
        {
            get
            {
                // Both null and "" read back as null.
                if (string.IsNullOrEmpty(SerializedContent))
                {
                    return null;
                }
                return JsonSerializer.Deserialize<object>(SerializedContent);
            }
            set
            {
                if (value != null)
                {
                    // Property names are written in camelCase, so assigning new { KeyName = "a" }
                    // stores {"keyName":"a"}.
                    SerializedContent = JsonSerializer.Serialize(value, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
                }
                else
                {
                    // Assigning null clears the stored JSON.
                    SerializedContent = null;
                }
            }
        }

        [Display(Name = "Notes", ResourceType = typeof(Properties.Resources))]
        public string? Notes { get; set; }

        [JsonIgnore]
        [Display(Name = "Preview", ResourceType = typeof(Properties.Resources))]
        public string? Preview { get; set; }

        public CredentialFragmentTemplate()
        {
            LastUpdate = DateTime.UtcNow;
            // A new template starts with no parameters rather than a null collection.
            Parameters = new List<CredentialFragmentTemplateParameter>();
        }

        /// <summary>
        /// Unlike the fragment clone, this one keeps Id and shares the Owner object. Parameters and
        /// FragmentDescription are cloned, so editing them on the copy leaves the original alone.
        /// LastUpdate is reset to now.
        /// </summary>
        public object Clone()
        {
            return new CredentialFragmentTemplate
            {
                Id = Id,
                Name = Name,
                OwnerId = OwnerId,
                Owner = Owner,
                LastUpdate = DateTime.UtcNow,
                DefaultPriority = DefaultPriority,
                SerializedContent = SerializedContent,
                Preview = Preview,
                Notes = Notes,
                Parameters = Parameters.Select(p => (CredentialFragmentTemplateParameter)p.Clone()).ToList(),
                FragmentDescription = (FragmentDescription)this.FragmentDescription.Clone()
            };

        }
    }

    public class CredentialFragmentTemplateParameter : ICloneable
    {
        [Key]
        public Guid Id { get; set; }
        /// <summary>
        /// Links the parameter to its template; Clone does not copy it, so a cloned parameter has
        /// Guid.Empty here until it is assigned.
        /// </summary>
        public Guid CredentialFragmentTemplateId { get; set; }

        [Required]
        [MaxLength(256)]
        public string Name { get; set; } = string.Empty;

        [MaxLength(4000)]
        public string? Description { get; set; }

        [MaxLength(4000)]
        public string? Value { get; set; }

        public object Clone()
        {
            // Copies Id, Name, Description and Value; the strings can be shared because they are
            // immutable.
            return new CredentialFragmentTemplateParameter
            {
                Id = Id,
                Name = Name,
                Description = Description,
                Value = Value,
            };
        }
    }
}
