/*
 * Model for a searchable picker that adds credentials to one production set: it carries the set's
 * id and name, the current search text, the listed credentials and a flag for further results.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels
{
    public class ProductionSetAddCredentialPickerViewModel
    {
        public Guid ProductionSetId { get; set; }

        public required string ProductionSetName { get; set; }

        public string? Search { get; set; }

        public required IList<CredentialPickerItem> Credentials { get; set; }

        public bool HasMore { get; set; }

        public record CredentialPickerItem(
            Guid Id,
            string Name,
            string TemplateName,
            ProvisioningState State,
            string StateReason,
            DateTime LastUpdate);
    }
}
