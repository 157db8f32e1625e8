/*
 * Lets the encoding server drive local card readers over a SignalR connection. BindHub registers
 * one handler per server message, so the server calls ConnectToCard, SendRawCmd and the rest by
 * name with a reader alias and receives their results. InitReaders must run first. It fills four
 * dictionaries keyed by alias ("" for the RFID reader, "SAM" for the optional SAM reader) with the
 * config, provider, unit and an empty chip table. CreateCardContext stores the connected chip
 * under a new GUID, and later chip calls refer to it by that context id.
 */
using LibLogicalAccess;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Client.Properties;
using Microsoft.AspNetCore.SignalR.Client;
using System.Reflection;

namespace Mitevan.CredentialProvisioning.Encoding.Client
{
    public class LLAReaderClient : IReaderClient, IProductionNotification
    {
        protected readonly IDictionary<string, LLAConfig> _readerConfigs;
        protected readonly IDictionary<string, ReaderProvider> _readerProviders;
        protected readonly IDictionary<string, ReaderUnit> _readerUnits;
        /// <summary>
        /// For each alias, chips are keyed by the context ids that CreateCardContext hands out.
        /// </summary>
        protected readonly IDictionary<string, IDictionary<string, Chip>> _chips;
        protected readonly HubConnection _hub;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType!);

        /// <summary>
        /// An AsyncEventHandler, so `+=` creates it on first use and each subscriber is awaited in
        /// turn.
        /// </summary>
        public AsyncEventHandler<ProvisioningState>? ProcessCompleted;

        public LLAReaderClient(HubConnection hub)
        {
            _readerConfigs = new Dictionary<string, LLAConfig>();
            _readerProviders = new Dictionary<string, ReaderProvider>();
            _readerUnits = new Dictionary<string, ReaderUnit>();
            _chips = new Dictionary<string, IDictionary<string, Chip>>();
            _hub = hub;
            BindHub();
        }

        public event EventHandler<string>? MessageNotified;
        protected void OnMessageNotified(string msg)
        {
            log.Debug(msg);
            if (MessageNotified != null)
            {
                MessageNotified(this, msg);
            }
        }

        public event EventHandler<string>? ErrorNotified;
        protected void OnErrorNotified(string msg)
        {
            log.Error(msg);
            if (ErrorNotified != null)
            {
                ErrorNotified(this, msg);
            }
        }

        /// <summary>
        /// Set by the owner for the duration of a job. When it is null, no cancellation checks are
        /// made.
        /// </summary>
        public CancellationTokenSource? Cancel { get; set; }

        protected async Task OnProcessCompleted(ProvisioningState state)
        {
            if (ProcessCompleted != null)
            {
                await ProcessCompleted.InvokeAsync(this, state);
            }
        }

        private void BindHub()
        {
            // Each name must match what the server sends. The type arguments list the handler's
            // parameters and, for handlers that return a value, the result type sent back, as with
            // SendRawCmd returning bytes.
            _hub.On<string, bool>("ConnectToCard", ConnectToCard);
            _hub.On<string, int, bool>("ReconnectToCard", ReconnectToCard);
            _hub.On<string, bool>("ConnectToReader", ConnectToReader);
            _hub.On<string, string>("CreateCardContext", CreateCardContext);
            _hub.On<string, string>("DestroyCardContext", DestroyCardContext);
            _hub.On<string>("DisconnectFromCard", DisconnectFromCard);
            _hub.On<string>("DisconnectFromReader", DisconnectFromReader);
            _hub.On<string, string, string>("GetCardType", GetCardType);
            _hub.On<string, string, string>("GetChipIdentifier", GetChipIdentifier);
            _hub.On<string, string>("GetDeviceName", GetDeviceName);
            _hub.On<string, string>("GetDeviceType", GetDeviceType);
            _hub.On<string, bool>("IsConnectedToCard", IsConnectedToCard);
            _hub.On<string, string, byte[], byte[]>("SendRawCmd", SendRawCmd);
            _hub.On<string, string>("SetCardType", SetCardType);
            _hub.On<string, uint, bool>("WaitCardInsertion", WaitCardInsertion);
            _hub.On<string, uint, bool>("WaitCardRemoval", WaitCardRemoval);
            _hub.On<string, ProvisioningState>("NotifyProcessCompleted", NotifyProcessCompleted);
            _hub.On<string, string>("NotifyError", NotifyError);
        }

