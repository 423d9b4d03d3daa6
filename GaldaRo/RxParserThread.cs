using System;
using System.Threading;
using System.Windows.Forms;

/* ======================================================================== */
/*  EVTARIX Toolbox - RxParserThread.cs                                          */
/*                                                                          */
/*  The Tool Box is a part of the RTC or FAE tool kit that is comprised of  */
/*  classes of general purpose functions for managing screens, queues,      */
/*  serial communication interfaces and other things. This class manages    */
/*  a background processing thread used to parse the received serial data.  */
/*                                                                          */
/* ======================================================================== */

namespace GaldaRo
{
    /// <summary>
    /// The Tool Box is a part of the RTC or FAE tool kit that is comprised 
    /// of classes of general purpose functions for managing screens, queues,
    /// serial communication interfaces and other things. This class manages 
    /// a background processing thread used to parse the received serial data.
    /// </summary>
    public class RxParserThread
    {
        #region Private Data

        private const string moduleName = "RxParserThread";

        private Thread taskThread;

        public QueueMgr dataQ = new QueueMgr("RxParserThread");

        private ThreadData threadData = new ThreadData();

        /// <summary>
        /// This is public so other threads can set the pause and exit flags and events that the
        /// loop watches.
        /// </summary>
        public ThreadControl threadCtrl = new ThreadControl();

        private MsgBox msgBox = new MsgBox();
        #endregion


        #region Constructors
        /// <summary>
        /// The thread starts here, and the constructor does not return until the thread reports
        /// alive.
        /// </summary>
        public RxParserThread()
        {
            /* create the thread */
            this.taskThread = new Thread(this.TaskThread);
            this.taskThread.Name = moduleName;

            /* start it, since its looping, it'll stay there, waiting */
            this.taskThread.Start(this.threadData);

            /* this is unexpected, but we have to wait until the thread is finally
             * up and looping before we return, it may not come up in time when the
             * queues call parse on data, so wait here before we leave.            */
            Thread.Sleep(0);
            // This busy-waits on IsAlive with no timeout or sleep, holding the constructing thread
            // for the whole wait.
            do
            {
                /* spin until its alive */
            } while (taskThread.IsAlive != true);
        }
        #endregion


        /// <summary>
        /// The public data structure use to read received data from the 
        /// background receive queue.
        /// </summary>
        public class RxParserData
        {
            public byte[] data;
        }

        /// <summary>
        /// The private class of data for passing to the IRQ parser thread when
        /// it is created.  
        /// </summary>
        private class ThreadData
        {
        }

        /// <summary>
        /// The delegate function to call for the callback.
        /// </summary>
        public delegate void RxParserDelegate(RxParserData rxParserData);

        /// <summary>
        /// The optional callback function to notify the layer above the
        /// background receive interrupt thread that data has been received
        /// and the data queue read to be processed.
        /// </summary>
        public RxParserDelegate RxParserCallback = null;


        #region Private Functions

