/*
 * Shows a borderless, top-most about window drawn over a product picture. The three-argument
 * constructor builds the designer controls and fills the two version labels. It then picks a
 * background bitmap from embedded resources by product name, sizes the form to that image, and
 * lays out the labels and OK button from the image's bottom-right corner. Clicking OK just closes
 * the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
	/// <summary>
	/// Summary description for FormAbout.
	/// </summary>
	public class FormAbout :  System.Windows.Forms.Form
	{
        internal System.Windows.Forms.Label Version2LBL;
        internal System.Windows.Forms.Label Version1LBL;
        private System.Windows.Forms.Button btnOK;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Does not call InitializeComponent, so the control fields stay null for instances built
		/// this way.
		/// </summary>
		public FormAbout()
		{
		}

        public FormAbout(string productName, string version1, string version2)
        {
            //
            // Required for Windows Form Designer support
            //

            InitializeComponent();

            Version1LBL.Text = version1;
            Version2LBL.Text = version2;

            int x1, x2;

            // Matching ignores case through ToUpper; a name outside the four cases keeps the
            // background set in InitializeComponent.
            switch (productName.ToUpper())
            {
                case "Z-NETWORK":
                    System.Resources.ResourceManager rm1 = new System.Resources.ResourceManager("EVTARIX.CommonLib.CC_ZNetwork_Splash", System.Reflection.Assembly.GetExecutingAssembly());
                    this.BackgroundImage = (Bitmap)(rm1.GetObject("CC_ZNetwork_Splash"));
                    break;
                case "Z-TOOL":
                    System.Resources.ResourceManager rm2 = new System.Resources.ResourceManager("EVTARIX.CommonLib.CC_ZTool_Splash", System.Reflection.Assembly.GetExecutingAssembly());
                    this.BackgroundImage = (Bitmap)(rm2.GetObject("CC_ZTool_Splash"));
                    break;
                case "Z-TOOL 2.0":
                    // Only this case appends text to the first label; it then reuses the Z-TOOL
                    // bitmap.
                    Version1LBL.Text += ".  Powered by EVTARIX Z-Architect.";
                    System.Resources.ResourceManager rm3 = new System.Resources.ResourceManager("EVTARIX.CommonLib.CC_ZTool_Splash", System.Reflection.Assembly.GetExecutingAssembly());
                    this.BackgroundImage = (Bitmap)(rm3.GetObject("CC_ZTool_Splash"));
                    break;
                case "Z-COMMANDER":
                    System.Resources.ResourceManager rm4 = new System.Resources.ResourceManager("EVTARIX.CommonLib.CC_ZCommander_Splash", System.Reflection.Assembly.GetExecutingAssembly());
                    this.BackgroundImage = (Bitmap)(rm4.GetObject("CC_ZCommander_Splash"));
                    break;
            }
            // The form takes the image's size, so every position set below is relative to the
            // chosen picture.
            this.Width = this.BackgroundImage.Width;
            this.Height = this.BackgroundImage.Height;

            // center labels
            x1 = (this.Width / 2) - (Version1LBL.Width / 2);
            // Centres each label: with a 520-wide image and a 150-wide label, x = 260 - 75 = 185;
            // integer division drops any half pixel.
            x2 = (this.Width / 2) - (Version2LBL.Width / 2);
            // The first label sits 50 pixels and the second 25 pixels above the bottom edge; the
            // OK button goes 75 pixels in from the right and 30 up.
            Version1LBL.Location = new Point(x1, this.Height - 50);
            Version2LBL.Location = new Point(x2, this.Height - 25);

            // move button
            btnOK.Location = new Point(this.Width - 75, this.Height - 30);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormAbout));
            this.Version2LBL = new System.Windows.Forms.Label();
            this.Version1LBL = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Version2LBL
            // 
            this.Version2LBL.AutoSize = true;
            this.Version2LBL.BackColor = System.Drawing.Color.Transparent;
            this.Version2LBL.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Version2LBL.ForeColor = System.Drawing.Color.Yellow;
            this.Version2LBL.Location = new System.Drawing.Point(190, 280);
            this.Version2LBL.Name = "Version2LBL";
            this.Version2LBL.Size = new System.Drawing.Size(103, 22);
            this.Version2LBL.TabIndex = 15;
            this.Version2LBL.Text = "Version 1.0.0";
            this.Version2LBL.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Version1LBL
            // 
            this.Version1LBL.AutoSize = true;
            this.Version1LBL.BackColor = System.Drawing.Color.Transparent;
            this.Version1LBL.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Version1LBL.ForeColor = System.Drawing.Color.Yellow;
            this.Version1LBL.Location = new System.Drawing.Point(185, 256);
            this.Version1LBL.Name = "Version1LBL";
            this.Version1LBL.Size = new System.Drawing.Size(150, 22);
            this.Version1LBL.TabIndex = 14;
            this.Version1LBL.Text = "ZigBee 1.0 Release";
            this.Version1LBL.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(373, 194);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(63, 20);
            this.btnOK.TabIndex = 18;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // FormAbout
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(519, 315);
            this.ControlBox = false;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.Version2LBL);
            this.Controls.Add(this.Version1LBL);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormAbout";
            this.TopMost = true;
            this.ResumeLayout(false);

		}
		#endregion

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }
	}
}