        /// <summary>
        /// Clears the readers from any earlier call first, so the dictionary Add calls do not meet
        /// existing keys. If the RFID reader is rejected, no reader remains initialized.
        /// </summary>
        public void InitReaders(LLAConfig? rfidReader, LLAConfig? samReader)
        {
            UnInitReaders();

            // An RFID reader is required; the SAM reader is skipped when it is missing or disabled.
            if (rfidReader == null || !rfidReader.Enabled)
            {
                throw new Exception("The related RFID reader is not configured.");
            }
            InitReader(string.Empty, rfidReader);

            if (samReader != null && samReader.Enabled)
            {
                InitReader("SAM", samReader);
            }
        }

        protected void InitReader(string alias, LLAConfig reader)
        {
            log.Info($"Initializing reader with alias `{alias}`...");

            var prv = LibraryManager.getInstance().getReaderProvider(reader.ReaderProvider);
            if (prv == null)
            {
                throw new Exception($"Cannot initialize reader provider `{reader.ReaderProvider}`");
            }
            // The list is refreshed before getReaderList is searched, so a named unit is matched
            // against the current devices.
            prv.refreshReaderList();

            ReaderUnit? ru = null;
            if (string.IsNullOrEmpty(reader.ReaderUnit))
            {
                ru = prv.createReaderUnit();
            }
            else
            {
                // Matches the exact name. When nothing matches, the result is null and the
                // exception below is thrown.
                ru = prv.getReaderList().Where(r => r.getName() == reader.ReaderUnit).FirstOrDefault();
            }
            if (ru == null)
            {
                throw new Exception($"Cannot found/initialize reader `{reader.ReaderUnit}`.");
            }

            if (reader.SkipCSNRead)
            {
                // Only PC/SC units receive the skip-CSN setting; for other unit types it has no
                // effect.
                if (ru is LibLogicalAccess.Reader.PCSCReaderUnit pcsc)
                {
                    var config = pcsc.getPCSCConfiguration();
                    if (config != null)
                    {
                        config.setSkipCSN(reader.SkipCSNRead);
                        pcsc.setConfiguration(config);
                    }
                }
            }

            // Entries are added only after every check has passed, so a failed InitReader leaves
            // nothing behind for that alias.
            _readerConfigs.Add(alias, reader);
            _readerProviders.Add(alias, prv);
            _readerUnits.Add(alias, ru);
            _chips.Add(alias, new Dictionary<string, Chip>());
            log.Info($"Reader with alias `{alias}` initialized.");
        }

        public void UnInitReaders()
        {
            log.Info($"Uninitializing readers...");
            // Each provider is released after the unit table is emptied. The chip table is dropped
            // as well, so earlier context ids no longer resolve.
            _readerUnits.Clear();
            foreach (var pro in _readerProviders.Values)
            {
                pro.release();
            }
            _readerProviders.Clear();
            _readerConfigs.Clear();
            _chips.Clear();
            log.Info($"Readers uninitialized.");
        }

        public LLAConfig GetReaderConfig(string alias)
        {
            if (!_readerConfigs.ContainsKey(alias))
            {
                throw new Exception($"Cannot found the reader configuration with alias `{alias}`.");
            }
            return _readerConfigs[alias];
        }

        public ReaderUnit GetReaderUnit(string alias)
        {
            if (!_readerUnits.ContainsKey(alias))
            {
                throw new Exception($"Cannot found the reader with alias `{alias}`.");
            }
            return _readerUnits[alias];
        }

        /// <summary>
        /// Separate checks give different errors for an unknown alias and an unknown context.
        /// </summary>
        public Chip GetChip(string alias, string contextId)
        {
            if (!_chips.ContainsKey(alias))
            {
                throw new Exception($"Cannot found the reader with alias `{alias}`.");
            }
            if (!_chips[alias].ContainsKey(contextId))
            {
                throw new Exception($"Cannot found the chip with contexts `{contextId}`.");
            }
            return _chips[alias][contextId];
        }

