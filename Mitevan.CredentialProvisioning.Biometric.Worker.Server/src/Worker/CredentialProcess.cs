using Mitevan.CredentialProvisioning.Core.Contexts;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Worker;

/// <summary>
/// Field values a process produced for one credential.
/// </summary>
public class CredentialFieldChanges
{
    public CredentialFieldChanges(WorkerCredentialBase credential, IDictionary<string, object?> fields)
    {
        Credential = credential;
        Fields = fields;
    }

    public WorkerCredentialBase Credential { get; }

    public IDictionary<string, object?> Fields { get; }
}

/// <summary>
/// One run of a worker over the credentials of a context. The worker creates a process per run,
/// sets its context, then calls Run.
/// </summary>
public abstract class CredentialProcess<T>
{
    /// <summary>
    /// Template and credentials of this run.
    /// </summary>
    public CredentialContext<T>? CredentialContext { get; set; }

    /// <summary>
    /// Processes every credential of the context on the given device.
    /// </summary>
    public abstract Task Run(DeviceContext context);

    /// <summary>
    /// The field values the process set on the credential of this context.
    /// </summary>
    protected virtual CredentialFieldChanges GetFieldChanges(WorkerCredentialContext context)
    {
        return new CredentialFieldChanges(context.Credential, new Dictionary<string, object?>(context.FieldChanges));
    }

    /// <summary>
    /// Writes the changes into the credential's data, where the queue hands them back to the
    /// client.
    /// </summary>
    protected virtual Task OnCredentialCompleted(CredentialFieldChanges changes)
    {
        changes.Credential.Data ??= new System.Dynamic.ExpandoObject();
        changes.Credential.UpdateData(changes.Fields!);
        return Task.CompletedTask;
    }
}
