/*
 * Opens the camera dialog modally and returns the chosen snapshot as bytes, or null when the
 * dialog is cancelled or yields no image.
 */
using Mitevan.CredentialProvisioning.Biometric.Technology;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;
using Mitevan.CredentialProvisioning.Worker;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Technology;

public class Webcam : BiometricTechnology<Biometric.Technology.Webcam>
{
    public Webcam(Biometric.Technology.Webcam properties) : base(properties)
    {
    }

    public override Task<byte[]> Run(WorkerCredentialContext bioCtx)
    {
        using var cameraForm = new CameraForm();
        if (cameraForm.ShowDialog() == System.Windows.Forms.DialogResult.OK && cameraForm.Snapshot != null)
        {
            var imageConverter = new System.Drawing.ImageConverter();
            // ImageConverter serializes the image to a byte array, and the using declaration
            // disposes the form on return.
            return Task.FromResult(imageConverter.ConvertTo(cameraForm.Snapshot, typeof(byte[])) as byte[]);
        }

        return Task.FromResult<byte[]>(null);
    }
}
