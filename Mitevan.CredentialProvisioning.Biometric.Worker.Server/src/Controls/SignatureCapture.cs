/*
 * Shows a dialog that opens the first signature pad found, starts a capture and returns the signed
 * image as a bitmap. The constructor binds one pad library instance to the on-screen pad control
 * and then prepares the device. Save confirms any signature, renders it to SignatureBitmap and
 * closes the dialog with OK. Reset discards the strokes, and closing the form closes the device.
 */
namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;

using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Properties;

using signotec.STPadLibNet;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Form capturing a handwritten signature from a signature pad
/// </summary>
public class SignatureCapture : Form
{
    /// <summary>
    /// Sized to the device count, but only element 0 is ever created and opened.
    /// </summary>
    private SignPad[] _signPads;
    private IContainer components;
    private STPadLibControl stPadLibControl1;
    private Button saveButton;
    private Button resetButton;

    /// <summary>
    /// One library instance is shared by the form, the display control and the SignPad wrapper.
    /// </summary>
    private readonly STPadLib _stPad = new();

    public SignatureCapture()
    {
        InitializeComponent();

        Focus();

        _stPad.ControlAppName = "Mitevan Credential Provisioning";
        // The control is bound to the library before GetDevices starts the capture.
        stPadLibControl1.ControlSetSTPadLib(_stPad);

        // GetDevices throws when no pad is found, so the constructor throws and no form is
        // returned.
        GetDevices();
    }

    public Bitmap SignatureBitmap { get; private set; }

    private void saveButton_Click(object sender, EventArgs e)
    {
        try
        {
            // Without a signature, SignatureBitmap stays null yet the dialog still returns OK, so
            // callers must check for null.
            if (_stPad.SignatureState)
            {
                _stPad.SignatureConfirm();

                // setup the SignatureSaveAsStreamEx method
                const int penWidth = 300;
                const int left = 0;
                const int top = 0;

                // create image as bitmap
                SignatureBitmap = _stPad.SignatureSaveAsStreamEx(
                     penWidth, left, top, 0, Color.Black, SignatureImageFlag.None);
            }

            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources.ErrorSaveSignature, MessageBoxButtons.OK, MessageBoxIcon.Error);
            // On failure the form stays open and capture restarts so the user can sign again.
            _stPad.SignatureStart();
        }
    }

    private void resetButton_Click(object sender, EventArgs e)
    {
        _stPad.SignatureRetry();
    }

    /// <summary>
    ///   Opens the first pad and starts the signature capture
    /// </summary>
    private void GetDevices()
    {
        // fetch pad count
        var deviceCount = _stPad.DeviceGetCount();
        // A count of zero or less aborts setup before any array is allocated.
        if(deviceCount <= 0)
        {
            throw new Exception("No device found.");
        }

        _signPads = new SignPad[deviceCount];

        // create a new pad and open it
        _signPads[0] = new SignPad(_stPad, 0);
        _signPads[0].DeviceOpen();

        // disable pen scrolling for devices that support it
        _stPad.SensorSetPenScrollingEnabled(false);

        // erase display and buffer
        _stPad.DisplayErase();

        // clear hotspot rectangles
        _stPad.SensorClearHotSpots();

        // The display is erased, pen scrolling is disabled and hotspots are cleared first, so
        // capture starts on a blank screen with no touch areas active.
        _stPad.DisplaySetTarget(DisplayTarget.ForegroundBuffer);

        _stPad.SignatureStart();
    }

    private void SignatureCapture_FormClosing(object sender, FormClosingEventArgs e)
    {
        // DeviceClose returns early if the pad is already closed or was disconnected. The ?. only
        // guards the array reference.
        _signPads?[0].DeviceClose();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.stPadLibControl1 = new signotec.STPadLibNet.STPadLibControl();
        this.saveButton = new System.Windows.Forms.Button();
        this.resetButton = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // stPadLibControl1
        // 
        this.stPadLibControl1.AutoScrollMargin = new System.Drawing.Size(0, 0);
        this.stPadLibControl1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
        this.stPadLibControl1.ControlAppName = "signoPAD-API Demo";
        this.stPadLibControl1.ControlBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
        this.stPadLibControl1.ControlMirrorDisplay = signotec.STPadLibNet.MirrorMode.Signature;
        this.stPadLibControl1.ControlPenColor = System.Drawing.Color.FromArgb(0, 0, 255);
        this.stPadLibControl1.ControlPenWidth = 0;
        this.stPadLibControl1.ControlRectColor = System.Drawing.Color.FromArgb(238, 121, 0);
        this.stPadLibControl1.DeviceLedDefaultFlag = true;
        this.stPadLibControl1.DisplayRotation = 0;
        this.stPadLibControl1.DisplayScrollSpeed = 100;
        this.stPadLibControl1.Location = new System.Drawing.Point(12, 12);
        this.stPadLibControl1.Name = "stPadLibControl1";
        this.stPadLibControl1.Size = new System.Drawing.Size(320, 160);
        this.stPadLibControl1.TabIndex = 75;
        // 
        // saveButton
        // 
        this.saveButton.Location = new System.Drawing.Point(60, 183);
        this.saveButton.Name = "saveButton";
        this.saveButton.Size = new System.Drawing.Size(75, 23);
        this.saveButton.TabIndex = 76;
        this.saveButton.Text = "Save";
        this.saveButton.UseVisualStyleBackColor = true;
        this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
        // 
        // resetButton
        // 
        this.resetButton.Location = new System.Drawing.Point(203, 183);
        this.resetButton.Name = "resetButton";
        this.resetButton.Size = new System.Drawing.Size(75, 23);
        this.resetButton.TabIndex = 77;
        this.resetButton.Text = "Reset";
        this.resetButton.UseVisualStyleBackColor = true;
        this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
        // 
        // SignatureCapture
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(345, 218);
        this.Controls.Add(this.resetButton);
        this.Controls.Add(this.saveButton);
        this.Controls.Add(this.stPadLibControl1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Name = "SignatureCapture";
        this.ShowIcon = false;
        this.Text = "Signature Capture";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SignatureCapture_FormClosing);
        this.ResumeLayout(false);
    }

    #endregion
}
