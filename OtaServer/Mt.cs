/*
 * Gathers the MT interface's command ids as byte constants, grouped by subsystem: system, network,
 * utility, debug, app and OTA client. An id is unique only within its group, because several
 * groups restart at 0x00 and reuse 0x80 and up, so a value must be read together with its
 * subsystem. In most groups the low values are requests and those from 0x80 up are listed as
 * events or asynchronous indications.
 */
namespace OtaServer
{
    /// <summary>
    /// Holds only constants, so members are used as Mt.NAME without creating an instance.
    /// </summary>
    public class Mt
    {
        /*********************************************
         * MT System Commands
         *********************************************/
        public const byte MT_SYS_RESET_REQ = 0x00;
        /// <summary>
        /// System request ids run without gaps from MT_SYS_RESET_REQ at 0x00 to MT_SYS_SET_TX_POWER
        /// at 0x14, twenty-one values in all.
        /// </summary>
        public const byte MT_SYS_PING = 0x01;
        public const byte MT_SYS_VERSION = 0x02;
        public const byte MT_SYS_SET_EXTADDR = 0x03;
        public const byte MT_SYS_GET_EXTADDR = 0x04;
        public const byte MT_SYS_RAM_READ = 0x05;
        public const byte MT_SYS_RAM_WRITE = 0x06;
        public const byte MT_SYS_OSAL_NV_ITEM_INIT = 0x07;
        public const byte MT_SYS_OSAL_NV_READ = 0x08;
        public const byte MT_SYS_OSAL_NV_WRITE = 0x09;
        public const byte MT_SYS_OSAL_START_TIMER = 0x0A;
        public const byte MT_SYS_OSAL_STOP_TIMER = 0x0B;
        public const byte MT_SYS_RANDOM = 0x0C;
        public const byte MT_SYS_ADC_READ = 0x0D;
        public const byte MT_SYS_GPIO = 0x0E;
        public const byte MT_SYS_STACK_TUNE = 0x0F;
        public const byte MT_SYS_SET_TIME = 0x10;
        public const byte MT_SYS_GET_TIME = 0x11;
        public const byte MT_SYS_OSAL_NV_DELETE = 0x12;
        public const byte MT_SYS_OSAL_NV_LENGTH = 0x13;
        public const byte MT_SYS_SET_TX_POWER = 0x14;

        //  Commands for Events
        public const byte MT_SYS_RESET_IND = 0x80;
        /// <summary>
        /// System events begin at 0x80, so a system id with the top bit set is one of these two
        /// event ids.
        /// </summary>
        public const byte MT_SYS_OSAL_TIMER_EXPIRED = 0x81;
        //  ---

        /*********************************************
         * MT Network Commands
         *********************************************/
        public const byte MT_NWK_INIT = 0x00;
        /// <summary>
        /// Network requests reuse 0x00 to 0x0D, the same values as the first fourteen system ids.
        /// </summary>
        public const byte MT_NLDE_DATA_REQ = 0x01;
        public const byte MT_NLME_NETWORK_FORMATION_REQ = 0x02;
        public const byte MT_NLME_PERMIT_JOINING_REQ = 0x03;
        public const byte MT_NLME_JOIN_REQ = 0x04;
        public const byte MT_NLME_LEAVE_REQ = 0x05;
        public const byte MT_NLME_RESET_REQ = 0x06;
        public const byte MT_NLME_GET_REQ = 0x07;
        public const byte MT_NLME_SET_REQ = 0x08;
        public const byte MT_NLME_NETWORK_DISCOVERY_REQ = 0x09;
        public const byte MT_NLME_ROUTE_DISCOVERY_REQ = 0x0A;
        public const byte MT_NLME_DIRECT_JOIN_REQ = 0x0B;
        public const byte MT_NLME_ORPHAN_JOIN_REQ = 0x0C;
        public const byte MT_NLME_START_ROUTER_REQ = 0x0D;

        //  Commands for Events
        public const byte MT_NLDE_DATA_CONF = 0x80;
        /// <summary>
        /// Network event ids run from 0x80 to 0x8A and do not mirror the request numbering:
        /// MT_NLDE_DATA_REQ is 0x01 but MT_NLDE_DATA_CONF is 0x80.
        /// </summary>
        public const byte MT_NLDE_DATA_IND = 0x81;
        public const byte MT_NLME_NETWORK_FORMATION_CONF = 0x82;
        public const byte MT_NLME_JOIN_CONF = 0x83;
        public const byte MT_NLME_JOIN_IND = 0x84;
        public const byte MT_NLME_LEAVE_CONF = 0x85;
        public const byte MT_NLME_LEAVE_IND = 0x86;
        public const byte MT_NLME_POLL_CONF = 0x87;
        public const byte MT_NLME_SYNC_IND = 0x88;
        public const byte MT_NLME_NETWORK_DISCOVERY_CONF = 0x89;
        public const byte MT_NLME_START_ROUTER_CONF = 0x8A;
        //  ---

