using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;

/// <summary>
/// Crop area, mouse positions and the zoom window all use this control's client pixels. The
/// background is a bitmap that ImageLayout.Zoom stretches over the control, and crops are mapped
/// back by the ratio of background size to control size.
/// </summary>
public class ResizeImageCropControl : UserControl
{
    #region Variables

    private ResizeImageRectangleControl.HitPos m_cropAreaHitPos = ResizeImageRectangleControl.HitPos.None;

    /// <summary>
    ///     Preferred area where cropping should happen.
    /// </summary>
    private ResizeImageRectangleControl cropArea = new();

    /// <summary>
    ///     True if the image should be cropped to the AspectRatio when the cropping area is resized
    /// </summary>
    private bool m_keepAspectRatio = true;

    /// <summary>
    ///     The ration of the <see cref="cropArea"/>. If =1, then the frame will become a Square
    /// </summary>
    private double _currentRatio = 1;

    /// <summary>
    ///     Size of the cropped image
    /// </summary>
    private Size m_croppedImageSize;

    /// <summary>
    ///     The size of the image when being displayed.
    /// </summary>
    private Size m_imageDisplaySize;

    /// <summary>
    ///     The image to be cropped
    /// </summary>
    private Image m_originalImage;

    /// <summary>
    ///     The image to be cropped
    /// </summary>
    private Image m_theImage;


    private const int MAX_WIDTH = 300;
    private const int MAX_HEIGHT = 300;

    /// <summary>
    ///     The zoom factor
    /// </summary>
    private double ZoomFactor = 0;

    /// <summary>
    ///     Rectangle which defines the Zoom-Area of the image.
    /// </summary>
    private Rectangle ZoomBounds = Rectangle.Empty;

    /// <summary>
    ///     Checks if the user wants to zoom the image
    /// </summary>
    private bool IsZoomMove = false;

    /// <summary>
    ///     Required designer variable.
    /// </summary>
    private IContainer components = null;

    private bool m_mouseDown;

    /// <summary>
    ///     Is true if the mouse was pressed inside the cropping area.
    /// </summary>
    private bool m_cropRegionMouseDown;

    /// <summary>
    ///     Is true if user wants to resize the cropping area.
    /// </summary>
    private bool m_cropRegionResize;

    /// <summary>
    ///     Is true, if the user has moved the cropping area.
    /// </summary>
    private bool m_cropAreaMoved;

    /// <summary>
    ///     Initial Mouse position, when user initialize a moving via MouseDown, MouseMove and MouseUp
    /// </summary>
    private Point m_mouseStartPoint;

    /// <summary>
    ///     New Mouse position after Mouse-Move event.
    /// </summary>
    private Point m_cropRegionMouseLocation;

    #endregion Variables

    #region Properties

    /// <summary>
    ///     Enables or disables the KeepAspectRatio
    /// </summary>
    public bool KeepAspectRatio
    {
        get => m_keepAspectRatio;
        set
        {
            // The check passes through only when the flag changes or the ratio is exactly 1.
            if (m_keepAspectRatio == value && _currentRatio != 1)
            {
                return;
            }

            m_keepAspectRatio = value;
            if (value)
            {
                Invalidate();

                if (cropArea.Height > 0)
                {
                    // Enabling the flag adopts the current shape of the area as the ratio before
                    // refitting it.
                    _currentRatio = (double)cropArea.Width / cropArea.Height;
                }

                SetCropAreaToAspectRatio();
                Invalidate();
                Update();
            }
            else
            {
                _currentRatio = 1;
            }
        }
    }

    /// <summary>
    ///     Gets the pen color used to draw cropping region.
    /// </summary>
    /// <value>Color to be used for drawing cropping boundries.</value>
    [Category("Custom Properties")]
    public Color PenColor
    {
        get => cropArea.PenColor;

        set => cropArea.PenColor = value;
    }

    /// <summary>
    ///     Gets or sets the location of the cropping area.
    /// </summary>
    [Category("Custom Properties")]
    public Point CropAreaLocation
    {
        get => cropArea.Location;

        set => cropArea.Location = value;
    }


    /// <summary>
    ///     Gets or sets the size of the cropping area.
    /// </summary>
    [Category("Custom Properties")]
    public Size CropAreaSize
    {
        get => cropArea.Size;

        set => cropArea.Size = value;
    }

