/*
 * Declares an activation form's field-name constants, serial-length constants, controls and code
 * strings. The only constructor is empty and calls no InitializeComponent, so every control field
 * stays null and nothing is shown or wired.
 */
using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
	/// <summary>
	/// Summary description for FormActivation.
	/// </summary>
	public class FormActivation : System.Windows.Forms.Form
	{
        private const string REQCODE_VARNAME = "txtRequestCode";
        private const string SNNUM_VARNAME = "txtSnNumCode";
        /// <summary>
        /// The lengths 12 and 17 equal the demo and full key suffix lengths that the license
        /// provider's key check accepts.
        /// </summary>
        private const int NINETYDAYS_LICE_SN_LEN = 12;
        private const int FULL_LICE_SN_LEN = 17;

        private System.Windows.Forms.TextBox SerialNum;
        private System.Windows.Forms.Button buttonSubmit;

        string sDemoReqCode;
        string sFullReqCode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCancel;
        string strActCode;
        string sSerialCode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxProxy;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxUsername;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.CheckBox checkBoxProxy;


		public FormActivation()
		{
		}
	}
}
