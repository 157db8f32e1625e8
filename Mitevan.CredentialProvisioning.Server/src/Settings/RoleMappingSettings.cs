/*
 * Maps each application role to a configurable role name, each defaulting to its own name;
 * HasAllRolesBelow defaults to false and ElevateUsers is null unless configured.
 */
namespace Mitevan.CredentialProvisioning.Server.Settings;

public class RoleMappingSettings
{
    public string Administrator { get; set; } = "Administrator";
    public string SystemUser { get; set; } = "SystemUser";
    public string TemplateManager { get; set; } = "TemplateManager";
    public string CredentialManager { get; set; } = "CredentialManager";
    public string User { get; set; } = "User";
    public bool HasAllRolesBelow { get; set; } = false;
    public string[] ElevateUsers { get; set; } = null!;
}
