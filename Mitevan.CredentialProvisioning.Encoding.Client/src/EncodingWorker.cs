/*
 * Runs one encoding job for the worker API through a ReaderHub and waits for the server to report
 * how it ended. Produce attaches a completion callback and a cancellation source to the shared
 * reader client. It then asks the hub to encode a queued item and waits on a semaphore that the
 * callback releases, bounded by MAX_TIMEOUT. Both attachments are removed again in finally.
 * Messages and errors from the reader client are forwarded as production logs in the encode
 * category, with errors at level "error".
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Client.Properties;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using Mitevan.CredentialProvisioning.Worker.API;
using System.Reflection;

namespace Mitevan.CredentialProvisioning.Encoding.Client
{
    public class EncodingWorker : CredentialProvisioning.Worker.API.Worker
    {
        protected readonly ReaderHub _readerHub;
        /// <summary>
        /// The value is in milliseconds, so 240 * 1000 is four minutes. It is static, so changing
        /// it affects every worker.
        /// </summary>
        public static int MAX_TIMEOUT { get; set; } = 240 * 1000;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType!);

        public EncodingWorker(IWorkerAPI api, ReaderHub readerHub)
            : base(api)
        {
            this._readerHub = readerHub;
            this._readerHub.Client.MessageNotified += EncodingWorker_MessageNotified;
            this._readerHub.Client.ErrorNotified += EncodingWorker_ErrorNotified;
        }

        private void EncodingWorker_MessageNotified(object? sender, string e)
        {
            OnMessageNotified(new ProductionLog()
            {
                Category = Resources.ProdCategoryEncodeFragment,
                Message = e,
            });
        }
        private void EncodingWorker_ErrorNotified(object? sender, string e)
        {
            OnMessageNotified(new ProductionLog()
            {
                Level = "error",
                Category = Resources.ProdCategoryEncodeFragment,
                Message = e,
            });
        }

        public override Task Connect()
        {
            return _readerHub.Start();
        }

        public override Task Disconnect()
        {
            return _readerHub.Stop();
        }

        public override async Task<ProvisioningState> Produce(string fragmentTemplateId, string itemId, CancellationTokenSource? cancel, bool isLatest = true, Func<Task>? onBeforeCompletion = null)
        {
            // Starts at zero with a maximum of one, so the wait below blocks until OnCompletion
            // releases it once.
            using var sph = new SemaphoreSlim(0, 1);
            // Keeps Completed until the callback overwrites it with the reported state.
            var state = ProvisioningState.Completed;

            async Task OnCompletion(object? sender, ProvisioningState e)
            {
                if (onBeforeCompletion != null)
                {
                    await onBeforeCompletion();
                }
                state = e;
                // Once the job's token is cancelled the release is skipped, and the wait below,
                // which uses the same token, throws instead.
                if (!(cancel?.Token.IsCancellationRequested ?? false))
                {
                    // A second release would exceed the maximum of one and throw
                    // SemaphoreFullException. A completion that arrives after Produce has returned
                    // finds the semaphore disposed by the using. Both cases are only logged.
                    try
                    {
                        sph.Release();
                    }
                    catch (SemaphoreFullException err)
                    {
                        log.Error("OnCompletion semaphore error.", err);
                    }
                    catch (ObjectDisposedException err)
                    {
                        log.Error("OnCompletion semaphore error.", err);
                    }
                }
            }

            this._readerHub.Client.Cancel = cancel;
            // Attached before the request is sent, so a completion reported right after the hub
            // call is not missed.
            this._readerHub.Client.ProcessCompleted += OnCompletion;
            try
            {
                //Send encoding request
                var processId = await this._readerHub.EncodeFromQueue(fragmentTemplateId, itemId, isLatest);
                // isLatest is sent as EncodeFromQueue's waitRemoval argument. An empty process id
                // stops the job before any waiting starts.
                if (string.IsNullOrEmpty(processId))
                {
                    throw new Exception("Wrong process identifier.");
                }

                var t1 = sph.WaitAsync(cancel?.Token ?? CancellationToken.None);
                // If the delay finishes first, control leaves the try, the cleanup runs and a
                // TimeoutException follows.
                if (await Task.WhenAny(t1, Task.Delay(MAX_TIMEOUT)) == t1)
                {
                    await t1;
                    return state;
                }
            }
            finally
            {
                // Clearing Cancel and detaching the callback keep this job's token and state from
                // affecting later jobs on the shared client.
                this._readerHub.Client.Cancel = null;
                this._readerHub.Client.ProcessCompleted -= OnCompletion;
            }
            throw new TimeoutException("The encoding process took longer than expected.");
        }
    }
}
