/*
 * Lets the user choose a crop area on an image, rotate the image, set a width:height ratio and
 * watch a scaled preview of the crop, then closes with OK, Cancel or Ignore. Images given through
 * OriginalImage or the load menu are first downsampled by ResizeSize to CroppedImageDpi, then
 * handed by LoadImage to the crop control. Each crop-area change refreshes the cached crop and
 * rebuilds the preview bitmap through FormatPreviewImage. Callers set CroppedImageDpi, the ratio,
 * ShowAutoDetect, StartAutoDetectOnLoad and SaveRatioClicked before the form loads, because Load
 * reads them once. After OK they read CroppedImage, which is resized again on every get.
 */
using Mitevan.CredentialProvisioning.Biometric.Worker.Server.Properties; 
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls
{
    public class ResizeImageForm : Form
    {
        /// <summary>
        /// Upper bound for the preview panel's longer side.
        /// </summary>
        private const int MAX_PREVIEW_WIDTH = 120;
        /// <summary>
        /// Applies when the crop is taller than wide. Together with the width constant it keeps the
        /// preview within 120x120.
        /// </summary>
        private const int MAX_PREVIEW_HEIGHT = 120;

        /// <summary>
        /// Read by both the OriginalImage setter and the CroppedImage getter. Changing it after an
        /// image is loaded affects only later assignments and reads.
        /// </summary>
        public int CroppedImageDpi { get; set; }
        /// <summary>
        /// The default 10 is replaced in the constructor by a value measured from the designer
        /// layout.
        /// </summary>
        private int m_cropBorder = 10;
        /// <summary>
        /// After OriginalImage is set, this holds the resized copy handed to the crop control, not
        /// the caller's instance.
        /// </summary>
        private System.Drawing.Image m_theImage = null;
        /// <summary>
        /// Null until the first image load or crop change. CroppedImage fetches from the crop
        /// control only while this is null.
        /// </summary>
        private System.Drawing.Image m_theCroppedImage = null;
        /// <summary>
        /// Cleared by the first LoadImage, so only the first image gets the default crop position.
        /// </summary>
        private bool IsFirstImage = true;
        private FaceRecognition faceReco;
        /// <summary>
        /// Read only in Load, so setting it after the form has loaded does not change the button.
        /// </summary>
        public bool ShowAutoDetect { get; set; }

        /// <summary>
        /// Raised with the save-ratio button as sender. Subscribers can read the typed values
        /// through GetRatioWidth and GetRatioHeight.
        /// </summary>
        public event EventHandler SaveRatioClicked;

        public ResizeImageForm()
        {
            InitializeComponent();
            // 96 DPI is the Web standard
            CroppedImageDpi = 96;
            // Subscribed before any image is loaded, so every CropAreaChanged raised by the
            // control refreshes the cache and the preview.
            imageCropControl1.CropAreaChanged += new EventHandler(imageCropControl1_CropAreaChanged);
            // Reads the designer layout, so it must run after InitializeComponent.
            m_cropBorder = panelPreview.Location.X - imageCropControl1.Right;
            // Syncs the checkbox with the crop control's own ShowCropRegion default.
            chkShowCropRegion.Checked = CropImage;
            IsFirstImage = true;
            // Off by default. A caller sets it before the form loads to run face detection once in
            // Load.
            StartAutoDetectOnLoad = false;
            this.ShowAutoDetect = true;
        }

        /// <summary>
        /// The save-ratio button is shown only if a handler is attached before the form loads.
        /// </summary>
        private void ResizeImageForm_Load(object sender, EventArgs e)
        {
            btnSaveRatio.Visible = this.SaveRatioClicked != null;
            btnAutoDetect.Visible = ShowAutoDetect;
            
            // An image assigned to the crop control before Load goes through LoadImage, so it gets
            // the default crop and a preview. It does not pass through ResizeSize.
            if (imageCropControl1.SourceImage != null)
            {
                LoadImage(imageCropControl1.SourceImage);
            }
            // Created after LoadImage. AutoDetectFace is a no-op until this runs, because it
            // checks faceReco for null.
            faceReco = new FaceRecognition("haarcascade_frontalface_alt2.xml");
            // Runs after faceReco exists and after any image load, so detection sees the loaded
            // view.
            if (StartAutoDetectOnLoad)
            {
                this.AutoDetectFace();
            }
            
        }

        public System.Drawing.Image OriginalImage
        {
            get { return m_theImage; }
            // Goes through ResizeSize, so CroppedImageDpi must be set before this is assigned. The
            // getter then returns the resized copy, not the image passed in. A null value leaves
            // OK disabled and keeps the previous image.
            set
            {
                btnOk.Enabled = false;
                if (value != null)
                {
                    // The SkanFace lib doesn't take in account the Dpi we must manually resize depending on the Image Dpi
                    System.Drawing.Image resizedImage = ResizeSize(value, CroppedImageDpi);
                    btnOk.Enabled = true;
                    LoadImage(resizedImage);
                }
            }
        }

        /// <summary>
        /// Width is fixed at 10 and height is derived as 10 / ratio, so 0.75 gives about 13.33. The
        /// ratio must be positive and at most 10. Otherwise the height falls outside the box's
        /// 1..9999999 range and the assignment throws.
        /// </summary>
        public double TemplateRatio
        {
            set
            {
                imageCropControl1.CurrentRatio = value;
                nupWidth.Value = 10;
                nupHeight.Value = (decimal)(Decimal.ToDouble(nupWidth.Value) /  value);
            }
        }

        public bool CropImage
        {
            // Reads the crop control, not the checkbox, which is why the constructor can sync the
            // checkbox from it.
            get { return this.imageCropControl1.ShowCropRegion; }
            // The checkbox is set only when it differs. Its CheckedChanged handler makes the same
            // comparison, so the two do not call each other endlessly.
            set 
            {
                if (chkShowCropRegion.Checked != value)
                {
                    chkShowCropRegion.Checked = value;
                }
                this.imageCropControl1.ShowCropRegion = value;
                // Keep-aspect-ratio can only be changed while the crop box is shown.
                this.chkKeepAspectRatio.Enabled = value;
            }
        }

        /// <summary>
        /// The crop is cached from the crop control only when nothing is cached. Each get runs
        /// ResizeSize again, so an image above CroppedImageDpi yields a new bitmap on every call.
        /// </summary>
        public System.Drawing.Image CroppedImage
        {
            get
            {
                if (m_theCroppedImage == null)
                {
                    m_theCroppedImage = imageCropControl1.CroppedImage;
                }
                return ResizeSize(m_theCroppedImage, CroppedImageDpi);
            }

        }

        public bool StartAutoDetectOnLoad { get; set; }

        /// <summary>
        /// The default crop position is applied only to the first image. Later loads keep the
        /// user's crop area. The cached crop and preview are rebuilt from the new source here.
        /// </summary>
        private void LoadImage(System.Drawing.Image image)
        {
            // Stored here so the OriginalImage getter returns the same image the crop control
            // shows.
            m_theImage = image;
            imageCropControl1.SourceImage = m_theImage;
            // Only the box is reset to 180. The image is rotated only when Apply or Enter calls
            // ApplyCustomRotate.
            nupRotate.Value = 180;
            if (IsFirstImage)
            {
                imageCropControl1.SetDefaultCropAreaPosition();
                IsFirstImage = false;
            }
            m_theCroppedImage = imageCropControl1.CroppedImage;
            panelPreview.BackgroundImage = FormatPreviewImage(m_theCroppedImage);
        }

        /// <summary>
        /// Keeps the cache current, so CroppedImage returns the latest crop area rather than the
        /// one from load time.
        /// </summary>
        private void imageCropControl1_CropAreaChanged(object sender, EventArgs e)
        {
            m_theCroppedImage = imageCropControl1.CroppedImage;
            panelPreview.BackgroundImage = FormatPreviewImage(m_theCroppedImage);
        }

        /// <summary>
        /// Fits the longer side to 120 and scales the other to keep the shape, so 300x400 gives
        /// 90x120. A crop smaller than 120 on its longer side is shown at native size. The panel is
        /// resized first because the bitmap takes the panel's size.
        /// </summary>
        private System.Drawing.Image FormatPreviewImage(System.Drawing.Image previewImage)
        {
            if (previewImage != null)
            {
                // Landscape and square crops are fitted by width. For example, 200x100 gives width
                // 120 and height (int)(100 * 0.6) = 60.
                if (previewImage.Width >= previewImage.Height)
                {
                    // Widths under 120 are kept, so 80x60 stays 80 wide and gets height 60 * (80 /
                    // 80) = 60.
                    if (previewImage.Width < MAX_PREVIEW_WIDTH && previewImage.Width != 0)
                    {
                        panelPreview.Width = previewImage.Width;
                    }
                    else
                    {
                        panelPreview.Width = MAX_PREVIEW_WIDTH;
                    }
                    panelPreview.Height = (int)(previewImage.Height * ((double)panelPreview.Width / previewImage.Width));
                }
                else
                {
                    // Portrait crops are fitted by height. For example, 100x150 gives height 120
                    // and width (int)(100 * 0.8) = 80.
                    if (previewImage.Height < MAX_PREVIEW_HEIGHT && previewImage.Height != 0)
                    {
                        panelPreview.Height = previewImage.Height;
                    }
                    else
                    {
                        panelPreview.Height = MAX_PREVIEW_HEIGHT;
                    }
                    // The cast truncates, so 99x300 gives height 120 and width (int)(99 * 0.4) =
                    // 39.
                    panelPreview.Width = (int)(previewImage.Width * ((double)panelPreview.Height / previewImage.Height));
                }
                // Repaints the panel at its new size before the bitmap is built for it.
                panelPreview.Refresh();
                // The bitmap matches the panel size, so the Stretch layout set in the designer
                // draws it without further scaling.
                Bitmap backgroundImage = new Bitmap(panelPreview.Width, panelPreview.Height);
                Graphics g = Graphics.FromImage(backgroundImage);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                Rectangle destRect = new Rectangle(Point.Empty, panelPreview.Size);
                g.DrawImage(previewImage, destRect);
                return backgroundImage;
            }
            // A null crop returns null, which clears the preview background and leaves the panel
            // size as it was.
            return null;
        }

        /// <summary>
        /// The zero-height guard keeps an infinite or NaN ratio out of the crop control.
        /// </summary>
        private void UpdateCropControlRatio(double width, double heigth)
        {
            if (heigth > 0)
            {
                // For example, width 35 and height 45 give a ratio of about 0.78, expressed as
                // width per unit of height.
                imageCropControl1.CurrentRatio = width / heigth;
            }
        }

        /// <summary>
        /// Both values must lie within the boxes' 1..9999999 range, or the assignment throws before
        /// the crop ratio is touched.
        /// </summary>
        public void SetRatio(double width, double heigth)
        {
            nupWidth.Value = (decimal)width;
            nupHeight.Value = (decimal)heigth;

            // The boxes are set first, so GetRatioWidth and GetRatioHeight return these values
            // afterwards. SetRatio(35, 45) gives the crop control about 0.78.
            UpdateCropControlRatio(width, heigth);
        }

        /// <summary>
        /// Downsamples only when either resolution is above dpi. Each axis is divided by its own
        /// resolution/dpi ratio, so a 1200x1500 image at 300 DPI with dpi 96 becomes 384x480 and is
        /// marked 96 DPI. Images at or below dpi come back as the same instance, and null returns
        /// null. dpi must be positive: with zero the ratio is infinite, the width becomes 0 and the
        /// Bitmap constructor throws.
        /// </summary>
        public System.Drawing.Image ResizeSize(System.Drawing.Image img, int dpi)
        {
            if (img != null)
            {
                if (img.HorizontalResolution > dpi || img.VerticalResolution > dpi)
                {
                    // Each axis gets its own ratio. A 300x150 DPI image with dpi 96 has its width
                    // divided by 3.125 and its height by 1.5625.
                    float ratioX = (img.HorizontalResolution / dpi);
                    float ratioY = (img.VerticalResolution / dpi);
                    // The casts truncate, so 1001 px at 300 DPI becomes 1001 / 3.125 = 320.32,
                    // which is 320.
                    Bitmap thumbnail = new Bitmap((int)(img.Width / ratioX), (int)(img.Height / ratioY));
                    // Marking the result with dpi makes a second ResizeSize call on it take the
                    // no-resize path and return it unchanged.
                    thumbnail.SetResolution(dpi, dpi);
                    Graphics graphic = System.Drawing.Graphics.FromImage(thumbnail);
                    graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphic.SmoothingMode = SmoothingMode.HighQuality;
                    graphic.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    graphic.CompositingQuality = CompositingQuality.HighQuality;
                    // Draws the whole source into the smaller bitmap, so both axes are downsampled
                    // in one pass.
                    graphic.DrawImage(img, 0, 0, thumbnail.Width, thumbnail.Height);
                    graphic.Dispose();
                    return thumbnail;
                }
            }
            return img;
        }

        /// <summary>
        /// Returns the box value. The crop control keeps its old ratio until Apply, SaveRatio or
        /// SetRatio pushes the value to it.
        /// </summary>
        public double GetRatioWidth()
        {
            return Decimal.ToDouble(nupWidth.Value);
        }

        public double GetRatioHeight()
        {
            return Decimal.ToDouble(nupHeight.Value);
        }

        /// <summary>
        /// Crop control resources are released before the dialog closes, so the cropped image is
        /// not returned.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            imageCropControl1.ClearRessources();
            // The user canceled. Do not return the image.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // After this, CroppedImage uses m_theCroppedImage when it is set, rather than asking
            // the crop control again.
            imageCropControl1.ClearRessources();
            ValidateForm();
        }

        private void btnIgnore_Click(object sender, EventArgs e)
        {
            imageCropControl1.ClearRessources();
            // The user ignore. Do not return the image.
            this.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.Close();
        }

        /// <summary>
        /// Shared by the OK button and the Enter key, so both close the dialog with OK.
        /// </summary>
        private void ValidateForm()
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Changes only the crop control's setting. Whether this box can be toggled follows
        /// CropImage.
        /// </summary>
        private void chkKeepAspectRatio_CheckedChanged(object sender, EventArgs e)
        {
            imageCropControl1.KeepAspectRatio = chkKeepAspectRatio.Checked;
        }

        private void chkShowCropRegion_CheckedChanged(object sender, EventArgs e)
        {
            if (chkShowCropRegion.Checked != this.CropImage)
            {
                CropImage = chkShowCropRegion.Checked;
            }
        }

        /// <summary>
        /// components holds the context menu. The controls in Controls are disposed by
        /// base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter applies the typed rotation when the rotate box has focus. Anywhere else it
        /// confirms with OK. Handled keeps the key from being processed further.
        /// </summary>
        private void ResizeImageForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                if (nupRotate.Focused)
                {
                    ApplyCustomRotate();
                }
                else
                {
                    ValidateForm();
                }
            }
        }

        private void ApplyCustomRotate()
        {
            // Passes the box value as degrees. The designer limits the box to 0 through 360 in
            // steps of 5.
            this.imageCropControl1.RotateCustom((float)nupRotate.Value);
        }

        private void btnApplyRatio_Click(object sender, EventArgs e)
        {
            // With the designer defaults of 120 and 120 the crop ratio becomes 1.0.
            UpdateCropControlRatio(Decimal.ToDouble(nupWidth.Value), Decimal.ToDouble(nupHeight.Value));
        }

        private void btnRotate90Left_Click(object sender, EventArgs e)
        {
            this.imageCropControl1.Rotate90Left();
        }

        private void btnRotate90Right_Click(object sender, EventArgs e)
        {
            this.imageCropControl1.Rotate90Right();
        }

        private void btnRotate180_Click(object sender, EventArgs e)
        {
            this.imageCropControl1.Rotate180();
        }

        private void btnApplyRotate_Click(object sender, EventArgs e)
        {
            ApplyCustomRotate();
        }

        /// <summary>
        /// The typed ratio is applied to the crop control before subscribers run, so they see the
        /// control on the new ratio.
        /// </summary>
        private void btnSaveRatio_Click(object sender, EventArgs e)
        {
            if (SaveRatioClicked != null)
            {
                btnApplyRatio_Click(sender, e);
                SaveRatioClicked.Invoke(sender, e);
            }
            
        }

        private void btnAutoDetect_Click(object sender, EventArgs e)
        {
            AutoDetectFace();
        }

        private void AutoDetectFace()
        {
            // Detection runs on the crop control's current view rather than on m_theImage, and the
            // rectangle it finds goes back to the same control.
            System.Drawing.Image currentView = this.imageCropControl1.CurrentImageView;
            if (currentView != null && faceReco != null)
            {
                System.Drawing.Rectangle detectedRect = faceReco.DetectFace(currentView);
                // An empty rectangle means no face was found. The crop area is then left as it is.
                if (detectedRect != System.Drawing.Rectangle.Empty)
                {
                    this.imageCropControl1.UpdateCropAreaAutoDetection(detectedRect);
                }
            }
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // Reset is left to the crop control. The ratio boxes and the rotation box keep their
            // values.
            this.imageCropControl1.Reset();
        }

        private void loadImageFromToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // The dialog refuses names of files that do not exist, so FromFile receives an
            // existing path.
            dialog.CheckFileExists = true;
            dialog.DefaultExt = "Image Files|*.jpg;*.jpeg;*.png;*.gif;*.tif;*.bmp";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Assigned through OriginalImage, so a loaded file is resized to
                    // CroppedImageDpi like any other source. Load errors are shown, not thrown.
                    this.OriginalImage = System.Drawing.Image.FromFile(dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void saveImageToToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = "PNG Files|*.png";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Saves the DPI-resized source, not the crop. Nothing is written when no image
                    // is loaded.
                    this.OriginalImage?.Save(dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }


        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The crop control fills the area left of the 234-wide preview group and above the
        /// 213-high button panel, giving a 663x713 client area. Rotations, reset, load and save are
        /// also on the crop control's context menu. AcceptButton and CancelButton map Enter to OK
        /// and Escape to Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            gpActions = new GroupBox();
            panelPreview = new Panel();
            panelButtons = new Panel();
            btnIgnore = new Button();
            btnAutoDetect = new Button();
            chkShowCropRegion = new CheckBox();
            chkKeepAspectRatio = new CheckBox();
            btnSaveRatio = new Button();
            btnReset = new Button();
            btnRotateRight = new Button();
            btnRotateLeft = new Button();
            btnApplyRotate = new Button();
            nupRotate = new NumericUpDown();
            lblRotate = new Label();
            btnApplyRatio = new Button();
            nupHeight = new NumericUpDown();
            nupWidth = new NumericUpDown();
            lblRatio = new Label();
            btnCancel = new Button();
            btnOk = new Button();
            contextMenuActions = new ContextMenuStrip(this.components);
            btnRotate90Left = new ToolStripMenuItem();
            btnRotate90Right = new ToolStripMenuItem();
            btnRotate180 = new ToolStripMenuItem();
            btnReset2 = new ToolStripMenuItem();
            loadImageFromToolStripMenuItem = new ToolStripMenuItem();
            saveImageToToolStripMenuItem = new ToolStripMenuItem();
            imageCropControl1 = new ResizeImageCropControl();            
            gpActions.SuspendLayout();
            panelButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)nupRotate).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nupHeight).BeginInit();
            ((System.ComponentModel.ISupportInitialize)nupWidth).BeginInit();
            contextMenuActions.SuspendLayout();
            SuspendLayout();
            // 
            // gpActions
            // 
            gpActions.Controls.Add(panelPreview);            
            gpActions.Dock = DockStyle.Right;
            gpActions.Location = new System.Drawing.Point(429, 0);
            gpActions.Name = "gpActions";
            gpActions.Size = new System.Drawing.Size(234, 500);
            gpActions.TabIndex = 2;
            gpActions.TabStop = false;
            gpActions.Text = "Preview";
            // 
            // panelPreview
            // 
            panelPreview.BackgroundImageLayout = ImageLayout.Stretch;
            panelPreview.Location = new System.Drawing.Point(31, 35);
            panelPreview.Margin = new Padding(4, 5, 4, 5);
            panelPreview.Name = "panelPreview";
            panelPreview.Size = new System.Drawing.Size(171, 200);
            panelPreview.TabIndex = 0;
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(btnIgnore);
            panelButtons.Controls.Add(btnAutoDetect);
            panelButtons.Controls.Add(chkShowCropRegion);
            panelButtons.Controls.Add(chkKeepAspectRatio);
            panelButtons.Controls.Add(btnSaveRatio);
            panelButtons.Controls.Add(btnReset);
            panelButtons.Controls.Add(btnRotateRight);
            panelButtons.Controls.Add(btnRotateLeft);
            panelButtons.Controls.Add(btnApplyRotate);
            panelButtons.Controls.Add(nupRotate);
            panelButtons.Controls.Add(lblRotate);
            panelButtons.Controls.Add(btnApplyRatio);
            panelButtons.Controls.Add(nupHeight);
            panelButtons.Controls.Add(nupWidth);
            panelButtons.Controls.Add(lblRatio);
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Controls.Add(btnOk);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Location = new System.Drawing.Point(0, 500);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new System.Drawing.Size(663, 213);
            panelButtons.TabIndex = 3;
            // 
            // btnIgnore
            // 
            btnIgnore.Anchor = AnchorStyles.Top;
            btnIgnore.Location = new System.Drawing.Point(423, 155);
            btnIgnore.Margin = new Padding(4, 5, 4, 5);
            btnIgnore.Name = "btnIgnore";
            btnIgnore.Size = new System.Drawing.Size(107, 38);
            btnIgnore.TabIndex = 5;
            btnIgnore.Text = "&Ignore";
            btnIgnore.UseVisualStyleBackColor = true;
            btnIgnore.Click += new EventHandler(btnIgnore_Click);
            // 
            // btnAutoDetect
            // 
            btnAutoDetect.Anchor = AnchorStyles.Top;
            btnAutoDetect.Location = new System.Drawing.Point(474, 82);
            btnAutoDetect.Margin = new Padding(4, 5, 4, 5);
            btnAutoDetect.Name = "btnAutoDetect";
            btnAutoDetect.Size = new System.Drawing.Size(123, 38);
            btnAutoDetect.TabIndex = 15;
            btnAutoDetect.Text = "Auto-detect";
            btnAutoDetect.UseVisualStyleBackColor = true;
            btnAutoDetect.Click += new EventHandler(btnAutoDetect_Click);
            // 
            // chkShowCropRegion
            // 
            chkShowCropRegion.AutoSize = true;
            chkShowCropRegion.Checked = true;
            chkShowCropRegion.CheckState = CheckState.Checked;
            chkShowCropRegion.Location = new System.Drawing.Point(17, 172);
            chkShowCropRegion.Margin = new Padding(4, 5, 4, 5);
            chkShowCropRegion.Name = "chkShowCropRegion";
            chkShowCropRegion.Size = new System.Drawing.Size(160, 29);
            chkShowCropRegion.TabIndex = 14;
            chkShowCropRegion.Text = "Show Crop Box";
            chkShowCropRegion.UseVisualStyleBackColor = true;
            chkShowCropRegion.CheckedChanged += new EventHandler(chkShowCropRegion_CheckedChanged);
            // 
            // chkKeepAspectRatio
            // 
            chkKeepAspectRatio.AutoSize = true;
            chkKeepAspectRatio.Checked = true;
            chkKeepAspectRatio.CheckState = CheckState.Checked;
            chkKeepAspectRatio.Location = new System.Drawing.Point(17, 130);
            chkKeepAspectRatio.Margin = new Padding(4, 5, 4, 5);
            chkKeepAspectRatio.Name = "chkKeepAspectRatio";
            chkKeepAspectRatio.Size = new System.Drawing.Size(182, 29);
            chkKeepAspectRatio.TabIndex = 13;
            chkKeepAspectRatio.Text = "Keep Aspect Ratio";
            chkKeepAspectRatio.UseVisualStyleBackColor = true;
            chkKeepAspectRatio.CheckedChanged += new EventHandler(chkKeepAspectRatio_CheckedChanged);
            // 
            // btnSaveRatio
            // 
            btnSaveRatio.Anchor = AnchorStyles.Top;
            btnSaveRatio.Image = Resources.floppy;
            btnSaveRatio.Location = new System.Drawing.Point(423, 80);
            btnSaveRatio.Margin = new Padding(4, 5, 4, 5);
            btnSaveRatio.Name = "btnSaveRatio";
            btnSaveRatio.Size = new System.Drawing.Size(43, 42);
            btnSaveRatio.TabIndex = 12;
            btnSaveRatio.UseVisualStyleBackColor = true;
            btnSaveRatio.Click += new EventHandler(btnSaveRatio_Click);
            // 
            // btnReset
            // 
            btnReset.Anchor = AnchorStyles.Top;
            btnReset.Image = Resources.x;
            btnReset.Location = new System.Drawing.Point(526, 18);
            btnReset.Margin = new Padding(4, 5, 4, 5);
            btnReset.Name = "btnReset";
            btnReset.Size = new System.Drawing.Size(43, 42);
            btnReset.TabIndex = 11;
            btnReset.UseVisualStyleBackColor = true;
            btnReset.Click += new EventHandler(btnReset_Click);
            // 
            // btnRotateRight
            // 
            btnRotateRight.Anchor = AnchorStyles.Top;
            btnRotateRight.Image = Resources.arrow_clockwise;
            btnRotateRight.Location = new System.Drawing.Point(474, 18);
            btnRotateRight.Margin = new Padding(4, 5, 4, 5);
            btnRotateRight.Name = "btnRotateRight";
            btnRotateRight.Size = new System.Drawing.Size(43, 42);
            btnRotateRight.TabIndex = 10;
            btnRotateRight.UseVisualStyleBackColor = true;
            btnRotateRight.Click += new EventHandler(btnRotate90Right_Click);
            // 
            // btnRotateLeft
            // 
            btnRotateLeft.Anchor = AnchorStyles.Top;
            btnRotateLeft.Image = Resources.arrow_counterclockwise;
            btnRotateLeft.Location = new System.Drawing.Point(423, 18);
            btnRotateLeft.Margin = new Padding(4, 5, 4, 5);
            btnRotateLeft.Name = "btnRotateLeft";
            btnRotateLeft.Size = new System.Drawing.Size(43, 42);
            btnRotateLeft.TabIndex = 9;
            btnRotateLeft.UseVisualStyleBackColor = true;
            btnRotateLeft.Click += new EventHandler(btnRotate90Left_Click);
            // 
            // btnApplyRotate
            // 
            btnApplyRotate.Location = new System.Drawing.Point(309, 18);
            btnApplyRotate.Margin = new Padding(4, 5, 4, 5);
            btnApplyRotate.Name = "btnApplyRotate";
            btnApplyRotate.Size = new System.Drawing.Size(107, 38);
            btnApplyRotate.TabIndex = 8;
            btnApplyRotate.Text = "Apply";
            btnApplyRotate.UseVisualStyleBackColor = true;
            btnApplyRotate.Click += new EventHandler(btnApplyRotate_Click);
            // 
            // nupRotate
            // 
            nupRotate.Increment = new decimal(new int[] { 5, 0, 0, 0 });
            nupRotate.Location = new System.Drawing.Point(219, 18);
            nupRotate.Margin = new Padding(4, 5, 4, 5);
            nupRotate.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            nupRotate.Name = "nupRotate";
            nupRotate.Size = new System.Drawing.Size(81, 31);
            nupRotate.TabIndex = 7;
            // 
            // lblRotate
            // 
            lblRotate.AutoSize = true;
            lblRotate.Location = new System.Drawing.Point(17, 22);
            lblRotate.Margin = new Padding(4, 0, 4, 0);
            lblRotate.Name = "lblRotate";
            lblRotate.Size = new System.Drawing.Size(205, 25);
            lblRotate.TabIndex = 6;
            lblRotate.Text = "Rotate in ° (ex: -90, 180):";
            // 
            // btnApplyRatio
            // 
            btnApplyRatio.Location = new System.Drawing.Point(309, 82);
            btnApplyRatio.Margin = new Padding(4, 5, 4, 5);
            btnApplyRatio.Name = "btnApplyRatio";
            btnApplyRatio.Size = new System.Drawing.Size(107, 38);
            btnApplyRatio.TabIndex = 5;
            btnApplyRatio.Text = "Apply";
            btnApplyRatio.UseVisualStyleBackColor = true;
            btnApplyRatio.Click += new EventHandler(btnApplyRatio_Click);
            // 
            // nupHeight
            // 
            nupHeight.Location = new System.Drawing.Point(219, 82);
            nupHeight.Margin = new Padding(4, 5, 4, 5);
            nupHeight.Maximum = new decimal(new int[] { 9999999, 0, 0, 0 });
            nupHeight.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nupHeight.Name = "nupHeight";
            nupHeight.Size = new System.Drawing.Size(81, 31);
            nupHeight.TabIndex = 4;
            nupHeight.Value = new decimal(new int[] { 120, 0, 0, 0 });
            // 
            // nupWidth
            // 
            nupWidth.Location = new System.Drawing.Point(129, 82);
            nupWidth.Margin = new Padding(4, 5, 4, 5);
            nupWidth.Maximum = new decimal(new int[] { 9999999, 0, 0, 0 });
            nupWidth.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nupWidth.Name = "nupWidth";
            nupWidth.Size = new System.Drawing.Size(81, 31);
            nupWidth.TabIndex = 3;
            nupWidth.Value = new decimal(new int[] { 120, 0, 0, 0 });
            // 
            // lblRatio
            // 
            lblRatio.AutoSize = true;
            lblRatio.Location = new System.Drawing.Point(17, 85);
            lblRatio.Margin = new Padding(4, 0, 4, 0);
            lblRatio.Name = "lblRatio";
            lblRatio.Size = new System.Drawing.Size(57, 25);
            lblRatio.TabIndex = 2;
            lblRatio.Text = "Ratio:";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top;
            btnCancel.Location = new System.Drawing.Point(539, 155);
            btnCancel.Margin = new Padding(4, 5, 4, 5);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(107, 38);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "&Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Top;
            btnOk.Location = new System.Drawing.Point(307, 155);
            btnOk.Margin = new Padding(4, 5, 4, 5);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(107, 38);
            btnOk.TabIndex = 0;
            btnOk.Text = "&OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);
            
            // 
            // imageCropControl1
            // 
            imageCropControl1.BackgroundImageLayout = ImageLayout.Stretch;
            imageCropControl1.ContextMenuStrip = contextMenuActions;
            imageCropControl1.CropAreaLocation = new System.Drawing.Point(38, 38);
            imageCropControl1.CropAreaSize = new System.Drawing.Size(75, 75);
            imageCropControl1.CroppedImageSize = new System.Drawing.Size(0, 0);
            imageCropControl1.CurrentRatio = 1D;
            imageCropControl1.Dock = DockStyle.Fill;
            imageCropControl1.ImageDisplaySize = new System.Drawing.Size(0, 0);
            imageCropControl1.KeepAspectRatio = true;
            imageCropControl1.Location = new System.Drawing.Point(0, 0);
            imageCropControl1.Margin = new Padding(6, 5, 6, 5);
            imageCropControl1.Name = "imageCropControl1";
            imageCropControl1.PenColor = Color.Maroon;
            imageCropControl1.ShowCropRegion = true;
            imageCropControl1.Size = new System.Drawing.Size(429, 500);
            imageCropControl1.SourceImage = null;
            imageCropControl1.TabIndex = 4;
            // 
            // contextMenuActions
            // 
            contextMenuActions.ImageScalingSize = new System.Drawing.Size(24, 24);
            contextMenuActions.Items.AddRange(new ToolStripItem[] { btnRotate90Left, btnRotate90Right, btnRotate180, btnReset2, loadImageFromToolStripMenuItem, saveImageToToolStripMenuItem });
            contextMenuActions.Name = "contextMenuActions";
            contextMenuActions.Size = new System.Drawing.Size(238, 196);
            // 
            // btnRotate90Left
            // 
            btnRotate90Left.Name = "btnRotate90Left";
            btnRotate90Left.Size = new System.Drawing.Size(237, 32);
            btnRotate90Left.Text = "Rotate 90° Left";
            btnRotate90Left.Click += new System.EventHandler(this.btnRotate90Left_Click);
            // 
            // btnRotate90Right
            // 
            btnRotate90Right.Name = "btnRotate90Right";
            btnRotate90Right.Size = new System.Drawing.Size(237, 32);
            btnRotate90Right.Text = "Rotate 90° Right";
            btnRotate90Right.Click += new System.EventHandler(this.btnRotate90Right_Click);
            // 
            // btnRotate180
            // 
            btnRotate180.Name = "btnRotate180";
            btnRotate180.Size = new System.Drawing.Size(237, 32);
            btnRotate180.Text = "Rotate 180°";
            btnRotate180.Click += new System.EventHandler(this.btnRotate180_Click);
            // 
            // btnReset2
            // 
            btnReset2.Name = "btnReset2";
            btnReset2.Size = new System.Drawing.Size(237, 32);
            btnReset2.Text = "Reset";
            btnReset2.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // loadImageFromToolStripMenuItem
            // 
            loadImageFromToolStripMenuItem.Name = "loadImageFromToolStripMenuItem";
            loadImageFromToolStripMenuItem.Size = new System.Drawing.Size(237, 32);
            loadImageFromToolStripMenuItem.Text = "Load Image From...";
            loadImageFromToolStripMenuItem.Click += new System.EventHandler(this.loadImageFromToolStripMenuItem_Click);
            // 
            // saveImageToToolStripMenuItem
            // 
            saveImageToToolStripMenuItem.Name = "saveImageToToolStripMenuItem";
            saveImageToToolStripMenuItem.Size = new System.Drawing.Size(237, 32);
            saveImageToToolStripMenuItem.Text = "Save Image To...";
            saveImageToToolStripMenuItem.Click += new System.EventHandler(this.saveImageToToolStripMenuItem_Click);
            // 
            // ResizeImageForm
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(663, 713);
            Controls.Add(imageCropControl1);
            Controls.Add(gpActions);
            Controls.Add(panelButtons);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ResizeImageForm";
            Text = "Resize Image";
            Load += new EventHandler(ResizeImageForm_Load);
            KeyPress += new KeyPressEventHandler(ResizeImageForm_KeyPress);
            gpActions.ResumeLayout(false);
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)nupRotate).EndInit();
            ((System.ComponentModel.ISupportInitialize)nupHeight).EndInit();
            ((System.ComponentModel.ISupportInitialize)nupWidth).EndInit();
            contextMenuActions.ResumeLayout(false);
            ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Holds the context menu, so Dispose can release it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private GroupBox gpActions;
        private Panel panelButtons;
        private NumericUpDown nupRotate;
        private Label lblRotate;
        private Button btnApplyRatio;
        private NumericUpDown nupHeight;
        private NumericUpDown nupWidth;
        private Label lblRatio;
        private Button btnCancel;
        private Button btnOk;
        private Button btnApplyRotate;
        private Panel panelPreview;
        /// <summary>
        /// Does the cropping, rotation and display. This form passes user actions to it and reads
        /// CroppedImage and CurrentImageView from it.
        /// </summary>
        private ResizeImageCropControl imageCropControl1;
        private Button btnSaveRatio;
        private Button btnReset;
        private Button btnRotateRight;
        private Button btnRotateLeft;
        private CheckBox chkShowCropRegion;
        private CheckBox chkKeepAspectRatio;
        private ContextMenuStrip contextMenuActions;
        private ToolStripMenuItem btnRotate180;
        private ToolStripMenuItem btnRotate90Left;
        private ToolStripMenuItem btnRotate90Right;
        private ToolStripMenuItem btnReset2;
        private ToolStripMenuItem loadImageFromToolStripMenuItem;
        private ToolStripMenuItem saveImageToToolStripMenuItem;
        private Button btnAutoDetect;
        private Button btnIgnore;
    }
}
