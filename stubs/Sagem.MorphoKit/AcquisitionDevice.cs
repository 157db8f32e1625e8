// Stand-in for Sagem MorphoKit's AcquisitionDevice (a fingerprint reader, not served). One reader is
// attached; the finger on its glass is the image file named by the environment variable
// MORPHO_FINGER_IMAGE (any format System.Drawing reads). With no such file the acquisition times
// out at once. Only the members the biometric worker calls exist.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Sagem.MorphoKit
{
    public enum AcquisitionMode { AcquisitionModeVerify, AcquisitionModeEnroll }

    public enum AcquisitionError
    {
        AcquisitionErrorOk = 0,
        AcquisitionErrorTimeout = -1,
        AcquisitionErrorCanceled = -2,
        AcquisitionErrorNoDevice = -3
    }

    public enum FingerEventStatus
    {
        FingerEventStatusNoFinger,
        FingerEventStatusMoveFingerUp,
        FingerEventStatusMoveFingerDown,
        FingerEventStatusMoveFingerLeft,
        FingerEventStatusMoveFingerRight,
        FingerEventStatusPressFingerHarder,
        FingerEventStatusLatent,
        FingerEventStatusRemoveYourFinger,
        FingerEventStatusFingerAccepted,
        FingerEventStatusFingerDetected,
        FingerEventStatusFingerError,
        FingerEventStatusDontRemoveYourFinger
    }

    public delegate void FingerEventHandler(int status);
    public delegate void EnrolmentEventHandler(int captureIndex);
    public delegate void QualityEventHandler(byte quality);
    public delegate void ImageEventHandler(byte[] buffer, int width, int height, int resolution);

    public interface IAcquisitionDeviceInfo
    {
        string SerialNumber { get; }
    }

    public interface IAcquisitionResult
    {
        int Status { get; }
        byte[] ImageBuffer { get; }
        int Width { get; }
        int Height { get; }
    }

    public interface IConsolidatedAcquisitionResult
    {
        int Status { get; }
        byte[] ImageBuffer1 { get; }
        byte[] ImageBuffer2 { get; }
        byte[] ImageBuffer3 { get; }
        int Width { get; }
        int Height { get; }
    }

    public class AcquisitionDevice
    {
        public const string FingerImageVariable = "MORPHO_FINGER_IMAGE";
        private const string Serial = "STANDIN-MSO-0001";
        private const int Resolution = 500;
        private bool _canceled;

        public AcquisitionMode AcquisitionMode { get; set; }

        /// <summary>Window handle where the reader shows the finger it sees.</summary>
        public IntPtr Display { get; set; }

        /// <summary>Seconds to wait for a finger.</summary>
        public int TimeOut { get; set; }

        public event FingerEventHandler FingerEvent;
        public event EnrolmentEventHandler EnrolmentEvent;
        public event QualityEventHandler QualityEvent;
        public event ImageEventHandler ImageEvent;

        public IAcquisitionDeviceInfo[] EnumerateDevices() => new IAcquisitionDeviceInfo[] { new DeviceInfo { SerialNumber = Serial } };

        public void CancelAcquisition() => _canceled = true;

        public IAcquisitionResult Acquire(string deviceIdentifier)
        {
            var status = Capture(deviceIdentifier, 1, out var image, out var width, out var height);
            return new Result { Status = status, ImageBuffer = image, Width = width, Height = height };
        }

        /// <summary>Three presses of the finger, as enrolment asks.</summary>
        public IConsolidatedAcquisitionResult AcquireConsolidated(string deviceIdentifier)
        {
            var result = new ConsolidatedResult();
            var images = new byte[3][];
            for (var i = 0; i < 3; i++)
            {
                result.Status = Capture(deviceIdentifier, i + 1, out images[i], out var width, out var height);
                result.Width = width;
                result.Height = height;
                if (result.Status != (int)AcquisitionError.AcquisitionErrorOk) return result;
                if (i < 2) FingerEvent?.Invoke((int)FingerEventStatus.FingerEventStatusRemoveYourFinger);
            }
            result.ImageBuffer1 = images[0];
            result.ImageBuffer2 = images[1];
            result.ImageBuffer3 = images[2];
            return result;
        }

        private int Capture(string deviceIdentifier, int index, out byte[] image, out int width, out int height)
        {
            image = null;
            width = height = 0;
            if (deviceIdentifier != Serial) return (int)AcquisitionError.AcquisitionErrorNoDevice;
            if (_canceled)
            {
                _canceled = false;
                return (int)AcquisitionError.AcquisitionErrorCanceled;
            }
            var path = Environment.GetEnvironmentVariable(FingerImageVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                FingerEvent?.Invoke((int)FingerEventStatus.FingerEventStatusNoFinger);
                return (int)AcquisitionError.AcquisitionErrorTimeout;
            }
            FingerEvent?.Invoke((int)FingerEventStatus.FingerEventStatusFingerDetected);
            using (var bitmap = new Bitmap(path))
            {
                width = bitmap.Width;
                height = bitmap.Height;
                image = new byte[width * height];
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                    {
                        var c = bitmap.GetPixel(x, y);
                        image[y * width + x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
                Show(bitmap);
            }
            QualityEvent?.Invoke(Quality(image));
            ImageEvent?.Invoke(image, width, height, Resolution);
            EnrolmentEvent?.Invoke(index);
            FingerEvent?.Invoke((int)FingerEventStatus.FingerEventStatusFingerAccepted);
            return (int)AcquisitionError.AcquisitionErrorOk;
        }

        /// <summary>Contrast of the image (standard deviation of the gray levels), 0 to 127.</summary>
        private static byte Quality(byte[] image)
        {
            double sum = 0, sq = 0;
            foreach (var b in image) { sum += b; sq += b * b; }
            var mean = sum / image.Length;
            return (byte)Math.Min(127, Math.Sqrt(Math.Max(0, sq / image.Length - mean * mean)));
        }

        private void Show(Bitmap finger)
        {
            if (Control.FromHandle(Display) is PictureBox box)
            {
                box.SizeMode = PictureBoxSizeMode.Zoom;
                box.Image = new Bitmap(finger);
                box.Refresh();
            }
        }

        private class DeviceInfo : IAcquisitionDeviceInfo
        {
            public string SerialNumber { get; set; }
        }

        private class Result : IAcquisitionResult
        {
            public int Status { get; set; }
            public byte[] ImageBuffer { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        private class ConsolidatedResult : IConsolidatedAcquisitionResult
        {
            public int Status { get; set; }
            public byte[] ImageBuffer1 { get; set; }
            public byte[] ImageBuffer2 { get; set; }
            public byte[] ImageBuffer3 { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}
