/*
 * Decides whether a received MT message is the listed synchronous response to a sent command.
 * Commands and responses are keyed with the type in the high byte and the command id in the low
 * byte, and cmdDict maps each listed command to the key its reply must have.
 */
using System;
using System.Collections.Generic;

namespace GaldaRo
{
    public class MtStopWaitHandler
    {
        const string moduleName = "MtStopWaitHandler";

        /// <summary>
        /// SYS request type 0x21 shifted into the high byte gives 0x2100; the response type 0x61
        /// gives 0x6100.
        /// </summary>
        const UInt16 Sys_Sreq = ((int)MtRpc.CmdType.MT_RPC_CMD_SREQ | (int)MtRpc.SysType.MT_RPC_SYS_SYS) << 8;
        const UInt16 Sys_Srsp = ((int)MtRpc.CmdType.MT_RPC_CMD_SRSP | (int)MtRpc.SysType.MT_RPC_SYS_SYS) << 8;

        private struct StopWaitData
        {
            public UInt16 response;
        }

        Dictionary<UInt16, StopWaitData> cmdDict = new Dictionary<UInt16, StopWaitData>() 
        { 
            { (UInt16)(Sys_Sreq + (int)MtCmds.Sys.CmdId.OsalNvRead), new StopWaitData() {response = (Sys_Srsp + (int)MtCmds.Sys.CmdId.OsalNvRead)} },
            { (UInt16)(Sys_Sreq + (int)MtCmds.Sys.CmdId.OsalNvWrite), new StopWaitData() {response = (Sys_Srsp + (int)MtCmds.Sys.CmdId.OsalNvWrite)} },
        };

        public MtStopWaitHandler()
        {
        }

        /// <summary>
        /// True only when the sent command is listed and the received key equals its expected
        /// response; null arguments or tags and unlisted commands give false.
        /// </summary>
        public bool FindStopWait(RxDataThread.RxData rxData, TxDataThread.TxData txData)
        {
            bool retVal = false;
            StopWaitData stopWaitData;
            UInt16 cmd;

            if (txData != null && rxData != null && rxData.tag != null && txData.tag != null)
            {
                MtMsg txMtMsg = (MtMsg)txData.tag;
                cmd = (UInt16)((txMtMsg.type << 8) + txMtMsg.cmd);
                if (cmdDict.ContainsKey(cmd))
                {
                    stopWaitData = cmdDict[cmd];
                    MtMsg rxMtMsg = (MtMsg)rxData.tag;
                    cmd = (UInt16)((rxMtMsg.type << 8) + rxMtMsg.cmd);
                    if (cmd == stopWaitData.response)
                    {
                        retVal = true;
                    }
                }
            }

            return retVal;
        }
    }
}
