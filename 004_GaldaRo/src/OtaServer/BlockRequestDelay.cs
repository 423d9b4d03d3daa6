using GaldaRo;

namespace OtaServer
{
    /// <summary>
    /// Reads and writes the dongle's OTA block request delay (an NV item); MtOtaMsgs hands it the
    /// NV read and write responses through these delegates.
    /// </summary>
    public class BlockRequestDelay
    {
        public delegate void OsalNvReadRspDelegate(MtCmds.Sys.OsalNvRead.Rx osalNvReadRx);
        public delegate void OsalNvWriteRspDelegate(MtCmds.Sys.OsalNvWrite.Rx osalNvWriteRx);
    }
}
