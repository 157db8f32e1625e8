/*
 * Pairs an identifier with a display name for a credential key.
 */
namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class CredentialKeyItem
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
