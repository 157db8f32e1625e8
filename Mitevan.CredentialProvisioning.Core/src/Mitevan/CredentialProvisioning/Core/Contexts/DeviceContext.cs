/*
 * Declares an abstract class without members, so only subclasses of it can be instantiated.
 */
namespace Mitevan.CredentialProvisioning.Core.Contexts;

public abstract class DeviceContext;
