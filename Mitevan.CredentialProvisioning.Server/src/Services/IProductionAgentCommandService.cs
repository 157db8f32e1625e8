using System.Security.Claims;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Defines production agent commands available from the web application.
/// </summary>
public interface IProductionAgentCommandService
{
    /// <summary>
    /// The production token is passed through to the agent; pause and stop need only the agent
    /// identifier.
    /// </summary>
    Task StartProductionAsync(ClaimsPrincipal user, string agentId, string productionToken);

    /// <summary>
    /// Each command is issued on behalf of the calling user, whose claims decide which agents are
    /// reachable.
    /// </summary>
    Task PauseProductionAsync(ClaimsPrincipal user, string agentId);

    Task StopProductionAsync(ClaimsPrincipal user, string agentId);
}
