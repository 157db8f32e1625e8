using System.Dynamic;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

/// <summary>
/// The worker routes plus the biometric ones (the worker client's IBiometricWorkerAPI). Captures
/// run on the tray window's thread, where their dialogs open.
/// </summary>
public class BiometricWorkerController : WorkerController<BiometricFragmentTemplateContent>
{
    private readonly UiThread _ui;
    private readonly ILogger<BiometricWorker> _logger;

    public BiometricWorkerController(BiometricWorker worker, WorkerApiSettings settings, JsonSerializerOptions jsonOptions, UiThread ui, ILogger<BiometricWorker> logger)
        : base(worker, settings, jsonOptions)
    {
        _ui = ui;
        _logger = logger;
    }

    /// <summary>
    /// Captures with the named technology (e.g. "Webcam") and its default properties; the data
    /// comes back as base64, null when nothing was captured.
    /// </summary>
    [HttpPost("capture")]
    public async Task<ActionResult<byte[]>> Capture([FromQuery] string technology)
    {
        var (found, data) = await _ui.Run(async () =>
        {
            var tech = new BiometricProcess(_logger).CreateTechnology(technology ?? string.Empty);
            if (tech == null)
                return (false, (byte[]?)null);
            var context = new WorkerCredentialContext(null, new WorkerCredentialBase { Data = new ExpandoObject() });
            return (true, await tech.Run(context));
        });
        if (!found)
            return NotFound();
        return data!;
    }

    /// <summary>
    /// Runs the template's captures for the queued credential; its data then holds them. False
    /// when a capture failed.
    /// </summary>
    [HttpPost("template/{templateId}/queue/{itemId}/capture")]
    public async Task<ActionResult<bool>> Capture(string templateId, string itemId)
    {
        if (_worker.GetFromQueue(templateId, itemId) == null)
            return NotFound();
        try
        {
            return await _ui.Run(() => _worker.Produce(templateId, itemId));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Capture of item `{ItemId}` with template `{TemplateId}` failed.", itemId, templateId);
            return false;
        }
    }
}
