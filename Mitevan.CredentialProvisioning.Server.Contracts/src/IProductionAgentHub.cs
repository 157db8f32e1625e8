/*
 * Hub calls to list production agents, register an agent and report an agent's state change.
 */
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Mitevan.CredentialProvisioning.Server.Contracts;

public interface IProductionAgentHub
{
    IReadOnlyList<ProductionAgentInfo> GetAgents();

    bool RegisterAgent(ProductionAgentRegistration registration);

    bool UpdateState(ProductionAgentState state);
}
