namespace Mitevan.CredentialProvisioning.Server;

/// <summary>
/// The application roles; their names are the Identity role names.
/// </summary>
public enum BuiltInRoleNames
{
    Administrator,
    SystemUser,
    TemplateManager,
    CredentialManager,
    User
}
