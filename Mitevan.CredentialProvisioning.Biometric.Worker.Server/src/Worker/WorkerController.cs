/*
 * Serves the worker's HTTP routes over a WorkerBase<T> that holds templates, variants, keys and
 * queued credentials. Clients trade the API key for a token at auth, then check or load templates
 * and keys, and add, read or delete queue items. Every action forwards to the worker and turns its
 * false or null answers into 404 or 409. Before each action the controller, acting as its own
 * action filter, refuses routes marked ManagementApi with 403 unless WorkerApiSettings enables
 * them.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.ServerHelper;
using System.Security.Claims;
using System.Text.Json;

namespace Mitevan.CredentialProvisioning.Worker;

/// <summary>
/// Marks the routes that load templates and keys; they answer 403 unless the management API is
/// enabled.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ManagementApiAttribute : Attribute
{
}

/// <summary>
/// Settings of the routes every worker serves.
/// </summary>
public class WorkerApiSettings
{
    /// <summary>
    /// Key a client trades for a token at /auth; when empty every route is open.
    /// </summary>
    public string? APIKey { get; set; }

    /// <summary>
    /// When false, every action marked with ManagementApiAttribute answers 403 before it runs.
    /// </summary>
    public bool ManagementApi { get; set; }

    /// <summary>
    /// Issues the tokens /auth hands out.
    /// </summary>
    public ITokenCreationService? Tokens { get; set; }
}

/// <summary>
/// The routes every worker serves (the worker client's IWorkerAPI): authentication, templates,
/// keys and queue.
/// </summary>
public abstract class WorkerController<T> : ControllerBase, IActionFilter where T : class
{
    protected readonly WorkerBase<T> _worker;
    protected readonly WorkerApiSettings _settings;
    protected readonly JsonSerializerOptions _jsonOptions;

    protected WorkerController(WorkerBase<T> worker, WorkerApiSettings settings, JsonSerializerOptions jsonOptions)
    {
        _worker = worker;
        _settings = settings;
        _jsonOptions = jsonOptions;
    }

    [NonAction]
    public void OnActionExecuting(ActionExecutingContext context)
    {
        var descriptor = context.ActionDescriptor as Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor;
        // MVC runs this before each action because the controller implements IActionFilter, and
        // setting Result skips the action. The attribute is looked up on the action method,
        // inherited ones included, and descriptors that are not controller actions are never
        // blocked.
        if (!_settings.ManagementApi && descriptor?.MethodInfo.IsDefined(typeof(ManagementApiAttribute), true) == true)
            context.Result = StatusCode(403);
    }

    [NonAction]
    public void OnActionExecuted(ActionExecutedContext context)
    {
    }

    [HttpPost("auth")]
    [AllowAnonymous]
    public ActionResult<AuthenticationToken> Authenticate([FromBody] AuthenticateWithAPIKeyRequest request)
    {
        // With no key configured any caller passes. Otherwise the posted key must match exactly,
        // and a missing body fails too.
        if (!string.IsNullOrEmpty(_settings.APIKey) && request?.ApiKey != _settings.APIKey)
            return Unauthorized();
        // The token names the client by ClientId, or worker-client when none is sent, and its
        // expiry is read back from the issued token.
        var token = _settings.Tokens!.CreateToken(new[] { new Claim(ClaimTypes.Name, request?.ClientId ?? "worker-client") }, null, request?.ClientId);
        return new AuthenticationToken { TokenValue = token, Expiration = _settings.Tokens.GetExpirationDate(token) };
    }

    [HttpGet("template/{templateId}/check")]
    public bool HasTemplate(string templateId, [FromQuery] long? revision = null) => _worker.HasTemplate(templateId, revision);

    [HttpGet("template/{templateId}/variant/{variantCode}/check")]
    public bool HasTemplateVariant(string templateId, string variantCode) => _worker.HasTemplateVariant(templateId, variantCode);

    /// <summary>
    /// Template given as JSON in the query; it gets a new identifier.
    /// </summary>
    [HttpPost("template")]
    [ManagementApi]
    public ActionResult<ObjectIdResponse<string>> LoadTemplate([FromQuery] string template)
    {
        // A JSON null literal deserializes to null and yields 400. Otherwise the template is
        // stored under a fresh GUID with no revision.
        var content = JsonSerializer.Deserialize<T>(template, _jsonOptions);
        if (content == null)
            return BadRequest();
        return LoadTemplate(Guid.NewGuid().ToString(), content, null);
    }

    [HttpPost("template/{templateId}")]
    [ManagementApi]
    public ActionResult<ObjectIdResponse<string>> LoadTemplate(string templateId, [FromBody] T template, [FromQuery] long? revision = null)
    {
        if (template == null)
            return BadRequest(ModelState);
        // False from the worker is reported as 409 Conflict.
        if (!_worker.LoadTemplate(templateId, template, revision))
            return Conflict();
        return new ObjectIdResponse<string> { Id = templateId };
    }

    [HttpPost("template/{templateId}/variant/{variantCode}")]
    [ManagementApi]
    public ActionResult<ObjectIdResponse<string>> LoadTemplateVariant(string templateId, string variantCode, [FromBody] CredentialFragmentTemplateParameter[] parameters)
    {
        // An unknown template gives 404 before any variant is loaded, and a missing body counts as
        // an empty parameter list.
        if (!_worker.HasTemplate(templateId))
            return NotFound();
        if (!_worker.LoadTemplateVariant(templateId, variantCode, parameters ?? new CredentialFragmentTemplateParameter[0]))
            return Conflict();
        return new ObjectIdResponse<string> { Id = templateId };
    }

    [HttpPost("templates")]
    [ManagementApi]
    public string[] GetTemplates() => _worker.GetTemplates();

    [HttpPost("key")]
    [ManagementApi]
    public bool LoadKey([FromBody] CredentialKey key) => key != null && _worker.LoadKeys(new[] { key });

    [HttpPost("keys")]
    [ManagementApi]
    public bool LoadKeys([FromBody] CredentialKey[] keys) => keys != null && _worker.LoadKeys(keys);

    [HttpPost("template/{templateId}/queue")]
    public ActionResult<ObjectIdResponse<string>> AddToQueue(string templateId, [FromBody] WorkerCredentialBase credential, [FromQuery] string? variantCode = null)
    {
        if (credential == null)
            return BadRequest(ModelState);
        var itemId = _worker.AddToQueue(templateId, credential, variantCode);
        // A null item id from the worker is reported as 404.
        if (itemId == null)
            return NotFound();
        return new ObjectIdResponse<string> { Id = itemId };
    }

    [HttpGet("template/{templateId}/queue/{itemId}")]
    public ActionResult<WorkerCredentialBase> GetFromQueue(string templateId, string itemId)
    {
        var item = _worker.GetFromQueue(templateId, itemId);
        if (item == null)
            return NotFound();
        return item;
    }

    [HttpDelete("template/{templateId}/queue/{itemId}")]
    public IActionResult DeleteFromQueue(string templateId, string itemId)
    {
        return _worker.DeleteFromQueue(templateId, itemId) ? Ok() : NotFound();
    }
}
