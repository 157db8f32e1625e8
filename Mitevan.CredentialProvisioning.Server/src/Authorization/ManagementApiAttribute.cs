namespace Mitevan.CredentialProvisioning.Server;

/// <summary>
/// Marks a controller of the management API: EnableManagementApiMiddleware answers 404 for its
/// endpoints while Features:EnableManagementApi is off.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public sealed class ManagementApiAttribute : Attribute
{
}
