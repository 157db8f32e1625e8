/*
 * Supplies the WPF host with this client's name, title, logo and settings dialog, and wires the
 * main window: menu items, tray and close behaviour, and the hooks through which outside callers
 * start a production or a biometric capture. Production and capture requests that arrive before
 * MarkUIHasLoaded, or before InitializeMainWindow has attached its handlers, are parked in a
 * single deferred action and replayed when MarkUIHasLoaded runs. Machine-wide registry values can
 * override the title and mark the configuration as shared. The settings dialog and the capture
 * handler get their configuration from the service provider given to the constructor.
 */
using CommunityToolkit.Mvvm.Input;

using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Client.Controls;
using Mitevan.CredentialProvisioning.Client.Controls.Domain;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Services;
using Mitevan.CredentialProvisioning.Encoding.Client;
using Mitevan.CredentialProvisioning.Worker.API;
using Mitevan.SharedServices;
using Mitevan.WpfApp;
using Mitevan.WpfApp.Domain;

using log4net;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Win32;

using System.Reflection;
using System.Windows;

namespace Mitevan.CredentialProvisioning.Client
{
    public class LCPAppInfo : MitevanWinAppInfo
    {
        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// The product-code list is set once per process on the shared MaintenancePlan, before any
        /// instance exists.
        /// </summary>
        static LCPAppInfo()
        {
            MaintenancePlan.AllowedProductCodes = new string[] { "29907", "29909" };
        }

        /// <summary>
        /// A non-empty ApplicationTitle registry value replaces the default title and also drops
        /// the embedded logo, so a custom-titled install shows no image.
        /// </summary>
        public LCPAppInfo(ServiceProvider services)
        {
            _services = services;
            ApplicationName = "Credential Provisioning Client";
            string? customTitle = GetCustomApplicationTitle();
            ApplicationTitle = string.IsNullOrEmpty(customTitle)
                ? "Mitevan Credential Provisioning Client"
                : customTitle;
            ApplicationCode = "lcp/client-windows";
            ApplicationUrl = "https://mitevan.com/credential-provisioning/";
            ApplicationLogo = string.IsNullOrEmpty(customTitle)
                ? WpfApp.App.EmbededResourceUri(Assembly.GetExecutingAssembly(), "/images/mitevan_card.png")
                : null;

            // Each invocation builds a fresh modal dialog; GetService returns null for any
            // writable option type that was not registered, and the view model receives that null.
            SettingsCommand = new RelayCommand(() =>
            {
                var window = new SettingsWindow()
                {
                    DataContext = new SettingsWindowViewModel(
                        connection: _services.GetService<IWritableOptions<ConnectionConfig>>(),
                        devices: _services.GetService<IWritableOptions<DevicesConfig>>(),
                        behaviors: _services.GetService<IWritableOptions<BehaviorsConfig>>(),
                        customization: _services.GetService<IWritableOptions<CustomizationConfig>>()),
                };
                window.ShowDialog();
            });

            // A positive SharedConfiguration registry value forces PerUserInstallation to false;
            // otherwise it is left null.
            PerUserInstallation = IsSharedConfiguration()
                ? false
                : null;
        }

        public bool StartMinimized { get; internal set; }
        public bool StartFullscreen { get; internal set; }

        /// <summary>
        /// Registry.GetValue returns the default 0 when the key exists but the value does not, and
        /// null when the key itself is missing. Only an Int32 above zero counts as shared, so 1
        /// gives true while 0, a negative number or a string gives false. Any registry exception is
        /// swallowed and yields false.
        /// </summary>
        private bool IsSharedConfiguration()
        {
            bool shared = false;
            try
            {
                object? val = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Mitevan\Mitevan Credential Provisioning Client", "SharedConfiguration", 0);
                if (val != null && val is Int32 flags)
                {
                    shared = flags > 0;
                }
            }
            catch
            {
            }
            return shared;
        }

        /// <summary>
        /// Returns the registry string as is, even when it is empty; a non-string value, a missing
        /// key or a read error gives null.
        /// </summary>
        private string? GetCustomApplicationTitle()
        {
            string? title = null;
            try
            {
                object? val = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Mitevan\Mitevan Credential Provisioning Client", "ApplicationTitle", null);
                if (val != null)
                {
                    string? strVal = val as string;
                    if (strVal != null)
                    {
                        title = strVal;
                    }
                }
            }
            catch { }
            return title;
        }

        private readonly ServiceProvider _services;

