/*
 * Reads project listings and packages from an HTTP repository, creating a new HttpClient with a
 * 30-second timeout for each call. GetAll fetches the whole index and filters it in memory by id
 * or name prefix. Get fetches one package and turns HTTP request failures into null.
 */
using System.Net.Http.Json;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// A repository of project packages served over HTTP: GET {Address}/index.json lists the
/// projects' metadata, GET {Address}/{id}.json returns a package.
/// </summary>
public class RemoteProjectRepositoryService : IProjectRepositoryService
{
    protected readonly ProjectsRepositorySettings _settings;
    protected readonly ILogger<ProjectRepositoryFactory> _logger;

    public RemoteProjectRepositoryService(ProjectsRepositorySettings settings, ILogger<ProjectRepositoryFactory> logger)
    {
        _settings = settings;
        _logger = logger;
    }

    /// <summary>
    /// The trailing slash matters: without it, a relative path such as index.json would replace the
    /// last segment of Address instead of being appended to it.
    /// </summary>
    private HttpClient CreateClient() => new() { BaseAddress = new Uri(_settings.Address.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(30) };

    public async Task<IEnumerable<ProjectMetadata>> GetAll(string? filter = null)
    {
        using var client = CreateClient();
        // A JSON null body gives an empty list. HTTP and JSON errors are not caught here and reach
        // the caller.
        var projects = await client.GetFromJsonAsync<ProjectMetadata[]>("index.json", LCPSerializationHelper.CreateSerializerOptions()) ?? [];
        // The prefix match is case-sensitive. For example, filter "pro" matches id "project1" but
        // not name "Project".
        if (!string.IsNullOrEmpty(filter))
            return projects.Where(p => (p.Id != null && p.Id.StartsWith(filter, StringComparison.InvariantCulture)) ||
                                       (p.Name != null && p.Name.StartsWith(filter, StringComparison.InvariantCulture)));
        return projects;
    }

    public async Task<ProjectPackage?> Get(string projectId)
    {
        using var client = CreateClient();
        try
        {
            // The id is escaped so that characters such as '/' or '?' stay part of the file name
            // instead of changing the path.
            return await client.GetFromJsonAsync<ProjectPackage>(Uri.EscapeDataString(projectId) + ".json", LCPSerializationHelper.CreateSerializerOptions());
        }
        catch (HttpRequestException ex)
        {
            _logger.LogWarning(ex, "Project `{0}` cannot be read from the repository.", projectId);
            return null;
        }
    }
}
