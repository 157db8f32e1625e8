using Microsoft.AspNetCore.Authorization.Infrastructure;

namespace Mitevan.CredentialProvisioning.Server.Authorization.Definitions;

/// <summary>
/// The operations checked on team-owned resources. All stands for every operation.
/// </summary>
public static class Operations
{
    public static readonly OperationAuthorizationRequirement Create = new() { Name = nameof(Create) };
    public static readonly OperationAuthorizationRequirement Read = new() { Name = nameof(Read) };
    public static readonly OperationAuthorizationRequirement Update = new() { Name = nameof(Update) };
    public static readonly OperationAuthorizationRequirement Delete = new() { Name = nameof(Delete) };
    public static readonly OperationAuthorizationRequirement All = new() { Name = nameof(All) };

    private static readonly OperationAuthorizationRequirement[] _all = [Create, Read, Update, Delete, All];

    /// <summary>
    /// The operation of that name (ignoring case), or null.
    /// </summary>
    public static OperationAuthorizationRequirement? Get(string name) =>
        _all.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
}
