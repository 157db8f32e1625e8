/*
 * Configures and starts the web server. It first reads the settings that service registration
 * needs right away, requires PostgreSQL, and registers Identity cookie login for pages alongside
 * JWT bearer and OpenIddict tokens for the API. It then registers the authorization handlers, MVC,
 * Razor Pages, SignalR and the application services. After building, it awaits database creation
 * before the middleware pipeline and endpoints are set up, so no request is served first. Order
 * matters in several places: the settings must be read before the registrations that use them, and
 * authentication runs before localization and authorization.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.AspNetCore.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Localization;
using Microsoft.IdentityModel.Tokens;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server;
using Mitevan.CredentialProvisioning.Server.Authorization;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Services;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Mitevan.ServerHelper;
using Mitevan.SharedServices;
using Serilog;
using Visus.LdapAuthentication;

// DateTime values of any kind are written to "timestamp with time zone" columns as they are.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
// ExcelDataReader reads the legacy code pages of .xls and .csv files.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var services = builder.Services;

// Logging:File:Path names the file that the administration's Logs page reads: the log goes there too.
if (config["Logging:File:Path"] is { Length: > 0 } logFile)
    builder.Logging.AddSerilog(new Serilog.LoggerConfiguration().WriteTo.File(logFile, shared: true).CreateLogger(), dispose: true);

// Settings
services.Configure<DatabaseSettings>(config.GetSection("Database"));
services.Configure<FeaturesSettings>(config.GetSection("Features"));
services.Configure<DataProviderSettings>(config.GetSection("DataProvider"));
services.Configure<UploadSettings>(config.GetSection("Upload"));
services.Configure<WorkersSettings>(config.GetSection("Workers"));
services.Configure<ProductionTokenSettings>(config.GetSection("ProductionToken"));
services.Configure<UserSettings>(config.GetSection("User"));
services.Configure<IASettings>(config.GetSection("AI"));
services.Configure<PromptUploadSettings>(config.GetSection("PromptUpload"));
services.Configure<ProjectsSettings>(config.GetSection("Projects"));
services.Configure<CredentialDataIntegritySettings>(config.GetSection("CredentialDataIntegrity"));
services.Configure<EmailSettings>(config.GetSection("Email"));
services.Configure<AuthenticationBackendSettings>(config.GetSection("AuthenticationBackend"));
services.Configure<UiSettings>(config.GetSection("Ui"));
services.Configure<List<WhiteLabelingSettings>>(config.GetSection("WhiteLabeling"));
// These sections are bound directly rather than through IOptions because their values are needed
// while services are still being registered. A missing section gives a default instance.
// Configuration changes at run time do not reach these copies.
var databaseSettings = config.GetSection("Database").Get<DatabaseSettings>() ?? new DatabaseSettings();
var userSettings = config.GetSection("User").Get<UserSettings>() ?? new UserSettings();
var iaSettings = config.GetSection("AI").Get<IASettings>() ?? new IASettings();
var jwtSettings = config.GetSection("JWT").Get<JwtSettings>() ?? new JwtSettings();
// A null or empty Key gets 48 random bytes, Base64-encoded. Tokens signed before a restart then
// fail validation after it.
if (string.IsNullOrEmpty(jwtSettings.Key))
{
    // Without a configured key, the tokens are signed with a key of this run only.
    jwtSettings.Key = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(48));
}
// Registering this one instance lets every consumer of JwtSettings use the same key as the bearer
// validation below, including a generated key.
services.AddSingleton(jwtSettings);

// Database
if (!string.Equals(databaseSettings.Provider, "PostgreSQL", StringComparison.OrdinalIgnoreCase))
{
    // The provider name is compared case-insensitively, so "postgresql" passes. A null Provider
    // fails the comparison and throws before anything is built.
    throw new NotSupportedException($"Database provider `{databaseSettings.Provider}` is not supported; the model needs PostgreSQL.");
}
services.AddDbContext<CredentialProvisioningContext>(options =>
{
    options.UseNpgsql(config.GetConnectionString("CredentialProvisioning"));
    // Adds OpenIddict's entity sets to this context's model, which the OpenIddict core stores
    // below rely on.
    options.UseOpenIddict();
});
// Data protection keys are kept in the database, so cookies and Identity tokens stay readable
// across restarts and between instances sharing the database.
services.AddDataProtection().PersistKeysToDbContext<CredentialProvisioningContext>();

// Identity, with the served default UI for the account pages
services.AddIdentity<ApplicationUser, IdentityRole>(options =>
    {
        // A null Password or Lockout section keeps Identity's default options.
        if (userSettings.Password != null) options.Password = userSettings.Password;
        if (userSettings.Lockout != null) options.Lockout = userSettings.Lockout;
    })
    .AddEntityFrameworkStores<CredentialProvisioningContext>()
    .AddDefaultTokenProviders()
    .AddDefaultUI()
    // After AddDefaultUI, which registers the plain SignInManager again.
    .AddSignInManager<ApplicationSignInManager>();
services.ConfigureApplicationCookie(options =>
{
    options.LoginPath = "/Identity/Account/Login";
    options.LogoutPath = "/Identity/Account/Logout";
    options.AccessDeniedPath = "/Identity/Account/AccessDenied";
    options.ExpireTimeSpan = userSettings.CookieExpireTimeSpan;
    options.SlidingExpiration = userSettings.CookieSlidingExpiration;
});

// API authentication: the JSON web tokens of api/User/Authenticate ("Bearer") and OpenIddict
services.AddAuthentication()
    .AddJwtBearer("Bearer", options =>
    {
        // Issuer and audience are checked only when configured. With an empty Issuer, a token
        // carrying any issuer is accepted, while the signature and lifetime are always checked.
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuer = !string.IsNullOrEmpty(jwtSettings.Issuer),
            ValidIssuer = jwtSettings.Issuer,
            ValidateAudience = !string.IsNullOrEmpty(jwtSettings.Audience),
            ValidAudience = jwtSettings.Audience,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = TokenCreationService.GetSigningKey(jwtSettings),
            ValidateLifetime = true,
        };
        // The hubs' clients send their token as a query parameter.
        options.Events = new JwtBearerEvents
        {
            OnMessageReceived = context =>
            {
                var token = context.Request.Query["access_token"];
                var path = context.HttpContext.Request.Path;
                // The query token is used only on the two hub paths. StartsWithSegments matches
                // "/notifications/negotiate" but not "/notificationsX". Other paths must send the
                // Authorization header.
                if (!string.IsNullOrEmpty(token) && (path.StartsWithSegments("/production-agent") || path.StartsWithSegments("/notifications")))
                    context.Token = token;
                return Task.CompletedTask;
            }
        };
    });
services.AddOpenIddict()
    .AddCore(options => options.UseEntityFrameworkCore().UseDbContext<CredentialProvisioningContext>())
    .AddServer(options =>
    {
        // Passthrough hands these endpoint requests to the application's own controllers after
        // OpenIddict has validated them.
        options.SetAuthorizationEndpointUris("api/connect/authorize")
            .SetTokenEndpointUris("api/connect/token");
        options.AllowClientCredentialsFlow().AllowAuthorizationCodeFlow();
        // The api_{controller}_{action} scopes are granted per client (scp: permissions).
        options.DisableScopeValidation();
        // Ephemeral keys are regenerated at each start, so OpenIddict tokens issued before a
        // restart no longer validate.
        options.AddEphemeralEncryptionKey().AddEphemeralSigningKey();
        // Without the transport security requirement, the endpoints also accept plain HTTP.
        options.UseAspNetCore()
            .EnableAuthorizationEndpointPassthrough()
            .EnableTokenEndpointPassthrough()
            .DisableTransportSecurityRequirement();
    })
    .AddValidation(options =>
    {
        // Validation uses the local server's keys and settings, so only tokens issued by this
        // server are accepted.
        options.UseLocalServer();
        options.UseAspNetCore();
    });

// Authorization handlers of the team-owned resources
services.AddScoped<IAuthorizationHandler, TeamAuthorizationHandler>();
// Each resource type needs its own closed generic registration, because a handler for one type
// parameter does not serve another.
services.AddScoped<IAuthorizationHandler, TeamMemberAuthorizationHandler<Credential>>();
services.AddScoped<IAuthorizationHandler, TeamMemberAuthorizationHandler<CredentialTemplate>>();
services.AddScoped<IAuthorizationHandler, TeamMemberAuthorizationHandler<CredentialFragmentTemplate>>();
services.AddScoped<IAuthorizationHandler, TeamMemberAuthorizationHandler<CredentialKey>>();
services.AddScoped<IAuthorizationHandler, TeamMemberAuthorizationHandler<ProductionSet>>();
services.AddScoped<IAuthorizationHandler, NestedCredentialTemplateTeamMemberAuthorizationHandler<CredentialDataField>>();
services.AddScoped<IAuthorizationHandler, NestedCredentialTemplateTeamMemberAuthorizationHandler<CredentialDataProvider>>();

// MVC, Razor Pages, localization
services.AddLocalization();
services.AddSingleton<IStringLocalizer<SharedResource>, SharedResourceLocalizer>();
services.AddControllersWithViews(options =>
    {
        // Added globally, this filter runs for every controller action, API and MVC alike.
        options.Filters.Add<ApiScopeAuthorizationFilter>();
        options.ModelMetadataDetailsProviders.Add(new ValidationMessageMetadataProvider());
    })
    .AddViewLocalization()
    .AddDataAnnotationsLocalization(options =>
        options.DataAnnotationLocalizerProvider = (_, _) => new SharedResourceLocalizer());
services.AddRazorPages(options =>
{
    // Every Razor page requires a signed-in user. /Error is exempt so the exception handler can
    // render it for anonymous requests.
    options.Conventions.AuthorizeFolder("/");
    options.Conventions.AllowAnonymousToPage("/Error");
});
services.AddSignalR();
services.AddHttpClient();
services.AddHttpContextAccessor();

// Services
services.AddScoped<ICredentialService, CredentialService>();
services.AddScoped<ICredentialTemplateService, CredentialTemplateService>();
services.AddScoped<ICredentialFragmentTemplateService, CredentialFragmentTemplateService>();
services.AddScoped<ICredentialKeyService, CredentialKeyService>();
services.AddScoped<ICredentialDataFieldService, CredentialDataFieldService>();
services.AddScoped<ICredentialDataFieldLinkService, CredentialDataFieldLinkService>();
services.AddScoped<IFieldDataConversionService, FieldDataConversionService>();
services.AddScoped<ICredentialDataProviderService, CredentialDataProviderService>();
services.AddScoped<IProductionSetService, ProductionSetService>();
services.AddScoped<IProductionTokenService, ProductionTokenService>();
services.AddScoped<IProductionRecordService, ProductionRecordService>();
services.AddScoped<ITeamService, TeamService>();
services.AddScoped<ITagService, TagService>();
services.AddScoped<IProductionStateService, ProductionStateService>();
services.AddScoped<IProductionSetNotificationService, ProductionSetNotificationService>();
// Replaces the default UI's sender, which sends nothing: the account pages' mails go out here too.
services.AddSingleton<IEmailSender, SmtpEmailSender>();
services.AddScoped<DataProviderExecutionServiceFactory>();
services.AddScoped<ExportService>();
services.AddScoped<PromptUploadContextService>();
services.AddScoped<HookFactory>();
services.AddScoped<IProductionHook, ProductionHookStubService>();
services.AddSingleton<CredentialFragmentTemplateDescriptorFactory>();
services.AddSingleton<ProjectRepositoryFactory>();
services.AddSingleton<IProductionAgentRegistry, ProductionAgentRegistry>();
services.AddSingleton<IProductionAgentCommandService, ProductionAgentCommandService>();
services.AddSingleton<ICredentialDataIntegrityService, CredentialDataIntegrityService>();
services.AddSingleton<ImportDraftStore>();
// Services that take a TimeProvider get the system clock here.
services.AddSingleton(TimeProvider.System);
services.AddSingleton<RestApiRequestExecutor>();
services.AddSingleton<IWhiteLabelingService, WhiteLabelingService>();
// The factory returns the shared instance, so every consumer sees the same maintenance plan.
services.AddSingleton(_ => MaintenancePlan.GetSingletonInstance());
services.AddSingleton<ITokenCreationService, TokenCreationService>();
services.AddConfiguredAIChatClient(config, iaSettings);
// Without AI there is no chat client; the service checks it on each call.
// (ActivatorUtilities cannot match a null argument to a constructor, so the service is built here.)
services.AddScoped<IAIService>(sp => new AIService(sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<IASettings>>(),
    sp.GetService<IChatClient>()!, sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<ChatOptions>>(),
    sp.GetRequiredService<ILogger<AIService>>(), sp.GetRequiredService<IWebHostEnvironment>()));
// The LDAP backend is registered only when the setting equals "LDAP", ignoring case. With any
// other value, IAuthenticationBackendService is not registered.
if (string.Equals(userSettings.AuthenticationBackend, "LDAP", StringComparison.OrdinalIgnoreCase))
{
    services.AddLdapAuthentication<LdapUserExtended>(options => config.GetSection("AuthenticationBackend:Ldap").Bind(options));
    services.AddScoped<IAuthenticationBackendService, LdapAuthenticationBackendService>();
}

// Build seals the service collection, so all registrations must come before this line.
var app = builder.Build();

// Awaited before the pipeline is built, so the schema and any seed data exist before the first
// request.
await CredentialProvisioningContext.CreateDbIfNotExists(app);

// Outside Development, unhandled exceptions re-execute /Error. In Development, the host shows its
// developer exception page instead.
if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error");
}
app.UseStaticFiles();
// Routing comes before authentication and authorization, so they can read the matched endpoint's
// metadata, such as its authorize and allow-anonymous attributes.
app.UseRouting();
app.UseAuthentication();
// Because this follows UseAuthentication, HttpContext.User is already set when the culture
// providers run.
app.UseRequestLocalization(options =>
{
    string[] cultures = ["en", "fr"];
    // Requests for any culture other than en or fr fall back to en.
    options.SetDefaultCulture("en").AddSupportedCultures(cultures).AddSupportedUICultures(cultures);
    // After the query string and the culture cookie, before the browser's languages.
    options.RequestCultureProviders.Insert(2, new UserProfileRequestCultureProvider());
});
// This sits between routing and endpoint mapping, so the authorization policies of the matched
// endpoint apply to each request.
app.UseAuthorization();
app.UseMiddleware<EnableManagementApiMiddleware>();

// The area route is mapped before the default one, so a URL whose first segment names an existing
// area resolves to that area.
app.MapControllerRoute(name: "area", pattern: "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute(name: "default", pattern: "{controller=Home}/{action=Index}/{id?}");
app.MapControllers();
app.MapRazorPages();
// Both hub paths must match the paths checked in OnMessageReceived, or hub clients lose their
// query-string token.
app.MapHub<ProductionAgentHub>("/production-agent");
app.MapHub<NotificationHub>("/notifications");

// Run blocks until the host shuts down.
app.Run();

/// <summary>
/// The entry point, public so that tests can start the server in-process.
/// </summary>
public partial class Program
{
}
