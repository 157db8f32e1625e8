using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Refit;

namespace Mitevan.CredentialProvisioning.Worker.API;

/// <summary>
/// Rest client API for workers server
/// </summary>
public interface IWorkerAPI
{
    /// <summary>
    /// Authenticate with API key
    /// </summary>
    /// <param name="request">Request authentification parameters</param>
    /// <returns>Authentification token</returns>
    [Post("/auth")]
    Task<AuthenticationToken> Authenticate(AuthenticateWithAPIKeyRequest request);

    /// <summary>
    /// Check if template already exists
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="revision">Optional revision value (timestamp), take last version by default</param>
    /// <returns>True if template already exists</returns>
    [Get("/template/{templateId}/check")]
    [Headers("Authorization: Bearer")]
    Task<bool> HasTemplate([AliasAs("templateId")] string fragmentTemplateId, [Query] long? revision = default);

    /// <summary>
    /// Check if template variant already exists
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="variantCode">Variant identifier</param>
    /// <returns>True if template variant already exists</returns>
    [Get("/template/{templateId}/variant/{variantCode}/check")]
    [Headers("Authorization: Bearer")]
    Task<bool> HasTemplateVariant([AliasAs("templateId")] string fragmentTemplateId, [AliasAs("variantCode")] string variantCode);

    /// <summary>
    /// Load new template
    /// </summary>
    /// <param name="template">JSON template content</param>
    /// <returns>New template identifier, throw exception if already exists</returns>
    [Post("/template")]
    [Headers("Authorization: Bearer")]
    Task<ObjectIdResponse<string>> LoadTemplate(string template);

    /// <summary>
    /// Load new template
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="template">Template object to load</param>
    /// <param name="revision">Optional revision value (timestamp)</param>
    /// <returns>Template identifier, throw exception if already exists</returns>
    [Post("/template/{templateId}")]
    [Headers("Authorization: Bearer")]
    Task<ObjectIdResponse<string>> LoadTemplate([AliasAs("templateId")] string fragmentTemplateId, object template, [Query] long? revision = default);

    /// <summary>
    /// Load new template variant
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="variantCode">Variant identifier</param>
    /// <param name="parameters">Template parameters</param>
    /// <returns>Template identifier, throw exception if already exists</returns>
    [Post("/template/{templateId}/variant/{variantCode}")]
    [Headers("Authorization: Bearer")]
    Task<ObjectIdResponse<string>> LoadTemplateVariant([AliasAs("templateId")] string fragmentTemplateId, [AliasAs("variantCode")] string variantCode, CredentialFragmentTemplateParameter[] parameters);

    /// <summary>
    /// Get templates identifiers
    /// </summary>
    /// <returns>List of template identifiers</returns>
    [Post("/templates")]
    [Headers("Authorization: Bearer")]
    Task<string[]> GetTemplates();

    /// <summary>
    /// Load credential key
    /// </summary>
    /// <param name="key">Key to load</param>
    /// <returns>True upon success key loading</returns>
    [Post("/key")]
    [Headers("Authorization: Bearer")]
    Task<bool> LoadKey(CredentialKey key);

    /// <summary>
    /// Load credential keys
    /// </summary>
    /// <param name="keys">Key to load</param>
    /// <returns>True upon success keys loading</returns>
    [Post("/keys")]
    [Headers("Authorization: Bearer")]
    Task<bool> LoadKeys(CredentialKey[] keys);

    /// <summary>
    /// Add item to queue
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="credential">Credential to add to queue</param>
    /// <param name="variantCode">Optional variant code</param>
    /// <returns>New queue item identifier</returns>
    [Post("/template/{templateId}/queue")]
    [Headers("Authorization: Bearer")]
    Task<ObjectIdResponse<string>> AddToQueue([AliasAs("templateId")] string fragmentTemplateId, WorkerCredentialBase credential, [Query] string? variantCode = null);

    /// <summary>
    /// Get queue item
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="itemId">Queue item identifier</param>
    /// <returns>Queue item identifier, throw exception if not found</returns>
    [Get("/template/{templateId}/queue/{itemId}")]
    [Headers("Authorization: Bearer")]
    Task<WorkerCredentialBase?> GetFromQueue([AliasAs("templateId")] string fragmentTemplateId, [AliasAs("itemId")] string itemId);

    /// <summary>
    /// Remove queued item from queue
    /// </summary>
    /// <param name="fragmentTemplateId">Template identifier</param>
    /// <param name="itemId">Queue item identifier</param>
    /// <returns>Queue item identifier, throw exception if not found</returns>
    [Delete("/template/{templateId}/queue/{itemId}")]
    [Headers("Authorization: Bearer")]
    Task DeleteFromQueue([AliasAs("templateId")] string fragmentTemplateId, [AliasAs("itemId")] string itemId);
}
