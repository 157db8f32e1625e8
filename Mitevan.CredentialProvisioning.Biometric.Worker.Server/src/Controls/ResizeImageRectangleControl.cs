/*
 * Draws a rectangular frame with eight square resize handles and maps mouse positions to the
 * handle or area under them. RecalcBounds fills the handle array from the current Bounds each time
 * DrawHandles runs, and HitTest and GetCursor then read that array. The HitPos values 0–7 double
 * as indices into that array, so the enum and RecalcBounds must stay in step. OnPaint and PaintMe
 * both route through DrawFrame, which paints the border and then the handles.
 */
namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public class ResizeImageRectangleControl : UserControl
{
    /// <summary>
    /// Side length in pixels of each square handle (10 after Init); DrawableArea also uses it to
    /// pad Bounds.
    /// </summary>
    public int HandleSize { get; set; }

    public double AspectRatio { get; set; }

    public Color PenColor { get; set; }

    [Browsable(true)]
    public float PenWidth { get; set; }

    public Rectangle DrawableArea
    {
        get
        {
            // With HandleSize 10, iAdd is 10, so Bounds (50,50,100,80) becomes (40,40,120,100),
            // leaving room for the handles that stick out half their size past each edge.
            Rectangle r = Bounds;
            int iOdd = HandleSize % 2;
            int iAdd = HandleSize + iOdd / 2;
            return new Rectangle(r.X - iAdd, r.Y - iAdd, r.Width + iAdd * 2, r.Height + iAdd * 2);
        }
    }

    /// <summary>
    /// Indexed by HitPos 0–7. It is filled only by RecalcBounds during painting, so HitTest sees
    /// the positions from the last paint. Before the first paint every entry is an empty rectangle,
    /// and no point hits a handle.
    /// </summary>
    protected Rectangle[] arctHandles = new Rectangle[8];
    private IContainer components;

    public ResizeImageRectangleControl()
    {
        Init();
    }

    public ResizeImageRectangleControl(Point location, Size size)
    {
        Init();
        Location = location;
        Size = size;
    }

    /// <summary>
    /// The (location, size) constructor sets Location and Size after this runs, so these defaults
    /// never overwrite them.
    /// </summary>
    private void Init()
    {
        InitializeComponent();
        PenColor = Color.Black;
        AspectRatio = 1.0;
        PenWidth = 1.0f;
        HandleSize = 10;
    }

    /// <summary>
    /// Lets a caller draw the frame onto a Graphics it supplies, such as a parent's, with the same
    /// visibility check as OnPaint.
    /// </summary>
    public void PaintMe(Graphics gr)
    {
        if (Visible)
        {
            DrawFrame(gr);
        }
    }

    internal HitPos HitTest(Point position)
    {
        if (!Visible)
        {
            return HitPos.None;
        }

        // Bounds is tested before the handles, so the inner half of each handle, which lies inside
        // Bounds, reports Inside rather than a handle.
        if (Bounds.Contains(position))
        {
            return HitPos.Inside;
        }

        for (int i = 0; i < 8; i++)
        {
            if (arctHandles[i].Contains(position))
            {
                // This cast only works because HitPos values 0–7 match the array slots
                // RecalcBounds assigns.
                return (HitPos)i;
            }
        }

        return HitPos.None;
    }

    public Cursor GetCursor(HitPos hitPos)
    {
        switch (hitPos)
        {
            case HitPos.TopLeft:
            case HitPos.BottomRight:
                return Cursors.SizeNWSE;
            case HitPos.Top:
            case HitPos.Bottom:
                return Cursors.SizeNS;
            case HitPos.TopRight:
            case HitPos.BottomLeft:
                return Cursors.SizeNESW;
            case HitPos.Left:
            case HitPos.Right:
                return Cursors.SizeWE;
            // Inside and Other share the move cursor. A value outside the enum falls through to
            // Default below.
            case HitPos.Inside:
            case HitPos.Other:
                return Cursors.NoMove2D;
            case HitPos.None:
                return Cursors.Default;
        }

        return Cursors.Default;
    }



    protected override void OnPaint(PaintEventArgs e)
    {
        if (Visible)
        {
            DrawFrame(e.Graphics);
        }
    }

    internal virtual void DrawFrame(Graphics gr)
    {
        using (Pen pen = new Pen(PenColor, PenWidth))
        {
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            gr.DrawRectangle(pen, Bounds);
        }

        DrawHandles(gr);
    }

    protected virtual void DrawHandles(Graphics gr)
    {
        // The handle positions are recomputed on every draw so they follow the current Bounds.
        RecalcBounds();
        using (Pen pen = new Pen(PenColor, 1.0f))
        {
            foreach (Rectangle r in arctHandles)
            {
                Rectangle rect = r;
                gr.FillRectangle(Brushes.White, rect);
                // DrawRectangle's 1-pixel outline covers Width+1 by Height+1 pixels. Shrinking by
                // one keeps the border on the white fill.
                rect.Width--;
                rect.Height--;
                gr.DrawRectangle(pen, rect);
            }
        }
    }

    /// <summary>
    ///   Recalculates the positions of the 8 handle rectangles
    /// </summary>
    private void RecalcBounds()
    {
        // With Bounds X=50, Y=20, Width=100 and HandleSize 10, the top-middle handle gets X =
        // 150-50-5 = 95 and Y = 15. It spans 95–105 and is centred on the top edge at x=100. The
        // int cast truncates fractional results.
        Size size = new Size(HandleSize, HandleSize);
        //top middle
        arctHandles[5].X = (int)(Right - Width / 2.0f - HandleSize / 2.0f);
        arctHandles[5].Y = (int)(Location.Y - HandleSize / 2.0f);
        arctHandles[5].Size = size;
        //top left corner
        arctHandles[4].X = (int)(Location.X - HandleSize / 2.0f);
        arctHandles[4].Y = (int)(Location.Y - HandleSize / 2.0f);
        arctHandles[4].Size = size;
        //top right corner
        arctHandles[6].X = (int)(Right - HandleSize / 2.0f);
        arctHandles[6].Y = (int)(Location.Y - HandleSize / 2.0f);
        arctHandles[6].Size = size;
        //middle right
        arctHandles[7].X = (int)(Right - HandleSize / 2.0f);
        arctHandles[7].Y = (int)(Bottom - Height / 2.0f - HandleSize / 2.0f);
        arctHandles[7].Size = size;
        //bottom right corner
        arctHandles[0].X = (int)(Right - HandleSize / 2.0f);
        arctHandles[0].Y = (int)(Bottom - HandleSize / 2.0f);
        arctHandles[0].Size = size;
        //bottom middle
        arctHandles[1].X = (int)(Right - Width / 2.0f - HandleSize / 2.0f);
        arctHandles[1].Y = (int)(Bottom - HandleSize / 2.0f);
        arctHandles[1].Size = size;
        //bottom left corner
        arctHandles[2].X = (int)(Left - HandleSize / 2.0f);
        arctHandles[2].Y = (int)(Bottom - HandleSize / 2.0f);
        arctHandles[2].Size = size;
        //middle left
        arctHandles[3].X = (int)(Location.X - HandleSize / 2.0f);
        arctHandles[3].Y = (int)(Bottom - Height / 2.0f - HandleSize / 2.0f);
        arctHandles[3].Size = size;
    }

    // enum for better readability (no need to remember which index is which ...)
    public enum HitPos
    {
        /// <summary>
        /// The values 0–7 run clockwise from bottom right and are array indices. Other, Inside and
        /// None lie outside the handle loop in HitTest.
        /// </summary>
        BottomRight = 0,
        Bottom = 1,
        BottomLeft = 2,
        Left = 3,

        TopLeft = 4,
        Top = 5,
        TopRight = 6,
        Right = 7,

        Other = 8,
        Inside = 9,
        None = 10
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

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        base.SuspendLayout();
        // 
        // ResizeImageRectangleControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.DoubleBuffered = true;
        this.Name = "ResizeImageRectangleControl";
        this.ResumeLayout(false);

    }
    #endregion
}
