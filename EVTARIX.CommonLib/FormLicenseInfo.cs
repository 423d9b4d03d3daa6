using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
	/// <summary>
	/// Summary description for FormLicenseInfo.
	/// </summary>
	public class FormLicenseInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonRegister;
		private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Label labelExpiredInfo;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormLicenseInfo()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
            this.buttonRegister = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelExpiredInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonRegister
            // 
            this.buttonRegister.BackColor = System.Drawing.SystemColors.Control;
            this.buttonRegister.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonRegister.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRegister.ForeColor = System.Drawing.Color.Black;
            this.buttonRegister.Location = new System.Drawing.Point(59, 88);
            this.buttonRegister.Name = "buttonRegister";
            this.buttonRegister.Size = new System.Drawing.Size(72, 24);
            this.buttonRegister.TabIndex = 0;
            this.buttonRegister.Text = "Activate";
            this.buttonRegister.Click += new System.EventHandler(this.buttonRegister_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.BackColor = System.Drawing.SystemColors.Control;
            this.buttonClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonClose.ForeColor = System.Drawing.Color.Black;
            this.buttonClose.Location = new System.Drawing.Point(163, 88);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(72, 24);
            this.buttonClose.TabIndex = 6;
            this.buttonClose.Text = "Done";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // labelExpiredInfo
            // 
            this.labelExpiredInfo.AutoSize = true;
            this.labelExpiredInfo.Location = new System.Drawing.Point(47, 32);
            this.labelExpiredInfo.Name = "labelExpiredInfo";
            this.labelExpiredInfo.Size = new System.Drawing.Size(0, 16);
            this.labelExpiredInfo.TabIndex = 7;
            // 
            // FormLicenseInfo
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(294, 128);
            this.Controls.Add(this.labelExpiredInfo);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonRegister);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormLicenseInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "License Info";
            this.ResumeLayout(false);

		}
		#endregion

        //
        //  Input: bIsExpireType is true if this app has a ninety-day type license otherwise it
        //          has a full license. iDaysLeft have the meaning as below:
        //          iDaysLeft < 0 mean the license has expired and 
        //          iDaysLeft >= 0 mean the license will expire within the next "iDaysLeft" days
        // Output: setup the label with the correct days to expire
        public void SetInfo(bool bIsExpireType, int iDaysLeft)
        {
            // Only expiring licenses show a day count; zero days still reads "expire in 0 days".
            if (bIsExpireType == true)
            {
                if (iDaysLeft >= 0)
                {
                    labelExpiredInfo.Text = "Your license will expire in " + iDaysLeft + " days";
                }
                else
                {
                    labelExpiredInfo.Text = "Your license is expired";
                }
            }
            else
            {
                labelExpiredInfo.Text = "Your license has been activated";
                // A full license has nothing left to activate.
                buttonRegister.Enabled = false;
            }
        }
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// This button's DialogResult is OK, so ShowDialog returns OK. Done leaves the result
        /// unset, and a modal show then returns Cancel.
        /// </summary>
        private void buttonRegister_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
	}
}
