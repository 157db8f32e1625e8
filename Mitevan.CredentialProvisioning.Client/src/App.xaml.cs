/*
 * WPF application bootstrap that builds layered JSON configuration, fills a dependency-injection
 * container and publishes an LCPAppInfo as the shared app info before startup runs. At startup a
 * single-instance guard decides the role: the first instance listens for arguments from later
 * launches, and a later launch forwards its own arguments and shuts down when the single-instance
 * behavior is enabled. Command-line arguments are parsed with System.CommandLine into produce,
 * capture or window-mode requests on the LCPAppInfo. On exit the latest production is cancelled,
 * the guard is disposed, external processes are stopped and the container is disposed.
 */
#nullable enable
using System.Windows;
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Library;
using Mitevan.CredentialProvisioning.Client.Services;
using Mitevan.SharedServices;
using Mitevan.WpfApp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.CommandLine;

namespace Mitevan.CredentialProvisioning.Client;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    private readonly IConfiguration _configuration;
    private readonly ServiceProvider _serviceProvider;
    /// <summary>
    /// Assigned only in Application_Startup, so it stays null if the app exits before startup,
    /// which is why Application_Exit disposes it with a null-conditional call.
    /// </summary>
    private SingleSoftwareInstance? _singleInstance;

    public App()
    {
        // Configuration must be built before ConfigureServices runs, because that method binds
        // option sections out of _configuration.
        var builder = new ConfigurationBuilder();

        // load the configuration in machine appdata folder (if present)
        var configDir = GetRootFolder(false);
        // GetRootFolder is called without create here, so the machine-wide folder is only read and
        // is never created by this app.
        if (Directory.Exists(configDir))
        {
            var fileProvider = new PhysicalFileProvider(configDir);
            // The machine file is added first, so the per-user file added next overrides any key
            // the two files both set.
            builder.AddJsonFile(fileProvider, "appsettings.config.json", optional: true, reloadOnChange: true);
        }

        // load the configuration in user appdata folder (if present)
        builder.SetBasePath(GetRootFolder(true, true))
            .AddJsonFile("appsettings.config.json", optional: true, reloadOnChange: true);

        _configuration = builder.Build();

        // Services
        var services = new ServiceCollection();
        ConfigureServices(services);
        // The field's declared type makes this register the built configuration as IConfiguration.
        services.AddSingleton(_configuration);
        _serviceProvider = services.BuildServiceProvider();

        // Set here rather than at startup because Application_Startup reads ApplicationCode from
        // this instance.
        MitevanAppInfo.Instance = new LCPAppInfo(_serviceProvider);
    }

    /// <summary>
    /// The application data folder, per user or per machine
    /// </summary>
    public static string GetRootFolder(bool perUser = true, bool create = false)
    {
        // The path is built in two levels, the "Mitevan" folder and then the client folder, each
        // created only when create is true, so a missing parent is created before its child.
        var root = Path.Combine(Environment.GetFolderPath(perUser
            ? Environment.SpecialFolder.ApplicationData
            : Environment.SpecialFolder.CommonApplicationData), "Mitevan");
        if (create && !Directory.Exists(root)) Directory.CreateDirectory(root);

        root = Path.Combine(root, "Credential Provisioning Client");
        if (create && !Directory.Exists(root)) Directory.CreateDirectory(root);

        return root;
    }

    private void ConfigureServices(IServiceCollection services)
    {
        // Logging
        services.AddLogging(configure => configure.AddLog4Net());

        // Services
        services.AddSingleton<IAuthTokenStore, AuthTokenStore>();
        services.AddTransient<Mitevan.CredentialProvisioning.API.JWTAuthHeaderHandler>();
        // Each writable option type is bound to its own named configuration section, such as
        // Connection or Devices.
        services.AddWritableOptions<ConnectionConfig>(_configuration.GetSection("Connection"));
        services.AddWritableOptions<DevicesConfig>(_configuration.GetSection("Devices"));
        services.AddWritableOptions<BehaviorsConfig>(_configuration.GetSection("Behaviors"));
        services.AddWritableOptions<CustomizationConfig>(_configuration.GetSection("Customization"));
        services.AddTransient<ApiFactory>();
        services.AddTransient<CredentialProvisioningServerService>();
        services.AddTransient<ClientWorkerFactory>();
        services.AddSingleton<ProductionAgentService>();
        services.AddTransient<LocalKeyStore>();
        services.AddTransient<ProductionFactory>();
        services.AddSingleton<ExtProcesses>();
    }

    private void Application_Startup(object sender, StartupEventArgs e)
    {
        var settingsSingleton = UserAppSettings.GetSingletonInstance(false);

        // Arguments are handed over synchronously, so the first instance answers once they are
        // handled and a capture's output goes back with the answer.
        _singleInstance = new SingleSoftwareInstance(MitevanAppInfo.Instance.ApplicationCode);
        // Only the first instance subscribes and listens, so forwarded arguments are always
        // handled by the instance that owns the main window.
        if (_singleInstance.IsFirstInstance)
        {
            _singleInstance.ArgumentsReceived += singleInstance_ArgumentsReceived;
            _singleInstance.ListenForArgumentsFromSuccessiveInstances();
        }

        if (!string.IsNullOrEmpty(settingsSingleton?.Language)) LangHelper.ChangeLanguage(settingsSingleton.Language);

        var behaviorsConfig = _serviceProvider.GetService<IOptions<BehaviorsConfig>>();
        // A launch runs normally when it is the first instance, when the behavior options cannot
        // be resolved, or when single-instance mode is off, so with that flag off every launch
        // opens its own window.
        if (_singleInstance.IsFirstInstance || behaviorsConfig == null || !behaviorsConfig.Value.IsSingleSoftwareInstance)
        {
            // Arguments are parsed before StartupUri is used, so StartMinimized and
            // StartFullscreen are already set when WPF loads the main window after this handler
            // returns.
            ParseArguments(e.Args);

            StartupUri = new Uri("pack://application:,,,/WpfApp;component/MainWindow.xaml");
        }
        else
        {
            // Intercept arguments and send them to first instance
            _singleInstance.PassArgumentsToFirstInstance(e.Args);
            // A later launch only forwards its arguments and exits without showing a window.
            Current.Shutdown();
        }

        // Starts Kiosk Devices Processes
        _serviceProvider.GetRequiredService<ExtProcesses>().Start();
    }

    /// <summary>
    /// Parse the arguments - support:
    /// produce --token 'key'
    /// produce --prodset 'productionset' --data 'var1=value1' 'var2=value2'
    /// capture --technology 'technology'
    /// --minimize / --fullscreen
    /// </summary>
    /// <param name="args">Program arguments</param>
    /// <param name="setOutput">Output return method</param>
    private void ParseArguments(string[] args, Action<string>? setOutput = null)
    {
        Option<string> tokenOption = new("--token") { Description = "Token to produce directly." };

        Option<string> prodSetOption = new("--prodset") { Description = "Production set." };
        Option<IEnumerable<string>> dataOption =
            new("--data", [])
            {
                Description = "Data to use on production.",
                AllowMultipleArgumentsPerToken = true
            };
        Command produceCommand = new("produce", "Produce credentials.")
        {
            tokenOption,
            prodSetOption,
            dataOption
        };

        Option<string> technologyOption = new("--technology") { Description = "The biometric technology to capture." };
        Command captureCommand = new("capture", "Capture biometric data.")
        {
            technologyOption
        };

        Option<bool?> minimizeOption = new("--minimize") { Description = "Start the application minimized." };
        Option<bool?> fullscreenOption = new("--fullscreen") { Description = "Start the application in fullscreen mode." };

        var rootCommand = new RootCommand("Mitevan Credential Provisioning Client")
        {
            produceCommand,
            captureCommand,
            minimizeOption,
            fullscreenOption
        };

        var parseResult = rootCommand.Parse(args);

        // Only the command that was actually matched is acted on, and the window flags are read
        // only when no subcommand was given.
        if (parseResult.CommandResult.Command == produceCommand)
        {
            var token = parseResult.GetValue(tokenOption);
            var productionSet = parseResult.GetValue(prodSetOption);
            var data = parseResult.GetValue(dataOption);

            if (MitevanAppInfo.Instance is LCPAppInfo lcpAppInfo)
            {
                // A token takes precedence, and --prodset is ignored whenever a non-empty token is
                // present.
                if (!string.IsNullOrEmpty(token))
                {
                    if (token.Contains("//"))
                    {
                        token = token.Split("//", 2, StringSplitOptions.RemoveEmptyEntries)[1];
                    }
                    token = token.Trim(' ', '/');
                    lcpAppInfo.ExternalTokenProduction(token);
                }
                else if (!string.IsNullOrEmpty(productionSet))
                {
                    ProductionTrigger productionTrigger = new ProductionTrigger
                    {
                        ProductionSetCriteria = productionSet
                    };

                    if (data != null)
                    {
                        var dictionary = new Dictionary<string, object>();

                        foreach (var variable in data)
                        {
                            // Splitting with a limit of two keeps later equals signs in the value,
                            // so "var1=a=b" stores key "var1" with value "a=b"; entries without
                            // "=" are skipped and a repeated key keeps its last value.
                            var splittedVariable = variable.Split("=", 2, StringSplitOptions.None);
                            if (splittedVariable.Length == 2)
                                dictionary[splittedVariable[0]] = splittedVariable[1];
                        }

                        // All --data pairs are sent as one credential record.
                        productionTrigger.Credentials = new IDictionary<string, object>[] { dictionary };
                    }

                    lcpAppInfo.ExternalProduction(productionTrigger);
                }
            }
        }
        else if (parseResult.CommandResult.Command == captureCommand)
        {
            var technology = parseResult.GetValue(technologyOption);

            if (MitevanAppInfo.Instance is LCPAppInfo lcpAppInfo && !string.IsNullOrEmpty(technology))
            {
                // Wait blocks until the capture completes, so the base64 output has reached
                // setOutput before the arguments handler returns its answer.
                lcpAppInfo.ExternalCapture(technology, data =>
                {
                    if (setOutput != null && data != null) setOutput(Convert.ToBase64String(data));
                }).Wait();
            }
        }
        else
        {
            // Both options are nullable, so an absent flag reads as null and GetValueOrDefault
            // treats it as false.
            var minimize = parseResult.GetValue(minimizeOption);
            var fullscreen = parseResult.GetValue(fullscreenOption);

            HandleMinimize(minimize);
            HandleFullscreen(fullscreen);
        }
    }

    private void HandleMinimize(bool? minimize)
    {
        // The flag is only ever set to true here, never cleared, so a request without --minimize
        // leaves an earlier setting in place.
        if (minimize.GetValueOrDefault())
        {
            if (MitevanAppInfo.Instance is LCPAppInfo lcpAppInfo)
            {
                lcpAppInfo.StartMinimized = true;
            }
        }
    }

    private void HandleFullscreen(bool? fullscreen)
    {
        // As with minimize, fullscreen is only switched on and never switched back off by this
        // method.
        if (fullscreen.GetValueOrDefault())
        {
            if (MitevanAppInfo.Instance is LCPAppInfo lcpAppInfo)
            {
                lcpAppInfo.StartFullscreen = true;
            }
        }
    }

    private void singleInstance_ArgumentsReceived(object? sender, ArgumentsReceivedEventArgs e)
    {
        if (e.Args != null)
        {
            // The callback stores the capture output on the event arguments, which is how it
            // travels back to the launch that forwarded the arguments.
            ParseArguments(e.Args, (output) => { e.Output = output; });
        }
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
        // Only the most recent production context is cancelled, and only when its token has not
        // already been cancelled.
        if (ProductionFactory.LatestProductionContext != null &&
            !ProductionFactory.LatestProductionContext.Cancel.ProductionToken.IsCancellationRequested)
        {
            ProductionFactory.LatestProductionContext.Cancel.ProductionToken.Cancel();
        }

        _singleInstance?.Dispose();

        // Stops Kiosk Devices Processes
        _serviceProvider.GetRequiredService<ExtProcesses>().Stop();

        // Shutdown Services
        _serviceProvider.DisposeAsync();
    }
}
