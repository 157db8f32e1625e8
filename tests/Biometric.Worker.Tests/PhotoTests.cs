/*
 * Drives the worker's photo forms in-process through the FormsHelper helpers. The crop dialog is
 * set up as the camera form would leave it. Buttons are clicked by field name from a callback
 * queued once the dialog is shown, and the results are read after ShowDialog returns. A second
 * test opens the camera form with no capture device and checks that snapshot and cancel still
 * behave.
 */
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Services;
using Xunit;
using static Biometric.Worker.Tests.FormsHelper;

namespace Biometric.Worker.Tests;

public class PhotoTests
{
    /// <summary>
    /// A camera frame as CameraForm takes it: left half red, right half blue.
    /// </summary>
    private static Bitmap Snapshot()
    {
        var frame = new Bitmap(640, 480);
        using var g = Graphics.FromImage(frame);
        g.FillRectangle(Brushes.Red, 0, 0, 320, 480);
        g.FillRectangle(Brushes.Blue, 320, 0, 320, 480);
        return new Bitmap(frame);
    }

    [Fact]
    public void Crop_dialog_rotates_and_returns_the_cropped_snapshot()
    {
        // Set up as CameraForm does after Take Snapshot.
        var camSettings = CameraSettings.GetInstance();
        using var resizeForm = new ResizeImageForm();
        resizeForm.SaveRatioClicked += (o, x) => camSettings.RatioX = resizeForm.GetRatioWidth();
        resizeForm.SetRatio(camSettings.RatioX, camSettings.RatioY);
        resizeForm.OriginalImage = Snapshot();
        var crop = Field<Control>(resizeForm, "imageCropControl1");
        var viewBefore = ((ResizeImageCropControl)crop).CurrentImageView.Size;
        Size viewRotated = Size.Empty;
        // ShowDialog blocks this thread in its modal loop, so the clicks are queued with
        // BeginInvoke from Shown and run inside that loop; clicking OK ends the loop and
        // ShowDialog returns.
        resizeForm.Shown += (s, e) => resizeForm.BeginInvoke((Action)(() =>
        {
            Click(resizeForm, "btnRotateRight");
            // Measured between the two clicks, so the rotated view is read before OK closes the
            // dialog.
            viewRotated = ((ResizeImageCropControl)crop).CurrentImageView.Size;
            Click(resizeForm, "btnOk");
        }));

        Assert.Equal(DialogResult.OK, resizeForm.ShowDialog());

        // Rotated a quarter turn (the landscape frame stands upright), then cropped inside it.
        Assert.True(viewBefore.Width > viewBefore.Height);
        Assert.True(viewRotated.Height > viewRotated.Width);
        var cropped = resizeForm.CroppedImage;
        // After a quarter turn the 640×480 frame is 480 wide and 640 high; the ranges require a
        // crop strictly smaller than that and at least one pixel each way.
        Assert.InRange(cropped.Width, 1, 479);
        Assert.InRange(cropped.Height, 1, 639);
        // The bytes the webcam technology returns.
        var bytes = (byte[])new ImageConverter().ConvertTo(cropped, typeof(byte[]));
        using var decoded = new Bitmap(new MemoryStream(bytes));
        // Decoding the bytes again checks that the converter produced a readable image of the
        // cropped size.
        Assert.Equal(cropped.Size, decoded.Size);
    }

    [Fact]
    public void Camera_form_opens_with_no_device_and_takes_no_snapshot()
    {
        using var cameraForm = new CameraForm();
        cameraForm.Show();
        var camera = Field<Camera>(cameraForm, "camera");
        // WaitFor polls the condition; with no capture device the camera must end up not running
        // and the device list empty.
        Assert.True(WaitFor(() => !camera.IsCameraRunning));
        Assert.Empty(Field<ComboBox>(cameraForm, "cbDevice").Items);

        // With no running camera, a snapshot must neither close nor dispose the form, and Snapshot
        // stays null.
        Click(cameraForm, "btnTakeSnapshot");
        Assert.False(cameraForm.IsDisposed);
        Assert.Null(cameraForm.Snapshot);

        Click(cameraForm, "btnCancel");
        Assert.Equal(DialogResult.Cancel, cameraForm.DialogResult);
    }
}
