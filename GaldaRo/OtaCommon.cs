/*
 * Holds the constants for the over-the-air upgrade message layer and the image file header, plus
 * helpers that turn those records into raw bytes and back. OtaParseHeader and OtaWriteHeader each
 * keep a running index over the same field order, so a change to one must be mirrored in the
 * other. The file ID and address helpers do the same for smaller records, advancing an index the
 * caller passes by ref so records can sit back to back. Byte packing goes through the one
 * DataUtils instance, whose ref error flag is checked after each step. A separate pair of string
 * helpers builds an image file name from a file ID and reads a file ID back from a name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GaldaRo
{
    public class OtaCommon
    {
        // MT OTA reserved endpoints
        public const byte OTA_SYSAPP_ENDPOINT = 20;

        // Max attributes number for the MT_OTA cluster
        public const byte OTA_APP_MAX_ATTRIBUTES = 7;
        // OTA endpoint message position
        public const byte MT_APP_ENDPOINT_POS =   0;
        public const byte MT_APP_COMMAND_POS =    1;
        public const byte MT_APP_DATA_POS =       2;

        // OTA Application Request message types
        public const byte OTA_APP_READ_ATTRIBUTE_REQ   = 0x00;
        public const byte OTA_APP_IMAGE_NOTIFY_REQ     = 0x01;
        public const byte OTA_APP_DISCOVERY_REQ        = 0x02;
        public const byte OTA_APP_JOIN_REQ             = 0x03;
        public const byte OTA_APP_LEAVE_REQ            = 0x04;

        // OTA Application Response message types
        public const byte OTA_APP_READ_ATTRIBUTE_IND   = 0x80;
        /// <summary>
        /// Every response or indication code here has bit 0x80 set, while the request codes 0x00 to
        /// 0x04 have it clear, so the top bit alone separates the two groups.
        /// </summary>
        public const byte OTA_APP_IMAGE_NOTIFY_RSP     = 0x81;
        public const byte OTA_APP_DEVICE_IND           = 0x82;
        public const byte OTA_APP_JOIN_IND             = 0x83;
        public const byte OTA_APP_ENDPOINT_IND         = 0x85;
        public const byte OTA_APP_DONGLE_IND           = 0x8A;

        // Status of a next image or file read response
        public enum OTA_IMG_RSP_STATUS
        {
            /// <summary>
            /// Members take their numbers from ZComDef status bytes, so casting a received status
            /// byte to this enum gives a named member only for 0x00, 0x95 or 0x98.
            /// </summary>
            otaSuccess = ZComDef.ZSuccess,
            otaAbort = ZComDef.ZOtaAbort,
            otaNoImageAvailable = ZComDef.ZOtaNoImageAvailable,
        }

        // Invalid message ID
        public const byte OTA_INVALID_ID = 0xFF;

        // HEADER DEFINITIONS
        // OTA Header Magic Number - 0x0BEEF11E
        public const uint OTA_HDR_MAGIC_NUMBER = 0x0BEEF11E;

        // OTA block size
        public const byte OTA_HDR_BLOCK_SIZE = 128;

        // OTA Stack Version
        public const byte OTA_HDR_STACK_VERSION = 0x0002;

        // OTA Header Version
        public const ushort OTA_HDR_HEADER_VERSION = 0x0100;

        // OTA Header Field Control
        public const byte OTA_HDR_FIELD_CTRL = 0x0000;

        // OTA Minimum and Maximum Header Length
        public const byte OTA_HEADER_LEN_MIN = 56;
        /// <summary>
        /// The 13 bytes between minimum and maximum are the optional fields: 1 for the security
        /// credential version, 8 for the destination IEEE address and 4 for the two hardware
        /// versions, each present only when its field-control bit is set (56 + 13 = 69).
        /// </summary>
        public const byte OTA_HEADER_LEN_MAX = 69;

        // OTA ECDSA Minimum Header Length
        public const byte OTA_HEADER_LEN_MIN_ECDSA = 166;

        // OTA Header Manufacturer String Length
        public const byte OTA_HEADER_STR_LEN = 32;

        // Located in stream at 52 Bytes
        public const byte OTA_HEADER_IMAGE_SIZE_POS = 52;

        // Located in stream at 10 Bytes
        public const byte OTA_HEADER_FILE_ID_POS = 10;

        // OTA Header Field Control indicators for optional fields
        public const byte OTA_FC_SCV_PRESENT = 0x01;   // Security Credentials
        /// <summary>
        /// Each flag is a separate bit, so a field control of 0x05 carries the credential version
        /// and the hardware versions but no destination address.
        /// </summary>
        public const byte OTA_FC_DSF_PRESENT = 0x02;   // Eui64 Gateway Address
        public const byte OTA_FC_HWV_PRESENT = 0x04;   // Hardware versions

        // OTA Sub-Element next sub-elementHeader is six bytes, two for tag and four for length
        public const byte OTA_SUB_ELEMENT_HDR_LEN = 6;

        // OTA Sub-Element Tags
        public const byte OTA_UPGRADE_IMAGE_TAG_ID = 0;
        public const byte OTA_ECDSA_SIGNATURE_TAG_ID = 1;
        public const byte OTA_EDCSA_CERTIFICATE_TAG_ID = 2;

        // End Device Request Options
        public const byte MT_OTA_HW_VER_PRESENT_OPTION = 0x01;
        public const byte MT_OTA_QUERY_SPECIFIC_OPTION = 0x02;

        // Download Complete options
        public const byte MT_OTA_DL_COMPLETE = 0x00;

        private const string moduleName = "OtaCommon";

        /// <summary>
        /// One instance serves every method; each packing or unpacking call reports failure through
        /// the ref error flag the caller checks next.
        /// </summary>
        private DataUtils dataUtils = new DataUtils();

        /// <summary>
        /// Returns true only when every mandatory field and every optional field flagged in
        /// fieldControl was read. With non-empty data the caller's header is replaced by a new
        /// object before parsing starts, so after a failure it holds a partly filled header; with
        /// null or empty data it is left untouched. headerLength is stored but does not bound the
        /// read, as field presence is decided by fieldControl alone.
        /// </summary>
        public bool OtaParseHeader(ref OtaImageHeader otaImageHeader, byte[] data)
        {
            bool isParsed = false;

            if ((data != null) && (data.Length > 0))
            {
                otaImageHeader = new OtaImageHeader();

                int index = 0;
                bool error = false;

                // Mandatory fields take 56 bytes in this order: magic 4, header version 2, header
                // length 2, field control 2, manufacturer 2, image type 2, file version 4, stack
                // version 2, header string 32, image size 4. That puts the file ID at offset 10
                // and the image size at 52, matching OTA_HEADER_FILE_ID_POS and
                // OTA_HEADER_IMAGE_SIZE_POS.
                otaImageHeader.magicNumber = dataUtils.Unload32Bits(data, ref index, ref error, false);
                if (!error)
                {
                    otaImageHeader.headerVersion = dataUtils.Unload16Bits(data, ref index, ref error, false);
                    if (!error)
                    {
                        otaImageHeader.headerLength = dataUtils.Unload16Bits(data, ref index, ref error, false);
                        if (!error)
                        {
                            otaImageHeader.fieldControl = dataUtils.Unload16Bits(data, ref index, ref error, false);
                            if (!error)
                            {
                                // fileId is a struct held in a field of a class, so its members
                                // can be assigned in place here.
                                otaImageHeader.fileId.manufacturer = dataUtils.Unload16Bits(data, ref index, ref error, false);
                                if (!error)
                                {
                                    otaImageHeader.fileId.type = dataUtils.Unload16Bits(data, ref index, ref error, false);
                                    if (!error)
                                    {
                                        otaImageHeader.fileId.version = dataUtils.Unload32Bits(data, ref index, ref error, false);
                                        if (!error)
                                        {
                                            otaImageHeader.stackVersion = dataUtils.Unload16Bits(data, ref index, ref error, false);
                                            if (!error)
                                            {
                                                // The count is explicit, so the string fills offsets
                                                // 20 to 51 and the image size follows at 52.
                                                dataUtils.UnloadDataBytes(data, OTA_HEADER_STR_LEN, ref index, ref otaImageHeader.headerString, ref error);
                                                if (!error)
                                                {
                                                    otaImageHeader.imageSize = dataUtils.Unload32Bits(data, ref index, ref error, false);
                                                    if (!error)
                                                    {
                                                        // Optional fields follow in a fixed order:
                                                        // credential version, destination address, hardware
                                                        // versions; a clear flag skips its field, so later
                                                        // present fields move forward. Example: field
                                                        // control 0x04 puts minHwVer at offset 56 and
                                                        // maxHwVer at 58.
                                                        if ((otaImageHeader.fieldControl & OTA_FC_SCV_PRESENT) == OTA_FC_SCV_PRESENT)
                                                        {
                                                            otaImageHeader.secCredentialVer = dataUtils.Unload8Bits(data, ref index, ref error);
                                                            if (error)
                                                            {
                                                                return isParsed;
                                                            }
                                                        }

                                                        if ((otaImageHeader.fieldControl & OTA_FC_DSF_PRESENT) == OTA_FC_DSF_PRESENT)
                                                        {
                                                            dataUtils.UnloadDataBytes(data, ZComDef.Z_EXTADDR_LEN, ref index, ref otaImageHeader.destIEEE, ref error);
                                                        }

                                                        if ((otaImageHeader.fieldControl & OTA_FC_HWV_PRESENT) == OTA_FC_HWV_PRESENT)
                                                        {
                                                            otaImageHeader.minHwVer = dataUtils.Unload16Bits(data, ref index, ref error, false);
                                                            if (error)
                                                            {
                                                                return isParsed;
                                                            }

                                                            otaImageHeader.maxHwVer = dataUtils.Unload16Bits(data, ref index, ref error, false);
                                                            if (error)
                                                            {
                                                                return isParsed;
                                                            }
                                                        }
                                                        isParsed = !error;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return isParsed;
        }

        /// <summary>
        /// Serialises the header into the caller's existing buffer in the same order and sizes
        /// OtaParseHeader reads; a null or empty buffer returns false without writing anything.
        /// Optional fields again follow fieldControl only, and headerLength is written as given
        /// rather than computed from the flags.
        /// </summary>
        public bool OtaWriteHeader(OtaImageHeader header, ref byte[] data)
        {
            bool success = false;

            if ((data != null) && (data.Length > 0))
            {
                int index = 0;
                bool error = false;

                dataUtils.Load32Bits(ref data, ref index, header.magicNumber, ref error, false);
                if (!error)
                {
                    dataUtils.Load16Bits(ref data, ref index, header.headerVersion, ref error, false);
                    if (!error)
                    {
                        dataUtils.Load16Bits(ref data, ref index, header.headerLength, ref error, false);
                        if (!error)
                        {
                            dataUtils.Load16Bits(ref data, ref index, header.fieldControl, ref error, false);
                            if (!error)
                            {
                                dataUtils.Load16Bits(ref data, ref index, header.fileId.manufacturer, ref error, false);
                                if (!error)
                                {
                                    dataUtils.Load16Bits(ref data, ref index, header.fileId.type, ref error, false);
                                    if (!error)
                                    {
                                        dataUtils.Load32Bits(ref data, ref index, header.fileId.version, ref error, false);
                                        if (!error)
                                        {
                                            dataUtils.Load16Bits(ref data, ref index, header.stackVersion, ref error, false);
                                            if (!error)
                                            {
                                                // No count is passed here, so the header's array is
                                                // relied on to hold the 32 bytes the constructor
                                                // gives it, which keeps the image size at offset 52.
                                                dataUtils.LoadDataBytes(ref data, ref index, header.headerString, ref error);
                                                if (!error)
                                                {
                                                    dataUtils.Load32Bits(ref data, ref index, header.imageSize, ref error, false);
                                                    if (!error)
                                                    {
                                                        if ((header.fieldControl & OTA_FC_SCV_PRESENT) == OTA_FC_SCV_PRESENT)
                                                        {
                                                            dataUtils.Load8Bits(ref data, ref index, header.secCredentialVer, ref error);
                                                        }

                                                        if ((header.fieldControl & OTA_FC_DSF_PRESENT) == OTA_FC_DSF_PRESENT)
                                                        {
                                                            dataUtils.LoadDataBytes(ref data, ref index, header.destIEEE, ref error);
                                                        }

                                                        if ((header.fieldControl & OTA_FC_HWV_PRESENT) == OTA_FC_HWV_PRESENT)
                                                        {
                                                            dataUtils.Load16Bits(ref data, ref index, header.minHwVer, ref error, false);
                                                            if (error)
                                                            {
                                                                return success;
                                                            }

                                                            dataUtils.Load16Bits(ref data, ref index, header.maxHwVer, ref error, false);
                                                            if (error)
                                                            {
                                                                return success;
                                                            }
                                                        }

                                                        success = !error;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Appends to name rather than assigning it, so the caller passes an empty string or a
        /// prefix; a null name returns false. Each file ID field becomes upper-case hex, or '*'
        /// when it holds the all-ones value, joined by '-', then text and '.zigbee' are added.
        /// Example: manufacturer 0x1234, type 0xFFFF, version 0x00000005 and text "_v" give
        /// "1234-*-0005_v.zigbee".
        /// </summary>
        public bool OtaGetFileName(ref string name, ZclOTA_FileID fileId, string text)
        {
            bool success = false;

            if (name != null)
            {
                // Manufacturer code
                if (fileId.manufacturer == 0xFFFF)
                {
                    name += '*';
                }
                else
                {
                    name += fileId.manufacturer.ToString("X4");
                }

                name += '-';

                // Image type
                if (fileId.type == 0xFFFF)
                {
                    name += '*';
                }
                else
                {
                    name += fileId.type.ToString("X4");
                }

                name += '-';

                // Image version
                if (fileId.version == 0xFFFFFFFF)
                {
                    name += '*';
                }
                else
                {
                    // X4 sets a minimum of four digits, so a version above 0xFFFF prints with up
                    // to eight, e.g. 0x10020003 gives 10020003.
                    name += fileId.version.ToString("X4");
                }

                // Add given string
                if ((text != null) && (text.Length > 0))
                {
                    name += text;
                }

                name += ".zigbee";

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Reads a file ID from the start of a name: four hex characters of manufacturer, four of
        /// image type and eight of version, with one separator character before the second and
        /// third fields. Names under 19 characters return false and leave fileId unchanged. A
        /// non-hex character, including the '*' wildcard, makes Uri.FromHex throw ArgumentException
        /// instead of returning false. Example: "1A2B-0003-00000005" yields manufacturer 0x1A2B,
        /// type 0x0003, version 0x00000005.
        /// </summary>
        public bool OtaSplitFileName(string name, ref ZclOTA_FileID fileId)
        {
            bool isParsed = false;

            if ((name != null) && (name.Length > 0) && (name.Length >= 19))
            {
                byte[] text = dataUtils.GetBytes(name);
                int index = 0;

                // Manufacturer code
                fileId.manufacturer = 0;
                for (int i = 0; i < 4; i++)
                {
                    // Digits are shifted in from the top: for "1A2B" the steps add 0x1000, 0x0A00,
                    // 0x0020 and 0x000B, giving 0x1A2B; the second index++ steps over the other
                    // byte of the same character.
                    fileId.manufacturer |= (ushort)(Uri.FromHex((char)text[index++]) << (3 - i) * 4);
                    index++;
                }
                // Skips the separator between two fields (two bytes, as each character).
                index += 2;

                // Image type
                fileId.type = 0;
                for (int i = 0; i < 4; i++)
                {
                    fileId.type |= (ushort)(Uri.FromHex((char)text[index++]) << (3 - i) * 4);
                    index++;
                }
                index += 2;

                // Image version
                fileId.version = 0;
                for (int i = 0; i < 8; i++)
                {
                    // Eight digits with shifts from 28 down to 0 fill the whole 32-bit version.
                    fileId.version |= (uint)(Uri.FromHex((char)text[index++]) << (7 - i) * 4);
                    index++;
                }

                isParsed = true;
            }

            return isParsed;
        }

        /// <summary>
        /// Writes manufacturer, image type and version (2, 2 and 4 bytes, the same order used
        /// inside the image header) at the caller's index. Returns false for a null list or at the
        /// first failing write.
        /// </summary>
        public bool OtaFileIdToStream(ZclOTA_FileID fileId, ref ArrayList stream, ref int index)
        {
            bool success = false;

            if (stream != null)
            {
                bool error = false;

                dataUtils.Load16Bits(ref stream, ref index,  fileId.manufacturer, ref error, false);
                if (!error)
                {
                    dataUtils.Load16Bits(ref stream, ref index, fileId.type, ref error, false);
                    if (!error)
                    {
                        dataUtils.Load32Bits(ref stream, ref index, fileId.version, ref error, false);
                        if (!error)
                        {
                            success = true;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Counterpart of OtaFileIdToStream reading from a byte array. The fields are zeroed first
        /// because C# requires an out parameter to be assigned on every path; a null stream returns
        /// false with all zeros, and a failing read leaves the fields read so far set.
        /// </summary>
        public bool OtaStreamToFileId(out ZclOTA_FileID fileId, byte[] stream, ref int index)
        {
            bool isParsed = false;

            fileId.manufacturer = 0;
            fileId.type = 0;
            fileId.version = 0;

            if (stream != null)
            {
                bool error = false;

                fileId.manufacturer = dataUtils.Unload16Bits(stream, ref index, ref error, false);
                if (!error)
                {
                    fileId.type = dataUtils.Unload16Bits(stream, ref index, ref error, false);
                    if (!error)
                    {
                        fileId.version = dataUtils.Unload32Bits(stream, ref index, ref error, false);
                        if (!error)
                        {
                            isParsed = true;
                        }
                    }
                }
            }

            return isParsed;
        }

        /// <summary>
        /// Writes an address record: mode byte, then the address only for the 16-bit or 64-bit
        /// modes, then endpoint and PAN ID. Any other mode writes no address bytes, so the record
        /// is 4 bytes long, against 6 for a 16-bit address and 4 plus the extAddr length for a
        /// 64-bit one.
        /// </summary>
        public bool OtaAfAddrToStream(AfAddrType addrType, ref ArrayList stream, ref int index)
        {
            bool success = false;

            if (stream != null)
            {
                bool error = false;

                dataUtils.Load8Bits(ref stream, ref index, (byte)addrType.mode, ref error);
                if (!error)
                {
                    if (addrType.mode == AfAddrType.Mode.afAddr16Bit)
                    {
                        dataUtils.Load16Bits(ref stream, ref index, addrType.shortAddr, ref error, false);
                    }
                    else if (addrType.mode == AfAddrType.Mode.afAddr64Bit)
                    {
                        dataUtils.LoadDataBytes(ref stream, ref index, addrType.extAddr, ref error);
                    }

                    if (!error)
                    {
                        dataUtils.Load8Bits(ref stream, ref index, addrType.endPoint, ref error);
                        if (!error)
                        {
                            dataUtils.Load16Bits(ref stream, ref index, addrType.panId, ref error, false);
                            if (!error)
                            {
                                success = true;
                            }
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Reads a record in the layout OtaAfAddrToStream writes. Defaults are assigned first so
        /// the out parameter is complete on every path; a null stream returns false with 16-bit
        /// mode and a zero address, endpoint and PAN ID.
        /// </summary>
        public bool OtaStreamToAfAddr(out AfAddrType addrType, byte[] stream, ref int index)
        {
            bool isParsed = false;

            addrType = new AfAddrType();
            addrType.mode       = AfAddrType.Mode.afAddr16Bit;
            addrType.shortAddr  = 0x0000;
            // Preallocated so the 64-bit branch below has a destination, and so other modes return
            // a zeroed array rather than null.
            addrType.extAddr    = new byte[ZComDef.Z_EXTADDR_LEN];
            addrType.endPoint   = 0x00;
            addrType.panId      = 0x0000;

            if (stream != null)
            {
                bool error = false;

                // The byte is cast without a range check, so any value becomes a mode; values
                // other than the two address modes go straight to the endpoint.
                addrType.mode = (AfAddrType.Mode)dataUtils.Unload8Bits(stream, ref index, ref error);
                if (!error)
                {
                    if (addrType.mode == AfAddrType.Mode.afAddr16Bit)
                    {
                        addrType.shortAddr = dataUtils.Unload16Bits(stream, ref index, ref error, false);
                    }
                    else if (addrType.mode == AfAddrType.Mode.afAddr64Bit)
                    {
                        // extAddr is eight bytes, the count the read call fills.
                        dataUtils.UnloadDataBytes(stream, ref index, ref addrType.extAddr, ref error);
                    }

                    if (!error)
                    {
                        addrType.endPoint = dataUtils.Unload8Bits(stream, ref index, ref error);
                        if (!error)
                        {
                            addrType.panId = dataUtils.Unload16Bits(stream, ref index, ref error, false);
                            if (!error)
                            {
                                isParsed = true;
                            }
                        }
                    }
                }
            }

            return isParsed;
        }

        /// <summary>
        /// Holds every header field, mandatory and optional; the optional ones keep their defaults,
        /// zero or zeroed arrays, when their fieldControl bit is clear.
        /// </summary>
        public class OtaImageHeader
        {
            public uint magicNumber;
            public ushort headerVersion;
            public ushort headerLength;
            public ushort fieldControl;
            public ZclOTA_FileID fileId;
            public ushort stackVersion;
            public byte[] headerString;
            public uint imageSize;
            public byte secCredentialVer;
            public byte[] destIEEE;
            public ushort minHwVer;
            public ushort maxHwVer;
            /// <summary>
            /// Preallocates the fixed-size arrays so OtaParseHeader has destinations for its byte
            /// reads and OtaWriteHeader never meets a null array.
            /// </summary>
            public OtaImageHeader()
            {
                headerString = new byte[OTA_HEADER_STR_LEN];
                destIEEE = new byte[ZComDef.Z_EXTADDR_LEN];
            }
        };

        // OTA SubElementHeader
        public struct OTA_SubElementHdr
        {
            /// <summary>
            /// tag (2 bytes) plus length (4 bytes) make the 6 bytes of OTA_SUB_ELEMENT_HDR_LEN.
            /// </summary>
            public ushort tag;
            public uint length;
        };

        /// <summary>
        /// A value type: passing it to OtaGetFileName or OtaFileIdToStream copies it, which is why
        /// the methods that fill one take it by ref or out.
        /// </summary>
        public struct ZclOTA_FileID
        {
            public ushort manufacturer;       // Manufacturer ID
            public ushort type;               // Type
            public uint version;              // Version
        };
    }
}
