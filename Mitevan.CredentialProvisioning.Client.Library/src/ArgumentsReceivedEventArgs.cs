using System;

namespace Mitevan.CredentialProvisioning.Client.Library
{
    /// <summary>
    /// Event args for the ArgumentsReceived event.
    /// The provided Args value is a string array representing the received arguments.
    /// Set the Result field to false to indicate that the arguments were not processed successfully.
    /// </summary>
    public class ArgumentsReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments received from the other instance
        /// </summary>
        public string[] Args { get; set; }
        /// <summary>
        /// Result of the arguments processing
        /// </summary>
        public bool Result { get; set; } = true;

        /// <summary>
        /// Output of the arguments processing
        /// </summary>
        public string Output { get; set; } = string.Empty;
    }
}
