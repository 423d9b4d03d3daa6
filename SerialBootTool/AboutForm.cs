/*
 * Builds a fixed-size, centred dialog that cannot be resized, whose label shows the title and
 * version and whose OK button closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SerialBootTool
{
    /// <summary>
    /// About box showing the program title and version.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm(string title, string version)
        {
            Text = "About " + title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(260, 90);

            Label lblVersion = new Label();
            // Joined as given, with no separator: title Tool and version 1.0 give Tool1.0.
            lblVersion.Text = title + version;
            lblVersion.TextAlign = ContentAlignment.MiddleCenter;
            lblVersion.SetBounds(10, 15, 240, 23);

            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(90, 55, 80, 23);

            Controls.AddRange(new Control[] { lblVersion, btnOk });
            AcceptButton = btnOk;
            // Enter and Escape both press OK, so closing by keyboard returns DialogResult.OK.
            CancelButton = btnOk;
        }
    }
}
