/*
 * Event payload carrying the technology name given at construction and optional captured bytes
 * that stay null until set.
 */
namespace Mitevan.CredentialProvisioning.Client.Data;

public class CaptureEventArgs : EventArgs
{
    public CaptureEventArgs(string technology)
    {
        this.Technology = technology;
    }
    
    public string Technology { get; set; }
    public byte[]? Data { get; set; }
}
