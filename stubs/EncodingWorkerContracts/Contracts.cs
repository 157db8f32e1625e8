// Stand-in for the contracts of the RFID encoding worker (its server is in no folder): the hub
// methods a client calls on the worker's "reader" hub, the methods the worker calls back on the
// client's readers, and the notifications a client raises while it works.
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Encoding.Worker.Contracts
{
    /// <summary>Methods of the worker's reader hub; each encoding call answers a process id.</summary>
    public interface IReaderHub
    {
        Task<string> Encode(string templateId, WorkerCredentialBase credential, bool waitRemoval);

        Task<string> EncodeFromQueue(string templateId, string itemId, bool waitRemoval);

        Task<string> GetAPIVersion();
    }

    /// <summary>
    /// Methods the worker calls on the client while it encodes. Readers are named by alias ("" for
    /// the RFID reader, "SAM" for the SAM reader), cards by the context id CreateCardContext gave.
    /// </summary>
    public interface IReaderClient
    {
        Task<bool> ConnectToCard(string alias);
        Task<bool> ReconnectToCard(string alias, int action);
        Task<bool> ConnectToReader(string alias);
        Task<string> CreateCardContext(string alias);
        Task DestroyCardContext(string alias, string contextId);
        Task DisconnectFromCard(string alias);
        Task DisconnectFromReader(string alias);
        Task<string> GetCardType(string alias, string contextId);
        Task<string> GetChipIdentifier(string alias, string contextId);
        Task<string> GetDeviceName(string alias);
        Task<string> GetDeviceType(string alias);
        Task<bool> IsConnectedToCard(string alias);
        Task<byte[]> SendRawCmd(string alias, string contextId, byte[] data);
        Task SetCardType(string alias, string cardType);
        Task<bool> WaitCardInsertion(string alias, uint maxwait);
        Task<bool> WaitCardRemoval(string alias, uint maxwait);
        Task NotifyProcessCompleted(string processId, ProvisioningState state);
        Task NotifyError(string processId, string message);
    }

    /// <summary>Progress and error messages raised while a process runs.</summary>
    public interface IProductionNotification
    {
        event EventHandler<string>? MessageNotified;

        event EventHandler<string>? ErrorNotified;
    }
}
