/*
 * Runs the server with credential data integrity and e-mail turned on and checks two things: that
 * stored credential data carries a signature the public key verifies and is signed again after a
 * change made through the credential service, and that a production set reaching a state sends the
 * REST notifications listed for that state. SigningServer makes one RSA key pair for the test
 * process and gives both halves to the server. Verifies converts a credential loaded with its data
 * by FromServerCredential and checks it with WorkerCredentialDataIntegrity against the public
 * half.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Server.Tests;

/// <summary>
/// The server signing credential data with a key pair made here (both halves configured).
/// </summary>
public class SigningServer : ProvidersServer
{
    /// <summary>
    /// Static, so the server's configuration and Verifies use the same key pair for the whole run.
    /// </summary>
    private static readonly RSA Key = RSA.Create(2048);

    public static string PublicKey { get; } = Convert.ToBase64String(Key.ExportRSAPublicKey());

    public SigningServer() : base(Directory.CreateTempSubdirectory("credprov-upload").FullName, new()
    {
        ["CredentialDataIntegrity:Enabled"] = "true",
        ["CredentialDataIntegrity:PrivateKey"] = Convert.ToBase64String(Key.ExportRSAPrivateKey()),
        ["CredentialDataIntegrity:PublicKey"] = PublicKey,
        ["Email:Enabled"] = "true",
    })
    { }
}

public class SigningAndNotificationTests(SigningServer server) : ProvisioningTests(server), IClassFixture<SigningServer>
{
    /// <summary>
    /// Loads in its own scope with Data and each DataField included, as Verifies and the name
    /// lookups need them; once the scope ends, changes made to the returned entity are not saved.
    /// </summary>
    private Task<Credential> Load(Guid credentialId) => Scoped(sp => sp.GetRequiredService<CredentialProvisioningContext>().Credentials
        .Include(c => c.Data).ThenInclude(d => d.DataField).SingleAsync(c => c.Id == credentialId));

    private static bool Verifies(Credential credential)
    {
        var verifier = new WorkerCredentialDataIntegrity();
        verifier.LoadPublicKey(SigningServer.PublicKey);
        return verifier.Verify(WorkerCredentialBase.FromServerCredential(credential));
    }

    [Fact]
    public async Task Credential_data_is_signed_and_signed_again_when_it_changes()
    {
        var name = Field("Name", "Ada");
        var id = Field("Id");
        // A sequential provider adds a generated value, so the signature also covers provider
        // output.
        var provider = Provider(new SequentialDataProvider { Start = 7 });
        Link(provider, "GeneratedId", id);
        var credentialId = await NewCredential(await Template([name, id], provider));

        var credential = await Load(credentialId);
        Assert.True(Verifies(credential));
        // The change is made only in memory, so a failing verification shows the signature covers
        // the values.
        credential.Data.Single(d => d.DataField.Name == "Name").Value = "Eve";
        Assert.False(Verifies(credential));

        await Scoped(async sp =>
        {
            var credentials = sp.GetRequiredService<ICredentialService>();
            // Updated through the service in a fresh scope, which must store both the new value
            // and a new signature.
            var data = credentials.GetAllData(credentialId).Single(d => d.DataField.Name == "Name");
            data.Value = "Grace";
            await credentials.UpdateData(data);
        });
        credential = await Load(credentialId);
        Assert.Equal("Grace", credential.Data.Single(d => d.DataField.Name == "Name").Value);
        Assert.True(Verifies(credential));
    }

    [Fact]
    public async Task A_production_set_reaching_a_state_posts_its_REST_notifications()
    {
        using var endpoint = new LoopbackEndpoint("application/json", "{}");
        // Two REST notifications and one e-mail notification; only those listing Completed apply,
        // so the Failed request must not arrive.
        var set = new ProductionSet
        {
            Name = "Batch 7", OwnerId = await TeamId(),
            Notifications =
            [
                new RestProductionSetNotification
                {
                    States = [ProvisioningState.Completed],
                    Request = new RestApiRequestConfiguration
                    {
                        Uri = endpoint.Url + "sets/{ProductionSetId}",
                        Content = "{\"name\":\"{Name}\",\"state\":\"{State}\",\"reason\":\"{StateReason}\"}",
                    },
                },
                new RestProductionSetNotification { States = [ProvisioningState.Failed], Request = new RestApiRequestConfiguration { Uri = endpoint.Url + "failed" } },
                // Email is enabled with no mail server at its address: the failure is logged, the REST requests still go.
                new EmailProductionSetNotification { States = [ProvisioningState.Completed] },
            ],
        };
        var setId = await Scoped(sp => sp.GetRequiredService<IProductionSetService>().Create(set));

        // The reason passed here is the StateReason expected in the body.
        await Scoped(sp => sp.GetRequiredService<IProductionStateService>().ChangeProductionSetState(setId, ProvisioningState.Completed, "all printed"));

        // Asserting right after the call relies on the notification being sent before
        // ChangeProductionSetState completes; Single also shows that the Failed notification sent
        // nothing.
        var request = Assert.Single(endpoint.Requests);
        // The method is POST although the request configuration sets none.
        Assert.Equal(("POST", $"/sets/{setId}"), (request.Method, request.PathAndQuery));
        var body = JsonDocument.Parse(request.Body).RootElement;
        Assert.Equal("Batch 7", body.GetProperty("name").GetString());
        // Enum.Parse accepts either the name or the number, so the check holds whichever form the
        // placeholder writes.
        Assert.Equal(ProvisioningState.Completed, Enum.Parse<ProvisioningState>(body.GetProperty("state").GetString()!));
        Assert.Equal("all printed", body.GetProperty("reason").GetString());
    }
}
