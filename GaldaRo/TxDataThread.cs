/*
 * Runs a worker thread that sends queued TxData items through TxDataCallback and can hold the
 * queue while it waits for a reply. An item with stopWait set registers a StopWaitEvent with the
 * receive side through RxStopWaitCallback, and the loop then waits on stopWaitSuccessEvent instead
 * of the queue, so later items stay queued. The wait ends when TxStopWait is called (normally from
 * the receive thread on a match), when txTimeoutMs passes, or when the send fails. On a timeout or
 * a failure, the waiting flag is cleared and the item's txResult, or else the user, is told.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

//******************************************************************************
// TxDataThread - Tx Thread Control Class
//******************************************************************************
//
// Description:
//
//    This class supports the management of a tx thread for any interface.
//
// Documentation:  None
//

namespace GaldaRo
{
    public class TxDataThread
    {
        /// <summary>
        /// One item to transmit; with stopWait set, nothing further is sent until a reply arrives
        /// or timeoutMs passes.
        /// </summary>
        public class TxData
        {
            public string cmdName = string.Empty;
            /// <summary>
            /// Always overwritten with the send time in ProcessQData, whatever the producer put
            /// here.
            /// </summary>
            public string time = string.Empty;
            public byte[] data;
            public bool stopWait;
            public int timeoutMs;
            public object tag;
            /// <summary>
            /// Optional per-item notice: called with true on a matched reply and with false on a
            /// timeout or failed send.
            /// </summary>
            public TxResultDelegate txResult;
        }

        private class ThreadData
        {
        }

        /// <summary>
        /// State of the one pending stop-wait; tag holds the TxData that was sent, which
        /// FindStopWaitCallback on the receive side compares replies against.
        /// </summary>
        public class StopWaitEvent
        {
            public string cmdName = string.Empty;
            public string txTime = string.Empty;
            public int timeoutMs;
            public object tag;
            public TxResultDelegate txResult;
        }

        #region Delegates

        /// <summary>
        /// Performs the actual send; returning false cancels any stop-wait the item set up.
        /// </summary>
        public delegate bool TxDataDelegate(TxData txDataOut);

        public delegate void TxStopWaitDelegate(bool foundData);

        public delegate void TxResultDelegate(bool result, string cmdName, string errMsg);

        public delegate void TxWaitingDelegate(bool waiting);

        #endregion

        #region Callbacks

        public TxDataDelegate TxDataCallback;
        public RxDataThread.RxStopWaitDelegate RxStopWaitCallback;
        public TxResultDelegate TxResultCallback;
        public TxWaitingDelegate TxWaitingCallback;
        /// <summary>
        /// Shown in place of, or besides, a modal box for timeouts and for the clear-queue
        /// question.
        /// </summary>
        public SharedObjects.DisplayMsgDelegate DisplayMsgCallback;

        #endregion

        #region Defines

        const string moduleName = "TxDataThread";

        const int oneSecond = 1000;

        #endregion

        public QueueMgr dataQ = new QueueMgr(moduleName);
        ThreadData threadData = new ThreadData();

        private Thread taskThread;

        public ThreadControl threadCtrl = new ThreadControl();

        MsgBox msgBox = new MsgBox();

#region Private Variables

        /// <summary>
        /// Set by TxStopWait to wake the waiting loop early; reset when a wait starts and when the
        /// loop consumes it.
        /// </summary>
        private ManualResetEvent stopWaitSuccessEvent = new ManualResetEvent(false);
        private bool stopWaitMsg;
        /// <summary>
        /// Timeout of the current stop-wait, taken from the item's timeoutMs; it starts at 1000 ms.
        /// </summary>
        private int txTimeoutMs = oneSecond;
        StopWaitEvent stopWaitEvent = null;

        #endregion

        /// <summary>
        /// The thread starts here and the constructor spins until it is alive, so items can be
        /// queued as soon as it returns.
        /// </summary>
        public TxDataThread()
        {
            taskThread = new Thread(new ParameterizedThreadStart(TaskThread));

            taskThread.Name = moduleName;
            taskThread.Start(threadData);

            // Wait for Thread to start before returning.
            System.Threading.Thread.Sleep(0);
            while (taskThread.IsAlive == false)
            {
            }
        }

        [STAThread]
        void TaskThread(Object threadData)
        {
            bool exit;
            int result;
            TimeSpan timeout;
            int index;

            try
            {
                exit = false;

                threadCtrl.Init();

                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Starting Thread");

                // START - Task Thread Loop
                while ((exit == false) && (threadCtrl.exitThread == false))
                {
                    //************************************
                    //* Pause Processing
                    //************************************
                    if (threadCtrl.pauseThread == true)
                    {
                        threadCtrl.idleThread = true;

                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Pausing Thread");

                        // Doing the reset first handles the case where WaitOne was called before Reset.
                        threadCtrl.eventPause.Reset();
                        // eventPause also wakes the WaitAny calls below; once reset here, the
                        // thread blocks until it is set again.
                        threadCtrl.eventPause.WaitOne();

                        threadCtrl.idleThread = false;

                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Resuming Thread");

                        // Was a shutdown of the thread requested?
                        if (threadCtrl.exitThread == true)
                        {
                            break;
                        }
                    }

                    // ----------------------------------
                    // Stop wait Switch
                    // ----------------------------------
                    if (stopWaitMsg == false)
                    {
                        // Normal mode: only an exit, a pause or queued data wakes the thread.
                        result = WaitHandle.WaitAny(new WaitHandle[] {threadCtrl.eventExit, threadCtrl.eventPause,
                                                    dataQ.qDataReadyEvent});

                        switch (result)
                        {
                            // No action is taken here; the loop condition then reads
                            // threadCtrl.exitThread to decide whether to stop.
                            case 0: // Exit request detected
                                break;

                            case 1: // Pause request detected
                                break;

                            case 2: // Queue data ready detected
                                // Reset immediately to prevent missing receive events
                                dataQ.qDataReadyEvent.Reset();

                                QueueDataReady();
                                break;

                            default:
                                exit = true;
                                break;
                        } // End Switch

                    } // End if (stopWaitMsg == false)
                    else
                    {
                        // Example: a timeoutMs of 5000 gives a 5 second wait. A timeoutMs of 0
                        // times out at once, -1 waits with no limit, and any other negative value
                        // makes WaitAny throw, which ends the thread through the catch below.
                        timeout = new TimeSpan(0, 0, 0, 0, txTimeoutMs);
                        // Stop-wait mode: the queue is not watched, so pending items are held
                        // until the reply, the timeout or an exit request.
                        index = WaitHandle.WaitAny(new WaitHandle[] {threadCtrl.eventExit, threadCtrl.eventPause,
                                                    stopWaitSuccessEvent}, timeout);
                        switch (index)
                        {
                            case 0: // Exit request detected
                                exit = true;
                                break;

                            // TxStopWait has already notified everyone and cleared the state; this
                            // only consumes the event and makes sure the loop leaves stop-wait
                            // mode.
                            case 2: // Stop wait response received
                                stopWaitSuccessEvent.Reset();
                                stopWaitEvent = null;
                                stopWaitMsg = false;
                                break;

                            case WaitHandle.WaitTimeout: // Timeout


                                if (RxStopWaitCallback != null)
                                {
                                    // Cancels the match on the receive side first, so a late reply
                                    // no longer counts as the answer.
                                    RxStopWaitCallback(false, null);
                                }

                                if (stopWaitEvent != null)
                                {
                                    string errMsg = "Message Response Timeout" + Environment.NewLine +
                                        "Name = " + stopWaitEvent.cmdName + Environment.NewLine +
                                        "Tx Time = " + stopWaitEvent.txTime + Environment.NewLine +
                                        "Timeout = " + stopWaitEvent.timeoutMs.ToString() + "ms" + Environment.NewLine;

                                    if (DisplayMsgCallback != null)
                                    {
                                        DisplayMsgCallback(MsgBox.MsgTypes.Error, errMsg);
                                    }

                                    // With no txResult, the user gets a modal error box and is
                                    // asked about clearing the pending queue; with one, only
                                    // txResult is told, below.
                                    if (stopWaitEvent.txResult == null)
                                    {
                                        // For this case, check to see if the user wants to clear
                                        // the transmit queue before continuing.
                                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);
                                        ClearTxQueueQuestion();
                                    }

                                    if (TxWaitingCallback != null)
                                    {
                                        TxWaitingCallback(false);
                                    }

                                    // Some callers want notification when their is a timeout.
                                    if (stopWaitEvent.txResult != null)
                                    {
                                        stopWaitEvent.txResult(false, stopWaitEvent.cmdName, null);
                                    }

                                    
                                }

                                // Reached on every timeout, even when stopWaitEvent was already
                                // null, so the loop always returns to normal mode.
                                stopWaitEvent = null;
                                stopWaitMsg = false;
                                break;

                            case 1: // Pause event
                                break;

                            default:
                                exit = true;
                                break;
                        } // End Switch

                    }

                }  // END - Task Thread Loop

            }
            catch (Exception ex)
            {
                string errMsg = "Task Thread Problem" + Environment.NewLine +
                                "Thread = " + taskThread.Name + Environment.NewLine +
                                ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);

            } // End Try


            SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Exiting Thread");
            threadCtrl.Exit();
        } // End TaskThread

        /// <summary>
        /// Takes one item from the head of dataQ and sends it; when none is removed, false is
        /// returned and nothing is sent.
        /// </summary>
        private bool QueueDataReady()
        {
            bool result = true;

            TxData txData = new TxData();
            object txBuf = txData;
            result = dataQ.RemoveQHead(ref txBuf);

            if (result == true)
            {
                txData = (TxData)txBuf;
                bool dataFound = false;

                result = ProcessQData(txData, ref dataFound);
            }

            return result;
        }

        /// <summary>
        /// Registers any stop-wait before sending, so a fast reply arriving on the receive thread
        /// can already be matched against this item.
        /// </summary>
        private bool ProcessQData(TxData txData, ref bool dataFound)
        {
            bool result = true;

            dataFound = false;

            // Was a stop wait message processed?
            if (txData.stopWait == true)
            {
                stopWaitEvent = new StopWaitEvent();

                stopWaitEvent.cmdName = txData.cmdName;
                stopWaitEvent.txTime = string.Empty;
                stopWaitEvent.timeoutMs = txData.timeoutMs;
                stopWaitEvent.tag = txData;
                stopWaitEvent.txResult = txData.txResult;

                // Timeout value is the rx response timeout value.
                txTimeoutMs = txData.timeoutMs;

                if (TxWaitingCallback != null)
                {
                    TxWaitingCallback(true);
                }

                if (RxStopWaitCallback != null)
                {
                    RxStopWaitCallback(true, stopWaitEvent);
                }

                // The loop switches to stop-wait mode on its next pass; the reset drops any
                // success signal left from an earlier wait.
                stopWaitMsg = true;
                stopWaitSuccessEvent.Reset();
            }

            // Tx time
            txData.time = DateTime.Now.ToString("HH:mm:ss.fff");

            // update the tx message time in the stp wait event just in case it has to
            // displayed later
            if (stopWaitEvent != null)
            {
                // Set after registration, so the timeout message shows the actual send time; the
                // receive side holds the same object.
                stopWaitEvent.txTime = txData.time;
            }


            if (TxDataCallback != null)
            {
                // With no TxDataCallback, result stays true, and a stop-wait item still waits for
                // a reply or the timeout.
                result = TxDataCallback(txData);

                // A failed send cancels the wait on both threads, so the loop does not sit for
                // timeoutMs waiting for a reply to a command that was never sent. Those waiting on
                // a stop-wait item are told, as on a timeout.
                if (result == false)
                {
                    if (RxStopWaitCallback != null)
                    {
                        RxStopWaitCallback(false, null);
                    }
                    // The receive side is cancelled and local state cleared for every failed send,
                    // but only a stop-wait item triggers the waiting and result notices.
                    stopWaitSuccessEvent.Reset();
                    stopWaitMsg = false;
                    stopWaitEvent = null;
                    if (txData.stopWait == true)
                    {
                        if (TxWaitingCallback != null)
                        {
                            TxWaitingCallback(false);
                        }
                        if (txData.txResult != null)
                        {
                            txData.txResult(false, txData.cmdName, null);
                        }
                    }
                }
            }

            // Return good data found.
            dataFound = true;

            return result;
        }

        /// <summary>
        /// Ends the current stop-wait from any thread: true means the reply was matched, false
        /// means the wait failed. Notices go out before the state is cleared, and the event is set
        /// last to wake the loop.
        /// </summary>
        public void TxStopWait(bool foundData)
        {
            if (foundData == true)
            {
                // This is to support the MtTxSRsp wait function call.
                if ((stopWaitEvent != null) && (stopWaitEvent.txResult != null))
                {
                    stopWaitEvent.txResult(true, stopWaitEvent.cmdName, null);
                }

            }
            else
            {
                // Only the failure path cancels the receive side; on success, the receive thread
                // has already cleared its own state before calling here.
                if (RxStopWaitCallback != null)
                {
                    RxStopWaitCallback(false, null);
                }

                if ((stopWaitEvent != null) && (stopWaitEvent.txResult != null))
                {
                    stopWaitEvent.txResult(false, stopWaitEvent.cmdName, null);
                    // we don't want to do any message box stuff because this may be
                    // occurring in a dll forms program
                }
                else
                {
                    // For this case, check to see if the user wants to clear the transmit queue 
                    // before continuing.
                    ClearTxQueueQuestion();
                }
            }

            if (TxWaitingCallback != null)
            {
                TxWaitingCallback(false);
            }

            stopWaitEvent = null;
            stopWaitMsg = false;
            // Wakes the loop out of its timed wait so it returns to sending queued items.
            stopWaitSuccessEvent.Set();
        }

        /// <summary>
        /// Asks only when the queue holds items: with 3 pending it reports "There Are 3 Pending
        /// Transmit Messages". Yes is the default button, and Yes empties the whole queue.
        /// </summary>
        private void ClearTxQueueQuestion()
        {
            int qLength = dataQ.GetQLength();
            if (qLength > 0)
            {
                string errMsg = "There Are " + qLength.ToString() + " Pending Transmit Messages" + Environment.NewLine +
                "Do You Want To Clear All Pending Transmit Messages?" + Environment.NewLine;
                if (DisplayMsgCallback != null)
                {
                    DisplayMsgCallback(MsgBox.MsgTypes.Warning, errMsg);
                }

                MsgBox.MsgResult response = msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Warning, MsgBox.MsgButtons.YesNo,
                                MsgBox.MsgResult.Yes, errMsg, moduleName);
                if (response == MsgBox.MsgResult.Yes)
                {
                    dataQ.ClearQ();
                }
            }
        }
    }
}
