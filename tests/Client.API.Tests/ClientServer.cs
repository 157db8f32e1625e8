using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Refit;
using Server.Tests;

namespace Client.API.Tests;

/// <summary>
/// The started server, reached through the client's REST interfaces built as the client's ApiFactory
/// builds them: "{server}/api" plus the interface's path, the client's JSON options, and the bearer
/// token read from a token store before each request.
/// </summary>
public class ClientServer : ServerFactory
{
    // Print fragments are produced by the station's own worker.
    public ClientServer() : base(new Dictionary<string, string?> { ["Workers:Print:Policy"] = "Client" }) { }

    public TokenStore Tokens { get; } = new();

    public T Create<T>(string path)
    {
        CreateClient();
        var settings = new RefitSettings(new SystemTextJsonContentSerializer(LCPSerializationHelper.CreateSerializerOptions()))
        {
            HttpMessageHandlerFactory = () => Server.CreateHandler(),
            AuthorizationHeaderValueGetter = async (message, cancel) => await Tokens.GetToken() ?? string.Empty
        };
        return RestService.For<T>($"http://localhost/api{path}", settings);
    }

    public IAuthenticationAPI Auth => Create<IAuthenticationAPI>(string.Empty);
    public IServerInfoAPI ServerInfo => Create<IServerInfoAPI>("/ServerInfo");
    public IProductionSetAPI ProductionSets => Create<IProductionSetAPI>("/ProductionSet");
    public IProductionTokenAPI ProductionTokens => Create<IProductionTokenAPI>("/ProductionToken");

    /// <summary>Signs the administrator in, as the client's Connect does, and keeps the token.</summary>
    public async Task SignIn()
    {
        var token = await Auth.Authenticate(new AuthenticateWithUserPwdRequest { UserName = AdminUser, Password = AdminPassword });
        Tokens.SetToken(token.TokenValue);
    }

    /// <summary>
    /// Through the server's services: a template with fields Name and Photo and one Print fragment,
    /// a set in production tagged "hall", and a credential of it in the set.
    /// </summary>
    public async Task<(ProductionSet Set, Credential Credential)> SeedSetWithCredential(string setName, string credentialName)
    {
        CreateClient();
        using var scope = Services.CreateScope();
        var sp = scope.ServiceProvider;
        var teamId = (await sp.GetRequiredService<CredentialProvisioningContext>().Teams.SingleAsync()).Id;

        var fragmentTemplate = new CredentialFragmentTemplate
        {
            Name = "Badge layout " + setName,
            OwnerId = teamId,
            FragmentDescription = new FragmentDescription { Type = FragmentDescription.TYPE_PRINT, SubType = FragmentDescription.SUBTYPE_DEFAULT },
            Content = new { layout = "badge" }
        };
        await sp.GetRequiredService<ICredentialFragmentTemplateService>().Create(fragmentTemplate);

        var templates = sp.GetRequiredService<ICredentialTemplateService>();
        var template = new CredentialTemplate
        {
            Name = "Badge " + setName,
            OwnerId = teamId,
            DataFields =
            {
                new CredentialDataField { Name = "Name", DataType = DataFieldType.String, AllowUpdateByClient = true },
                new CredentialDataField { Name = "Photo", DataType = DataFieldType.Binary, OverrideRendering = "image", AllowUpdateByClient = true }
            }
        };
        await templates.Create(template);
        await templates.AddFragmentTemplate(template.Id, fragmentTemplate.Id);

        var set = new ProductionSet
        {
            Name = setName,
            OwnerId = teamId,
            State = ProvisioningState.Processing,
            DefaultCredentialTemplateId = template.Id,
            CredentialAllocation = CredentialAllocationStrategy.Client,
            Tags = ["hall"]
        };
        var sets = sp.GetRequiredService<IProductionSetService>();
        await sets.Create(set);

        var credential = new Credential
        {
            Name = credentialName,
            OwnerId = teamId,
            CredentialTemplateId = template.Id,
            State = ProvisioningState.Processing,
            Data = template.DataFields.Select(f => new CredentialDataValue { DataFieldId = f.Id, Value = f.Name == "Name" ? credentialName : null }).ToList()
        };
        await sp.GetRequiredService<ICredentialService>().Create(credential);
        await sets.AddCredential(set.Id, credential.Id);
        return (set, credential);
    }
}

/// <summary>The bearer token of the signed-in user, as the client keeps it.</summary>
public class TokenStore : IAuthTokenStore
{
    private string _token = string.Empty;

    public Task<string?> GetToken() => Task.FromResult<string?>(_token);

    public void SetToken(string token) => _token = token;

    public void ClearToken() => _token = string.Empty;
}
