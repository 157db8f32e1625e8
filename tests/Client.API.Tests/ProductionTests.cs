/*
 * Covers the production-token API that the client's production process calls. Before each test a
 * new set with one credential is seeded and the admin signs in. The tests then create a token
 * bound to that set and call the token-scoped endpoints. They check the reads (credential, data by
 * field, fragments, worker, template, keys) and the writes (data values, fragment and credential
 * states). They also check the Unauthorized or BadRequest answers for a missing licence, an
 * unknown token and a credential of another set.
 */
using System.Net;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Refit;
using Xunit;

namespace Client.API.Tests;

/// <summary>
/// C4 produce: the calls of the client's production screen and of its production process, on a set
/// in production with one credential.
/// </summary>
public class ProductionTests : IClassFixture<ClientServer>, IAsyncLifetime
{
    private readonly ClientServer _server;
    /// <summary>
    /// Set by InitializeAsync before each test; the null-forgiving initialisers only satisfy the
    /// nullable checks.
    /// </summary>
    private ProductionSet _set = null!;
    private Credential _credential = null!;

    public ProductionTests(ClientServer server)
    {
        _server = server;
    }

    /// <summary>
    /// xUnit calls this before every test on a new instance, so each test gets its own set and
    /// credential on the shared server.
    /// </summary>
    public async Task InitializeAsync()
    {
        (_set, _credential) = await _server.SeedSetWithCredential("Badges " + Guid.NewGuid().ToString("N")[..6], "Alice");
        await _server.SignIn();
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// The token is bound to this test's set and expires 60 minutes after the current UTC time.
    /// </summary>
    private Task<string> CreateToken() => _server.ProductionTokens.CreateToken(new ProductionTokenRequest
    {
        Name = "Auto-generated token from client `tests`",
        ExpirationDate = DateTime.UtcNow.AddMinutes(60),
        ProductionSetId = _set.Id
    });

    [Fact]
    public async Task SetsInProductionAreListedAndATokenIsCreatedOnOne()
    {
        // A null filter lists every set; the filter ["hall"] includes the seeded set and
        // ["elsewhere"] leaves it out.
        Assert.Contains(await _server.ProductionTokens.GetProductionSets(null), p => p.Id == _set.Id);
        Assert.Contains(await _server.ProductionTokens.GetProductionSets(["hall"]), p => p.Id == _set.Id);
        Assert.DoesNotContain(await _server.ProductionTokens.GetProductionSets(["elsewhere"]), p => p.Id == _set.Id);
        // Servers before API 1.3.0: the sets of the user, in production.
        Assert.Contains(await _server.ProductionSets.GetAll(ProvisioningState.Authorized), p => p.Id == _set.Id);

        Assert.False(string.IsNullOrEmpty(await CreateToken()));
    }

    [Fact]
    public async Task ATokenNeedsASetOfTheUser()
    {
        // With no set id the answer is BadRequest; with a fresh Guid, which names no set of the
        // user, it is Unauthorized.
        var noSet = await Assert.ThrowsAnyAsync<ApiException>(() => _server.ProductionTokens.CreateToken(new ProductionTokenRequest { Name = "t" }));
        Assert.Equal(HttpStatusCode.BadRequest, noSet.StatusCode);
        var unknownSet = await Assert.ThrowsAnyAsync<ApiException>(() => _server.ProductionTokens.CreateToken(new ProductionTokenRequest { Name = "t", ProductionSetId = Guid.NewGuid() }));
        Assert.Equal(HttpStatusCode.Unauthorized, unknownSet.StatusCode);
    }

    [Fact]
    public async Task ClaimingOrAddingACredentialIsRefusedWithoutALicence()
    {
        var token = await CreateToken();
        // Without a licence key the server answers Unauthorized, and the body mentions
        // registering.
        var next = await Assert.ThrowsAnyAsync<ApiException>(() => _server.ProductionTokens.GetNextCredentialId(token));
        Assert.Equal(HttpStatusCode.Unauthorized, next.StatusCode);
        Assert.Contains("register", next.Content);
        var created = await Assert.ThrowsAnyAsync<ApiException>(() => _server.ProductionTokens.CreateCredential(token));
        Assert.Equal(HttpStatusCode.Unauthorized, created.StatusCode);
    }

    [Fact]
    public async Task TheProcessReadsTheCredentialItsDataFragmentsWorkerTemplateAndKeys()
    {
        var token = await CreateToken();
        var api = _server.ProductionTokens;

        var credential = await api.GetCredential(token, _credential.Id);
        Assert.Equal((_credential.Id, "Alice"), (credential!.Id, credential.Name));

        // The values come with their fields; the process keeps them by field name.
        var data = (await api.GetCredentialData(token, _credential.Id, null)).ToList();
        // Sorting the names keeps the check independent of the order the server returns.
        Assert.Equal(["Name", "Photo"], data.Select(d => d.DataField.Name).Order());
        Assert.Equal("Alice", data.ToRawDictionary()["Name"]);
        // With the newest LastUpdate as the lower bound nothing comes back, so only values updated
        // after that moment are returned.
        Assert.Empty(await api.GetCredentialData(token, _credential.Id, data.Max(d => d.LastUpdate)));
        Assert.Empty(await api.GetMissingDynamicFragmentTemplates(token, _credential.Id));

        var fragment = (await api.GetCredentialFragments(token, _credential.Id)).Single();
        Assert.Equal((ProvisioningState.Empty, "Print"), (fragment.State, fragment.FragmentDescription.Type));

        // Print workers run on the station: no address, the client uses its own worker.
        var worker = await api.GetWorker(token, fragment.Id);
        Assert.True(string.IsNullOrEmpty(worker!.Address));
        // The Print fragment's template is read by its id and must mention a badge.
        var template = await api.GetCredentialFragmentTemplate(token, fragment.FragmentTemplateId!.Value);
        Assert.Contains("badge", template!.Content!.ToString());
        Assert.Empty((await api.GetCredentialFragmentKeys(token, fragment.Id, CredentialKeyScope.Credential))!);
    }

    [Fact]
    public async Task TheProcessWritesDataAndStatesBack()
    {
        var token = await CreateToken();
        var api = _server.ProductionTokens;

        await api.UpdateCredentialDataValueByName(token, _credential.Id, "Name", "Bob");
        Assert.Equal("Bob", (await api.GetCredentialData(token, _credential.Id, null)).Single(d => d.DataField.Name == "Name").Value);
        // From API 1.5.0 the value travels in the body.
        await api.UpdateCredentialDataValueByNameEx(token, _credential.Id, "Photo", "89504E47");
        Assert.Equal("89504E47", (await api.GetCredentialData(token, _credential.Id, null)).Single(d => d.DataField.Name == "Photo").Value);

        var fragment = (await api.GetCredentialFragments(token, _credential.Id)).Single();
        // Follows the process order: queue the credential, prepare its fragment, report the
        // fragment's success, then release the lock; a fragment reported as Success reads back as
        // Completed.
        await api.NotifyCredentialQueued(token, _credential.Id);
        await api.PrepareCredentialFragment(token, fragment.Id);
        await api.ChangeCredentialFragmentState(token, fragment.Id, ProvisioningState.Success);
        Assert.Equal(ProvisioningState.Completed, (await api.GetCredentialFragments(token, _credential.Id)).Single().State);
        await api.ReleaseCredentialLock(token, _credential.Id);

        await api.ChangeCredentialState(token, _credential.Id, ProvisioningState.Success, null);
        // A produced credential is no longer one of the token's.
        var gone = await Assert.ThrowsAnyAsync<ApiException>(() => api.GetCredential(token, _credential.Id));
        Assert.Equal(HttpStatusCode.Unauthorized, gone.StatusCode);

        // Reporting the set itself as successful takes it off the list of sets in production.
        await api.ChangeProductionSetState(token, ProvisioningState.Success, null);
        Assert.DoesNotContain(await api.GetProductionSets(null), p => p.Id == _set.Id);
    }

    [Fact]
    public async Task AnUnknownTokenOrACredentialOfAnotherSetIsRefused()
    {
        var api = _server.ProductionTokens;
        var unknown = await Assert.ThrowsAnyAsync<ApiException>(() => api.GetCredential("no-such-token", _credential.Id));
        Assert.Equal(HttpStatusCode.Unauthorized, unknown.StatusCode);

        // A second set with its own credential; a token on this test's set must not reach that
        // credential.
        var (_, other) = await _server.SeedSetWithCredential("Other " + Guid.NewGuid().ToString("N")[..6], "Eve");
        var token = await CreateToken();
        var notOnToken = await Assert.ThrowsAnyAsync<ApiException>(() => api.GetCredentialData(token, other.Id, null));
        Assert.Equal(HttpStatusCode.Unauthorized, notOnToken.StatusCode);
    }
}
