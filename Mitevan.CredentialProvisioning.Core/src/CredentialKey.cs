/*
 * Entity describing a team-owned credential key. It holds a key type, store details, an optional
 * inline Value, an export flag, an optional version, a scope with a diversifier, tags and notes.
 * New keys default to template scope and are exportable. Clone produces an unsaved copy that keeps
 * the owner id but leaves the key id empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models
{
    public class CredentialKey : IOwnedCrudObject, ICloneable
    {
        public CredentialKey()
        {
            LastUpdate = DateTime.UtcNow;
            // These defaults apply to every instance built in code, so a key is exportable unless
            // it is explicitly turned off.
            Scope = CredentialKeyScope.Template;
            Exportable = true;
        }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        [Display(Name = "Identifier", ResourceType = typeof(Properties.Resources))]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(256)]
        [Display(Name = "Name", ResourceType = typeof(Properties.Resources))]
        public string? Name { get; set; }

        [ForeignKey("Owner")]
        public Guid OwnerId { get; set; }

        [JsonIgnore]
        [Display(Name = "Owner", ResourceType = typeof(Properties.Resources))]
        public Team? Owner { get; set; }

        [MaxLength(256)]
        [Display(Name = "KeyType", ResourceType = typeof(Properties.Resources))]
        public string? KeyType { get; set; }

        [MaxLength(256)]
        [Display(Name = "KeyStoreType", ResourceType = typeof(Properties.Resources))]
        public string? KeyStoreType { get; set; }

        [MaxLength(256)]
        [Display(Name = "KeyStore", ResourceType = typeof(Properties.Resources))]
        public string? KeyStore { get; set; }

        [MaxLength(256)]
        [Display(Name = "KeyStoreReference", ResourceType = typeof(Properties.Resources))]
        public string? KeyStoreReference { get; set; }

        [Display(Name = "DumpFromKeyStore", ResourceType = typeof(Properties.Resources))]
        public bool DumpFromKeyStore { get; set; }

        [Display(Name = "Value", ResourceType = typeof(Properties.Resources))]
        public string? Value { get; set; }

        [Display(Name = "Exportable", ResourceType = typeof(Properties.Resources))]
        public bool Exportable { get; set; }

        /// <summary>
        /// A byte, so versions range from 0 to 255, or null when unset.
        /// </summary>
        [Display(Name = "Version", ResourceType = typeof(Properties.Resources))]
        public byte? Version { get; set; }

        [Display(Name = "KeyScope", ResourceType = typeof(Properties.Resources))]
        public CredentialKeyScope Scope { get; set; }

        [MaxLength(4000)]
        [Display(Name = "KeyScopeDiversifier", ResourceType = typeof(Properties.Resources))]
        public string? ScopeDiversifier { get; set; }

        [Display(Name = "Tags", ResourceType = typeof(Properties.Resources))]
        [MaxLength(4000)]
        public string[]? Tags { get; set; }

        [Display(Name = "LastUpdate", ResourceType = typeof(Properties.Resources))]
        public DateTime LastUpdate { get; set; }

        [Display(Name = "Notes", ResourceType = typeof(Properties.Resources))]
        public string? Notes { get; set; }

        /// <summary>
        /// Id is not copied and stays Guid.Empty, and Owner is not copied, so only OwnerId links
        /// the copy to its team. LastUpdate keeps the original's value instead of being reset.
        /// </summary>
        public object Clone()
        {
            return new CredentialKey
            {
                Name = Name,
                OwnerId = OwnerId,
                KeyType = KeyType,
                KeyStoreType = KeyStoreType,
                KeyStore = KeyStore,
                KeyStoreReference = KeyStoreReference,
                DumpFromKeyStore = DumpFromKeyStore,
                Value = Value,
                Exportable = Exportable,
                Scope = Scope,
                ScopeDiversifier = ScopeDiversifier,
                Tags = Tags == null ? null : (string[])(Tags.Clone()),
                Version = Version,
                LastUpdate = LastUpdate,
                Notes = Notes,
            };
        }
    }
}
