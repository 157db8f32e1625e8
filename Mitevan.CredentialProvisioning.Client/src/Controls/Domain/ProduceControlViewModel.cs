/*
 * Drives the production screen. It authenticates against the LCP server, builds a production
 * process, and turns the process's events and callbacks into bindable properties and commands.
 * Connect runs OnConnected, which wires the process and loads the production sets. Play,
 * AutoStartProduction and the remote agent handlers all start a run through
 * StartProductionWithToken, which creates the production context. When a callback needs an answer
 * from the user, it raises a Show flag and blocks a pool thread on the shared ManualResetEvent
 * until the matching command sets it. The context field is the shared state: it is non-null only
 * while a run is active. Each state change is also pushed to the production agent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CommandLine;
using System.Dynamic;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Properties;
using Mitevan.CredentialProvisioning.Client.Services;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using Mitevan.SharedServices;
using Mitevan.WpfApp;
using log4net;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using LogManager = log4net.LogManager;

namespace Mitevan.CredentialProvisioning.Client.Controls.Domain;

public class ProduceControlViewModel : ObservableObject
{
    /// <summary>
    /// The logger is keyed on the declaring type, which is resolved by reflection when the class is
    /// first used.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    private CredentialProvisioningServerService _server;
    /// <summary>
    /// OnConnected creates a new _process on each connection. _productionContext is non-null only
    /// between a start and a stop or completion, and Play, Pause, Previous and Next test it to
    /// decide whether a run exists.
    /// </summary>
    private ProductionFactory _productionFactory;
    private ProductionProcess _process;
    private ProductionContext _productionContext;

    /// <summary>
    /// A single event serves every kind of prompt, so only one prompt can be waited on at a time.
    /// The answer commands call Set, and the waiting task calls Reset once it wakes.
    /// ProductionStarted resets it, and ProductionStopped sets it to release any task still
    /// waiting.
    /// </summary>
    private ManualResetEvent _userInteractionResetEvent;

    private string _messageHeadline = string.Empty;
    private string _messageSubline = string.Empty;
    /// <summary>
    /// These defaults are the same values that the None notification restores in
    /// SetNotificationVisual.
    /// </summary>
    private ColorZoneMode _messageBadgeColorZone = ColorZoneMode.Custom;
    private PackIconKind _messageBadgeIcon = PackIconKind.Abc;

    private ISnackbarMessageQueue _snackbarMessageQueue;
    private IOptionsMonitor<BehaviorsConfig> _behaviorsConfig;
    private IOptionsMonitor<ConnectionConfig> _connectionConfig;
    private IOptionsMonitor<CustomizationConfig> _customizationConfig;
    private ProductionAgentService _productionAgent;

    /// <summary>
    /// This becomes true once at least one certificate has matched the filter, so later connections
    /// in the same session skip the PIN pass.
    /// </summary>
    private bool _certPinHackDone;
    /// <summary>
    /// This is true only when ProductionStarted restored a minimized main window. ProductionStopped
    /// then minimizes the window again and clears the flag.
    /// </summary>
    private bool _hideAtStop;
    /// <summary>
    /// These hold the window settings from before fullscreen. A null value means nothing is saved,
    /// and ToggleFullscreen uses that to capture the settings only once per fullscreen session.
    /// </summary>
    private WindowStyle? _previousWindowStyle;
    private ResizeMode? _previousResizeMode;
    private WindowState? _previousWindowState;
    private bool? _previousTopmost;

    private bool _isConnected;
    private bool _isRunning;
    private bool _isFullscreen;
    private bool _isMute;
    private bool _showCredentialData;
    private bool _showProductionSuccess;
    private bool _showProductionError;
    private int _productionProgress;
    private string _productionToken;
    private FragmentDescription _selectedFragment;
    private bool _showFragmentsSelection;
    private CredentialFragmentTemplateBase _selectedFragmentTemplate;
    private bool _showFragmentTemplateSelection;
    private OnFragmentFailure _onFragmentFailureAction;
    private bool _showAskOnFragmentFailure;
    private OnCredentialFailure _onCredentialFailureAction;
    private Brush _backgroundBrush;

    private bool _showAskOnCredentialFailure;
    private bool _allowProductionSetFailure;
    private bool _allowFieldsInput;
    private string? _userBooleanQuestion;
    private bool _userBooleanAnswer;

    /// <summary>
    /// All dependencies are resolved eagerly from the provider, so the constructor throws if any
    /// service is missing. The constructor also binds every command and restores the persisted mute
    /// state.
    /// </summary>
    public ProduceControlViewModel(ISnackbarMessageQueue snackbarMessageQueue, ServiceProvider services)
    {
        ProductionSets          = new ObservableCollection<ProductionSet>();
        ProductionLogs          = new ObservableCollection<ProductionLog>();
        FragmentsSelection      = new ObservableCollection<FragmentDescription>();
        FragmentTemplateSelection = new ObservableCollection<CredentialFragmentTemplateBase>();
        Data                    = new ObservableCollection<KeyValuePair<string, object>>();
        _productionFactory      = services.GetRequiredService<ProductionFactory>();
        _server                 = services.GetRequiredService<CredentialProvisioningServerService>();
        _connectionConfig       = services.GetRequiredService<IOptionsMonitor<ConnectionConfig>>();
        _behaviorsConfig        = services.GetRequiredService<IOptionsMonitor<BehaviorsConfig>>();
        _customizationConfig    = services.GetRequiredService<IOptionsMonitor<CustomizationConfig>>();
        _productionAgent        = services.GetRequiredService<ProductionAgentService>();
        // The agent may call these handlers on any thread. InvokeOnUi marshals them to the
        // dispatcher and returns a task that completes when the async action finishes.
        _productionAgent.StartProductionHandler = token => InvokeOnUi(() => RemoteStartProduction(token));
        _productionAgent.PauseProductionHandler = () => InvokeOnUi(RemotePauseProduction);
        _productionAgent.StopProductionHandler  = () => InvokeOnUi(RemoteStopProduction);
        _snackbarMessageQueue   = snackbarMessageQueue;
        // The event is created unsignaled, so the first WaitOne blocks until a command or a stop
        // sets it.
        _userInteractionResetEvent = new ManualResetEvent(false);

        ConnectCommand = new AsyncRelayCommand(Connect);
        DisconnectCommand = new AsyncRelayCommand(Disconnect);
        // With a parameter, Play stops the current run and starts a new one for that production
        // set, given either as a Guid or as text that Guid.Parse accepts. Any other text throws,
        // and the error is reported through EnqueueError.
        PlayCommand = new AsyncRelayCommand<object?>(async (parameter) =>
        {
            try
            {
                if (parameter != null)
                {
                    StopProduction();
                    
                    Guid prodsetId = parameter is Guid guid ? guid : Guid.Parse(parameter.ToString());
                    await CreateTokenAndStartProduction(prodsetId);
                    return;
                }
                // Without a parameter, Play resumes a paused context. An active context that is
                // not paused is left unchanged. With no context, Play starts a run from the token
                // typed into ProductionToken, if one was entered.
                if (_productionContext != null)
                {
                    var paused = await _productionContext.Pause.IsPaused();
                    if (paused)
                    {
                        await _productionContext.Pause.ResumeAsync();
                        await UpdateProductionAgentStateAsync(ProductionAgentStateKind.Running);
                    }
                }
                else if (!string.IsNullOrEmpty(this.ProductionToken))
                {
                    await StartProductionWithToken(this.ProductionToken);
                }
            }
            catch (Exception ex)
            {
                EnqueueError(ex);
            }
        });
        PauseCommand = new AsyncRelayCommand(PauseProduction);
        PreviousCommand = new AsyncRelayCommand(MovePreviousCredential);
        StopCommand = new RelayCommand(StopProduction);
        NextCommand = new AsyncRelayCommand(MoveNextCredential);
        ToggleFullscreenCommand = new RelayCommand(ToggleFullscreen);
        ToggleMuteCommand = new RelayCommand(ToggleMute);

        ToggleCredentialDataCommand = new RelayCommand(ToggleCredentialData);

        // Every answer command stores its result in a property before calling Set, because the
        // waiting task reads that property only after it wakes.
        SelectFragmentCommand = new RelayCommand<FragmentDescription>((FragmentDescription parameter) =>
        {
            SelectedFragment = parameter;
            ShowFragmentsSelection = false;
            _userInteractionResetEvent.Set();
        });
        // Cancel clears SelectedFragment, so the waiting SelectFragment task returns null.
        CancelFragmentSelectionCommand = new RelayCommand(() =>
        {
            SelectedFragment = null;
            ShowFragmentsSelection = false;
            _userInteractionResetEvent.Set();
        });

        // Turning off AllowFieldsInput also raises ShowProgressBar, so the progress bar can
        // reappear while the inputs are consumed.
        CompleteFieldsInputCommand = new RelayCommand(() =>
        {
            this.AllowFieldsInput = false;
            _userInteractionResetEvent.Set();
        });

        // A null parameter keeps the previously stored action, but the waiter is still released
        // and returns that action.
        OnFragmentFailureCommand = new RelayCommand<string>((string? parameter) =>
        {
            if (parameter != null)
                OnFragmentFailureAction = Enum.Parse<OnFragmentFailure>(parameter);
            ShowAskOnFragmentFailure = false;
            _userInteractionResetEvent.Set();
        });

        OnCredentialFailureCommand = new RelayCommand<string>((string? parameter) =>
        {
            if (parameter != null)
                OnCredentialFailureAction = Enum.Parse<OnCredentialFailure>(parameter);
            ShowAskOnCredentialFailure = false;
            _userInteractionResetEvent.Set();
        });

        // Clearing the question hides the prompt. The answer is stored before Set so that
        // ConfirmCredentialCreation reads the new value.
        UserBooleanAnswerCommand = new RelayCommand<bool>((answer) =>
        {
            this.UserBooleanAnswer   = answer;
            this.UserBooleanQuestion = null;
            _userInteractionResetEvent.Set();
        });

        // With false, the selection is cleared and the waiter returns a null Id. With true, the
        // waiter returns whatever template the view bound to SelectedFragmentTemplate.
        SelectFragmentTemplateCommand = new RelayCommand<bool>((parameter) =>
        {
            if (parameter == false)
                SelectedFragmentTemplate = null;
            ShowFragmentTemplateSelection = false;
            _userInteractionResetEvent.Set();
        });

        // The clear is dispatched to the UI thread because the collection is bound to the view.
        CleanJournalCommand = new RelayCommand(() =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProductionLogs.Clear();
            });
        });

        // The mute flag comes from the persisted user settings, and ToggleMute writes it back.
        var settings = LCPUserAppSettings.GetSingletonInstance();
        IsMute = settings.IsMuted;
    }


    /// <summary>
    /// The context is cleared first so that a later Stop finds nothing to cancel. The agent update
    /// and the production set refresh are fire-and-forget. Only the agent update catches and logs
    /// its own failures.
    /// </summary>
    private void process_Completed(object? sender, ProvisioningState e)
    {
        _productionContext = null;
        ProductionStopped();
        _ = UpdateProductionAgentStateAsync(ProductionAgentStateKind.Idle);
        _ = RefreshProductionSets();
    }


    /// <summary>
    /// Maps a notification type to a badge color zone, an icon, a background color and a sound,
    /// each sound played only when not muted. When snackbars are disabled, the important variants
    /// delay the returned task by 2 or 4 seconds, which holds back any caller that awaits this
    /// handler.
    /// </summary>
    private async Task _process_VisualNotificationTriggered(object? sender, VisualNotificationType e)
    {
        switch (e)
        {
            case VisualNotificationType.ImportantSuccess:
                SetNotificationVisual(ColorZoneMode.PrimaryMid, PackIconKind.CheckBoldOutline,
                    _customizationConfig.CurrentValue.BackgroundColorOnSuccess);
                if (!IsMute)
                    Console.Beep(1600, 400);
                if (_behaviorsConfig.CurrentValue.DisableSnackbarNotifications)
                    await Task.Delay(TimeSpan.FromSeconds(2));
                break;

            case VisualNotificationType.Success:
                SetNotificationVisual(ColorZoneMode.PrimaryMid, PackIconKind.CheckBoldOutline,
                    _customizationConfig.CurrentValue.BackgroundColorOnSuccess);
                if (!IsMute)
                    SystemSounds.Asterisk.Play();
                break;

            case VisualNotificationType.ImportantFailure:
                SetNotificationVisual(ColorZoneMode.SecondaryMid, PackIconKind.AlertOutline,
                    _customizationConfig.CurrentValue.BackgroundColorOnFailure);
                if (!IsMute)
                    Console.Beep(300, 1200);
                if (_behaviorsConfig.CurrentValue.DisableSnackbarNotifications)
                    await Task.Delay(TimeSpan.FromSeconds(4));
                break;

            case VisualNotificationType.Failure:
                SetNotificationVisual(ColorZoneMode.SecondaryMid, PackIconKind.AlertOutline,
                    _customizationConfig.CurrentValue.BackgroundColorOnFailure);
                if (!IsMute)
                    SystemSounds.Exclamation.Play();
                break;

            // None resets the badge to its default icon and zone and removes the background brush.
            case VisualNotificationType.None:
                SetNotificationVisual(ColorZoneMode.Custom, PackIconKind.Abc,
                    null);
                break;
        }
    }

    /// <summary>
    /// A null color gives a null brush, so the view falls back to its own background.
    /// </summary>
    private void SetNotificationVisual(ColorZoneMode colorZone, PackIconKind icon, Color? backgroundColor)
    {
        BackgroundBrush = backgroundColor is not null ? new SolidColorBrush(backgroundColor.Value) : null;
        MessageBadgeColorZone = colorZone;
        MessageBadgeIcon = icon;
    }

    /// <summary>
    /// For a ClientWorkerCredential, DisplayData is shown instead of Data. The data is captured
    /// before dispatching, and BeginInvoke queues the refresh without blocking the process thread.
    /// A null credential or null data just clears the grid.
    /// </summary>
    private void process_CredentialDataUpdated(object? sender, WorkerCredentialBase? cred)
    {
        ExpandoObject? data;
        if (cred is ClientWorkerCredential clientCred)
            data = clientCred.DisplayData;
        else
            data = cred?.Data;
        
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            Data.Clear();
            if (data != null)
            {
                foreach (var item in data)
                {
                    Data.Add(item);
                }
            }
        });
    }

    /// <summary>
    /// The password comes from configuration. If it is empty, an authentication dialog asks for it,
    /// with two-factor enabled by default. The order is: preload the certificate, recreate the API,
    /// authenticate, then set IsConnected and run OnConnected. Any exception is reported rather
    /// than thrown, so IsConnected stays false when Authenticate fails.
    /// </summary>
    public async Task Connect()
    {
        try
        {
            var connectionConfig   = _connectionConfig.CurrentValue;

            var username = connectionConfig.LCPServer.Username;
            var password = connectionConfig.LCPServer.Password;
            string mfatoken = null;
            if (string.IsNullOrEmpty(password))
            {
                AuthenticationWindow authWindow = new AuthenticationWindow();

                var vm = new AuthenticationViewModel
                {
                    Username = username,
                    UseTwoFactor = true,
                };
                authWindow.DataContext = vm;

                if (authWindow.ShowDialog() is true)
                {
                    username = vm.Username;
                    password = vm.Password;
                    if (vm.UseTwoFactor)
                    {
                        // The MFA token is passed on only when the user kept two-factor enabled.
                        // Otherwise it stays null.
                        mfatoken = vm.TwoFactorToken;
                    }
                }
                else
                {
                    // A cancelled dialog clears the configured password, and the local password
                    // stays empty, so the branch below logs a warning and no connection is
                    // attempted.
                    connectionConfig.LCPServer.Password = string.Empty;
                }
            }

            if (!string.IsNullOrEmpty(password))
            {
                // The cursor is changed only on an STA thread, because Mouse is a UI-thread API.
                // The finally block applies the same check before resetting it.
                if(Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                    Mouse.OverrideCursor = Cursors.Wait;

                await EnsureClientCertificateIsLoaded();
                
                // The API client is rebuilt before authenticating, so every connection starts from
                // the current configuration.
                _server.RecreateApi();
                await _server.Authenticate(username, password, mfatoken);

                this.IsConnected = true;
                await this.OnConnected();

                log.Info("Connected and authenticated on LCP server.");
            }
            else
            {
                log.Warn("Missing password for server connection.");
            }
        }
        catch (Exception ex)
        {
            EnqueueError(ex);
        }
        finally
        {
            if(Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// The work only happens when an SSL client certificate is used, no certificate file is
    /// configured, a filter is set, and the PIN pass has not run yet. Everything runs
    /// synchronously, and the method returns an already completed task.
    /// </summary>
    private Task EnsureClientCertificateIsLoaded()
    {
        // Provider Worker is exchanging key materials using a custom client certificates. Because
        // we want them to be executed very fast and Windows `.CurrentUser.My` certificate store
        // have horrendous search performance, we are going to pre-load the certificate.
        //
        // This will not affect LCP authentication because the authentication against LCP will always
        // be done using Windows certificate store.
        var connectionConfig   = _connectionConfig.CurrentValue;

        if (connectionConfig.LCPServer.Ssl.UseSslClient
            && string.IsNullOrEmpty(connectionConfig.LCPServer.Ssl.CertificateFile))
        {
            bool canPrompt = connectionConfig.LCPServer.Ssl.PromptCertificateFilter;
            
            if (!string.IsNullOrEmpty(connectionConfig.LCPServer.Ssl.CertificateFilter)
                && !_certPinHackDone)
            {
                var certs = WorkerFactory.GetCertificatesWithFilter(connectionConfig.LCPServer.Ssl);
                var count = certs?.Count;
                if (certs?.Count > 0)
                {
                    // We trigger a successful RSA signature operation to do like Windows and have the PIN
                    // cached (By default, Windows has a 4 minutes timeout for cached PIN).
                    // This avoid having PIN entered after an authentication against the LCP server for example.
                    
                    foreach (X509Certificate2 cert in certs)
                    {
                        // Certificates without a private key, or whose key is not RSACng, are
                        // skipped without any message.
                        if (cert.HasPrivateKey)
                        {
                            using var privateKey = cert.GetRSAPrivateKey();
                            // If an exception is thrown in the following code, this is pretty much guaranteed the 
                            // certificate is not on a smart-card, even if it would return a RSACng instance 
                            // (since we are trying to read stuff not available to regular RSACng instance).
                            if (privateKey is RSACng cngKey)
                            {
                                try
                                {
                                    // May throw `CryptographicException` for a bunch of good reasons...
                                    cngKey.Key.GetProperty("SmartCardPinId", (CngPropertyOptions)4);

                                    // We don't really care about the signature value, we just want the PIN to be cached
                                    // by Windows for further was operations...
                                    //
                                    // PIN will be cached in memory for 4 minutes (Windows default setting), unless
                                    // the computer is locked / user logs off.
                                    privateKey?.SignData(new byte[16], HashAlgorithmName.SHA256,
                                        RSASignaturePadding.Pkcs1);
                                }
                                catch (Exception ex)
                                {
                                    log.Warn($"Cannot perform PIN cache hack with certificate `{cert.Thumbprint}`.",
                                        ex);
                                }
                            }
                        }
                    }

                    // The flag is set as soon as at least one certificate matched the filter, even
                    // if every signature attempt failed and was only logged.
                    _certPinHackDone = true;
                }
            }
        }
        
        return Task.CompletedTask;
    }


    /// <summary>
    /// Stopping production first cancels the run and sets the prompt event, which releases any
    /// waiter. Then the agent is stopped, the server session is dropped, and the visuals are reset.
    /// </summary>
    public async Task Disconnect()
    {
        StopProduction();
        await _productionAgent.StopAsync();
        _server.UnAuthenticate();

        this.IsConnected = false;
        await this.OnDisconnected();
    }

    /// <summary>
    /// Each connection builds a fresh process and subscribes this view model's handlers and prompt
    /// delegates to it. The agent is started without awaiting, so its failure never delays loading
    /// the server info and the production sets.
    /// </summary>
    protected async Task OnConnected()
    {
        _process = _productionFactory.CreateProductionProcess(_server);
        _process.MessageNotified += process_MessageNotified;
        _process.VisualNotificationTriggered += _process_VisualNotificationTriggered;
        _process.CredentialDataUpdated += process_CredentialDataUpdated;
        _process.Completed += process_Completed;
        _process.SelectFragment = SelectFragment;
        _process.AskOnFragmentFailure = AskOnFragmentFailure;
        _process.AskOnCredentialFailure = AskOnCredentialFailure;
        _process.ConfirmCredentialCreation = ConfirmCredentialCreation;
        _process.SelectFragmentTemplate = SelectFragmentTemplate;
        _process.WaitForCredentialDataInputs = WaitForCredentialDataInputs;

        // StartProductionAgentAsync catches and logs everything, so discarding this task loses no
        // exception.
        _ = StartProductionAgentAsync(_server.APIVersion);

        await _server.GetServerInfo();
        await this.RefreshProductionSets();
    }

    private async Task StartProductionAgentAsync(Version serverApiVersion)
    {
        try
        {
            await _productionAgent.StartAsync(serverApiVersion);
        }
        catch (Exception ex)
        {
            log.Warn("Production agent connection is unavailable; continuing without remote production control.", ex);
        }
    }

    /// <summary>
    /// When the caller is already on the UI thread, the action runs directly. Otherwise InvokeAsync
    /// yields a Task of Task, and Unwrap returns the inner task, so callers wait for the async
    /// action itself rather than just its scheduling.
    /// </summary>
    private Task InvokeOnUi(Func<Task> action)
    {
        if (Application.Current.Dispatcher.CheckAccess())
            return action();

        return Application.Current.Dispatcher.InvokeAsync(action).Task.Unwrap();
    }

    /// <summary>
    /// Remote starts go through AutoStartProduction, so a remote start also connects first when the
    /// client is not connected.
    /// </summary>
    private Task RemoteStartProduction(string? token)
    {
        return AutoStartProduction(new ProductionTrigger { Token = token });
    }

    private Task RemotePauseProduction()
    {
        return PauseProduction();
    }

    private Task RemoteStopProduction()
    {
        StopProduction();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The list is fetched off the UI thread and then filtered on it. Sets without a name are
    /// dropped and the rest are sorted by name. When tag filters exist, a set is kept only if it
    /// has at least one matching tag. For example, with filters {"A"}, tags ["A","B"] are kept
    /// while ["C"] and null tags are dropped.
    /// </summary>
    public async Task RefreshProductionSets()
    {
        var prodsets = await _server.GetAvailableProductionSets();

        await Application.Current.Dispatcher.BeginInvoke(() =>
        {
            ProductionSets.Clear();
            prodsets = prodsets.Where(p => !string.IsNullOrEmpty(p.Name)).OrderBy(p => p.Name).ToArray();
            
            // Filter-out productionsets not relevants given the settings' filters
            if (_behaviorsConfig.CurrentValue.TagFilters.Count > 0)
            {
                prodsets = prodsets.Where(p => p.Tags != null && p.Tags.Any(t => _behaviorsConfig.CurrentValue.TagFilters.Contains(t))).ToArray();
            }
            
            foreach (var prodset in prodsets)
            {
                ProductionSets.Add(prodset);
            }
        });
    }

    /// <summary>
    /// The None notification contains no await, so this completes immediately after resetting the
    /// badge, the brush and both message lines.
    /// </summary>
    protected async Task OnDisconnected()
    {
        await _process_VisualNotificationTriggered(this, VisualNotificationType.None);
        MessageHeadline = string.Empty;
        MessageSubline = string.Empty;
    }

    public ObservableCollection<ProductionSet> ProductionSets { get; }

    public ObservableCollection<ProductionLog> ProductionLogs { get; }

    public ObservableCollection<FragmentDescription> FragmentsSelection { get; }

    public ObservableCollection<CredentialFragmentTemplateBase> FragmentTemplateSelection { get; }

    public ObservableCollection<KeyValuePair<string, object>> Data { get; }
    
    public bool IsConnected
    {
        get => _isConnected;
        set => SetProperty(ref _isConnected, value);
    }

    public bool IsRunning
    {
        get => _isRunning;
        set
        {
            SetProperty(ref _isRunning, value);
            OnPropertyChanged(nameof(ShowProgressBar));
        }
    }

    /// <summary>
    /// This is computed on each read. The IsRunning and AllowFieldsInput setters raise a change for
    /// it, but a change to HideLoadingBar in configuration raises nothing until one of those two
    /// changes.
    /// </summary>
    public bool ShowProgressBar => IsRunning && !AllowFieldsInput && !_customizationConfig.CurrentValue.CustomMessages.HideLoadingBar;

    public bool IsFullscreen
    {
        get => _isFullscreen;
        set => SetProperty(ref _isFullscreen, value);
    }

    public bool IsMute
    {
        get => _isMute;
        set => SetProperty(ref _isMute, value);
    }

    public bool ShowCredentialData
    {
        get => _showCredentialData;
        set => SetProperty(ref _showCredentialData, value);
    }

    public bool ShowProductionSuccess
    {
        get => _showProductionSuccess;
        set => SetProperty(ref _showProductionSuccess, value);
    }

    public bool ShowProductionError
    {
        get => _showProductionError;
        set => SetProperty(ref _showProductionError, value);
    }

    public int ProductionProgress
    {
        get => _productionProgress;
        set => SetProperty(ref _productionProgress, value);
    }

    public string MessageHeadline
    {
        get => _messageHeadline;
        set => SetProperty(ref _messageHeadline, value);
    }

    public string MessageSubline
    {
        get => _messageSubline;
        set => SetProperty(ref _messageSubline, value);
    }

    public string ProductionToken
    {
        get => _productionToken;
        set => SetProperty(ref _productionToken, value);
    }

    public FragmentDescription SelectedFragment
    {
        get => _selectedFragment;
        set => SetProperty(ref _selectedFragment, value);
    }

    public bool ShowFragmentsSelection
    {
        get => _showFragmentsSelection;
        set => SetProperty(ref _showFragmentsSelection, value);
    }

    public CredentialFragmentTemplateBase SelectedFragmentTemplate
    {
        get => _selectedFragmentTemplate;
        set => SetProperty(ref _selectedFragmentTemplate, value);
    }

    public bool ShowFragmentTemplateSelection
    {
        get => _showFragmentTemplateSelection;
        set => SetProperty(ref _showFragmentTemplateSelection, value);
    }

    public OnFragmentFailure OnFragmentFailureAction
    {
        get => _onFragmentFailureAction;
        set => SetProperty(ref _onFragmentFailureAction, value);
    }

    public bool ShowAskOnFragmentFailure
    {
        get => _showAskOnFragmentFailure;
        set => SetProperty(ref _showAskOnFragmentFailure, value);
    }

    public OnCredentialFailure OnCredentialFailureAction
    {
        get => _onCredentialFailureAction;
        set => SetProperty(ref _onCredentialFailureAction, value);
    }

    public ColorZoneMode MessageBadgeColorZone
    {
        get => _messageBadgeColorZone;
        set
        {
            SetProperty(ref _messageBadgeColorZone, value);
        }
    }

    public PackIconKind MessageBadgeIcon
    {
        get => _messageBadgeIcon;
        set
        {
            SetProperty(ref _messageBadgeIcon, value);
        }
    }

    public Brush BackgroundBrush
    {
        get => _backgroundBrush;
        set => SetProperty(ref _backgroundBrush, value);
    }

    public bool ShowAskOnCredentialFailure
    {
        get => _showAskOnCredentialFailure;
        set => SetProperty(ref _showAskOnCredentialFailure, value);
    }

    public bool AllowProductionSetFailure
    {
        get => _allowProductionSetFailure;
        set => SetProperty(ref _allowProductionSetFailure, value);
    }

    public bool AllowFieldsInput
    {
        get => _allowFieldsInput;
        set
        {
            SetProperty(ref _allowFieldsInput, value);
            OnPropertyChanged(nameof(ShowProgressBar));
        }
    }

    public string? UserBooleanQuestion
    {
        get => _userBooleanQuestion;
        set => SetProperty(ref _userBooleanQuestion, value);
    }

    public bool UserBooleanAnswer
    {
        get => _userBooleanAnswer;
        set => SetProperty(ref _userBooleanAnswer, value);
    }

    public AsyncRelayCommand ConnectCommand { get; }
    
    public AsyncRelayCommand DisconnectCommand { get; }
    
    public AsyncRelayCommand<object?> PlayCommand { get; }
    
    public AsyncRelayCommand PauseCommand { get; }

    public AsyncRelayCommand PreviousCommand { get; }

    public RelayCommand StopCommand { get; }

    public AsyncRelayCommand NextCommand { get; }

    public RelayCommand ToggleFullscreenCommand { get; }

    public RelayCommand ToggleMuteCommand { get; }

    public RelayCommand ToggleCredentialDataCommand { get; }

    public RelayCommand<FragmentDescription> SelectFragmentCommand { get; }

    public RelayCommand CancelFragmentSelectionCommand { get; }

    public RelayCommand<bool> SelectFragmentTemplateCommand { get; }

    public RelayCommand CompleteFieldsInputCommand { get; }

    public RelayCommand<string> OnFragmentFailureCommand { get; }

    public RelayCommand<string> OnCredentialFailureCommand { get; }

    public RelayCommand<bool> UserBooleanAnswerCommand { get; }

    public RelayCommand CleanJournalCommand { get; }

    /// <summary>
    /// The getter builds a new command on every read. The parameter must be non-null before the
    /// file dialog opens, and a parameter that is not a CredentialImage is ignored after the user
    /// picks a file.
    /// </summary>
    public RelayCommand<object?> LoadImageFromFileCommand
    {
        get
        {
            return new RelayCommand<object?>((object? parameter) =>
            {
                try
                {
                    if (parameter == null)
                        return;

                    var image = LoadBitmapFromDialog();
                    if (image == null)
                        return;
                    var img = parameter as CredentialImage;
                    if (img != null)
                    {
                        // The loaded image's fields are copied onto the existing instance, so the
                        // object already held in Data keeps its identity, and GetInputsData later
                        // reads the new bytes.
                        img.Thumbnail = image.Thumbnail;
                        img.OriginalBytes = image.OriginalBytes;
                        img.OriginalPath = image.OriginalPath;
                    }
                }
                catch (Exception ex)
                {
                    this.EnqueueError(ex);
                }
            });
        }
    }

    /// <summary>
    /// This returns null when the dialog is cancelled. CredentialImage.FromFile builds the
    /// thumbnail and reads the bytes.
    /// </summary>
    private CredentialImage? LoadBitmapFromDialog()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Filter = "Image files|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files|*.*";
        if (openFileDialog.ShowDialog() == true)
        {
            return CredentialImage.FromFile(openFileDialog.FileName);
        }

        return null;
    }
    
    /// <summary>
    ///     Start a credential production.
    /// </summary>
    /// <param name="prodsetIdOrName"><see cref="ProductionSet"/> identifier or name.</param>
    /// <param name="credentials">
    ///     Optional credentials list to produce. If `credentials` is `null`, production will be performed
    ///     using the production set provider.
    /// </param>
    public async Task CreateTokenAndStartProduction(string prodsetIdOrName, IDictionary<string, object>[]? credentials = null)
    {
        // The production set is resolved only among the sets already loaded. A Guid string is
        // matched by Id, and any other text by name ignoring case, so "badges" finds "Badges". An
        // empty argument or an unknown set does nothing and reports no error.
        if (!string.IsNullOrEmpty(prodsetIdOrName))
        {
            Guid prodsetId;
            ProductionSet? prodset;
            if (Guid.TryParse(prodsetIdOrName, out prodsetId))
            {
                prodset = ProductionSets.Where(p => p.Id == prodsetId).FirstOrDefault();
            }
            else
            {
                prodset = ProductionSets.Where(p => p.Name?.ToLowerInvariant() == prodsetIdOrName.ToLowerInvariant()).FirstOrDefault();
            }
            if (prodset != null)
            {
                await CreateTokenAndStartProduction(prodset.Id, credentials);
            }
        }
    }
    
    /// <summary>
    /// Resetting the event discards the signal left by the previous stop's Set, so the first prompt
    /// of this run blocks as intended.
    /// </summary>
    private void ProductionStarted()
    {
        IsRunning = true;
        _userInteractionResetEvent.Reset();

        // Bring main window to front,
        Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            // since we are running from another thread, we need to use Dispatcher...
            var mw = Application.Current.MainWindow;
            if (mw is not null)
            {
                // Only a window that was minimized is flagged, so that ProductionStopped minimizes
                // it again.
                if (mw.WindowState == WindowState.Minimized)
                {
                    mw.WindowState = WindowState.Normal;
                    mw.Focus();
                    _hideAtStop = true;
                }

                mw.Activate();
                // Setting Topmost to true and then false brings the window to the front without
                // leaving it pinned above others.
                mw.Topmost = true;
                mw.Topmost = false;
            }
        });
    }

    /// <summary>
    /// Setting the event releases any prompt task still blocked on a pool thread. The prompts are
    /// hidden, ProductionToken is cleared, and input is disabled. IsRunning and AllowFieldsInput
    /// also refresh ShowProgressBar.
    /// </summary>
    private void ProductionStopped()
    {
        IsRunning = false;
        ProductionToken = null;
        _userInteractionResetEvent.Set();
        ShowFragmentTemplateSelection = false;
        ShowFragmentsSelection = false;
        AllowFieldsInput = false;
        
        if (_hideAtStop == true)
        {
            // since we are running from another thread, we need to use Dispatcher...
            Application.Current?.Dispatcher?.BeginInvoke(() =>
            {
                var mw = Application.Current.MainWindow;
                if (mw is not null)
                {
                    if (mw.WindowState != WindowState.Minimized)
                    {
                        mw.WindowState = WindowState.Minimized;
                    }
                }
            });
        }

        _hideAtStop = false;
    }

    #region Production
        
    /// <summary>
    /// The server issues the token. The allocation and completion strategies come from the locally
    /// loaded set, so both are null if the set is not in ProductionSets. Failures are reported and
    /// the UI is returned to the stopped state.
    /// </summary>
    private async Task CreateTokenAndStartProduction(Guid prodset, IDictionary<string, object>[]? credentials = null)
    {
        try
        {
            var productionToken = await _server.CreateProductionToken(prodset);
            var prodsetInfo = ProductionSets.Where(p => p.Id == prodset).FirstOrDefault();
            await StartProductionWithToken(productionToken, prodsetInfo?.CredentialAllocation,
                prodsetInfo?.Completion, credentials);
        }
        catch (Exception ex)
        {
            EnqueueError(ex);
            ProductionStopped();
        }
    }

    /// <summary>
    /// Every error is logged. Snackbars are skipped entirely when disabled. A cancellation shows a
    /// fixed message with a duration argument of 10, and other errors use 10, or int.MaxValue when
    /// errors must be discarded by hand.
    /// </summary>
    private void EnqueueError(Exception ex)
    {
        log.Error("Production error.", ex);

        if (!_behaviorsConfig.CurrentValue.DisableSnackbarNotifications)
        {
            if (ex is OperationCanceledException)
            {
                log.Info("Production canceled.", ex);
                SnackbarHelper.EnqueueError(_snackbarMessageQueue, Resources.ProductionCanceled, 10);
            }
            else
            {
                SnackbarHelper.EnqueueError(_snackbarMessageQueue, ex, _behaviorsConfig.CurrentValue.ManuallyDiscardNotificationErrors ?
                    int.MaxValue : 10);
            }
        }
    }
    
    /// <summary>
    ///     Start a production using a production token.
    /// </summary>
    /// <param name="token">Production token.</param>
    /// <param name="allocationStrategy">Credential allocation strategy.</param>
    /// <param name="completionStrategy">Production completion strategy.</param>
    /// <param name="credentials">
    ///     Optional credentials list to produce. If `credentials` is `null`, production will be performed
    ///     using the production set provider.
    /// </param>
    private Task StartProductionWithToken(string? token,
        CredentialAllocationStrategy? allocationStrategy = null, CompletionStrategy? completionStrategy = null,
        IDictionary<string, object>[]? credentials = null)
    {
        // Clear data from previous run...
        Application.Current.Dispatcher.Invoke(() => Data.Clear());
        // Data is cleared synchronously before this check, so the previous run's values disappear
        // even when no process exists yet.
        if (_process == null)
            return Task.CompletedTask;

        // Production runs only with a license key or when the server reports
        // CLIENT_MAINT_OPTIONAL. Otherwise the registration screen opens and nothing runs, so the
        // screen is marked as running only once production starts.
        if (!string.IsNullOrEmpty(MaintenancePlan.GetSingletonInstance().LicenseKey) ||
            _server.Attributes.Contains("CLIENT_MAINT_OPTIONAL"))
        {
            ProductionStarted();
            _productionContext = _productionFactory.CreateProductionContext(token);
            _productionContext.AllocationStrategy = allocationStrategy;
            // From API 1.6.0 on, the production set's completion strategy is used as given. On
            // older or unknown versions it is derived instead: ReuseCredentials gives
            // PassIfAllProduced, and any other allocation, including null, gives
            // PassIfActionPerformed.
            if (_server.APIVersion != null && _server.APIVersion >= new Version("1.6.0"))
            {
                _productionContext.CompletionStrategy = completionStrategy;
            }
            else
            {
                _productionContext.CompletionStrategy = allocationStrategy == CredentialAllocationStrategy.ReuseCredentials
                    ? CompletionStrategy.PassIfAllProduced : CompletionStrategy.PassIfActionPerformed;
            }

            if (credentials != null)
            {
                // The queue keeps the array order, so credentials are handed out first-in
                // first-out.
                _productionContext.Credentials = new Queue<IDictionary<string, object>>(credentials);
            }
            
            this.ProductionToken = token;

            _ = UpdateProductionAgentStateAsync(ProductionAgentStateKind.Running, token);

            // The returned task is the whole run, so a caller that awaits Play or
            // AutoStartProduction waits for the production to finish.
            return _process.Run(_productionContext);
        }
        else
        {
            // Without a license key or the CLIENT_MAINT_OPTIONAL attribute, only the registration
            // screen opens. IsRunning and the context stay untouched.
            MaintenancePlanHelper.OpenRegistration();
        }

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// The choices are filled synchronously on the UI thread before the prompt is shown, so the
    /// view never shows a stale list. The wait runs through Task.Run, so the caller's thread is not
    /// blocked. The result is null after a cancel or a stop.
    /// </summary>
    private Task<FragmentDescription?> SelectFragment(IEnumerable<FragmentDescription> fragments)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            FragmentsSelection.Clear();
            foreach (var fragment in fragments)
            {
                FragmentsSelection.Add(fragment);
            }
        });

        ShowFragmentsSelection = true;
        return Task.Run(() =>
        {
            _userInteractionResetEvent.WaitOne();
            _userInteractionResetEvent.Reset();

            return SelectedFragment;
        });
    }

    /// <summary>
    /// If ProductionStopped releases the wait, the task returns whatever action was stored last,
    /// not a new answer.
    /// </summary>
    private Task<OnFragmentFailure> AskOnFragmentFailure()
    {
        ShowAskOnFragmentFailure = true;
        return Task.Run(() =>
        {
            _userInteractionResetEvent.WaitOne();
            _userInteractionResetEvent.Reset();

            return OnFragmentFailureAction;
        });
    }

    /// <summary>
    /// AllowProductionSetFailure is set before the prompt appears, so the view can offer or hide
    /// the option to fail the whole set.
    /// </summary>
    private Task<OnCredentialFailure> AskOnCredentialFailure(bool allowProductionSetFailure)
    {
        AllowProductionSetFailure = allowProductionSetFailure;
        ShowAskOnCredentialFailure = true;
        return Task.Run(() =>
        {
            _userInteractionResetEvent.WaitOne();
            _userInteractionResetEvent.Reset();

            return OnCredentialFailureAction;
        });
    }

    /// <summary>
    /// A non-null question makes the prompt visible. UserBooleanAnswerCommand stores the answer and
    /// clears the question before releasing the wait.
    /// </summary>
    private Task<bool> ConfirmCredentialCreation()
    {
        UserBooleanQuestion = Resources.CredentialCreationQuestion;
        return Task.Run(() =>
        {
            _userInteractionResetEvent.WaitOne();
            _userInteractionResetEvent.Reset();

            return UserBooleanAnswer;
        });
    }

    /// <summary>
    /// This returns the Id of the bound template, or null when the user declined or the run was
    /// stopped.
    /// </summary>
    private Task<Guid?> SelectFragmentTemplate(CredentialFragmentTemplateBase[] fragmentTpls)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            FragmentTemplateSelection.Clear();
            foreach (var fragment in fragmentTpls)
            {
                FragmentTemplateSelection.Add(fragment);
            }
        });

        ShowFragmentTemplateSelection = true;
        return Task.Run(() =>
        {
            _userInteractionResetEvent.WaitOne();
            _userInteractionResetEvent.Reset();

            return SelectedFragmentTemplate?.Id;
        });
    }

    /// <summary>
    /// Enabling input hides the progress bar and shows the data grid. After
    /// CompleteFieldsInputCommand releases the wait, the fields are read on the pool thread.
    /// </summary>
    private Task<IDictionary<string, object>> WaitForCredentialDataInputs()
    {
        AllowFieldsInput = true;
        ShowCredentialData = true;

        return Task.Run(() =>
        {
            _userInteractionResetEvent.WaitOne();
            _userInteractionResetEvent.Reset();

            return GetInputsData();
        });
    }

    /// <summary>
    /// Only three value types are kept: a StringBuilder becomes its string, a CredentialImage
    /// becomes its OriginalBytes, and a bool is copied. For example, Name as StringBuilder("abc"),
    /// Photo as an image, Active as true and Count as 5 yield Name "abc", the Photo bytes and
    /// Active true, and Count is dropped.
    /// </summary>
    public IDictionary<string,object> GetInputsData()
    {
        var credentialData = new Dictionary<string, object>();
        foreach (var fragment in Data)
        {
            var text = fragment.Value as StringBuilder;
            if (text != null)
                credentialData.Add(fragment.Key, text.ToString());

            var image = fragment.Value as CredentialImage;
            if (image != null)
                credentialData.Add(fragment.Key, image.OriginalBytes);
            else if (fragment.Value is bool v)
            {
                credentialData.Add(fragment.Key, v);
            }
        }

        return credentialData;
    }

    private void process_MessageNotified(object? sender, ProductionLog msg)
    {
        DisplayMessage(msg);
    }

    /// <summary>
    /// With HideMessageCategory, the message becomes the headline and the subline is emptied.
    /// Otherwise the category is the headline and the message is the subline.
    /// </summary>
    protected void DisplayMessage(ProductionLog msg)
    {
        if (_customizationConfig.CurrentValue.CustomMessages.HideMessageCategory)
        {
            MessageHeadline = msg.Message;
            MessageSubline = string.Empty;
        }
        else
        {
            MessageHeadline = msg.Category;
            MessageSubline = msg.Message;
        }

        // since we are running from another thread, we need to use Dispatcher...
        Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            // The newest entry goes on top. When the 251st entry is inserted, the last and oldest
            // one is removed, so the journal holds at most 250 entries.
            ProductionLogs.Insert(0, msg);
            if (ProductionLogs.Count > 250)
            {
                ProductionLogs.RemoveAt(ProductionLogs.Count - 1);
            }
        });
    }

    /// <summary>
    /// Cancelling the context's token asks the running process to stop. With no active run, the
    /// method still resets the UI and reports Idle to the agent.
    /// </summary>
    private void StopProduction()
    {
        if (_productionContext != null)
        {
            log.Info("Stopping production task...");
            _productionContext.Cancel.ProductionToken.Cancel();
            _productionContext = null;
        }

        ProductionStopped();
        _ = UpdateProductionAgentStateAsync(ProductionAgentStateKind.Idle);
    }

    /// <summary>
    /// IsRunning is cleared even when there is no context or no pause controller. A
    /// TaskCanceledException from PauseAsync is read as the pause being resumed, and then no Paused
    /// state is reported.
    /// </summary>
    private async Task PauseProduction()
    {
        if (_productionContext != null)
        {
            if (_productionContext.Pause != null)
            {
                log.Info("Pausing production task...");

                try
                {
                    await _productionContext.Pause.PauseAsync();
                    // The pause is logged through the same path as process messages, so it updates
                    // the headline and the journal.
                    process_MessageNotified(this, new ProductionLog
                    {
                        Category = Resources.ProdCategoryToken,
                        Message = Resources.ProdLogTokenPaused
                    });
                    await UpdateProductionAgentStateAsync(ProductionAgentStateKind.Paused, _productionContext.ProductionToken);
                }
                catch (TaskCanceledException ex)
                {
                    // Ignore, canceled mean resumed.
                    log.Info("Production pause canceled.");
                }
            }
        }
        IsRunning = false;
    }

    /// <summary>
    /// Failures are logged and swallowed, so an unreachable agent never interrupts a production
    /// step. The second argument of the state is always passed as null here.
    /// </summary>
    private async Task UpdateProductionAgentStateAsync(ProductionAgentStateKind state, string? token = null)
    {
        try
        {
            await _productionAgent.UpdateStateAsync(new ProductionAgentState(state, null, token));
        }
        catch (Exception ex)
        {
            log.Warn("Unable to update the production agent state.", ex);
        }
    }

    /// <summary>
    /// The server gives the credential before the current one for this token. NextCredentialId is
    /// set before the current credential's token is cancelled, so the process finds the target when
    /// it handles the cancellation. When there is no previous Id, nothing changes.
    /// </summary>
    private async Task MovePreviousCredential()
    {
        if (_productionContext != null)
        {
            if (_productionContext?.CurrentCredential != null)
            {
                var previous =
                    await _server.ProductionTokenAPI.GetPreviousCredentialId(_productionContext.ProductionToken,
                        _productionContext.CurrentCredential.Id);
                if (previous.Id.HasValue)
                {
                    _productionContext.NextCredentialId = previous.Id;

                    if (_productionContext.Cancel.Credential != null)
                    {
                        // Cancel will be handled as: PromptLCPCredentialId ==  PreviousLCPCredentialId
                        _productionContext.Cancel.Credential.Cancel();
                    }
                }
            }
        }
    }

    /// <summary>
    /// This mirrors MovePreviousCredential, using the server's next credential Id.
    /// </summary>
    private async Task MoveNextCredential()
    {
        if (_productionContext != null)
        {
            if (_productionContext?.CurrentCredential != null)
            {
                var next =
                    await _server.ProductionTokenAPI.GetNextCredentialId(_productionContext.ProductionToken,
                        _productionContext.CurrentCredential.Id);
                if (next.Id.HasValue)
                {
                    _productionContext.NextCredentialId = next.Id;

                    if (_productionContext.Cancel.Credential != null)
                    {
                        // Cancel will be handled as: PromptLCPCredentialId ==  NextLCPCredentialId
                        _productionContext.Cancel.Credential.Cancel();
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// The flag flips immediately, and the window changes are queued on the dispatcher. Entering
    /// fullscreen saves the window settings only when none are saved, so entering twice does not
    /// overwrite the originals with fullscreen values.
    /// </summary>
    public void ToggleFullscreen()
    {
        IsFullscreen = !IsFullscreen;

        // since we are running from another thread, we need to use Dispatcher...
        Application.Current?.Dispatcher?.BeginInvoke(() =>
        {
            var mainWindow = Application.Current?.MainWindow;
            if(mainWindow == null)
                return;

            if (IsFullscreen)
            {
                if (!_previousWindowStyle.HasValue)
                {
                    _previousWindowStyle = mainWindow.WindowStyle;
                    _previousResizeMode = mainWindow.ResizeMode;
                    _previousWindowState = mainWindow.WindowState;
                    _previousTopmost = mainWindow.Topmost;
                }
                
                try
                {
                    mainWindow.WindowStyle = WindowStyle.None;
                    mainWindow.ResizeMode = ResizeMode.NoResize;
                    mainWindow.Topmost = true;
                    mainWindow.WindowState = WindowState.Maximized;
                    // The Escape handler is attached on entry and detached on exit, so the key
                    // only acts while the window is fullscreen.
                    mainWindow.KeyUp += MainWindow_KeyUp;
                }
                catch (Exception ex)
                {
                    log.Warn("Failed to enter fullscreen mode.", ex);
                }
            }
            else
            {
                // Exiting restores the settings only if they were saved. The finally block clears
                // them even when restoring fails, so the next entry captures fresh values.
                if (_previousWindowStyle.HasValue)
                {
                    try
                    {
                        mainWindow.WindowStyle = _previousWindowStyle.Value;
                        mainWindow.ResizeMode = _previousResizeMode.Value;
                        mainWindow.Topmost = _previousTopmost.Value;
                        mainWindow.WindowState = _previousWindowState.Value;
                        mainWindow.KeyUp -= MainWindow_KeyUp;
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Failed to exit fullscreen mode.", ex);
                    }
                    finally
                    {
                        _previousWindowStyle = null;
                        _previousResizeMode = null;
                        _previousWindowState = null;
                        _previousTopmost = null;
                    }
                }
            }
        });

    }

    /// <summary>
    /// Escape calls ToggleFullscreen only while IsFullscreen is set, so a stale subscription has no
    /// effect after exit.
    /// </summary>
    private void MainWindow_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            if (IsFullscreen)
            {
                ToggleFullscreen();
            }
        }
    }

    /// <summary>
    /// The new state is written to the user settings file right away, and the constructor reads it
    /// back on the next launch.
    /// </summary>
    private void ToggleMute()
    {
        IsMute = !IsMute;

        var settings = LCPUserAppSettings.GetSingletonInstance();
        settings.IsMuted = IsMute;
        settings.SaveToFile();
    }

    private void ToggleCredentialData()
    {
        ShowCredentialData = !ShowCredentialData;
    }

    /// <summary>
    /// The client connects first if needed. Connect reports its own errors and does not throw, so
    /// this continues even when the connection fails. StartProductionWithToken then returns without
    /// running if no process exists.
    /// </summary>
    public async Task AutoStartProduction(ProductionTrigger trigger)
    {
        log.Info(@"Autostarting credential production...");
        
        try
        {
            if (!IsConnected)
            {
                await Connect();
            }

            // A token starts the run directly, with null strategies. The token "@@CONNECT-ONLY@@"
            // is not used as a token, so without production set criteria nothing starts. With
            // criteria, the production set is looked up and its credentials are passed on.
            if (!string.IsNullOrEmpty(trigger.Token) && trigger.Token != "@@CONNECT-ONLY@@")
                await StartProductionWithToken(trigger.Token);
            else if (!string.IsNullOrEmpty(trigger.ProductionSetCriteria))
                await CreateTokenAndStartProduction(trigger.ProductionSetCriteria, trigger.Credentials);
        }
        catch (Exception ex)
        {
            EnqueueError(ex);
            ProductionStopped();
        }
    }
}
