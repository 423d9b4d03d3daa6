/*
 * Runs a serial bootloader download on a worker thread. Start launches TaskThread, which calls
 * LoadHandler until a run finishes without a pause request, then reports the outcome through
 * LoadCompleteCallback. LoadHandler is a state machine over the shared
 * SharedAppObjs.sbControl.state, stepping through Handshake, Write, PrepValidate, Validate, Enable
 * and finally Idle. Each step sends one command, then waits on the exit event, the pause event or
 * sendDoneEvent; when sendDoneEvent is signaled it moves to the step chosen before the wait, and a
 * timeout resends the same step up to a retry limit. Other threads stop a load by setting
 * threadCtrl flags, or by calling StopLoadOperations, which forces the Cancel state.
 */
using System;
using System.Threading;

using GaldaRo;

namespace SerialBootTool
{
    public class LoadThread
    {
        private const string moduleName = "LoadThread";
        /// <summary>
        /// Public so the controlling thread can set exitThread or pauseThread and signal eventExit
        /// or eventPause; the worker reads these flags after each wait.
        /// </summary>
        public ThreadControl threadCtrl = new ThreadControl();
        private Thread taskThread;

        private MsgBox msgBox = new MsgBox();
        private SerialBootToolUtils serialBootToolUtils = new SerialBootToolUtils();
        /// <summary>
        /// This instance is used only to call StopTransfer; the shared sbControl and sbServer are
        /// reached through the type itself.
        /// </summary>
        private SharedAppObjs sharedAppObjs = new SharedAppObjs();
        public delegate void LoadCompleteDelegate(bool success);
        /// <summary>
        /// Invoked on the worker thread with the value LoadHandler returned, once per run that ends
        /// without an exit or pause request; it is not called if an exception escapes.
        /// </summary>
        public LoadCompleteDelegate LoadCompleteCallback;
        /// <summary>
        /// Both of these callbacks are invoked from the worker thread, not from the thread that
        /// called Start.
        /// </summary>
        public GuiStatusMsgDelegate GuiStatusMsgCallback;
        public ReportProgressDelegate ReportProgressCallback;
        public LoadThread()
        {
            // constructor
        } //LoadThread()
        /// <summary>
        /// Blocks the caller in a busy spin until the new thread is alive, so the thread is running
        /// before Start returns. The control flags are reset before the thread starts, so a request
        /// made as soon as Start returns is kept.
        /// </summary>
        public void Start()
        {
            threadCtrl.Init();
            taskThread = new Thread(TaskThread);
            taskThread.Name = moduleName;
            taskThread.Start();
            // Yields the rest of the time slice so the new thread can be scheduled before the spin
            // begins.
            Thread.Sleep(0);

            while (taskThread.IsAlive == false)
            {
                // Do Nothing
            }
        } //Start()
        [STAThread]
        void TaskThread()
        {
            try
            {
                bool complete = false;

                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Starting Thread");

                // The loop repeats only when a pause was requested during a load; after the pause
                // ends, the whole load restarts from Handshake.
                while (!complete)
                {
                    if (threadCtrl.exitThread == true)
                    {
                        break;
                    }

                    // idleThread is set while blocked so other code can tell the worker is parked,
                    // and eventPause is reset first so only a Set made after this point resumes
                    // it.
                    if (threadCtrl.pauseThread == true)
                    {
                        threadCtrl.idleThread = true;
                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Pausing Thread");
                        threadCtrl.eventPause.Reset();
                        threadCtrl.eventPause.WaitOne();

                        threadCtrl.idleThread = false;
                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Resuming Thread");

                        // An exit request can arrive while paused, so the flag is checked again
                        // before another load is started.
                        if (threadCtrl.exitThread == true)
                        {
                            break;
                        }
                    }

                    bool programSuccess = LoadHandler();
                    // A pause raised during LoadHandler voids that run's result: no callback is
                    // made and the loop goes round to the pause wait.
                    if (threadCtrl.pauseThread == false)
                    {
                        if (threadCtrl.exitThread == true)
                        {
                            break;
                        }

                        if (LoadCompleteCallback != null)
                        {
                            LoadCompleteCallback(programSuccess);
                        }

                        complete = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception ends the thread after a message box with no completion callback,
                // but the exit log and threadCtrl.Exit below still run.
                string msg = "Task Thread Problem" + Environment.NewLine + "Thread = " + taskThread.Name + Environment.NewLine + exception.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
            }

            SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Exiting Thread");
            threadCtrl.Exit();
        } //TaskThread()
        private bool LoadHandler()
        {
            bool loadSuccess = true;
            string loadStr;

            // Every load starts from Handshake; this shared state is also what StopLoadOperations
            // overwrites with Cancel from another thread.
            SharedAppObjs.sbControl.state = SbControl.ServerState.Handshake;

            // Zero makes the first wait a non-blocking poll, so the handshake is sent at once.
            int timeoutMs = 0;
            int retryCount = 0;

            // The step to enter when sendDoneEvent fires; each state case sets it before the next
            // wait, so a completion advances from the step that was just sent.
            SbControl.ServerState stateAfterSendDone = SharedAppObjs.sbControl.state;

            // Zero on the first pass; Handshake sets it to 200, and each completed send sets it to
            // SB_MAX_RETRIES.
            int retryLimit = 0;

            byte[] imagePacket = null;

            loadStr = "Connecting To Target...";
            if (GuiStatusMsgCallback != null)
            {
                GuiStatusMsgCallback(loadStr);
            }
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, loadStr);

            if (ReportProgressCallback != null)
            {
                ReportProgressCallback(0);
            }

            // Progress is reported only when it rises, so the truncation to byte never produces a
            // backwards value.
            byte lastProgress = 0;
            while ((SharedAppObjs.sbControl.state != SbControl.ServerState.Idle) && (loadSuccess == true))
            {
                // With debugNoTimeout, each nonzero wait becomes -1, which WaitAny treats as
                // infinite, so timeouts never fire; zero still polls.
                if (ConfigData.debugNoTimeout == true)
                {
                    if (timeoutMs != 0)
                    {
                        timeoutMs = -1;
                    }
                }

                // Holds for the values set in this method; a value below -1 would skip the wait
                // and rerun the current state at once.
                if (timeoutMs >= -1)
                {
                    TimeSpan waitTimeout = new TimeSpan(0, 0, 0, 0, timeoutMs);
                    // Order matters: WaitAny returns the lowest index among signaled handles, so
                    // exit wins over pause and both win over a send completion.
                    int waitHandleIndex = EventWaitHandle.WaitAny(new WaitHandle[] { threadCtrl.eventExit, threadCtrl.eventPause, SharedAppObjs.sbControl.sendDoneEvent }, waitTimeout);

                    switch (waitHandleIndex)
                    {
                        case WaitHandle.WaitTimeout:
                            {
                                // A zero-length wait is only a poll, not a lost response, so it
                                // neither counts as a retry nor stops the load.
                                if (timeoutMs == 0)
                                {
                                    break;
                                }

                                // The post-increment compares the old count. With retryLimit 5,
                                // the sixth timeout in a row fails the load, while the first five
                                // fall through and resend the step with retryCount 1 to 5; with
                                // the handshake limit of 200, 201 waits of 50 ms allow about ten
                                // seconds.
                                if (retryCount++ >= retryLimit)
                                {
                                    string txt = "Device Command Response Timeout" + Environment.NewLine +
                                                 "Operation State = " + SharedAppObjs.sbControl.state + Environment.NewLine;

                                    if ((SharedAppObjs.sbControl.state == SbControl.ServerState.Write) ||
                                        (SharedAppObjs.sbControl.state == SbControl.ServerState.Validate))
                                    {
                                        txt = txt + "Offset = " + SharedAppObjs.sbControl.seqNum + Environment.NewLine;
                                    }

                                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, txt, moduleName);
                                    sharedAppObjs.StopTransfer(SbControl.Result.NoResponse);
                                    loadSuccess = false;
                                }
                            }
                            break;
                        // Exit and pause are acted on by the flag check after this switch.
                        case 0:            // threadCtrl.eventExit
                        case 1:            // threadCtrl.eventPause
                            break;
                        case 2:            // sb.sendDoneEvent
                            {
                                // sendDoneEvent is a ManualResetEvent, so without this Reset the
                                // next wait would return at once and skip a step.
                                SharedAppObjs.sbControl.sendDoneEvent.Reset();
                                retryCount = 0;
                                retryLimit = SbControl.SB_MAX_RETRIES;
                                // Ignored if StopLoadOperations already set Cancel, so the switch
                                // below then runs the Cancel case.
                                ChangeState(stateAfterSendDone);
                            }
                            break;
                        default:
                            {
                                string txt_default = "Unknown Thread Handle Index 0x" + waitHandleIndex.ToString();
                                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, txt_default, moduleName);
                                sharedAppObjs.StopTransfer(SbControl.Result.Failure);
                                loadSuccess = false;
                            }
                            break;
                    }
                }

                // An exit or pause abandons the load without calling StopTransfer, and the result
                // summary after the loop is skipped too.
                if ((threadCtrl.exitThread == true) || (threadCtrl.pauseThread == true))
                {
                    loadSuccess = false;
                    break;
                }

                if (retryCount > 0)
                {
                    string retryStr = "Retrying Last Operation -> Retry Count = " + retryCount;
                    SharedObjects.log.Write(Logging.MsgType.Info, moduleName, retryStr);
                }

                switch (SharedAppObjs.sbControl.state)
                {
                    case SbControl.ServerState.Handshake:
                        // For ZIGBEE targets the attempts alternate: even retry counts (0, 2, 4)
                        // send a handshake and odd counts send a reboot-app request.
                        if (SharedAppObjs.deviceFamily != DeviceFamilySelect.DeviceFamily.ZIGBEE)
                        {
                            SharedAppObjs.sbServer.SendHandshake();
                        }
                        else 
                        {
                            if ((retryCount % 2) == 0) 
                            {
                                SharedAppObjs.sbServer.SendHandshake();
                            }
                            else 
                            {
                                SharedAppObjs.sbServer.SendRebootApp();
                            }
                        }

                        // The handshake gets short 50 ms waits but up to 200 retries.
                        stateAfterSendDone = SbControl.ServerState.Write;
                        timeoutMs = 50;
                        retryLimit = 200;
                        break;

                    case SbControl.ServerState.Write:
                        {
                            // A retry resends the previous imagePacket at the same offset; only a
                            // fresh step fetches the next data set.
                            if (retryCount == 0)
                            {
                                loadSuccess = SharedAppObjs.sbServer.GetNextDataSet(ref SharedAppObjs.sbControl, out imagePacket);
                                if (loadSuccess == false)
                                {
                                    sharedAppObjs.StopTransfer(SbControl.Result.Failure);
                                    break;
                                }

                                if (ReportProgressCallback != null)
                                {
                                    // Writing covers 0 to 50 percent. With addrOffset 512 and
                                    // imageLen 2048, this gives 50 * 0.25 = 12.5, truncated to 12.
                                    byte newProgress = (byte)((50.0f) * ((float)SharedAppObjs.sbControl.addrOffset / (float)SharedAppObjs.sbControl.imageLen));
                                    if (newProgress > lastProgress)
                                    {
                                        ReportProgressCallback(newProgress);
                                        lastProgress = newProgress;
                                    }
                                }
                            }
                            loadStr = "Sending Data Packet " + SharedAppObjs.sbControl.seqNum + " Address = 0x" + (SharedAppObjs.sbControl.addrOffset*4).ToString("X8");
                            SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, loadStr);

                            loadSuccess = SharedAppObjs.sbServer.SendWrite(SharedAppObjs.sbControl.addrOffset, imagePacket);
                            if (loadSuccess == false)
                            {
                                sharedAppObjs.StopTransfer(SbControl.Result.SendCommandError);
                                break;
                            }

                            // Splits loadTimeout across the retries: 5000 gives 1000 ms per
                            // attempt, while values of 5 or less are used as they are.
                            if (ConfigData.loadTimeout > SbControl.SB_MAX_RETRIES)
                            {
                                timeoutMs = ConfigData.loadTimeout / SbControl.SB_MAX_RETRIES;
                            }
                            else
                            {
                                timeoutMs = ConfigData.loadTimeout;
                            }

                            // When the packet just sent reaches the end of the image, the next
                            // completion moves to PrepValidate instead of writing again.
                            if ((SharedAppObjs.sbControl.addrOffset + SharedAppObjs.sbServer.WordAlign(SharedAppObjs.sbControl.rwBufferLen)) >= SharedAppObjs.sbControl.imageLen)
                            {
                                stateAfterSendDone = SbControl.ServerState.PrepValidate;
                            }
                        }
                        break;
                    case SbControl.ServerState.PrepValidate:
                        {
                            // PrepValidate sends nothing: it resets the counters and enters
                            // Validate directly, and a timeoutMs of 0 makes the next wait a poll.
                            SharedAppObjs.sbControl.addrOffset = 0;
                            SharedAppObjs.sbControl.seqNum = 0xFFFF; // offset will be incremented to zero before next transfer
                            stateAfterSendDone = SbControl.ServerState.Validate;
                            timeoutMs = 0;
                            retryCount = 0;
                            ChangeState(stateAfterSendDone);
                        }
                        break;
                    case SbControl.ServerState.Validate:
                        {
                            if (retryCount == 0)
                            {
                                // The 0xFFFF set in PrepValidate wraps to 0 here, which skips the
                                // advance so the first read is at offset 0; each later read moves
                                // on by one word-aligned buffer.
                                SharedAppObjs.sbControl.seqNum++;
                                if (SharedAppObjs.sbControl.seqNum != 0) //rollover
                                {
                                    SharedAppObjs.sbControl.addrOffset += SharedAppObjs.sbServer.WordAlign(SharedAppObjs.sbControl.rwBufferLen);
                                }

                                if (ReportProgressCallback != null)
                                {
                                    // Validation covers 50 to 100 percent, so the bar continues
                                    // from where writing stopped.
                                    byte newProgress = (byte)(50 + (byte)((50.0f) * ((float)SharedAppObjs.sbControl.addrOffset / (float)SharedAppObjs.sbControl.imageLen)));
                                    if (newProgress > lastProgress)
                                    {
                                        ReportProgressCallback(newProgress);
                                        lastProgress = newProgress;
                                    }
                                }
                            }
                            loadStr = "Verifying Data Packet " + SharedAppObjs.sbControl.seqNum + " Address = 0x" + (SharedAppObjs.sbControl.addrOffset*4).ToString("X8");
                            SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, loadStr);

                            loadSuccess = SharedAppObjs.sbServer.SendRead(SharedAppObjs.sbControl.addrOffset);
                            if (loadSuccess == false)
                            {
                                sharedAppObjs.StopTransfer(SbControl.Result.SendCommandError);
                                break;
                            }

                            if (ConfigData.loadTimeout > SbControl.SB_MAX_RETRIES)
                            {
                                timeoutMs = ConfigData.loadTimeout / SbControl.SB_MAX_RETRIES;
                            }
                            else
                            {
                                timeoutMs = ConfigData.loadTimeout;
                            }

                            // After the read that reaches the end of the image, the next
                            // completion moves to Enable.
                            if ((SharedAppObjs.sbControl.addrOffset + SharedAppObjs.sbServer.WordAlign(SharedAppObjs.sbControl.rwBufferLen)) >= SharedAppObjs.sbControl.imageLen)
                            {
                                stateAfterSendDone = SbControl.ServerState.Enable;
                            }
                        }
                        break;
                    case SbControl.ServerState.Enable:
                        {
                            // timeoutMs keeps the value set by the last Validate step.
                            loadSuccess = SharedAppObjs.sbServer.SendEnable();
                            if (loadSuccess == false)
                            {
                                sharedAppObjs.StopTransfer(SbControl.Result.SendCommandError);
                                break;
                            }
                            // When this send completes, ChangeState sets Idle and the while
                            // condition ends the loop.
                            stateAfterSendDone = SbControl.ServerState.Idle;
                        }
                        break;
                    case SbControl.ServerState.Cancel:
                        // Cancel sends nothing; setting loadSuccess false ends the loop after this
                        // pass, and the summary below reports Canceled.
                        SharedAppObjs.sbControl.result = SbControl.Result.Canceled;
                        stateAfterSendDone = SbControl.ServerState.Idle;
                        timeoutMs = 0;
                        loadSuccess = false; // prevent bad image from potentially being written
                        break;
                    case SbControl.ServerState.Idle:
                        //Do Nothing
                        break;
                    // Encrypt, ReadEncrypt and any other state not listed land here and stop the
                    // transfer with Failure.
                    default:
                        string txt = "Unknown Server State = " + SharedAppObjs.sbControl.state.ToString();
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, txt, moduleName);
                        sharedAppObjs.StopTransfer(SbControl.Result.Failure);
                        loadSuccess = false;
                        break;
                }
            }

            // Unless exit or pause was requested, the return value is decided here by
            // sbControl.result, not by the loadSuccess the loop left.
            if ((threadCtrl.exitThread == false) && (threadCtrl.pauseThread == false))
            {
                // Drops the reference to the transfer data once the load is over.
                SharedAppObjs.sbControl.xferData = null;
                loadStr = serialBootToolUtils.GetResultStr(SharedAppObjs.sbControl.result);

                if (GuiStatusMsgCallback != null)
                {
                    GuiStatusMsgCallback(loadStr);
                }

                if (SharedAppObjs.sbControl.result == SbControl.Result.Success)
                {
                    SharedObjects.log.Write(Logging.MsgType.Info, moduleName, loadStr);
                    loadSuccess = true;
                }
                else
                {
                    SharedObjects.log.Write(Logging.MsgType.Error, moduleName, loadStr);
                    loadSuccess = false;
                }
            }

            // Leaves the shared state Idle on every path, including the exit and pause breaks, so
            // no Write or Cancel remains after the load.
            SharedAppObjs.sbControl.state = SbControl.ServerState.Idle;
            return (loadSuccess);
        } //LoadHandler()
        /// <summary>
        /// Sets sendDoneEvent so the waiting loop wakes at once, but the Cancel state is kept
        /// because ChangeState does nothing once the state is Cancel. A thread that has ended is
        /// left alone, so its Cancel cannot land on another transfer or stay after it.
        /// </summary>
        public void StopLoadOperations()
        {
            if ((taskThread != null) && (taskThread.IsAlive == true))
            {
                SharedAppObjs.sbControl.state = SbControl.ServerState.Cancel;
                SharedAppObjs.sbControl.sendDoneEvent.Set();
            }
        } //StopLoadOperations()
        /// <summary>
        /// Only moves from an active step to a different one: Cancel and Idle are never overwritten
        /// here, and repeating the current state is not announced again.
        /// </summary>
        private void ChangeState(SbControl.ServerState newState)
        {
            if ((SharedAppObjs.sbControl.state != SbControl.ServerState.Cancel) &&
                (SharedAppObjs.sbControl.state != SbControl.ServerState.Idle) &&
                (SharedAppObjs.sbControl.state != newState))
            {
                string txt = SharedAppObjs.sbServer.GetServerStateStr(newState);
                if (GuiStatusMsgCallback != null)
                {
                    GuiStatusMsgCallback(txt);
                }

                SharedObjects.log.Write(Logging.MsgType.Info, moduleName, txt);

                SharedAppObjs.sbControl.state = newState;
            }
        }
    } //public class LoadThread
} //namespace SerialBootTool
