/*
 * End-to-end tests that drive a running biometric worker through the client that
 * ClientWorkerFactory builds. The first class follows the normal path: load a template, queue a
 * credential, produce it while an Operator acts on the worker's X display, read the captured data
 * back, and delete it. The second class checks refusals and failures. Both classes share the
 * collection's single worker process, so each test uses fresh Guid template ids to keep state
 * apart.
 */
using System.Dynamic;
using System.Net;
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using Refit;
using Xunit;

namespace Worker.API.Tests;

/// <summary>
/// The collection name makes xUnit inject the one shared BiometricWorkerProcess and run these tests
/// one after another rather than in parallel.
/// </summary>
[Collection("biometric worker")]
public class BiometricWorkerClientTests
{
    private readonly BiometricWorkerProcess _worker;
    private readonly Operator _operator;

    public BiometricWorkerClientTests(BiometricWorkerProcess worker)
    {
        _worker = worker;
        // The Operator works on the same X display the worker draws on, which is how the tests
        // answer its capture windows.
        _operator = new Operator(worker.Display);
    }

    /// <summary>
    /// Defaults to the key the process was started with. Error tests pass another key, and
    /// connecting with a wrong key already fails with Unauthorized.
    /// </summary>
    internal static Task<Mitevan.CredentialProvisioning.Worker.API.Worker> Connect(BiometricWorkerProcess worker, string apiKey = BiometricWorkerProcess.ApiKey) =>
        new ClientWorkerFactory().CreateWorker(new WorkerConfig { Address = worker.Address, ApiKey = apiKey }, new FragmentDescription { Type = FragmentDescription.TYPE_BIO });

    /// <summary>
    /// Two captures in order: index 0 is the signature, stored under "Signature"; index 1 is a
    /// fingerprint with no field name. signatureRequired sets emptyDataAsError, which decides
    /// whether an unsigned pad fails the production.
    /// </summary>
    internal static object Template(bool signatureRequired) => new
    {
        captures = new object[]
        {
            new Dictionary<string, object> { ["$type"] = "Signotec", ["fieldName"] = "Signature", ["emptyDataAsError"] = signatureRequired },
            new Dictionary<string, object> { ["$type"] = "Morpho", ["confirmationMessage"] = false },
        }
    };

    internal static WorkerCredentialBase Credential(string name)
    {
        // An ExpandoObject lets Data go out as an object with a Name property; it comes back as
        // JsonElement values.
        dynamic data = new ExpandoObject();
        data.Name = name;
        return new WorkerCredentialBase { Data = data, Label = name };
    }

    [Fact]
    public async Task Client_queues_a_credential_runs_its_captures_and_reads_them_back()
    {
        var worker = await Connect(_worker);
        var templateId = Guid.NewGuid().ToString();

        // The test checks that the template is absent before loading and present after it, both
        // through HasTemplate and in the GetTemplates list.
        Assert.False(await worker.API.HasTemplate(templateId));
        await worker.API.LoadTemplate(templateId, Template(signatureRequired: true));
        Assert.True(await worker.API.HasTemplate(templateId));
        Assert.Contains(templateId, await worker.API.GetTemplates());
        var itemId = (await worker.API.AddToQueue(templateId, Credential("Ada"))).Id;

        // The task is not awaited yet, so the operator can sign while production is still pending.
        var production = worker.Produce(templateId, itemId, new CancellationTokenSource());
        _operator.SignAndSave();
        Assert.Equal(ProvisioningState.Success, await production);

        var item = await worker.API.GetFromQueue(templateId, itemId);
        var data = (IDictionary<string, object>)item!.Data;
        Assert.Equal("Ada", ((JsonElement)data["Name"]).GetString());
        var signature = ((JsonElement)data["Signature"]).GetBytesFromBase64();
        // "BM" is the BMP signature, so the stored signature is a bitmap.
        Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(signature, 0, 2));
        // The second capture has no field name: its index names it. The fingerprint template
        // comes compressed to 170 bytes.
        Assert.Equal(170, ((JsonElement)data["BioData_1"]).GetBytesFromBase64().Length);

