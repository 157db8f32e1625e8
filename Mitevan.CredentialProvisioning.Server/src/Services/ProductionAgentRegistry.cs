/*
 * Keeps an in-memory registry of production agents connected over SignalR, with one entry per
 * agent id holding the owning connection and user, the latest registration data, and connect and
 * update times from the injected TimeProvider. Register claims an agent id, or lets the same user
 * take it over from an older connection. UpdateState, TryGetUserId and Unregister find the entry
 * by scanning for its connection id. GetAgents and TryGet show only the caller's own agents unless
 * canAccessAll is set.
 */
using System.Collections.Concurrent;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;

namespace Mitevan.CredentialProvisioning.Server.Services;

public sealed class ProductionAgentRegistry : IProductionAgentRegistry
{
    /// <summary>
    /// Agent ids match case-insensitively, so "Press-1" and "press-1" share one entry, while user
    /// ids are compared ordinally and case-sensitively.
    /// </summary>
    private readonly ConcurrentDictionary<string, Entry> _agents = new(StringComparer.OrdinalIgnoreCase);
    private readonly TimeProvider _timeProvider;

    public ProductionAgentRegistry(TimeProvider timeProvider) => _timeProvider = timeProvider;

    /// <summary>
    /// Sorting is case-insensitive, and an agent without a name sorts by its agent id instead.
    /// </summary>
    public IReadOnlyList<ProductionAgentInfo> GetAgents(string userId, bool canAccessAll)
        => _agents.Values
                  .Where(a => canAccessAll
                              || string.Equals(a.UserId, userId, StringComparison.Ordinal))
                  .Select(ToInfo)
                  .OrderBy(a => a.Name ?? a.AgentId, StringComparer.OrdinalIgnoreCase)
                  .ToArray();

    public bool Register(string connectionId, string userId, ProductionAgentRegistration registration)
    {
        // Blank ids and ids over 128 characters are rejected before anything is stored; optional
        // text fields over 256 characters are rejected below, while null ones pass.
        if (string.IsNullOrWhiteSpace(registration.AgentId) || registration.AgentId.Length > 128) {
            return false;
        }

        if (registration.Name?.Length > 256 || registration.DeviceProfile?.Length > 256
            || registration.ProductionToken?.Length > 256)
        {
            return false;
        }

        var now = _timeProvider.GetUtcNow();
        // One production process owns the agent id; reconnection by the same user replaces previous ownership.
        var accepted = true;
        _agents.AddOrUpdate(registration.AgentId,
                            _ => {
                                accepted = true;
                                return new Entry {
                                                     ConnectionId = connectionId, UserId = userId, Registration = registration, ConnectedAt = now,
                                                     LastUpdate = now
                                                 };
                            },
                            (_, existing) => {
                                // A different user gets false and the existing entry stays, while
                                // the same user gets a fresh Entry with the new connection and
                                // ConnectedAt reset to now.
                                accepted = string.Equals(existing.UserId, userId, StringComparison.Ordinal);
                                return accepted
                                           ? new Entry {
                                                           ConnectionId = connectionId, UserId = userId, Registration = registration,
                                                           ConnectedAt = now, LastUpdate = now
                                                       }
                                           : existing;
                            });
        return accepted;
    }

    public bool UpdateState(string connectionId, ProductionAgentState state)
    {
        // This is a linear scan because the dictionary is keyed by agent id, not by connection id.
        var entry = _agents.Values.FirstOrDefault(a => a.ConnectionId == connectionId);
        if (entry is null || !IsValidState(state)) {
            return false;
        }

        // The stored registration object is changed in place, and Name and DeviceProfile keep
        // their registered values.
        entry.Registration.State = state.State;
        entry.Registration.ProductionSetId = state.ProductionSetId;
        entry.Registration.ProductionToken = state.ProductionToken;
        entry.LastUpdate = _timeProvider.GetUtcNow();
        return true;
    }

    public bool TryGet(string agentId, string userId, bool canAccessAll, out ProductionAgentInfo agent,
                       out string connectionId)
    {
        // An agent owned by another user looks the same as a missing id unless canAccessAll is
        // set.
        if (_agents.TryGetValue(agentId, out var entry) && (canAccessAll
                                                            || string.Equals(entry.UserId, userId,
                                                                             StringComparison.Ordinal)))
        {
            agent = ToInfo(entry);
            connectionId = entry.ConnectionId;
            return true;
        }

        agent = null;
        connectionId = string.Empty;
        return false;
    }

    public bool TryGetUserId(string connectionId, out string userId)
    {
        var entry = _agents.Values.FirstOrDefault(a => a.ConnectionId == connectionId);
        if (entry is null) {
            userId = string.Empty;
            return false;
        }

        userId = entry.UserId;
        return true;
    }

    public bool Unregister(string connectionId)
    {
        var removed = false;
        // Matching pairs are snapshotted first; removing by pair only succeeds while the key still
        // maps to that same Entry, so an agent re-registered meanwhile under a new connection
        // stays.
        foreach (var pair in _agents.Where(pair => pair.Value.ConnectionId == connectionId).ToArray()) {
            removed |= _agents.TryRemove(pair);
        }

        return removed;
    }

    /// <summary>
    /// Idle must carry neither a set id nor a token, and any other defined state needs at least one
    /// of them; Idle with a set id fails, a non-Idle state with only a token passes, and undefined
    /// enum values fail.
    /// </summary>
    private static bool IsValidState(ProductionAgentState state) => Enum.IsDefined(state.State) && state.State switch {
                                                                                          ProductionAgentStateKind.Idle =>
                                                                                              !state.ProductionSetId.HasValue
                                                                                              && string.IsNullOrWhiteSpace(
                                                                                                  state
                                                                                                     .ProductionToken),
                                                                                          _ =>
                                                                                              state.ProductionSetId.HasValue
                                                                                              || !string.IsNullOrWhiteSpace(
                                                                                                  state
                                                                                                     .ProductionToken)
                                                                                      };

    private static ProductionAgentInfo ToInfo(Entry entry)
        => new(entry.Registration.AgentId, entry.Registration.Name, entry.Registration.DeviceProfile,
               entry.Registration.State, entry.Registration.ProductionSetId, entry.Registration.ProductionToken,
               entry.ConnectedAt, entry.LastUpdate);

    private sealed class Entry
    {
        public required string ConnectionId { get; init; }
        public required string UserId { get; init; }
        public required ProductionAgentRegistration Registration { get; set; }
        public required DateTimeOffset ConnectedAt { get; init; }
        public DateTimeOffset LastUpdate { get; set; }
    }
}
