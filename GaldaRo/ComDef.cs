/*
 * Status codes as byte constants from 0x00 to 0x0C, where 0x00 means success and each other value
 * names a kind of failure; callers compare a returned status byte against these plain constants.
 */
namespace GaldaRo
{
    public class ComDef
    {
        public const byte SUCCESS = 0x00;
        public const byte FAILURE = 0x01;
        public const byte INVALIDPARAMETER = 0x02;
        public const byte INVALID_TASK = 0x03;
        public const byte MSG_BUFFER_NOT_AVAIL = 0x04;
        public const byte INVALID_MSG_POINTER = 0x05;
        public const byte INVALID_EVENT_ID = 0x06;
        public const byte INVALID_INTERRUPT_ID = 0x07;
        public const byte NO_TIMER_AVAIL = 0x08;
        public const byte NV_ITEM_UNINIT = 0x09;
        public const byte NV_OPER_FAILED = 0x0A;
        public const byte INVALID_MEM_SIZE = 0x0B;
        public const byte NV_BAD_ITEM_LEN = 0x0C; 
    }
}
