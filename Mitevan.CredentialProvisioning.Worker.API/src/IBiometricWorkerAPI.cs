using Mitevan.CredentialProvisioning.Core.Models;
using Refit;

namespace Mitevan.CredentialProvisioning.Worker.API;

/// <summary>
/// Rest client API for biometric worker server
/// </summary>
public interface IBiometricWorkerAPI: IWorkerAPI
{
    /// <summary>
    /// Capture new image
    /// </summary>
    /// <returns>Image description</returns>
    [Post("/capture")]
    [Headers("Authorization: Bearer")]
    Task<byte[]> Capture(string technology);

    /// <summary>
    /// Bind biometry to selected queued item
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="itemId">Queue item identifier</param>
    /// <returns>Item identifier, throw exception if not found</returns>
    [Post("/template/{templateId}/queue/{itemId}/capture")]
    [Headers("Authorization: Bearer")]
    Task<bool> Capture([AliasAs("templateId")] string fragmentTemplateId, [AliasAs("itemId")] string itemId);
}
