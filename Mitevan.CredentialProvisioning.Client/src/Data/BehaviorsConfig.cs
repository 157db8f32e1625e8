/*
 * Holds the "Behaviors" settings section as observable properties. Every setter goes through
 * ObservableObject.SetProperty from ConfigBase, so bound views and listeners are notified only
 * when a value actually changes. The constructor overrides three field defaults. The other fields
 * keep their C# defaults (false, null, 0), except SpoolerSeconds, whose field starts at 15.
 * TagFilters differs from the rest: it is a plain auto-property, and its collection raises its own
 * CollectionChanged events.
 */
using System.Collections.ObjectModel;

namespace Mitevan.CredentialProvisioning.Client.Data;

public class BehaviorsConfig : ConfigBase
{
    /// <summary>
    /// Replacing the whole collection raises no PropertyChanged, because this setter bypasses
    /// SetProperty; adding or removing items notifies through the ObservableCollection itself.
    /// </summary>
    public ObservableCollection<string> TagFilters
    {
        get;
        set;
    } = new ObservableCollection<string>();

    /// <summary>
    /// Runs after the field initializers, so these three values win over the field declarations
    /// below; for example CancelPartiallyProducedCredentialOnStop starts true while
    /// CancelQueuedCredentialOnStop stays false.
    /// </summary>
    public BehaviorsConfig()
    {
        _cancelPartiallyProducedCredentialOnStop = true;
        _onFragmentFailure = OnFragmentFailure.Ask;
        _onCredentialFailure = OnCredentialFailure.Ask;
    }
    
    
    /// <summary>
    /// Name of the settings section this class maps to; the shown code only declares it.
    /// </summary>
    public const string Section = "Behaviors";

    private bool _confirmFragmentSelection;
    private bool _skipFragmentSelectionIfUnique;
    private bool _skipUnsupportedFragments;

    private bool _cancelQueuedCredentialOnStop;
    private bool _cancelPartiallyProducedCredentialOnStop;
    private bool _confirmCredentialCompletion;
    
    private OnFragmentFailure _onFragmentFailure;
    private OnCredentialFailure _onCredentialFailure;
    
    private bool _isSingleSoftwareInstance;
    private bool _enableLocalKeyStore;
    private bool _autoConnectToServer;
    /// <summary>
    /// Null when unset; the setter accepts null and empty strings alike.
    /// </summary>
    private string? _autoStartProductionToken;
    /// <summary>
    /// Starts at 15 unless a later assignment overrides it; no range is enforced, so zero or
    /// negative values are stored as given.
    /// </summary>
    private int _spoolerSeconds = 15;
    private int _credentialCompletionSleepSeconds;

    private bool _minimizeToTray;
    private bool _closeAsMinimize;
    private bool _manuallyDiscardNotificationErrors;
    private bool _disableSnackbarNotifications;
    

    public bool ConfirmFragmentSelection {
        get => _confirmFragmentSelection;
        set => SetProperty(ref _confirmFragmentSelection, value);
    }

    public bool SkipFragmentSelectionIfUnique {
        get => _skipFragmentSelectionIfUnique;
        set => SetProperty(ref _skipFragmentSelectionIfUnique, value);
    }

    public bool SkipUnsupportedFragments {
        get => _skipUnsupportedFragments;
        set => SetProperty(ref _skipUnsupportedFragments, value);
    }

    public bool CancelQueuedCredentialOnStop {
        get => _cancelQueuedCredentialOnStop;
        set => SetProperty(ref _cancelQueuedCredentialOnStop, value);
    }

    public bool CancelPartiallyProducedCredentialOnStop {
        get => _cancelPartiallyProducedCredentialOnStop;
        set => SetProperty(ref _cancelPartiallyProducedCredentialOnStop, value);
    }

    public bool ConfirmCredentialCompletion {
        get => _confirmCredentialCompletion;
        set => SetProperty(ref _confirmCredentialCompletion, value);
    }

    public OnFragmentFailure OnFragmentFailure {
        get => _onFragmentFailure;
        set => SetProperty(ref _onFragmentFailure, value);
    }

    public OnCredentialFailure OnCredentialFailure {
        get => _onCredentialFailure;
        set => SetProperty(ref _onCredentialFailure, value);
    }

    public bool IsSingleSoftwareInstance {
        get => _isSingleSoftwareInstance;
        set => SetProperty(ref _isSingleSoftwareInstance, value);
    }

    public bool EnableLocalKeyStore {
        get => _enableLocalKeyStore;
        set => SetProperty(ref _enableLocalKeyStore, value);
    }

    public bool AutoConnectToServer {
        get => _autoConnectToServer;
        set => SetProperty(ref _autoConnectToServer, value);
    }

    public string? AutoStartProductionToken {
        get => _autoStartProductionToken;
        set => SetProperty(ref _autoStartProductionToken, value);
    }

    public int SpoolerSeconds {
        get => _spoolerSeconds;
        set => SetProperty(ref _spoolerSeconds, value);
    }

    public int CredentialCompletionSleepSeconds {
        get => _credentialCompletionSleepSeconds;
        set => SetProperty(ref _credentialCompletionSleepSeconds, value);
    }

    public bool MinimizeToTray {
        get => _minimizeToTray;
        set => SetProperty(ref _minimizeToTray, value);
    }

    public bool CloseAsMinimize {
        get => _closeAsMinimize;
        set => SetProperty(ref _closeAsMinimize, value);
    }

    public bool ManuallyDiscardNotificationErrors {
        get => _manuallyDiscardNotificationErrors;
        set => SetProperty(ref _manuallyDiscardNotificationErrors, value);
    }

    public bool DisableSnackbarNotifications {
        get => _disableSnackbarNotifications;
        set => SetProperty(ref _disableSnackbarNotifications, value);
    }
}
