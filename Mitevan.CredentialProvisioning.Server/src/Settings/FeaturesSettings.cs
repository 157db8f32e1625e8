namespace Mitevan.CredentialProvisioning.Server.Settings;

/// <summary>
/// Switches of the optional server features, bound to the "Features" section.
/// </summary>
public class FeaturesSettings
{
    /// <summary>
    /// OAuth2 clients (OpenIddict) may call the API with their scopes.
    /// </summary>
    public bool EnableOAuth2 { get; set; } = true;

    /// <summary>
    /// Users may call the API with the JSON web token of api/User/Authenticate.
    /// </summary>
    public bool EnableJWT { get; set; } = true;

    /// <summary>
    /// The controllers marked [ManagementApi] answer; otherwise they answer 404.
    /// </summary>
    public bool EnableManagementApi { get; set; } = true;

    /// <summary>
    /// Administrators may view and download the log file (Logging:File:Path).
    /// </summary>
    public bool AllowLogsView { get; set; }
}
