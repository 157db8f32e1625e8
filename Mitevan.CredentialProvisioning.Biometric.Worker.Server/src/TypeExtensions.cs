namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server;

#if NETFRAMEWORK
/// <summary>
/// Type.IsAssignableTo exists from .NET 5 on; the same test for .NET Framework.
/// </summary>
internal static class TypeExtensions
{
    public static bool IsAssignableTo(this Type type, Type? targetType) => targetType?.IsAssignableFrom(type) ?? false;
}
#endif
