/*
 * Lists sixteen-bit attribute id constants, from the upgrade server id to the image stamp, as
 * members of ZclOta.
 */
using System;

namespace OtaServer
{
    public class ZclOta   // zcl_ota.h
    {
        // Attribute Ids
        public const UInt16 ATTRID_UPGRADE_SERVER_ID = 0x0000;
        public const UInt16 ATTRID_FILE_OFFSET = 0x0001;
        public const UInt16 ATTRID_CURRENT_FILE_VERSION = 0x0002;
        public const UInt16 ATTRID_CURRENT_ZIGBEE_STACK_VERSION = 0x0003;
        public const UInt16 ATTRID_DOWNLOADED_FILE_VERSION = 0x0004;
        public const UInt16 ATTRID_DOWNLOADED_ZIGBEE_STACK_VERSION = 0x0005;
        public const UInt16 ATTRID_IMAGE_UPGRADE_STATUS = 0x0006;
        public const UInt16 ATTRID_MANUFACTURER_ID = 0x0007;
        public const UInt16 ATTRID_IMAGE_TYPE_ID = 0x0008;
        public const UInt16 ATTRID_MINIMUM_BLOCK_REQ_DELAY = 0x0009;
        /// <summary>
        /// The ids run with no gaps from 0x0000 to 0x000a, eleven in all, so an id above 0x000a
        /// matches none of them.
        /// </summary>
        public const UInt16 ATTRID_IMAGE_STAMP = 0x000a;
    }
}
