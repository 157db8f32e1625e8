/*
 * Builds the execution service for a data provider by matching its runtime type. Each service gets
 * the credential service and a logger, plus whatever extra dependency its type uses: the database
 * context, the key service, the REST request executor or the upload root path.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Creates the execution service of a data provider, with what its type needs. File-based
/// providers read under the upload folder (Upload:Path). Services are resolved on use, since the
/// credential service itself depends on this factory.
/// </summary>
public class DataProviderExecutionServiceFactory(IServiceProvider services, ILoggerFactory loggerFactory, IOptions<UploadSettings> uploadSettings)
{
    /// <summary>
    /// Null for a provider type without an execution service.
    /// </summary>
    public ICredentialDataProviderExecutionService? CreateExecutionService(CredentialDataProvider provider)
    {
        // Resolved before the type switch, so GetRequiredService throws when ICredentialService is
        // missing, even for provider types that end in null.
        var credService = services.GetRequiredService<ICredentialService>();
        // The log category is the provider's runtime type name, e.g. "LdapDataProvider" for an
        // LDAP provider.
        var logger = loggerFactory.CreateLogger(provider.GetType().Name);
        // Null when the settings hold no path; only the file and Excel services receive it.
        var rootPath = uploadSettings.Value?.Path;

        // The first matching case wins, so a type deriving from a type listed earlier takes that
        // earlier case; an unlisted type gives null.
        return provider switch
        {
            SequentialDataProvider p => new SequentialDataProviderExecutionService(p, credService, logger),
            CredentialReferenceDataProvider p => new CredentialReferenceDataProviderExecutionService(p, credService, logger,
                services.GetRequiredService<CredentialProvisioningContext>()),
            CryptoDataProvider p => new CryptoDataProviderExecutionService(p, credService,
                services.GetRequiredService<ICredentialKeyService>(), logger),
            FileDataProvider p => new FileDataProviderExecutionService(p, credService, rootPath, logger),
            ExcelDataProvider p => new ExcelDataProviderExecutionService(p, credService, rootPath, logger),
            LdapDataProvider p => new LdapDataProviderExecutionService(p, credService, logger),
            RestApiDataProvider p => new RestApiDataProviderExecutionService(p, credService,
                services.GetRequiredService<RestApiRequestExecutor>(), logger),
            SoapApiDataProvider p => new SoapApiDataProviderExecutionService(p, credService, logger),
            RandomDataProvider p => new RandomDataProviderExecutionService(p, credService, logger,
                services.GetRequiredService<CredentialProvisioningContext>()),
            DateTimeDataProvider p => new DateTimeDataProviderExecutionService(p, credService, logger),
            ConsoleDataProvider p => new ConsoleDataProviderExecutionService(p, credService, logger),
            DatabaseDataProvider p => new DatabaseDataProviderExecutionService(p, credService, logger),
            _ => null,
        };
    }
}
