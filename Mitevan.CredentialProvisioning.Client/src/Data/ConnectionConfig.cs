/*
 * Holds the "Connection" settings: one server entry and one worker entry per fragment type. The
 * server entry has an address, username and password, a remote control flag, and SSL and proxy
 * sub-settings. The constructor and field initializers give every nested object a default, so none
 * is null unless a setter replaces it. WorkersConfig.Get looks up the worker settings for a
 * fragment type name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Mitevan.CredentialProvisioning.Worker.API;

namespace Mitevan.CredentialProvisioning.Client.Data;

public class ConnectionConfig : ConfigBase
{
    public const string Section = "Connection";

    public ConnectionConfig()
    {
        LCPServer = new ServerConfig();
        Workers = new WorkersConfig();
    }

    public ServerConfig LCPServer { get; set; }
    public WorkersConfig Workers { get; set; }

    public class ServerConfig : ObservableObject
    {
        /// <summary>
        /// Defaults point at a local server with empty username and password.
        /// </summary>
        private string _address = "http://localhost:5000";
        private string _username = string.Empty;
        private string _password = string.Empty;
        private bool _allowRemoteControl = true;
        private SslConnectionConfig _ssl = new SslConnectionConfig();
        private ProxyConnectionConfig _proxy = new ProxyConnectionConfig();

        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public bool AllowRemoteControl
        {
            get => _allowRemoteControl;
            set => SetProperty(ref _allowRemoteControl, value);
        }

        public SslConnectionConfig Ssl
        {
            get => _ssl;
            // Swapping in a new SslConnectionConfig notifies here; changes made inside that object
            // notify only on that object.
            set => SetProperty(ref _ssl, value);
        }

        public ProxyConnectionConfig Proxy
        {
            get => _proxy;
            set => SetProperty(ref _proxy, value);
        }
    }

    public class WorkersConfig : ObservableObject
    {
        
        /// <summary>
        /// Each worker entry is created with its own default address; its other settings keep
        /// WorkerConfig's defaults.
        /// </summary>
        private WorkerConfig _rfid = new WorkerConfig
        {
            Address = "http://localhost:5100"
        };

        public WorkerConfig RFID
        {
            get => _rfid;
            set => SetProperty(ref _rfid, value);
        }

        private WorkerConfig _print = new WorkerConfig()
        {
            Address = "http://localhost:4000"
        };

        public WorkerConfig Print
        {
            get => _print;
            set => SetProperty(ref _print, value);
        }
        
        
        private WorkerConfig _biometric = new WorkerConfig()
        {
            Address = "http://pipe:/biometric-worker"
        };

        public WorkerConfig Biometric
        {
            get => _biometric;
            set => SetProperty(ref _biometric, value);
        }
        
        /// <summary>
        /// Matches the three names exactly and case-sensitively; any other string, such as "rfid",
        /// returns null, so callers must handle a missing worker.
        /// </summary>
        public WorkerConfig? Get(string fragmentType)
        {
            switch (fragmentType)
            {
                case "RFID":
                    return RFID;
                case "Print":
                    return Print;
                case "Biometric":
                    return Biometric;
            }
            return null;
        }
    }
}
