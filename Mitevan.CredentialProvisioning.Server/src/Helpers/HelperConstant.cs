namespace Mitevan.CredentialProvisioning.Server.Helpers;

/// <summary>
/// Names the web pages share.
/// </summary>
public static class HelperConstant
{
    /// <summary>
    /// The role that may delete credentials from the lists.
    /// </summary>
    public const string CredentialManagementRole = "CredentialManager";
}
