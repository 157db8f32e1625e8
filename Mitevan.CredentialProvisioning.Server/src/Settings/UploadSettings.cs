/*
 * Holds one upload path, null unless configured.
 */
namespace Mitevan.CredentialProvisioning.Server.Settings;

public class UploadSettings
{
    public string Path { get; set; }

}
