/*
 * Holds a network description with PAN id, channel, capacities, version, stack profile, chosen
 * router with its link quality and depth, and update id; the constructor allocates the 8-byte
 * extendedPANID and 4-byte nextDesc buffers.
 */
using System;

namespace GaldaRo
{
    public class Nlmede
    {
        public class NetworkDesc
        {
            public UInt16 panId;
            public byte logicalChannel;
            public byte routerCapacity;
            public byte deviceCapacity;
            public byte version;
            public byte stackProfile;
            public UInt16 chosenRouter;
            public byte chosenRouterLinkQuality;
            public byte chosenRouterDepth;
            public byte[] extendedPANID;
            public byte updateId;
            public byte[] nextDesc;

            public NetworkDesc()
            {
                extendedPANID = new byte[8];
                nextDesc = new byte[4];
            }
        }
    }
}
