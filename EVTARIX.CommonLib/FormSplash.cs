/*
 * Shows a borderless, top-most splash screen whose progress bar fills over a given time before the
 * form closes itself. The four-argument constructor builds the controls, sets the version labels
 * and picks the background bitmap by product name. It then sizes the form to that bitmap, places
 * the bar and labels near its bottom edge and starts a timer. Each timer tick adds one step to the
 * bar; once 100 steps are done, the next tick stops the timer and closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
	/// <summary>
	/// Summary description for FormSplash.
	/// </summary>
	public class FormSplash : System.Windows.Forms.Form
	{
        internal System.Windows.Forms.Label Version2LBL;
        internal System.Windows.Forms.Label Version1LBL;
        private System.Windows.Forms.ProgressBar LoadingPBAR;
        private System.Timers.Timer SplashTimer;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private int counter = 0;

        public FormSplash()
        {
        }

        public FormSplash(string productName, string version1, string version2, int timeout)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            Version1LBL.Text = version1;
            Version2LBL.Text = version2;

            // Same case-insensitive product choice as the about window; an unknown name keeps the
            // designer background.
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
                    Version1LBL.Text += ".  Powered by EVTARIX Z-Architect.";
                    System.Resources.ResourceManager rm3 = new System.Resources.ResourceManager("EVTARIX.CommonLib.CC_ZTool_Splash", System.Reflection.Assembly.GetExecutingAssembly());
                    this.BackgroundImage = (Bitmap)(rm3.GetObject("CC_ZTool_Splash"));
                    break;
                case "Z-COMMANDER":
                    System.Resources.ResourceManager rm4 = new System.Resources.ResourceManager("EVTARIX.CommonLib.CC_ZCommander_Splash", System.Reflection.Assembly.GetExecutingAssembly());
                    this.BackgroundImage = (Bitmap)(rm4.GetObject("CC_ZCommander_Splash"));
                    break;
            }
            this.Width = this.BackgroundImage.Width;
            this.Height = this.BackgroundImage.Height;

            // center labels and place progress bar
            int x1, x2;
            x1 = (this.Width / 2) - (Version1LBL.Width / 2);
            x2 = (this.Width / 2) - (Version2LBL.Width / 2);
            // The bar keeps a fixed x of 96 rather than being centred, and sits 75 pixels above
            // the bottom edge.
            LoadingPBAR.Location = new Point(96, this.Height - 75);
            Version1LBL.Location = new Point(x1, this.Height - 50);
            Version2LBL.Location = new Point(x2, this.Height - 25);

            this.Cursor = Cursors.WaitCursor;

            // Splits the timeout into 100 ticks: 3000 gives a 30 ms interval; a timeout under 100
            // gives 0, which System.Timers.Timer does not accept.
            SplashTimer.Interval = timeout / 100;
            SplashTimer.Enabled = true;
            // AutoReset true replaces the designer's false, so the timer keeps firing until the
            // handler stops it.
            SplashTimer.AutoReset = true;
            SplashTimer.Start();

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormSplash));
            this.Version2LBL = new System.Windows.Forms.Label();
            this.Version1LBL = new System.Windows.Forms.Label();
            this.SplashTimer = new System.Timers.Timer();
            this.LoadingPBAR = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.SplashTimer)).BeginInit();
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
            // SplashTimer
            // 
            this.SplashTimer.AutoReset = false;
            this.SplashTimer.Enabled = true;
            this.SplashTimer.SynchronizingObject = this;
            this.SplashTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.SplashTimer_Elapsed);
            // 
            // LoadingPBAR
            // 
            this.LoadingPBAR.Location = new System.Drawing.Point(144, 232);
            this.LoadingPBAR.Name = "LoadingPBAR";
            this.LoadingPBAR.Size = new System.Drawing.Size(232, 16);
            this.LoadingPBAR.Step = 1;
            this.LoadingPBAR.TabIndex = 17;
            this.LoadingPBAR.Text = "[Formatted]";
            // 
            // FormSplash
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(520, 316);
            this.ControlBox = false;
            this.Controls.Add(this.LoadingPBAR);
            this.Controls.Add(this.Version2LBL);
            this.Controls.Add(this.Version1LBL);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormSplash";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.SplashTimer)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Runs on the form's thread because the designer sets SynchronizingObject to this form, so
        /// the bar and Close are touched from the UI thread.
        /// </summary>
        private void SplashTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Ticks 1 to 100 each advance the bar one step, filling its default range of 100; tick
            // 101 stops the timer and closes the form.
            if (counter < 100)
            {
                this.LoadingPBAR.Increment(1);
                counter++;
            }
            else
            {
                this.SplashTimer.Stop();
                this.Close();
            }
        }
    }
}
