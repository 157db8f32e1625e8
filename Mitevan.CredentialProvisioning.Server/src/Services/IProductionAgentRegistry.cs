using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Tracks connected production agents keyed by agent id. userId scopes visibility unless
/// canAccessAll is set; connectionId identifies the live connection owning an agent.
/// </summary>
public interface IProductionAgentRegistry
{
    IReadOnlyList<ProductionAgentInfo> GetAgents(string userId, bool canAccessAll);

    /// <summary>
    /// The agent is stored under its agent id and owned by its SignalR connection, so state
    /// updates and unregistration use the connection identifier, not the agent identifier.
    /// </summary>
    bool Register(string connectionId, string userId, ProductionAgentRegistration registration);

    bool UpdateState(string connectionId, ProductionAgentState state);

    /// <summary>
    /// Returns false when the agent is unknown or not visible to the user unless canAccessAll is
    /// set.
    /// </summary>
    bool TryGet(string agentId, string userId, bool canAccessAll, out ProductionAgentInfo? agent, out string? connectionId);

    bool TryGetUserId(string connectionId, out string? userId);

    bool Unregister(string connectionId);
}
