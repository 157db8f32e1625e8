/*
 * Runs a fingerprint enrollment dialog around a MorphoKit AcquisitionDevice. CaptureBioInfo is the
 * entry point. It picks the first enumerated reader in InitReader, captures through Enroll,
 * compresses the result, then converts the uncompressed template into several standard formats.
 * Enroll takes either one image or three images merged into a consolidated template, depending on
 * a constructor flag. While a capture runs, device events update the status text, the quality
 * readout and the progress bar, and the device draws its live view into the picture box.
 */
using Sagem.MorphoKit;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;

public partial class TemplateEnrollForm : Form
{
	/// <summary>
	/// Created once in the constructor and used for events, enumeration, capture and cancellation
	/// for the whole life of the form.
	/// </summary>
	readonly AcquisitionDevice device;
	/// <summary>
	/// Serial number of the first reader found by InitReader. Enroll reads it, so InitReader must
	/// run first, and it keeps its previous value when no reader is found.
	/// </summary>
	string deviceIdentifier;
	/// <summary>
	/// When true, Enroll uses the three-image consolidated capture instead of a single image.
	/// </summary>
	readonly bool useConsolidation;
	readonly bool showConfirmationMessage;
	private const int DEFAULT_SAGEM_TEMPLATE_SIZE = 170;

	public TemplateEnrollForm(bool useConsolidation, bool showConfirmationMessage)
	{
		// Must run first so the display picture box exists before its handle is given to the
		// device below.
		InitializeComponent();
		this.useConsolidation = useConsolidation;
		this.showConfirmationMessage = showConfirmationMessage;
		device = new AcquisitionDevice();
		device.AcquisitionMode = AcquisitionMode.AcquisitionModeEnroll;
		device.FingerEvent += new FingerEventHandler(this.device_FingerEvent);
		device.EnrolmentEvent += new EnrolmentEventHandler(this.device_EnrolmentEvent);
		device.QualityEvent += _device_QualityEvent;
		device.ImageEvent += new ImageEventHandler(this.device_ImageEvent);
		// Reading Handle creates the picture box's window handle if needed, and the device renders
		// its live image into that window.
		device.Display = display.Handle;
	}

	private void _device_QualityEvent(byte quality)
	{
		this.textQuality.Text = $"live quality = {quality}";
		// Clamps to the bar's Maximum, which the designer sets to 120: quality 80 shows 80, and
		// quality 150 shows 120. A byte cannot be negative, so no lower clamp is needed.
		progressQuality.Value = (quality < progressQuality.Maximum) ? quality : progressQuality.Maximum;
	}

	private void device_ImageEvent(byte[] buffer, int width, int height, int resolution)
	{
	}

	private void device_EnrolmentEvent(int captureIndex)
	{
		textStatus.Text = $"EnrolmentEvent {captureIndex}";
	}

	private void device_FingerEvent(int status)
	{
		// Status codes that are not members of FingerEventStatus stay at -1, which matches no case
		// and falls through to the default message.
		FingerEventStatus fingerStatus = (FingerEventStatus)(-1);
		if (Enum.IsDefined(typeof(FingerEventStatus), status))
		{
			fingerStatus = (FingerEventStatus)status;
		}

		string message = "";
		switch (fingerStatus)
		{
			case FingerEventStatus.FingerEventStatusNoFinger:
				message = "No finger";
				break;
			case FingerEventStatus.FingerEventStatusMoveFingerUp:
				message = "Move finger up";
				break;
			case FingerEventStatus.FingerEventStatusMoveFingerDown:
				message = "Move finger down";
				break;
			case FingerEventStatus.FingerEventStatusMoveFingerLeft:
				message = "Move finger left";
				break;
			case FingerEventStatus.FingerEventStatusMoveFingerRight:
				message = "Move finger right";
				break;
			case FingerEventStatus.FingerEventStatusPressFingerHarder:
				message = "Press finger harder";
				break;
			case FingerEventStatus.FingerEventStatusLatent:
				message = "Latent";
				break;
			case FingerEventStatus.FingerEventStatusRemoveYourFinger:
				message = "Remove your finger";
				break;
			case FingerEventStatus.FingerEventStatusFingerAccepted:
				message = "Finger accepted";
				break;
			case FingerEventStatus.FingerEventStatusFingerDetected:
				message = "Finger was detected";
				break;
			case FingerEventStatus.FingerEventStatusFingerError:
				message = "Finger is misplaced";
				break;
			case FingerEventStatus.FingerEventStatusDontRemoveYourFinger:
				message = "Don't remove your finger";
				break;
			// Undefined codes show the same text as the no-finger status.
			default:
				message = "No finger";
				break;
		}
		textStatus.Text = message;
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		// Stops any acquisition on the device, then closes with a Cancel result. The designer also
		// makes this the CancelButton, so Escape takes the same path.
		device.CancelAcquisition();
		DialogResult = DialogResult.Cancel;
		Close();
	}

