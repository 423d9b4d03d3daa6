/*
 * Builds outgoing MT serial frames and hands them to a subscriber. Send writes the start byte,
 * payload length, type, command and payload through DataUtils, then XORs every byte after the
 * start byte into a check byte and appends it. It wraps the finished frame in an MtMsg tag inside
 * a TxDataThread.TxData and passes that to TxDataQueueCallback, whose return value becomes the
 * result of Send; with no subscriber Send still reports true.
 */
using System.Collections;
using System.Linq;

namespace GaldaRo
{
    public class MtCmdUtils
    {
        const string moduleName = "MtCmdUtils";

        /// <summary>
        /// A callback allows comclass/user to optionally subscribe to Tx messages and parse raw serial commands.
        /// </summary>
        public delegate bool TxDataQueueDelegate(TxDataThread.TxData txDataIn);
        /// <summary>
        /// Set by the owner before calling Send; if it is left null, built frames go nowhere while
        /// Send still returns true.
        /// </summary>
        public TxDataQueueDelegate TxDataQueueCallback;

        DataUtils dataUtils = new DataUtils();

        public MtCmdUtils() {

        }

        /// <summary>
        /// A zero timeout marks the command as not using stop-wait.
        /// </summary>
        public bool Send(byte type, byte cmd, byte[] data, string cmdName)
        {
            return Send(type, cmd, data, cmdName, 0);
        }

        /// <summary>
        /// Returns false if any DataUtils load step reports an error, otherwise true or whatever
        /// the callback returns.
        /// </summary>
        public bool Send(byte type, byte cmd, byte[] data, string cmdName, int timeoutMs)
        {
            bool retVal = false;
            ArrayList commandArray = new ArrayList();
            // Stays zero for a null payload, so the length byte is written as 0 and no data bytes
            // follow.
            int dataLength = 0;
            bool error = false;

            if (data != null)
            {
                dataLength = data.Length;
            }

            if (commandArray != null)
            {
                int arrayIndex = 0;
                // Each load step sets error on failure, and every later step is skipped, so a
                // partly built frame is never queued.
                dataUtils.Load8Bits(ref commandArray, ref arrayIndex, MtComParser.MT_UART_SOF, ref error);
                if (!error)
                {
                    dataUtils.Load8Bits(ref commandArray, ref arrayIndex, (byte)dataLength, ref error);
                    if (!error)
                    {
                        dataUtils.Load8Bits(ref commandArray, ref arrayIndex, type, ref error);
                        if (!error)
                        {
                            dataUtils.Load8Bits(ref commandArray, ref arrayIndex, cmd, ref error);
                            if (!error)
                            {
                                // An empty array is treated like null: no data bytes are loaded.
                                if (data != null && data.Length > 0)
                                {
                                    dataUtils.LoadDataBytes(ref commandArray, ref arrayIndex, data, ref error);
                                }

                                if (!error)
                                {
                                    // Calculate the XOR Frame Check Sequence (FCS)
                                    byte fcs = 0x00;
                                    byte[] commandBytes = (byte[])commandArray.ToArray(typeof(byte));
                                    // Starts at 1 to leave the start byte out. Example: length
                                    // 0x00, type 0x21, cmd 0x02 gives 0x00^0x21^0x02 = 0x23, so
                                    // the frame is FE 00 21 02 23.
                                    for (int i = 1; i < commandBytes.Length; i++)
                                    {
                                        fcs ^= commandBytes[i];
                                    }

                                    dataUtils.Load8Bits(ref commandArray, ref arrayIndex, fcs, ref error);
                                    if (!error)
                                    {
                                        MtMsg txMtMsg = new MtMsg();
                                        txMtMsg.length = (byte)dataLength;
                                        txMtMsg.type = type;
                                        txMtMsg.cmd = cmd;
                                        // Unlike parsed incoming messages, data here is the whole
                                        // frame including start byte and check byte, not just the
                                        // payload.
                                        txMtMsg.data = (byte[])commandArray.ToArray(typeof(byte));
                                        txMtMsg.fcs = fcs;

                                        TxDataThread.TxData txCommand = new TxDataThread.TxData();
                                        txCommand.cmdName = cmdName;
                                        // Zero turns stop-wait off; any other value turns it on
                                        // and carries that timeout with the command.
                                        if (timeoutMs == 0)
                                        {
                                            txCommand.stopWait = false;
                                            txCommand.timeoutMs = 0;
                                        }
                                        else
                                        {
                                            txCommand.stopWait = true;
                                            txCommand.timeoutMs = timeoutMs;
                                        }
                                        txCommand.data = txMtMsg.data;
                                        txCommand.tag = txMtMsg;

                                        // Defaults to true and is overridden only when a
                                        // subscriber exists.
                                        retVal = true;
                                        if (TxDataQueueCallback != null)
                                        {
                                            retVal = TxDataQueueCallback.Invoke(txCommand);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