        // After deletion, reading the item must give 404 rather than stale data.
        await worker.API.DeleteFromQueue(templateId, itemId);
        var gone = await Assert.ThrowsAsync<ApiException>(() => worker.API.GetFromQueue(templateId, itemId));
        Assert.Equal(HttpStatusCode.NotFound, gone.StatusCode);
    }

    [Fact]
    public async Task Ad_hoc_capture_returns_the_fingerprint()
    {
        // The cast is needed because Capture is only on IBiometricWorkerAPI.
        var api = (IBiometricWorkerAPI)(await Connect(_worker)).API;

        // The one-argument Capture takes a technology name and needs no template or queue item.
        var capture = api.Capture("Morpho");
        _operator.Confirm("Capture succeeded");

        Assert.Equal(170, (await capture).Length);
    }
}

[Collection("biometric worker")]
public class BiometricWorkerClientErrorTests
{
    private readonly BiometricWorkerProcess _worker;

    public BiometricWorkerClientErrorTests(BiometricWorkerProcess worker)
    {
        _worker = worker;
    }

    [Fact]
    public async Task Wrong_api_key_gets_no_token_and_no_token_gets_nothing()
    {
        var refused = await Assert.ThrowsAsync<ApiException>(() => BiometricWorkerClientTests.Connect(_worker, "wrong-key"));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

        // An empty key still yields a client, but every call made through it is refused.
        var anonymous = await BiometricWorkerClientTests.Connect(_worker, apiKey: string.Empty);
        var locked = await Assert.ThrowsAsync<ApiException>(() => anonymous.API.HasTemplate("any"));
        Assert.Equal(HttpStatusCode.Unauthorized, locked.StatusCode);
    }

    [Fact]
    public async Task Unknown_template_or_technology_is_not_found()
    {
        var worker = await BiometricWorkerClientTests.Connect(_worker);
        var api = (IBiometricWorkerAPI)worker.API;

        var queue = await Assert.ThrowsAsync<ApiException>(() => api.AddToQueue("no-such-template", BiometricWorkerClientTests.Credential("Bob")));
        Assert.Equal(HttpStatusCode.NotFound, queue.StatusCode);
        // The two-argument Capture names a template and an item, so an unknown template gives 404.
        var capture = await Assert.ThrowsAsync<ApiException>(() => api.Capture("no-such-template", "no-such-item"));
        Assert.Equal(HttpStatusCode.NotFound, capture.StatusCode);
        var technology = await Assert.ThrowsAsync<ApiException>(() => api.Capture("Iris"));
        Assert.Equal(HttpStatusCode.NotFound, technology.StatusCode);
        // A template naming an unknown capture type is rejected as a bad request when loaded, not
        // later.
        var template = new { captures = new object[] { new Dictionary<string, object> { ["$type"] = "Iris" } } };
        var load = await Assert.ThrowsAsync<ApiException>(() => api.LoadTemplate(Guid.NewGuid().ToString(), template));
        Assert.Equal(HttpStatusCode.BadRequest, load.StatusCode);
    }

    [Fact]
    public async Task Unsigned_signature_fails_the_capture_when_empty_data_is_an_error()
    {
        var worker = await BiometricWorkerClientTests.Connect(_worker);
        var templateId = Guid.NewGuid().ToString();
        await worker.API.LoadTemplate(templateId, BiometricWorkerClientTests.Template(signatureRequired: true));
        var itemId = (await worker.API.AddToQueue(templateId, BiometricWorkerClientTests.Credential("Eve"))).Id;

        var production = worker.Produce(templateId, itemId, new CancellationTokenSource());
        // The operator saves without signing, so the empty data counts as an error.
        new Operator(_worker.Display).SignAndSave(sign: false);

        Assert.Equal(ProvisioningState.Error, await production);
        var data = (IDictionary<string, object>)(await worker.API.GetFromQueue(templateId, itemId))!.Data;
        // A failed capture writes nothing, so the item has no Signature key.
        Assert.False(data.ContainsKey("Signature"));
    }
}
