/*
 * Captures a fingerprint through TemplateEnrollForm and returns the template in the format set by
 * Properties.Format. The form is shown modelessly and brought to the front. CaptureBioInfo returns
 * all five formats at once, and the switch keeps one; any other format yields null. The work is
 * synchronous, and the result is wrapped in an already completed task.
 */
using Mitevan.CredentialProvisioning.Biometric.Technology;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Services;
using Mitevan.CredentialProvisioning.Worker;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Technology;

public class Morpho : BiometricTechnology<Biometric.Technology.Morpho>
{
    public Morpho(Biometric.Technology.Morpho properties) : base(properties)
    {
    }

    public override Task<byte[]> Run(WorkerCredentialContext bioCtx)
    {
        byte[] capturedFingerprint = null;
        TemplateEnrollForm frm = null;
        try
        {
            frm = new TemplateEnrollForm(true, Properties.ConfirmationMessage);
            frm.Show();
            frm.BringWindowsToFront();

            frm.CaptureBioInfo(Properties.CustomMessage  ?? Properties.Name, out var data,
                out var ansi378, out var iso19794_2,
                out var pkCompV2, out var pkLite);

            capturedFingerprint = Properties.Format switch
            {
                MorphoCaptureFormat.Data => data,
                MorphoCaptureFormat.ANSI378 => ansi378,
                MorphoCaptureFormat.ISO19794_2 => iso19794_2,
                MorphoCaptureFormat.PkCompV2 => pkCompV2,
                MorphoCaptureFormat.PkLite => pkLite,
                _ => null
            };
        }
        finally
        {
            // Runs even when capture throws, so the form is closed and the exception still reaches
            // the caller.
            if (frm != null && !frm.IsDisposed)
            {
                frm.Hide();
                frm.Close();
            }
        }

        return Task.FromResult<byte[]>(capturedFingerprint);
    }
}
