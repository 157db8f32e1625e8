/*
 * Shows a live camera preview in a dialog, lets the user switch device, freeze a frame and crop
 * it, and returns the result through Snapshot with DialogResult.OK. Load fills the device list,
 * subscribes to frame events, picks the saved camera index and starts capture. Frames arrive on
 * the camera's own thread and are copied and passed to the UI thread with BeginInvoke. A snapshot
 * stops capture, stores the camera index and crop ratio in the shared CameraSettings instance and
 * opens the crop dialog, and closing unsubscribes and disposes the camera.
 */
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Services;
using System.Drawing;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls
{
    public partial class CameraForm : Form
    {
        private Camera camera;
        /// <summary>
        /// Set only when the dialog closes with OK, to either the cropped or the uncropped frame;
        /// null otherwise.
        /// </summary>
        public Image? Snapshot { get; private set; }

        public CameraForm()
        {
            InitializeComponent();
            camera = new Camera();
        }

        /// <summary>
        /// Runs on the capture thread for each frame. The frame is copied at once because Camera
        /// disposes its Image when the next frame arrives; the copy then belongs to this form.
        /// </summary>
        private void Camera_ImageChanged(object? sender, Bitmap? e)
        {
            if (!IsDisposed && camera.IsCameraRunning)
            {
                try
                {
                    var image = e is not null ? new Bitmap(e) : null;
                    BeginInvoke(() =>
                    {
                        lock (pictureCamera)
                        {
                            // Checked again on the UI thread because capture may have stopped or
                            // the form closed after the call was queued, and a copy that is not
                            // shown is disposed below.
                            if (!pictureCamera.IsDisposed && camera.IsCameraRunning)
                            {
                                if (pictureCamera.Image is not null)
                                {
                                    pictureCamera.Image.Dispose();
                                    pictureCamera.Image = null;
                                }

                                try
                                {
                                    pictureCamera.Image = image;
                                }
                                catch (Exception)
                                {
                                    pictureCamera.Image = null;
                                }
                            }
                            else
                            {
                                image?.Dispose();
                            }
                        }
                    });
                }
                catch (ObjectDisposedException)
                {
                    // Form was disposed between check and BeginInvoke - ignore
                }
            }
        }

        private void btnCancel_Click(object? sender, EventArgs e)
        {
            // Set before Close so that ShowDialog returns Cancel.
            DialogResult = DialogResult.Cancel;
            camera?.StopCamera();
            Close();
        }

        private void btnTakeSnapshot_Click(object? sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // Null when capture is not running or no frame has arrived yet, in which case the
            // click does nothing.
            Bitmap? snapshot = camera.TakeSnapshot();
            Cursor = Cursors.Default;
            if (snapshot is not null)
            {
                Cursor = Cursors.WaitCursor;
                lock (camera)
                {
                    // Capture stays stopped while the crop dialog is open, so the preview stays on
                    // the last frame.
                    camera.StopCamera();
                }

                var camSettings = CameraSettings.GetInstance();
                camSettings.CameraIndex = camera.CurrentCamera;

                var resizeForm = new ResizeImageForm();

                // Stores the chosen ratio in the shared settings so that the next crop dialog
                // opens with it.
                resizeForm.SaveRatioClicked += (o, x) =>
                {
                    camSettings.RatioX = resizeForm.GetRatioWidth();
                    camSettings.RatioY = resizeForm.GetRatioHeight();
                };

                resizeForm.SetRatio(camSettings.RatioX, camSettings.RatioY);

                Cursor = Cursors.Default;
                resizeForm.OriginalImage = snapshot;

                var formResult = resizeForm.ShowDialog(this);
                if (formResult == DialogResult.OK)
                {
                    Snapshot = resizeForm.CroppedImage;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else if (formResult == DialogResult.Ignore)
                {
                    // Ignore means the user kept the uncropped frame, which is still returned with
                    // OK.
                    Snapshot = resizeForm.OriginalImage;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // Any other result, such as cancelling the crop, restarts capture so the user
                    // can try again.
                    lock (camera)
                    {
                        camera.StartCamera();
                    }
                }
            }
        }

        private void CameraForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            lock (camera)
            {
                // Unsubscribed before disposal so that no further frames are queued to this form.
                camera.ImageChanged -= Camera_ImageChanged;
                camera.Dispose();
            }
        }

        private void CameraForm_Load(object sender, EventArgs e)
        {
            lock (camera)
            {
                // Devices are listed first because the saved index is checked against the item
                // count. For example, a saved index of 2 is used when three devices are listed but
                // ignored when two are, leaving the camera at its default of 0.
                RefreshDevices();
                camera.ImageChanged += Camera_ImageChanged;

                var camSettings = CameraSettings.GetInstance();
                if (camSettings.CameraIndex > 0 && camSettings.CameraIndex < cbDevice.Items.Count)
                {
                    camera.SelectCamera(camSettings.CameraIndex);
                }

                camera.StartCamera();
            }
        }

        private void RefreshDevices()
        {
            cbDevice.Items.Clear();
            var devices = camera.GetDevices();
            foreach (var device in devices)
            {
                cbDevice.Items.Add(device);
            }
        }

        private void cbDevice_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (cbDevice.SelectedIndex > -1)
            {
                camera.SelectCamera(cbDevice.SelectedIndex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // FormClosing already disposed the camera, so this second call finds it stopped with
            // no frame left to free.
            camera.Dispose();
            base.Dispose(disposing);
        }
    }
}
