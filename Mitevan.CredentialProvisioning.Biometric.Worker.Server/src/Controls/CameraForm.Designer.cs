namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls
{
    partial class CameraForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox gpSettings;
        private System.Windows.Forms.PictureBox pictureCamera;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnTakeSnapshot;
        private System.Windows.Forms.ComboBox cbDevice;
        private System.Windows.Forms.Label lblDevice;
        private System.Windows.Forms.Panel panelButtons;

        private void InitializeComponent()
        {
            gpSettings = new System.Windows.Forms.GroupBox();
            cbDevice = new System.Windows.Forms.ComboBox();
            lblDevice = new System.Windows.Forms.Label();
            btnCancel = new System.Windows.Forms.Button();
            btnTakeSnapshot = new System.Windows.Forms.Button();
            pictureCamera = new System.Windows.Forms.PictureBox();
            panelButtons = new System.Windows.Forms.Panel();
            gpSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureCamera).BeginInit();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // gpSettings
            // 
            gpSettings.Controls.Add(cbDevice);
            gpSettings.Controls.Add(lblDevice);
            gpSettings.Dock = System.Windows.Forms.DockStyle.Top;
            gpSettings.Location = new System.Drawing.Point(0, 0);
            gpSettings.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            gpSettings.Name = "gpSettings";
            gpSettings.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            gpSettings.Size = new System.Drawing.Size(382, 66);
            gpSettings.TabIndex = 0;
            gpSettings.TabStop = false;
            gpSettings.Text = "Settings";
            // 
            // cbDevice
            // 
            cbDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cbDevice.FormattingEnabled = true;
            cbDevice.Location = new System.Drawing.Point(60, 18);
            cbDevice.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            cbDevice.Name = "cbDevice";
            cbDevice.Size = new System.Drawing.Size(191, 23);
            cbDevice.TabIndex = 1;
            cbDevice.SelectedIndexChanged += cbDevice_SelectedIndexChanged;
            // 
            // lblDevice
            // 
            lblDevice.AutoSize = true;
            lblDevice.Location = new System.Drawing.Point(8, 20);
            lblDevice.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            lblDevice.Name = "lblDevice";
            lblDevice.Size = new System.Drawing.Size(45, 15);
            lblDevice.TabIndex = 0;
            lblDevice.Text = "Device:";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
            btnCancel.Location = new System.Drawing.Point(190, 7);
            btnCancel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(125, 41);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // btnTakeSnapshot
            // 
            btnTakeSnapshot.Anchor = System.Windows.Forms.AnchorStyles.None;
            btnTakeSnapshot.Location = new System.Drawing.Point(61, 7);
            btnTakeSnapshot.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            btnTakeSnapshot.Name = "btnTakeSnapshot";
            btnTakeSnapshot.Size = new System.Drawing.Size(125, 41);
            btnTakeSnapshot.TabIndex = 0;
            btnTakeSnapshot.Text = "Take Snapshot";
            btnTakeSnapshot.UseVisualStyleBackColor = true;
            btnTakeSnapshot.Click += btnTakeSnapshot_Click;
            // 
            // pictureCamera
            // 
            pictureCamera.Dock = System.Windows.Forms.DockStyle.Fill;
            pictureCamera.Location = new System.Drawing.Point(0, 66);
            pictureCamera.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            pictureCamera.Name = "pictureCamera";
            pictureCamera.Size = new System.Drawing.Size(382, 184);
            pictureCamera.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            pictureCamera.TabIndex = 2;
            pictureCamera.TabStop = false;
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Controls.Add(btnTakeSnapshot);
            panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelButtons.Location = new System.Drawing.Point(0, 250);
            panelButtons.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new System.Drawing.Size(382, 55);
            panelButtons.TabIndex = 3;
            // 
            // CameraForm
            // 
            AcceptButton = btnTakeSnapshot;
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(382, 305);
            Controls.Add(pictureCamera);
            Controls.Add(panelButtons);
            Controls.Add(gpSettings);
            Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            Name = "CameraForm";
            Text = "Camera";
            FormClosing += CameraForm_FormClosing;
            Load += CameraForm_Load;
            gpSettings.ResumeLayout(false);
            gpSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureCamera).EndInit();
            panelButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
