namespace GaldaRo
{
    /// <summary>
    /// Full type bytes, command type and subsystem together.
    /// </summary>
    public enum MtTypes
    {
        SREQ_SYS = (int)MtRpc.CmdType.MT_RPC_CMD_SREQ | (int)MtRpc.SysType.MT_RPC_SYS_SYS,
    }

    public class MtRpc
    {
        /// <summary>
        /// Upper three bits of the type byte; combine with a SysType in the low five bits, e.g.
        /// SREQ|SYS = 0x21.
        /// </summary>
        public enum CmdType
        {
            MT_RPC_CMD_POLL = 0x00, // Currently not used or required
            MT_RPC_CMD_SREQ = 0x20, // Synchronous Request
            MT_RPC_CMD_AREQ = 0x40, // Asynchronous Request
            MT_RPC_CMD_SRSP = 0x60, // Synchronous Response
            MT_RPC_CMD_RES4 = 0x80, // RFU
            MT_RPC_CMD_RES5 = 0xA0, // RFU
            MT_RPC_CMD_RES6 = 0xC0, // RFU
            MT_RPC_CMD_RES7 = 0xE0  // RFU
        }

        public enum SysType
        {
            MT_RPC_SYS_RES0 = 0, // Reserved
            MT_RPC_SYS_SYS = 1,
            MT_RPC_SYS_MAC = 2,
            MT_RPC_SYS_NWK = 3,
            MT_RPC_SYS_AF = 4,
            MT_RPC_SYS_ZDO = 5,
            MT_RPC_SYS_SAPI = 6,
            MT_RPC_SYS_UTIL = 7,
            MT_RPC_SYS_DBG = 8,
            MT_RPC_SYS_APP = 9,
            MT_RPC_SYS_OTA = 10,
            MT_RPC_SYS_ZNP = 11,
            MT_RPC_SYS_SPARE_12 = 12,
            MT_RPC_SYS_UBL = 13,
            MT_RPC_SYS_RES14 = 14, // Reserved
            MT_RPC_SYS_RES15 = 15, // Reserved
            MT_RPC_SYS_RES16 = 16, // Reserved
            MT_RPC_SYS_PROTOBUF = 17,
            /// <summary>
            /// End marker, not a real subsystem; valid ids are below this.
            /// </summary>
            MT_RPC_SYS_MAX = 18,
        }
    }
}
