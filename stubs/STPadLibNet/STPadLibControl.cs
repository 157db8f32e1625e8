// Stand-in for signotec STPadLibNet.STPadLibControl (not served): shows what is written on the
// stand-in pad, and is that pad's pen sensor: a mouse press and drag on it is a pen stroke.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace signotec.STPadLibNet
{
    public class STPadLibControl : UserControl
    {
        private STPadLib _pad;

        public STPadLibControl()
        {
            DoubleBuffered = true;
            BorderStyle = BorderStyle.FixedSingle;
        }

        public string ControlAppName { get; set; }
        public Color ControlBackColor { get => BackColor; set => BackColor = value; }
        public MirrorMode ControlMirrorDisplay { get; set; }
        public Color ControlPenColor { get; set; } = Color.Blue;
        public int ControlPenWidth { get; set; }
        public Color ControlRectColor { get; set; }
        public bool DeviceLedDefaultFlag { get; set; }
        public int DisplayRotation { get; set; }
        public int DisplayScrollSpeed { get; set; }

        /// <summary>Links the pad to this control: the control becomes the pad's sensor and display.</summary>
        public void ControlSetSTPadLib(STPadLib pad)
        {
            if (_pad != null) _pad.Changed -= Pad_Changed;
            _pad = pad;
            if (_pad != null)
            {
                _pad.SensorSize = ClientSize;
                _pad.Changed += Pad_Changed;
            }
            Invalidate();
        }

        private void Pad_Changed(object sender, EventArgs e)
        {
            if (IsHandleCreated && !IsDisposed) BeginInvoke((Action)Invalidate);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left) _pad?.PenDown(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left) _pad?.PenMove(e.Location);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_pad != null && ControlMirrorDisplay == MirrorMode.Signature)
                _pad.Draw(e.Graphics, ClientSize, ControlPenColor, Math.Max(1, ControlPenWidth));
        }
    }
}
