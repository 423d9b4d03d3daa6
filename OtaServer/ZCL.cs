/*
 * Defines byte codes for the ZCL command format in two tables, one of data type identifiers and
 * one of status values. Both tables are plain constants with no behaviour, so code that builds or
 * parses frames compares raw bytes against them. The tables overlap, with 0xFF being both
 * ZCL_DATATYPE_UNKNOWN and ZCL_STATUS_CMD_HAS_RSP, so a byte has meaning only once it is known
 * which field it came from.
 */
using System;

namespace OtaServer
{
    /// <summary>
    /// Holds only constants, used as Zcl.NAME without creating an instance.
    /// </summary>
    public class Zcl  // ZCL_General.h
    {
        // ---------------------------------------------------------------------
        //
        // Command Format Constants
        //
        // ---------------------------------------------------------------------

        // Data Type
        //
        public const byte ZCL_DATATYPE_NO_DATA = 0x00;
        /// <summary>
        /// The fixed-width families DATA, BITMAP, UINT and INT each take eight consecutive codes,
        /// and within a family the low three bits give the width in bytes minus one: DATA8 at 0x08
        /// has low bits 0, so one byte, and DATA64 at 0x0F has low bits 7, so eight bytes.
        /// </summary>
        public const byte ZCL_DATATYPE_DATA8 = 0x08;
        public const byte ZCL_DATATYPE_DATA16 = 0x09;
        public const byte ZCL_DATATYPE_DATA24 = 0x0A;
        public const byte ZCL_DATATYPE_DATA32 = 0x0B;
        public const byte ZCL_DATATYPE_DATA40 = 0x0C;
        public const byte ZCL_DATATYPE_DATA48 = 0x0D;
        public const byte ZCL_DATATYPE_DATA56 = 0x0E;
        public const byte ZCL_DATATYPE_DATA64 = 0x0F;
        public const byte ZCL_DATATYPE_BOOLEAN = 0x10;
        public const byte ZCL_DATATYPE_BITMAP8 = 0x18;
        public const byte ZCL_DATATYPE_BITMAP16 = 0x19;
        public const byte ZCL_DATATYPE_BITMAP24 = 0x1A;
        public const byte ZCL_DATATYPE_BITMAP32 = 0x1B;
        public const byte ZCL_DATATYPE_BITMAP40 = 0x1C;
        public const byte ZCL_DATATYPE_BITMAP48 = 0x1D;
        public const byte ZCL_DATATYPE_BITMAP56 = 0x1E;
        public const byte ZCL_DATATYPE_BITMAP64 = 0x1F;
        /// <summary>
        /// Unsigned integers follow the same rule from 0x20: UINT32 is 0x23, whose low bits are 3,
        /// so four bytes.
        /// </summary>
        public const byte ZCL_DATATYPE_UINT8 = 0x20;
        public const byte ZCL_DATATYPE_UINT16 = 0x21;
        public const byte ZCL_DATATYPE_UINT24 = 0x22;
        public const byte ZCL_DATATYPE_UINT32 = 0x23;
        public const byte ZCL_DATATYPE_UINT40 = 0x24;
        public const byte ZCL_DATATYPE_UINT48 = 0x25;
        public const byte ZCL_DATATYPE_UINT56 = 0x26;
        public const byte ZCL_DATATYPE_UINT64 = 0x27;
        /// <summary>
        /// Each signed code is eight above the unsigned code of the same width, for example UINT16
        /// at 0x21 and INT16 at 0x29.
        /// </summary>
        public const byte ZCL_DATATYPE_INT8 = 0x28;
        public const byte ZCL_DATATYPE_INT16 = 0x29;
        public const byte ZCL_DATATYPE_INT24 = 0x2A;
        public const byte ZCL_DATATYPE_INT32 = 0x2B;
        public const byte ZCL_DATATYPE_INT40 = 0x2C;
        public const byte ZCL_DATATYPE_INT48 = 0x2D;
        public const byte ZCL_DATATYPE_INT56 = 0x2E;
        public const byte ZCL_DATATYPE_INT64 = 0x2F;
        public const byte ZCL_DATATYPE_ENUM8 = 0x30;
        public const byte ZCL_DATATYPE_ENUM16 = 0x31;
        public const byte ZCL_DATATYPE_SEMI_PREC = 0x38;
        public const byte ZCL_DATATYPE_SINGLE_PREC = 0x39;
        public const byte ZCL_DATATYPE_DOUBLE_PREC = 0x3A;
        /// <summary>
        /// String types come in short and long octet and char forms, from 0x41 to 0x44.
        /// </summary>
        public const byte ZCL_DATATYPE_OCTET_STR = 0x41;
        public const byte ZCL_DATATYPE_CHAR_STR = 0x42;
        public const byte ZCL_DATATYPE_LONG_OCTET_STR = 0x43;
        public const byte ZCL_DATATYPE_LONG_CHAR_STR = 0x44;
        public const byte ZCL_DATATYPE_ARRAY = 0x48;
        public const byte ZCL_DATATYPE_STRUCT = 0x4C;
        public const byte ZCL_DATATYPE_SET = 0x50;
        public const byte ZCL_DATATYPE_BAG = 0x51;
        /// <summary>
        /// Time and identifier types use codes from 0xE0 upward, well above the collection types
        /// that end with BAG at 0x51.
        /// </summary>
        public const byte ZCL_DATATYPE_TOD = 0xE0;
        public const byte ZCL_DATATYPE_DATE = 0xE1;
        public const byte ZCL_DATATYPE_UTC = 0xE2;
        public const byte ZCL_DATATYPE_CLUSTER_ID = 0xE8;
        public const byte ZCL_DATATYPE_ATTR_ID = 0xE9;
        public const byte ZCL_DATATYPE_BAC_OID = 0xEA;
        public const byte ZCL_DATATYPE_IEEE_ADDR = 0xF0;
        public const byte ZCL_DATATYPE_128_BIT_SEC_KEY = 0xF1;
        public const byte ZCL_DATATYPE_UNKNOWN = 0xFF;

