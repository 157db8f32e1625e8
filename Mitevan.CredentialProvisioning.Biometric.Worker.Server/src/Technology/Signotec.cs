/*
 * Shows the signature dialog modally and returns the signature as BMP-encoded bytes.
 */
using Mitevan.CredentialProvisioning.Biometric.Technology;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;
using Mitevan.CredentialProvisioning.Worker;
using System.Drawing.Imaging;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Technology;

public class Signotec : BiometricTechnology<Biometric.Technology.Signotec>
{
    public Signotec(Biometric.Technology.Signotec properties) : base(properties)
    {
    }

    public override Task<byte[]> Run(WorkerCredentialContext bioCtx)
    {
        try
        {
            using var signatureCapture = new SignatureCapture();
            // Cancelling, a null bitmap or any exception (which is swallowed) gives a null result
            // rather than a failed task. The using declaration disposes the dialog on every path.
            if (signatureCapture.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var signatureBitmap = signatureCapture.SignatureBitmap;
                if (signatureBitmap is not null)
                {
                    var memoryStream = new MemoryStream();
                    // Saved as BMP, so the returned bytes begin with a BMP file header.
                    signatureBitmap.Save(memoryStream, ImageFormat.Bmp);
                    return Task.FromResult<byte[]>(memoryStream.ToArray());
                }
            }
        }
        catch
        {
            // ignored
        }

        return Task.FromResult<byte[]>(null);
    }
}
