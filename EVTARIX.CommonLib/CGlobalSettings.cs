using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
	/// <summary>
	/// Summary description for CGlobalSettings.
	/// </summary>
	public sealed class CGlobalSettings
	{
		/// <summary>
		/// Holds no state; the constructor does nothing.
		/// </summary>
		public CGlobalSettings()
		{
        }
    }
}
