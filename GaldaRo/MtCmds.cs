/*
 * Declares the message ids and payload holders for a serial command protocol, grouped by
 * subsystem: Sys, Util, Debug, OtaApp, Sapi, Nlme and Ota. Each command class carries a name
 * string and, for messages sent from this side, a Parameter class holding its CmdId, plus Tx and
 * Rx classes with plain public fields. Nothing here reads or writes bytes; code elsewhere fills a
 * Tx, looks up the id, and maps incoming frames onto the matching Rx. All members are constants or
 * per-instance fields, so nothing is shared between messages.
 */
using System;

namespace GaldaRo
{
    /// <summary>
    /// Groups the MT command ids and payload layouts by subsystem; each nested Tx/Rx class lists
    /// fields in wire order, with any length byte before the array it sizes.
    /// </summary>
    public class MtCmds
    {
        /// <summary>
        /// Sys holds two requests that read and write non-volatile items, plus the reset
        /// indication.
        /// </summary>
        public class Sys
        {
            /// <summary>
            /// Ids at 0x80 and above are indications the dongle sends unprompted; lower ids are
            /// requests, following the split used across these enums.
            /// </summary>
            public enum CmdId
            {
                OsalNvRead = 0x08,
                OsalNvWrite = 0x09,
                /// <summary>
                /// ResetInd has no Parameter or Tx class, because nothing is sent with this id.
                /// </summary>
                ResetInd = 0x80,
            }

            public class OsalNvRead
            {
                /// <summary>
                /// The name is passed as cmdName when sending and used for logging.
                /// </summary>
                public const string name = "MT_SYS_OSAL_NV_READ";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.OsalNvRead;
                }

                public class Tx
                {
                    /// <summary>
                    /// id is 16 bits, so item ids run from 0 to 65535. offset is a single byte, so
                    /// a read can start at most 255 bytes into an item.
                    /// </summary>
                    public UInt16 id;
                    public byte offset;
                }

                public class Rx
                {
                    public byte status;
                    /// <summary>
                    /// length is one byte, so a single reply holds at most 255 value bytes.
                    /// </summary>
                    public byte length;
                    /// <summary>
                    /// Holds the number of bytes given by length.
                    /// </summary>
                    public byte[] value;
                }
            }

            public class OsalNvWrite
            {
                public const string name = "MT_SYS_OSAL_NV_WRITE";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.OsalNvWrite;
                }

                public class Tx
                {
                    public UInt16 id;
                    public byte offset;
                    /// <summary>
                    /// length is one byte, so one write carries at most 255 bytes. For example,
                    /// writing four bytes at offset 2 sets length to 4 and value to a four-byte
                    /// array.
                    /// </summary>
                    public byte length;
                    /// <summary>
                    /// The length field must equal value.Length so the receiver reads the right
                    /// number of bytes.
                    /// </summary>
                    public byte[] value;
                }

                public class Rx
                {
                    /// <summary>
                    /// status is a single byte, matching the ComDef codes.
                    /// </summary>
                    public byte status;
                }
            }

            public class ResetInd
            {
                /// <summary>
                /// The Rx class is empty because only the arrival of this indication matters.
                /// </summary>
                public const string name = "MT_SYS_RESET_IND";
                
