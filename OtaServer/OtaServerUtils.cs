/*
 * Turns raw values from the Zigbee stack into display text, and starts a PAN scan. Device types,
 * ZDApp states, OTA attribute ids, Zigbee error bytes and ZCL status bytes each go through one
 * switch that assigns a fixed string. Each switch has a default branch that builds a fallback text
 * carrying the value, so an unlisted value still yields a string. PAN and node addresses are
 * formatted directly as hex. The lookup methods touch no state and can be called in any order.
 * ScanForPans is the one method that sends anything: through the static SharedAppObjs.mtOtaMsgs,
 * it subscribes to callbacks first and only then requests network discovery.
 */
using System;
using System.Collections.Generic;

namespace OtaServer
{
    /// <summary>
    /// Only constants and stateless methods. Every instance behaves the same, and any number of
    /// them can be created.
    /// </summary>
    public class OtaServerUtils
    {
        /// <summary>
        /// As a const, the text is copied into each assembly that references it at compile time. A
        /// change therefore reaches those assemblies only after they are rebuilt.
        /// </summary>
        public const string moduleName = "OtaServerUtils";

        /// <summary>
        /// Sets up nothing. The instance exists only to reach the methods below, none of which
        /// reads or writes a field.
        /// </summary>
        public OtaServerUtils()
        {
            return;
        }

