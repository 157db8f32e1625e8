/*
 * Reads settings and the command line, then runs the worker until the tray window is closed.
 * Parsed options go through Run. Run builds a web host that listens on a loopback port and starts
 * a PipeRelay that forwards pipe connections to that same port. It then runs the tray form's
 * message loop on this STA thread. The UiThread made around that form is registered in the host's
 * services, so the controller's captures run on the form's thread. The host is stopped only after
 * the message loop ends.
 */
using System.CommandLine;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;
using Mitevan.CredentialProvisioning.Worker;
using Mitevan.ServerHelper;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

/// <summary>
/// Starts the worker: reads appsettings.json's "Options" and the command line, serves the worker
/// routes on a loopback port and on the named pipe, and runs the tray window on this (STA) thread
/// until Quit.
/// </summary>
public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // The base path is the executable's folder, so appsettings.json is found from any working
        // directory. Environment variables prefixed BIOMETRIC_WORKER_ are added later, so they
        // override the file.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables("BIOMETRIC_WORKER_")
            .Build();
        var options = new Options();
        new OptionsSetup(configuration).Configure(options);

        var repositoryOption = new Option<string>("--repository", "Folder of the stored templates");
        var mgtapiOption = new Option<bool?>("--management-api", "Serve the routes that load templates and keys");
        var apikeyOption = new Option<string>("--api-key", "Key a client trades for a token; none leaves the worker open");
        var integritykeyOption = new Option<string>("--integrity-key", "Key checking the credentials' data signature");
        var systrayOption = new Option<bool?>("--systray", "Run from the tray, without a console");
        var root = new RootCommand("Biometric worker: captures photos, fingerprints and signatures for the credential provisioning client.")
        {
            repositoryOption, mgtapiOption, apikeyOption, integritykeyOption, systrayOption
        };
        Options? bound = null;
        // The handler only stores the bound options, so the worker starts after Invoke returns,
        // still on this STA thread.
        root.SetHandler(o => bound = o, new OptionsBinder(options, repositoryOption, mgtapiOption, apikeyOption, integritykeyOption, systrayOption));
        var exitCode = root.Invoke(args);
        // Help, version and parse errors end here; the handler ran only for a valid command line.
        return bound == null ? exitCode : Run(bound, configuration);
    }

    public static int Run(Options options, IConfiguration configuration)
    {
        // FreeConsole is a Win32 call, so --systray detaches the console only on Windows.
        if (options.Systray == true && Environment.OSVersion.Platform == PlatformID.Win32NT)
        {
            MainForm.FreeConsole();
        }

        // Without a "Port" setting this is 5300; Kestrel and the relay both get this value and
        // must agree.
        var port = configuration.GetValue("Port", 5300);
        var mainForm = new MainForm();
        // UiThread is made before Application.Run, so it sees HandleCreated; requests arriving
        // earlier wait for the handle.
        var ui = new UiThread(mainForm);
        using var host = BuildHost(options, configuration, ui, port);
        host.Start();
        var logger = host.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(Program));
        using var relay = new PipeRelay(configuration["PipeName"] ?? "biometric-worker", port, logger);
        relay.Start();
        logger.LogInformation("Biometric worker listening on 127.0.0.1:{Port} and pipe `{Pipe}`.", port, configuration["PipeName"] ?? "biometric-worker");

        // This blocks until the form closes; the tray's Quit item closes it and exits the loop.
        Application.Run(mainForm);

        // In-flight requests get up to five seconds before the host and relay are disposed.
        host.StopAsync(TimeSpan.FromSeconds(5)).Wait();
        return 0;
    }

    /// <summary>
    /// Serializer settings of the wire and of the stored templates: camelCase, enums as camelCase
    /// strings, technologies told apart by "$type".
    /// </summary>
    public static JsonSerializerOptions CreateJsonOptions()
    {
        // Reads accept any property casing while writes use camelCase. Out-of-order metadata lets
        // "$type" follow other properties.
        return new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
            TypeInfoResolver = new PolymorphicTypeResolver(),
            AllowOutOfOrderMetadataProperties = true,
        };
    }

    private static IWebHost BuildHost(Options options, IConfiguration configuration, UiThread ui, int port)
    {
        var json = CreateJsonOptions();
        var jwt = options.JWT ?? new JwtSettings();
        if (string.IsNullOrEmpty(jwt.Key))
        {
            // No configured signing key: tokens are signed with a key of this run only.
            var key = new byte[32];
            // The 32-byte key lives only in memory, so tokens issued before a restart no longer
            // validate.
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
            jwt.Key = Convert.ToBase64String(key);
        }
        // With no API key, no authorize filter is added, and every route answers without a token.
        var secured = !string.IsNullOrEmpty(options.APIKey);
        var apiSettings = new WorkerApiSettings
        {
            APIKey = options.APIKey,
            ManagementApi = options.ManagementApi ?? false,
            Tokens = new TokenCreationService(jwt),
        };
        // A relative repository is resolved against the executable's folder; Path.Combine keeps a
        // rooted path as it is.
        var repository = string.IsNullOrEmpty(options.TemplateRepository) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, options.TemplateRepository);

        return new WebHostBuilder()
            .UseConfiguration(configuration)
            .UseKestrel(k => k.Listen(IPAddress.Loopback, port))
            .ConfigureLogging(logging => logging.AddConfiguration(configuration.GetSection("Logging")).AddConsole())
            .ConfigureServices(services =>
            {
                services.AddSingleton(options);
                services.AddSingleton(json);
                services.AddSingleton(ui);
                services.AddSingleton(apiSettings);
                // JsonOptions is assigned before TemplateRepository, so the templates already
                // stored are read with the wire settings when the setter loads them.
                services.AddSingleton(sp => new BiometricWorker(sp.GetService<ILogger<BiometricWorker>>())
                {
                    JsonOptions = json,
                    TemplateRepository = repository,
                });
                services.AddMvcCore(mvc =>
                    {
                        // Inserting at index 0 puts these formatters ahead of MVC's defaults.
                        mvc.InputFormatters.Insert(0, new SystemTextJsonInputFormatter(json));
                        // Without this formatter a null result, such as a capture that produced
                        // nothing, is written as JSON null instead of a 204 response.
                        mvc.OutputFormatters.RemoveType<HttpNoContentOutputFormatter>();
                        mvc.OutputFormatters.Insert(0, new SystemTextJsonOutputFormatter(json));
                        if (secured)
                        {
                            // This global filter requires a user authenticated by the JWT bearer
                            // scheme on every action.
                            mvc.Filters.Add(new AuthorizeFilter(new AuthorizationPolicyBuilder(JwtBearerDefaults.AuthenticationScheme).RequireAuthenticatedUser().Build()));
                        }
                    })
                    .AddAuthorization()
                    .AddApiExplorer();
                services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(bearer =>
                {
                    // Tokens are checked against the same key the TokenCreationService signs with;
                    // issuer and audience are checked only when configured.
                    bearer.TokenValidationParameters = new TokenValidationParameters
                    {
                        IssuerSigningKey = TokenCreationService.GetSigningKey(jwt),
                        ValidIssuer = jwt.Issuer,
                        ValidAudience = jwt.Audience,
                        ValidateIssuer = !string.IsNullOrEmpty(jwt.Issuer),
                        ValidateAudience = !string.IsNullOrEmpty(jwt.Audience),
                    };
                });
                if (options.EnableSwagger == true)
                {
                    services.AddSwaggerGen(swagger => swagger.SwaggerDoc("v1", new OpenApiInfo { Title = "Biometric worker", Version = "v1" }));
                }
            })
            .Configure(app =>
            {
                // Authentication runs before MVC, so the user is set when the authorize filter
                // checks it.
                app.UseAuthentication();
                if (options.EnableSwagger == true)
                {
                    app.UseSwagger();
                    app.UseSwaggerUI(ui => ui.SwaggerEndpoint("/swagger/v1/swagger.json", "Biometric worker"));
                }
                app.UseMvc();
            })
            .Build();
    }
}
