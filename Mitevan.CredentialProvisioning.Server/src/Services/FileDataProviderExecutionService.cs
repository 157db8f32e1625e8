/*
 * Loads one file into a credential under the single field named by FIELD_DATA. Execute fills the
 * provider's path template from the credential and resolves it against the configured root folder.
 * It refuses any result that leaves that folder, then reads text or bytes and stores them.
 * GetFieldNames adds that field to the base names so it can be mapped like the others.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.DirectoryServices.Protocols;



#pragma warning disable CA1416
namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class FileDataProviderExecutionService : CredentialDataProviderExecutionService<FileDataProvider>
    {
        private readonly string _rootPath;

        private const string FIELD_DATA = "Data";

        public FileDataProviderExecutionService(FileDataProvider provider, ICredentialService credService, string? rootPath, ILogger? logger)
            : base(provider, credService, logger)
        {
            _rootPath = rootPath;
        }

        public override CredentialDataProviderTracker CreateTracker()
        {
            return new FileDataProviderTracker()
            {
                DataProvider = _provider,
                DataProviderId = _provider.Id
            };
        }

        /// <summary>
        /// Nothing happens when the tracker is of another type, when no root path was given, or
        /// when the resolved path is empty. A missing file or a path outside the root throws.
        /// </summary>
        public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
        {
            if (tracker is FileDataProviderTracker fileTracker)
            {
                SyncParameters(tracker);
                var filePath = SetParameters(_provider.File, tracker.Credential);
                if (!string.IsNullOrEmpty(_rootPath) && !string.IsNullOrEmpty(filePath))
                {
                    var rootFullPath = Path.GetFullPath(_rootPath);
                    // GetFullPath collapses ".." segments, and Combine returns filePath itself
                    // when it is absolute, so both kinds of escape reach the check below as a path
                    // outside the root.
                    var fullPath = Path.GetFullPath(Path.Combine(rootFullPath, filePath));
                    if (!IsUnderRoot(rootFullPath, fullPath))
                    {
                        _logger.LogInformation("The file `{0}` is outside of the root folder.", filePath);
                        throw new Exception("The file is outside of the root folder");
                    }
                    if (File.Exists(fullPath))
                    {
                        // The stored value is a string when ReadAsText is set, otherwise a byte
                        // array.
                        object? data = _provider.ReadAsText ?
                            await File.ReadAllTextAsync(fullPath) :
                            await File.ReadAllBytesAsync(fullPath);

                        // A dry run still reads the file, so missing files and bad paths are still
                        // reported, but it writes nothing to the credential.
                        if (!runDry)
                        {
                            await SetToCredentialValues(tracker, FIELD_DATA, data);
                        }
                    }
                    else
                    {
                        _logger.LogInformation("The file `{0}` doesn't exist.", fullPath);
                        throw new Exception("The file doesn't exist");
                    }
                }
            }
        }

        private static bool IsUnderRoot(string rootFullPath, string fullPath)
        {
            // Example with root /data: /data/a/b.txt gives a/b.txt and passes, /etc/x gives
            // ../etc/x and fails, and the root itself gives "." and passes. A name such as "..x"
            // passes because only ".." alone or followed by a separator counts as leaving. A path
            // on another drive comes back rooted and fails.
            var relative = Path.GetRelativePath(rootFullPath, fullPath);
            return !Path.IsPathRooted(relative)
                && relative != ".."
                && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
        }

        public override async Task<string[]> GetFieldNames()
        {
            var fields = new List<string>(await base.GetFieldNames());
            fields.Add(FIELD_DATA);

            return fields.ToArray();
        }
    }
}
