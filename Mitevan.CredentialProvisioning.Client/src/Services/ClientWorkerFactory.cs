/*
 * Builds the worker that carries out one fragment of a provisioning job, choosing it from the
 * fragment's type string. The device settings are read once per call, so every branch works from
 * the same values. RFID fragments get an EncodingWorker wired to a SignalR hub at the server's
 * "/reader" path, with its readers set up from those settings before it is returned. Print and
 * biometric fragments get workers built around the same API provider, and any other type throws.
 */
using Mitevan.CredentialProvisioning.Client.Data;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Encoding.Client;
using Mitevan.CredentialProvisioning.Worker.API;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Mitevan.CredentialProvisioning.Client.Services;

public class ClientWorkerFactory(ILogger<ClientWorkerFactory> logger, IOptionsMonitor<DevicesConfig> devicesConfig) : WorkerFactory
{
    protected readonly ILogger _logger = logger;
    protected readonly IOptionsMonitor<DevicesConfig> _devicesConfig = devicesConfig;

    public override Worker.API.Worker CreateWorker(string address, string authToken, SslConnectionConfig sslConfig, ProxyConnectionConfig proxyConfig, FragmentDescription fragmentDescription)
    {
        // Force remove the last / if the server address contains it, this is
        // to avoid the server sending a 302 redirect preventing authentication
        // using the SignalR reader worker
        address = address.TrimEnd('/');

        var devicesConfig = this._devicesConfig.CurrentValue;
        var apiProvider = CreateWorkerAPI(address, authToken, sslConfig, proxyConfig, fragmentDescription.Type);

        if (fragmentDescription.Type == "RFID")
        {
            var reader = new ReaderHub(new HubConnectionBuilder()
                .WithUrl($"{address}/reader", options =>
                {
                    // The token provider is attached only when a token exists; a null or empty
                    // token leaves the hub connection without authentication.
                    if (!string.IsNullOrEmpty(authToken))
                    {
                        options.AccessTokenProvider = () => Task.FromResult(authToken)!;
                    }

                    // The handler is built from the SSL and proxy settings rather than taken from
                    // the default, so the hub follows the same certificate and proxy rules as the
                    // API provider.
                    options.HttpMessageHandlerFactory = (_) => CreateHttpMessageHandler(address, sslConfig, proxyConfig);
                }).AddJsonProtocol(options =>
                {
                    // Enums are sent as camelCase strings, and numeric enum values coming from the
                    // server are still accepted.
                    options.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter(System.Text.Json.JsonNamingPolicy.CamelCase, allowIntegerValues: true));
                })
                .Build());

            if (fragmentDescription.IsRFIDLowFrequency())
            {
                // Low-frequency fragments use the LF reader alone, with no SAM reader.
                reader.Client.InitReaders(devicesConfig.LFReader, null);
            }
            else
            {
                var rfidReader = devicesConfig.RFIDReader;
                if (!string.IsNullOrEmpty(devicesConfig.Automate.Automate))
                {
                    // When an automate is configured the card is moved by the machine, so waiting
                    // for removal is turned off, on a copy so the saved settings keep their value.
                    rfidReader = new DevicesConfig.ReaderConfig
                    {
                        Enabled = rfidReader.Enabled,
                        ReaderProvider = rfidReader.ReaderProvider,
                        ReaderUnit = rfidReader.ReaderUnit,
                        SkipCSNRead = rfidReader.SkipCSNRead,
                        WaitCardRemoval = false
                    };
                }

                reader.Client.InitReaders(rfidReader, devicesConfig.SAMReader);
            }

            // A missing or zero timeout leaves MAX_TIMEOUT unchanged. It is set through the type
            // name, so a new value applies to every EncodingWorker, not only this one.
            if (devicesConfig.FragmentTimeout.HasValue)
            {
                if (devicesConfig.FragmentTimeout.Value != 0)
                {
                    EncodingWorker.MAX_TIMEOUT = devicesConfig.FragmentTimeout.Value;
                }
            }

            return new EncodingWorker(apiProvider, reader);
        }
        else if (fragmentDescription.Type == "Print")
        {
            return new PrintingWorker(_logger, apiProvider, devicesConfig.Printer);
        }
        else if (fragmentDescription.Type == "Biometric")
        {
            return new BiometricWorker(_logger, apiProvider);
        }

        // Type names are compared case-sensitively, so "rfid" or "print" also ends up here.
        throw new Exception("No known worker for the fragment type.");
    }
}
