/*
 * Maps an OAuth application ID, the key, to the required ID of its owner.
 */
using System.ComponentModel.DataAnnotations;

namespace Mitevan.CredentialProvisioning.Server.Shared;

public class OAuthClientOwner
{
    [Key] public string ApplicationId { get; set; } = string.Empty;

    [Required] public string OwnerId { get; set; } = string.Empty;
}
