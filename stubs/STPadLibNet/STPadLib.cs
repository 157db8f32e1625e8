// Stand-in for signotec STPadLibNet (a signature pad and its .NET library, not served). It is one
// pad, always attached, whose pen sensor is the STPadLibControl shown in the form: pressing and
// dragging the mouse there writes on the pad. Only the members the biometric worker calls exist.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace signotec.STPadLibNet
{
    public enum MirrorMode { None, Signature }

    public enum DisplayTarget { ForegroundBuffer, BackgroundBuffer }

    [Flags]
    public enum SignatureImageFlag { None = 0 }

    public delegate void DeviceDisconnectedEventHandler(object sender, DeviceDisconnectedEventArgs e);

    public class DeviceDisconnectedEventArgs : EventArgs
    {
        public DeviceDisconnectedEventArgs(int index) { this.index = index; }

        public int index;
    }

    public class STPadException : Exception
    {
        public STPadException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public int ErrorCode { get; }
    }

    public class STPadLib
    {
        private const int PadType = 15;           // Gamma USB
        private const int ConnectionType = 1;     // USB
        private const string Serial = "STANDIN-0001";

        private readonly List<List<Point>> _strokes = new List<List<Point>>();
        private bool _open;
        private bool _capturing;
        private bool _confirmed;

        public string ControlAppName { get; set; }

        /// <summary>Size of the pen sensor, in sensor points (the control's client size once attached).</summary>
        public Size SensorSize { get; internal set; } = new Size(320, 160);

        /// <summary>Never raised: the stand-in pad cannot be unplugged.</summary>
#pragma warning disable CS0067
        public event DeviceDisconnectedEventHandler DeviceDisconnected;
#pragma warning restore CS0067

        /// <summary>Raised when the pad's content changes, so the control can repaint.</summary>
        internal event EventHandler Changed;

        /// <summary>True once a capture holds at least one pen point.</summary>
        public bool SignatureState
        {
            get { lock (_strokes) return (_capturing || _confirmed) && _strokes.Exists(s => s.Count > 0); }
        }

        public int DeviceGetCount() => 1;

        public void DeviceGetInfo(ref string serial, ref int type, int index)
        {
            CheckIndex(index);
            serial = Serial;
            type = PadType;
        }

        public int DeviceGetConnectionType(int index) { CheckIndex(index); return ConnectionType; }

        public string DeviceGetVersion(int index) { CheckIndex(index); return "1.8.0"; }

        public int DeviceGetComPort(int index) { CheckIndex(index); return 0; }

        public string DeviceGetIPAddress(int index) { CheckIndex(index); return string.Empty; }

        public void DeviceOpen(int index)
        {
            CheckIndex(index);
            _open = true;
        }

        public void DeviceClose(int index)
        {
            CheckIndex(index);
            CheckOpen();
            _open = false;
            _capturing = false;
        }

        public void SensorSetPenScrollingEnabled(bool enabled) => CheckOpen();

        public void SensorClearHotSpots() => CheckOpen();

        public void DisplaySetTarget(DisplayTarget target) => CheckOpen();

        public void DisplayErase()
        {
            CheckOpen();
            Clear();
        }

        public void SignatureStart()
        {
            CheckOpen();
            Clear();
            _confirmed = false;
            _capturing = true;
        }

        public void SignatureRetry()
        {
            CheckOpen();
            if (!_capturing) throw new STPadException(-13, "No signature capture is running.");
            Clear();
        }

        public void SignatureConfirm()
        {
            CheckOpen();
            if (!_capturing) throw new STPadException(-13, "No signature capture is running.");
            _capturing = false;
            _confirmed = true;
        }

        /// <summary>
        /// The signature drawn on a white image at the given resolution (dpi). A width or height of
        /// 0 takes the sensor's size; penWidth 0 draws one pixel wide.
        /// </summary>
        public Bitmap SignatureSaveAsStreamEx(int resolution, int width, int height, int penWidth, Color penColor, SignatureImageFlag flags)
        {
            if (!_confirmed) throw new STPadException(-14, "The signature is not confirmed.");
            var w = width > 0 ? width : SensorSize.Width;
            var h = height > 0 ? height : SensorSize.Height;
            var bitmap = new Bitmap(w, h);
            if (resolution > 0) bitmap.SetResolution(resolution, resolution);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                Draw(g, new Size(w, h), penColor, Math.Max(1, penWidth));
            }
            return bitmap;
        }

        /// <summary>Draws the strokes scaled from the sensor onto an area of the given size.</summary>
        internal void Draw(Graphics g, Size area, Color color, int penWidth)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var sx = (float)area.Width / SensorSize.Width;
            var sy = (float)area.Height / SensorSize.Height;
            using (var pen = new Pen(color, penWidth))
            lock (_strokes)
            {
                foreach (var stroke in _strokes)
                {
                    if (stroke.Count == 1)
                        g.FillRectangle(Brushes.Black, stroke[0].X * sx, stroke[0].Y * sy, penWidth, penWidth);
                    for (var i = 1; i < stroke.Count; i++)
                        g.DrawLine(pen, stroke[i - 1].X * sx, stroke[i - 1].Y * sy, stroke[i].X * sx, stroke[i].Y * sy);
                }
            }
        }

        /// <summary>Pen touches the sensor at a point: starts a new stroke.</summary>
        internal void PenDown(Point p)
        {
            if (!_capturing) return;
            lock (_strokes) _strokes.Add(new List<Point> { p });
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Pen moves on the sensor: extends the current stroke.</summary>
        internal void PenMove(Point p)
        {
            if (!_capturing) return;
            lock (_strokes)
            {
                if (_strokes.Count == 0) return;
                _strokes[_strokes.Count - 1].Add(p);
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void Clear()
        {
            lock (_strokes) _strokes.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void CheckOpen()
        {
            if (!_open) throw new STPadException(-5, "The device is not open.");
        }

        private static void CheckIndex(int index)
        {
            if (index != 0) throw new STPadException(-3, "No device with this index.");
        }
    }
}