        /*********************************************
         * MT Utility (Support Tools) Commands
         *********************************************/
        public const byte MT_UTIL_GET_DEVICE_INFO = 0x00;
        /// <summary>
        /// Utility ids are sparse: 0x08 and 0x0B to 0x0F are absent, and later ids jump to blocks
        /// at 0x10, 0x20, 0x40 and 0x80, so a value inside a gap matches no constant here.
        /// </summary>
        public const byte MT_UTIL_GET_NV_INFO = 0x01;
        public const byte MT_UTIL_SET_PANID = 0x02;
        public const byte MT_UTIL_SET_CHANNELS = 0x03;
        public const byte MT_UTIL_SET_SECLEVEL = 0x04;
        public const byte MT_UTIL_SET_PRECFGKEY = 0x05;
        public const byte MT_UTIL_CALLBACK_SUB_CMD = 0x06;
        public const byte MT_UTIL_KEY_EVENT = 0x07;
        public const byte MT_UTIL_TIME_ALIVE = 0x09;
        public const byte MT_UTIL_LED_CONTROL = 0x0A;
        public const byte MT_UTIL_TEST_LOOPBACK = 0x10;
        public const byte MT_UTIL_DATA_REQ = 0x11;
        public const byte MT_UTIL_SRC_MATCH_ENABLE = 0x20;
        public const byte MT_UTIL_SRC_MATCH_ADD_ENTRY = 0x21;
        public const byte MT_UTIL_SRC_MATCH_DEL_ENTRY = 0x22;
        public const byte MT_UTIL_SRC_MATCH_CHECK_SRC_ADDR = 0x23;
        public const byte MT_UTIL_SRC_MATCH_ACK_ALL_PENDING = 0x24;
        public const byte MT_UTIL_SRC_MATCH_CHECK_ALL_PENDING = 0x25;
        public const byte MT_UTIL_ADDRMGR_EXT_ADDR_LOOKUP = 0x40;
        public const byte MT_UTIL_ADDRMGR_NWK_ADDR_LOOKUP = 0x41;
        public const byte MT_UTIL_APSME_LINK_KEY_DATA_GET = 0x44;
        public const byte MT_UTIL_APSME_LINK_KEY_NV_ID_GET = 0x45;
        public const byte MT_UTIL_ASSOC_COUNT = 0x48;
        public const byte MT_UTIL_ASSOC_FIND_DEVICE = 0x49;
        public const byte MT_UTIL_ASSOC_GET_WITH_ADDRESS = 0x4A;
        public const byte MT_UTIL_APSME_REQUEST_KEY_CMD = 0x4B;
        public const byte MT_UTIL_ZCL_KEY_EST_INIT_EST = 0x80;
        public const byte MT_UTIL_ZCL_KEY_EST_SIGN = 0x81;

        //  Commands for Sync Request
        public const byte MT_UTIL_SYNC_REQ = 0xE0;
        /// <summary>
        /// The sync request ids sit at 0xE0 and 0xE1, well above the key establishment ids at 0x80
        /// and 0x81.
        /// </summary>
        public const byte MT_UTIL_ZCL_KEY_ESTABLISH_IND = 0xE1;
        //  ---

        /*********************************************
         * MT Debug Commands
         *********************************************/
        public const byte MT_DEBUG_SET_THRESHOLD = 0x00;
        /// <summary>
        /// Debug has two request ids, 0x00 and 0x10, and one event, MT_DEBUG_MSG, at 0x80.
        /// </summary>
        public const byte MT_DEBUG_MAC_DATA_DUMP = 0x10;

        //  Commands for Events
        public const byte MT_DEBUG_MSG = 0x80;

        /*********************************************
         * MT App Project Commands
         *********************************************/
        public const byte MT_APP_MSG = 0x00;
        /// <summary>
        /// App ids follow the same split, with requests at 0x00 and 0x01 and events at 0x80 and
        /// 0x81.
        /// </summary>
        public const byte MT_APP_USER_TEST = 0x01;

        //  Commands for Events
        public const byte MT_APP_RSP = 0x80;
        public const byte MT_APP_ZLL_TL_IND = 0x81;

        /*********************************************
         * MT OTA Client Commands
         *********************************************/
        public const byte MT_OTA_FILE_READ_REQ = 0x00;
        /// <summary>
        /// Each OTA client response id below is its same-named request id plus 0x80:
        /// MT_OTA_FILE_READ_REQ 0x00 pairs with MT_OTA_FILE_READ_RSP 0x80, and MT_OTA_NEXT_IMG_REQ
        /// 0x01 pairs with MT_OTA_NEXT_IMG_RSP 0x81.
        /// </summary>
        public const byte MT_OTA_NEXT_IMG_REQ = 0x01;

        //  Commands for Asynchronous Indications
        public const byte MT_OTA_FILE_READ_RSP = 0x80;
        public const byte MT_OTA_NEXT_IMG_RSP = 0x81;
        /// <summary>
        /// MT_OTA_STATUS_IND at 0x82 has no request of the same name in this group.
        /// </summary>
        public const byte MT_OTA_STATUS_IND = 0x82;
        /////////////////////////////////////////////////
    }
}
