using Refit;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using System.Net;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.Security;

namespace Mitevan.CredentialProvisioning.Worker.API;

/// <summary>
/// This component create worker instance
/// </summary>
public abstract class WorkerFactory
{
    /// <summary>
    /// Create new worker instance
    /// </summary>
    /// <param name="address">Worker work address</param>
    /// <param name="authToken">Authetification token</param>
    /// <param name="sslConfig">Https configuration</param>
    /// <param name="proxyConfig">Proxy configuration</param>
    /// <param name="fragmentDescription">Type of fragment queued to the worker</param>
    /// <returns></returns>
    public abstract Worker CreateWorker(string address,
                                        string? authToken,
                                        SslConnectionConfig? sslConfig,
                                        ProxyConnectionConfig? proxyConfig,
                                        FragmentDescription fragmentDescription);
    /// <summary>
    /// Create new worker instance
    /// </summary>
    /// <param name="config">Worker configuration</param>
    /// <param name="fragmentDescription">Type of fragment queued to the worker</param>
    /// <returns></returns>
    public async Task<Worker> CreateWorker(WorkerConfig config, FragmentDescription fragmentDescription)
    {
        //Worker temporary API (before authentification)
        var api = CreateWorkerAPI(config.Address, null, null, null, fragmentDescription.Type);

        //Authenticate with API Key
        AuthenticationToken? token = default;
        // Without an API key no token is requested, and the worker is created with a null token,
        // so its client sends no bearer value.
        if (!string.IsNullOrEmpty(config.ApiKey))
        {
            // Uses the temporary client, which carries no TLS or proxy settings; a failed
            // authentication throws from Refit and no worker is created.
            token = await api.Authenticate(new AuthenticateWithAPIKeyRequest()
            {
                ApiKey = config.ApiKey
            });
        }

        //Create worker
        return CreateWorker(config.Address, token?.TokenValue, default, default, fragmentDescription);
    }

    /// <summary>
    /// Returns the typed Refit client for the address; the result is declared as IWorkerAPI, so
    /// callers needing print or biometric calls must cast it.
    /// </summary>
    protected IWorkerAPI CreateWorkerAPI(string address,
                                         string? authToken,
                                         SslConnectionConfig? sslConfig,
                                         ProxyConnectionConfig? proxyConfig,
                                         string? fragmentType = default)
    {
        //JSON Serializer
        var serializeOptions = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
        };

        //Refit configuration
        var settings = new RefitSettings(new SystemTextJsonContentSerializer(serializeOptions));
        // The factory captures the original address, not the rewritten one below, so a pipe
        // address still reaches the named-pipe handler.
        settings.HttpMessageHandlerFactory = () => CreateHttpMessageHandler(address, sslConfig, proxyConfig);
        if (!string.IsNullOrEmpty(authToken))
        {
            // Supplies the same token for every call, filling the Authorization: Bearer header
            // declared on the interface methods.
            settings.AuthorizationHeaderValueGetter = (request, cancel) => new ValueTask<string>(authToken ?? string.Empty);
        }

        var addr = address;

        //Platform specific
        if (addr.ToLowerInvariant().StartsWith("http://pipe:/"))
        {
            addr = "http://localhost";
        }

        // Matching is exact and case-sensitive: "Print" and "Biometric" choose the extended
        // interfaces, while null or any other value falls through to the plain IWorkerAPI.
        if (fragmentType != null)
        {
            if (fragmentType == "Print")
                return RestService.For<IPrintingWorkerAPI>(addr, settings);
            if (fragmentType == "Biometric")
                return RestService.For<IBiometricWorkerAPI>(addr, settings);
        }

