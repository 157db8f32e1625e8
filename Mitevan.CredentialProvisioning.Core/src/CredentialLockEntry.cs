/*
 * Entity recording a lock on a credential: which credential it covers, when it was created, and
 * optional client and user identifiers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models
{
    public class CredentialLockEntry
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        [Display(Name = "Identifier", ResourceType = typeof(Properties.Resources))]
        public Guid Id { get; set; }

        [ForeignKey("Credential")]
        public Guid CredentialId { get; set; }

        [JsonIgnore]
        [Display(Name = "Credential", ResourceType = typeof(Properties.Resources))]
        public Credential? Credential { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays DateTime.MinValue unless the creator assigns it.
        /// </summary>
        [Display(Name = "CreationDate", ResourceType = typeof(Properties.Resources))]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Both identifiers are optional; an entry may carry either, both or neither.
        /// </summary>
        [MaxLength(256)]
        public string? ClientId { get; set; }

        [MaxLength(450)]
        public string? UserId { get; set; }
    }
}
