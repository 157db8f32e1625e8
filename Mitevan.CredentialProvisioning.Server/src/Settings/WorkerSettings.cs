namespace Mitevan.CredentialProvisioning.Server.Settings
{


    public class WorkerSettings
    {
        public string Address { get; set; } = "http://localhost";

        public WorkerPolicy Policy { get; set; }

        /// <summary>
        /// Public URL (or Address) the worker uses to connect to server.
        /// </summary>
        public string PublicAddress { get; set; }

        /// <summary>The shared API key (inline).</summary>
        public string ApiKey { get; set; }
        /// <summary>Path to a file containing the API key.</summary>
        public string ApiKeyFile { get; set; }

        /// <summary>
        /// The inline key wins over the file; returns null when neither is set or the file does not
        /// exist. File contents are returned untrimmed, so a trailing newline stays part of the
        /// key.
        /// </summary>
        public string GetApiKey() =>
            !string.IsNullOrEmpty(ApiKey) ? ApiKey :
            !string.IsNullOrEmpty(ApiKeyFile) && System.IO.File.Exists(ApiKeyFile) ?
                System.IO.File.ReadAllText(ApiKeyFile) : null;

        /// <summary>
        /// If true, the workers will use the server queue instead of its own local queue.
        /// </summary>
        public bool QueueFromServer { get; set; } = false;
    }

    public class WorkersSettings
    {
        public WorkerSettings RFID { get; set; } = new();
        public WorkerSettings Print { get; set; } = new();
        public WorkerSettings Biometric { get; set; } = new();

        /// <summary>
        /// Matching is exact and case-sensitive; any other value, including null, returns null.
        /// </summary>
        public WorkerSettings Get(string fragmentType)
        {
            if (fragmentType == "RFID")
                return RFID;
            else if (fragmentType == "Print")
                return Print;
            else if (fragmentType == "Biometric")
                return Biometric;
            return null;
        }
    }
}
