/*
 * Sends start, pause and stop commands from outside the hub to a production agent connected to
 * ProductionAgentHub. Each command resolves the caller's user id and asks the agent registry for
 * the agent's connection, passing whether the caller may reach every agent. It then invokes the
 * matching client method on that one connection.
 */
using System.Security.Claims;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Server.Services;

public sealed class ProductionAgentCommandService : IProductionAgentCommandService
{
    private readonly IProductionAgentRegistry _registry;
    private readonly IHubContext<ProductionAgentHub> _hubContext;
    private readonly ILogger<ProductionAgentCommandService> _logger;

    public ProductionAgentCommandService(IProductionAgentRegistry registry,
        IHubContext<ProductionAgentHub> hubContext,
        ILogger<ProductionAgentCommandService> logger)
    {
        _registry = registry;
        _hubContext = hubContext;
        _logger = logger;
    }

    /// <summary>
    /// nameof ties the sent method name to IProductionAgentClient, so the agent receives it under
    /// the client interface's name; only start carries an argument, the production token.
    /// </summary>
    public Task StartProductionAsync(ClaimsPrincipal user, string agentId, string productionToken)
        => SendAsync(user, agentId, nameof(IProductionAgentClient.StartProduction), [productionToken]);

    public Task PauseProductionAsync(ClaimsPrincipal user, string agentId)
        => SendAsync(user, agentId, nameof(IProductionAgentClient.PauseProduction), []);

    public Task StopProductionAsync(ClaimsPrincipal user, string agentId)
        => SendAsync(user, agentId, nameof(IProductionAgentClient.StopProduction), []);

    private async Task SendAsync(ClaimsPrincipal user, string agentId, string methodName, object[] arguments)
    {
        string userId = GetUserId(user);
        // Administrator and SystemUser may reach any agent; for other users the registry decides
        // access from their user id.
        bool canAccessAllAgents = user.IsInRole("Administrator") || user.IsInRole("SystemUser");
        // An agent that is not connected and one the user cannot reach give the same exception,
        // and in both cases no command is sent.
        if (!_registry.TryGet(agentId, userId, canAccessAllAgents, out _, out string? connectionId))
        {
            throw new InvalidOperationException("The production agent is not connected or cannot be accessed.");
        }

        _logger.LogDebug("Sending production-agent command {MethodName} to agent {AgentId} on connection {ConnectionId}.",
            methodName, agentId, connectionId);

        // Send a single command to the owned agent's connection.
        await _hubContext.Clients.Client(connectionId).SendCoreAsync(methodName, arguments);
    }

    /// <summary>
    /// Falls back to the "sub" claim when there is no NameIdentifier claim; with neither, the call
    /// fails before the registry is asked.
    /// </summary>
    private static string GetUserId(ClaimsPrincipal user)
        => user.FindFirstValue(ClaimTypes.NameIdentifier)
           ?? user.FindFirstValue("sub")
           ?? throw new InvalidOperationException("No authenticated user associated with the request.");
}
