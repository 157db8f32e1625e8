/*
 * Lets the user edit an ObrovanListening object's server connection, card-printer and capture
 * settings. SetConfig copies the object's values into the controls, and GetConfig copies the
 * controls back into an object. Each service's enabled state is stored only as whether its driver
 * type name is empty. The OK and Cancel handlers only set DialogResult and close the form, so the
 * caller decides whether to call GetConfig.
 */
using System;
using System.Windows.Forms;

namespace Mitevan.CredentialProvisioning.JalmeMex
{
    public partial class SettingsForm : Form
    {
        #region Constructor(s)

        public SettingsForm()
        {
            InitializeComponent();
        }

        #endregion

        public void GetConfig(ObrovanListening settings)
        {
            // General
            settings.HostName = tbxHostname.Text;
            // The designer limits both port spinners to 0..65535, so these decimal-to-int casts
            // cannot overflow.
            settings.HostPort = (int)nupHostPort.Value;
            settings.ClientPort = (int)nupClientPort.Value;
            settings.PrefixNameServiceLocation = tbxNameServiceLocationPrefix.Text;
            settings.PostfixNameServiceLocation = tbxNameServiceLocationPostfix.Text;
            // CardPrinter
            if (chkEnableCardPrinter.Checked)
            {
                // The driver type name doubles as the on/off flag: SetConfig ticks this box
                // whenever PrinterDriver is non-empty. When unticked, the driver is cleared and the
                // other printer settings keep whatever they held before.
                settings.PrinterDriver = typeof(com.obrovan.aeos.cardprinter.LCPPrinterDriver).FullName;
                settings.PrinterNames = tbxCardPrinterName.Text;
                settings.CardPrinterPrefix = tbxCardPrinterPrefix.Text;
				settings.ProductionSetField = tbxProductionSetField.Text;
				settings.ProductionSet = tbxProductionSet.Text;
            }
            else
            {
                settings.PrinterDriver = string.Empty;
            }
            // Capture
            if (chkEnableCapture.Checked)
            {
                // Capture uses the same pattern as the printer: the driver's full type name marks
                // it enabled, and unticking clears only CaptureDriver.
                settings.CaptureDriver = typeof(com.obrovan.aeos.capture.LCPCaptureDriver).FullName;
                settings.CaptureName = tbxCaptureName.Text;
                settings.CapturePrefix = tbxCapturePrefix.Text;
                settings.PhotoDataSource = tbxPhotoSource.Text;
                settings.SignatureDataSource = tbxSignatureSource.Text;
            }
            else
            {
                settings.CaptureDriver = string.Empty;
            }
        }

        public void SetConfig(ObrovanListening settings)
        {
            // General
            tbxHostname.Text = settings.HostName;
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside 0..65535, so a
            // stored port such as 70000 makes this call fail.
            nupHostPort.Value = settings.HostPort;
            nupClientPort.Value = settings.ClientPort;
            tbxNameServiceLocationPrefix.Text = settings.PrefixNameServiceLocation;
            tbxNameServiceLocationPostfix.Text = settings.PostfixNameServiceLocation;
            // CardPrinter
            chkEnableCardPrinter.Checked = string.IsNullOrEmpty(settings.PrinterDriver) == false;
            // These fields are filled even when the printer driver is empty, so the values kept
            // from before still show in the form.
            tbxCardPrinterName.Text = settings.PrinterNames;
            tbxCardPrinterPrefix.Text = settings.CardPrinterPrefix;
			tbxProductionSetField.Text = settings.ProductionSetField;
			tbxProductionSet.Text = settings.ProductionSet;
            // Capture
            chkEnableCapture.Checked = string.IsNullOrEmpty(settings.CaptureDriver) == false;
            // As with the printer, the capture fields are filled whether or not the capture box
            // ends up ticked.
            tbxCaptureName.Text = settings.CaptureName;
            tbxCapturePrefix.Text = settings.CapturePrefix;
            tbxPhotoSource.Text = settings.PhotoDataSource;
            tbxSignatureSource.Text = settings.SignatureDataSource;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // With ShowDialog, setting DialogResult is enough to end the dialog, and Close also
            // shuts a form opened with Show.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
