namespace Mitevan.CredentialProvisioning.Server.Authorization.Definitions;

public static class Roles
{
    /// <summary>
    /// Every application role, as created by the seed.
    /// </summary>
    public static string[] GetAll() => Enum.GetNames<BuiltInRoleNames>();
}
