/*
 * Holds the "Customization" settings: message texts, two optional background colors and an
 * advertising flag, each property notifying through SetProperty. The messages live in a nested
 * CustomMessagesConfig that the constructor creates, so CustomMessages is non-null by default.
 * Nesting matters for listeners: editing a message raises PropertyChanged on the nested object.
 * CustomizationConfig itself notifies only when the whole CustomMessages object is replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media;

namespace Mitevan.CredentialProvisioning.Client.Data;

public class CustomizationConfig : ConfigBase
{
    /// <summary>
    /// Section name constant; the shown code only declares it.
    /// </summary>
    public const string Section = "Customization";
    public CustomizationConfig()
    {
        _customMessages = new CustomMessagesConfig();
    }
    
    private CustomMessagesConfig _customMessages;
    private bool _hideMaintenancePlanAdvertising;
    /// <summary>
    /// Null means no color has been set; Color is a struct, so the nullable wrapper is what allows
    /// that state.
    /// </summary>
    private Color? _backgroundColorOnSuccess;
    private Color? _backgroundColorOnFailure;

    public CustomMessagesConfig CustomMessages
    {
        get => _customMessages;
        set => SetProperty(ref _customMessages, value);
    }

    /// <summary>
    /// No default is assigned, so the flag starts false.
    /// </summary>
    public bool HideMaintenancePlanAdvertising
    {
        get => _hideMaintenancePlanAdvertising;
        set => SetProperty(ref _hideMaintenancePlanAdvertising, value);
    }

    
    public Color? BackgroundColorOnSuccess
    {
        get => _backgroundColorOnSuccess;
        set => SetProperty(ref _backgroundColorOnSuccess, value);
    }

    public Color? BackgroundColorOnFailure
    {
        get => _backgroundColorOnFailure;
        set => SetProperty(ref _backgroundColorOnFailure, value);
    }
    
    /// <summary>
    /// Every text starts null and both flags start false; this class assigns no defaults.
    /// </summary>
    public class CustomMessagesConfig : ObservableObject
    {
        /// <summary>
        /// A null message and an empty string are different values here, so SetProperty treats a
        /// change between them as a change.
        /// </summary>
        private string? _credentialFragmentError;
        private string? _credentialError;
        private string? _credentialCompleted;
        private string? _productionCompleted;
        private string? _productionTokenCategory;
        private string? _triggerError;
        private string? _genericWorkInProgress;
        private string? _waitingCardInsertion;
        private string? _waitingCardRemoval;
        
        private bool _hideMessageCategory;
        private bool _hideLoadingBar;

        public string? CredentialFragmentError
        {
            get => _credentialFragmentError;
            set => SetProperty(ref _credentialFragmentError, value);
        }

        public string? CredentialError
        {
            get => _credentialError;
            set => SetProperty(ref _credentialError, value);
        }

        public string? CredentialCompleted
        {
            get => _credentialCompleted;
            set => SetProperty(ref _credentialCompleted, value);
        }

        public string? ProductionCompleted
        { 
            get => _productionCompleted; 
            set => SetProperty(ref _productionCompleted, value);
        }

        public string? ProductionTokenCategory
        {
            get => _productionTokenCategory;
            set => SetProperty(ref _productionTokenCategory, value);
        }

        public string? TriggerError
        {
            get => _triggerError;
            set => SetProperty(ref _triggerError, value);
        }

        public string? GenericWorkInProgress
        {
            get => _genericWorkInProgress;
            set => SetProperty(ref _genericWorkInProgress, value);
        }

        public string? WaitingCardInsertion
        {
            get => _waitingCardInsertion;
            set => SetProperty(ref _waitingCardInsertion, value);
        }

        public string? WaitingCardRemoval
        {
            get => _waitingCardRemoval;
            set => SetProperty(ref _waitingCardRemoval, value);
        }

        public bool HideMessageCategory
        {
            get => _hideMessageCategory;
            set => SetProperty(ref _hideMessageCategory, value);
        }

        public bool HideLoadingBar
        {
            get => _hideLoadingBar;
            set => SetProperty(ref _hideLoadingBar, value);
        }
    }
}
