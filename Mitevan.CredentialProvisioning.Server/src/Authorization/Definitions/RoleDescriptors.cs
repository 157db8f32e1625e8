namespace Mitevan.CredentialProvisioning.Server.Authorization.Definitions;

/// <summary>
/// A permission a role grants on every team, for one operation (or All).
/// </summary>
public record RolePermission(string Operation, string Permission);

public static class RoleDescriptors
{
    /// <summary>
    /// The permissions of a role on every team, whoever owns the resource: administrators and
    /// system users hold Admin for all operations; the other roles act through their team
    /// memberships only. Role names are compared ignoring case (Identity's normalized names are
    /// upper case).
    /// </summary>
    public static IEnumerable<RolePermission> GetPermissions(string roleName)
    {
        if (string.Equals(roleName, nameof(BuiltInRoleNames.Administrator), StringComparison.OrdinalIgnoreCase)
            || string.Equals(roleName, nameof(BuiltInRoleNames.SystemUser), StringComparison.OrdinalIgnoreCase))
        {
            return [new RolePermission(Operations.All.Name, Permissions.Admin)];
        }

        return [];
    }
}
