/*
 * Holds the "Devices" settings: three reader entries, a printer, a card automate entry, and
 * readiness and timeout options. The constructor gives each nested object a starting state, and
 * each property setter notifies through SetProperty. Reader entries reuse LLAConfig, so their
 * options come from that type, and only the values set in the constructor tell them apart.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Mitevan.CredentialProvisioning.CardAutomate;
using Mitevan.CredentialProvisioning.Encoding.Client;

namespace Mitevan.CredentialProvisioning.Client.Data;

public class DevicesConfig : ConfigBase
{
    public const string Section = "Devices";

    public DevicesConfig()
    {
        // The RFID reader and the printer start enabled; the SAM reader keeps LLAConfig's
        // defaults, and the LF reader differs only by not waiting for card removal.
        _rfidReader = new ReaderConfig()
        {
            Enabled = true
        };
        _samReader = new ReaderConfig();
        _lfReader = new ReaderConfig()
        {
            WaitCardRemoval = false
        };
        _printer = new PrinterConfig
        {
            Enabled = true
        };
        // Target-typed new creates an empty CardAutomateConfig, so its Automate and Properties
        // start null.
        _automate = new();
    }
    
    /// <summary>
    /// The settings of one reader; its enable flag is inherited from LLAConfig.
    /// </summary>
    public class ReaderConfig : LLAConfig
    {
    }
    
    public class PrinterConfig : ObservableObject
    {
        private bool _enabled;
        /// <summary>
        /// Starts empty rather than null, so code reading PrinterName needs no null check.
        /// </summary>
        private string _printerName = string.Empty;
        private bool _waitForCompletion;


        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }
        
        public string PrinterName
        {
            get => _printerName;
            set => SetProperty(ref _printerName, value);
        }

        public bool WaitForCompletion
        {
            get => _waitForCompletion;
            set => SetProperty(ref _waitForCompletion, value);
        }
    }

    public class CardAutomateConfig : ObservableObject
    {
        private string? _automate;
        private CardAutomateProperties? _properties;

        public string? Automate
        {
            get => _automate;
            set => SetProperty(ref _automate, value);
        }

        public CardAutomateProperties? Properties
        {
            get => _properties;
            set => SetProperty(ref _properties, value);
        }
    }
    
    private bool _checkDevicesAreReady;
    private bool _checkPrinterIsOffline;
    /// <summary>
    /// Null means no timeout value has been set; no range is checked when setting it.
    /// </summary>
    int? _fragmentTimeout;
    private ReaderConfig _rfidReader;
    private ReaderConfig _samReader;
    private ReaderConfig _lfReader;
    private PrinterConfig _printer;
    private CardAutomateConfig _automate;

    public bool CheckDevicesAreReady
    {
        get => _checkDevicesAreReady; 
        set => SetProperty(ref _checkDevicesAreReady, value);
    }
    
    public bool CheckPrinterIsOffline
    {
        get => _checkPrinterIsOffline;
        set => SetProperty(ref _checkPrinterIsOffline, value);
    }

    public int? FragmentTimeout
    {
        get => _fragmentTimeout;
        set => SetProperty(ref _fragmentTimeout, value);
    }

    public ReaderConfig RFIDReader
    {
        get => _rfidReader; 
        set => SetProperty(ref _rfidReader, value);
    }

    public ReaderConfig SAMReader
    {
        get => _samReader;
        set => SetProperty(ref _samReader, value);
    }

    public ReaderConfig LFReader
    {
        get => _lfReader; 
        set => SetProperty(ref _lfReader, value);
    }

    public PrinterConfig Printer
    {
        get => _printer; 
        set => SetProperty(ref _printer, value);
    }

    public CardAutomateConfig Automate
    {
        get => _automate;
        set => SetProperty(ref _automate, value);
    }
}
