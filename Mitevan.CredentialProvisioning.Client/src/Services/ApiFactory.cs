/*
 * Builds Refit REST clients for the provisioning server, each rooted at the configured server
 * address plus /api and an optional resource path. Clients for authenticated resources fetch a
 * bearer token from the shared token store on each request. When the token is near expiry and a
 * refresh handler was set, they run that handler and read the store again.
 */
using Mitevan.CredentialProvisioning.API;
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Worker.API;

using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;

using Refit;

using System.Net.Http.Headers;

namespace Mitevan.CredentialProvisioning.Client.Services
{
    public class ApiFactory
    {
        protected readonly IOptionsMonitor<ConnectionConfig> _connectionConfig;
        protected readonly IAuthTokenStore _tokenStore;
        private Func<Task>? _refreshToken;
        public ApiFactory(IOptionsMonitor<ConnectionConfig> connectionConfig, IAuthTokenStore tokenStore)
        {
            _connectionConfig = connectionConfig;
            _tokenStore = tokenStore;
        }

        /// <summary>
        /// May be set after clients exist, because the header getters read the field on every
        /// request.
        /// </summary>
        public void SetTokenRefreshHandler(Func<Task>? refreshToken)
        {
            _refreshToken = refreshToken;
        }

        public IAuthenticationAPI CreateAuthenticationAPI() => Create<IAuthenticationAPI>(string.Empty, false);
        public ICredentialTemplateAPI CreateCredentialTemplateAPI() => Create<ICredentialTemplateAPI>("EncodingTemplate", true);
        public IProductionSetAPI CreateProductionSetAPI() => Create<IProductionSetAPI>("ProductionSet", true);
        public IProductionTokenAPI CreateProductionTokenAPI() => Create<IProductionTokenAPI>("ProductionToken", true);
        public IServerInfoAPI CreateServerInfoAPI() => Create<IServerInfoAPI>("ServerInfo", true);

        /// <summary>
        /// Options are read when the client is built, so a client created before a server address
        /// change keeps the old address. A trailing slash is trimmed first, so 'srv/' with path
        /// ProductionSet gives 'srv/api/ProductionSet', and the authentication client with its
        /// empty path gets 'srv/api'.
        /// </summary>
        protected T Create<T>(string path, bool auth)
        {
            var refitSettings = new RefitSettings()
            {
                ContentSerializer = new SystemTextJsonContentSerializer(LCPSerializationHelper.CreateSerializerOptions())
            };

            var cnxconfig = _connectionConfig.CurrentValue;
            var baseAddress = cnxconfig.LCPServer.Address.TrimEnd('/');
            string url = string.Format("{0}/api", baseAddress);

            refitSettings.HttpMessageHandlerFactory = () => Worker.API.WorkerFactory.CreateHttpMessageHandler(cnxconfig.LCPServer.Address, cnxconfig.LCPServer.Ssl, cnxconfig.LCPServer.Proxy);

            if (auth)
            {
                // Without a refresh handler an expiring token is returned unchanged; with one, the
                // store is read again after the refresh, so the handler must update the store
                // itself.
                refitSettings.AuthorizationHeaderValueGetter = async (message, cancel) =>
                {
                    var token = await _tokenStore.GetToken();
                    if (_refreshToken != null && IsTokenExpiredOrExpiring(token))
                    {
                        await _refreshToken();
                        token = await _tokenStore.GetToken();
                    }
                    return token;
                };
            }

            if (!string.IsNullOrEmpty(path))
            {
                url = string.Format("{0}/{1}", url, path);
            }

            return Refit.RestService.For<T>(url, refitSettings);
        }

        // 30 seconds of tolerance before declaring a token expired, so we don't decide a token is
        // valid when in reality it becomes expired between our check and the actual request.
        internal static bool IsTokenExpiredOrExpiring(string? token)
        {
            // An empty token is reported as not expired, so no refresh is attempted and the empty
            // value is returned as is.
            if (string.IsNullOrEmpty(token))
                return false;

            try
            {
                var handler = new JsonWebTokenHandler();
                var jwt = handler.ReadJsonWebToken(token);
                return jwt.ValidTo <= DateTime.UtcNow.AddSeconds(30);
            }
            catch (Exception)
            {
                return true; // Token is malformed; treat as expired
            }
        }
    }
}
