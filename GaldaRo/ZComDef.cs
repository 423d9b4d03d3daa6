/*
 * Collects the numeric codes shared by the rest of the program: an address-mode enum, identifiers
 * of non-volatile items, and one-byte status codes. They are plain const values, so C# copies them
 * into every caller at compile time, and a changed value takes effect only after the callers are
 * rebuilt. OtaCommon builds its image response status enum and its IEEE address buffers from
 * constants defined here.
 */
namespace GaldaRo
{
    /// <summary>
    /// Exposes only the success code as an enum member; other statuses are read as the byte
    /// constants of ZComDef.
    /// </summary>
    public enum ZStatusValues
    {
        ZSuccess = ZComDef.ZSuccess,
    }

    /// <summary>
    /// Every member is a const or a nested enum, reached through the class name without an
    /// instance.
    /// </summary>
    public class ZComDef
    {
        /// <summary>
        /// Values are not contiguous, since 0x04 to 0x0E are unused; casting a byte outside these
        /// five values gives an unnamed enum value rather than an error.
        /// </summary>
        public enum AddrType
        {
            AddrNotPresent = 0,
            AddrGroup = 0x01,
            Addr16Bit = 0x02,
            Addr64Bit = 0x03,
            AddrBroadcast = 0x0F
        }
        //Network Information Base
        public const ushort ZCD_NV_EXTADDR = 0x0001;
        /// <summary>
        /// Each identifier in this block, from 0x0001 to 0x00D3, is unique, with gaps such as
        /// 0x0005 to 0x0020 and 0x0035 left unnamed; a new item needs a value not already listed so
        /// that a lookup by number maps back to one name.
        /// </summary>
        public const ushort ZCD_NV_BOOTCOUNTER = 0x0002;
        public const ushort ZCD_NV_STARTUP_OPTION = 0x0003;
        public const ushort ZCD_NV_START_DELAY = 0x0004;
        public const ushort ZCD_NV_NIB = 0x0021;
        public const ushort ZCD_NV_DEVICE_LIST = 0x0022;
        public const ushort ZCD_NV_ADDRMGR = 0x0023;
        public const ushort ZCD_NV_POLL_RATE = 0x0024;
        public const ushort ZCD_NV_QUEUED_POLL_RATE = 0x0025;
        public const ushort ZCD_NV_RESPONSE_POLL_RATE = 0x0026;
        public const ushort ZCD_NV_REJOIN_POLL_RATE = 0x0027;
        public const ushort ZCD_NV_DATA_RETRIES = 0x0028;
        public const ushort ZCD_NV_POLL_FAILURE_RETRIES = 0x0029;
        public const ushort ZCD_NV_STACK_PROFILE = 0x002A;
        public const ushort ZCD_NV_INDIRECT_MSG_TIMEOUT = 0x002B;
        public const ushort ZCD_NV_ROUTE_EXPIRY_TIME = 0x002C;
        public const ushort ZCD_NV_EXTENDED_PAN_ID = 0x002D;
        public const ushort ZCD_NV_BCAST_RETRIES = 0x002E;
        public const ushort ZCD_NV_PASSIVE_ACK_TIMEOUT = 0x002F;
        public const ushort ZCD_NV_BCAST_DELIVERY_TIME = 0x0030;
        public const ushort ZCD_NV_NWK_MODE = 0x0031;
        public const ushort ZCD_NV_CONCENTRATOR_ENABLE = 0x0032;
        public const ushort ZCD_NV_CONCENTRATOR_DISCOVERY = 0x0033;
        public const ushort ZCD_NV_CONCENTRATOR_RADIUS = 0x0034;
        public const ushort ZCD_NV_CONCENTRATOR_RC = 0x0036;
        public const ushort ZCD_NV_NWK_MGR_MODE = 0x0037;
        public const ushort ZCD_NV_SRC_RTG_EXPIRY_TIME = 0x0038;
        public const ushort ZCD_NV_ROUTE_DISCOVERY_TIME = 0x0039;
        public const ushort ZCD_NV_NWK_ACTIVE_KEY_INFO = 0x003A;
        public const ushort ZCD_NV_NWK_ALTERN_KEY_INFO = 0x003B;
        public const ushort ZCD_NV_ROUTER_OFF_ASSOC_CLEANUP = 0x003C;
        public const ushort ZCD_NV_NWK_LEAVE_REQ_ALLOWED = 0x003D;
        public const ushort ZCD_NV_NWK_CHILD_AGE_ENABLE = 0x003E;
        public const ushort ZCD_NV_DEVICE_LIST_KA_TIMEOUT = 0x003F;
        /// <summary>
        /// This run starts at 0x0041, leaving 0x0040 unnamed, and skips 0x004A between the
        /// commissioned address and nonmember radius entries.
        /// </summary>
        public const ushort ZCD_NV_BINDING_TABLE = 0x0041;
        public const ushort ZCD_NV_GROUP_TABLE = 0x0042;
        public const ushort ZCD_NV_APS_FRAME_RETRIES = 0x0043;
        public const ushort ZCD_NV_APS_ACK_WAIT_DURATION = 0x0044;
        public const ushort ZCD_NV_APS_ACK_WAIT_MULTIPLIER = 0x0045;
        public const ushort ZCD_NV_BINDING_TIME = 0x0046;
        public const ushort ZCD_NV_APS_USE_EXT_PANID = 0x0047;
        public const ushort ZCD_NV_APS_USE_INSECURE_JOIN = 0x0048;
        public const ushort ZCD_NV_COMMISSIONED_NWK_ADDR = 0x0049;
        public const ushort ZCD_NV_APS_NONMEMBER_RADIUS = 0x004B;
        public const ushort ZCD_NV_APS_LINK_KEY_TABLE = 0x004C;
        public const ushort ZCD_NV_APS_DUPREJ_TIMEOUT_INC = 0x004D;
        public const ushort ZCD_NV_APS_DUPREJ_TIMEOUT_COUNT = 0x004E;
        public const ushort ZCD_NV_APS_DUPREJ_TABLE_SIZE = 0x004F;
        public const ushort ZCD_NV_SECURITY_LEVEL = 0x0061;
        public const ushort ZCD_NV_PRECFGKEY = 0x0062;
        public const ushort ZCD_NV_PRECFGKEYS_ENABLE = 0x0063;
        public const ushort ZCD_NV_SECURITY_MODE = 0x0064;
        public const ushort ZCD_NV_SECURE_PERMIT_JOIN = 0x0065;
        public const ushort ZCD_NV_APS_LINK_KEY_TYPE = 0x0066;
        public const ushort ZCD_NV_APS_ALLOW_R19_SECURITY = 0x0067;
        public const ushort ZCD_NV_IMPLICIT_CERTIFICATE = 0x0069;
        public const ushort ZCD_NV_DEVICE_PRIVATE_KEY = 0x006A;
        public const ushort ZCD_NV_CA_PUBLIC_KEY = 0x006B;
        public const ushort ZCD_NV_KE_MAX_DEVICES = 0x006C;
        public const ushort ZCD_NV_USE_DEFAULT_TCLK = 0x006D;
        public const ushort ZCD_NV_RNG_COUNTER = 0x006F;
        public const ushort ZCD_NV_RANDOM_SEED = 0x0070;
        public const ushort ZCD_NV_TRUSTCENTER_ADDR = 0x0071;
        public const ushort ZCD_NV_USERDESC = 0x0081;
        public const ushort ZCD_NV_NWKKEY = 0x0082;
        public const ushort ZCD_NV_PANID = 0x0083;
        public const ushort ZCD_NV_CHANLIST = 0x0084;
        public const ushort ZCD_NV_LEAVE_CTRL = 0x0085;
        public const ushort ZCD_NV_SCAN_DURATION = 0x0086;
        public const ushort ZCD_NV_LOGICAL_TYPE = 0x0087;
        public const ushort ZCD_NV_NWKMGR_MIN_TX = 0x0088;
        public const ushort ZCD_NV_NWKMGR_ADDR = 0x0089;
        public const ushort ZCD_NV_ZDO_DIRECT_CB = 0x008F;
        public const ushort ZCD_NV_SCENE_TABLE = 0x0091;
        public const ushort ZCD_NV_MIN_FREE_NWK_ADDR = 0x0092;
        public const ushort ZCD_NV_MAX_FREE_NWK_ADDR = 0x0093;
        public const ushort ZCD_NV_MIN_FREE_GRP_ID = 0x0094;
        public const ushort ZCD_NV_MAX_FREE_GRP_ID = 0x0095;
        public const ushort ZCD_NV_MIN_GRP_IDS = 0x0096;
        public const ushort ZCD_NV_MAX_GRP_IDS = 0x0097;
        public const ushort ZCD_NV_OTA_BLOCK_REQ_DELAY = 0x0098;
        public const ushort ZCD_NV_SAPI_ENDPOINT = 0x00A1;
        public const ushort ZCD_NV_SAS_SHORT_ADDR = 0x00B1;
        public const ushort ZCD_NV_SAS_EXT_PANID = 0x00B2;
        public const ushort ZCD_NV_SAS_PANID = 0x00B3;
        public const ushort ZCD_NV_SAS_CHANNEL_MASK = 0x00B4;
        public const ushort ZCD_NV_SAS_PROTOCOL_VER = 0x00B5;
        public const ushort ZCD_NV_SAS_STACK_PROFILE = 0x00B6;
        public const ushort ZCD_NV_SAS_STARTUP_CTRL = 0x00B7;
        public const ushort ZCD_NV_SAS_TC_ADDR = 0x00C1;
        public const ushort ZCD_NV_SAS_TC_MASTER_KEY = 0x00C2;
        public const ushort ZCD_NV_SAS_NWK_KEY = 0x00C3;
        public const ushort ZCD_NV_SAS_USE_INSEC_JOIN = 0x00C4;
        public const ushort ZCD_NV_SAS_PRECFG_LINK_KEY = 0x00C5;
        public const ushort ZCD_NV_SAS_NWK_KEY_SEQ_NUM = 0x00C6;
        public const ushort ZCD_NV_SAS_NWK_KEY_TYPE = 0x00C7;
        public const ushort ZCD_NV_SAS_NWK_MGR_ADDR = 0x00C8;
        public const ushort ZCD_NV_SAS_CURR_TC_MASTER_KEY = 0x00D1;
        public const ushort ZCD_NV_SAS_CURR_NWK_KEY = 0x00D2;
        public const ushort ZCD_NV_SAS_CURR_PRECFG_LINK_KEY = 0x00D3;

