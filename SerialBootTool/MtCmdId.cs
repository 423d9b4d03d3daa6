using GaldaRo;

namespace SerialBootTool
{
    public partial class SerialBootTool
    {
        /// <summary>
        /// Serial boot MT command ids, the values of SbCmds.CmdId.
        /// </summary>
        public enum MtCmdId : byte
        {
            SbWriteCmd = (byte)SbCmds.CmdId.Write,
            SbReadCmd = (byte)SbCmds.CmdId.Read,
            SbEnableCmd = (byte)SbCmds.CmdId.Enable,
            SbHandshakeCmd = (byte)SbCmds.CmdId.Handshake,
            SbTargetBootLoad = (byte)SbCmds.CmdId.TargetReboot,
            SbCryptCmd = (byte)SbCmds.CmdId.Encrypt
        }
    }
}
