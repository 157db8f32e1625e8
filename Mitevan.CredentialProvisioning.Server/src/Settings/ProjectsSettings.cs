namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Bound to the "Projects" section: the repositories projects can be imported from.
/// </summary>
public class ProjectsSettings
{
    public List<ProjectsRepositorySettings> Repositories { get; set; } = new();
}

/// <summary>
/// A repository of project packages: a folder of *.json files, or an http(s) address.
/// </summary>
public class ProjectsRepositorySettings
{
    public string Name { get; set; }
    public string Address { get; set; }
}