        return RestService.For<IWorkerAPI>(addr, settings);
    }

    public static HttpMessageHandler CreateHttpMessageHandler(string address, SslConnectionConfig? sslConfig, ProxyConnectionConfig? proxyConfig)
    {
        //Named pipe
        if (!string.IsNullOrEmpty(address) && address.ToLowerInvariant().StartsWith("http://pipe:/"))
        {
            // Pipe addresses return early, so sslConfig and proxyConfig are ignored on this path.
            return new SocketsHttpHandler
            {
                ConnectCallback = async (ctx, ct) =>
                {
                    // The pipe name is everything after the prefix, taken from the original
                    // address so its case is kept; "." means the local machine.
                    var clientStream = new NamedPipeClientStream(
                        serverName: ".",
                        pipeName: address.Substring("http://pipe:/".Length),
                        direction: PipeDirection.InOut,
                        options: PipeOptions.Asynchronous);
                    // Connecting honours the request's cancellation token, and the connected pipe
                    // stream stands in for the TCP socket during the HTTP exchange.
                    await clientStream.ConnectAsync(ct);
                    return clientStream;
                }
            };
        }
        //Main Settings
        var handler = new HttpClientHandler();
        // With no SSL config the handler keeps its platform defaults for protocols and certificate
        // checks.
        if (sslConfig is not null)
        {
            handler.SslProtocols = sslConfig.Protocols;

            //SSL server invalid certificate
            if (sslConfig.IgnoreInvalid)
            {
                // Accepts every server certificate regardless of chain or name errors.
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, sslErrors) => true;
            }

            //Client certificate File
            if (sslConfig.UseSslClient)
            {
                // A certificate file takes precedence over the filter when both are set.
                if (!string.IsNullOrEmpty(sslConfig.CertificateFile))
                {
                    handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                    // A missing file, or one that fails to load in the catch below, leaves the
                    // collection empty while the option stays Manual, so no client certificate is
                    // offered.
                    if (File.Exists(sslConfig.CertificateFile))
                    {
                        try
                        {
#pragma warning disable SYSLIB0057 // Type or member is obsolete
                            // CertificatePassword is used to open the file and its private key.
                            handler.ClientCertificates.Add(new X509Certificate2(sslConfig.CertificateFile, sslConfig.CertificatePassword));
#pragma warning restore SYSLIB0057 // Type or member is obsolete
                        }
                        catch { }
                    }
                }
                //Client certificate filter
                else if (!string.IsNullOrEmpty(sslConfig.CertificateFilter))
                {
                    handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                    // The filter was just checked as non-empty, so a null result does not occur
                    // here; an empty match simply adds nothing.
                    handler.ClientCertificates.AddRange(GetCertificatesWithFilter(sslConfig) ?? new X509CertificateCollection());
                }
                // By default find a suitable certificate automatically or prompt to the users
                else
                {
                    // Lets the handler pick a suitable certificate from the user's store by
                    // itself.
                    handler.ClientCertificateOptions = ClientCertificateOption.Automatic;
                }
            }
        }
        // The proxy applies only on the HTTP handler path and only when explicitly enabled.
        if (proxyConfig is not null && proxyConfig.UseProxy)
        {
            //Proxy object
            var proxy = new WebProxy()
            {
                Address = new Uri(proxyConfig.Address),
                BypassProxyOnLocal = false,
                UseDefaultCredentials = false,
            };
            //Proxy authentification
            if (!string.IsNullOrEmpty(proxyConfig.Username))
            {
                // The password is sent only together with a non-empty username.
                proxy.Credentials = new NetworkCredential(proxyConfig.Username, proxyConfig.Password);
            }

            handler.Proxy = proxy;
        }

        return handler;
    }

    /// <summary>
    /// Get client certificate collection
    /// </summary>
    public static X509Certificate2Collection? GetCertificatesWithFilter(SslConnectionConfig sslConfig)
    {
        //Client certificate filter
        if (!string.IsNullOrEmpty(sslConfig.CertificateFilter))
        {
            // Searches the current user's personal store, opened read-only and closed when the
            // method returns.
            using var certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            certStore.Open(OpenFlags.ReadOnly);
            // validOnly is false, so expired or untrusted certificates that match are returned
            // too.
            return certStore.Certificates.Find(sslConfig.CertificateFilterBy, sslConfig.CertificateFilter, false);
        }
        // Null signals an empty filter; CreateHttpMessageHandler substitutes an empty collection.
        return null;
    }
}
