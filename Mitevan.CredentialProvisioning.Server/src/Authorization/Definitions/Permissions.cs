namespace Mitevan.CredentialProvisioning.Server.Authorization.Definitions;

/// <summary>
/// The permissions a team member holds (TeamMember.Permission stores the name).
/// </summary>
public enum Permission
{
    Read,
    Admin,
    Owner
}

public static class Permissions
{
    public const string Read = nameof(Permission.Read);
    public const string Admin = nameof(Permission.Admin);
    public const string Owner = nameof(Permission.Owner);

    public static bool IsValid(string? permission) =>
        !string.IsNullOrEmpty(permission) && Enum.GetNames<Permission>().Contains(permission);

    /// <summary>
    /// Whether the permission allows an operation (Create, Read, Update, Delete, All). Owner and
    /// Admin allow every operation, Read only reading. Any other name is a target type (such as
    /// "Credential"): a team permission covers every target type of the team, so it is allowed for
    /// any valid permission.
    /// </summary>
    public static bool Check(string? permission, string operationOrTargetType)
    {
        if (!IsValid(permission))
            return false;

        var operation = Operations.Get(operationOrTargetType);
        if (operation == null)
            return true;

        return permission == Owner || permission == Admin || operation == Operations.Read;
    }
}
