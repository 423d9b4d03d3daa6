/*
 * Runs a command-line over-the-air upgrade on a worker thread. Start launches TaskThread, which
 * runs OtaParameterHandler and passes the result to CommandLineCompleteCallback.
 * OtaParameterHandler is a state machine that handles one state per pass, with delays in whole
 * seconds. It opens the serial port, optionally scans for and joins the requested PAN, sends an
 * image notify, and then waits for downloads to start and finish. Other threads steer it through
 * shared fields: StopCommandLineOperations forces ERROR_STOP, DownloadDataUpdate restarts the
 * download timeout timer, whose expiry sets downloadTimedOut, and ExitCommandLineThread pauses and
 * then exits the thread through threadCtrl.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using TI;
using GaldaRo;
using static GaldaRo.MtCmds.Util;
using static GaldaRo.MtCmds.Nlme;
using static GaldaRo.Logging;
using static GaldaRo.MtCmds.OtaApp;

namespace OtaServer
{
    public class CommandLineThread : IDisposable
    {
        /// <summary>
        /// Called on the task thread with the handler's result. It is skipped when the run ended
        /// because of a pause or exit request, or because of an exception.
        /// </summary>
        public delegate void CommandLineCompleteDelegate(bool success);
        /// <summary>
        /// Public field that may be left null; TaskThread checks it before invoking.
        /// </summary>
        public CommandLineCompleteDelegate CommandLineCompleteCallback;

        private const string moduleName = "CommandLineThread";
        /// <summary>
        /// Declared in the order of a normal run. ERROR_STOP is only entered through a stop
        /// request, and it ends the run with failure on the pass that reaches it.
        /// </summary>
        private enum RunState
        {
            OPEN_COM,
            VERIFY_COM,
            BEGIN_SCAN,
            WAIT_FOR_DONGLE,
            SCAN,
            JOIN,
            VERIFY_JOIN,
            BCAST_NOTIFY,
            WAIT_FOR_DOWNLOAD,
            DOWNLOADS_STARTED,
            DOWNLOADS_COMPLETE,
            ERROR_STOP,
        };

        //////////////////////////////////////////////////////////
        // Thread locals
        //////////////////////////////////////////////////////////
        private Thread taskThread;
        /// <summary>
        /// Set by TimerTimedOut on expiry, cleared at the start of each handler run, and read only
        /// in DOWNLOADS_STARTED.
        /// </summary>
        private bool downloadTimedOut;
        /// <summary>
        /// Written both by the task thread and by StopCommandLineOperations.
        /// </summary>
        private RunState state;
        /// <summary>
        /// Set by StopCommandLineOperations, so a state the task thread sets afterwards cannot
        /// undo the stop.
        /// </summary>
        private bool stopRequested;
        /// <summary>
        /// Wraps the OtaServer passed to the thread start. OtaParameterHandler reads the same
        /// instance through the threadData field rather than through its argument.
        /// </summary>
        private class ThreadData
        {
            public OtaServer otaServer;
        };
        private ThreadData threadData = new ThreadData();

        /// <summary>
        /// Carries the pause and exit flags and the pause event shared between callers and the task
        /// thread. TaskThread calls Init on entry and Exit on the way out.
        /// </summary>
        public ThreadControl threadCtrl = new ThreadControl();

        private MsgBox msgBox = new MsgBox();

        private OtaServerUtils otaServerUtils = new OtaServerUtils();

        /// <summary>
        /// Initialised only when ConfigData.downloadTimeout is positive, so every Control call on
        /// it is guarded by the same test.
        /// </summary>
        private TimeoutTimer downloadTimeoutTimer = new TimeoutTimer();

        public CommandLineThread()
        {
        }

        /// <summary>
        /// Releases threadCtrl and the timer only on explicit disposal; the finalizer path has
        /// nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.threadCtrl != null)
                {
                    this.threadCtrl.Dispose();
                }
                if (this.downloadTimeoutTimer != null)
                {
                    this.downloadTimeoutTimer.Dispose();
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stores otaServer before the thread starts so the worker sees it. It then spins until the
        /// thread reports alive, so it returns only after the thread is running.
        /// </summary>
        public void Start(OtaServer otaServer)
        {
            taskThread = new Thread(new ParameterizedThreadStart(TaskThread));
            taskThread.Name = moduleName;
            threadData.otaServer = otaServer;
            taskThread.Start(threadData);
            Thread.Sleep(0);  // Allow the thread to fully launch
            while (!taskThread.IsAlive);
        }

        /// <summary>
        /// Thread body. Each pass runs the whole state machine. If a pause arrived during the run,
        /// the result is dropped, the thread blocks on eventPause, and after resuming it reruns
        /// from OPEN_COM. The thread finishes after the first run that ends without a pause, or on
        /// exit.
        /// </summary>
        [STAThread]
        private void TaskThread(object threadData)
        {
            try
            {
                ThreadData data = (ThreadData)threadData;
                bool done = false;
                bool allOk = true;
                threadCtrl.Init();
                SharedObjects.log.Write(MsgType.Debug, moduleName, "Starting Thread");

                while (!done && !threadCtrl.exitThread)
                {
                    if (threadCtrl.pauseThread)
                    {
                        // Marks the thread idle for as long as it is blocked in the pause wait;
                        // the flag is cleared again on resume.
                        threadCtrl.idleThread = true;
                        SharedObjects.log.Write(MsgType.Debug, moduleName, "Pausing Thread");
                        threadCtrl.eventPause.WaitOne(Timeout.Infinite);
                        threadCtrl.idleThread = false;
                        SharedObjects.log.Write(MsgType.Debug, moduleName, "Resuming Thread");
                        if (threadCtrl.exitThread)
                        {  // Required to guarantee recognition of the exit flag
                            break;
                        }
                    }

                    // Returns false when a pause or exit interrupted the run, as well as on real
                    // failures.
                    allOk = OtaParameterHandler(data.otaServer.consoleArgs);

                    // A pause that came in during the run discards allOk and sends the loop back
                    // to the pause wait instead of reporting.
                    if (!threadCtrl.pauseThread)
                    {
                        if (threadCtrl.exitThread)
                        {  // Required to guarantee recognition of the exit flag
                            break;
                        }
                        if (CommandLineCompleteCallback != null)
                        {
                            CommandLineCompleteCallback(allOk);
                        }
                        done = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The callback is not invoked on this path, but threadCtrl.Exit below still runs.
                string errorMsg = "Task Thread Problem" + Environment.NewLine +
                                  "Thread = " + taskThread.Name + Environment.NewLine +
                                  ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMsg, moduleName);
            }
            SharedObjects.log.Write(MsgType.Debug, moduleName, "Exiting Thread");
            // Reached on every way out: normal finish, exit request, or exception.
            threadCtrl.Exit();
        }

        /// <summary>
        /// Each pass sleeps for waitTimeMs in one-second steps, checks for pause, exit and stop,
        /// and then runs one state. A state sets waitTimeMs to delay the next pass. The loop
        /// returns true on reaching DOWNLOADS_COMPLETE and false as soon as success becomes false.
        /// </summary>
        private bool OtaParameterHandler(ConsoleArgs consoleArgs)
        {
            Boolean success = true;
            // Counts one-second polls in WAIT_FOR_DOWNLOAD. For example, a downloadStart of 30
            // gives 30 decrementing passes, and the 31st pass with no downloads fails, about 30
            // seconds after the notify.
            int downloadStartCounter = ConfigData.downloadStart;
            // The first pass also waits one second before opening the port.
            int waitTimeMs = 1000; // 1 Second
            // Reset so a rerun after a pause starts over. stopRequested is not reset, so a run
            // after a stop goes straight to ERROR_STOP.
            state = RunState.OPEN_COM;

            // The timeout is configured in seconds; for example, 120 becomes 120000 ms. The
            // callback is attached here, but the timer is only started once a download has begun.
            if (ConfigData.downloadTimeout > 0)
            {
                downloadTimeoutTimer.Init(ConfigData.downloadTimeout * 1000);
                downloadTimeoutTimer.TimerTimedOutCallback = TimerTimedOut;
            }
            // Clears an expiry left over from an earlier run.
            downloadTimedOut = false;

            while ((state != RunState.DOWNLOADS_COMPLETE) && (success != false))
            {
                if (threadCtrl.exitThread || threadCtrl.pauseThread)  // Required to guarantee recognition of the exit and pause flags
                {
                    success = false;
                    break;
                }

                if (waitTimeMs > 0)
                {
                    int tmo = 1000;
                    // Integer division: 15000 gives 15 sleeps, and a value under 1000 would sleep
                    // not at all.
                    int cnt = waitTimeMs / tmo;
                    for (int i = 0; i < cnt; i++) // wait 1 second intervals
                    {  // Allow suspending of this thread to make the Exit Command Line option at least a little bit responsive
                        Thread.Sleep(tmo);
                        if (threadCtrl.exitThread)
                        {
                            success = false;
                            // This break leaves only the sleep loop; the exit check below then
                            // ends the state machine.
                            break;
                        }
                    }
                    // Cleared so the next pass runs immediately unless the state just run asks for
                    // a delay.
                    waitTimeMs = 0;
                }

                if (threadCtrl.exitThread || threadCtrl.pauseThread)  // Required to guarantee recognition of the exit and pause flags
                {
                    success = false;
                    break;
                }

                // Turns a pending stop into ERROR_STOP before dispatch. That state ends the loop
                // with false on this pass.
                if (stopRequested)
                {
                    state = RunState.ERROR_STOP;
                }
                switch (state)
                {
                    case RunState.OPEN_COM:
                        {
                            // Open the Com Port
                            threadData.otaServer.OpenClose_SerialPort();
                            // The port is checked on the next pass, after a one-second wait.
                            state = RunState.VERIFY_COM;
                            waitTimeMs = 1000; // 1 Second                           
                        }
                        break;

                    case RunState.VERIFY_COM:
                        {
                            // Verify that the Com Port Successfully Opened
                            if (SharedAppObjs.serialMgr.IsPortOpen() == false)
                            {
                                // A port that failed to open ends the run without a message box.
                                success = false;
                            }
                            else
                            {
                                String info = "Com Port Is Open";
                                SharedObjects.log.Write(MsgType.Info, moduleName, info);

                                state = RunState.BEGIN_SCAN;
                            }
                        }
                        break;

                    case RunState.BEGIN_SCAN:
                        {
                            // Only a specific PAN Id leads to scan and join. ConsoleArgs defaults
                            // panId to 0xFFFE, so without a PAN argument the run goes straight to
                            // BCAST_NOTIFY.
                            if ((consoleArgs.panId != 0xFFFE) &&
                                (consoleArgs.panId != 0xFFFF))
                            {
                                // Only channels 11 to 26 pass. The channel is also used as a shift
                                // count for the scan mask, and the default of 0 fails here
                                // whenever a PAN is given.
                                if ((consoleArgs.channelNum < 11) ||
                                    (consoleArgs.channelNum > 26))
                                {
                                    String errorMessage = "Channel Number Is Out Of Range" + Environment.NewLine +
                                                          "Channel Number = " + consoleArgs.channelNum.ToString("X2") + Environment.NewLine;

                                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMessage, moduleName);
                                    success = false;
                                    // Leaves the switch; the false success then ends the outer
                                    // loop.
                                    break;
                                }

                                if (threadData.otaServer.GetDeviceState() == ZDApp.DeviceState.InvalidState)
                                {  // If the device has not been initialized, then wait 5 seconds to allow the device time to initialize
                                    state = RunState.WAIT_FOR_DONGLE;
                                    waitTimeMs = 5000; // 5 seconds
                                }
                                else
                                {  // Skip the wait time
                                    state = RunState.SCAN;
                                }
                            }
                            else
                            {  // No join needed as the PAN Id is a broadcast type; skip to broadcasting the Image Notify
                                state = RunState.BCAST_NOTIFY;
                            }
                        }
                        break;

                    case RunState.WAIT_FOR_DONGLE:
                        {
                            // Polls every five seconds with no retry limit; only a pause, exit or
                            // stop ends this wait.
                            if (threadData.otaServer.GetDeviceState() != ZDApp.DeviceState.InvalidState)
                            {  // The Dongle Has Been Initialized
                                state = RunState.SCAN;
                            }
                            else
                            {  // Dongle Has Not Been Initialized Yet
                                waitTimeMs = 5000; // 5 seconds
                            }
                        }
                        break;

                    case RunState.SCAN:
                        {
                            // Compares the PAN the device is on now with the requested one, so an
                            // already joined network skips discovery.
                            if (threadData.otaServer.GetCurrentPanId() == consoleArgs.panId)
                            {  // Skip Scan/Join And Proceed To Notify, Pan Already Joined
                                state = RunState.BCAST_NOTIFY;
                            }
                            else if (threadData.otaServer.sharedAppObjs.GetDeviceType() != DeviceTypes.DEVICE_COORD)
                            {  // A Device That Has Not Been Started As A Coordinator
                                String info = "Scan For The Pan 0x" + consoleArgs.panId.ToString("X4");
                                SharedObjects.log.Write(MsgType.Info, moduleName, info);

                                // Subscribe
                                CallbackSubCmd.Tx subscribeTx = new CallbackSubCmd.Tx();
                                subscribeTx.commandId = 3;
                                subscribeTx.action = Convert.ToByte(true);
                                // The discovery request is sent only if this subscription
                                // succeeds; a failure ends the run.
                                success = SharedAppObjs.mtOtaMsgs.MtSubscribeCallback(subscribeTx);

                                if (success)
                                {
                                    // Scan For The Specified Network
                                    NetDiscReq.Tx scanTx = new NetDiscReq.Tx();
                                    // One bit per channel: channel 11 gives 0x00000800 and channel
                                    // 26 gives 0x04000000.
                                    scanTx.channelMask = (UInt32)(1 << consoleArgs.channelNum);
                                    scanTx.duration = 5;
                                    success = SharedAppObjs.mtOtaMsgs.MtNetworkDiscoveryRequest(scanTx);

                                    if (success)
                                    {
                                        // JOIN is evaluated only after a 15-second pause following
                                        // the discovery request.
                                        waitTimeMs = 15000; // 15 Seconds
                                        state = RunState.JOIN;
                                    }
                                }
                            }
                            else
                            {  // A Device That Was Started As A Coordinator
                                String errorMessage = "Cannot Use -pa Argument (Join A PAN) On A Dongle That Has Been Started As A Coordinator" + Environment.NewLine;
                                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMessage, moduleName);
                                success = false;
                            }
                        }
                        break;

                    case RunState.JOIN:
                        {
                            TreeNode panIdNode;

                            // If the PAN is not among the discovered ones, the machine returns to
                            // SCAN with no retry limit, so scan and join repeat until the PAN
                            // appears or the run is stopped.
                            if (threadData.otaServer.PanExists(consoleArgs.panId))
                            {  // Found The Correct Pan Id
                                panIdNode = threadData.otaServer.FindPan(consoleArgs.panId);

                                if (panIdNode != null)
                                {
                                    if (panIdNode.Tag != null)
                                    {
                                        // The join uses the PAN Id and logical channel from the
                                        // stored discovery result, not the channel given on the
                                        // command line.
                                        NetDiscConf.PanInfo panInfo = (NetDiscConf.PanInfo)panIdNode.Tag;
                                        String info = "Joining Pan 0x" + panInfo.panId.ToString("X4");
                                        SharedObjects.log.Write(MsgType.Info, moduleName, info);

                                        // Join The Network
                                        JoinReq.Tx joinTx = new JoinReq.Tx();
                                        joinTx.panId = panInfo.panId;
                                        joinTx.channel = panInfo.logicalChannel;
                                        success = SharedAppObjs.mtOtaMsgs.MtSendJoin(joinTx);

                                        if (success)
                                        {
                                            // The join is checked once, five seconds later, with
                                            // no retry.
                                            waitTimeMs = 5000; // 5 Seconds
                                            state = RunState.VERIFY_JOIN;
                                        }
                                    }
                                    else
                                    {
                                        String errorMessage = "Pan Id Does Not Have Any Network Information" + Environment.NewLine +
                                                              otaServerUtils.GetPanId(consoleArgs.panId) + Environment.NewLine;
                                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMessage, moduleName);
                                        success = false;
                                    }
                                }
                                else
                                { 
                                    String errorMessage = "Pan Id Cannot Be Found" + Environment.NewLine +
                                                          otaServerUtils.GetPanId(consoleArgs.panId) + Environment.NewLine;
                                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMessage, moduleName);
                                    success = false;
                                }
                            }
                            else
                            {  // Didn't Find The Correct Pan Id Based Upon The Scanning Performed
                                state = RunState.SCAN;
                            }
                        }
                        break;

                    case RunState.VERIFY_JOIN:
                        {
                            // A single comparison after the wait; a mismatch fails the whole run.
                            if (threadData.otaServer.GetCurrentPanId() != consoleArgs.panId)
                            {  // Verify That The Network Was Successfully Joined
                                String errorMessage = "Unable To Join Pan" + Environment.NewLine +
                                                      otaServerUtils.GetPanId(consoleArgs.panId) + Environment.NewLine;

                                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMessage, moduleName);
                                success = false;
                            }
                            else
                            {
                                state = RunState.BCAST_NOTIFY;
                            }
                        }
                        break;
                    
                    case RunState.BCAST_NOTIFY:
                        {
                            // Device and endpoint come straight from the arguments, so their
                            // defaults of 0xFFFE and 0xFF are used when none were given.
                            String info = "Sending Image Notify To Device 0x" + consoleArgs.deviceId.ToString("X4") + " - Endpoint 0x" + consoleArgs.endPoint.ToString("X2");
                            SharedObjects.log.Write(MsgType.Info, moduleName, info);

                            // Send Image Notify
                            ImageNotifyReq.Tx imageNotifyTx = new ImageNotifyReq.Tx();
                            imageNotifyTx.dstAddr = consoleArgs.deviceId;
                            imageNotifyTx.endpoint = consoleArgs.endPoint;
                            imageNotifyTx.payloadType = 0;
                            imageNotifyTx.jitter = 100;
                            imageNotifyTx.manufacturer = 0;
                            imageNotifyTx.imageType = 0;
                            imageNotifyTx.version = 0;
                            // On success, WAIT_FOR_DOWNLOAD runs on the very next pass with no
                            // delay, and the countdown starts from there.
                            success = SharedAppObjs.mtOtaMsgs.MtSendImageNotify(imageNotifyTx);

                            if (success)
                            {
                                info = "Waiting " + ConfigData.downloadStart.ToString() + " Seconds For Download(s) To Start";
                                SharedObjects.log.Write(MsgType.Info, moduleName, info);

                                state = RunState.WAIT_FOR_DOWNLOAD;
                            }
                        }
                        break;

                    case RunState.WAIT_FOR_DOWNLOAD:
                        {
                            // A count of zero means no client has begun a download yet.
                            if (threadData.otaServer.GetDownloadCount() == 0)
                            {
                                if (downloadStartCounter > 0)
                                {
                                    downloadStartCounter--;
                                    waitTimeMs = 1000; // 1 Second
                                }
                                else
                                {  // No Downloads Could Be Started Within The Configured Start Time
                                    String errorMessage = "No Downloads Started Within " + ConfigData.downloadStart.ToString() + " Seconds" + Environment.NewLine;
                                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMessage, moduleName);
                                    success = false;
                                }
                            }
                            else
                            {  // At Least One Download Has Been Started
                                state = RunState.DOWNLOADS_STARTED;

                                // The timer starts only once a download is under way, so the
                                // timeout is not counted during the start wait.
                                if (ConfigData.downloadTimeout > 0)
                                {
                                    downloadTimeoutTimer.Control(TimeoutTimer.RunCtrl.Start);
                                }
                            }
                        }
                        break;

                    case RunState.DOWNLOADS_STARTED:
                        {  // This Loop Is Used To Maintain The Number Of Downloads Count
                           // And To Determine If Some Downloads Are Still Being Processed
                            int downloadCount = threadData.otaServer.GetDownloadCount();

                            // A positive count is polled again every five seconds until it reaches
                            // zero or the timer expires.
                            if (downloadCount > 0)
                            {
                                // Unlike the other failures, a timeout is only logged and shows no
                                // message box.
                                if (downloadTimedOut == true)
                                {  // The Downloads Have Failed To Complete By Timeout
                                    String errorMessage = "Download Timer (" + ConfigData.downloadTimeout.ToString() + " Seconds) Has Expired And " + downloadCount.ToString() + " Downloads Failed To Complete";
                                    SharedObjects.log.Write(MsgType.Error, moduleName, errorMessage);

                                    success = false;
                                }
                                else
                                {  // Waiting For Downloads To Complete Or Timeout
                                    waitTimeMs = 5000;  // 5 seconds                              
                                }
                            }
                            else
                            {  // No Downloads Are In Progress, All Downloads Are Completed
                                if (ConfigData.downloadTimeout > 0)
                                {
                                    // Stops the timer so a later expiry cannot set
                                    // downloadTimedOut.
                                    downloadTimeoutTimer.Control(TimeoutTimer.RunCtrl.Stop);
                                }

                                String info = "All Downloads Are Complete";
                                SharedObjects.log.Write(MsgType.Info, moduleName, info);

                                state = RunState.DOWNLOADS_COMPLETE;
                                // This is the only path that ends the loop with a true result.
                                success = true;
                            }
                        }
                        break;

                    case RunState.ERROR_STOP:
                        {
                            // Reached only through a stop request; no message is shown.
                            success = false;
                        }
                        break;

                    default:
                        {
                            // Reached only for a state value outside the declared members; the
                            // enum is formatted in hex.
                            String errorMessage = "Unknown Run State 0x" + state.ToString("X4") + Environment.NewLine;
                            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errorMessage, moduleName);
                            success = false;
                        }
                        break;
                }
            }

            return success;
        }

        /// <summary>
        /// Timer callback. The flag takes effect at the next five-second poll in DOWNLOADS_STARTED.
        /// </summary>
        private void TimerTimedOut()
        {
            downloadTimedOut = true;
        }

        /// <summary>
        /// Does nothing before Start has created the thread or when no timeout is configured.
        /// Otherwise it restarts the timer's countdown on each update.
        /// </summary>
        public void DownloadDataUpdate()
        {
            if (taskThread != null)
            {
                if (ConfigData.downloadTimeout > 0)
                {  // Update The Download Timeout Timer So It Does Not Expire
                    downloadTimeoutTimer.Control(TimeoutTimer.RunCtrl.Stop);
                    downloadTimeoutTimer.Control(TimeoutTimer.RunCtrl.Start);
                }
            }
        }

        /// <summary>
        /// Has no effect before Start. It sets both fields, and the flag stays set because nothing
        /// clears it.
        /// </summary>
        public void StopCommandLineOperations()
        {
            if (taskThread != null)
            {
                state = RunState.ERROR_STOP;
                stopRequested = true;
            }
        }

        /// <summary>
        /// Asks for a pause first, which makes the handler return and the thread block in its pause
        /// wait. It then polls every 100 ms, with no time limit, until threadCtrl reports the
        /// paused thread idle, and only then sends Exit.
        /// </summary>
        public void ExitCommandLineThread()
        {
            threadCtrl.ControlThread(ThreadControl.ThreadCtrl.Pause);

            bool idle = false;
            while (!idle)
            {
                Thread.Sleep(100);
                idle = threadCtrl.CheckForThreadIdle(ThreadControl.CheckIdleModes.Paused);
            }

            threadCtrl.ControlThread(ThreadControl.ThreadCtrl.Exit);
        }

    }
}
