/*
 * Keeps a SignalR connection to the server's production-agent hub when the server API is 1.10.0 or
 * newer and remote control is enabled. It registers this machine as an agent and routes remote
 * start, pause and stop requests to handler properties that the host assigns. The _connection
 * field holds the live connection only after registration succeeds. That field is cleared when the
 * connection closes or StopAsync runs, so StartAsync can be called again afterwards. After an
 * automatic reconnect the agent registers again, and UpdateStateAsync sends state only while
 * connected.
 */
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// SignalR presence and state channel used by remote production clients.
/// </summary>
public sealed class ProductionAgentService : IAsyncDisposable
{
	private readonly IOptionsMonitor<ConnectionConfig> _connectionConfig;
	private readonly IAuthTokenStore _authTokenStore;
	private readonly ILogger<ProductionAgentService> _logger;
	/// <summary>
	/// Holds the registered connection, or null when there is none.
	/// </summary>
	private HubConnection? _connection;

	public ProductionAgentService(IOptionsMonitor<ConnectionConfig> connectionConfig, IAuthTokenStore authTokenStore, ILogger<ProductionAgentService> logger)
	{
		_connectionConfig = connectionConfig;
		_authTokenStore = authTokenStore;
		_logger = logger;
	}

	/// <summary>
	/// Called when a client asks this agent to start production.
	/// </summary>
	public Func<string, Task>? StartProductionHandler { get; set; }

	/// <summary>
	/// Called when a client asks this agent to pause production.
	/// </summary>
	public Func<Task>? PauseProductionHandler { get; set; }

	/// <summary>
	/// Called when a client asks this agent to stop production.
	/// </summary>
	public Func<Task>? StopProductionHandler { get; set; }

	public async Task StartAsync(Version? serverApiVersion)
	{
		// An older or unknown server, for example version 1.9.5, leaves the agent off without an
		// error.
		if (serverApiVersion == null || serverApiVersion < new Version("1.10.0"))
		{
			return;
		}

		var config = _connectionConfig.CurrentValue.LCPServer;
		// A second call while a connection is active does nothing.
		if (!config.AllowRemoteControl || _connection != null)
		{
			return;
		}

		var address = config.Address.TrimEnd('/');
		// This is checked before connecting; the provider below reads the token again on each
		// connection attempt.
		if (string.IsNullOrWhiteSpace(await _authTokenStore.GetToken()))
		{
			throw new InvalidOperationException("Cannot start the production agent without an authenticated server token.");
		}

		var connection = new HubConnectionBuilder()
			.WithUrl($"{address}/production-agent", options =>
			{
				options.AccessTokenProvider = () => _authTokenStore.GetToken();
				// It uses the same SSL and proxy settings as the other workers built for this
				// address.
				options.HttpMessageHandlerFactory = _ => WorkerFactory.CreateHttpMessageHandler(address, config.Ssl, config.Proxy);
			})
			.WithAutomaticReconnect()
			.Build();

		// The string argument is passed through unchanged to StartProductionHandler.
		connection.On<string>("StartProduction", async token =>
		{
			if (StartProductionHandler == null)
			{
				// This throws when the host has not assigned a handler.
				throw new InvalidOperationException("Remote production is not available.");
			}

			await StartProductionHandler(token);
		});

		connection.On("PauseProduction", async () =>
		{
			if (PauseProductionHandler == null)
			{
				throw new InvalidOperationException("Remote production is not available.");
			}

			await PauseProductionHandler();
		});

		connection.On("StopProduction", async () =>
		{
			if (StopProductionHandler == null)
			{
				throw new InvalidOperationException("Remote production is not available.");
			}

			await StopProductionHandler();
		});

		connection.Reconnecting += error =>
		{
			_logger.LogWarning(error, "Production agent connection is reconnecting.");
			return Task.CompletedTask;
		};

		connection.Reconnected += connectionId =>
		{
			_logger.LogInformation("Production agent connection reconnected with connection id {ConnectionId}.", connectionId);
			// This registers again on the restored connection; a failure there is only logged.
			return RegisterAfterReconnectAsync(connection);
		};

		connection.Closed += error =>
		{
			if (error != null)
			{
				_logger.LogWarning(error, "Production agent connection closed.");
			}

			// Only the current connection is cleared, so an older connection closing late cannot
			// drop a newer one.
			if (ReferenceEquals(_connection, connection))
			{
				_connection = null;
			}

			return Task.CompletedTask;
		};

		try
		{
			await connection.StartAsync();
			await RegisterAsync(connection);
			// The field is set only after registration, so UpdateStateAsync never sends on an
			// unregistered connection.
			_connection = connection;
			_logger.LogInformation("Production agent registered.");
		}
		catch
		{
			// On a connect or registration failure, the connection is disposed and the error
			// rethrown; _connection stays null, so a later call can retry.
			await connection.DisposeAsync();
			throw;
		}
	}

	private async Task RegisterAfterReconnectAsync(HubConnection connection)
	{
		try
		{
			await RegisterAsync(connection);
			_logger.LogInformation("Production agent registered after reconnect.");
		}
		catch (Exception ex)
		{
			_logger.LogWarning(ex, "Production agent registration after reconnect failed.");
		}
	}

	private async Task RegisterAsync(HubConnection connection)
	{
		// The agent id is the machine name plus "_agent1", for example "PC01_agent1".
		var registration = new ProductionAgentRegistration($"{Environment.MachineName}_agent1", Environment.MachineName, null);

		var registered = await connection.InvokeAsync<bool>("RegisterAgent", registration);
		// A false reply from the hub counts as a failure.
		if (!registered)
		{
			throw new InvalidOperationException("The production agent could not be registered.");
		}
	}

	public async Task UpdateStateAsync(ProductionAgentState state)
	{
		// When the agent is not connected, the update is skipped silently, and the hub's reply is
		// not used.
		if (_connection?.State == HubConnectionState.Connected)
		{
			await _connection.InvokeAsync<bool>("UpdateState", state);
		}
	}

	public async Task StopAsync()
	{
		// The field is cleared before stopping, so other calls see no connection while shutdown
		// proceeds.
		var connection = _connection;
		_connection = null;

		if (connection != null)
		{
			await connection.StopAsync();
			await connection.DisposeAsync();
		}
	}

	public async ValueTask DisposeAsync()
	{
		await StopAsync();
	}
}
