/*
 * Data an agent registers with: id, name and device profile, plus optional starting state,
 * production set and token.
 */
namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public sealed class ProductionAgentRegistration
{
    public ProductionAgentRegistration(string agentId, string name, string deviceProfile)
    {
        AgentId = agentId;
        Name = name;
        DeviceProfile = deviceProfile;
    }

    public string AgentId { get; set; }

    public string Name { get; set; }

    public string DeviceProfile { get; set; }

    /// <summary>
    /// Idle has the same value as Ready, so an unset state reads as ready.
    /// </summary>
    public ProductionAgentStateKind State { get; set; } = ProductionAgentStateKind.Idle;

    public Guid? ProductionSetId { get; set; }

    public string ProductionToken { get; set; }
}