                public class Rx
                {
                }
            }
        }

        /// <summary>
        /// Util has a single request here, the callback sub-command.
        /// </summary>
        public class Util
        {
            public enum CmdId
            {
                CallbackSubCmd = 0x06,
            }

            public class CallbackSubCmd
            {
                public const string name = "MT_UTIL_CALLBACK_SUB_CMD";
                /// <summary>
                /// CmdID sits directly on this class rather than in a nested Parameter class as in
                /// the other requests. Code therefore reads CallbackSubCmd.CmdID, not
                /// CallbackSubCmd.Parameter.CmdID.
                /// </summary>
                public const CmdId CmdID = CmdId.CallbackSubCmd;

                public class Tx
                {
                    /// <summary>
                    /// commandId is 16 bits, matching the type-then-cmd pair used by
                    /// MtStopWaitHandler.
                    /// </summary>
                    public UInt16 commandId;
                    public byte action;
                }

                public class Rx
                {
                    public byte status;
                }
            }
        }

        public class Debug
        {
            public enum CmdId
            {
                /// <summary>
                /// Msg is an indication only, so it has no Parameter or Tx class.
                /// </summary>
                Msg = 0x80,
            }

            public class Msg
            {
                public const string name = "MT_DEBUG_MSG";

                public class Rx
                {
                    /// <summary>
                    /// No length field sits beside message in this class, unlike the other arrays.
                    /// Its size therefore has to come from outside this class.
                    /// </summary>
                    public byte[] message;
                }
            }
        }

        public class OtaApp
        {
            /// <summary>
            /// Each of the first four indication ids equals a request id plus 0x80: 0x00 and 0x80,
            /// 0x01 and 0x81, 0x02 and 0x82, 0x03 and 0x83. EndpointInd (0x85) and DongleInd (0x8A)
            /// have no request with a matching low id.
            /// </summary>
            public enum CmdId
            {
                ReadAttributeReq = 0x00,
                ImageNotifyReq = 0x01,
                DiscoveryReq = 0x02,
                JoinReq = 0x03,
                LeaveReq = 0x04,

                ReadAttrInd = 0x80,
                ImageNotifyRsp = 0x81,
                DeviceInd = 0x82,
                JoinInd = 0x83,
                EndpointInd = 0x85,
                DongleInd = 0x8A,
            }

            public class ReadAttributeReq
            {
                public const string name = "OTA_APP_READ_ATTRIBUTE_REQ";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.ReadAttributeReq;
                }

                public class Tx
                {
                    /// <summary>
                    /// type and command are preset so every OtaApp request carries the same leading
                    /// pair, 0x14 then the request id; callers set only the fields after them.
                    /// </summary>
                    public byte type = 0x14;
                    /// <summary>
                    /// command holds the same value as this class's CmdId, 0x00. The same is true
                    /// in each OtaApp Tx, so changing an id in the enum means changing the preset
                    /// command byte in its Tx as well.
                    /// </summary>
                    public byte command = 0x00;
                    public UInt16 dstAddr;
                    public byte endpoint;
                    public UInt16 cluster;
                    /// <summary>
                    /// numAttr must equal attrId.Length.
                    /// </summary>
                    public byte numAttr;
                    /// <summary>
                    /// Each attrId entry is 16 bits. For example, numAttr of 3 is followed by six
                    /// bytes of attribute ids.
                    /// </summary>
                    public UInt16[] attrId;
                }
            }

            public class ImageNotifyReq
            {
                public const string name = "OTA_APP_IMAGE_NOTIFY_REQ";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.ImageNotifyReq;
                }

                public class Tx
                {
                    public byte type = 0x14;
                    public byte command = 0x01;
                    public UInt16 dstAddr;
                    public byte endpoint;
                    public byte payloadType;
                    public byte jitter;
                    public UInt16 manufacturer;
                    public UInt16 imageType;
                    /// <summary>
                    /// version is 32 bits, the widest field in this request.
                    /// </summary>
                    public UInt32 version;
                }
            }

            public class DiscoveryReq
            {
                public const string name = "OTA_APP_DISCOVERY_REQ";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.DiscoveryReq;
                }

                public class Tx
                {
                    public byte type = 0x14;
                    /// <summary>
                    /// Only the two preset bytes make up this request; it has no other fields to
                    /// set.
                    /// </summary>
                    public byte command = 0x02;
                }
            }

            public class JoinReq
            {
                public const string name = "OTA_APP_JOIN_REQ";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.JoinReq;
                }

                public class Tx
                {
                    public byte type = 0x14;
                    public byte command = 0x03;
                    public UInt16 panId;
                    /// <summary>
                    /// channel is a single byte next to the 16-bit panId that selects the network
                    /// to join.
                    /// </summary>
                    public byte channel;
                }
            }

            public class LeaveReq
            {
                public const string name = "OTA_APP_LEAVE_REQ";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.LeaveReq;
                }

                public class Tx
                {
                    public byte type = 0x14;
                    /// <summary>
                    /// Like DiscoveryReq, this request carries only the two preset bytes.
                    /// </summary>
                    public byte command = 0x04;
                }
            }

            public class ReadAttrInd
            {
                public const string name = "OTA_APP_READ_ATTRIBUTE_IND";

                public class Rx
                {
                    public UInt16 panId;
                    public UInt16 srcAddr;
                    public UInt16 cluster;
                    public UInt16 attrId;
                    public byte status;
                    public byte dataType;
                    /// <summary>
                    /// len gives the number of bytes in data. For example, len 2 means data holds
                    /// two bytes, read after dataType.
                    /// </summary>
                    public byte len;
                    public byte[] data;
                }
            }

            public class ImageNotifyRsp
            {
                public const string name = "OTA_APP_IMAGE_NOTIFY_RSP";

                public class Rx
                {
                }
            }

            public class DeviceInd
            {
                public const string name = "OTA_APP_DEVICE_IND";

                public class Rx
                {
                    public UInt16 pan;
                    public UInt16 addr;
                }
            }

            public class JoinInd
            {
                public const string name = "OTA_APP_JOIN_IND";

                public class Rx
                {
                    public UInt16 pan;
                }
            }

            public class EndpointInd
            {
                public const string name = "OTA_APP_ENDPOINT_IND";

                public class Rx
                {
                    /// <summary>
                    /// pan and addr identify a device as in DeviceInd; endPoint adds one endpoint
                    /// on that device.
                    /// </summary>
                    public UInt16 pan;
                    public UInt16 addr;
                    public byte endPoint;
                }
            }

            public class DongleInd
            {
                public const string name = "OTA_APP_DONGLE_IND";

                public class Rx
                {
                    public UInt16 panId;
                    public UInt16 shortAddr;
                    /// <summary>
                    /// logicalType is a raw byte, while the device roles are named in
                    /// Sapi.DeviceStart.LogicalType.
                    /// </summary>
                    public byte logicalType;
                    public byte otaEndpoint;
                    public byte channel;
                    public byte devState;
                }
            }
        }

        /// <summary>
        /// Sapi holds only the LogicalType enum here, with no command ids or payload classes.
        /// </summary>
        public class Sapi
        {
            public class DeviceStart
            {
                /// <summary>
                /// The role a device is started as, numbered as the stack's device types.
                /// </summary>
                public enum LogicalType
                {
                    Coordinator = 0,
                    Router = 1,
                }
            }
        }

        public class Nlme
        {
            public enum CmdId
            {
                /// <summary>
                /// NetDiscReq (0x09) and NetDiscConf (0x89) follow the rule that adds 0x80 to a
                /// request id. The other ids here are indications with no request.
                /// </summary>
                NetDiscReq = 0x09,

                DataConf = 0x80,
                DataInd = 0x81,
                JoinInd = 0x84,
                NetDiscConf = 0x89,
            }

            public class NetDiscReq
            {
                public const string name = "MT_NLME_NETWORK_DISCOVERY_REQ";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.NetDiscReq;
                }

                public class Tx
                {
                    /// <summary>
                    /// In the usual IEEE 802.15.4 layout, bit n of the mask stands for channel n.
                    /// So 0x07FFF800 covers channels 11 to 26, and 0x00000800 covers only channel
                    /// 11.
                    /// </summary>
                    public UInt32 channelMask;
                    public byte duration;
                }

                public class Rx
                {
                    public byte status;
                }
            }

            public class DataConf
            {
                public const string name = "MT_NLME_DATA_CONF";

                public class Rx
                {
                    public byte ndsuHandle;
                    public byte status;
                }
            }

            public class DataInd
            {
                public const string name = "MT_NLME_DATA_IND";
                
                public class Rx
                {
                    public UInt16 srcAddress;
                    /// <summary>
                    /// ndsuLength gives the byte count of ndsu, which precedes linkQuality on the
                    /// wire.
                    /// </summary>
                    public byte ndsuLength;
                    public byte[] ndsu;
                    /// <summary>
                    /// Because ndsu has a variable size, linkQuality sits at byte offset 3 plus
                    /// ndsuLength within this payload. For example, ndsuLength 5 puts it at offset
                    /// 8.
                    /// </summary>
                    public byte linkQuality;
                }
            }

            public class JoinInd
            {
                public const string name = "MT_NLME_JOIN_IND";

                public class Rx
                {
                    public UInt16 shortAddress;
                    /// <summary>
                    /// extendedAddress is a single 64-bit number, while AfAddrType keeps an
                    /// extended address as an eight-byte array. Moving a value between the two
                    /// means choosing a byte order.
                    /// </summary>
                    public UInt64 extendedAddress;
                    public byte capability;
                }
            }

            public class NetDiscConf
            {
                public const string name = "MT_NLME_NETWORK_DISCOVERY_CONF";

                public class Rx
                {
                    /// <summary>
                    /// numNetworks gives the number of PanInfo entries that follow.
                    /// </summary>
                    public byte numNetworks;
                    /// <summary>
                    /// Each PanInfo is a 16-bit panId followed by seven bytes, nine bytes in all.
                    /// For example, numNetworks 2 means 18 bytes of PanInfo follow.
                    /// </summary>
                    public PanInfo[] panInfo;
                }

                public class PanInfo
                {
                    public UInt16 panId;
                    public byte logicalChannel;
                    public byte beaconOrder;
                    public byte superFrameOrder;
                    public byte routerCapacity;
                    public byte deviceCapacity;
                    public byte version;
                    public byte stackProfile;
                }
            }
        }

        public class Ota
        {
            /// <summary>
            /// Here the ids below 0x80 belong to messages received, and the ids at 0x80 and above
            /// belong to the messages this side sends. Only FileReadRsp and NextImgRsp have a
            /// Parameter class.
            /// </summary>
            public enum CmdId
            {
                FileReadReq = 0x00,
                NextImgReq = 0x01,

                FileReadRsp = 0x80,
                NextImgRsp = 0x81,
                StatusInd = 0x82,
            }

            public class FileReadReq
            {
                public const string name = "MT_OTA_FILE_READ_REQ";

                /// <summary>
                /// FileReadReq and NextImgReq are received from the dongle, while FileReadRsp and
                /// NextImgRsp are sent back; the Rx/Tx direction follows that flow, not the Req/Rsp
                /// names.
                /// </summary>
                public class Rx
                {
                    public OtaCommon.ZclOTA_FileID fileId;
                    /// <summary>
                    /// A newly constructed AfAddrType already holds an eight-byte extAddr, so it is
                    /// not null until replaced.
                    /// </summary>
                    public AfAddrType afAddrType;
                    public UInt32 offset;
                    /// <summary>
                    /// offset is 32 bits and reqLen is one byte, so one request asks for at most
                    /// 255 bytes. For example, offset 1024 with reqLen 64 covers bytes 1024 to
                    /// 1087.
                    /// </summary>
                    public byte reqLen;
                }
            }

            public class NextImgReq
            {
                public const string name = "MT_OTA_NEXT_IMG_REQ";

                public class Rx
                {
                    public OtaCommon.ZclOTA_FileID fileId;
                    public AfAddrType afAddrType;
                    public byte options;
                    public UInt16 hwVer;
                    /// <summary>
                    /// ieee holds the requester's extended address bytes.
                    /// </summary>
                    public byte[] ieee;
                }
            }

            public class FileReadRsp
            {
                public const string name = "MT_OTA_FILE_READ_RSP";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.FileReadRsp;
                }

                public class Tx
                {
                    public OtaCommon.ZclOTA_FileID fileId;
                    public AfAddrType afAddrType;
                    public UInt32 offset;
                    /// <summary>
                    /// These four fields have the same names and types as those in FileReadReq.Rx,
                    /// so a reply can be filled by copying them from the request.
                    /// </summary>
                    public byte reqLen;
                }
            }

            public class NextImgRsp
            {
                public const string name = "MT_OTA_NEXT_IMG_RSP";

                public class Parameter
                {
                    public const CmdId CmdID = CmdId.NextImgRsp;
                }

                public class Tx
                {
                    public OtaCommon.ZclOTA_FileID fileId;
                    public AfAddrType afAddrType;
                    public byte status;
                    public byte options;
                    /// <summary>
                    /// imageSize is 32 bits, so it can describe an image of up to 4294967295 bytes.
                    /// </summary>
                    public UInt32 imageSize;
                }
            }

            public class StatusInd
            {
                public const string name = "MT_OTA_STATUS_IND";

                public class Rx
                {
                    public UInt16 pan;
                    public UInt16 shortAddr;
                    public byte type;
                    /// <summary>
                    /// type, status and optional are single raw bytes with no enum attached in this
                    /// file.
                    /// </summary>
                    public byte status;
                    public byte optional;
                }
            }
        }
    }
}
