using System.Collections;

// //******************************************************************************
// // MtCmdUtils Class
// //******************************************************************************
// //
// // Description:
// //              This class provides utilities associated with the use of MT commands.
// //

namespace GaldaRo
{
    /// <summary>
    /// Builds framed MT command messages and passes them to TxDataQueueCallback. No frame is queued
    /// if that callback is unset, yet Send still returns true.
    /// </summary>
    public class MtCmdUtils
    {
        #region Callbacks

        public TxDataQueueDelegate TxDataQueueCallback;

        #endregion

        #region Defines

        const string moduleName = "MtCmdUtils";

        const byte MT_UART_SOF = 0xFE;		//General to All

        #endregion

        #region Variables

        public delegate bool TxDataQueueDelegate(TxDataThread.TxData txDataIn);

        DataUtils dataUtils = new DataUtils();

        #endregion

        /// <summary>
        /// A zero timeout means the command is queued without waiting for a reply.
        /// </summary>
        public bool Send(byte type, byte cmd, byte[] data, string cmdName)
        {

            bool result = false;

            result = Send(type, cmd, data, cmdName, 0);

            return result;
        }

        /// <summary>
        /// Frame layout is SOF, length, type, cmd, data, then fcs. For example, type 0x21, cmd 0x01
        /// and no data give FE 00 21 01 20, where 0x20 is 00^21^01. Returns false only if DataUtils
        /// reports an overrun.
        /// </summary>
        public bool Send(byte type, byte cmd, byte[] data, string cmdName, int timeoutMs)
        {
            bool result = false;

            ArrayList msgBytes = new ArrayList();

            int length = 0;

            if (data != null)
            {
                length = data.Length;
            }

            if (msgBytes != null)
            {
                int index = 0;
                bool flagOverRun = false;

                dataUtils.Load8Bits(ref msgBytes, ref index, MT_UART_SOF, ref flagOverRun);

                if (flagOverRun == false)
                {
                    // Length is truncated to one byte, so data longer than 255 bytes gives a wrong
                    // length field.
                    dataUtils.Load8Bits(ref msgBytes, ref index, (byte)length, ref flagOverRun);
                    if (flagOverRun == false)
                    {
                        dataUtils.Load8Bits(ref msgBytes, ref index, type, ref flagOverRun);
                        if (flagOverRun == false)
                        {
                            dataUtils.Load8Bits(ref msgBytes, ref index, cmd, ref flagOverRun);
                            if (flagOverRun == false)
                            {
                                if ((data != null) && (data.Length > 0))
                                {
                                    dataUtils.LoadDataBytes(ref msgBytes, ref index, data, ref flagOverRun);
                                }

                                if (flagOverRun == false)
                                {
                                    // frame check sequence over all bytes after the start of frame
                                    byte cs = 0;

                                    byte[] txBytes = (byte[])msgBytes.ToArray(typeof(byte));

                                    // The loop starts at 1, so SOF is excluded from the XOR
                                    // checksum.
                                    for (int loop = 1; loop < txBytes.Length; loop++)
                                    {
                                        cs = (byte)(cs ^ txBytes[loop]);
                                    }

                                    dataUtils.Load8Bits(ref msgBytes, ref index, cs, ref flagOverRun);

                                    if (flagOverRun == false)
                                    {
                                        // allocate memory for mt command structure.
                                        MtMsg mtMsg = new MtMsg();
                                        mtMsg.length = (byte)length;
                                        mtMsg.type = type;
                                        mtMsg.cmd = cmd;
                                        // data holds the whole frame including SOF and fcs, not
                                        // just the payload.
                                        mtMsg.data = (byte[])msgBytes.ToArray(typeof(byte));
                                        mtMsg.fcs = cs;

                                        TxDataThread.TxData txData = new TxDataThread.TxData();

                                        txData.cmdName = cmdName;

                                        // Any non-zero timeoutMs, even a negative one, turns on
                                        // stop-wait.
                                        if (timeoutMs == 0)
                                        {
                                            txData.stopWait = false;
                                            txData.timeoutMs = 0;
                                        }
                                        else
                                        {
                                            txData.stopWait = true;
                                            txData.timeoutMs = timeoutMs;
                                        }

                                        txData.data = mtMsg.data;
                                        txData.tag = mtMsg;

                                        if (TxDataQueueCallback != null)
                                        {
                                            TxDataQueueCallback(txData);
                                        }

                                        result = true;
                                    }
                                }

                            }
                        }
                    }
                }
            }

            return result;
        }
    }

}
