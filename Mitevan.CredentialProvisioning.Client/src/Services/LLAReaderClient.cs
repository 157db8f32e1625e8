/*
 * Lets a SignalR hub drive local LibLogicalAccess readers step by step: it connects, opens card
 * contexts, sends raw commands and waits for card insertion or removal. Readers are keyed by
 * alias, with "" for the required RFID reader and "SAM" for the optional one. The four
 * dictionaries share these keys; InitReader fills them together and UnInitReaders empties them.
 * Chips are stored per alias under GUID context ids that the server receives from
 * CreateCardContext and passes back. The Cancel token, set by a caller such as EncodingWorker, is
 * checked in connection, command and wait calls, and NotifyError cancels it. Completion reports
 * reach subscribers through the async ProcessCompleted handler.
 */
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Client.Properties;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Worker.Contracts;
using LibLogicalAccess;
using LibLogicalAccess.Reader;
using Microsoft.AspNetCore.SignalR.Client;
using System.Reflection;

namespace Mitevan.CredentialProvisioning.Client.Services;

/// <summary>
/// LibLogicalAccess reader client.
/// </summary>
public class LLAReaderClient : IReaderClient, IProductionNotification
{
    /// <summary>
    /// <see cref="log4net.ILog"/> instance.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType!);

    /// <summary>
    /// Reader configurations.
    /// </summary>
    protected readonly IDictionary<string, DevicesConfig.LLAConfig> _readerConfigs;

    /// <summary>
    /// <see cref="ReaderProvider"/> instances.
    /// </summary>
    protected readonly IDictionary<string, ReaderProvider> _readerProviders;

    /// <summary>
    /// <see cref="ReaderUnit"/> instances.
    /// </summary>
    protected readonly IDictionary<string, ReaderUnit> _readerUnits;

    /// <summary>
    /// <see cref="Chip"/> instances.
    /// </summary>
    protected readonly IDictionary<string, IDictionary<string, Chip>> _chips;

    /// <summary>
    /// SignalR <see cref="HubConnection"/> instance.
    /// </summary>
    protected readonly HubConnection _hub;

    /// <summary>
    /// Handlers invoked when a process is completed.
    /// </summary>
    public AsyncEventHandler<ProvisioningState>? ProcessCompleted;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="hub">SignalR <see cref="HubConnection"/> instance.</param>
    public LLAReaderClient(HubConnection hub)
    {
        // All four maps use the reader alias as key, and _chips nests a second map from context id
        // to Chip.
        _readerConfigs = new Dictionary<string, DevicesConfig.LLAConfig>();
        _readerProviders = new Dictionary<string, ReaderProvider>();
        _readerUnits = new Dictionary<string, ReaderUnit>();
        _chips = new Dictionary<string, IDictionary<string, Chip>>();

        _hub = hub;

        BindHub();
    }

    /// <summary>
    /// Gets or sets a <see cref="CancellationTokenSource"/> for the actions.
    /// </summary>
    public CancellationTokenSource? Cancel { get; set; }

    /// <inheritdoc/>
    public event EventHandler<string>? MessageNotified;

    /// <summary>
    /// Notifies when a message is produced.
    /// </summary>
    /// <param name="msg">Message.</param>
    protected void OnMessageNotified(string msg)
    {
        log.Debug(msg);
        MessageNotified?.Invoke(this, msg);
    }

    /// <inheritdoc/>
    public event EventHandler<string>? ErrorNotified;

    /// <summary>
    /// Notifies when a error is produced.
    /// </summary>
    /// <param name="msg">Message.</param>
    protected void OnErrorNotified(string msg)
    {
        log.Error(msg);
        ErrorNotified?.Invoke(this, msg);
    }

    /// <summary>
    /// Invokes the <see cref="ProcessCompleted"/> event handlers.
    /// </summary>
    /// <param name="state"><see cref="ProvisioningState"/>.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected async Task OnProcessCompleted(ProvisioningState state)
    {
        // When nothing has subscribed, ProcessCompleted is null and an already completed task is
        // awaited. Otherwise the handlers run one after another.
        await (ProcessCompleted?.InvokeAsync(this, state) ?? Task.CompletedTask);
    }

    /// <summary>
    /// Connects the methods.
    /// </summary>
    private void BindHub()
    {
        // The type arguments give the parameters of each hub method, followed by the result type
        // returned to the server for methods that have one.
        _hub.On<string, bool>("ConnectToCard", ConnectToCard);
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

        // These two handlers do not touch a reader; they receive process outcomes from the server.
        _hub.On<string, ProvisioningState>("NotifyProcessCompleted", NotifyProcessCompleted);
        _hub.On<string, string>("NotifyError", NotifyError);
    }

