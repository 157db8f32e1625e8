/*
 * Production agents connect to this hub with a bearer token. Each connection registers an agent in
 * the shared registry and reports state changes, and disconnecting removes it. Each successful
 * register, state update or removal notifies the owner's NotificationHub connections and that
 * hub's privileged group, so user interfaces can refresh their agent lists. GetAgents lists the
 * agents visible to the caller, which is every agent for Administrator and SystemUser.
 */
using System.Security.Claims;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Server.Services;

[Authorize(AuthenticationSchemes = "Bearer,OpenIddict.Validation.AspNetCore")]
public sealed class ProductionAgentHub : Hub<IProductionAgentClient>, IProductionAgentHub
{
    private readonly IProductionAgentRegistry _registry;
    private readonly IHubContext<NotificationHub, INotificationClient> _notificationHub;
    private readonly ILogger<ProductionAgentHub> _logger;

    public ProductionAgentHub(IProductionAgentRegistry registry,
        IHubContext<NotificationHub, INotificationClient> notificationHub,
        ILogger<ProductionAgentHub> logger)
    {
        _registry = registry;
        _notificationHub = notificationHub;
        _logger = logger;
    }

    public IReadOnlyList<ProductionAgentInfo> GetAgents()
        => _registry.GetAgents(GetUserId(), CanAccessAllAgents());

    public bool RegisterAgent(ProductionAgentRegistration registration)
    {
        string userId = GetUserId();
        // Registration is keyed by this connection id, which binds the agent to this connection
        // and its user.
        bool registered = _registry.Register(Context.ConnectionId, userId, registration);
        if (registered)
            NotifyAgentUpdate(userId);

        return registered;
    }

    public bool UpdateState(ProductionAgentState state)
    {
        bool updated = _registry.UpdateState(Context.ConnectionId, state);
        // The owner is looked up in the registry by connection, because the state message carries
        // no user.
        if (updated && _registry.TryGetUserId(Context.ConnectionId, out string? userId))
            NotifyAgentUpdate(userId);

        return updated;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        // The owner is read before Unregister, while the connection is still registered, so the
        // notification can still be addressed to them.
        bool hadUser = _registry.TryGetUserId(Context.ConnectionId, out string? userId);
        bool unregistered = _registry.Unregister(Context.ConnectionId);
        if (unregistered && hadUser)
            NotifyAgentUpdate(userId!);

        return base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// The task is discarded, so the hub method returns without waiting; NotifyAgentUpdateAsync
    /// catches its own failures, so the discarded task never faults unobserved.
    /// </summary>
    private void NotifyAgentUpdate(string userId)
        => _ = NotifyAgentUpdateAsync(userId);

    private async Task NotifyAgentUpdateAsync(string userId)
    {
        try
        {
            // Both sends run at once, and a failure in either is only logged as a warning, never
            // returned to the agent.
            await Task.WhenAll(
                _notificationHub.Clients.User(userId).ReceiveProductionAgentUpdate(),
                _notificationHub.Clients.Group(NotificationHub.PrivilegedProductionAgentGroup).ReceiveProductionAgentUpdate());
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Could not broadcast the production-agent update notification.");
        }
    }

    /// <summary>
    /// Uses the same claim fallback as ProductionAgentCommandService, but fails with a HubException
    /// that the agent receives.
    /// </summary>
    private string GetUserId()
        => Context.User?.FindFirstValue(ClaimTypes.NameIdentifier)
           ?? Context.User?.FindFirstValue("sub")
           ?? throw new HubException("No authenticated user associated with the connection.");

    private bool CanAccessAllAgents()
        => Context.User?.IsInRole("Administrator") == true || Context.User?.IsInRole("SystemUser") == true;
}
