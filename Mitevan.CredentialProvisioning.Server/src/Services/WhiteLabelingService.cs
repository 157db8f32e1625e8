/*
 * Resolves branding for the current request's host and rewrites the built-in default branding in
 * text. Current matches the request host against the configured entries by RootFqdn. It returns a
 * new settings object whose blank fields are filled from the built-in defaults, or a default-only
 * object when no entry matches. ReplaceBranding, GetSenderMail and GetThemeColor each read
 * Current, so they depend on the live HttpContext and on the latest options that IOptionsMonitor
 * supplies.
 */
namespace Mitevan.CredentialProvisioning.Server.Services;

using Mitevan.CredentialProvisioning.Server.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System;
using System.Text.RegularExpressions;

public class WhiteLabelingService : IWhiteLabelingService
{
    private const string DefaultApplicationName = "Mitevan Credential Provisioning";
    private const string DefaultCompanyName = "Mitevan SAS";
    private const string DefaultCompanyWebsite = "https://mitevan.com";
    private const string DefaultCompanyEmail = "no-reply@mitevan.com";
    private const string DefaultThemeColor = "#D37700";
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IOptionsMonitor<List<WhiteLabelingSettings>> _settings;
    private readonly IOptionsMonitor<UiSettings> _uiSettings;

    public WhiteLabelingService(
        IHttpContextAccessor httpContextAccessor,
        IOptionsMonitor<List<WhiteLabelingSettings>> settings,
        IOptionsMonitor<UiSettings> uiSettings)
    {
        _httpContextAccessor = httpContextAccessor;
        _settings = settings;
        _uiSettings = uiSettings;
    }

    public WhiteLabelingSettings Current
    {
        get
        {
            // A missing HttpContext yields an empty host, which no entry can match because entries
            // with a blank RootFqdn are skipped. Trailing dots are trimmed on both sides, so a
            // host with a final dot still matches. The first match in list order wins.
            string? host = NormalizeHost(_httpContextAccessor.HttpContext?.Request.Host.Host);
            WhiteLabelingSettings? settings = _settings.CurrentValue.FirstOrDefault(setting =>
                !string.IsNullOrWhiteSpace(setting.RootFqdn) &&
                string.Equals(NormalizeHost(setting.RootFqdn), host, StringComparison.OrdinalIgnoreCase));

            if (settings is null)
            {
                return new WhiteLabelingSettings
                {
                    ApplicationName = DefaultApplicationName,
                    CompanyName = DefaultCompanyName,
                    CompanyWebsite = DefaultCompanyWebsite,
                    CompanyEmail = DefaultCompanyEmail,
                    FooterText = string.Empty
                };
            }

            // A new object is returned, so callers who change it do not alter the monitored
            // options. FooterText becomes empty rather than null.
            return new WhiteLabelingSettings
            {
                RootFqdn = settings.RootFqdn,
                LogoUri = settings.LogoUri,
                ApplicationName = string.IsNullOrWhiteSpace(settings.ApplicationName) ? DefaultApplicationName : settings.ApplicationName,
                CompanyName = string.IsNullOrWhiteSpace(settings.CompanyName) ? DefaultCompanyName : settings.CompanyName,
                CompanyWebsite = string.IsNullOrWhiteSpace(settings.CompanyWebsite) ? DefaultCompanyWebsite : settings.CompanyWebsite,
                CompanyEmail = string.IsNullOrWhiteSpace(settings.CompanyEmail) ? DefaultCompanyEmail : settings.CompanyEmail,
                FooterText = settings.FooterText ?? string.Empty,
                ThemeColor = string.IsNullOrWhiteSpace(settings.ThemeColor) ? DefaultThemeColor : settings.ThemeColor,
                HideAvatar = settings.HideAvatar
            };
        }
    }

    public string ReplaceBranding(string content)
    {
        WhiteLabelingSettings settings = Current;
        if (settings is null)
        {
            return content;
        }

        // Order matters here. Website URLs are replaced first, then the default no-reply sender
        // becomes no-reply at the branded website's host. Only after that are other addresses at
        // the default domain mapped to CompanyEmail, and the lookbehind keeps no-reply addresses
        // out of that last step. The trailing slash is stripped so a replaced URL followed by a
        // path does not gain a double slash.
        string websiteUrl = settings.CompanyWebsite.TrimEnd('/');
        content = Regex.Replace(content, @"https?://mitevan\.com", websiteUrl, RegexOptions.IgnoreCase);
        string websiteDomain = TryGetWebsiteDomain(websiteUrl);
        string senderMail = "no-reply@" + websiteDomain;
        content = Regex.Replace(content, @"no-reply@mitevan\.com", senderMail, RegexOptions.IgnoreCase);

        if (!string.IsNullOrWhiteSpace(settings.CompanyEmail))
        {
            content = Regex.Replace(content, @"(?<!no-reply)\b[\w.+-]+@mitevan\.com\b", settings.CompanyEmail, RegexOptions.IgnoreCase);
        }

        return content;
    }

    public string GetSenderMail(string configuredSenderMail)
    {
        WhiteLabelingSettings settings = Current;
        // An empty setting or the built-in default sender becomes no-reply at the branded
        // website's host. Any other address at the default domain becomes CompanyEmail, which
        // Current fills with the default when it is blank. Addresses at other domains pass through
        // unchanged.
        if (string.IsNullOrWhiteSpace(configuredSenderMail) ||
            string.Equals(configuredSenderMail, DefaultCompanyEmail, StringComparison.OrdinalIgnoreCase))
        {
            return "no-reply@" + TryGetWebsiteDomain(settings.CompanyWebsite);
        }

        if (configuredSenderMail.EndsWith("@mitevan.com", StringComparison.OrdinalIgnoreCase))
        {
            return settings.CompanyEmail ?? configuredSenderMail;
        }

        return configuredSenderMail;
    }

    public string GetThemeColor()
    {
        WhiteLabelingSettings settings = Current;
        // The default-only object from Current sets no ThemeColor, so when that value is blank the
        // UI-wide setting applies.
        return string.IsNullOrWhiteSpace(settings.ThemeColor)
            ? _uiSettings.CurrentValue.ThemeColor
            : settings.ThemeColor;
    }

    private static string NormalizeHost(string? host)
    {
        return (host ?? string.Empty).Trim().TrimEnd('.');
    }

    private static string TryGetWebsiteDomain(string website)
    {
        // When the text is not an absolute URI, the host is cut out by hand. For "acme/store", no
        // scheme is stripped, the text is split on '/', and "acme" is returned.
        if (!Uri.TryCreate(website, UriKind.Absolute, out Uri? uri) || string.IsNullOrWhiteSpace(uri.Host))
        {
            return NormalizeHost(website).Replace("https://", string.Empty, StringComparison.OrdinalIgnoreCase)
                .Replace("http://", string.Empty, StringComparison.OrdinalIgnoreCase)
                .Split('/')[0];
        }

        return uri.Host;
    }
}