        // Status
        //
        public const byte ZCL_STATUS_SUCCESS = 0x00;
        /// <summary>
        /// Only 0x00 means plain success; any nonzero status means some other outcome.
        /// </summary>
        public const byte ZCL_STATUS_FAILURE = 0x01;
        public const byte ZCL_STATUS_NOT_AUTHORIZED = 0x7E;
        /// <summary>
        /// From MALFORMED_COMMAND at 0x80 the codes are consecutive up to 0x99 and then jump to
        /// 0xC0.
        /// </summary>
        public const byte ZCL_STATUS_MALFORMED_COMMAND = 0x80;
        public const byte ZCL_STATUS_UNSUP_CLUSTER_COMMAND = 0x81;
        public const byte ZCL_STATUS_UNSUP_GENERAL_COMMAND = 0x82;
        public const byte ZCL_STATUS_UNSUP_MANU_CLUSTER_COMMAND = 0x83;
        public const byte ZCL_STATUS_UNSUP_MANU_GENERAL_COMMAND = 0x84;
        public const byte ZCL_STATUS_INVALID_FIELD = 0x85;
        public const byte ZCL_STATUS_UNSUPPORTED_ATTRIBUTE = 0x86;
        public const byte ZCL_STATUS_INVALID_VALUE = 0x87;
        public const byte ZCL_STATUS_READ_ONLY = 0x88;
        public const byte ZCL_STATUS_INSUFFICIENT_SPACE = 0x89;
        public const byte ZCL_STATUS_DUPLICATE_EXISTS = 0x8A;
        public const byte ZCL_STATUS_NOT_FOUND = 0x8B;
        public const byte ZCL_STATUS_UNREPORTABLE_ATTRIBUTE = 0x8C;
        public const byte ZCL_STATUS_INVALID_DATA_TYPE = 0x8D;
        public const byte ZCL_STATUS_INVALID_SELECTOR = 0x8E;
        public const byte ZCL_STATUS_WRITE_ONLY = 0x8F;
        public const byte ZCL_STATUS_INCONSISTENT_STARTUP_STATE = 0x90;
        public const byte ZCL_STATUS_DEFINED_OUT_OF_BAND = 0x91;
        public const byte ZCL_STATUS_INCONSISTENT = 0x92;
        public const byte ZCL_STATUS_ACTION_DENIED = 0x93;
        /// <summary>
        /// The codes from 0x94 to 0x99 cover timeout, abort and image outcomes, such as
        /// ZCL_STATUS_NO_IMAGE_AVAILABLE at 0x98.
        /// </summary>
        public const byte ZCL_STATUS_TIMEOUT = 0x94;
        public const byte ZCL_STATUS_ABORT = 0x95;
        public const byte ZCL_STATUS_INVALID_IMAGE = 0x96;
        public const byte ZCL_STATUS_WAIT_FOR_DATA = 0x97;
        public const byte ZCL_STATUS_NO_IMAGE_AVAILABLE = 0x98;
        public const byte ZCL_STATUS_REQUIRE_MORE_IMAGE = 0x99;
        /// <summary>
        /// Hardware, software and calibration errors form a separate block starting at 0xC0.
        /// </summary>
        public const byte ZCL_STATUS_HARDWARE_FAILURE = 0xC0;
        public const byte ZCL_STATUS_SOFTWARE_FAILURE = 0xC1;
        public const byte ZCL_STATUS_CALIBRATION_ERROR = 0xC2;

        // Special case for Command Response
        public const byte ZCL_STATUS_CMD_HAS_RSP = 0xFF;
    }
}
