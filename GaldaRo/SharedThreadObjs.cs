/*
 * Named indices for wait handles shared between threads, plus a Timeout value equal to
 * WaitHandle.WaitTimeout, which WaitHandle.WaitAny returns when no handle is signalled in time.
 */
using System.Threading;
using System.Media;
using System.IO.Ports;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;

namespace GaldaRo
{
    public class SharedThreadObjs
    {
        private const string moduleName = "SharedThreadObjs";

        public enum HandleIndex
        {
            Handle_Exit = 0,
            Handle_Pause = 1,
            Handle_Data = 2,
            Handle_Custom = 3,
            Timeout = WaitHandle.WaitTimeout
        };
    }
}
