namespace GaldaRo
{
    /// <summary>
    /// Status byte values returned in Rx status fields; SUCCESS is zero, so any nonzero status is
    /// an error.
    /// </summary>
    public class ComDef
    {
        public const byte SUCCESS = 0x00;
        public const byte FAILURE = 0x01;
        public const byte INVALIDPARAMETER = 0x02;
        public const byte INVALID_TASK = ((byte)3);
        public const byte MSG_BUFFER_NOT_AVAIL =((byte)4);
        public const byte INVALID_MSG_POINTER = ((byte)5);
        public const byte INVALID_EVENT_ID = ((byte)6);
        public const byte INVALID_INTERRUPT_ID = ((byte)7);
        public const byte NO_TIMER_AVAIL = ((byte)8);
        public const byte NV_ITEM_UNINIT = ((byte)9);
        public const byte NV_OPER_FAILED = ((byte)10);
        public const byte INVALID_MEM_SIZE = ((byte)11);
        public const byte NV_BAD_ITEM_LEN = ((byte)12); 
    }
}