    /// <summary>
    ///     Gets or sets the size of the cropped image.
    /// </summary>
    [Browsable(true)]
    [Category("Custom Properties")]
    public Size CroppedImageSize
    {
        get => m_croppedImageSize;

        set
        {
            m_croppedImageSize = value;
            if (!value.IsEmpty)
            {
                Invalidate();
                Update();
            }
        }
    }

    /// <summary>
    ///     Gets or sets whether is cropping region is show in the picturebox.
    /// </summary>
    public bool ShowCropRegion
    {
        get => cropArea.Visible;

        set
        {
            cropArea.Visible = value;
            Invalidate();
            RaiseCropAreaChanged();
        }
    }

    /// <summary>
    ///     Gets the cropped version of image, according to the cropping region,
    ///     <see cref="CroppedImageSize" /> size and <see cref="cropArea" /> present.
    /// </summary>
    public Image CroppedImage => GetCroppedImage();

    /// <summary>
    ///     Gets the Current Image View which also considers the Zoom, rotation.
    /// </summary>
    public Image CurrentImageView => BackgroundImage;

    /// <summary>
    ///     Gets or sets the size of the displayed image.
    /// </summary>
    public Size ImageDisplaySize
    {
        get => m_imageDisplaySize;

        set
        {
            m_imageDisplaySize = value;

            DrawBackGround();
        }
    }

    /// <summary>
    ///     Gets or sets the source image to be cropped.
    /// </summary>
    public Image SourceImage
    {
        get => m_theImage;

        set
        {
            // The caller's image is kept as is, not copied; Reset and the rotate methods dispose
            // it.
            m_theImage = value;
            if (m_originalImage != null)
            {
                m_originalImage.Dispose();
                m_originalImage = null;
            }

            if (m_theImage != null)
            {
                /* Create a backup - if user wants to cancel his Crop, this
                   can be used to revert to the original image.*/
                m_originalImage = m_theImage.Clone() as Image;
                ImageDisplaySize = m_theImage.Size;
                CroppedImageSize = m_theImage.Size;

                // Fits the control into 300x300 with the image's proportions, never enlarging it.
                // Examples: 800x600 gives 300x225, 200x400 gives 150x300, 120x90 stays 120x90.
                if (m_theImage.Width >= m_theImage.Height)
                {
                    if (m_theImage.Width < MAX_WIDTH)
                    {
                        Width = m_theImage.Width;
                    }
                    else
                    {
                        Width = MAX_WIDTH;
                    }

                    Height = (int)(m_theImage.Height * ((double)Width / m_theImage.Width));
                }
                else
                {
                    if (m_theImage != null && m_theImage.Height < MAX_HEIGHT)
                    {
                        Height = m_theImage.Height;
                    }
                    else
                    {
                        Height = MAX_HEIGHT;
                    }

                    Width = (int)(m_theImage.Width * ((double)Height / m_theImage.Height));
                }

                // Runs the setter again so the crop area is refitted to the new control size.
                CurrentRatio = CurrentRatio;
            }

            DrawBackGround();
        }
    }

    /// <summary>
    ///     Gets or sets the ratio of the crop area.
    /// </summary>
    public double CurrentRatio
    {
        get => _currentRatio;
        set
        {
            // Ratios of 500 or more are dropped and the previous ratio is kept.
            if (value < 500)
            {
                _currentRatio = value;
                SetCropAreaToAspectRatio();
                Invalidate();
                Update();
            }
        }
    }

    /// <summary>
    ///     Sent when the crop area is changed.
    /// </summary>
    public event EventHandler CropAreaChanged;

    #endregion Properties

    #region Constructor

    /// <summary>
    ///     Constructor
    /// </summary>
    public ResizeImageCropControl()
    {
        InitializeComponent();

        // Zoom layout stretches the background over the control while keeping its proportions; the
        // crop mapping relies on this.
        BackgroundImageLayout = ImageLayout.Zoom;

        SetDefaultCropAreaPosition();

        MouseWheel += ResizeImageCropControl_MouseWheel;
    }

    #endregion Constructor

    #region Methods

    /// <summary>
    ///     Reset all changes.
    /// </summary>
    public void Reset()
    {
        SourceImage?.Dispose();
        // The clone is taken before the setter runs, which matters because the setter disposes
        // m_originalImage. The previous SourceImage, which is the caller's own instance, is
        // disposed first.
        SourceImage = m_originalImage?.Clone() as Image;

        SetDefaultCropAreaPosition();
        ZoomFactor = 0;
        RaiseCropAreaChanged();
    }