	protected void InitReader()
	{
		// Enumerate devices
		IAcquisitionDeviceInfo[] enumResults = device.EnumerateDevices();
		// With no reader, a warning is shown and no exception is raised, so CaptureBioInfo still
		// goes on to Enroll.
		if (enumResults.Length == 0)
		{
			MessageBox.Show(this, "No devices were found", "Enumeration result", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return; // there are no devices
		}

		// Only the first enumerated device is used, even when several are attached.
		deviceIdentifier = enumResults[0].SerialNumber;
	}

	/// <summary>
	/// Returns a PK_COMP template, or null when Coder cannot be created, the capture status is not
	/// Ok, or consolidation fails. These failures are reported by message box, not thrown.
	/// </summary>
	protected byte[] Enroll()
	{
		byte[] template = null;

		device.TimeOut = 15;

		string deviceIdentifierCopy = deviceIdentifier;
		Coder coder = null;

		try
		{
			// If construction throws, the error is shown and coder stays null. The
			// null-conditional calls below then give a null template instead of throwing.
			coder = new Coder();
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		if (useConsolidation)
		{
			device.TimeOut = 15;
			IConsolidatedAcquisitionResult consolidatedAcquisitionResult = device.AcquireConsolidated(deviceIdentifierCopy);

			// Sentinel outside the defined AcquisitionError members. A status outside the enum
			// keeps this value, so the Ok check fails and the message shows the raw number.
			AcquisitionError acquisitionError = (AcquisitionError)(-65535);

			if (Enum.IsDefined(typeof(AcquisitionError), consolidatedAcquisitionResult.Status))
			{
				acquisitionError = (AcquisitionError)consolidatedAcquisitionResult.Status;
			}

			if (acquisitionError == AcquisitionError.AcquisitionErrorOk)
			{
				// Merges the three captured images into one PK_COMP template, which is used only
				// when Success is true.
				IConsolidationResult consolidationResult = coder?.EnrollConsolidated(consolidatedAcquisitionResult.ImageBuffer1,
					consolidatedAcquisitionResult.ImageBuffer2, consolidatedAcquisitionResult.ImageBuffer3,
					consolidatedAcquisitionResult.Width, consolidatedAcquisitionResult.Height, (byte)TemplateFormat.PK_COMP);
				if (consolidationResult?.Success == true)
				{
					template = consolidationResult.Template;
				}
				else
				{
					// Also reached when coder is null, in which case the braces hold an empty
					// string.
					MessageBox.Show("Unable to consolidate templates {" + consolidationResult + "}", "Consolidation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				MessageBox.Show("No templates captured {" + acquisitionError.ToString() + "}", "Capture failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		else
		{
			IAcquisitionResult acquisitionResult = device.Acquire(deviceIdentifierCopy);

			AcquisitionError acquisitionError = (AcquisitionError)(-65535);
			if (Enum.IsDefined(typeof(AcquisitionError), acquisitionResult.Status))
			{
				acquisitionError = (AcquisitionError)acquisitionResult.Status;
			}

			if (acquisitionError == AcquisitionError.AcquisitionErrorOk)
			{
				// The template is read directly from the result, and a null coder or result leaves
				// it null.
				ICoderResult coderResult = coder?.Enroll(acquisitionResult.ImageBuffer, acquisitionResult.Width, acquisitionResult.Height, (byte)TemplateFormat.PK_COMP);
				template = coderResult?.Template;
			}
			else
			{
				MessageBox.Show("No templates captured {" + acquisitionError.ToString() + "}", "Capture failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		return template;
	}

	private byte[] CompressTemplate(byte[] template)
	{
		// Null input skips compression, so a failed enrollment passes null through to
		// CaptureBioInfo.
		if (template == null)
		{
			return null;
		}

		return new TemplateCompressor().Compress(template, DEFAULT_SAGEM_TEMPLATE_SIZE);
	}

	/// <summary>
	/// Fills data with the compressed template and the other outputs with conversions of the
	/// uncompressed template. Errors from reader setup, capture or compression are traced and
	/// rethrown. Capture failures that Enroll only reports leave every output null.
	/// </summary>
	public void CaptureBioInfo(string dataSourceName, out byte[] data, out byte[] ansi378, out byte[] iso19794_2, out byte[] pkCompV2, out byte[] pkLite)
	{
		byte[] originalTemplate = null;

		try
		{
			InitReader();
			lblDataSource.Text = dataSourceName;
			originalTemplate = Enroll();
			// data holds the compressed copy, while originalTemplate is kept for the format
			// conversions below, which expect PK_COMP input.
			data = CompressTemplate(originalTemplate);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.TraceError("Error when enrolling biometric data.", ex);
			throw;
		}

		if (data != null)
		{
			Converter converter = new Converter();
			try
			{
				// Each format converts from the original template in its own try block, so one
				// failed format leaves only that output null.
				ansi378 = converter.Convert(originalTemplate, TemplateFormat.PK_COMP, 0, TemplateFormat.PK_ANSI_378_2004);
			}
			catch (Exception ex)
			{
				ansi378 = null;
				System.Diagnostics.Trace.WriteLine($"ANSI378 convertion error. {ex.Message}");
			}

			try
			{
				iso19794_2 = converter.Convert(originalTemplate, TemplateFormat.PK_COMP, 0, TemplateFormat.PK_ISO_FMR);
			}
			catch (Exception ex)
			{
				iso19794_2 = null;
				System.Diagnostics.Trace.WriteLine($"ISO19794-2 convertion error. {ex.Message}");

			}

			try
			{
				// Converts PK_COMP to PK_COMP, giving the pkCompV2 output from the same source
				// template.
				pkCompV2 = converter.Convert(originalTemplate, TemplateFormat.PK_COMP, 0, TemplateFormat.PK_COMP);
			}
			catch (Exception ex)
			{
				pkCompV2 = null;
				System.Diagnostics.Trace.WriteLine($"PkCompV2 convertion error. {ex.Message}");
			}

			try
			{
				pkLite = converter.Convert(originalTemplate, TemplateFormat.PK_COMP, 0, TemplateFormat.PK_COMP_LITE);
			}
			catch (Exception ex)
			{
				pkLite = null;
				System.Diagnostics.Trace.WriteLine($"PkLite convertion error. {ex.Message}");
			}

			if (showConfirmationMessage)
			{
				MessageBox.Show("Fingerprint acquired successfully!", "Capture succeeded", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			// The form closes itself with OK only after a template was produced. When capture
			// fails, it is not closed here.
			DialogResult = DialogResult.OK;
			Close();
		}
		else
		{
			// Out parameters must be assigned on every path, so all format outputs are cleared
			// when no template was produced.
			ansi378 = null;
			iso19794_2 = null;
			pkCompV2 = null;
			pkLite = null;
		}
	}
}
