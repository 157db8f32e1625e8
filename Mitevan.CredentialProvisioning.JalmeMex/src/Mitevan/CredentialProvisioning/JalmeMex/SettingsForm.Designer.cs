namespace Mitevan.CredentialProvisioning.JalmeMex
{
    partial class SettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.lblHostname = new System.Windows.Forms.Label();
            this.tbxHostname = new System.Windows.Forms.TextBox();
            this.lblHostPort = new System.Windows.Forms.Label();
            this.nupHostPort = new System.Windows.Forms.NumericUpDown();
            this.tbxCardPrinterName = new System.Windows.Forms.TextBox();
            this.lblCardPrinterName = new System.Windows.Forms.Label();
            this.tbxCardPrinterPrefix = new System.Windows.Forms.TextBox();
            this.lblCardPrinterPrefix = new System.Windows.Forms.Label();
            this.nupClientPort = new System.Windows.Forms.NumericUpDown();
            this.lblClientPort = new System.Windows.Forms.Label();
            this.chkEnableCapture = new System.Windows.Forms.CheckBox();
            this.tbxPhotoSource = new System.Windows.Forms.TextBox();
            this.lblSignatureSource = new System.Windows.Forms.Label();
            this.tbxSignatureSource = new System.Windows.Forms.TextBox();
            this.lblPhotoSource = new System.Windows.Forms.Label();
            this.tabServices = new System.Windows.Forms.TabControl();
            this.tabCardPrinter = new System.Windows.Forms.TabPage();
            this.tbxProductionSet = new System.Windows.Forms.TextBox();
            this.lblProductionSet = new System.Windows.Forms.Label();
            this.chkEnableCardPrinter = new System.Windows.Forms.CheckBox();
            this.tabCapture = new System.Windows.Forms.TabPage();
            this.tbxCaptureName = new System.Windows.Forms.TextBox();
            this.lblCaptureName = new System.Windows.Forms.Label();
            this.lblCapturePrefix = new System.Windows.Forms.Label();
            this.tbxCapturePrefix = new System.Windows.Forms.TextBox();
            this.tbxNameServiceLocationPrefix = new System.Windows.Forms.TextBox();
            this.lblNameServiceLocationPrefix = new System.Windows.Forms.Label();
            this.tbxNameServiceLocationPostfix = new System.Windows.Forms.TextBox();
            this.lblNameServiceLocationPostfix = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.tbxProductionSetField = new System.Windows.Forms.TextBox();
            this.lblProductionSetField = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nupHostPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nupClientPort)).BeginInit();
            this.tabServices.SuspendLayout();
            this.tabCardPrinter.SuspendLayout();
            this.tabCapture.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHostname
            // 
            this.lblHostname.Location = new System.Drawing.Point(-5, 6);
            this.lblHostname.Name = "lblHostname";
            this.lblHostname.Size = new System.Drawing.Size(201, 13);
            this.lblHostname.TabIndex = 0;
            this.lblHostname.Text = "Host-name (name of the AEOS server):";
            this.lblHostname.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbxHostname
            // 
            this.tbxHostname.Location = new System.Drawing.Point(202, 3);
            this.tbxHostname.Name = "tbxHostname";
            this.tbxHostname.Size = new System.Drawing.Size(198, 20);
            this.tbxHostname.TabIndex = 1;
            this.tbxHostname.Text = "localhost";
            // 
            // lblHostPort
            // 
            this.lblHostPort.Location = new System.Drawing.Point(16, 32);
            this.lblHostPort.Name = "lblHostPort";
            this.lblHostPort.Size = new System.Drawing.Size(180, 13);
            this.lblHostPort.TabIndex = 2;
            this.lblHostPort.Text = "Host-portnr (def.:3528):";
            this.lblHostPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nupHostPort
            // 
            this.nupHostPort.Location = new System.Drawing.Point(202, 29);
            this.nupHostPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nupHostPort.Name = "nupHostPort";
            this.nupHostPort.Size = new System.Drawing.Size(69, 20);
            this.nupHostPort.TabIndex = 3;
            this.nupHostPort.Value = new decimal(new int[] {
            3528,
            0,
            0,
            0});
            // 
            // tbxCardPrinterName
            // 
            this.tbxCardPrinterName.Location = new System.Drawing.Point(155, 31);
            this.tbxCardPrinterName.Name = "tbxCardPrinterName";
            this.tbxCardPrinterName.Size = new System.Drawing.Size(198, 20);
            this.tbxCardPrinterName.TabIndex = 5;
            // 
            // lblCardPrinterName
            // 
            this.lblCardPrinterName.Location = new System.Drawing.Point(31, 34);
            this.lblCardPrinterName.Name = "lblCardPrinterName";
            this.lblCardPrinterName.Size = new System.Drawing.Size(118, 13);
            this.lblCardPrinterName.TabIndex = 4;
            this.lblCardPrinterName.Text = "Card printer name:";
            this.lblCardPrinterName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbxCardPrinterPrefix
            // 
            this.tbxCardPrinterPrefix.Location = new System.Drawing.Point(155, 57);
            this.tbxCardPrinterPrefix.Name = "tbxCardPrinterPrefix";
            this.tbxCardPrinterPrefix.Size = new System.Drawing.Size(198, 20);
            this.tbxCardPrinterPrefix.TabIndex = 7;
            this.tbxCardPrinterPrefix.Text = "CardPrinter_";
            // 
            // lblCardPrinterPrefix
            // 
            this.lblCardPrinterPrefix.Location = new System.Drawing.Point(95, 60);
            this.lblCardPrinterPrefix.Name = "lblCardPrinterPrefix";
            this.lblCardPrinterPrefix.Size = new System.Drawing.Size(54, 13);
            this.lblCardPrinterPrefix.TabIndex = 6;
            this.lblCardPrinterPrefix.Text = "Prefix:";
            this.lblCardPrinterPrefix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nupClientPort
            // 
            this.nupClientPort.Location = new System.Drawing.Point(202, 55);
            this.nupClientPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nupClientPort.Name = "nupClientPort";
            this.nupClientPort.Size = new System.Drawing.Size(69, 20);
            this.nupClientPort.TabIndex = 11;
            this.nupClientPort.Value = new decimal(new int[] {
            3628,
            0,
            0,
            0});
            // 
            // lblClientPort
            // 
            this.lblClientPort.Location = new System.Drawing.Point(43, 58);
            this.lblClientPort.Name = "lblClientPort";
            this.lblClientPort.Size = new System.Drawing.Size(153, 13);
            this.lblClientPort.TabIndex = 10;
            this.lblClientPort.Text = "Client-portnr (def.:3628):";
            this.lblClientPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkEnableCapture
            // 
            this.chkEnableCapture.Location = new System.Drawing.Point(155, 6);
            this.chkEnableCapture.Name = "chkEnableCapture";
            this.chkEnableCapture.Size = new System.Drawing.Size(95, 19);
            this.chkEnableCapture.TabIndex = 13;
            this.chkEnableCapture.Text = "Enable Capture";
            // 
            // tbxPhotoSource
            // 
            this.tbxPhotoSource.Location = new System.Drawing.Point(155, 83);
            this.tbxPhotoSource.Name = "tbxPhotoSource";
            this.tbxPhotoSource.Size = new System.Drawing.Size(198, 20);
            this.tbxPhotoSource.TabIndex = 14;
            this.tbxPhotoSource.Text = "Webcam";
            // 
            // lblSignatureSource
            // 
            this.lblSignatureSource.Location = new System.Drawing.Point(45, 112);
            this.lblSignatureSource.Name = "lblSignatureSource";
            this.lblSignatureSource.Size = new System.Drawing.Size(104, 13);
            this.lblSignatureSource.TabIndex = 18;
            this.lblSignatureSource.Text = "Signature source:";
            this.lblSignatureSource.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbxSignatureSource
            // 
            this.tbxSignatureSource.Location = new System.Drawing.Point(155, 109);
            this.tbxSignatureSource.Name = "tbxSignatureSource";
            this.tbxSignatureSource.Size = new System.Drawing.Size(198, 20);
            this.tbxSignatureSource.TabIndex = 17;
            this.tbxSignatureSource.Text = "Signotec";
            // 
            // lblPhotoSource
            // 
            this.lblPhotoSource.Location = new System.Drawing.Point(64, 86);
            this.lblPhotoSource.Name = "lblPhotoSource";
            this.lblPhotoSource.Size = new System.Drawing.Size(85, 13);
            this.lblPhotoSource.TabIndex = 16;
            this.lblPhotoSource.Text = "Photo source:";
            this.lblPhotoSource.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tabServices
            // 
            this.tabServices.Controls.Add(this.tabCardPrinter);
            this.tabServices.Controls.Add(this.tabCapture);
            this.tabServices.Location = new System.Drawing.Point(7, 141);
            this.tabServices.Name = "tabServices";
            this.tabServices.SelectedIndex = 0;
            this.tabServices.Size = new System.Drawing.Size(393, 161);
            this.tabServices.TabIndex = 16;
            // 
            // tabCardPrinter
            // 
            this.tabCardPrinter.Controls.Add(this.tbxProductionSetField);
            this.tabCardPrinter.Controls.Add(this.lblProductionSetField);
            this.tabCardPrinter.Controls.Add(this.tbxProductionSet);
            this.tabCardPrinter.Controls.Add(this.lblProductionSet);
            this.tabCardPrinter.Controls.Add(this.chkEnableCardPrinter);
            this.tabCardPrinter.Controls.Add(this.tbxCardPrinterName);
            this.tabCardPrinter.Controls.Add(this.lblCardPrinterName);
            this.tabCardPrinter.Controls.Add(this.lblCardPrinterPrefix);
            this.tabCardPrinter.Controls.Add(this.tbxCardPrinterPrefix);
            this.tabCardPrinter.Location = new System.Drawing.Point(4, 22);
            this.tabCardPrinter.Name = "tabCardPrinter";
            this.tabCardPrinter.Padding = new System.Windows.Forms.Padding(3);
            this.tabCardPrinter.Size = new System.Drawing.Size(385, 135);
            this.tabCardPrinter.TabIndex = 0;
            this.tabCardPrinter.Text = "CardPrinter";
            this.tabCardPrinter.UseVisualStyleBackColor = true;
            // 
            // tbxProductionSet
            // 
            this.tbxProductionSet.Location = new System.Drawing.Point(155, 109);
            this.tbxProductionSet.Name = "tbxProductionSet";
            this.tbxProductionSet.Size = new System.Drawing.Size(198, 20);
            this.tbxProductionSet.TabIndex = 16;
            // 
            // lblProductionSet
            // 
            this.lblProductionSet.Location = new System.Drawing.Point(8, 112);
            this.lblProductionSet.Name = "lblProductionSet";
            this.lblProductionSet.Size = new System.Drawing.Size(141, 13);
            this.lblProductionSet.TabIndex = 15;
            this.lblProductionSet.Text = "Fixed Production Set:";
            this.lblProductionSet.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkEnableCardPrinter
            // 
            this.chkEnableCardPrinter.Location = new System.Drawing.Point(155, 6);
            this.chkEnableCardPrinter.Name = "chkEnableCardPrinter";
            this.chkEnableCardPrinter.Size = new System.Drawing.Size(113, 19);
            this.chkEnableCardPrinter.TabIndex = 14;
            this.chkEnableCardPrinter.Text = "Enable CardPrinter";
            // 
            // tabCapture
            // 
            this.tabCapture.Controls.Add(this.tbxCaptureName);
            this.tabCapture.Controls.Add(this.chkEnableCapture);
            this.tabCapture.Controls.Add(this.lblCaptureName);
            this.tabCapture.Controls.Add(this.lblCapturePrefix);
            this.tabCapture.Controls.Add(this.tbxCapturePrefix);
            this.tabCapture.Controls.Add(this.lblSignatureSource);
            this.tabCapture.Controls.Add(this.tbxSignatureSource);
            this.tabCapture.Controls.Add(this.lblPhotoSource);
            this.tabCapture.Controls.Add(this.tbxPhotoSource);
            this.tabCapture.Location = new System.Drawing.Point(4, 22);
            this.tabCapture.Name = "tabCapture";
            this.tabCapture.Padding = new System.Windows.Forms.Padding(3);
            this.tabCapture.Size = new System.Drawing.Size(385, 135);
            this.tabCapture.TabIndex = 1;
            this.tabCapture.Text = "Capture";
            this.tabCapture.UseVisualStyleBackColor = true;
            // 
            // tbxCaptureName
            // 
            this.tbxCaptureName.Location = new System.Drawing.Point(155, 31);
            this.tbxCaptureName.Name = "tbxCaptureName";
            this.tbxCaptureName.Size = new System.Drawing.Size(198, 20);
            this.tbxCaptureName.TabIndex = 20;
            // 
            // lblCaptureName
            // 
            this.lblCaptureName.Location = new System.Drawing.Point(29, 34);
            this.lblCaptureName.Name = "lblCaptureName";
            this.lblCaptureName.Size = new System.Drawing.Size(120, 13);
            this.lblCaptureName.TabIndex = 19;
            this.lblCaptureName.Text = "Capture name:";
            this.lblCaptureName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblCapturePrefix
            // 
            this.lblCapturePrefix.Location = new System.Drawing.Point(97, 60);
            this.lblCapturePrefix.Name = "lblCapturePrefix";
            this.lblCapturePrefix.Size = new System.Drawing.Size(52, 13);
            this.lblCapturePrefix.TabIndex = 21;
            this.lblCapturePrefix.Text = "Prefix:";
            this.lblCapturePrefix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbxCapturePrefix
            // 
            this.tbxCapturePrefix.Location = new System.Drawing.Point(155, 57);
            this.tbxCapturePrefix.Name = "tbxCapturePrefix";
            this.tbxCapturePrefix.Size = new System.Drawing.Size(198, 20);
            this.tbxCapturePrefix.TabIndex = 22;
            this.tbxCapturePrefix.Text = "capture_";
            // 
            // tbxNameServiceLocationPrefix
            // 
            this.tbxNameServiceLocationPrefix.Location = new System.Drawing.Point(202, 81);
            this.tbxNameServiceLocationPrefix.Name = "tbxNameServiceLocationPrefix";
            this.tbxNameServiceLocationPrefix.Size = new System.Drawing.Size(198, 20);
            this.tbxNameServiceLocationPrefix.TabIndex = 18;
            this.tbxNameServiceLocationPrefix.Text = "corbaloc";
            // 
            // lblNameServiceLocationPrefix
            // 
            this.lblNameServiceLocationPrefix.Location = new System.Drawing.Point(10, 84);
            this.lblNameServiceLocationPrefix.Name = "lblNameServiceLocationPrefix";
            this.lblNameServiceLocationPrefix.Size = new System.Drawing.Size(186, 13);
            this.lblNameServiceLocationPrefix.TabIndex = 17;
            this.lblNameServiceLocationPrefix.Text = "Name Service Location prefix:";
            this.lblNameServiceLocationPrefix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbxNameServiceLocationPostfix
            // 
            this.tbxNameServiceLocationPostfix.Location = new System.Drawing.Point(202, 107);
            this.tbxNameServiceLocationPostfix.Name = "tbxNameServiceLocationPostfix";
            this.tbxNameServiceLocationPostfix.Size = new System.Drawing.Size(198, 20);
            this.tbxNameServiceLocationPostfix.TabIndex = 20;
            this.tbxNameServiceLocationPostfix.Text = "JBoss/Naming/root";
            // 
            // lblNameServiceLocationPostfix
            // 
            this.lblNameServiceLocationPostfix.Location = new System.Drawing.Point(13, 110);
            this.lblNameServiceLocationPostfix.Name = "lblNameServiceLocationPostfix";
            this.lblNameServiceLocationPostfix.Size = new System.Drawing.Size(183, 13);
            this.lblNameServiceLocationPostfix.TabIndex = 19;
            this.lblNameServiceLocationPostfix.Text = "Name Service Location postfix:";
            this.lblNameServiceLocationPostfix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnOk);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 307);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(418, 39);
            this.panel1.TabIndex = 21;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(200, 6);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(50, 25);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOk.Location = new System.Drawing.Point(146, 6);
            this.btnOk.Margin = new System.Windows.Forms.Padding(2);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(50, 25);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // tbxProductionSetField
            // 
            this.tbxProductionSetField.Location = new System.Drawing.Point(155, 83);
            this.tbxProductionSetField.Name = "tbxProductionSetField";
            this.tbxProductionSetField.Size = new System.Drawing.Size(198, 20);
            this.tbxProductionSetField.TabIndex = 18;
            this.tbxProductionSetField.Text = "Layout";
            // 
            // lblProductionSetField
            // 
            this.lblProductionSetField.Location = new System.Drawing.Point(8, 86);
            this.lblProductionSetField.Name = "lblProductionSetField";
            this.lblProductionSetField.Size = new System.Drawing.Size(141, 13);
            this.lblProductionSetField.TabIndex = 17;
            this.lblProductionSetField.Text = "Production Set Field:";
            this.lblProductionSetField.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(418, 346);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tbxNameServiceLocationPostfix);
            this.Controls.Add(this.lblNameServiceLocationPostfix);
            this.Controls.Add(this.tbxNameServiceLocationPrefix);
            this.Controls.Add(this.lblNameServiceLocationPrefix);
            this.Controls.Add(this.tabServices);
            this.Controls.Add(this.nupHostPort);
            this.Controls.Add(this.lblHostPort);
            this.Controls.Add(this.tbxHostname);
            this.Controls.Add(this.lblHostname);
            this.Controls.Add(this.nupClientPort);
            this.Controls.Add(this.lblClientPort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SettingsForm";
            this.Text = "Settings";
            ((System.ComponentModel.ISupportInitialize)(this.nupHostPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nupClientPort)).EndInit();
            this.tabServices.ResumeLayout(false);
            this.tabCardPrinter.ResumeLayout(false);
            this.tabCardPrinter.PerformLayout();
            this.tabCapture.ResumeLayout(false);
            this.tabCapture.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblHostname;
        private System.Windows.Forms.TextBox tbxHostname;
        private System.Windows.Forms.Label lblHostPort;
        private System.Windows.Forms.NumericUpDown nupHostPort;
        private System.Windows.Forms.TextBox tbxCardPrinterName;
        private System.Windows.Forms.Label lblCardPrinterName;
        private System.Windows.Forms.TextBox tbxCardPrinterPrefix;
        private System.Windows.Forms.Label lblCardPrinterPrefix;
        private System.Windows.Forms.NumericUpDown nupClientPort;
        private System.Windows.Forms.Label lblClientPort;
        private System.Windows.Forms.CheckBox chkEnableCapture;
        private System.Windows.Forms.TextBox tbxPhotoSource;
        private System.Windows.Forms.Label lblPhotoSource;
        private System.Windows.Forms.Label lblSignatureSource;
        private System.Windows.Forms.TextBox tbxSignatureSource;
        private System.Windows.Forms.TabControl tabServices;
        private System.Windows.Forms.TabPage tabCardPrinter;
        private System.Windows.Forms.TabPage tabCapture;
        private System.Windows.Forms.TextBox tbxCaptureName;
        private System.Windows.Forms.Label lblCaptureName;
        private System.Windows.Forms.Label lblCapturePrefix;
        private System.Windows.Forms.TextBox tbxCapturePrefix;
        private System.Windows.Forms.CheckBox chkEnableCardPrinter;
        private System.Windows.Forms.TextBox tbxNameServiceLocationPrefix;
        private System.Windows.Forms.Label lblNameServiceLocationPrefix;
        private System.Windows.Forms.TextBox tbxNameServiceLocationPostfix;
        private System.Windows.Forms.Label lblNameServiceLocationPostfix;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.TextBox tbxProductionSet;
        private System.Windows.Forms.Label lblProductionSet;
		private System.Windows.Forms.TextBox tbxProductionSetField;
		private System.Windows.Forms.Label lblProductionSetField;
	}
}
