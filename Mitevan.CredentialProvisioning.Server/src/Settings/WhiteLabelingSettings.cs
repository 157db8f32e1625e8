/*
 * Branding values such as the application name, logo URI, root FQDN, theme color, footer text and
 * company contact details, each null unless configured; HideAvatar defaults to false.
 */
namespace Mitevan.CredentialProvisioning.Server.Settings;

public class WhiteLabelingSettings
{
    public string RootFqdn { get; set; }
    public string LogoUri { get; set; }
    public string ApplicationName { get; set; } 
    public string CompanyName { get; set; }
    public string CompanyWebsite { get; set; }
    public string CompanyEmail { get; set; }
    public string FooterText { get; set; } 
    public string ThemeColor { get; set; } 
    public bool HideAvatar { get; set; } = false;
}
