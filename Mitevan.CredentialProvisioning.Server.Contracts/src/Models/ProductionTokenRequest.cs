/*
 * Production token request: a name plus an optional expiration date and production set id.
 */
namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class ProductionTokenRequest
{
  public string Name { get; set; }
  public DateTime? ExpirationDate { get; set; }
  public Guid? ProductionSetId { get; set; }
}
