/*
 * Sealed class with an empty constructor and no state.
 */
using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
	public sealed class CLicensing
	{
		#region Constructors
		public CLicensing()
		{
		}
        #endregion
	}

}
