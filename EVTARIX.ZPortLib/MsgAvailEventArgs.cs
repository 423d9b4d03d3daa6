/*
 * Carries one received message object to event handlers, together with an ID from one of two
 * message-ID enumerations and the local time when the arguments were built.
 */
using System;

namespace EVTARIX.ZPortLib
{
    public class MsgAvailEventArgs : EventArgs
    {
        private object message;
        private ZPI1.MESSAGE_ID messageID1;
        private ZPI2.MESSAGE_ID messageID2;
        private DateTime timestamp;

        /// <summary>
        /// Only messageID1 is set here, so ID2 keeps the default value of its enum type.
        /// </summary>
        public MsgAvailEventArgs(object msg, ZPI1.MESSAGE_ID msgID)
        {
            message = msg;
            messageID1 = msgID;
            timestamp = DateTime.Now;
        }

        public MsgAvailEventArgs(object msg, ZPI2.MESSAGE_ID msgID)
        {
            message = msg;
            messageID2 = msgID;
            timestamp = DateTime.Now;
        }

        public object Message
        {
            get
            {
                return message;
            }
        }

        /// <summary>
        /// Returns the enum default when the ZPI2 constructor was used, so callers must already
        /// know which ID family applies.
        /// </summary>
        public ZPI1.MESSAGE_ID ID1
        {
            get
            {
                return messageID1;
            }
        }

        public ZPI2.MESSAGE_ID ID2
        {
            get
            {
                return messageID2;
            }
        }

        public DateTime TimeStamp
        {
            get
            {
                return timestamp;
            }
        }
    }
}