    /// <summary>
    ///     Release the un-manged objects
    /// </summary>
    public void ClearRessources()
    {
        m_originalImage?.Dispose();
        m_originalImage = null;
    }

    public void Rotate90Left()
    {
        RotateImg(-90.0f, Color.White);
    }

    public void Rotate90Right()
    {
        RotateImg(90.0f, Color.White);
    }

    public void Rotate180()
    {
        RotateImg(180.0f, Color.White);
    }

    public void RotateCustom(float degree)
    {
        RotateImg(degree, Color.White);
    }

    private void RotateImg(float angle, Color bkColor)
    {
        if (m_originalImage != null)
        {
            var bmp = m_originalImage;
            // C# % keeps the sign, and angles above 180 are folded to their negative equivalent,
            // e.g. 270 becomes -90.
            angle = angle % 360;
            if (angle > 180)
            {
                angle -= 360;
            }

            var pf = new System.Drawing.Imaging.PixelFormat();
            pf = bkColor == Color.Transparent
                ? System.Drawing.Imaging.PixelFormat.Format32bppArgb
                : bmp.PixelFormat;

            var sin = (float)Math.Abs(Math.Sin(angle * Math.PI / 180.0));
            var cos = (float)Math.Abs(Math.Cos(angle * Math.PI / 180.0));
            // Bounding box of the rotated image. Example: 400x300 at 45 degrees gives about
            // 495x495; at 90 degrees it gives 300x400.
            var newImgWidth = sin * bmp.Height + cos * bmp.Width;
            var newImgHeight = sin * bmp.Width + cos * bmp.Height;
            var originX = 0f;
            var originY = 0f;
            // The origin is shifted so that no corner of the rotated image falls left of or above
            // the new bitmap. For 0 to 90 degrees the top-left corner moves right by sin times the
            // height.
            if (angle > 0)
            {
                if (angle <= 90)
                {
                    originX = sin * bmp.Height;
                }
                else
                {
                    originX = newImgWidth;
                    originY = newImgHeight - sin * bmp.Width;
                }
            }
            else
            {
                if (angle >= -90)
                {
                    originY = sin * bmp.Width;
                }
                else
                {
                    originX = newImgWidth - sin * bmp.Height;
                    originY = newImgHeight;
                }
            }

            var newImg = new Bitmap((int)newImgWidth, (int)newImgHeight, pf);
            var g = Graphics.FromImage(newImg);
            g.Clear(bkColor);
            g.TranslateTransform(originX, originY);
            g.RotateTransform(angle);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImageUnscaled(bmp, 0, 0);
            g.Dispose();

            SourceImage?.Dispose();
            // The setter replaces m_originalImage with a clone of the rotated bitmap, so rotations
            // add up and a later Reset returns to the rotated image. The source bitmap was already
            // drawn, so the setter may dispose it.
            SourceImage = newImg;
            SetDefaultCropAreaPosition();
            ZoomFactor = 0;
            RaiseCropAreaChanged();
        }
    }

    #endregion Methods

    #region Events

    #region Control events

