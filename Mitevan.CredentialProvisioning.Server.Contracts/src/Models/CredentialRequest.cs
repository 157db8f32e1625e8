/*
 * Request pairing a worker credential with the Guid of its production set.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class CredentialRequest
{
    public Guid ProductionSetId { get; set; }

    public WorkerCredentialBase Credential { get; set; }
}
