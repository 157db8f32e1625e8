/*
 * Response pairing a worker address with an authentication token.
 */
namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class GetWorkerResponse
{
    public string Address { get; set; }

    public AuthenticationToken AuthToken { get; set; }
}
