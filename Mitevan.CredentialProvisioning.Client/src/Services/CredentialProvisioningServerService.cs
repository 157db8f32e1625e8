/*
 * Holds the client's session with the provisioning server: the typed API clients, the server API
 * version and the credentials last used to sign in. Authenticate has to run first. It fetches the
 * version, which later calls use to choose between older and newer endpoints, then stores the
 * obtained token in the shared token store. The constructor registers RefreshToken with the
 * ApiFactory, so expiring tokens are renewed by signing in again with the kept credentials, one
 * refresh at a time.
 */
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Client.Services;

public class CredentialProvisioningServerService
{
    private readonly ILogger _logger;
    private readonly IAuthTokenStore _authTokenStore;
    private readonly ApiFactory _apiFactory;
    private string? _username;
    private string? _password;
    private string? _mfaToken;
    /// <summary>
    /// Allows one refresh at a time; other callers wait and then find the token already renewed.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    public CredentialProvisioningServerService(ILogger<CredentialProvisioningServerService> logger, IAuthTokenStore authTokenStore, ApiFactory apiFactory)
    {
        _logger = logger;
        _authTokenStore = authTokenStore;
        _apiFactory = apiFactory;
        _apiFactory.SetTokenRefreshHandler(RefreshToken);
        Attributes = [];
        // Called here so the four API properties are set as soon as construction finishes.
        RecreateApi();
    }

    internal void RecreateApi()
    {
        // All four clients are replaced together, but callers that hold an earlier instance keep
        // using it.
        AuthAPI = _apiFactory.CreateAuthenticationAPI();
        ProductionSetAPI = _apiFactory.CreateProductionSetAPI();
        ProductionTokenAPI = _apiFactory.CreateProductionTokenAPI();
        ServerInfoAPI = _apiFactory.CreateServerInfoAPI();
    }

    public Version? APIVersion { get; protected set; }

    public IAuthenticationAPI AuthAPI { get; private set; } = default!;

    public IProductionSetAPI ProductionSetAPI { get; private set; } = default!;

    public IProductionTokenAPI ProductionTokenAPI { get; private set; } = default!;

    public IServerInfoAPI ServerInfoAPI { get; private set; } = default!;

    public async Task Authenticate(string username, string password, string? mfatoken)
    {
        // The credentials are kept before the calls below so RefreshToken can reuse them, and they
        // stay set even if authentication then fails.
        _username = username;
        _password = password;
        _mfaToken = mfatoken;

        // Retrieve server API Version using an unauthenticated request
        var version = await ServerInfoAPI.GetAPIVersion();
        // new Version throws on a string that is not a valid version, so a malformed reply stops
        // the process before the credentials are sent.
        APIVersion = new Version(version);

        await AuthenticateWithCredentials(username, password, mfatoken);
    }

    private async Task RefreshToken()
    {
        // This check runs before the lock is taken, so a call made after UnAuthenticate fails at
        // once.
        if (_username is null || _password is null)
        {
            throw new InvalidOperationException("Cannot refresh the server token because the client is not authenticated.");
        }

        await _refreshLock.WaitAsync();

        try
        {
            // The token is checked again inside the lock. When several requests hit an expiring
            // token together, the first one renews it and the rest return here without signing in
            // again.
            if (!ApiFactory.IsTokenExpiredOrExpiring(await _authTokenStore.GetToken()))
            {
                return;
            }

            await AuthenticateWithCredentials(_username, _password, _mfaToken);
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    private async Task AuthenticateWithCredentials(string username, string password, string? mfaToken)
    {
        AuthenticationToken token = await AuthAPI.Authenticate(new AuthenticateWithUserPwdRequest
        {
            UserName = username,
            Password = password,
            TwoFactorToken = mfaToken
        });

        _authTokenStore.SetToken(token.TokenValue);
    }

    public void UnAuthenticate()
    {
        _authTokenStore.ClearToken();
        _username = null;
        _password = null;
        _mfaToken = null;
    }

    public async Task<ProductionSet[]> GetAvailableProductionSets()
    {
        // A server reporting "1.3.2" uses the production-token endpoint. A server reporting
        // "1.2.9", or a missing version because Authenticate never ran, falls back to listing
        // authorized production sets.
        if (APIVersion is not null && APIVersion >= new Version("1.3.0"))
        {
            var prodsets = await ProductionTokenAPI.GetProductionSets(null);
            return [.. prodsets];
        }
        else
        {
            var prodsets = await ProductionSetAPI.GetAll(ProvisioningState.Authorized);
            return [.. prodsets];
        }
    }

    public Task<string> CreateProductionToken(Guid prodset)
    {
        ProductionTokenRequest product = new ProductionTokenRequest
        {
            ExpirationDate = DateTime.UtcNow + TimeSpan.FromMinutes(60),
            ProductionSetId = prodset,
            Name = $"Auto-generated token from client `{Environment.MachineName}`"
        };

        return ProductionTokenAPI.CreateToken(product);
    }

    public async Task<Guid?> CreateCredential(string token)
    {
        // Servers below 1.4.0, or an unknown version, raise NotSupportedException; a null reply
        // from the server yields null.
        if (APIVersion is not null && APIVersion >= new Version("1.4.0"))
        {
            var credential = await ProductionTokenAPI.CreateCredential(token);
            return credential?.Id;
        }
        else
        {
            throw new NotSupportedException("The server doesn't support this feature. Please update the server version.");
        }
    }

    public string[] Attributes { get; private set; }

    public async Task GetServerInfo()
    {
        // Attributes starts as an empty array and keeps that value until this call succeeds.
        Attributes = await ServerInfoAPI.GetAttributes();
    }
}
