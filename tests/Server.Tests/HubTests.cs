/*
 * Drives the production-agent and notification SignalR hubs from real hub clients that run
 * in-process against one shared test server. In the first test, an agent connection registers and
 * is listed, while another user's agent with the same id is refused. Start, pause and stop sent
 * through the command service then reach the agent, and after it disconnects it is gone from the
 * registry and the watcher gets another update. In the second test, three users register for
 * ProductionSet Updated records. Locking the owned set reaches the admin and the team member but
 * not the outsider, and unlocking it after the member unregisters reaches only the admin.
 */
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Services;
using Xunit;

namespace Server.Tests;

/// <summary>
/// S12: the production-agent hub and the notification hub, reached with an API token in the
/// access_token query parameter, on the real start against PostgreSQL.
/// </summary>
public class HubTests : IClassFixture<HubTests.Fixture>
{
    /// <summary>
    /// As a class fixture, one instance, and so one server and database, is shared by both tests
    /// and disposed after them.
    /// </summary>
    public class Fixture : ServerFactory { }

    /// <summary>
    /// This is the bound for every semaphore wait and for the registry poll.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private readonly Fixture _server;

    public HubTests(Fixture server)
    {
        _server = server;
    }

    private async Task<HubConnection> Connect(string path, string token)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl($"http://localhost{path}?access_token={token}", options =>
            {
                // The test server's handler keeps traffic in-process, and long polling needs
                // nothing but ordinary HTTP requests through it.
                options.HttpMessageHandlerFactory = _ => _server.Server.CreateHandler();
                options.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        await connection.StartAsync();
        return connection;
    }

    [Fact]
    public async Task AgentRegistersIsListedTakesCommandsAndLeavesOnDisconnect()
    {
        var token = await _server.SignIn();
        var watcher = await Connect("/notifications", token);
        var updates = 0;
        // Each handler releases its semaphore once per callback, so each WaitAsync consumes
        // exactly one arrival.
        var updated = new SemaphoreSlim(0);
        // The watcher subscribes before the agent registers so that the registration's update is
        // not missed.
        watcher.On("ReceiveProductionAgentUpdate", () => { Interlocked.Increment(ref updates); updated.Release(); });
        var agent = await Connect("/production-agent", token);
        var commands = new List<string>();
        var commanded = new SemaphoreSlim(0);
        agent.On<string>("StartProduction", t => { lock (commands) commands.Add("start " + t); commanded.Release(); });
        agent.On("PauseProduction", () => { lock (commands) commands.Add("pause"); commanded.Release(); });
        agent.On("StopProduction", () => { lock (commands) commands.Add("stop"); commanded.Release(); });

        Assert.True(await agent.InvokeAsync<bool>("RegisterAgent", new ProductionAgentRegistration("desk-1", "Desk 1", "RFID")));
        Assert.True(await updated.WaitAsync(Wait));
        Assert.True(await agent.InvokeAsync<bool>("UpdateState", new ProductionAgentState(ProductionAgentStateKind.Running, Guid.NewGuid())));
        // GetAgents returns only the calling user's agents, so exactly one is expected here.
        var listed = Assert.Single(await agent.InvokeAsync<ProductionAgentInfo[]>("GetAgents"));
        Assert.Equal(("desk-1", ProductionAgentStateKind.Running), (listed.AgentId, listed.State));
        // Another user's agent with the same id is refused; the commands below still reach this one.
        await _server.AddUser("desk-rival@vendor.example", ["User"]);
        var rival = await Connect("/production-agent", await _server.SignIn("desk-rival@vendor.example"));
        // The rival is a different user reusing "desk-1", so its registration returns false and
        // the admin's agent keeps that id.
        Assert.False(await rival.InvokeAsync<bool>("RegisterAgent", new ProductionAgentRegistration("desk-1", "Desk 1", "RFID")));
        await rival.DisposeAsync();

        // The command service and the registry are keyed by the user's id, which is fetched here
        // through the API.
        var adminId = (await _server.Client(token).GetFromJsonAsync<ApplicationUserId>($"api/User/Get?userName={ServerFactory.AdminUser}"))!.Id;
        // A non-null authentication type makes the identity authenticated; only the NameIdentifier
        // claim is given.
        var user = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, adminId)], "test"));
        var agents = _server.Services.GetRequiredService<IProductionAgentCommandService>();
        // "DESK-1" still reaches the agent registered as "desk-1", so the id is matched without
        // regard to case.
        await agents.StartProductionAsync(user, "DESK-1", "token-1");
        await agents.PauseProductionAsync(user, "desk-1");
        await agents.StopProductionAsync(user, "desk-1");
        // There is one wait per command, and the list below must hold them in the order they were
        // sent.
        for (var i = 0; i < 3; i++)
            Assert.True(await commanded.WaitAsync(Wait));
        Assert.Equal(["start token-1", "pause", "stop"], commands);

        await agent.DisposeAsync();
        // The server unregisters the agent when it sees the connection close, which may come after
        // DisposeAsync returns; the update it then sends is counted with the earlier ones.
        var registry = _server.Services.GetRequiredService<IProductionAgentRegistry>();
        // The registry is polled every 50 ms, up to 10,000 ms or 200 rounds.
        for (var waited = 0; registry.GetAgents(adminId, true).Any() && waited < Wait.TotalMilliseconds; waited += 50)
            await Task.Delay(50);
        Assert.Empty(registry.GetAgents(adminId, true));
        Assert.True(await updated.WaitAsync(Wait));
        // With no agent left under that id, sending a command throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => agents.StopProductionAsync(user, "desk-1"));
        await watcher.DisposeAsync();
    }

    [Fact]
    public async Task TeamMembersRegisteredForRecordsReceiveThemUntilTheyUnregister()
    {
        var admin = await _server.SignIn();
        var team = await _server.SeedTeam(admin);
        await _server.AddUser("reader@vendor.example", ["CredentialManager"], team);
        await _server.AddUser("outsider@vendor.example", ["CredentialManager"]);
        // The set is owned by the seeded team, of which the reader is a member and the outsider is
        // not.
        var set = await _server.Client(admin).PostAsJsonAsync("api/ProductionSet/Create", new ProductionSet { Name = "Night run", OwnerId = team }).Read<Guid>();
        var request = new NotificationRequest { TargetType = "ProductionSet", Action = ProductionRecordAction.Updated };

        var received = new Dictionary<string, List<NotificationMessage>>();
        var arrived = new SemaphoreSlim(0);
        var connections = new Dictionary<string, HubConnection>();
        // Every user gets a separate connection registered with the same request, and messages are
        // added under a lock because callbacks run on other threads.
        foreach (var (name, token) in new[] { ("admin", admin), ("reader", await _server.SignIn("reader@vendor.example")), ("outsider", await _server.SignIn("outsider@vendor.example")) })
        {
            var messages = received[name] = [];
            var connection = connections[name] = await Connect("/notifications", token);
            connection.On<NotificationMessage>("ReceiveNotification", m => { lock (messages) messages.Add(m); arrived.Release(); });
            await connection.InvokeAsync("RegisterForProductionRecords", request);
        }

        (await _server.Client(admin).PostAsync($"api/ProductionSet/SetLocked?prodsetId={set}&locked=true", null)).EnsureSuccessStatusCode();
        // Two arrivals are awaited, for the admin and the reader; the outsider must receive
        // nothing.
        Assert.True(await arrived.WaitAsync(Wait));
        Assert.True(await arrived.WaitAsync(Wait));
        var message = Assert.Single(received["reader"]);
        Assert.Equal(("Production Set `Night run` locked using the API.", "by " + ServerFactory.AdminUser, "info"), (message.Message, message.Subtitle, message.Level));
        Assert.Single(received["admin"]);

        await connections["reader"].InvokeAsync("UnRegisterForProductionRecords", request);
        (await _server.Client(admin).PostAsync($"api/ProductionSet/SetLocked?prodsetId={set}&locked=false", null)).EnsureSuccessStatusCode();
        // Only the admin's message is awaited; the pause below gives any message wrongly sent to
        // the reader or outsider time to arrive before the counts are checked.
        Assert.True(await arrived.WaitAsync(Wait));
        await Task.Delay(500);
        Assert.Equal(2, received["admin"].Count);
        Assert.Single(received["reader"]);
        Assert.Empty(received["outsider"]);
        foreach (var connection in connections.Values)
            await connection.DisposeAsync();
    }

    /// <summary>
    /// This holds the JSON from User/Get; only Id is read.
    /// </summary>
    private sealed class ApplicationUserId
    {
        public string Id { get; set; } = "";
    }
}
