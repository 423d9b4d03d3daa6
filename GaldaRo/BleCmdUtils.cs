/*
 * Builds a command frame from a packet type, a 16-bit opcode, a length byte and an optional
 * payload, wraps it in a TxDataThread.TxData, and hands it to TxDataQueueCallback. The short Send
 * overload passes a zero timeout to the full one. Fields are appended in order through DataUtils
 * with a shared index and failure flag, and the first failure stops the chain.
 */
using System;
using System.Collections;

namespace GaldaRo
{

    public class BleCmdUtils
    {
        #region Constants
        private const string moduleName = "BleCmdUtils";
        #endregion

        #region Variable Declaration
        public delegate bool TxDataQueueDelegate(TxDataThread.TxData txDataIn);
        /// <summary>
        /// Optional hook that receives each built TxData; when null, Send still returns true
        /// without handing the frame anywhere.
        /// </summary>
        public BleCmdUtils.TxDataQueueDelegate TxDataQueueCallback = null;

        private DataUtils dataUtils = new DataUtils();
        #endregion

        public bool Send(byte packetType, ushort cmdOpCode, byte[] data, string cmdName)
        {
            // A zero timeout leaves stopWait off in the queued TxData.
            return Send(packetType, cmdOpCode, data, cmdName, 0);
        }

        public bool Send(byte packetType, ushort cmdOpCode, byte[] data, string cmdName, int timeoutMs)
        {
            bool status = false;

            ArrayList dataList = new ArrayList();
            byte dataLength = 0;

            if (data != null)
            {
                // Null data gives a length byte of zero and no payload bytes, so the frame holds
                // just the header fields.
                dataLength = (byte)(data.Length);
            }

            if (dataList != null)
            {
                int index = 0;
                bool failure = false;

                // index and failure are shared by every load so fields land back to back; each
                // later step runs only while failure is still false.
                dataUtils.Load8Bits(ref dataList, ref index, packetType, ref failure);
                if (failure == false)
                {
                    dataUtils.Load16Bits(ref dataList, ref index, cmdOpCode, ref failure, false);
                    if (failure == false)
                    {
                        dataUtils.Load8Bits(ref dataList, ref index, dataLength, ref failure);
                        if (failure == false)
                        {
                            // An empty array is skipped like null; a 3-byte payload gives length
                            // byte 3 followed by those three bytes.
                            if ((data != null) && (data.Length > 0))
                            {
                                dataUtils.LoadDataBytes(ref dataList, ref index, data, ref failure);
                            }

                            if (failure == false)
                            {
                                BleMsg bleMsg = new BleMsg();
                                bleMsg.packetType = packetType;
                                bleMsg.cmdOpCode = cmdOpCode;
                                bleMsg.dataLength = dataLength;
                                // data holds the whole frame, header fields included, not just the
                                // payload.
                                bleMsg.data = (byte[])dataList.ToArray(typeof(Byte));

                                TxDataThread.TxData txData = new TxDataThread.TxData();
                                txData.cmdName = cmdName;
                                // Any nonzero timeout turns stopWait on and keeps that timeout.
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
                                txData.data = bleMsg.data;
                                // The BleMsg rides along as the tag, so its separate fields stay
                                // readable from the TxData.
                                txData.tag = bleMsg;

                                status = true;
                                if (TxDataQueueCallback != null)
                                {
                                    // The callback's result replaces the default true, so a
                                    // rejected hand-off is reported as failure.
                                    status = TxDataQueueCallback(txData);
                                }
                            }
                        }
                    }
                }
            }

            // False whenever any load step failed.
            return status;
        }
    }
}