    private void ResizeImageCropControl_MouseWheel(object sender, MouseEventArgs e)
    {
        if (!DisplayRectangle.Contains(e.Location))
        {
            return;
        }

        if (e.Delta >= 0)
        {
            ZoomFactor++;
        }
        else
        {
            ZoomFactor--;
        }

        // Scrolling out past zero restores the unzoomed background.
        if (ZoomFactor < 0)
        {
            ZoomFactor = 0;
            DrawBackGround();
            ZoomBounds = Bounds;
            return;
        }

        // Past 10 the factor is clamped and the current view is left unchanged.
        if (ZoomFactor > 10)
        {
            ZoomFactor = 10;
        }
        else
        {
            if (m_theImage != null)
            {
                try
                {
                    // Each wheel step trims 1/21 of the image from both sides. Example: width 420
                    // gives a step of 20, so factor 10 leaves a window 20 pixels wide. The window
                    // keeps its current top-left corner as far as it still fits inside the image.
                    var xStep = m_theImage.Size.Width / 21;
                    var yStep = m_theImage.Size.Height / 21;
                    var zoomWidth = (int)(m_theImage.Size.Width - (xStep * ZoomFactor * 2));
                    var zoomHeight = (int)(m_theImage.Size.Height - (yStep * ZoomFactor * 2));

                    ZoomBounds = new Rectangle(
                        Math.Max(0, Math.Min(ZoomBounds.X, m_theImage.Size.Width - zoomWidth)),
                        Math.Max(0, Math.Min(ZoomBounds.Y, m_theImage.Size.Height - zoomHeight)),
                        zoomWidth,
                        zoomHeight);

                    if (ZoomBounds.Width > 0 && ZoomBounds.Height > 0)
                    {
                        var drawRectangle = new Rectangle(Point.Empty, Size);
                        var bmp = new Bitmap(drawRectangle.Width, drawRectangle.Height);
                        var graph = Graphics.FromImage(bmp);
                        graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graph.DrawImage(m_theImage, drawRectangle, ZoomBounds, GraphicsUnit.Pixel);
                        graph.Dispose();
                        BackgroundImage = bmp;
                        RaiseCropAreaChanged();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    ///     Upon load, starts a CropAreaControl.
    /// </summary>
    private void ResizeImageCropControl_Load(object sender, EventArgs e)
    {
        var areaX = Width - 10;
        var areaWidth = Width - (areaX * 2);

        var areaY = Height - 10;
        var areaHeight = Height - (areaY * 2);

        if (cropArea.Size.IsEmpty)
        {
            cropArea = new ResizeImageRectangleControl(
                new Point(areaX, areaY),
                new Size(areaWidth, areaHeight));
        }

        cropArea.PenWidth = 2;

        if (SourceImage == null)
        {
            SourceImage = SourceImage;
        }

        // Puts the control at its parent's origin, so Bounds matches the client rectangle used by
        // the mouse and crop checks.
        Bounds = new Rectangle(0, 0, Width, Height);
    }

    private void ResizeImageCropControl_MouseDown(object sender, MouseEventArgs e)
    {
        IsZoomMove = false;
        if (e.Button == MouseButtons.Left)
        {
            m_mouseStartPoint = e.Location;
            m_mouseDown = true;
            m_cropAreaHitPos = cropArea.HitTest(e.Location);
            m_cropRegionResize =
                !(m_cropAreaHitPos == ResizeImageRectangleControl.HitPos.Inside ||
                  m_cropAreaHitPos == ResizeImageRectangleControl.HitPos.None ||
                  m_cropAreaHitPos == ResizeImageRectangleControl.HitPos.Other);

            m_cropRegionMouseDown = cropArea.Bounds.Contains(e.Location);

            // Dragging pans only while the image is zoomed, instead of editing the crop, when the
            // crop region is hidden or the press lands outside the crop area and its handles.
            if (ZoomFactor > 0 && (!ShowCropRegion ||
                (!m_cropRegionMouseDown &&
                 DisplayRectangle.Contains(e.Location) &&
                 m_cropAreaHitPos == ResizeImageRectangleControl.HitPos.None)))
            {
                IsZoomMove = true;
                Cursor = Cursors.Hand;
                // Confines the pointer while panning; MouseUp releases it by clearing Clip.
                Cursor.Clip = RectangleToScreen(new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height));
            }
        }
    }

    private void ResizeImageCropControl_MouseMove(object sender, MouseEventArgs e)
    {
        if (IsZoomMove)
        {
            if (m_mouseDown)
            {
                // Move Zoom
                MoveZoomPicture(e);
                // The start point moves with every event, so each move applies only the delta
                // since the previous event.
                m_mouseStartPoint = e.Location;
                Invalidate();
                Update();
                RaiseCropAreaChanged();
            }
        }
        else
        {
            if (ShowCropRegion)
            {
                if (m_mouseDown)
                {
                    if (m_cropAreaHitPos == ResizeImageRectangleControl.HitPos.Inside)
                    {
                        MoveCropPanel(sender, e);
                    }
                    else if (m_cropRegionResize)
                    {
                        ResizeCropPanel(m_cropAreaHitPos, e.Location);
                    }
                    else
                    {
                        return;
                    }

                    m_cropAreaMoved = true;
                    // Deltas in MoveCropPanel and ResizeCropPanel are taken against this point, so
                    // it must be updated after each step.
                    m_mouseStartPoint = e.Location;
                    m_cropRegionMouseLocation = e.Location;
                    Invalidate();
                    Update();
                }
                else
                {
                    var hit = cropArea.HitTest(e.Location);
                    Cursor = cropArea.GetCursor(hit);
                }
            }
        }
    }

    private void ResizeImageCropControl_MouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            m_mouseDown = false;
            m_cropRegionMouseDown = false;
            IsZoomMove = false;
            if (m_cropAreaMoved)
            {
                RaiseCropAreaChanged();
            }
        }

        m_cropAreaMoved = false;
        Cursor = Cursors.Default;
        Cursor.Clip = Rectangle.Empty;
    }

    #endregion Control events

    #region Private methods

    private void MoveZoomPicture(MouseEventArgs e)
    {
        if (m_theImage != null)
        {
            Rectangle resulting = ZoomBounds;
            var drawTarget = new Rectangle(new Point(0, 0), Size);

            var newpoint = e.Location;
            int deltaX = newpoint.X - m_mouseStartPoint.X;
            int deltaY = newpoint.Y - m_mouseStartPoint.Y;

            int newx = 0;
            int newy = 0;

            // Mouse deltas are applied to the zoom window in image pixels without scaling.
            // Dragging right moves the window right, which shifts the picture left.
            newx = resulting.X + deltaX;
            newy = resulting.Y + deltaY;
            // Keeps the window inside the image. Example: image 600 wide, window 200, newx 450
            // becomes 400. Negative values then go to 0.
            if (newx > 0 && (newx + resulting.Width) > m_theImage.Width)
            {
                newx = m_theImage.Width - resulting.Width;
            }

            if (newy > 0 && (newy + resulting.Height) > m_theImage.Height)
            {
                newy = m_theImage.Height - resulting.Height;
            }

            if (newx < 0)
            {
                newx = 0;
            }

            if (newy < 0)
            {
                newy = 0;
            }

            ZoomBounds = new Rectangle(newx, newy, resulting.Width, resulting.Height);

            var drawRectangle = new Rectangle(Point.Empty, Size);
            var bmp = new Bitmap(drawRectangle.Width, drawRectangle.Height);
            var graph = Graphics.FromImage(bmp);
            graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graph.DrawImage(m_theImage, drawRectangle, ZoomBounds, GraphicsUnit.Pixel);
            graph.Dispose();

            BackgroundImage = bmp;
        }
    }

    /// <summary>
    ///     Resize the cropping area according to an specified aspect ratio.
    /// </summary>
    private void SetCropAreaToAspectRatio()
    {
        // Height is first derived from width, then width from the resulting height, and each is
        // applied only if it stays inside the control. Example: ratio 0.75 and width 150 give
        // height 200.
        var location = cropArea.Location;
        var height = ResizeHeight(cropArea.Width);
        if (height > 0 &&
            location.Y + height < Height)
        {
            cropArea.Height = height;
        }

        var width = ResizeWidth(cropArea.Height);
        if (width > 0 &&
            location.X + width < Width)
        {
            cropArea.Width = width;
        }
        else if (_currentRatio > 0)
        {
            // If the width does not fit, the area falls back to half the control height, with the
            // width taken from the ratio and the position left unchanged.
            cropArea.Height = Height / 2;
            cropArea.Width = ResizeWidth(cropArea.Height);
        }
    }

    public void UpdateCropAreaAutoDetection(Rectangle location)
    {
        // Grows the detected rectangle into a square 1.4 times its width, moved left by 1% and up
        // by 20% of the width. Example: 100 wide at (200,150) becomes 140x140 at (199,130).
        var size = (int)(location.Width + (location.Width * 0.4));
        int unscaledXOffset = (int)((location.Width * 0.02) / 2);
        int unscaledYOffset = (int)((location.Width * 0.4) / 2);

        location.Width = size;
        location.Height = size;
        location.X -= unscaledXOffset;
        location.Y -= unscaledYOffset;

        if (location.X < 0)
        {
            location.X = 0;
        }

        if (location.Y < 0)
        {
            location.Y = 0;
        }

        if (BackgroundImage != null)
        {
            if (location.X + location.Width > BackgroundImage.Width)
            {
                location.Width = BackgroundImage.Width - location.X;
            }

            if (location.Y + location.Height > BackgroundImage.Height)
            {
                location.Height = BackgroundImage.Height - location.Y;
            }

            // Converts from background pixels to control pixels, the inverse of the mapping in
            // GetCroppedImage.
            if (location.X > 0)
            {
                location.X = (Width * location.X) / BackgroundImage.Width;
            }

            if (location.Y > 0)
            {
                location.Y = (Height * location.Y) / BackgroundImage.Height;
            }

            if (location.Width > 0)
            {
                location.Width = (Width * location.Width) / BackgroundImage.Width;
            }

            if (location.Height > 0)
            {
                location.Height = (Height * location.Height) / BackgroundImage.Height;
            }
        }

        if (location.Width == 0)
        {
            location.Width = 1;
        }

        if (location.Height == 0)
        {
            location.Height = 1;
        }

        cropArea.Location = new Point(location.X, location.Y);
        if (m_keepAspectRatio)
        {
            // Only the width is set here; SetCropAreaToAspectRatio derives the height from it.
            cropArea.Width = ResizeWidth(location.Height);
        }
        else
        {
            cropArea.Width = location.Width;
        }

        SetCropAreaToAspectRatio();
        Invalidate();
        Update();
        RaiseCropAreaChanged();
    }

    /// <summary>
    ///     "Draws" image on control.
    /// </summary>
    private void DrawBackGround()
    {
        if (m_theImage == null)
        {
            return;
        }

        try
        {
            BackgroundImage = new Bitmap(m_theImage, m_imageDisplaySize);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    ///     Sets the position of the cropping area to the center
    ///     of the image.
    /// </summary>
    public void SetDefaultCropAreaPosition()
    {
        var displaySize = Size;
        // Before layout the size is zero, and the area is left unchanged.
        if (displaySize.Width == 0 || displaySize.Height == 0)
        {
            return;
        }

        Size areaSize;
        // The area takes half of the limiting side. Example: a 300x225 control with ratio 1 gives
        // 112x112 at (94,56); a 150x300 control with ratio 0.75 gives 75x100.
        if (((float)displaySize.Width / displaySize.Height) > _currentRatio)
        {
            var maxHeight = displaySize.Height / 2;
            areaSize = new Size((int)(maxHeight * _currentRatio), maxHeight);
        }
        else
        {
            var maxWidth = displaySize.Width / 2;
            areaSize = new Size(maxWidth, (int)(maxWidth / _currentRatio));
        }

        var areaY = ((displaySize.Height / 2) - (areaSize.Height / 2));
        var areaX = ((displaySize.Width / 2) - (areaSize.Width / 2));

        var location = new Point(areaX, areaY);

        cropArea.Size = areaSize;
        cropArea.Location = location;
        RaiseCropAreaChanged();
    }

    /// <summary>
    ///     Resizes the cropping area according to where the user is
    ///     hitting right now.
    /// </summary>
    /// <param name="hitPos">Current handle of the area being hit.</param>
    /// <param name="location">Location of the mouse.</param>
    private void ResizeCropPanel(ResizeImageRectangleControl.HitPos hitPos, Point location)
    {
        var minimize = 20;
        //Only resize is cursor is within control and outside the cropping area.

        //Calculate the Delta-Vector for height and width
        int deltaX = location.X - m_mouseStartPoint.X;
        int deltaY = location.Y - m_mouseStartPoint.Y;

        // Rejects a pointer outside the control, or one that brings the dragged edge within 20
        // pixels of the opposite edge.
        if (!Bounds.Contains(location) ||
            ((hitPos == ResizeImageRectangleControl.HitPos.Bottom ||
              hitPos == ResizeImageRectangleControl.HitPos.BottomRight ||
              hitPos == ResizeImageRectangleControl.HitPos.BottomLeft) && (location.Y - minimize) <=
             cropArea.Top) ||
            ((hitPos == ResizeImageRectangleControl.HitPos.Top ||
              hitPos == ResizeImageRectangleControl.HitPos.TopRight ||
              hitPos == ResizeImageRectangleControl.HitPos.TopLeft) &&
             (location.Y + minimize) >= cropArea.Bottom) ||
            ((hitPos == ResizeImageRectangleControl.HitPos.Right ||
              hitPos == ResizeImageRectangleControl.HitPos.TopRight ||
              hitPos == ResizeImageRectangleControl.HitPos.BottomRight) && (location.X - minimize) <=
             cropArea.Left) ||
            ((hitPos == ResizeImageRectangleControl.HitPos.Left || hitPos == ResizeImageRectangleControl.HitPos.TopLeft ||
              hitPos == ResizeImageRectangleControl.HitPos.BottomLeft) &&
             (location.X + minimize) >= cropArea.Right))
        {
            return;
        }

        var area = cropArea.Size;

        if (area.Height <= 0 || area.Width <= 0)
        {
            return;
        }

        var areaLocation = cropArea.Location;

        switch (hitPos)
        {
            case ResizeImageRectangleControl.HitPos.BottomRight:
                area.Height += deltaY;
                if (m_keepAspectRatio)
                {
                    area.Width = ResizeWidth(area.Height);
                }
                else
                {
                    area.Width += deltaX;
                }
                break;

            case ResizeImageRectangleControl.HitPos.Bottom:
                area.Height += deltaY;
                if (m_keepAspectRatio)
                {
                    area.Width = ResizeWidth(area.Height);
                }
                break;

            case ResizeImageRectangleControl.HitPos.BottomLeft:
                area.Height += deltaY;
                if (m_keepAspectRatio)
                {
                    area.Width = ResizeWidth(area.Height);
                }
                else
                {
                    area.Width -= deltaX;
                }
                // Left-side handles move X by the change in width, so the right edge stays fixed.
                // Example: width 100 to 120 moves X by -20.
                areaLocation.X += cropArea.Width - area.Width;
                break;

            case ResizeImageRectangleControl.HitPos.Left:
                area.Width -= deltaX;
                if (m_keepAspectRatio)
                {
                    area.Height = ResizeHeight(area.Width);
                }
                areaLocation.X += deltaX;
                break;

            case ResizeImageRectangleControl.HitPos.TopLeft:
                area.Height -= deltaY;
                if (m_keepAspectRatio)
                {
                    area.Width = ResizeWidth(area.Height);
                }
                else
                {
                    area.Width -= deltaX;
                }
                areaLocation.Y += deltaY;
                areaLocation.X += (cropArea.Width - area.Width);
                break;

            case ResizeImageRectangleControl.HitPos.Top:
                area.Height -= deltaY;
                if (m_keepAspectRatio)
                {
                    area.Width = ResizeWidth(area.Height);
                }
                areaLocation.Y += deltaY;
                break;

            case ResizeImageRectangleControl.HitPos.TopRight:
                area.Height -= deltaY;
                if (m_keepAspectRatio)
                {
                    area.Width = ResizeWidth(area.Height);
                }
                else
                {
                    area.Width += deltaX;
                }
                areaLocation.Y += deltaY;
                break;

            case ResizeImageRectangleControl.HitPos.Right:
                area.Width += deltaX;
                if (m_keepAspectRatio)
                {
                    area.Height = ResizeHeight(area.Width);
                }
                break;
        }

        if (area.Height > 0 &&
            area.Width > 0)
        {
            var projected = new Rectangle(areaLocation, area);
            // The new rectangle is applied only if it lies wholly inside the control; otherwise
            // the area keeps its last valid size and position.
            if (Bounds.Contains(projected))
            {
                cropArea.Size = area;
                cropArea.Location = areaLocation;
            }
        }
    }

    /// <summary>
    ///     Moves the cropping area when invoked.
    /// </summary>

    private void MoveCropPanel(object sender, MouseEventArgs e)
    {
        var rectangle = cropArea.Bounds;
        var drawTarget = new Rectangle(new Point(0, 0), Size);

        var newpoint = e.Location;

        if (m_cropRegionMouseDown)
        {
            //control moving
            var deltaX = newpoint.X - m_mouseStartPoint.X;
            var deltaY = newpoint.Y - m_mouseStartPoint.Y;

            // Clamps the moved area to the control: right overflow is pinned to the right edge,
            // and a negative position goes to 0.
            var newx = (deltaX + rectangle.Right) > drawTarget.Width
                ? drawTarget.Right - rectangle.Width
                : (deltaX + rectangle.Left) > 0
                    ? rectangle.X + deltaX
                    : 0;
            var newy = (deltaY + rectangle.Bottom) >= drawTarget.Bottom
                ? drawTarget.Bottom - rectangle.Height
                : (deltaY + rectangle.Top) > 0
                    ? rectangle.Y + deltaY
                    : 0;

            var projected = new Rectangle(newx, newy, cropArea.Width, cropArea.Height);

            cropArea.Location = new Point(newx, newy);
        }
    }

    /// <summary>
    ///     Paints the cropping area on invokation of paint event
    /// </summary>
    private void ResizeImageControl_Paint(object sender, PaintEventArgs e)
    {
        // The background is drawn by the base control; only the crop frame is painted here, and
        // only when it lies in the invalidated region.
        if (e.ClipRectangle.IntersectsWith(cropArea.DrawableArea))
        {
            cropArea.PaintMe(e.Graphics);
        }
    }

    /// <summary>
    ///     Gets the cropped image when needed.
    /// </summary>
    private Image GetCroppedImage()
    {
        if (BackgroundImage == null)
        {
            return null;
        }

        // Only whether this size is empty is checked; the returned bitmap has the mapped crop
        // size.
        if (m_croppedImageSize.IsEmpty)
        {
            return null;
        }

        if (ShowCropRegion)
        {
            var activeRec = cropArea.Bounds;
            //Never trust locations or size from the control itself.
            //It's better to caluclate it with the original test from source image!
            if (activeRec.X > 0)
            {
                // Maps control pixels to background pixels. Example: background 800x600 on a
                // 300x225 control, crop X 30 and width 150 become X 80 and width 400. Once zoomed,
                // the background is a bitmap of the control's own size, so the crop comes out at
                // control resolution.
                activeRec.X = BackgroundImage.Width * activeRec.X / Width;
            }

            if (activeRec.Y > 0)
            {
                activeRec.Y = BackgroundImage.Height * activeRec.Y / Height;
            }

            if (activeRec.Width > 0)
            {
                activeRec.Width = BackgroundImage.Width * activeRec.Width / Width;
            }

            if (activeRec.Height > 0)
            {
                activeRec.Height = BackgroundImage.Height * activeRec.Height / Height;

                // A crop whose width maps to zero but whose height does not falls back to a
                // square.
                if (activeRec.Width == 0)
                {
                    activeRec.Width = activeRec.Height;
                }
            }

            // The Bitmap constructor rejects a zero dimension, so the result is never smaller than
            // 1x1.
            if (activeRec.Width == 0)
            {
                activeRec.Width = 1;
            }

            if (activeRec.Height == 0)
            {
                activeRec.Height = 1;
            }

            var drawRectangle = new Rectangle(Point.Empty, activeRec.Size);
            var bmp = new Bitmap(drawRectangle.Width, drawRectangle.Height);
            var graph = Graphics.FromImage(bmp);
            graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graph.DrawImage(BackgroundImage, drawRectangle, activeRec, GraphicsUnit.Pixel);
            graph.Dispose();
            return bmp;
        }

        // With the crop region hidden, the control's own BackgroundImage instance is returned
        // rather than a copy.
        return BackgroundImage;
    }

    /// <summary>
    ///     Invokes the <see cref="CropAreaChanged" /> event.
    /// </summary>
    private void RaiseCropAreaChanged()
    {
        CropAreaChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    ///     Resizes the width with respect to new height, according to the
    ///     aspect ratio.
    /// </summary>
    /// <param name="height">New height from which width should be resized.</param>
    /// <returns>Resized width.</returns>
    private int ResizeWidth(int height)
    {
        // Truncates toward zero. Example: height 99 at ratio 0.75 gives width 74.
        return (int)(height * _currentRatio);
    }

    /// <summary>
    ///     Resizes the height with respect to new width, according to the
    ///     aspect ratio.
    /// </summary>
    /// <param name="width">New width from which height should be resized.</param>
    /// <returns>Resized height.</returns>
    private int ResizeHeight(int width)
    {
        return (int)(width / _currentRatio);
    }

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion Private methods

    #endregion Events

    #region Component Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        SuspendLayout();

        // ResizeImageCropControl
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;

        DoubleBuffered = true;

        Name = "ResizeImageCropControl";

        Load += ResizeImageCropControl_Load;
        Paint += ResizeImageControl_Paint;
        MouseDown += ResizeImageCropControl_MouseDown;
        MouseMove += ResizeImageCropControl_MouseMove;
        MouseUp += ResizeImageCropControl_MouseUp;

        ResumeLayout(false);
    }

    #endregion Component Designer generated code
}
