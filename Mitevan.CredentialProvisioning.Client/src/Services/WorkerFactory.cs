using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Refit;
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Client.Services
{
    public class WorkerFactory
    {
        protected readonly ILogger _logger;
        protected readonly IOptions<DevicesConfig> _devicesConfig;

        public WorkerFactory(ILogger<WorkerFactory> logger, IOptions<DevicesConfig> devicesConfig)
        {
            _logger = logger;
            _devicesConfig = devicesConfig;
        }

        /// <summary>
        /// Authenticates through an API built with no token, TLS or proxy settings, then builds the
        /// worker with the returned token, again without TLS or proxy settings. The address is not
        /// trimmed before the first call.
        /// </summary>
        public async Task<Worker> CreateWorker(WorkerConfig config, FragmentDescription fragmentDescription)
        {
            var token = await CreateWorkerAPI(config.Address, null, null, null, fragmentDescription.Type).Authenticate(new AuthenticateWithAPIKeyRequest() { ApiKey = config.ApiKey });
            return CreateWorker(config.Address, token.TokenValue, null, null, fragmentDescription);
        }

        /// <summary>
        /// Trailing slashes are trimmed so the hub URL becomes address/reader. Any fragment type
        /// other than RFID, Print or Biometric throws, but only after the API has been created.
        /// </summary>
        public Worker CreateWorker(string address, string authToken, SslConnectionConfig sslConfig, ProxyConnectionConfig proxyConfig, FragmentDescription fragmentDescription)
        {
            address = address.TrimEnd('/');
            var api = CreateWorkerAPI(address, authToken, sslConfig, proxyConfig, fragmentDescription.Type);
            if(fragmentDescription.Type == "RFID")
            {
                var readerHub = new ReaderHub(new HubConnectionBuilder()
                    .WithUrl($"{address}/reader", options => {
                            // The hub supplies the same fixed token on every connection, and
                            // nothing here refreshes it.
                            options.AccessTokenProvider = () => Task.FromResult(authToken);
                            // Uses the same handler rules as the REST API, so named-pipe, TLS and
                            // proxy settings apply to the hub as well.
                            options.HttpMessageHandlerFactory = _ => CreateHttpMessageHandler(address, sslConfig, proxyConfig);
                    }).AddJsonProtocol(
                            options =>
                            {
                                options.PayloadSerializerOptions.Converters.Add(
                                    new JsonStringEnumConverter(JsonNamingPolicy.CamelCase));
                            }
                    ).Build());
                // Low-frequency RFID sets up only the LF reader, while every other RFID type sets
                // up the RFID and SAM readers.
                if (fragmentDescription.IsRFIDLowFrequency())
                {
                    readerHub.Client.InitReaders(_devicesConfig.Value.LFReader);
                }
                else
                {
                    // When using Automate, we need to not wait for card removal
                    if(!string.IsNullOrEmpty(_devicesConfig.Value.Automate.Automate))
                    {
                        // Writes into the shared options value, so the change stays for every
                        // later worker and every other reader of DevicesConfig.
                        _devicesConfig.Value.RFIDReader.WaitCardRemoval = false;
                    }

                    readerHub.Client.InitReaders(_devicesConfig.Value.RFIDReader, _devicesConfig.Value.SAMReader);
                }

                return new EncodingWorker(_logger, api, readerHub);
            }

            if(fragmentDescription.Type == "Print")
                return new PrintingWorker(_logger, api, _devicesConfig.Value.Printer);

            if (fragmentDescription.Type == "Biometric")
                return new BiometricWorker(_logger, api);

            throw new Exception("No known worker for the fragment type.");
        }

        /// <summary>
        /// Responses are read case-insensitively, with enums as camel-case strings. A null or empty
        /// token sends no Authorization header. The result is the Print or Biometric interface when
        /// fragmentType names one, and the base IWorkerAPI otherwise, including when it is null.
        /// </summary>
        protected IWorkerAPI CreateWorkerAPI(string address, string authToken, SslConnectionConfig sslConfig, ProxyConnectionConfig proxyConfig, string fragmentType = null)
        {
            var settings = new RefitSettings(
                new SystemTextJsonContentSerializer(new JsonSerializerOptions()
                {
                    PropertyNameCaseInsensitive = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) }
                }))
            {
                // The handler factory keeps the original address, so pipe routing still works
                // after apiAddress is replaced below.
                HttpMessageHandlerFactory = () => CreateHttpMessageHandler(address, sslConfig, proxyConfig)
            };

            if(!string.IsNullOrEmpty(authToken))
                settings.AuthorizationHeaderValueGetter = (request, cancel) => Task.FromResult(authToken);

            var apiAddress = address;
            // Override the address for the named pipe to work
            if (apiAddress.ToLowerInvariant().StartsWith("http://pipe:/"))
                apiAddress = "http://localhost";

            if (fragmentType == "Print")
                return RestService.For<IPrintingWorkerAPI>(apiAddress, settings);
            if (fragmentType == "Biometric")
                return RestService.For<IBiometricWorkerAPI>(apiAddress, settings);

            return RestService.For<IWorkerAPI>(apiAddress, settings);
        }

        internal static HttpMessageHandler CreateHttpMessageHandler(string address, SslConnectionConfig? sslConfig, ProxyConnectionConfig? proxyConfig)
        {
            // Only the prefix check ignores case, and the pipe name is taken from the address
            // exactly as given.
            if (!string.IsNullOrEmpty(address) && address.ToLowerInvariant().StartsWith("http://pipe:/"))
            {
                // Create a socket factory for the named pipe connection
                return new SocketsHttpHandler
                {
                    ConnectCallback = async (ctx, ct) =>
                    {
                        var clientStream = new NamedPipeClientStream(".", address[13..], PipeDirection.InOut, PipeOptions.Asynchronous);
                        await clientStream.ConnectAsync(ct);
                        return clientStream;
                    }
                };
            }

            var handler = new HttpClientHandler();
            if (sslConfig != null)
            {
                handler.SslProtocols = sslConfig.Protocols;
                if (sslConfig.IgnoreInvalid)
                    handler.ServerCertificateCustomValidationCallback = (message, cert, chain, sslErrors) => { return true; };

                if (sslConfig.UseSslClient)
                {
                    // Certificate sources are tried in order: the file, then the store filter,
                    // then automatic selection.
                    if (!string.IsNullOrEmpty(sslConfig.CertificateFile))
                    {
                        handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                        // A missing file still leaves Manual mode set with no certificate added,
                        // so no client certificate is sent.
                        if (File.Exists(sslConfig.CertificateFile))
                        {
                            try
                            {
                                handler.ClientCertificates.Add(new X509Certificate2(sslConfig.CertificateFile, sslConfig.CertificatePassword));
                            }
                            catch
                            {
                                // Invalid a certificate
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(sslConfig.CertificateFilter))
                    {
                        handler.ClientCertificateOptions = ClientCertificateOption.Manual;
                        // GetCertificatesWithFilter returns null only for an empty filter, which
                        // this branch has already excluded.
                        handler.ClientCertificates.AddRange(GetCertificatesWithFilter(sslConfig));
                    }
                    else
                    {
                        // let the selector callback select the certificate from user store
                        handler.ClientCertificateOptions = ClientCertificateOption.Automatic;
                    }
                }
            }

            // The named-pipe branch returns before this point, so proxy settings apply only to the
            // HttpClientHandler.
            if(proxyConfig != null && proxyConfig.UseProxy)
            {
                // With BypassProxyOnLocal false, local addresses are sent through the proxy as
                // well.
                var proxy = new WebProxy()
                {
                    Address = new Uri(proxyConfig.Address),
                    BypassProxyOnLocal = false,
                    UseDefaultCredentials = false,
                };

                // *** Proxy Credentials
                if (!string.IsNullOrEmpty(proxyConfig.Username))
                    proxy.Credentials = new NetworkCredential(proxyConfig.Username, proxyConfig.Password);

                handler.Proxy = proxy;
            }

            return handler;
        }

        /// <summary>
        /// Searches the current user's personal store, opened read-only and disposed on return,
        /// without requiring valid certificates. It returns null for an empty filter and an empty
        /// collection when nothing matches.
        /// </summary>
        public static X509Certificate2Collection GetCertificatesWithFilter(SslConnectionConfig sslConfig)
        {
            X509Certificate2Collection foundCertificates;
            if (!string.IsNullOrEmpty(sslConfig.CertificateFilter))
            {
                using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                foundCertificates = store.Certificates.Find(sslConfig.CertificateFilterBy, sslConfig.CertificateFilter, false);
            }
            else
                return null;

            return foundCertificates;
        }
    }
}
