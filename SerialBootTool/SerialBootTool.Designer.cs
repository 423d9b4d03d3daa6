namespace SerialBootTool
{
    partial class SerialBootTool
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialBootTool));
            this.gbImageSelect = new System.Windows.Forms.GroupBox();
            this.lblImageFilename = new System.Windows.Forms.Label();
            this.tbImageFile = new System.Windows.Forms.TextBox();
            this.btnSelectFile = new System.Windows.Forms.Button();
            this.gbSerialBootPort = new System.Windows.Forms.GroupBox();
            this.lblComPortInfo = new System.Windows.Forms.Label();
            this.tbComPortInfo = new System.Windows.Forms.TextBox();
            this.btnPortSettings = new System.Windows.Forms.Button();
            this.btnOpenClose = new System.Windows.Forms.Button();
            this.ssSerialBootTool = new System.Windows.Forms.StatusStrip();
            this.tsslOperationStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslDeviceFamily = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsslPortStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbProgressBar = new System.Windows.Forms.ProgressBar();
            this.cbNoResetVectorVerify = new System.Windows.Forms.CheckBox();
            this.btnLoadImage = new System.Windows.Forms.Button();
            this.btnEncryptImage = new System.Windows.Forms.Button();
            this.gbImageTransfer = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.msSerialBootTool = new System.Windows.Forms.MenuStrip();
            this.tsmiFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPortSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiSelectDeviceFamily = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiInvalidateImage = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiUseOperationsLog = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAboutSerialBootTool = new System.Windows.Forms.ToolStripMenuItem();
            this.gbImageSelect.SuspendLayout();
            this.gbSerialBootPort.SuspendLayout();
            this.ssSerialBootTool.SuspendLayout();
            this.gbImageTransfer.SuspendLayout();
            this.msSerialBootTool.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbImageSelect
            // 
            this.gbImageSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbImageSelect.Controls.Add(this.lblImageFilename);
            this.gbImageSelect.Controls.Add(this.tbImageFile);
            this.gbImageSelect.Controls.Add(this.btnSelectFile);
            this.gbImageSelect.Location = new System.Drawing.Point(22, 36);
            this.gbImageSelect.Name = "gbImageSelect";
            this.gbImageSelect.Size = new System.Drawing.Size(630, 66);
            this.gbImageSelect.TabIndex = 17;
            this.gbImageSelect.TabStop = false;
            this.gbImageSelect.Text = "Image File Selection";
            // 
            // lblImageFilename
            // 
            this.lblImageFilename.AutoSize = true;
            this.lblImageFilename.Location = new System.Drawing.Point(41, 29);
            this.lblImageFilename.Name = "lblImageFilename";
            this.lblImageFilename.Size = new System.Drawing.Size(84, 13);
            this.lblImageFilename.TabIndex = 19;
            this.lblImageFilename.Text = "Image Filename:";
            // 
            // tbImageFile
            // 
            this.tbImageFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbImageFile.Location = new System.Drawing.Point(147, 26);
            this.tbImageFile.Name = "tbImageFile";
            this.tbImageFile.ReadOnly = true;
            this.tbImageFile.Size = new System.Drawing.Size(360, 20);
            this.tbImageFile.TabIndex = 2;
            this.tbImageFile.TabStop = false;
            // 
            // btnSelectFile
            // 
            this.btnSelectFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectFile.Location = new System.Drawing.Point(523, 23);
            this.btnSelectFile.Name = "btnSelectFile";
            this.btnSelectFile.Size = new System.Drawing.Size(89, 23);
            this.btnSelectFile.TabIndex = 3;
            this.btnSelectFile.Text = "Select File";
            this.btnSelectFile.UseVisualStyleBackColor = true;
            this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
            // 
            // gbSerialBootPort
            // 
            this.gbSerialBootPort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbSerialBootPort.Controls.Add(this.lblComPortInfo);
            this.gbSerialBootPort.Controls.Add(this.tbComPortInfo);
            this.gbSerialBootPort.Controls.Add(this.btnPortSettings);
            this.gbSerialBootPort.Controls.Add(this.btnOpenClose);
            this.gbSerialBootPort.Location = new System.Drawing.Point(22, 109);
            this.gbSerialBootPort.MinimumSize = new System.Drawing.Size(631, 66);
            this.gbSerialBootPort.Name = "gbSerialBootPort";
            this.gbSerialBootPort.Size = new System.Drawing.Size(631, 66);
            this.gbSerialBootPort.TabIndex = 18;
            this.gbSerialBootPort.TabStop = false;
            this.gbSerialBootPort.Text = "Serial Boot Port Settings";
            // 
            // lblComPortInfo
            // 
            this.lblComPortInfo.AutoSize = true;
            this.lblComPortInfo.Location = new System.Drawing.Point(41, 28);
            this.lblComPortInfo.Name = "lblComPortInfo";
            this.lblComPortInfo.Size = new System.Drawing.Size(74, 13);
            this.lblComPortInfo.TabIndex = 4;
            this.lblComPortInfo.Text = "Com Port Info:";
            // 
            // tbComPortInfo
            // 
            this.tbComPortInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbComPortInfo.Location = new System.Drawing.Point(147, 25);
            this.tbComPortInfo.Name = "tbComPortInfo";
            this.tbComPortInfo.ReadOnly = true;
            this.tbComPortInfo.Size = new System.Drawing.Size(302, 20);
            this.tbComPortInfo.TabIndex = 5;
            this.tbComPortInfo.TabStop = false;
            // 
            // btnPortSettings
            // 
            this.btnPortSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPortSettings.Location = new System.Drawing.Point(460, 23);
            this.btnPortSettings.Name = "btnPortSettings";
            this.btnPortSettings.Size = new System.Drawing.Size(89, 23);
            this.btnPortSettings.TabIndex = 6;
            this.btnPortSettings.Text = "Port Settings";
            this.btnPortSettings.UseVisualStyleBackColor = true;
            this.btnPortSettings.Click += new System.EventHandler(this.btnPortSettings_Click);
            // 
            // btnOpenClose
            // 
            this.btnOpenClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenClose.Location = new System.Drawing.Point(555, 22);
            this.btnOpenClose.Name = "btnOpenClose";
            this.btnOpenClose.Size = new System.Drawing.Size(60, 25);
            this.btnOpenClose.TabIndex = 18;
            this.btnOpenClose.Text = "Open";
            this.btnOpenClose.UseVisualStyleBackColor = true;
            this.btnOpenClose.Click += new System.EventHandler(this.btnOpenClose_Click);
            // 
            // ssSerialBootTool
            // 
            this.ssSerialBootTool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsslOperationStatus,
            this.tsslDeviceFamily,
            this.tsslPortStatus});
            this.ssSerialBootTool.Location = new System.Drawing.Point(0, 300);
            this.ssSerialBootTool.Name = "ssSerialBootTool";
            this.ssSerialBootTool.ShowItemToolTips = true;
            this.ssSerialBootTool.Size = new System.Drawing.Size(673, 24);
            this.ssSerialBootTool.TabIndex = 19;
            this.ssSerialBootTool.Text = "ssSerialBootTool";
            // 
            // tsslOperationStatus
            // 
            this.tsslOperationStatus.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.tsslOperationStatus.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.tsslOperationStatus.Name = "tsslOperationStatus";
            this.tsslOperationStatus.Size = new System.Drawing.Size(486, 19);
            this.tsslOperationStatus.Spring = true;
            this.tsslOperationStatus.Text = "tsslOperationStatus";
            this.tsslOperationStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tsslDeviceFamily
            // 
            this.tsslDeviceFamily.AutoSize = false;
            this.tsslDeviceFamily.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
            this.tsslDeviceFamily.Name = "tsslDeviceFamily";
            this.tsslDeviceFamily.Size = new System.Drawing.Size(90, 19);
            this.tsslDeviceFamily.Text = "tsslDeviceFamily";
            // 
            // tsslPortStatus
            // 
            this.tsslPortStatus.AutoSize = false;
            this.tsslPortStatus.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.tsslPortStatus.Name = "tsslPortStatus";
            this.tsslPortStatus.Size = new System.Drawing.Size(82, 19);
            this.tsslPortStatus.Text = "tsslPortStatus";
            // 
            // pbProgressBar
            // 
            this.pbProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbProgressBar.Location = new System.Drawing.Point(20, 58);
            this.pbProgressBar.Name = "pbProgressBar";
            this.pbProgressBar.Size = new System.Drawing.Size(592, 23);
            this.pbProgressBar.TabIndex = 20;
            // 
            // cbNoResetVectorVerify
            // 
            this.cbNoResetVectorVerify.AutoSize = true;
            this.cbNoResetVectorVerify.Location = new System.Drawing.Point(20, 27);
            this.cbNoResetVectorVerify.Name = "cbNoResetVectorVerify";
            this.cbNoResetVectorVerify.Size = new System.Drawing.Size(215, 17);
            this.cbNoResetVectorVerify.TabIndex = 21;
            this.cbNoResetVectorVerify.Text = "No Reset Vector Verification (8051 only)";
            this.cbNoResetVectorVerify.UseVisualStyleBackColor = true;
            // 
            // btnLoadImage
            // 
            this.btnLoadImage.AccessibleDescription = "";
            this.btnLoadImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadImage.Location = new System.Drawing.Point(414, 23);
            this.btnLoadImage.Name = "btnLoadImage";
            this.btnLoadImage.Size = new System.Drawing.Size(96, 23);
            this.btnLoadImage.TabIndex = 22;
            this.btnLoadImage.Text = "Load Image";
            this.btnLoadImage.UseVisualStyleBackColor = true;
            this.btnLoadImage.Click += new System.EventHandler(this.btnLoadImage_Click);
            // 
            // btnEncryptImage
            // 
            this.btnEncryptImage.AccessibleDescription = "";
            this.btnEncryptImage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEncryptImage.Location = new System.Drawing.Point(311, 23);
            this.btnEncryptImage.Name = "btnEncryptImage";
            this.btnEncryptImage.Size = new System.Drawing.Size(96, 23);
            this.btnEncryptImage.TabIndex = 23;
            this.btnEncryptImage.Text = "Encrypt Image";
            this.btnEncryptImage.UseVisualStyleBackColor = true;
            this.btnEncryptImage.Click += new System.EventHandler(this.btnEncryptImage_Click);
            // 
            // gbImageTransfer
            // 
            this.gbImageTransfer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbImageTransfer.Controls.Add(this.btnCancel);
            this.gbImageTransfer.Controls.Add(this.btnEncryptImage);
            this.gbImageTransfer.Controls.Add(this.pbProgressBar);
            this.gbImageTransfer.Controls.Add(this.cbNoResetVectorVerify);
            this.gbImageTransfer.Controls.Add(this.btnLoadImage);
            this.gbImageTransfer.Location = new System.Drawing.Point(22, 183);
            this.gbImageTransfer.Name = "gbImageTransfer";
            this.gbImageTransfer.Size = new System.Drawing.Size(629, 100);
            this.gbImageTransfer.TabIndex = 24;
            this.gbImageTransfer.TabStop = false;
            this.gbImageTransfer.Text = "Image Transfer";
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = "";
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(516, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(96, 23);
            this.btnCancel.TabIndex = 24;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // msSerialBootTool
            // 
            this.msSerialBootTool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFile,
            this.tsmiOptions,
            this.tsmiAbout});
            this.msSerialBootTool.Location = new System.Drawing.Point(0, 0);
            this.msSerialBootTool.Name = "msSerialBootTool";
            this.msSerialBootTool.Size = new System.Drawing.Size(673, 24);
            this.msSerialBootTool.TabIndex = 25;
            this.msSerialBootTool.Text = "menuStrip1";
            // 
            // tsmiFile
            // 
            this.tsmiFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiExit});
            this.tsmiFile.Name = "tsmiFile";
            this.tsmiFile.Size = new System.Drawing.Size(37, 20);
            this.tsmiFile.Text = "&File";
            // 
            // tsmiExit
            // 
            this.tsmiExit.Name = "tsmiExit";
            this.tsmiExit.Size = new System.Drawing.Size(92, 22);
            this.tsmiExit.Text = "E&xit";
            this.tsmiExit.Click += new System.EventHandler(this.tsmiExit_Click);
            // 
            // tsmiOptions
            // 
            this.tsmiOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiPortSettings,
            this.toolStripSeparator1,
            this.tsmiSelectDeviceFamily,
            this.tsmiInvalidateImage,
            this.toolStripSeparator2,
            this.tsmiUseOperationsLog});
            this.tsmiOptions.Name = "tsmiOptions";
            this.tsmiOptions.Size = new System.Drawing.Size(61, 20);
            this.tsmiOptions.Text = "&Options";
            // 
            // tsmiPortSettings
            // 
            this.tsmiPortSettings.Name = "tsmiPortSettings";
            this.tsmiPortSettings.Size = new System.Drawing.Size(181, 22);
            this.tsmiPortSettings.Text = "&Port Settings";
            this.tsmiPortSettings.Click += new System.EventHandler(this.tsmiPortSettings_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(178, 6);
            // 
            // tsmiSelectDeviceFamily
            // 
            this.tsmiSelectDeviceFamily.Name = "tsmiSelectDeviceFamily";
            this.tsmiSelectDeviceFamily.Size = new System.Drawing.Size(181, 22);
            this.tsmiSelectDeviceFamily.Text = "&Select Device Family";
            this.tsmiSelectDeviceFamily.Click += new System.EventHandler(this.tsmiSelectDeviceFamily_Click);
            // 
            // tsmiInvalidateImage
            // 
            this.tsmiInvalidateImage.Name = "tsmiInvalidateImage";
            this.tsmiInvalidateImage.Size = new System.Drawing.Size(181, 22);
            this.tsmiInvalidateImage.Text = "&Invalidate Image";
            this.tsmiInvalidateImage.Click += new System.EventHandler(this.tsmiInvalidateImage_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(178, 6);
            // 
            // tsmiUseOperationsLog
            // 
            this.tsmiUseOperationsLog.Name = "tsmiUseOperationsLog";
            this.tsmiUseOperationsLog.Size = new System.Drawing.Size(181, 22);
            this.tsmiUseOperationsLog.Text = "&Use Operations Log";
            this.tsmiUseOperationsLog.Click += new System.EventHandler(this.tsmiUseOperationsLog_Click);
            // 
            // tsmiAbout
            // 
            this.tsmiAbout.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAboutSerialBootTool});
            this.tsmiAbout.Name = "tsmiAbout";
            this.tsmiAbout.Size = new System.Drawing.Size(52, 20);
            this.tsmiAbout.Text = "&About";
            // 
            // tsmiAboutSerialBootTool
            // 
            this.tsmiAboutSerialBootTool.Name = "tsmiAboutSerialBootTool";
            this.tsmiAboutSerialBootTool.Size = new System.Drawing.Size(187, 22);
            this.tsmiAboutSerialBootTool.Text = "&About SerialBootTool";
            this.tsmiAboutSerialBootTool.Click += new System.EventHandler(this.tsmiAboutSerialBootTool_Click);
            // 
            // SerialBootTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(673, 324);
            this.Controls.Add(this.msSerialBootTool);
            this.Controls.Add(this.gbImageTransfer);
            this.Controls.Add(this.ssSerialBootTool);
            this.Controls.Add(this.gbSerialBootPort);
            this.Controls.Add(this.gbImageSelect);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(689, 362);
            this.Name = "SerialBootTool";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SerialBootTool v0.0.0";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SerialBootTool_FormClosing);
            this.Load += new System.EventHandler(this.SerialBootTool_Load);
            this.Shown += new System.EventHandler(this.SerialBootTool_Shown);
            this.Resize += new System.EventHandler(this.SerialBootTool_Resize);
            this.gbImageSelect.ResumeLayout(false);
            this.gbImageSelect.PerformLayout();
            this.gbSerialBootPort.ResumeLayout(false);
            this.gbSerialBootPort.PerformLayout();
            this.ssSerialBootTool.ResumeLayout(false);
            this.ssSerialBootTool.PerformLayout();
            this.gbImageTransfer.ResumeLayout(false);
            this.gbImageTransfer.PerformLayout();
            this.msSerialBootTool.ResumeLayout(false);
            this.msSerialBootTool.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gbImageSelect;
        private System.Windows.Forms.TextBox tbImageFile;
        private System.Windows.Forms.Button btnSelectFile;
        private System.Windows.Forms.GroupBox gbSerialBootPort;
        private System.Windows.Forms.Label lblComPortInfo;
        private System.Windows.Forms.TextBox tbComPortInfo;
        private System.Windows.Forms.Button btnPortSettings;
        private System.Windows.Forms.Button btnOpenClose;
        private System.Windows.Forms.Label lblImageFilename;
        private System.Windows.Forms.StatusStrip ssSerialBootTool;
        private System.Windows.Forms.ToolStripStatusLabel tsslOperationStatus;
        private System.Windows.Forms.ToolStripStatusLabel tsslDeviceFamily;
        private System.Windows.Forms.ToolStripStatusLabel tsslPortStatus;
        private System.Windows.Forms.ProgressBar pbProgressBar;
        private System.Windows.Forms.CheckBox cbNoResetVectorVerify;
        private System.Windows.Forms.Button btnLoadImage;
        private System.Windows.Forms.Button btnEncryptImage;
        private System.Windows.Forms.GroupBox gbImageTransfer;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.MenuStrip msSerialBootTool;
        private System.Windows.Forms.ToolStripMenuItem tsmiFile;
        private System.Windows.Forms.ToolStripMenuItem tsmiExit;
        private System.Windows.Forms.ToolStripMenuItem tsmiOptions;
        private System.Windows.Forms.ToolStripMenuItem tsmiPortSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem tsmiUseOperationsLog;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem tsmiAbout;
        private System.Windows.Forms.ToolStripMenuItem tsmiAboutSerialBootTool;
        private System.Windows.Forms.ToolStripMenuItem tsmiSelectDeviceFamily;
        private System.Windows.Forms.ToolStripMenuItem tsmiInvalidateImage;
    }
}
