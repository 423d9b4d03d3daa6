/*
 * Holds one MT frame's length, type, command, data and XOR check byte.
 */
namespace GaldaRo
{
    public class MtMsg
    {
        public const int TimeoutMs = 1000;
        public byte length;
        public byte type;
        public byte cmd;
        public byte[] data;
        public byte fcs;
    }
}