    /// <inheritdoc/>
    public void InitReaders(DevicesConfig.LLAConfig? rfidReader, DevicesConfig.LLAConfig? samReader)
    {
        // Clearing first lets InitReaders run repeatedly, because InitReader adds keys with Add,
        // which throws on a duplicate alias.
        UnInitReaders();

        if (rfidReader == null || !rfidReader.Enabled)
            throw new Exception("The related RFID reader is not configured.");

        // The empty alias is the RFID reader's key, so hub calls aimed at it must pass "".
        InitReader(string.Empty, rfidReader);

        if (samReader != null && samReader.Enabled)
            InitReader("SAM", samReader);
    }

    /// <summary>
    /// Initialize <see cref="ReaderProvider"/> and <see cref="ReaderUnit"/>.
    /// </summary>
    /// <param name="alias">Reader alias.</param>
    /// <param name="reader">LLA reader configuration.</param>
    protected void InitReader(string alias, DevicesConfig.LLAConfig reader)
    {
        log.Info($"Initializing reader with alias `{alias}`...");

        ReaderProvider provider = LibraryManager.getInstance().getReaderProvider(reader.ReaderProvider);
        if (provider == null)
            throw new Exception($"Cannot initialize reader provider `{reader.ReaderProvider}`");

        // The reader list is refreshed before the lookup by name so that it matches the devices
        // currently attached.
        provider.refreshReaderList();

        ReaderUnit? readerUnit = null;
        // With no unit name configured, the provider creates a unit itself. Otherwise the first
        // listed reader with exactly that name is used, and none found gives null and the
        // exception below.
        if (string.IsNullOrEmpty(reader.ReaderUnit))
        {
            readerUnit = provider.createReaderUnit();
        }
        else
        {
            readerUnit = provider.getReaderList().Where(r => r.getName() == reader.ReaderUnit).FirstOrDefault();
        }

        if (readerUnit == null)
            throw new Exception($"Cannot found/initialize reader `{reader.ReaderUnit}`.");

        // The skip-CSN setting only takes effect on PC/SC units that return a configuration; other
        // unit types ignore it.
        if (reader.SkipCSNRead)
        {
            if (readerUnit is PCSCReaderUnit pcscRU)
            {
                PCSCReaderUnitConfiguration? cfg = pcscRU.getPCSCConfiguration();
                if (cfg != null)
                {
                    cfg.setSkipCSN(reader.SkipCSNRead);
                    pcscRU.setConfiguration(cfg);
                }
            }
        }

        // Nothing is added until every step above has succeeded, so a failed InitReader leaves the
        // maps without that alias.
        _readerConfigs.Add(alias, reader);
        _readerProviders.Add(alias, provider);
        _readerUnits.Add(alias, readerUnit);
        _chips.Add(alias, new Dictionary<string, Chip>());

        log.Info($"Reader with alias `{alias}` initialized.");
    }

    /// <summary>
    /// Uninitialize <see cref="ReaderProvider"/> and <see cref="ReaderUnit"/>.
    /// </summary>
    public void UnInitReaders()
    {
        log.Info("Uninitializing readers...");

        // Clearing _chips as well drops every card context, so context ids issued earlier stop
        // resolving.
        _readerUnits.Clear();
        foreach (ReaderProvider provider in _readerProviders.Values)
        {
            provider.release();
        }
        _readerProviders.Clear();
        _readerConfigs.Clear();
        _chips.Clear();

        log.Info("Readers uninitialized.");
    }

    /// <summary>
    /// Gets the <see cref="DevicesConfig.LLAConfig"/> reader configuration by the alias.
    /// </summary>
    /// <param name="alias">Reader alias.</param>
    /// <exception cref="Exception"></exception>
    public DevicesConfig.LLAConfig GetReaderConfig(string alias)
    {
        // The getters throw a plain Exception for an unknown alias, and it surfaces in the hub
        // call that asked for the reader.
        if (!_readerConfigs.ContainsKey(alias))
            throw new Exception($"Cannot found the reader configuration with alias `{alias}`.");

        return _readerConfigs[alias];
    }

    /// <summary>
    /// Gets the <see cref="ReaderUnit"/> reader by the alias.
    /// </summary>
    /// <param name="alias">Reader alias.</param>
    /// <exception cref="Exception"></exception>
    public ReaderUnit GetReaderUnit(string alias)
    {
        if (!_readerUnits.ContainsKey(alias))
            throw new Exception($"Cannot found the reader with alias `{alias}`.");

        return _readerUnits[alias];
    }

