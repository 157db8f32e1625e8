/*
 * Lets signed-in users subscribe their SignalR connection to production-record notifications, and
 * puts Administrator and SystemUser connections into a shared group for agent updates. A register
 * call validates the request, works out which teams the user may see for the target type, and
 * turns each team and lease into a group name through ProductionRecordService. The groups joined
 * are remembered in the connection's Items under a key built from target type and action. This
 * lets a later register call swap groups and lets unregister leave them all.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Authorization.Definitions;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Permission = Mitevan.CredentialProvisioning.Server.Authorization.Definitions.Permission;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Pushes production-record and agent-update notifications. Only these three roles may connect,
/// signed in on the web site or with an API token.
/// </summary>
[Authorize(Roles = "Administrator,SystemUser,CredentialManager",
    AuthenticationSchemes = "Identity.Application,Bearer,OpenIddict.Validation.AspNetCore")]
public class NotificationHub : Hub<INotificationClient>, INotificationHub
{
    /// <summary>
    /// ProductionAgentHub sends agent-update notifications to this group as well as to the owning
    /// user.
    /// </summary>
    public const string PrivilegedProductionAgentGroup = "ProductionAgentUpdates;privileged";

    protected readonly ILogger<NotificationHub> _logger;
    private readonly CredentialProvisioningContext _dbContext;
    private readonly TimeProvider _timeProvider;

    public NotificationHub(ILogger<NotificationHub> logger, CredentialProvisioningContext dbContext, TimeProvider timeProvider)
    {
        _logger = logger;
        _dbContext = dbContext;
        _timeProvider = timeProvider;
    }

    public override async Task OnConnectedAsync()
    {
        // Only these two roles join the privileged group; CredentialManager connections get agent
        // updates only when they are sent to their own user id.
        if ((Context.User?.IsInRole("Administrator") ?? false)
            || (Context.User?.IsInRole("SystemUser") ?? false))
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, PrivilegedProductionAgentGroup);
        }

        await base.OnConnectedAsync();
    }

    /// <summary>
    /// Returns the caller's user id once the request passes; every failure is raised as a
    /// HubException, whose message SignalR passes back to the calling client.
    /// </summary>
    private string CheckRequest(NotificationRequest request)
    {
        if (request is null
            || string.IsNullOrWhiteSpace(request.TargetType)
            || request.TargetType.Length > 256
            || !Enum.IsDefined(request.Action))
        {
            throw new HubException("Invalid notification request.");
        }

        var userId = Context.User?.FindFirstValue(ClaimTypes.NameIdentifier);
        if (Context.User?.Identity?.IsAuthenticated is not true || string.IsNullOrEmpty(userId))
        {
            throw new HubException("No authenticated user associated to the active websocket connection.");
        }

        return userId;
    }

    /// <summary>
    /// Returns a list holding a single null when a global role grants an all-operations permission
    /// that covers the target type, meaning no team restriction. Otherwise it returns the distinct
    /// ids of teams whose membership permission covers both the target type and read, which may be
    /// none.
    /// </summary>
    private async Task<List<Guid?>> GetAuthorizedTeams(string userId, string targetType)
    {
        List<string> globalRoles = await (from userToRole in _dbContext.UserRoles
        join role in _dbContext.Roles on userToRole.RoleId equals role.Id
        where userToRole.UserId == userId
        select role.NormalizedName).ToListAsync();

        // Each role name maps to its permissions; these are flattened, and only those whose
        // operation resolves to Operations.All are kept.
        var allProductionsPermissions = globalRoles.Select(RoleDescriptors.GetPermissions)
            .SelectMany(x => x)
            .Where(i => Operations.Get(i.Operation) == Operations.All)
            .ToArray();

        if (allProductionsPermissions.Any(i => Permissions.Check(i.Permission, targetType)))
        {
            return [null];
        }

        return (await (from member in _dbContext.TeamMembers
            where member.UserId == userId
            select new
            {
                member.TeamId,
                member.Permission
            }).ToListAsync())
            .Where(m => Permissions.Check(m.Permission, targetType) 
                        && Permissions.Check(m.Permission, Operations.Read.Name))
            .Select(m => (Guid?)m.TeamId)
            .Distinct()
            .ToList();
    }

    public async Task RegisterForProductionRecords(NotificationRequest request)
    {
        var userId = CheckRequest(request);

        // The lease is computed from the current UTC time and, with the team, target type and
        // action, picks the group names.
        var lease = ProductionRecordService.GetNotificationLease(_timeProvider.GetUtcNow());
        var teams = await GetAuthorizedTeams(userId, request.TargetType);
        var desiredGroups = new HashSet<string>();
        foreach (var teamId in teams)
        {
            // Each team gets groups for the current and the next lease. Teams A and B at lease 10
            // give four groups: A/10, A/11, B/10, B/11; a single null team gives two.
            for (var candidateLease = lease; candidateLease <= lease + 1; candidateLease++)
            {
                desiredGroups.Add(ProductionRecordService.GetNotificationGroup(request.TargetType, request.Action,
                    teamId, candidateLease));
            }
        }
        // Group memberships are per hub connection, while an Identity user may keep
        // several connections open.
        var subscriptionKey = GetSubscriptionKey(request);
        // Reuses this connection's set for the same target type and action, or starts an empty
        // one, and stores it back so the loops below update it in place.
        var groups = Context.Items.TryGetValue(subscriptionKey, out var existingGroups) &&
                     existingGroups is HashSet<string> registeredGroups
            ? registeredGroups
            : [];
        Context.Items[subscriptionKey] = groups;

        // Join before leaving to avoid a temporary gap at the lease boundary.
        foreach (string group in desiredGroups.Except(groups).ToArray())
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, group);
            groups.Add(group);
        }
        // This leaves groups from an older lease or a team no longer allowed. Calling again at
        // lease 11 first joins A/12 and B/12, then leaves A/10 and B/10.
        foreach (string group in groups.Except(desiredGroups).ToArray())
        {
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, group);
            groups.Remove(group);
        }
    }

    /// <summary>
    /// The request is still validated, which rejects unauthenticated callers, but the returned user
    /// id is not needed here.
    /// </summary>
    public async Task UnRegisterForProductionRecords(NotificationRequest request)
    {
        CheckRequest(request);
        await RemoveSubscription(request);
    }

    private static string GetSubscriptionKey(NotificationRequest request)
    {
        // The lowercased target type makes "Card" and "card" share one subscription key.
        return $"ProductionRecordSubscription;{request.TargetType.ToLowerInvariant()};{request.Action}";
    }

    private async Task RemoveSubscription(NotificationRequest request)
    {
        string key = GetSubscriptionKey(request);
        if (Context.Items.TryGetValue(key, out var value) && value is HashSet<string> groups)
        {
            // A copy is iterated because the set is changed inside the loop.
            foreach (string group in groups.ToArray())
            {
                await Groups.RemoveFromGroupAsync(Context.ConnectionId, group);
                groups.Remove(group);
            }
            Context.Items.Remove(key);
        }
    }
}