        /// <summary>
        /// Holds at most one request that arrived too early; a later early request replaces the
        /// earlier one.
        /// </summary>
        private Action? _delayedAction = null;
        private bool _isUILoaded = false;
        /// <summary>
        /// Called once the UI can take requests. A parked request wins over the configured
        /// auto-start: when one exists it runs and the configured token is not used. Otherwise
        /// AutoStartProductionToken is sent, or the connect-only marker when that is empty and
        /// AutoConnectToServer is true; when neither applies, ExternalTokenProduction drops the
        /// null token.
        /// </summary>
        public void MarkUIHasLoaded()
        {
            _isUILoaded = true;
            if (_delayedAction != null)
            {
                _delayedAction();
                // Cleared after running so the same request is not replayed by a later call.
                _delayedAction = null;
            }
            else
            {
                IOptions<BehaviorsConfig>? behaviorOpt = _services.GetService<IOptions<BehaviorsConfig>>();

                string? autoStart = behaviorOpt?.Value.AutoStartProductionToken;
                if (string.IsNullOrEmpty(autoStart) && behaviorOpt?.Value.AutoConnectToServer == true)
                {
                    autoStart = TOKEN_CONNECT_ONLY;
                }
                ExternalTokenProduction(autoStart);
            }
        }

        /// <summary>
        /// Sent as the production token when AutoConnectToServer is set without an auto-start
        /// token.
        /// </summary>
        public const string TOKEN_CONNECT_ONLY = "@@CONNECT-ONLY@@";

        public EventHandler<ProductionTrigger>? ExternalProductionTriggered;
        public AsyncEventHandler<CaptureEventArgs>? ExternalCaptureTriggered;

        public void ExternalTokenProduction(string? token)
        {
            if (string.IsNullOrEmpty(token))
                return;
            ExternalProduction(new ProductionTrigger() { Token = token });
        }

        /// <summary>
        /// Raises the event only when the UI is loaded and a handler is attached; if either is
        /// missing, the trigger is parked and replayed by the next MarkUIHasLoaded call, not by the
        /// handler being attached later.
        /// </summary>
        public void ExternalProduction(ProductionTrigger trigger)
        {
            if (_isUILoaded && ExternalProductionTriggered != null)
            {
                ExternalProductionTriggered(this, trigger);
            }
            else
            {
                _delayedAction = () => ExternalProduction(trigger);
            }
        }

        /// <summary>
        /// An empty technology returns at once. When ready, the handlers fill
        /// CaptureEventArgs.Data, and onComplete is called only with non-null data, so a failed
        /// capture calls nothing back. Otherwise the call is parked; the parked lambda becomes an
        /// async void delegate, so MarkUIHasLoaded does not wait for the capture to finish.
        /// </summary>
        public async Task ExternalCapture(string technology, Action<byte[]?>? onComplete)
        {
            if (string.IsNullOrEmpty(technology))
                return;
            log.Info($"External Capture on technology `{technology}`...");
            if (_isUILoaded && ExternalCaptureTriggered != null)
            {
                CaptureEventArgs e = new CaptureEventArgs(technology);
                await ExternalCaptureTriggered.InvokeAsync(this, e);
                if (e.Data != null && onComplete != null)
                {
                    onComplete(e.Data);
                }
            }
            else
            {
                _delayedAction = async () => await ExternalCapture(technology, onComplete);
            }
        }