        /// <summary>
        /// Counting both ends, 0x0101 to 0x01FF spans 255 identifiers, all above the single items
        /// listed before, which stop at 0x00D3.
        /// </summary>
        public const ushort ZCD_NV_TCLK_TABLE_START = 0x0101;
        public const ushort ZCD_NV_TCLK_TABLE_END = 0x01FF;
        /// <summary>
        /// Same 255-wide span one page higher, 0x0201 to 0x02FF, so the two blocks never overlap.
        /// </summary>
        public const ushort ZCD_NV_APS_LINK_KEY_DATA_START = 0x0201;
        public const ushort ZCD_NV_APS_LINK_KEY_DATA_END = 0x02FF;

        /// <summary>
        /// Length in bytes of an extended IEEE address; OtaCommon sizes destIEEE and the 64-bit
        /// address buffer with it.
        /// </summary>
        public const byte Z_EXTADDR_LEN = 8;
        /// <summary>
        /// ZStatusValues and OtaCommon.OTA_IMG_RSP_STATUS take member values from these constants,
        /// so changing one changes those enums too once callers are rebuilt.
        /// </summary>
        public const byte ZSuccess = 0x00;
        public const byte ZFailure = 0x01;
        public const byte ZInvalidParameter = 0x02;
        public const byte ZMemError = 0x10;
        public const byte ZBufferFull = 0x11;
        public const byte ZUnsupportedMode = 0x12;
        public const byte ZMacMemError = 0x13;
        public const byte ZSapiInProgress = 0x20;
        public const byte ZSapiTimeout = 0x21;
        public const byte ZSapiInit = 0x22;
        public const byte ZNotAuthorized = 0x7E;
        public const byte ZMalformedCmd = 0x80;
        public const byte ZUnsupClusterCmd = 0x81;
        /// <summary>
        /// The OTA codes 0x95 to 0x99 form one unbroken run; 0x95 and 0x98 also back members of the
        /// image response status enum in OtaCommon.
        /// </summary>
        public const byte ZOtaAbort = 0x95;
        public const byte ZOtaImageInvalid = 0x96;
        public const byte ZOtaWaitForData = 0x97;
        public const byte ZOtaNoImageAvailable = 0x98;
        public const byte ZOtaRequireMoreImage = 0x99;
        /// <summary>
        /// APS codes run 0xB1 to 0xBB and are listed before the security codes, though they are
        /// numerically above them.
        /// </summary>
        public const byte ZApsFail = 0xB1;
        public const byte ZApsTableFull = 0xB2;
        public const byte ZApsIllegalRequest = 0xB3;
        public const byte ZApsInvalidBinding = 0xB4;
        public const byte ZApsUnsupportedAttrib = 0xB5;
        public const byte ZApsNotSupported = 0xB6;
        public const byte ZApsNoAck = 0xB7;
        public const byte ZApsDuplicateEntry = 0xB8;
        public const byte ZApsNoBoundDevice = 0xB9;
        public const byte ZApsNotAllowed = 0xBA;
        public const byte ZApsNotAuthenticated = 0xBB;
        /// <summary>
        /// Security codes 0xA1 to 0xA4 lie between the OTA and APS ranges by value.
        /// </summary>
        public const byte ZSecNoKey = 0xA1;
        public const byte ZSecOldFrmCount = 0xA2;
        public const byte ZSecMaxFrmCount = 0xA3;
        public const byte ZSecCcmFail = 0xA4;
        /// <summary>
        /// Network codes run 0xC1 to 0xCD with no gaps.
        /// </summary>
        public const byte ZNwkInvalidParam = 0xC1;
        public const byte ZNwkInvalidRequest = 0xC2;
        public const byte ZNwkNotPermitted = 0xC3;
        public const byte ZNwkStartupFailure = 0xC4;
        public const byte ZNwkAlreadyPresent = 0xC5;
        public const byte ZNwkSyncFailure = 0xC6;
        public const byte ZNwkTableFull = 0xC7;
        public const byte ZNwkUnknownDevice = 0xC8;
        public const byte ZNwkUnsupportedAttribute = 0xC9;
        public const byte ZNwkNoNetworks = 0xCA;
        public const byte ZNwkLeaveUnconfirmed = 0xCB;
        public const byte ZNwkNoAck = 0xCC;
        public const byte ZNwkNoRoute = 0xCD;
        /// <summary>
        /// ZMacSuccess and ZSuccess share 0x00, so a switch on a status byte cannot use both as
        /// case labels, and a zero status matches either name.
        /// </summary>
        public const byte ZMacSuccess = 0x00;
        /// <summary>
        /// MAC codes fill 0xE0 to 0xF5 without gaps, then jump to 0xFF.
        /// </summary>
        public const byte ZMacBeaconLoss = 0xE0;
        public const byte ZMacChannelAccessFailure = 0xE1;
        public const byte ZMacDenied = 0xE2;
        public const byte ZMacDisableTrxFailure = 0xE3;
        public const byte ZMacFailedSecurityCheck = 0xE4;
        public const byte ZMacFrameTooLong = 0xE5;
        public const byte ZMacInvalidGTS = 0xE6;
        public const byte ZMacInvalidHandle = 0xE7;
        public const byte ZMacInvalidParameter = 0xE8;
        public const byte ZMacNoACK = 0xE9;
        public const byte ZMacNoBeacon = 0xEA;
        public const byte ZMacNoData = 0xEB;
        public const byte ZMacNoShortAddr = 0xEC;
        public const byte ZMacOutOfCap = 0xED;
        public const byte ZMacPANIDConflict = 0xEE;
        public const byte ZMacRealignment = 0xEF;
        public const byte ZMacTransactionExpired = 0xF0;
        public const byte ZMacTransactionOverFlow = 0xF1;
        public const byte ZMacTxActive = 0xF2;
        public const byte ZMacUnAvailableKey = 0xF3;
        public const byte ZMacUnsupportedAttribute = 0xF4;
        public const byte ZMacUnsupported = 0xF5;
        /// <summary>
        /// 0xFF is also the value of OtaCommon.OTA_INVALID_ID, so a byte of 0xFF alone does not say
        /// which meaning applies.
        /// </summary>
        public const byte ZMacSrcMatchInvalidIndex = 0xFF;
    }
}
