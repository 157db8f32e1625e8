using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Core.Contexts;

/// <summary>
///     Represents a credential with its context.
/// </summary>
public class CredentialContext<T>
{
    /// <summary>
    ///     List of allocated credentials.
    /// </summary>
    public WorkerCredentialBase[]? Credentials { get; set; }

    /// <summary>
    ///     Defines the output template ID.
    /// </summary>
    public string? TemplateId { get; set; }

    /// <summary>
    ///     Contains template-specific additional data.
    /// </summary>
    public T? TemplateContent { get; set; }
}
