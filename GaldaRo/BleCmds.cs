/*
 * Declares BLE command ids, packet type codes and the force-boot command, whose request has zero
 * data length and an opcode equal to CmdId.UTIL_ForceBoot; the two copies are separate literals
 * and must be changed together.
 */
namespace GaldaRo
{
    public class BleCmds
    {
        public enum CmdId
        {
            UTIL_ForceBoot = 0xFE03,
        }

        public enum PacketType
        {
            Command = 0x01,
            AsyncData = 0x02,
            SyncData = 0x03,
            Event = 0x04
        }

        public class UTIL_ForceBoot
        {
            public const string name = "UTIL_ForceBoot";
            public class Tx
            {
                public byte dataLength = 0x00;
                public ushort opCodeValue = 0xFE03;
            }
            public class Rx
            {
                // Empty structure
                // Device resets after sending readAck without sending anything else
            }
        }
    }
}
