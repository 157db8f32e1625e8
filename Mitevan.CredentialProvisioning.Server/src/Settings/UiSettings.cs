/*
 * Holds UI appearance settings; the theme color defaults to a hex color string.
 */
namespace Mitevan.CredentialProvisioning.Server.Settings {
    public class UiSettings {
        public string ThemeColor { get; set; } = "#D37700";
    }

}
