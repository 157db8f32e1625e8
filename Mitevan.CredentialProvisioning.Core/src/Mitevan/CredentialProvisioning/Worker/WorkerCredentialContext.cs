using Mitevan.CredentialProvisioning.Core.Contexts;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Worker;

/// <summary>
///     One credential being processed by a worker on a device, with the field values the process
///     changed.
/// </summary>
public class WorkerCredentialContext
{
    public WorkerCredentialContext(DeviceContext? device, WorkerCredentialBase credential)
    {
        Device = device;
        Credential = credential;
    }

    public DeviceContext? Device { get; }

    public WorkerCredentialBase Credential { get; }

    /// <summary>
    ///     Field values changed by the process, by field name.
    /// </summary>
    public IDictionary<string, object?> FieldChanges { get; } = new Dictionary<string, object?>();

    /// <summary>
    ///     Records a new value for the field, to be sent back with the credential.
    /// </summary>
    public void UpdateFieldValue(string fieldName, byte[]? value)
    {
        FieldChanges[fieldName] = value;
    }
}
