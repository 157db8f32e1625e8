using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Forms;
using Mitevan.CredentialProvisioning.Client.Library;

namespace Mitevan.CredentialProvisioning.JalmeMex
{
    /// <summary>
    /// Proxy to the single running instance of the local provisioning client; calls pass
    /// command-line style arguments to it.
    /// </summary>
    public class LCPClient : SingleSoftwareInstance
    {
        private static LCPClient _instance;

        protected LCPClient() : base(@"lcp/client-windows")
        {
            // The station only sends: the client's mutex, taken when no client runs, is given back
            // at once, on the thread that took it, so a client started later is the first instance.
            Dispose();
        }

        /// <summary>
        /// Lazily creates one shared instance; with createIfMissing false this returns null until
        /// some caller has created it. An instance made while no client ran refuses every request,
        /// so the next call makes a new one. The check is not locked, so concurrent first calls can
        /// create two instances.
        /// </summary>
        public static LCPClient GetSingleton(bool createIfMissing = true)
        {
            if ((_instance == null || _instance.IsFirstInstance) && createIfMissing)
            {
                _instance = new LCPClient();
            }

            return _instance;
        }

        public void Produce(string layout, IDictionary<string, string> fields)
        {
            // Each field becomes its own "--data key=value" pair, e.g. Layout=Front gives "--data
            // Layout=Front"; a null fields map sends only the production set.
            List<string> args = new List<string>{"produce", "--prodset", layout};
            if (fields != null)
            {
                foreach (var kvp in fields)
                {
                    args.Add("--data");
                    args.Add(string.Format("{0}={1}", kvp.Key, kvp.Value));
                }
            }

            PassArgumentsToFirstInstance(args.ToArray());
        }

        public byte[] Capture(string technology)
        {
            // Returns null when the hand-off fails or the client wrote no output; non-empty output
            // that is not valid Base64 throws FormatException.
            if (PassArgumentsToFirstInstance(new[] {"capture", "--technology", technology})
                && !string.IsNullOrEmpty(LatestOutput))
            {
                return System.Convert.FromBase64String(LatestOutput);
            }
            else
            {
                return null;
            }
        }
    }
}
