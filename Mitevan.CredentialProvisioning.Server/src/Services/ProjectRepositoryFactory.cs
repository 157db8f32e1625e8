using System.Linq;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class ProjectRepositoryFactory
    {
        protected readonly IOptions<ProjectsSettings> _projectsSettings;
        protected readonly Microsoft.Extensions.Logging.ILogger<ProjectRepositoryFactory> _logger;

        public ProjectRepositoryFactory(
            Microsoft.Extensions.Logging.ILogger<ProjectRepositoryFactory> logger,
            IOptions<ProjectsSettings> projectsSettings)
        {
            _projectsSettings = projectsSettings;
            _logger = logger;
        }

        public string[] GetRepositories()
        {
            // Names come back in configuration order, with their configured casing.
            return _projectsSettings.Value.Repositories.Select(r => r.Name).ToArray();
        }

        public IProjectRepositoryService Create(string repositoryName)
        {
            // SingleOrDefault throws when more than one entry matches, for example "Main" and
            // "main".
            var repo = _projectsSettings.Value.Repositories.SingleOrDefault(r => r.Name.ToLowerInvariant() == repositoryName.ToLowerInvariant());
            if (!string.IsNullOrEmpty(repo?.Address))
            {
                if (repo.Address.ToLowerInvariant().StartsWith("http://") || repo.Address.ToLowerInvariant().StartsWith("https://"))
                {
                    return new RemoteProjectRepositoryService(repo, _logger);
                }
                else
                {
                    return new LocalProjectRepositoryService(repo, _logger);
                }
            }
            // Reached both for an unknown name and for a matched entry whose address is null or
            // empty.
            return null;
        }
    }
}