        /// <summary>
        /// Menu order matters: Home is added first and Produce second, which is why ProduceCommand
        /// sets SelectedIndex to 1; the key-store page, when enabled, comes third.
        /// </summary>
        public override void InitializeMainWindow(MainWindowViewModel model)
        {
            var customizationConfig = _services.GetService<IWritableOptions<CustomizationConfig>>();
            if (customizationConfig != null)
            {
                CheckPlan = !customizationConfig.Value.HideMaintenancePlanAdvertising;
            }

            var produceModel = new ProduceControlViewModel(model.SnackbarMessageQueue, _services);

            // Shared by the home page and external triggers; a null trigger only switches to the
            // Produce page.
            AsyncRelayCommand<ProductionTrigger?> ProduceCommand = new(async (trigger) =>
            {
                model.SelectedIndex = 1;
                if (trigger != null) await produceModel.AutoStartProduction(trigger);
            });

            var keyStoreModel = new LocalKeyStoreControlViewModel(model.SnackbarMessageQueue, _services);

            // The command is queued on the UI dispatcher rather than run on the raising thread,
            // and BeginInvoke means the raiser does not wait for production.
            ExternalProductionTriggered += (sender, trigger) => Application.Current.Dispatcher.BeginInvoke(() => ProduceCommand.ExecuteAsync(trigger));
            // Each capture creates and connects its own biometric worker from the configured
            // address and disconnects it afterwards. A capture exception leaves Data null, so
            // ExternalCapture skips onComplete; the disconnect still runs because the exception is
            // caught first. Nothing happens when connection options are missing or the factory
            // returns a non-biometric worker.
            ExternalCaptureTriggered += async (sender, e) =>
            {
                var connectionOptions = _services.GetService<IWritableOptions<ConnectionConfig>>();
                if (connectionOptions != null)
                {
                    var workerFactory = _services.GetRequiredService<ClientWorkerFactory>();
                    var worker = await workerFactory.CreateWorker(connectionOptions.Value.Workers.Biometric, new() { Type = "Biometric" });
                    if (worker is BiometricWorker bioWorker) 
                    { 
                        await bioWorker.Connect();
                        try
                        {
                            e.Data = await ((IBiometricWorkerAPI)bioWorker.API).Capture(e.Technology);
                        }
                        catch(Exception)
                        {
                            e.Data = null;
                        }
                        await bioWorker.Disconnect();
                    }
                }
            };

            var behaviorsOptions = _services.GetService<IWritableOptions<BehaviorsConfig>>();
            // ShowNotifyIcon follows MinimizeToTray and is false when behaviour options are
            // missing.
            model.MenuItems.Add(new NavItem(Properties.Resources.MenuHome, typeof(HomeControl), "House", new HomeControlViewModel(model.SnackbarMessageQueue)
            {
                ShowNotifyIcon = behaviorsOptions?.Value?.MinimizeToTray ?? false,
                ProduceCommand = ProduceCommand,
                ToggleViewCommand = new RelayCommand(() => ToggleViewInTaskbar()),
            }));
            model.MenuItems.Add(new NavItem(Properties.Resources.MenuProduce, typeof(ProduceControl), "CardPlus", produceModel));
            if (behaviorsOptions?.Value != null)
            {
                if (behaviorsOptions.Value.EnableLocalKeyStore)
                {
                    model.MenuItems.Add(new NavItem(Properties.Resources.MenuKeyStore, typeof(LocalKeyStoreControl), "ShieldKeyOutline", keyStoreModel));
                }

                // In tray mode, minimizing the window by any means also removes it from the
                // taskbar.
                if (Application.Current.MainWindow != null && behaviorsOptions.Value.MinimizeToTray)
                {
                    Application.Current.MainWindow.StateChanged += (sender, e) =>
                    {
                        if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                        {
                            ToggleViewInTaskbar(display: false);
                        }
                    };
                    if (behaviorsOptions.Value.CloseAsMinimize)
                    {
                        Application.Current.MainWindow.Closing += (sender, e) =>
                        {
                            // Only an active window's close is turned into a hide, so closing
                            // from elsewhere still exits.
                            if (Application.Current.MainWindow.IsActive)
                            {
                                e.Cancel = true;
                                ToggleViewInTaskbar(display: false);
                            }
                        };
                    }
                }
            }

            if (Application.Current.MainWindow != null && StartMinimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }
            // Toggles only when not already fullscreen, since the call switches the state either
            // way.
            if (produceModel != null && StartFullscreen && !produceModel.IsFullscreen)
            {
                produceModel?.ToggleFullscreen();
            }
        }

        /// <summary>
        /// Acts on the first window in the application's window list, not necessarily the one that
        /// raised the request.
        /// </summary>
        private void ToggleViewInTaskbar(bool? display = null)
        {
            ToggleViewInTaskbar(Application.Current.Windows[0], display);
        }

        /// <summary>
        /// With no explicit display value, the current taskbar visibility is inverted: a window
        /// shown in the taskbar is minimized and hidden, and a hidden one is restored.
        /// </summary>
        private void ToggleViewInTaskbar(Window window, bool? display = null)
        {
            if (!display.HasValue)
            {
                display = !window.ShowInTaskbar;
            }

            if (display.GetValueOrDefault())
            {
                window.WindowState = WindowState.Normal;
                window.ShowInTaskbar = true;
                window.Focus();
                window.Activate();
                // Switching Topmost on and straight off brings the window in front of the others
                // without leaving it pinned above them.
                window.Topmost = true;
                window.Topmost = false;
            }
            else
            {
                window.WindowState = WindowState.Minimized;
                window.ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Lists the third-party libraries and their licences in the About dialog, with the
        /// source-code licence section hidden.
        /// </summary>
        public override void InitializeAboutWindow(AboutWindowViewModel model)
        {
            model.ShowSourceCodeLicense = false;
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "Microsoft.AspNetCore",
                "MIT",
                "ASP.NET Core SDK",
                "https://github.com/dotnet/aspnetcore"));
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "Refit",
                "MIT",
                "REST Client Library",
                "https://github.com/reactiveui/refit"));
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "Hardcodet.NotifyIcon.Wpf",
                "MIT",
                "Notify Icon library",
                "https://github.com/hardcodet/wpf-notifyicon"));
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "LibLogicalAccess",
                "LGPL",
                "RFID/NFC Library",
                "https://liblogicalaccess.com"));
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "zlib",
                "zlib",
                "compression library",
                "https://zlib.net/"));
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "openssl",
                "OpenSSL and SSLeay",
                "cryptographic library",
                "https://www.openssl.org/"));
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "boost",
                "Boost Software",
                "cross-platform C++ library",
                "https://www.boost.org/"));
            model.Libraries.Add(new AboutWindowViewModel.Library(
                "nlohmann/json",
                "MIT",
                "JSON library",
                "https://github.com/nlohmann/json"));
        }
    }
}
