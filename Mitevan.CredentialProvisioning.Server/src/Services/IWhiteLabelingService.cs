using Mitevan.CredentialProvisioning.Server.Settings;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Provides white labeling values for branding-sensitive UI, mail and reports.
/// </summary>
public interface IWhiteLabelingService
{
    /// <summary>
    /// Gets the effective white labeling settings.
    /// </summary>
    WhiteLabelingSettings Current { get; }

    /// <summary>
    /// Replaces supported branding placeholders in arbitrary content.
    /// </summary>
    /// <param name="content">The content to transform.</param>
    /// <returns>The content with branding values applied.</returns>
    string ReplaceBranding(string content);

    /// <summary>
    /// Gets the sender mail, falling back to the configured white labeling sender mail.
    /// </summary>
    /// <param name="configuredSenderMail">The optional sender mail configured by the caller.</param>
    /// <returns>The sender mail to use.</returns>
    string GetSenderMail(string? configuredSenderMail);

    /// <summary>
    /// Gets the theme color as an ImageSharp-compatible hexadecimal color.
    /// </summary>
    /// <returns>The theme color.</returns>
    string GetThemeColor();
}
