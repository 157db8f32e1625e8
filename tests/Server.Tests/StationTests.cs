/*
 * Drives the station API end to end for a single credential. NewProduction builds a team's
 * fragment templates, key, credential template, production set, credential and station token
 * through the HTTP API. Each test then calls the typed Refit client the way a station would. The
 * fixture starts a loopback worker and points the RFID worker settings at it, so the server hands
 * RFID work to a worker it controls while print work stays with the station. Every test builds its
 * own production, so tests sharing the one database only meet each other's data through seeded
 * records.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Core.Crypto;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Refit;
using Xunit;

namespace Server.Tests;

/// <summary>
/// S11: the station API (api/ProductionToken) called through the operator client's own interface,
/// on the real start against PostgreSQL. RFID fragments are produced by a worker the server drives
/// (a loopback worker started here), print fragments by the station's own workers.
/// </summary>
public class StationTests : IClassFixture<StationTests.Fixture>
{
    /// <summary>
    /// Fixture that passes configuration overrides to the base factory. The worker has to exist
    /// first so its address can go into those settings.
    /// </summary>
    public class Fixture : ServerFactory
    {
        /// <summary>
        /// Chains to the private constructor so the worker is created before the base constructor
        /// runs. Its Address and ApiKey can then appear in the settings dictionary.
        /// </summary>
        public Fixture() : this(new LoopbackWorker()) { }

        /// <summary>
        /// RFID work is queued by the server onto the loopback worker, and Print is left to the
        /// client. Which fragment templates the station may fetch for itself depends on this split,
        /// as the last test checks.
        /// </summary>
        private Fixture(LoopbackWorker worker) : base(new Dictionary<string, string?>
        {
            ["Workers:RFID:Policy"] = "Server",
            ["Workers:RFID:Address"] = worker.Address,
            ["Workers:RFID:ApiKey"] = LoopbackWorker.ApiKey,
            ["Workers:RFID:QueueFromServer"] = "true",
            ["Workers:Print:Policy"] = "Client",
        })
        {
            // Kept so tests can read what the server sent to the worker.
            Worker = worker;
        }

        public LoopbackWorker Worker { get; }

        /// <summary>
        /// The base factory is disposed first and the worker after it. The worker is disposed only
        /// when managed resources are being released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                Worker.Dispose();
        }
    }

    /// <summary>
    /// Written into the credential's Uid field. It is also the diversification input expected for
    /// the per-card key.
    /// </summary>
    private const string Uid = "04A1B2C3D4E5F6";
    /// <summary>
    /// Value of the per-card key. Tests compare the keys handed to the station and worker with this
    /// value diversified by Uid.
    /// </summary>
    private const string SiteKey = "00112233445566778899AABBCCDDEEFF";

    private readonly Fixture _server;

    public StationTests(Fixture server)
    {
        _server = server;
    }

    /// <summary>
    /// A set holding one credential (fields FirstName, Uid, Layout; an RFID and a print fragment; two
    /// print fragments named by the Layout field, one chosen by the station, one at queueing), a key
    /// diversified per credential, and a token.
    /// </summary>
    private sealed record Production(string Admin, string Token, Guid Set, Guid Credential, Guid Rfid, Guid Face, Guid Layout, Guid Dynamic, Guid Automatic, Guid Key)
    {
        /// <summary>
        /// Typed station client for the ProductionToken routes, built from the admin's sign-in
        /// value.
        /// </summary>
        public IProductionTokenAPI Station(ServerFactory server) => server.Refit<IProductionTokenAPI>("ProductionToken", Admin);
    }

    /// <summary>
    /// Creates everything as the admin, in dependency order: fragment templates and key, then the
    /// credential template that links them, the set that uses it, the credential in that set, and
    /// finally the station token for the set.
    /// </summary>
    private async Task<Production> NewProduction()
    {
        var admin = await _server.SignIn();
        var api = _server.Client(admin);
        var team = await _server.SeedTeam(admin);
        // Local helper that creates a fragment template of the given type, owned by the team, with
        // its own name as content, and returns the new id.
        async Task<Guid> Fragment(string name, string type) =>
            await api.PostAsJsonAsync("api/CredentialFragmentTemplate/Create", new CredentialFragmentTemplate
            {
                Name = name, OwnerId = team, FragmentDescription = new FragmentDescription { Type = type }, Content = new { name },
            }).Read<Guid>();
        var rfid = await Fragment("Access card", "RFID");
        var face = await Fragment("Card face", "Print");
        // The name is unique so the credential's Layout value points only to the template made by
        // this call. Templates left by earlier tests share the database.
        var layoutName = "Layout " + Guid.NewGuid().ToString("N");
        var layout = await api.PostAsJsonAsync("api/CredentialFragmentTemplate/Create", new CredentialFragmentTemplate
        {
            Name = layoutName, OwnerId = team, FragmentDescription = new FragmentDescription { Type = "Print" },
            Parameters = [new CredentialFragmentTemplateParameter { Name = "Side", Value = "front" }],
        }).Read<Guid>();
        // Volatile key whose {Uid} diversifier refers to the credential's Uid field. The tests
        // expect the library's diversification of SiteKey with Uid.
        var key = await api.PostAsJsonAsync("api/CredentialKey/Create", new CredentialKey
        {
            Name = "Per card", OwnerId = team, KeyType = "aes128", KeyStoreType = "database", Value = SiteKey,
            Scope = CredentialKeyScope.Volatile, ScopeDiversifier = "{Uid}",
        }).Read<Guid>();

        var template = new CredentialTemplate { Name = "Staff", OwnerId = team };
        var layoutField = Guid.NewGuid();
        // FirstName is the only field a client may update, and the update tests below change it.
        template.DataFields.Add(new CredentialDataField { Name = "FirstName", AllowUpdateByClient = true });
        template.DataFields.Add(new CredentialDataField { Name = "Uid" });
        // The id is fixed here so both dynamic fragment templates can point at this field.
        template.DataFields.Add(new CredentialDataField { Id = layoutField, Name = "Layout" });
        template.FragmentTemplates.Add(new CredentialTemplateFragmentTemplate { FragmentTemplateId = rfid });
        template.FragmentTemplates.Add(new CredentialTemplateFragmentTemplate { FragmentTemplateId = face });
        var dynamic = Guid.NewGuid();
        // ManualAllocation marks this one as picked by the station. The other dynamic template is
        // left for the server to allocate when the credential is queued.
        template.DynamicFragmentTemplates.Add(new DynamicFragmentTemplate
        {
            Id = dynamic, FragmentDescription = new FragmentDescription { Type = "Print" }, DataFieldId = layoutField, ManualAllocation = true,
        });
        var automatic = Guid.NewGuid();
        template.DynamicFragmentTemplates.Add(new DynamicFragmentTemplate
        {
            Id = automatic, FragmentDescription = new FragmentDescription { Type = "Print" }, DataFieldId = layoutField,
        });
        var templateId = await api.PostAsJsonAsync("api/CredentialTemplate/Create", template).Read<Guid>();
        var set = await api.PostAsJsonAsync("api/ProductionSet/Create", new ProductionSet
        {
            Name = "Staff cards", OwnerId = team, DefaultCredentialTemplateId = templateId, Tags = ["day"],
        }).Read<Guid>();
        var request = new
        {
            productionSetId = set,
            credential = new { label = "Ada", data = new Dictionary<string, string> { ["FirstName"] = "Ada", ["Uid"] = Uid, ["Layout"] = layoutName } },
        };
        // CreateExtended wraps the id in a nullable value. Value throws if the server returned no
        // id.
        var credential = (await api.PostAsJsonAsync("api/Credential/CreateExtended", request).Read<ObjectIdResponse<Guid?>>()).Id!.Value;

        // The admin creates the token for this set, and every station call in the tests passes it.
        var token = await _server.Refit<IProductionTokenAPI>("ProductionToken", admin).CreateToken(new ProductionTokenRequest { Name = "Station 1", ProductionSetId = set });
        return new Production(admin, token, set, credential, rfid, face, layout, dynamic, automatic, key);
    }

    [Fact]
    public async Task StationFindsItsSetAndReadsAndFillsTheCredential()
    {
        var p = await NewProduction();
        var station = p.Station(_server);
        var api = _server.Client(p.Admin);

        // The set tagged day is found when the requested tags include day, and is not found for a
        // tag it does not carry.
        Assert.Contains(await station.GetProductionSets(["day", "spring"]), s => s.Id == p.Set);
        Assert.DoesNotContain(await station.GetProductionSets(["night"]), s => s.Id == p.Set);
        var token = await api.GetFromJsonAsync<ProductionToken>($"api/ProductionToken/GetProductionToken?token={p.Token}&waitForProductionCompletion=false");
        Assert.Equal(("Station 1", p.Set), (token!.Name, token.ProductionSetId));
        // A random id passed as the current credential still yields this set's only credential as
        // the previous one.
        Assert.Equal(p.Credential, (await station.GetPreviousCredentialId(p.Token, Guid.NewGuid())).Id);
        Assert.Equal("Ada", (await station.GetCredential(p.Token, p.Credential))!.Name);

        // Both by-name calls write the value by field name, so the second write replaces the
        // first.
        await station.UpdateCredentialDataValueByName(p.Token, p.Credential, "FirstName", "Grace");
        var data = await station.GetCredentialData(p.Token, p.Credential, null);
        var firstName = data.Single(d => d.DataField.Name == "FirstName");
        Assert.Equal("Grace", firstName.Value);
        await station.UpdateCredentialDataValueByNameEx(p.Token, p.Credential, "FirstName", "Grace Hopper");
        Assert.Equal("Grace Hopper", (await station.GetCredentialData(p.Token, p.Credential, null)).Single(d => d.Id == firstName.Id).Value);

        // Taken before the two id-based writes. The filtered read below must then return only the
        // FirstName entry, holding the later value posted through UpdateCredentialDataValueEx.
        var since = DateTime.UtcNow;
        var query = $"token={p.Token}&credId={p.Credential}&dataId={firstName.Id}";
        (await api.PutAsync($"api/ProductionToken/UpdateCredentialDataValue?{query}&value=Ada", null)).EnsureSuccessStatusCode();
        (await api.PostAsJsonAsync($"api/ProductionToken/UpdateCredentialDataValueEx?{query}", "Ada L.")).EnsureSuccessStatusCode();
        var changed = Assert.Single(await station.GetCredentialData(p.Token, p.Credential, since));
        Assert.Equal((firstName.Id, "Ada L."), (changed.Id, changed.Value));
    }

    [Fact]
    public async Task StationChoosesADynamicFragmentAndQueueingAllocatesTheOther()
    {
        var p = await NewProduction();
        var station = p.Station(_server);

        // Neither dynamic template has a fragment yet, and each resolves through the Layout value
        // to the single layout template.
        var missing = await station.GetMissingDynamicFragmentTemplates(p.Token, p.Credential);
        Assert.Equal([p.Layout, p.Layout], [Assert.Single(missing[p.Dynamic]).Id, Assert.Single(missing[p.Automatic]).Id]);
        // Creates the manual fragment from the layout template. After this only the automatic
        // template is still missing.
        var chosen = await station.CreateManualDynamicFragment(p.Token, p.Credential, p.Dynamic, p.Layout);
        Assert.Equal([p.Automatic], (await station.GetMissingDynamicFragmentTemplates(p.Token, p.Credential)).Keys);
        // Queueing makes the server allocate the remaining automatic fragment.
        await station.NotifyCredentialQueued(p.Token, p.Credential);

        Assert.Empty(await station.GetMissingDynamicFragmentTemplates(p.Token, p.Credential));
        var fragments = await station.GetCredentialFragments(p.Token, p.Credential);
        // Four fragments are expected: the two static ones plus both dynamic ones, each linked to
        // the layout template. Sorting both sides makes the check ignore return order.
        Assert.Equal(new[] { p.Rfid, p.Face, p.Layout, p.Layout }.Order(), fragments.Select(f => f.FragmentTemplateLink!.FragmentTemplateId).Order());
        Assert.Equal(p.Dynamic, fragments.Single(f => f.Id == chosen).DynamicFragmentTemplateId);
        // The chosen fragment keeps the template's parameter values.
        using var scope = _server.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<CredentialProvisioningContext>();
        // Reads the stored fragment with its link parameters straight from the database.
        Assert.Equal("front", (await context.CredentialFragments.Include(f => f.FragmentTemplateLink!.Parameters).SingleAsync(f => f.Id == chosen))
            .FragmentTemplateLink!.Parameters.Single().Value);
    }

    [Fact]
    public async Task ProductionStatesReachTheCredentialAndTheSet()
    {
        var p = await NewProduction();
        var station = p.Station(_server);
        // Locks the credential through the service under the name station-1, so the station's
        // release call has a lock to remove. The scope lasts only for that call.
        using (var scope = _server.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<ICredentialService>().Lock(p.Credential, null, "station-1");

        await station.ReleaseCredentialLock(p.Token, p.Credential);
        await station.NotifyCredentialQueued(p.Token, p.Credential);
        // Snapshot taken before any state changes. No manual fragment is chosen here, so queueing
        // yields three fragments: two static and one allocated.
        var fragments = (await station.GetCredentialFragments(p.Token, p.Credential)).ToArray();
        foreach (var fragment in fragments)
        {
            await station.PrepareCredentialFragment(p.Token, fragment.Id);
            await station.ChangeCredentialFragmentState(p.Token, fragment.Id, ProvisioningState.Produced);
        }
        // Fragments, then the credential, then the set are reported Produced. The server is
        // expected to record each of them as Completed.
        await station.ChangeCredentialState(p.Token, p.Credential, ProvisioningState.Produced, null);
        await station.ChangeProductionSetState(p.Token, ProvisioningState.Produced, "done");

        var token = await _server.Client(p.Admin).GetFromJsonAsync<ProductionToken>($"api/ProductionToken/GetProductionToken?token={p.Token}&waitForProductionCompletion=true");
        Assert.Equal((ProvisioningState.Completed, "done"), (token!.ProductionSet.State, token.ProductionSet.StateReason));
        using var check = _server.Services.CreateScope();
        var context = check.ServiceProvider.GetRequiredService<CredentialProvisioningContext>();
        var credential = await context.Credentials.Include(c => c.Fragments).SingleAsync(c => c.Id == p.Credential);
        Assert.Equal((ProvisioningState.Completed, false, true), (credential.State, credential.Locked, credential.Initialized));
        // All three fragments of the snapshot must have reached Completed.
        Assert.Equal(3, credential.Fragments.Count(f => f.State == ProvisioningState.Completed));
        // With three fragments this expects five StateChanged records targeting the credential or
        // the set. Fragment changes are therefore counted under one of these two targets.
        Assert.Equal(fragments.Length + 2, await context.ProductionRecords.CountAsync(r => r.Action == ProductionRecordAction.StateChanged
            && (r.TargetId == p.Credential || r.TargetId == p.Set)));
    }

    [Fact]
    public async Task GetWorkerLoadsTemplateKeysAndQueueItemOnTheServersWorker()
    {
        var p = await NewProduction();
        var station = p.Station(_server);
        // Under the fixture's settings only the RFID fragment is handled by the server's worker.
        var fragment = (await station.GetCredentialFragments(p.Token, p.Credential)).Single(f => f.FragmentDescription.Type == "RFID");

        var response = await station.GetWorker(p.Token, fragment.Id);

        // The loopback worker keeps what the server loaded onto it, so the test can inspect it.
        var worker = _server.Worker;
        Assert.Equal(worker.Address, response!.Address);
        Assert.Equal("Access card", worker.Templates[p.Rfid.ToString()].Content.GetProperty("name").GetString());
        // The keys loaded onto the worker are exactly the two default ones, compared by name in
        // sorted order.
        Assert.Equal(["Default 2K3DES", "Default AES128"], worker.Keys.Select(k => k.Name).Order());
        // The station's token is bound to the queue item the server added.
        var item = worker.Queue[worker.TokenContexts[response.AuthToken.TokenValue]!];
        Assert.Equal(p.Rfid.ToString(), item.TemplateId);
        // The credential's data arrives as a dynamic object and is read through its dictionary
        // view.
        var data = (IDictionary<string, object>)item.Credential.Data;
        Assert.Equal(("Ada", Uid), (data["FirstName"].ToString(), data["Uid"].ToString()));
        // The volatile key arrives already diversified with the Uid value, as the {Uid}
        // diversifier asks.
        Assert.Equal(AN10922KeyDiversification.Diversify(SiteKey, Uid), item.Credential.VolatileKeys.Single(k => k.Id == p.Key).Value);
    }

    [Fact]
    public async Task StationWorkersGetTheirTemplateAndKeysDiversifiedForTheCredential()
    {
        var p = await NewProduction();
        var station = p.Station(_server);
        var fragments = await station.GetCredentialFragments(p.Token, p.Credential);

        // Print templates follow the Client policy, so the station may read the face template
        // itself.
        Assert.Equal("Card face", (await station.GetCredentialFragmentTemplate(p.Token, p.Face))!.Name);
        // Volatile keys for the RFID fragment come back diversified for this credential.
        var keys = await station.GetCredentialFragmentKeys(p.Token, fragments.Single(f => f.FragmentDescription.Type == "RFID").Id, CredentialKeyScope.Volatile);
        Assert.Equal(AN10922KeyDiversification.Diversify(SiteKey, Uid), keys!.Single(k => k.Id == p.Key).Value);
        // Workers of the server's policy keep their template on the server.
        var refused = await Assert.ThrowsAnyAsync<ApiException>(() => station.GetCredentialFragmentTemplate(p.Token, p.Rfid));
        // Refit raises an ApiException for the refused request. ThrowsAnyAsync also accepts
        // subclasses of it, and the status must be 401.
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }
}
