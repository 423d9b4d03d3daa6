/*
 * Holds an address with its addressing mode, endpoint and PAN id; the constructor allocates
 * extAddr at ZComDef.Z_EXTADDR_LEN bytes, so it is never null after construction.
 */
using System;

namespace GaldaRo
{
    public class AfAddrType
    {
        public enum Mode
        {
            afAddrNotPresent = 0,
            afAddr16Bit = 2,
            afAddr64Bit = 3,
            afAddrGroup = 1,
            afAddrBroadcast = 15,
        }

        public UInt16 shortAddr;
        public byte[] extAddr;
        public Mode mode;
        public byte endPoint;
        public UInt16 panId;

        public AfAddrType()
        {
            extAddr = new byte[ZComDef.Z_EXTADDR_LEN];
        }
    }
}
