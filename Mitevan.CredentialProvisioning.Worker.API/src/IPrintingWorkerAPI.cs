using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using System.Net.Http;
using Refit;

namespace Mitevan.CredentialProvisioning.Worker.API;

/// <summary>
/// Rest client API for printing worker server
/// </summary>
public interface IPrintingWorkerAPI: IWorkerAPI
{
    /// <summary>
    /// Print and render queued item in image
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="itemId">Queued item identifier</param>
    /// <returns>Content image of rendered items</returns>
    [Post("/template/{templateId}/queue/{itemId}/render/image")]
    [Headers("Authorization: Bearer")]
    Task<HttpContent> Render([AliasAs("templateId")] string fragmentTemplateId, [AliasAs("itemId")] string itemId);

    /// <summary>
    /// Get layout information for supplied template identifier
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <returns>Layout information response</returns>
    [Get("/template/{templateId}/layout")]
    [Headers("Authorization: Bearer")]
    Task<LayoutResponse> GetLayout([AliasAs("templateId")] string fragmentTemplateId);
}
