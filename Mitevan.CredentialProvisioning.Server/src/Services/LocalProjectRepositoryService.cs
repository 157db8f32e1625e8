/*
 * Serves project packages from the JSON files in the directory named by the settings' Address, and
 * holds them in an in-memory dictionary keyed by lowercase project id. Get and GetAll both fill
 * the dictionary on first use through RefreshCache. Once it holds any entry, later calls don't
 * read the files again. If no package loads, the dictionary stays empty and each call scans the
 * directory again.
 */
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class LocalProjectRepositoryService : IProjectRepositoryService
{
    protected readonly ProjectsRepositorySettings _settings;
    /// <summary>
    /// Keys are the lowercased Metadata.Id, so every lookup must lowercase the requested id the
    /// same way.
    /// </summary>
    protected readonly Dictionary<string, ProjectPackage> _cache;
    protected readonly ILogger<ProjectRepositoryFactory> _logger;

    public LocalProjectRepositoryService(ProjectsRepositorySettings settings, ILogger<ProjectRepositoryFactory> logger)
    {
        _settings = settings;        
        _cache = new Dictionary<string, ProjectPackage>();
        _logger = logger;
    }

    public async Task<ProjectPackage?> Get(string projectId)
    {
        if (_cache.Count == 0)
            await RefreshCache();

        // The id is lowercased to match the keys, so "ABC" finds a package whose Id was "abc"; an
        // unknown id gives null.
        return _cache.ContainsKey(projectId.ToLowerInvariant()) ? _cache[projectId.ToLowerInvariant()] : null;             
    }

    public async Task<IEnumerable<ProjectMetadata?>> GetAll(string? filter = null)
    {
        if (_cache.Count == 0)
            await RefreshCache();

        var retval = _cache.Values.Select(p => p.Metadata);
        if (!string.IsNullOrEmpty(filter))
            retval = retval.Where(p => (p.Id != null && p.Id.StartsWith(filter, StringComparison.InvariantCulture)) ||
                                       (p.Name != null && p.Name.StartsWith(filter, StringComparison.InvariantCulture)));
        return retval;
    }

    private async Task RefreshCache()
    {
        // The dictionary is emptied before refilling, and a missing directory leaves it empty.
        _cache.Clear();
        if (Directory.Exists(_settings.Address))
        {
            var packages = Directory.GetFiles(_settings.Address, "*.json");
            foreach (var package in packages)
            {
                var jsonPackage = await File.ReadAllTextAsync(package);
                ProjectPackage? deserializedPackage;
                try
                {
                    deserializedPackage = JsonSerializer.Deserialize<ProjectPackage>(jsonPackage,
                        LCPSerializationHelper.CreateSerializerOptions());
                }
                catch (JsonException ex)
                {
                    _logger.LogWarning(ex, "Package file `{0}` could not be deserialized. Skipped.", package);
                    continue;
                }

                // A file whose JSON is the literal null deserializes to null and is skipped.
                if (deserializedPackage == null) continue;

                var packageId = deserializedPackage.Metadata.Id?.ToLowerInvariant();

                // Packages without an id or with empty content are dropped without a log entry.
                if (string.IsNullOrEmpty(packageId) || deserializedPackage.Content.IsEmpty()) continue;

                // When two files share an id after lowercasing, the first one read is kept and the
                // later one is logged and skipped; which comes first follows the order of
                // Directory.GetFiles.
                if (!_cache.ContainsKey(packageId))
                    _cache.Add(packageId, deserializedPackage);
                else
                    _logger.LogWarning("Package with Id `{0}` already on the list. Skipped.", packageId);
            }
        }
    }
}