    /// <summary>
    /// Gets the <see cref="Chip"/> chip by the alias and card context.
    /// </summary>
    /// <param name="alias">Reader alias.</param>
    /// <param name="contextId">GUID of card context.</param>
    /// <exception cref="Exception"></exception>
    public Chip GetChip(string alias, string contextId)
    {
        // The lookup has two levels: the alias must be initialised, then the context id must exist
        // under that alias.
        if (!_chips.ContainsKey(alias))
            throw new Exception($"Cannot found the reader with alias `{alias}`.");

        if (!_chips[alias].ContainsKey(contextId))
            throw new Exception($"Cannot found the chip with contexts `{contextId}`.");

        return _chips[alias][contextId];
    }

    #region Hub methods

    /// <inheritdoc/>
    public Task<bool> ConnectToCard(string alias)
    {
        log.Info($"Reader `{alias}` - Connect to card");

        // Cancellation is checked only before the connect call; a connect already in progress is
        // not interrupted.
        Cancel?.Token.ThrowIfCancellationRequested();

        return Task.FromResult(GetReaderUnit(alias).connect());
    }

    /// <inheritdoc/>
    public Task<bool> ConnectToReader(string alias)
    {
        log.Info($"Reader `{alias}` - Connect to reader");

        return Task.FromResult(GetReaderUnit(alias).connectToReader());
    }

    /// <inheritdoc/>
    public Task<string> CreateCardContext(string alias)
    {
        log.Info($"Reader `{alias}` - Create card context...");
        // Each call stores the current chip under a new GUID string, so one physical card can hold
        // several contexts until each is destroyed.
        Chip chip = GetReaderUnit(alias).getSingleChip() ?? throw new Exception("Cannot get connected chip.");
        string contextId = Guid.NewGuid().ToString();
        _chips[alias].Add(contextId, chip);
        log.Info($"Reader `{alias}` - Card context `{contextId}` created.");
        return Task.FromResult(contextId);
    }

