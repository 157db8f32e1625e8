/*
 * Snapshot of one production agent as listed by the agent hub: identity, device profile, current
 * state, assigned production set and token, and connection and last-update timestamps.
 */
namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public sealed class ProductionAgentInfo
{
    /// <summary>
    /// Copies each argument into its property unchanged; there is no parameterless constructor, and
    /// every setter is public, so a snapshot can still be altered afterwards.
    /// </summary>
    public ProductionAgentInfo(
        string agentId,
        string name,
        string deviceProfile,
        ProductionAgentStateKind state,
        Guid? productionSetId,
        string productionToken,
        DateTimeOffset connectedAt,
        DateTimeOffset lastUpdate)
    {
        AgentId = agentId;
        Name = name;
        DeviceProfile = deviceProfile;
        State = state;
        ProductionSetId = productionSetId;
        ProductionToken = productionToken;
        ConnectedAt = connectedAt;
        LastUpdate = lastUpdate;
    }

    public string AgentId { get; set; }

    public string Name { get; set; }

    public string DeviceProfile { get; set; }

    public ProductionAgentStateKind State { get; set; }

    public Guid? ProductionSetId { get; set; }

    public string ProductionToken { get; set; }

    public DateTimeOffset ConnectedAt { get; set; }

    public DateTimeOffset LastUpdate { get; set; }
}
