/*
 * Holds one BLE packet's type, opcode, data length and payload.
 */
namespace GaldaRo
{
    public class BleMsg
    {
        public const int TimeoutMs = 1000;

        public byte packetType;
        public ushort cmdOpCode;
        public byte dataLength;
        public byte[] data;
    }
}
