using Mitevan.CredentialProvisioning.CardAutomate;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Properties;
using Mitevan.CredentialProvisioning.Worker.API;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// Factory used to create production processes.
/// </summary>
public class ProductionFactory
{
	protected readonly ClientWorkerFactory _workerFactory;
	protected readonly IOptionsMonitor<BehaviorsConfig> _behaviorsConfig;
	protected readonly IOptionsMonitor<ConnectionConfig> _connectionConfig;
	protected readonly IOptionsMonitor<DevicesConfig> _devicesConfig;
	protected readonly IOptionsMonitor<CustomizationConfig> _customizationConfig;
	protected readonly LocalKeyStore _localKeyStore;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="workerFactory">The worker factory</param>
	/// <param name="behaviorsConfig">The behaviors configuration</param>
	/// <param name="connectionConfig">The connection configuration</param>
	/// <param name="devicesConfig">The devices configuration</param>
	/// <param name="customizationConfig">The customization configuration</param>
	public ProductionFactory(ClientWorkerFactory workerFactory, IOptionsMonitor<BehaviorsConfig> behaviorsConfig,
		IOptionsMonitor<ConnectionConfig> connectionConfig, IOptionsMonitor<DevicesConfig> devicesConfig, IOptionsMonitor<CustomizationConfig> customizationConfig, LocalKeyStore localKeyStore)
	{
		_workerFactory = workerFactory;
		_behaviorsConfig = behaviorsConfig;
		_connectionConfig = connectionConfig;
		_devicesConfig = devicesConfig;
		_customizationConfig = customizationConfig;
		_localKeyStore = localKeyStore;
	}

	/// <summary>
	/// Create a production process.
	/// </summary>
	public ProductionProcess CreateProductionProcess(CredentialProvisioningServerService server)
	{
		return new ProductionProcess(server, _workerFactory, _connectionConfig.CurrentValue, _behaviorsConfig.CurrentValue, _devicesConfig.CurrentValue, _customizationConfig.CurrentValue, _localKeyStore);
	}

	/// <summary>
	/// Create a context for production.
	/// </summary>
	/// <param name="token">The authentication token</param>
	/// <returns>The production context</returns>
	public ProductionContext CreateProductionContext(string token)
	{
		var context = new ProductionContext(token);

		var devices = _devicesConfig.CurrentValue;

		// Create Card automation
		if (!string.IsNullOrEmpty(devices.Automate.Automate))
		{
			// Throws when the configured automate name has no factory, or its factory returns
			// null. An empty name means production runs without an automate.
			var automate = CardAutomateFactory.Get(devices.Automate.Automate)?.Create(devices.Printer.PrinterName);
			if (automate == null)
			{
				throw new Exception("The Card Automate cannot be created.");
			}

			context.Automate = automate;
		}

		// Each call replaces the static latest context, even if an earlier context is still in
		// use.
		LatestProductionContext = context;
		return context;
	}

	/// <summary>
	/// Get the latest production context.
	/// </summary>
	public static ProductionContext? LatestProductionContext { get; private set; }
}
