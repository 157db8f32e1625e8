namespace Mitevan.CredentialProvisioning.Server;

/// <summary>
/// Marker type of the shared UI strings (Resources/SharedResource.resx and its translations),
/// read through IStringLocalizer&lt;SharedResource&gt;.
/// </summary>
public class SharedResource
{
}