        /// <summary>
        /// Unknown is a defined member (3) with its own text. The default branch is reached only by
        /// values outside 0-3 cast to the enum.
        /// </summary>
        public string GetDeviceType(SharedAppObjs.DeviceType deviceType)
        {
            // Every case below, default included, assigns retStr before the return, so this
            // starting value is never the one returned.
            string retStr = string.Empty;

            // Cases are matched on the enum's numeric values, so a member added to DeviceType
            // without a case here falls to default.
            switch (deviceType)
            {
                case SharedAppObjs.DeviceType.Coordinator:
                    retStr = "Coordinator";
                    break;

                case SharedAppObjs.DeviceType.Router:
                    retStr = "Router";
                    break;

                case SharedAppObjs.DeviceType.EndDevice:
                    // The displayed text has a space, "End Device", unlike the member name
                    // EndDevice. Code that compares this output to member names will not match
                    // this case.
                    retStr = "End Device";
                    break;

                case SharedAppObjs.DeviceType.Unknown:
                    retStr = "Unknown";
                    break;

                default:
                    retStr = "Undefined Device Type 0x" + deviceType.ToString("X2");
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// Gives a sentence for each state. GetShortDeviceState covers the same members with
        /// one-word names, so add a new state to both.
        /// </summary>
        public string GetDeviceState(ZDApp.DeviceState devState)
        {
            string retStr = string.Empty;

            // The text for each state is fixed here rather than taken from ZDApp. Renaming a ZDApp
            // member leaves the output unchanged, but adding one without a case sends it to
            // default.
            switch (devState)
            {
                case ZDApp.DeviceState.Hold:
                    retStr = "Initialized - not started automatically";
                    break;

                case ZDApp.DeviceState.Init:
                    retStr = "Initialized - not connected to anything";
                    break;

                case ZDApp.DeviceState.NwkDisc:
                    retStr = "Discovering PAN's to join";
                    break;

                case ZDApp.DeviceState.NwkJoining:
                    retStr = "Joining a PAN";
                    break;

                case ZDApp.DeviceState.NwkRejoin:
                    retStr = "ReJoining a PAN, only for end devices";
                    break;

                case ZDApp.DeviceState.EndDeviceUnauth:
                    retStr = "Joined but not yet authenticated by trust center";
                    break;

                case ZDApp.DeviceState.EndDevice:
                    retStr = "Started as device after authentication";
                    break;

                case ZDApp.DeviceState.Router:
                    retStr = "Device joined, authenticated and is a router";
                    break;

                case ZDApp.DeviceState.CoordStarting:
                    retStr = "Starting as Zigbee Coordinator";
                    break;

                case ZDApp.DeviceState.ZbCoord:
                    retStr = "Started as Zigbee Coordinator";
                    break;

                case ZDApp.DeviceState.NwkOrphan:
                    retStr = "Device has lost information about its parent..";
                    break;

                case ZDApp.DeviceState.InvalidState:
                    retStr = "Invalid state";
                    break;

                default:
                    retStr = "Unknown Device State 0x" + devState.ToString("X2");
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// Returns the member name for each state, except InvalidState, which returns the same text
        /// as GetDeviceState.
        /// </summary>
        public string GetShortDeviceState(ZDApp.DeviceState devState)
        {
            string retStr = string.Empty;

            // Each label is a literal copy of the member name rather than a call to the enum's
            // ToString. The shown text therefore stays fixed even if a member is renamed.
            switch (devState)
            {
                case ZDApp.DeviceState.Hold:
                    retStr = "Hold";
                    break;

                case ZDApp.DeviceState.Init:
                    retStr = "Init";
                    break;

                case ZDApp.DeviceState.NwkDisc:
                    retStr = "NwkDisc";
                    break;

                case ZDApp.DeviceState.NwkJoining:
                    retStr = "NwkJoining";
                    break;

                case ZDApp.DeviceState.NwkRejoin:
                    retStr = "NwkRejoin";
                    break;

                case ZDApp.DeviceState.EndDeviceUnauth:
                    retStr = "EndDeviceUnauth";
                    break;

                case ZDApp.DeviceState.EndDevice:
                    retStr = "EndDevice";
                    break;

                case ZDApp.DeviceState.Router:
                    retStr = "Router";
                    break;

                case ZDApp.DeviceState.CoordStarting:
                    retStr = "CoordStarting";
                    break;

                case ZDApp.DeviceState.ZbCoord:
                    retStr = "ZbCoord";
                    break;

                case ZDApp.DeviceState.NwkOrphan:
                    retStr = "NwkOrphan";
                    break;

                case ZDApp.DeviceState.InvalidState:
                    retStr = "Invalid state";
                    break;

                default:
                    retStr = "Unknown Short Device State 0x" + devState.ToString("X2");
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// Attribute ids 0x0 through 0xA have names. Any other id gets four hex digits; for example
        /// 11 gives "Unknown Ota Attribute Name 0x000B".
        /// </summary>
        public string GetOtaAttrName(ushort attrNameId)
        {
            string retStr = string.Empty;

            // C# case labels must be compile-time constants, so every ZclOta.ATTRID_* used here
            // has to be a const. Two constants with the same value would stop this switch from
            // compiling rather than silently shadowing each other.
            switch (attrNameId)
            {
                case ZclOta.ATTRID_UPGRADE_SERVER_ID:
                    retStr = "Upgrade Server";
                    break;

                case ZclOta.ATTRID_FILE_OFFSET:
                    retStr = "File Offset";
                    break;

                case ZclOta.ATTRID_CURRENT_FILE_VERSION:
                    retStr = "File Version";
                    break;

                case ZclOta.ATTRID_CURRENT_ZIGBEE_STACK_VERSION:
                    retStr = "Stack Version";
                    break;

                case ZclOta.ATTRID_DOWNLOADED_FILE_VERSION:
                    retStr = "DL File Version";
                    break;

                case ZclOta.ATTRID_DOWNLOADED_ZIGBEE_STACK_VERSION:
                    retStr = "DL Stack Version";
                    break;

                case ZclOta.ATTRID_IMAGE_UPGRADE_STATUS:
                    retStr = "Upgrade Status";
                    break;

                case ZclOta.ATTRID_MANUFACTURER_ID:
                    retStr = "Manufacturer Id";
                    break;

                case ZclOta.ATTRID_IMAGE_TYPE_ID:
                    retStr = "Image Type Id";
                    break;

                case ZclOta.ATTRID_MINIMUM_BLOCK_REQ_DELAY:
                    retStr = "Minimum Block Req Delay";
                    break;

                case ZclOta.ATTRID_IMAGE_STAMP:
                    retStr = "Image Stamp";
                    break;


                default:
                    retStr = "Unknown Ota Attribute Name 0x" + attrNameId.ToString("X4");
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// Turns a raw status byte into a fixed name. A switch on values does not depend on case
        /// order, so the security block (0xA1-0xA4) may follow the APS block (0xB1-0xBB). Any byte
        /// without a case falls to default; for example 0x03 gives "Unknown Zigbee Error Code
        /// 0x03". No byte input throws.
        /// </summary>
        public string GetZbErrorMsg(byte zbErrorCode)
        {
            string retStr = string.Empty;

            // Byte values without a case, such as 0x03-0x0F, 0x14-0x1F and 0x23-0x7D, all go to
            // default. No range check is needed, because every byte 0x00-0xFF lands in exactly one
            // branch.
            switch (zbErrorCode)
            {
                // Generic status return
                case 0x00:
                    retStr = "ZSuccess";
                    break;

                case 0x01:
                    retStr = "ZFailure";
                    break;

                case 0x02:
                    retStr = "ZInvalidParameter";
                    break;

                // SAPI and NWK Failures.
                case 0x10:
                    retStr = "ZMemError";
                    break;

                case 0x11:
                    retStr = "ZBufferFull";
                    break;

                case 0x12:
                    retStr = "ZUnsupportedMode";
                    break;

                case 0x13:
                    retStr = "ZMacMemError";
                    break;

                case 0x20:
                    retStr = "ZSapiInProgress";
                    break;

                case 0x21:
                    retStr = "ZSapiTimeout";
                    break;

                case 0x22:
                    retStr = "ZSapiInit";
                    break;

                // Cluster Error Codes.
                case 0x7E:
                    // 0x7E, 0x80 and 0x81 are also listed in GetZclStatusMsg with the same
                    // meanings ("Not Authorized", "Malformed Command", "Unsup Cluster Command").
                    // Here they carry a Z prefix and no spaces.
                    retStr = "ZNotAuthorized";
                    break;

                case 0x80:
                    retStr = "ZMalformedCmd";
                    break;

                case 0x81:
                    retStr = "ZUnsupClusterCmd";
                    break;

                case 0x95:
                    // 0x95 through 0x99 match GetZclStatusMsg's Abort, Invalid Image, Wait For
                    // Data, No Image Available and Require More Image. Either method can be used
                    // for these OTA replies, and only the wording differs.
                    retStr = "ZOtaAbort";
                    break;

                case 0x96:
                    retStr = "ZOtaImageInvalid";
                    break;

                case 0x97:
                    retStr = "ZOtaWaitForData";
                    break;

                case 0x98:
                    retStr = "ZOtaNoImageAvailable";
                    break;

                case 0x99:
                    retStr = "ZOtaRequireMoreImage";
                    break;

                // APS layer Error Codes.
                case 0xB1:
                    // The APS block runs from 0xB1 to 0xBB with no gaps. 0xB0 and 0xBC-0xBF have
                    // no case and produce, for example, "Unknown Zigbee Error Code 0xB0".
                    retStr = "ZApsFail";
                    break;

                case 0xB2:
                    retStr = "ZApsTableFull";
                    break;

                case 0xB3:
                    retStr = "ZApsIllegalRequest";
                    break;

                case 0xB4:
                    retStr = "ZApsInvalidBinding";
                    break;

                case 0xB5:
                    retStr = "ZApsUnsupportedAttrib";
                    break;

                case 0xB6:
                    retStr = "ZApsNotSupported";
                    break;

                case 0xB7:
                    retStr = "ZApsNoAck";
                    break;

                case 0xB8:
                    retStr = "ZApsDuplicateEntry";
                    break;

                case 0xB9:
                    retStr = "ZApsNoBoundDevice";
                    break;

                case 0xBA:
                    retStr = "ZApsNotAllowed";
                    break;

                case 0xBB:
                    retStr = "ZApsNotAuthenticated";
                    break;

                // Security Error Codes
                case 0xA1:
                    retStr = "ZSecNoKey";
                    break;

                case 0xA2:
                    retStr = "ZSecOldFrmCount";
                    break;

                case 0xA3:
                    retStr = "ZSecMaxFrmCount";
                    break;

                case 0xA4:
                    retStr = "ZSecCcmFail";
                    break;

                // NWK Layer Error Codes.
                case 0xC1:
                    // The same byte means different things in the two lookups: 0xC1 here is
                    // "ZNwkInvalidParam", while GetZclStatusMsg gives "Software Failure". 0xC2
                    // likewise differs from "Calibration Error". The caller must pick the method
                    // that matches where the byte came from.
                    retStr = "ZNwkInvalidParam";
                    break;

                case 0xC2:
                    retStr = "ZNwkInvalidRequest";
                    break;

                case 0xC3:
                    retStr = "ZNwkNotPermitted";
                    break;

                case 0xC4:
                    retStr = "ZNwkStartupFailure";
                    break;

                case 0xC5:
                    retStr = "ZNwkAlreadyPresent";
                    break;

                case 0xC6:
                    retStr = "ZNwkSyncFailure";
                    break;

                case 0xC7:
                    retStr = "ZNwkTableFull";
                    break;

                case 0xC8:
                    retStr = "ZNwkUnknownDevice";
                    break;

                case 0xC9:
                    retStr = "ZNwkUnsupportedAttribute";
                    break;

                case 0xCA:
                    retStr = "ZNwkNoNetworks";
                    break;

                case 0xCB:
                    retStr = "ZNwkLeaveUnconfirmed";
                    break;

                case 0xCC:
                    retStr = "ZNwkNoAck";
                    break;

                case 0xCD:
                    retStr = "ZNwkNoRoute";
                    break;

                // MAC Layer Error Codes - 0xE0-0xFF
                case 0xE0:
                    // Despite the heading, not every byte from 0xE0 to 0xFF has a case. 0xE0-0xF5
                    // and 0xFF are named, so for example 0xF8 gives "Unknown Zigbee Error Code
                    // 0xF8".
                    retStr = "ZMacBeaconLoss";
                    break;

                case 0xE1:
                    retStr = "ZMacChannelAccessFailure";
                    break;

                case 0xE2:
                    retStr = "ZMacDenied";
                    break;

                case 0xE3:
                    retStr = "ZMacDisableTrxFailure";
                    break;

                case 0xE4:
                    retStr = "ZMacFailedSecurityCheck";
                    break;

                case 0xE5:
                    retStr = "ZMacFrameTooLong";
                    break;

                case 0xE6:
                    retStr = "ZMacInvalidGTS";
                    break;

                case 0xE7:
                    retStr = "ZMacInvalidHandle";
                    break;

                case 0xE8:
                    retStr = "ZMacInvalidParameter";
                    break;

                case 0xE9:
                    retStr = "ZMacNoACK";
                    break;

                case 0xEA:
                    retStr = "ZMacNoBeacon";
                    break;

                case 0xEB:
                    retStr = "ZMacNoData";
                    break;

                case 0xEC:
                    retStr = "ZMacNoShortAddr";
                    break;

                case 0xED:
                    retStr = "ZMacOutOfCap";
                    break;

                case 0xEE:
                    retStr = "ZMacPANIDConflict";
                    break;

                case 0xEF:
                    retStr = "ZMacRealignment";
                    break;

                case 0xF0:
                    retStr = "ZMacTransactionExpired";
                    break;

                case 0xF1:
                    retStr = "ZMacTransactionOverFlow";
                    break;

                case 0xF2:
                    retStr = "ZMacTxActive";
                    break;

                case 0xF3:
                    retStr = "ZMacUnAvailableKey";
                    break;

                case 0xF4:
                    retStr = "ZMacUnsupportedAttribute";
                    break;

                case 0xF5:
                    retStr = "ZMacUnsupported";
                    break;

                case 0xFF:
                    // GetZclStatusMsg reads 0xFF as "Cmd Has Rsp", so the same byte prints very
                    // differently depending on which lookup is used.
                    retStr = "ZMacSrcMatchInvalidIndex";
                    break;

                default:
                    retStr = "Unknown Zigbee Error Code 0x" + zbErrorCode.ToString("X2");
                    break;
            }

            return retStr;
        }

        /// <summary>
        /// Covers the same byte range as GetZbErrorMsg with readable words. Unlisted values fall to
        /// default; for example 0x9A gives "Unknown Zcl Status 0x9A".
        /// </summary>
        public string GetZclStatusMsg(byte zclStatus)
        {
            string retStr = string.Empty;

            // Bytes such as 0x02 or 0x10-0x22, which GetZbErrorMsg names, have no case here and
            // produce, for example, "Unknown Zcl Status 0x02".
            switch (zclStatus)
            {
                case 0x00:
                    retStr = "Success";
                    break;

                case 0x01:
                    retStr = "Failure";
                    break;

                case 0x7E:
                    retStr = "Not Authorized";
                    break;

                case 0x80:
                    retStr = "Malformed Command";
                    break;

                case 0x81:
                    retStr = "Unsup Cluster Command";
                    break;

                case 0x82:
                    // 0x82 through 0x94 are named only in this method. GetZbErrorMsg has no cases
                    // for them, so 0x86 there gives "Unknown Zigbee Error Code 0x86" instead of
                    // "Unsupported Attribute".
                    retStr = "Unsup General Command";
                    break;

                case 0x83:
                    retStr = "Unsup Manu Cluster Command";
                    break;

                case 0x84:
                    retStr = "Unsup Manu General Command";
                    break;

                case 0x85:
                    retStr = "Invalid Field";
                    break;

                case 0x86:
                    retStr = "Unsupported Attribute";
                    break;

                case 0x87:
                    retStr = "Invalid Value";
                    break;

                case 0x88:
                    retStr = "Read Only";
                    break;

                case 0x89:
                    retStr = "Insufficient Space";
                    break;

                case 0x8A:
                    retStr = "Duplicate Exists";
                    break;

                case 0x8B:
                    retStr = "Not Found";
                    break;

                case 0x8C:
                    retStr = "Unreportable Attribute";
                    break;

                case 0x8D:
                    retStr = "Invalid Data Type";
                    break;

                case 0x8E:
                    retStr = "Invalid Selector";
                    break;

                case 0x8F:
                    retStr = "Write Only";
                    break;

                case 0x90:
                    retStr = "Inconsistent Startup State";
                    break;

                case 0x91:
                    retStr = "Defined Out Of Band";
                    break;

                case 0x92:
                    retStr = "Inconsistent";
                    break;

                case 0x93:
                    retStr = "Action Denied";
                    break;

                case 0x94:
                    retStr = "Timeout";
                    break;

                case 0x95:
                    retStr = "Abort";
                    break;

                case 0x96:
                    retStr = "Invalid Image";
                    break;

                case 0x97:
                    retStr = "Wait For Data";
                    break;

                case 0x98:
                    retStr = "No Image Available";
                    break;

                case 0x99:
                    retStr = "Require More Image";
                    break;

                case 0xC0:
                    // 0xC0 has a name only here. GetZbErrorMsg's NWK block starts at 0xC1, so it
                    // sends 0xC0 to default.
                    retStr = "Hardware Failure";
                    break;

                case 0xC1:
                    retStr = "Software Failure";
                    break;

                case 0xC2:
                    retStr = "Calibration Error";
                    break;

                case 0xFF:
                    // This is the only name for 0xFF in this method. It does not match
                    // GetZbErrorMsg's reading of the same byte.
                    retStr = "Cmd Has Rsp";
                    break;

                default:
                    retStr = "Unknown Zcl Status 0x" + zclStatus.ToString("X2");
                    break;
            }

            return retStr;
        }


        /// <summary>
        /// X4 always pads to four hex digits; for example 0x00FF gives "Pan 0x00FF", never "Pan
        /// 0xFF".
        /// </summary>
        public string GetPanId(ushort panAddress)
        {
            // The result is always 10 characters: the 6-character prefix plus four upper-case hex
            // digits. For example, 65535 gives "Pan 0xFFFF" and 0 gives "Pan 0x0000".
            return "Pan 0x" + panAddress.ToString("X4");
        }

        /// <summary>
        /// Uses the same four-digit padding as GetPanId; for example 0x0001 gives "Node 0x0001".
        /// </summary>
        public string GetNodeId(ushort nodeAddress)
        {
            // The result is always 11 characters because the prefix is one longer than GetPanId's.
            // For example, 0xABCD gives "Node 0xABCD", and 43981 gives the same text, since it is
            // the same value.
            return "Node 0x" + nodeAddress.ToString("X4");
        }


        /// <summary>
        /// Sends two requests in order and returns true only if both calls return true. If the
        /// callback subscription fails, the discovery request is never sent and false is returned
        /// at once. Networks found by the scan are not part of the return value.
        /// </summary>
        public bool ScanForPans()
        {
            bool result = true;

            // A new request object is built on every call, so nothing from an earlier scan is
            // carried over.
            GaldaRo.MtCmds.Util.CallbackSubCmd.Tx subscribeTx = new GaldaRo.MtCmds.Util.CallbackSubCmd.Tx();
            // The commandId is a fixed literal. It is not taken from
            // SharedAppObjs.CallbackSubCmdId, whose only member is the all-ones value, so every
            // scan sends the same subscription.
            subscribeTx.commandId = 0x0300;
            // Convert.ToByte(true) is 1, so action is sent as 1.
            subscribeTx.action = Convert.ToByte(true);

            // Only a true result here lets the discovery request below be sent.
            result = SharedAppObjs.mtOtaMsgs.MtSubscribeCallback(subscribeTx);
    
            // The value set at the top of the method is always overwritten before this test, so it
            // is never the one returned.
            if (result)
            {
                // Created only after a successful subscription. The mask and duration set below
                // are fixed, so every scan asks for the same channels and the same duration.
                GaldaRo.MtCmds.Nlme.NetDiscReq.Tx netDiscReq = new GaldaRo.MtCmds.Nlme.NetDiscReq.Tx();
                // Bits 11 through 26 are set, 16 bits in all. 0x07FFF800 is 0x07FFFFFF with the
                // low 11 bits (0x7FF) cleared.
                netDiscReq.channelMask = 0x07FFF800u;
                // A fixed 5 on every call; nothing passed to the method can change it.
                netDiscReq.duration = 5;
                // This return value replaces the subscription result. If the subscription
                // succeeded but this request returns false, the method returns false even though
                // the subscription request was already sent.
                result = SharedAppObjs.mtOtaMsgs.MtNetworkDiscoveryRequest(netDiscReq);
            }

            // True only when both calls returned true. False does not tell the caller which of the
            // two requests failed.
            return result;
        }
    
    }
}
