namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls;

partial class TemplateEnrollForm
{
	private System.ComponentModel.IContainer components = null;

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplateEnrollForm));
		this.btnCancel = new System.Windows.Forms.Button();
		this.progressQuality = new System.Windows.Forms.ProgressBar();
		this.textQuality = new System.Windows.Forms.TextBox();
		this.textStatus = new System.Windows.Forms.TextBox();
		this.display = new System.Windows.Forms.PictureBox();
		this.lblDataSource = new System.Windows.Forms.Label();
		((System.ComponentModel.ISupportInitialize)(this.display)).BeginInit();
		this.SuspendLayout();
		// 
		// btnCancel
		// 
		resources.ApplyResources(this.btnCancel, "btnCancel");
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Name = "btnCancel";
		this.btnCancel.UseVisualStyleBackColor = true;
		this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
		// 
		// progressQuality
		// 
		resources.ApplyResources(this.progressQuality, "progressQuality");
		this.progressQuality.Maximum = 120;
		this.progressQuality.Name = "progressQuality";
		this.progressQuality.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		// 
		// textQuality
		// 
		resources.ApplyResources(this.textQuality, "textQuality");
		this.textQuality.Name = "textQuality";
		this.textQuality.ReadOnly = true;
		// 
		// textStatus
		// 
		resources.ApplyResources(this.textStatus, "textStatus");
		this.textStatus.Name = "textStatus";
		this.textStatus.ReadOnly = true;
		// 
		// display
		// 
		this.display.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		resources.ApplyResources(this.display, "display");
		this.display.Name = "display";
		this.display.TabStop = false;
		// 
		// lblDataSource
		// 
		resources.ApplyResources(this.lblDataSource, "lblDataSource");
		this.lblDataSource.Name = "lblDataSource";
		// 
		// TemplateEnrollForm
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.btnCancel;
		this.ControlBox = false;
		this.Controls.Add(this.lblDataSource);
		this.Controls.Add(this.progressQuality);
		this.Controls.Add(this.textQuality);
		this.Controls.Add(this.textStatus);
		this.Controls.Add(this.display);
		this.Controls.Add(this.btnCancel);
		this.DoubleBuffered = true;
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "TemplateEnrollForm";
		this.TopMost = true;
		((System.ComponentModel.ISupportInitialize)(this.display)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	private System.Windows.Forms.Button btnCancel;
	private System.Windows.Forms.ProgressBar progressQuality;
	private System.Windows.Forms.TextBox textQuality;
	private System.Windows.Forms.TextBox textStatus;
	private System.Windows.Forms.PictureBox display;
	private System.Windows.Forms.Label lblDataSource;
}
