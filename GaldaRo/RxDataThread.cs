/*
 * Runs a worker thread that takes received items off dataQ one per wake and passes each to
 * RxDataCallback, after first checking whether it is the reply that a stop-wait transmit is
 * waiting for. The transmit side sets or cancels that wait through RxStopWait, and stopWaitMutex
 * keeps the flag and the event consistent between that caller and the worker. When
 * FindStopWaitCallback matches an item against the registered TxData, the wait is cleared here and
 * TxStopWaitCallback(true) is called. The loop runs until threadCtrl signals exit, and it blocks
 * while paused.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;


//******************************************************************************
// RxDataThread - Rx Thread Control Class
//******************************************************************************
//
// Description:
//
//    This class supports the management of a receive thread for any interface.
//
// Documentation:  None
//

namespace GaldaRo
{
    public class RxDataThread
    {
        /// <summary>
        /// One received item as queued by a producer; tag is carried through untouched to
        /// RxDataCallback.
        /// </summary>
        public class RxData
        {
            /// <summary>
            /// Left empty by the producer, it gets stamped with the local time at processing; a
            /// non-empty value is kept as given.
            /// </summary>
            public string time = string.Empty;
            public byte[] data;
            public object tag;
        }

        private class ThreadData
        {
        }

        #region Delegates

        public delegate void RxDataDelegate(RxData rxData);
        /// <summary>
        /// Matches the RxStopWait signature so the transmit thread can register or cancel a wait on
        /// this thread.
        /// </summary>
        public delegate void RxStopWaitDelegate(bool startStop, TxDataThread.StopWaitEvent newStopWaitEvent);
        /// <summary>
        /// Returns true when rxData is the reply to txdata; it is given the TxData stored in the
        /// stop-wait event's tag.
        /// </summary>
        public delegate bool FindStopWaitDelegate(RxData rxData, TxDataThread.TxData txdata);

        #endregion

        #region Callbacks

        public RxDataDelegate RxDataCallback;
        /// <summary>
        /// Its delegate type matches TxDataThread.TxStopWait; it is called with true only when a
        /// queued item matches the pending stop-wait.
        /// </summary>
        public TxDataThread.TxStopWaitDelegate TxStopWaitCallback;
        public FindStopWaitDelegate FindStopWaitCallback;

        #endregion

        const string moduleName = "RxDataThread";

        public QueueMgr dataQ = new QueueMgr(moduleName);
        ThreadData threadData = new ThreadData();

        private Thread taskThread;

        public ThreadControl threadCtrl = new ThreadControl();

        MsgBox msgBox = new MsgBox();

#region Private Variables

        /// <summary>
        /// Guards stopWaitMsg and stopWaitEvent, which RxStopWait writes from the caller's thread
        /// while ProcessQData reads them on the worker thread.
        /// </summary>
        private Mutex stopWaitMutex = new Mutex();
        private bool stopWaitMsg;
        private TxDataThread.StopWaitEvent stopWaitEvent = null;

#endregion


        /// <summary>
        /// The thread starts in the constructor, so the object is already receiving once
        /// construction returns.
        /// </summary>
        public RxDataThread()
        {
            taskThread = new Thread(new ParameterizedThreadStart(TaskThread));

            taskThread.Name = moduleName;
            taskThread.Start(threadData);

            // Wait for Thread to start before returning.
            System.Threading.Thread.Sleep(0);
            // Busy-waits until the runtime reports the thread alive; Sleep(0) above only yields
            // once.
            while (taskThread.IsAlive == false)
            {
            }
        }

        [STAThread]
        void TaskThread(Object threadData)
        {
            bool exit;
            int result;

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
                        // idleThread stays true for the whole time the thread is blocked on
                        // eventPause below.
                        threadCtrl.idleThread = true;

                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Pausing Thread");

                        // Doing the reset first handles the case where WaitOne was called before Reset.
                        threadCtrl.eventPause.Reset();
                        // eventPause both wakes the WaitAny below and, once reset here, blocks
                        // until it is set again to resume.
                        threadCtrl.eventPause.WaitOne();

                        threadCtrl.idleThread = false;

                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Resuming Thread");

                        // Was a shutdown of the thread requested?
                        if (threadCtrl.exitThread == true)
                        {
                            break;
                        }
                    }

                    // WaitAny reports the lowest signalled index, so an exit request wins over a
                    // pause, and a pause wins over queued data.
                    result = WaitHandle.WaitAny(new WaitHandle[] {threadCtrl.eventExit, threadCtrl.eventPause, dataQ.qDataReadyEvent});

                    switch (result)
                    {
                        case 0: // Exit request detected
                            exit = true;
                            break;

                        case 2: // Queue data ready detected
                            // Reset immediately to prevent missing receive events
                            dataQ.qDataReadyEvent.Reset();

                            QueueDataReady();
                            break;

                        // Nothing is done here; the next pass of the loop sees pauseThread and
                        // blocks in the pause branch.
                        case 1: // Pause event
                            break;

                        default:
                            exit = true;
                            break;
                    } // End Switch

                }  // END - Task Thread Loop

            }
            catch (Exception ex)
            {
                // Any exception escaping the loop ends it; the error is shown to the user and the
                // thread then runs its exit steps below.
                string errMsg = "Task Thread Problem" + Environment.NewLine +
                                "Thread = " + taskThread.Name + Environment.NewLine +
                                ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);

            } // End Try


            SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Exiting Thread");
            threadCtrl.Exit();
        } // End TaskThread


        /// <summary>
        /// Takes one item from the head of dataQ; when none is removed, nothing is processed and
        /// false is returned.
        /// </summary>
        private bool QueueDataReady()
        {
            bool result = true;

            RxData rxData = new RxData();
            object rxBuf = rxData;
            // rxBuf starts as a fresh RxData and is replaced by the dequeued object, which is then
            // cast back to RxData.
            result = dataQ.RemoveQHead(ref rxBuf);

            if (result == true)
            {
                rxData = (RxData)rxBuf;
                bool dataFound = false;

                result = ProcessQData(rxData, ref dataFound);
            }

            return result;
        }

        /// <summary>
        /// Always returns true; dataFound is set only when both callbacks return without throwing.
        /// </summary>
        private bool ProcessQData(RxData rxData, ref bool dataFound)
        {
            bool result = true;
            string errMsg;

            dataFound = false;

            try
            {
                stopWaitMutex.WaitOne();

                // The stop-wait check runs before delivery, so a matching reply also clears the
                // wait before RxDataCallback sees it.
                if ((stopWaitMsg == true) && (FindStopWaitCallback != null))
                {
                    // Determine if the response is the one we are waiting for
                    if (FindStopWaitCallback(rxData, (TxDataThread.TxData)stopWaitEvent.tag) == true)
                    {
                        if (TxStopWaitCallback != null)
                        {
                            // The local wait is cleared before TxStopWaitCallback runs, so a later
                            // item cannot match the same request twice.
                            stopWaitMsg = false;
                            stopWaitEvent = null;

                            TxStopWaitCallback(true);
                        }
                    }
                }

                if (RxDataCallback != null)
                {
                    // Only an item whose producer set no time is stamped; a time already set is
                    // kept.
                    if ((rxData.time == null) || (rxData.time.Length == 0))
                    {
                        rxData.time = DateTime.Now.ToString("HH:mm:ss.fff");
                    }

                    // Every item reaches RxDataCallback, including one that just satisfied the
                    // stop-wait.
                    RxDataCallback(rxData);
                }

                // Return good data found.
                dataFound = true;

                // If anything above throws, the catch below releases the mutex instead.
                stopWaitMutex.ReleaseMutex();

            }
            catch (Exception ex)
            {
                // Releases the mutex on the failure path; the earlier release is skipped when an
                // exception is thrown before it.
                stopWaitMutex.ReleaseMutex();

                errMsg = "Process Queue Data Problem" + Environment.NewLine +
                                "Thread = " + taskThread.Name + Environment.NewLine +
                                ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);

            } // End Try

            return result;
        }

        /// <summary>
        /// Registers (startStop true with an event) or cancels (false with null) the pending reply
        /// match, under the same mutex the worker uses.
        /// </summary>
        public void RxStopWait(bool startStop, TxDataThread.StopWaitEvent newStopWaitEvent)
        {
            stopWaitMutex.WaitOne();

            stopWaitMsg = startStop;

            if (newStopWaitEvent != null)
            {
                stopWaitEvent = newStopWaitEvent;
            }
            else
            {
                stopWaitEvent = null;
            }

            stopWaitMutex.ReleaseMutex();
        }
    }
}