    /// <inheritdoc/>
    public Task DestroyCardContext(string alias, string contextId)
    {
        log.Info($"Reader `{alias}` - Destroy card context `{contextId}`");
        // Called only to throw for an unknown alias or context before the removal.
        GetChip(alias, contextId);
        _chips[alias].Remove(contextId);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task DisconnectFromCard(string alias)
    {
        log.Info($"Reader `{alias}` - Disconnect from card");

        GetReaderUnit(alias).disconnect();
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task DisconnectFromReader(string alias)
    {
        log.Info($"Reader `{alias}` - Disconnect from reader");

        GetReaderUnit(alias).disconnectFromReader();
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<string> GetCardType(string alias, string contextId)
    {
        log.Info($"Reader `{alias}` - Get card type for card context `{contextId}`");

        return Task.FromResult(GetChip(alias, contextId).getCardType());
    }

    /// <inheritdoc/>
    public Task<string> GetChipIdentifier(string alias, string contextId)
    {
        log.Info($"Reader `{alias}` - Get chip identifier for card context `{contextId}`");

        // The identifier bytes become uppercase hex with no separators, for example 0x04, 0xA1
        // becomes "04A1".
        return Task.FromResult(Convert.ToHexString(GetChip(alias, contextId).getChipIdentifier().ToArray()));
    }

    /// <inheritdoc/>
    public Task<string> GetDeviceName(string alias)
    {
        log.Info($"Reader `{alias}` - Get device name");

        return Task.FromResult(GetReaderUnit(alias).getConnectedName());
    }

    /// <inheritdoc/>
    public Task<string> GetDeviceType(string alias)
    {
        log.Info($"Reader `{alias}` - Get device type");

        return Task.FromResult(GetReaderUnit(alias).getRPType());
    }

    /// <inheritdoc/>
    public Task<bool> IsConnectedToCard(string alias)
    {
        log.Info($"Reader `{alias}` - Is connected to card");

        return Task.FromResult(GetReaderUnit(alias).isConnected());
    }

    /// <inheritdoc/>
    public Task<byte[]?> SendRawCmd(string alias, string contextId, byte[] data)
    {
        log.Info($"Reader `{alias}` - Sending command for card context `{contextId}`...");
        Cancel?.Token.ThrowIfCancellationRequested();

        Commands com = GetChip(alias, contextId).getCommands() ?? throw new Exception("No commands associated to the chip.");

        // Sends the card-communication message through OnMessageNotified, which EncodingWorker
        // forwards as a production log entry.
        OnMessageNotified(Resources.CardCommunication);
        ByteVector? response = null;
        try
        {
            // On a CustomException, the transport's last result is used as the response, so the
            // card's reply still reaches the server. The exception is rethrown only when that
            // result is null or empty.
            response = com.getReaderCardAdapter().sendCommand(new ByteVector(data));
        }
        catch (CustomException cex)
        {
            log.Info("Command error.", cex);
            response = com.getReaderCardAdapter().getDataTransport().getLastResult();
            if (response == null || response.Count == 0)
                throw cex;
        }

        // A null response is sent to the server as null rather than as an empty array.
        if (response == null) return Task.FromResult<byte[]?>(null);

        return Task.FromResult<byte[]?>(response.ToArray());
    }

    /// <inheritdoc/>
    public Task SetCardType(string alias, string cardType)
    {
        log.Info($"Reader `{alias}` - Set card type");
        GetReaderUnit(alias).setCardType(cardType);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task<bool> WaitCardInsertion(string alias, uint maxwait)
    {
        log.Info($"Reader `{alias}` - Waiting card insertion ({maxwait}ms)...");
        OnMessageNotified(Resources.WaitCardInsertion);

        ReaderUnit readerUnit = GetReaderUnit(alias);

        // The card is polled in 100 ms steps, and elapsed counts 100 per step rather than measured
        // time. With maxwait 250, elapsed reaches 100, 200, then 300 and stops after three polls.
        // A maxwait of 0 loops until a card appears or the token is cancelled.
        bool result = false;
        uint elapsed = 0;
        // Cancel is copied once, so replacing the property during the wait does not affect this
        // loop.
        CancellationTokenSource? cancel = Cancel;

        do
        {
            cancel?.Token.ThrowIfCancellationRequested();

            result = readerUnit.waitInsertion(100);

            elapsed += 100;

        } while (!result && (elapsed < maxwait || maxwait == 0));

        if (result)
        {
            log.Info($"Reader `{alias}` - Card inserted.");
            OnMessageNotified(Resources.CardInserted);
        }

        return Task.FromResult(result);
    }

    /// <inheritdoc/>
    public Task<bool> WaitCardRemoval(string alias, uint maxwait)
    {
        log.Info($"Reader `{alias}` - Waiting card removal ({maxwait}ms)...");

        // This test uses the requested maxwait, before any override from the configuration below.
        if (maxwait == 0 || maxwait > 50)
            OnMessageNotified(Resources.WaitCardRemoval);

        // With maxwait set to 1, the do-while still polls once: elapsed becomes 100, which is not
        // below 1, so the loop ends after a single 100 ms check.
        if (!GetReaderConfig(alias).WaitCardRemoval)
        {
            maxwait = 1;
            log.Info($"Reader `{alias}` - Don't wait for card removal configured, maxwait changed to 1ms.");
        }

        ReaderUnit readerUnit = GetReaderUnit(alias);

        bool result = false;
        uint elapsed = 0;
        CancellationTokenSource? cancel = Cancel;

        do
        {
            cancel?.Token.ThrowIfCancellationRequested();

            result = readerUnit.waitRemoval(100);

            elapsed += 100;

        } while (!result && (elapsed < maxwait || maxwait == 0));

        if (result)
        {
            log.Info($"Reader `{alias}` - Card removed.");
            OnMessageNotified(Resources.CardRemoved);
        }

        return Task.FromResult(result);
    }

    /// <inheritdoc/>
    public Task NotifyProcessCompleted(string processId, ProvisioningState state)
    {
        // The handlers are started but not awaited, so the hub call returns at once, and errors
        // from the handlers are not observed here.
        _ = OnProcessCompleted(state);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    public Task NotifyError(string processId, string message)
    {
        // An empty or null message is ignored completely: nothing is logged, no completion is
        // reported and nothing is cancelled.
        if (!string.IsNullOrEmpty(message))
        {
            OnErrorNotified(message);
            // wait a second before cancelling
            Thread.Sleep(1000);
            // notify the worker of completion with error before cancelling
            _ = NotifyProcessCompleted(processId, ProvisioningState.Error);
            // Cancel fires without waiting for the completion handlers started just before. An
            // EncodingWorker handler that reaches its cancellation check after this point records
            // Error but skips releasing its semaphore.
            Cancel?.Cancel();
        }
        return Task.CompletedTask;
    }

    #endregion
}
