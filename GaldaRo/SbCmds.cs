/*
 * Declares the serial-bootloader command set: numeric ids, and for each command a name string with
 * a Tx class for request fields and an Rx class for reply fields. Several Tx classes have no
 * fields, and every Rx except TargetBootload's starts with a status byte.
 */
namespace GaldaRo
{
    public class SbCmds
    {
        /// <summary>
        /// Ids are not contiguous (1 to 4, then 0x10 and 0x20), so code must not treat them as a
        /// dense index range.
        /// </summary>
        public enum CmdId
        {
            Write = 1,
            Read = 2,
            Enable = 3,
            Handshake = 4,
            TargetReboot = 0x10,
            Encrypt = 0x20,
        }

        public class Write
        {
            public const string name = "SB_WRITE_CMD";

            public class Tx
            {
                public uint firstAddr;
                public uint length;
                public byte[] data;
            }
            public class Rx
            {
                public byte status;
            }
        }
        
        public class Read
        {
            public const string name = "SB_READ_CMD";

            public class Tx
            {
                public uint firstAddr;
                public uint length;
            }
            public class Rx
            {
                public byte status;
                /// <summary>
                /// The reply repeats address and length next to data, letting a caller check it
                /// against the request it answers.
                /// </summary>
                public uint address;
                public uint length;
                public byte[] data;
            }
        }

        public class Enable
        {
            public const string name = "SB_ENABLE_CMD";

            public class Tx
            {
                // Empty structure
            }
            public class Rx
            {
                public byte status;
            }
        }

        public class Handshake
        {
            public const string name = "SB_HANDSHAKE_CMD";

            public class Tx
            {
                // Empty structure
            }
            public class Rx
            {
                public byte status;
                public uint bootloaderRev;
                public byte deviceType;
                /// <summary>
                /// Both limits come from the device in the handshake reply rather than being fixed
                /// here.
                /// </summary>
                public uint maxDataLen;
                public uint pageSize;
            }
        }

        public class TargetBootload
        {
            public const string name = "SB_TGT_BOOTLOAD";

            public class Tx
            {
                // Empty structure
            }
            public class Rx
            {
                // Empty structure
                // Device reboots after sending readAck without sending anything else
            }
        }

        public class Crypt
        {
            public const string name = "SB_CRYPT_CMD";
            public const int signatureLength = 16;
            public class Tx
            {
                // Empty structure
            }
            public class Rx
            {
                public byte status;
                /// <summary>
                /// Allocated per instance at signatureLength bytes, so a freshly built Rx never has
                /// a null signature.
                /// </summary>
                public byte[] signature = new byte[SbCmds.Crypt.signatureLength];
            }
        }
    }
}
