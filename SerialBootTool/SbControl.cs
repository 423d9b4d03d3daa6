/*
 * Holds the shared state of one serial boot transfer: the current step of the load state machine,
 * its result code, the sequence number and offset of the packet in progress, image and buffer
 * sizes, and the event that wakes the load thread when a send completes.
 */
using System.Threading;

namespace SerialBootTool
{
    public class SbControl
    {
        private const string moduleName = "SbControl";

        /// <summary>
        /// Manual reset, so it stays signaled until LoadThread resets it after waking;
        /// StopLoadOperations also sets it to end a wait early.
        /// </summary>
        public ManualResetEvent sendDoneEvent = new ManualResetEvent(false);

        /// <summary>
        /// Written from more than one thread: the load thread steps it, and StopLoadOperations sets
        /// Cancel.
        /// </summary>
        public ServerState state;
        public bool noResetVectorVerify;

        public byte[] xferData;
        public System.Collections.ArrayList encryptData;

        public uint imageLen;

        private const uint SB_CC2538_FLASH_START_ADDR = 0x00200000;
        private const uint SB_DEFAULT_RW_BUF_LEN = 64;

        private const byte SB_RPC_SYS_BOOT = 0x0D;
        private const byte SB_RPC_CMD_AREQ = 0x40;
        private const byte SB_TGT_BOOTLOAD = 0x10;
        private const byte SB_MB_BOOT_APP = 0x01;
        private const byte SB_MB_WAIT_HS = 0x02;
        private const byte SbMsgType = 0x4D;
        /// <summary>
        /// LoadThread uses this both as the retry limit after each completed send and as the
        /// divisor that splits loadTimeout per attempt.
        /// </summary>
        public const int SB_MAX_RETRIES = 5;
        public const int SB_XFER_TIMEOUT = 5000;

        public Result result;
        /// <summary>
        /// Sixteen bits, so 0xFFFF increments to 0; LoadThread relies on this wrap to start
        /// validation at offset 0.
        /// </summary>
        public ushort seqNum;
        public uint addrOffset;
        public uint bootloaderRev;
        public DeviceType deviceType;
        public uint rwBufferLen;
        public uint devicePageSize;
        public byte addrFieldLen;

        public enum ServerState
        {
            Idle,
            Handshake,
            Write,
            PrepValidate,
            Validate,
            Enable,
            Encrypt,
            ReadEncrypt,
            Cancel
        };

        public enum Result
        {
            Success = 0,
            Failure,
            ImageReadError,
            AlreadyStarted,
            NoResponse,
            ValidateFailed,
            Canceled,

            VerifyAddrMismatch,
            VerifyBufLenMismatch,
            VerifyDataMismatch,

            SerialPortError,
            ResponseFailure,

            DeviceResponseError,

            UnknownBootloadHeader,

            SendCommandError
        };

        public enum DeviceType
        {
            Unknown,
            CC2538
        };
        public enum FwStatus
        {
           SB_SUCCESS,
           SB_FAILURE,
           SB_INVALID_FCS,
           SB_INVALID_FILE,
           SB_FILESYSTEM_ERROR,
           SB_ALREADY_STARTED,
           SB_NO_RESPONSE,
           SB_VALIDATE_FAILED,
           SB_CANCELED,
           SB_OUT_OF_SEQUENCE,
           SB_SERIALPORT_ERROR,
           SB_ENCRYPT_SUCCESS
        };
    } //public class SbControl
} //namespace SerialBootTool
