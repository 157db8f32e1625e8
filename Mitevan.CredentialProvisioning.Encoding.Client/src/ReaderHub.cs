/*
 * Wraps the SignalR connection to the encoding server. Start and Stop open and close the
 * connection. Encode, EncodeFromQueue and GetAPIVersion invoke the server methods of the same
 * names and return their string results. The LLAReaderClient is built on the same connection in
 * the constructor, so its handlers are registered before Start.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using Microsoft.AspNetCore.SignalR.Client;

namespace Mitevan.CredentialProvisioning.Encoding.Client
{
    public class ReaderHub : IReaderHub
    {
        public LLAReaderClient Client { get; private set; }
        protected readonly HubConnection _hub;
        public ReaderHub(HubConnection hub)
        {
            _hub = hub;
            Client = new LLAReaderClient(hub);
        }

        public Task Start()
        {
            return _hub.StartAsync();
        }

        public Task Stop()
        {
            return _hub.StopAsync();
        }

        public Task<string> Encode(string templateId, WorkerCredentialBase credential, bool waitRemoval = true)
        {
            return _hub.InvokeAsync<string>("Encode", templateId, credential, waitRemoval);
        }

        /// <summary>
        /// EncodingWorker treats the returned string as the process id and rejects an empty one.
        /// </summary>
        public Task<string> EncodeFromQueue(string templateId, string itemId, bool waitRemoval = true)
        {
            return _hub.InvokeAsync<string>("EncodeFromQueue", templateId, itemId, waitRemoval);
        }

        public Task<string> GetAPIVersion()
        {
            return _hub.InvokeAsync<string>("GetAPIVersion");
        }
    }
}