        public Task<bool> ConnectToCard(string alias)
        {
            log.Info($"Reader `{alias}` - Connect to card");
            // Throws OperationCanceledException once the job's token is cancelled, before the card
            // is touched.
            Cancel?.Token.ThrowIfCancellationRequested();
            return Task.FromResult(
                GetReaderUnit(alias).connect());
        }

        public Task<bool> ReconnectToCard(string alias, int action)
        {
            log.Info($"Reader `{alias}` - Reconnect to card");
            Cancel?.Token.ThrowIfCancellationRequested();
            return Task.FromResult(
                GetReaderUnit(alias).reconnect(action));
        }

        public Task<bool> ConnectToReader(string alias)
        {
            log.Info($"Reader `{alias}` - Connect to reader");
            return Task.FromResult(
                GetReaderUnit(alias).connectToReader());
        }

        public Task<string> CreateCardContext(string alias)
        {
            log.Info($"Reader `{alias}` - Create card context...");
            // Takes the chip from the connected unit. The GUID id keeps several contexts on one
            // reader apart.
            var chip = GetReaderUnit(alias).getSingleChip();
            if (chip == null)
            {
                throw new Exception("Cannot get connected chip.");
            }
            var cid = Guid.NewGuid().ToString();
            _chips[alias].Add(cid, chip);
            log.Info($"Reader `{alias}` - Card context `{cid}` created.");
            return Task.FromResult(cid);
        }

        public Task DestroyCardContext(string alias, string contextId)
        {
            log.Info($"Reader `{alias}` - Destroy card context `{contextId}`");
            // The lookup throws for an unknown alias or context, so removal happens only for an
            // existing entry.
            var _ = GetChip(alias, contextId);
            _chips[alias].Remove(contextId);
            return Task.CompletedTask;
        }

        public Task DisconnectFromCard(string alias)
        {
            log.Info($"Reader `{alias}` - Disconnect from card");
            GetReaderUnit(alias).disconnect();
            return Task.CompletedTask;
        }

        public Task DisconnectFromReader(string alias)
        {
            log.Info($"Reader `{alias}` - Disconnect from reader");
            GetReaderUnit(alias).disconnectFromReader();
            return Task.CompletedTask;
        }

        public Task<string> GetCardType(string alias, string contextId)
        {
            log.Info($"Reader `{alias}` - Get card type for card context `{contextId}`");
            return Task.FromResult(
                GetChip(alias, contextId).getCardType());
        }

        public Task<string> GetChipIdentifier(string alias, string contextId)
        {
            log.Info($"Reader `{alias}` - Get chip identifier for card context `{contextId}`");
            // Convert.ToHexString gives uppercase pairs with no separators; for example, bytes 04
            // A1 become "04A1".
            return Task.FromResult(
                Convert.ToHexString(GetChip(alias, contextId).getChipIdentifier().ToArray()));
        }

        public Task<string> GetDeviceName(string alias)
        {
            log.Info($"Reader `{alias}` - Get device name");
            return Task.FromResult(
                GetReaderUnit(alias).getConnectedName());
        }

        public Task<string> GetDeviceType(string alias)
        {
            log.Info($"Reader `{alias}` - Get device type");
            return Task.FromResult(
                GetReaderUnit(alias).getRPType());
        }

        public Task<bool> IsConnectedToCard(string alias)
        {
            log.Info($"Reader `{alias}` - Is connected to card");
            return Task.FromResult(
                GetReaderUnit(alias).isConnected());
        }