        /// <summary>
        /// The thread proc for managing the parser. It creates and registers
        /// the events for which the thread will respond, init the thread 
        /// control flags and enters a continuous wait loop processing the 
        /// thread control and data ready events. 
        /// </summary>
        /// The receive queue is processed as data ready 
        /// events are received.
        [STAThread]
        private void TaskThread(object threadData)
        {
            bool waitExit;
            int eventIndex;

            try
            {
                waitExit = false;
                /* 1) setup the task thread events for waiting */
                this.threadCtrl.Init();

                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Starting Thread");

                /* Since we own the thread, this will stay up forever, waiting for events,
                 * kill the thread out and restart it, or don't start it at all.        */
                while (waitExit != true && this.threadCtrl.exitThread != true)
                {
                    // idleThread stays true while the thread is parked, which lets other threads
                    // see that it has stopped working.
                    if(this.threadCtrl.pauseThread == true)
                    {
                        this.threadCtrl.idleThread = true;

                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Pausing Thread");

                        /* pause until OK to run again */
                        this.threadCtrl.eventPause.Reset();
                        // The event was reset just above, so only a Set made after that reset
                        // releases this wait.
                        this.threadCtrl.eventPause.WaitOne();

                        this.threadCtrl.idleThread = false;

                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Resuming Thread");

                        /* Exit if told to exit while we were sleeping */
                        if (this.threadCtrl.exitThread == true)
                        {
                            break;
                        }
                    }

                    // WaitAny returns the lowest signaled index, so exit wins over pause and pause
                    // wins over data. The array order must match the switch cases.
                    eventIndex = WaitHandle.WaitAny(new WaitHandle[] 
                        { this.threadCtrl.eventExit, this.threadCtrl.eventPause, dataQ.qDataReadyEvent});

                    /* process event */
                    switch (eventIndex)
                    {
                        case 0:   /* event one is exit@ */
                            waitExit = true;
                            break;
                        case 2:    /* dataReady event*/
                            // The event is reset and then only the head item is removed, so any
                            // further queued items are handled only when the event is signaled
                            // again.
                            dataQ.qDataReadyEvent.Reset();
                            /* read from the q */
                            QueueDataReady();
                            break;
                        // No action is needed for the pause event here, because the pauseThread
                        // flag check at the top of the loop does the pausing.
                        case 1:    /* ignore*/
                            break;
                        // WaitAny without a timeout never returns WaitTimeout, so any index other
                        // than 0 to 2 ends the loop.
                        default:   /* nothing */
                            waitExit = true;
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception escaping the loop ends the thread for good, after the error box is
                // shown from this background thread.
                string msg = "Task Thread Problem" + System.Environment.NewLine + "Thread = " + taskThread.Name + System.Environment.NewLine + exc.Message + System.Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
            }

            // This is reached after the exit event, the exitThread flag, or an exception.
            SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Exiting Thread");

            /* setting idle = true when thread is not running */
            this.threadCtrl.Exit();
        }


        /// <summary>
        /// Reads the head item from the background receive queue and processes it
        /// </summary>
        /// <returns>True returned if no errors.</returns>
        private bool QueueDataReady()
        {
            bool status = true;
            RxParserData rxParserData = new RxParserData();
            // The item is passed by ref so RemoveQHead can replace it with the queued object. The
            // cast below assumes every item is RxParserData; any other type throws into TaskThread
            // and ends the thread.
            object rxQData = rxParserData;
            bool dataFound;


            /* 1) read back the first input queue data */
            status = dataQ.RemoveQHead(ref rxQData);
            if (status == true)
            {
                rxParserData = (RxParserData)rxQData;

                /* 2) process it  */
                dataFound = false;
                status = ProcessQData(rxParserData, ref dataFound);
            }

            return status;
        }

        /// <summary>
        /// The function to process the received data by calling the callback
        /// function with the received data queue.
        /// </summary>
        /// <param name="rxParserData">The received data</param>
        /// <param name="dataFound">True means the data was processed</param>
        /// <returns>True returned if no errors.</returns>
        private bool ProcessQData(RxParserData rxParserData, ref bool dataFound)
        {
            // This always returns true, because callback exceptions are reported and swallowed so
            // one failing callback does not stop the thread.
            bool status = true;
            dataFound = false;

            try
            {
                /* call the optional callback function */
                if (this.RxParserCallback != null)
                {
                    // The callback runs on the parser thread, so any Windows Forms control it
                    // touches must be reached through Invoke.
                    RxParserCallback(rxParserData);
                }
                // This is set even when no callback is registered, in which case the removed data
                // is simply dropped.
                dataFound = true;
            }
            catch (Exception exc)
            {
                string msg = "Process Queue Data Problem" + System.Environment.NewLine + exc.Message + System.Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
            }

            return status;
        }

        #endregion
    }
}
