using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Refit;

namespace Mitevan.CredentialProvisioning.API;

/// <summary>
/// Production of a set through a production token; relative to "{server}/api/ProductionToken".
/// Every value but the bodies travels in the query.
/// </summary>
[Headers("Authorization: Bearer")]
public interface IProductionTokenAPI
{
    /// <summary>Creates a token on a set; answers the token.</summary>
    [Post("/CreateToken")]
    Task<string> CreateToken([Body] ProductionTokenRequest request);

    /// <summary>The sets in production, only those with one of the tags when tags are given.</summary>
    [Get("/GetProductionSets")]
    Task<IEnumerable<ProductionSet>> GetProductionSets([Query(CollectionFormat.Multi)] string[]? tags);

    /// <summary>Adds a credential to the token's set (sets allocated by the client).</summary>
    [Post("/CreateCredential")]
    Task<ObjectIdResponse<Guid?>> CreateCredential([Query] string token);

    /// <summary>Claims the next credential to produce, after <paramref name="credId"/> when given.</summary>
    [Get("/GetNextCredentialId")]
    Task<ObjectIdResponse<Guid?>> GetNextCredentialId(string token, Guid? credId = null);

    [Get("/GetPreviousCredentialId")]
    Task<ObjectIdResponse<Guid?>> GetPreviousCredentialId(string token, Guid credId);

    [Get("/GetCredential")]
    Task<CredentialBase?> GetCredential(string token, Guid credId);

    /// <summary>The credential's data values, only those changed after <paramref name="updatedAfter"/> when given.</summary>
    [Get("/GetCredentialData")]
    Task<IEnumerable<CredentialDataValue>> GetCredentialData(string token, Guid credId, [Query(Format = "o")] DateTime? updatedAfter);

    [Put("/UpdateCredentialDataValueByName")]
    Task UpdateCredentialDataValueByName(string token, Guid credId, string name, string value);

    /// <summary>Like UpdateCredentialDataValueByName, with the value in the body (API 1.5.0 and later).</summary>
    [Post("/UpdateCredentialDataValueByNameEx")]
    Task UpdateCredentialDataValueByNameEx([Query] string token, [Query] Guid credId, [Query] string name, [Body(BodySerializationMethod.Serialized)] string value);

    /// <summary>Per dynamic fragment template still unchosen, the templates to choose from (API 1.8.0 and later).</summary>
    [Get("/GetMissingDynamicFragmentTemplates")]
    Task<IDictionary<Guid, CredentialFragmentTemplateBase[]>> GetMissingDynamicFragmentTemplates(string token, Guid credId);

    [Put("/CreateManualDynamicFragment")]
    Task<Guid?> CreateManualDynamicFragment(string token, Guid credId, Guid dynId, Guid fragmentTemplateId);

    /// <summary>The credential's fragments, by priority.</summary>
    [Get("/GetCredentialFragments")]
    Task<IEnumerable<CredentialFragment>> GetCredentialFragments(string token, Guid credId);

    [Put("/PrepareCredentialFragment")]
    Task PrepareCredentialFragment(string token, Guid fragmentId);

    [Put("/ChangeCredentialState")]
    Task ChangeCredentialState(string token, Guid credId, ProvisioningState state, string? stateReason);

    /// <summary>Unlocks a credential left unproduced (API 1.2.0 and later).</summary>
    [Put("/ReleaseCredentialLock")]
    Task ReleaseCredentialLock(string token, Guid credId);

    [Put("/ChangeCredentialFragmentState")]
    Task ChangeCredentialFragmentState(string token, Guid fragmentId, ProvisioningState state, string? stateReason = null);

    [Put("/ChangeProductionSetState")]
    Task ChangeProductionSetState(string token, ProvisioningState state, string? stateReason);

    /// <summary>Where to produce a fragment: an empty address means the client's own worker.</summary>
    [Get("/GetWorker")]
    Task<GetWorkerResponse?> GetWorker(string token, Guid fragmentId);

    [Get("/GetCredentialFragmentTemplate")]
    Task<CredentialFragmentTemplate?> GetCredentialFragmentTemplate(string token, Guid fragmentTemplateId);

    /// <summary>Keys of a scope, for a fragment's template or (without fragment) all template keys.</summary>
    [Get("/GetCredentialFragmentKeys")]
    Task<CredentialKey[]?> GetCredentialFragmentKeys(string token, Guid? fragmentId, CredentialKeyScope scope);

    [Put("/NotifyCredentialQueued")]
    Task NotifyCredentialQueued(string token, Guid credId);
}