        public Task<byte[]> SendRawCmd(string alias, string contextId, byte[] data)
        {
            log.Info($"Reader `{alias}` - Sending command for card context `{contextId}`...");
            Cancel?.Token.ThrowIfCancellationRequested();

            var cmd = GetChip(alias, contextId).getCommands();
            if (cmd == null)
            {
                throw new Exception("No commands associated to the chip.");
            }

            // Raised before each command so the production log shows that the card is in use.
            OnMessageNotified(Resources.CardCommunication);

            ByteVector? res = null;
            // If sendCommand throws CustomException, the data transport's last result is returned
            // when it holds bytes. Only an empty or missing result makes the exception propagate.
            try
            {
                res = cmd.getReaderCardAdapter().sendCommand(new ByteVector(data));
            }
            catch (CustomException err)
            {
                log.Info($"Command error.", err);
                res = cmd.getReaderCardAdapter().getDataTransport().getLastResult();
                if (res == null || res.Count == 0)
                {
                    throw err;
                }
            }

            // A null response is sent back to the server as null.
            if (res == null)
            {
                return Task.FromResult<byte[]?>(null)!;
            }
            return Task.FromResult(res.ToArray());
        }

        public Task SetCardType(string alias, string cardType)
        {
            log.Info($"Reader `{alias}` - Set card type");
            GetReaderUnit(alias).setCardType(cardType);
            return Task.CompletedTask;
        }

        public Task<bool> WaitCardInsertion(string alias, uint maxwait)
        {
            log.Info($"Reader `{alias}` - Waiting card insertion ({maxwait}ms)...");
            OnMessageNotified(Resources.WaitCardInsertion);
            var ru = GetReaderUnit(alias);
            bool ok = false;
            uint tm = 0;
            // Read once, so the loop keeps the token it started with even if Cancel is replaced
            // while it runs.
            var cancel = Cancel;
            // Polls in 100 ms steps and checks cancellation between steps; the do-while makes at
            // least one poll. A maxwait of 0 keeps waiting until a card arrives or the job is
            // cancelled. Other values round up to the next step: maxwait 250 polls at tm 100, 200
            // and 300, then stops.
            do
            {
                cancel?.Token.ThrowIfCancellationRequested();
                ok = ru.waitInsertion(100);
                tm += 100;
            }
            while (!ok && (tm < maxwait || maxwait == 0));

            if (ok)
            {
                log.Info($"Reader `{alias}` - Card inserted.");
                OnMessageNotified(Resources.CardInserted);
            }

            return Task.FromResult(ok);
        }

        public Task<bool> WaitCardRemoval(string alias, uint maxwait)
        {
            log.Info($"Reader `{alias}` - Waiting card removal ({maxwait}ms)...");
            // Waits of 1 to 50 ms do not post the removal prompt.
            if (maxwait == 0 || maxwait > 50)
            {
                OnMessageNotified(Resources.WaitCardRemoval);
            }
            if (!GetReaderConfig(alias).WaitCardRemoval)
            {
                // With maxwait 1, a single 100 ms poll runs and the loop then ends, because a tm
                // of 100 is not below 1.
                maxwait = 1;
                log.Info($"Reader `{alias}` - Don't wait for card removal configured, maxwait changed to 1ms.");
            }

            var ru = GetReaderUnit(alias);
            bool ok = false;
            uint tm = 0;
            var cancel = Cancel;
            do
            {
                cancel?.Token.ThrowIfCancellationRequested();
                ok = ru.waitRemoval(100);
                tm += 100;
            }
            while (!ok && (tm < maxwait || maxwait == 0));

            if (ok)
            {
                log.Info($"Reader `{alias}` - Card removed.");
                OnMessageNotified(Resources.CardRemoved);
            }

            return Task.FromResult(ok);
        }

        /// <summary>
        /// Awaits every ProcessCompleted subscriber before the server's call completes.
        /// </summary>
        public async Task NotifyProcessCompleted(string processId, ProvisioningState state)
        {
            await OnProcessCompleted(state);
        }

        public async Task NotifyError(string processId, string message)
        {
            // An empty message is ignored entirely: no error, no completion and no cancellation.
            if (!string.IsNullOrEmpty(message))
            {
                OnErrorNotified(message);

                // Blocks the calling thread for one second before failure is reported.
                System.Threading.Thread.Sleep(1000);
                // Completion is raised before Cancel.Cancel(). EncodingWorker's callback releases
                // its semaphore only while the token is not cancelled, so this order lets a
                // waiting Produce call return Failed.
                await NotifyProcessCompleted(processId, ProvisioningState.Failed);

                Cancel?.Cancel();
            }
        }
    }
}
