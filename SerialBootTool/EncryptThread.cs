using System;
using System.IO.Ports;
using System.Threading;
using GaldaRo;

namespace SerialBootTool
{
    /// <summary>
    /// Runs one handshake, encrypt request and block-by-block read-back on its own thread by
    /// driving the shared sbControl state.
    /// </summary>
    public class EncryptThread
    {
        private const string moduleName = "EncryptThread";

        // Setup a delegate for various callbacks
        public delegate void EncryptCompleteDelegate(bool success);
        public EncryptCompleteDelegate EncryptCompleteCallback = null;
        public GuiStatusMsgDelegate GuiStatusMsgCallback = null;
        public ReportProgressDelegate ReportProgressCallback = null;
        private MsgBox msgBox = new MsgBox();
        private Thread taskThread = null;
        private SerialBootToolUtils serialBootToolUtils = new SerialBootToolUtils();
        private SharedAppObjs sharedAppObjs = new SharedAppObjs();

        // Thread Control Data
        public ThreadControl threadCtrl = new ThreadControl();

        public void Start()
        {
            // The control flags are reset here, before the thread starts, so a caller can signal
            // threadCtrl as soon as Start returns. The loop after Sleep(0) spins until IsAlive is
            // true.
            threadCtrl.Init();
            taskThread = new Thread(TaskThread);
            taskThread.Name = moduleName;
            taskThread.Start();

            // Wait until thread Start() before returning
            // so events have a chance to get setup
            Thread.Sleep(0);
            while (taskThread.IsAlive == false) ;
        }


        [STAThread]
        private void TaskThread()
        {
            try
            {
                bool done = false;

                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Starting Thread");
                // Normally runs once. If a pause interrupts EncryptHandler, the loop comes back,
                // waits for resume, and runs the whole sequence again from Handshake.
                while ((done == false) && (threadCtrl.exitThread == false))
                {
                    // Only do something if we are not paused
                    // Otherwise stay in the loop to check the exit variable
                    if (threadCtrl.pauseThread == true)
                    {
                        // Set and event to let others know the thread is idle
                        threadCtrl.idleThread = true;
                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Pausing Thread");
                        // The handler wakes on eventPause, so it is cleared here first; WaitOne
                        // then blocks until the event is set again to resume.
                        threadCtrl.eventPause.Reset();
                        threadCtrl.eventPause.WaitOne();
                        threadCtrl.idleThread = false;
                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Resuming Thread");
                        // An exit can be requested while paused, so it is checked right after
                        // waking, before the handler would run again.
                        if (threadCtrl.exitThread == true)
                            break;
                    }

                    bool success = EncryptHandler();

                    // The completion callback fires only when the run wasn't cut short by a pause
                    // or an exit.
                    if (threadCtrl.pauseThread == false)
                    {
                        if (threadCtrl.exitThread == true)
                            break;

                        // All done
                        if (EncryptCompleteCallback != null)
                            EncryptCompleteCallback(success);

                        done = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user rather than escaping, so threadCtrl.Exit below
                // still runs.
                string msgText = "Task Thread Problem" + Environment.NewLine +
                                 "Thread = +" + taskThread.Name + Environment.NewLine +
                                 ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msgText, moduleName);


            }

            SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Exiting Thread");
            // Reset the exit variable
            threadCtrl.Exit();
        }


        private bool EncryptHandler()
        {
            // Start out assuming success
            bool success = true;

            // Move into state that starts device communication
            SharedAppObjs.sbControl.state = SbControl.ServerState.Handshake;
            // A timeout of 0 polls without waiting, and its timeouts are not counted. A timeout of
            // -1 waits forever.
            int eventTimeout = 0;
            int timeoutCount = 0;
            int timeoutMax = 0;

            TimeSpan waitTimeout;
            SbControl.ServerState nextState = SbControl.ServerState.Handshake;

            byte percentComplete = 0;
            byte lastPercentComplete = 0;
            string msg = string.Empty;

            // Cleared so that data from an earlier run is not read back as this run's result.
            SharedAppObjs.sbControl.encryptData = null;

            msg = "Connecting To Target...";
            if (GuiStatusMsgCallback != null)
                GuiStatusMsgCallback(msg);
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, msg);


            // Wait until the state has gone back to idle or an error occurred
            while ((SharedAppObjs.sbControl.state != SbControl.ServerState.Idle) && (success != false))
            {
                // Any nonzero wait becomes infinite, so only exit, pause or send-done end a wait.
                // Zero stays zero, so the first pass still happens at once.
                if (ConfigData.debugNoTimeout) // When Debug Mode Enabled Wait Forever, Not For Dev Boards With Bootloader Enabled
                {
                    if (eventTimeout != 0)
                        eventTimeout = -1;
                }
                if (eventTimeout >= -1)
                {
                    // A value of -1 ms gives the infinite-wait TimeSpan that WaitAny accepts.
                    waitTimeout = new TimeSpan(0, 0, 0, 0, eventTimeout);

                    // Only looking for exitThread and pauseThread
                    uint index = (uint)WaitHandle.WaitAny(new WaitHandle[] { threadCtrl.eventExit, threadCtrl.eventPause, SharedAppObjs.sbControl.sendDoneEvent }, waitTimeout);

                    switch (index)
                    {
                        case 0:
                        case 1:
                            // Exit or pause, handled below
                            break;
                        case WaitHandle.WaitTimeout:

                            // A timeout under the limit falls through to the state switch, which
                            // sends the current state's command again. Because of the
                            // post-increment, the error comes on timeout number timeoutMax+1.
                            if ((eventTimeout != 0) && (timeoutCount++ >= timeoutMax))
                            {
                                // We have an error and need to inform the user
                                msg = "Device Command Response Timeout" + Environment.NewLine +
                                         "Operation State = " + SharedAppObjs.sbControl.state + Environment.NewLine;
                                if ((SharedAppObjs.sbControl.state == SbControl.ServerState.Write) || (SharedAppObjs.sbControl.state == SbControl.ServerState.Validate))
                                    msg += "Offset = " + SharedAppObjs.sbControl.seqNum + Environment.NewLine;
                                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                                // Quit if we timeout too often
                                sharedAppObjs.StopTransfer(SbControl.Result.NoResponse);
                                success = false;
                            }
                            break;
                        case 2:
                            // Send command done
                            SharedAppObjs.sbControl.sendDoneEvent.Reset();
                            timeoutCount = 0;
                            timeoutMax = SbControl.SB_MAX_RETRIES;
                            // ChangeState ignores a move to the same state, so ReadEncrypt stays
                            // in ReadEncrypt for the next block. It also never overwrites Idle or
                            // Cancel set elsewhere.
                            ChangeState(nextState);
                            break;
                        default:        // Unknown index
                            msg = "Unknown Thread Handle Index 0x" + index.ToString();
                            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                            sharedAppObjs.StopTransfer(SbControl.Result.Failure);
                            success = false;
                            break;
                    }
                }

                // Break out on exit or pause even if state is not idle
                // This is used by the pause to exit without continuing the transfer
                if ((threadCtrl.exitThread == true) || (threadCtrl.pauseThread == true))
                {
                    success = false;
                    break;
                }

                switch (SharedAppObjs.sbControl.state)
                {
                    case SbControl.ServerState.Handshake:
                        SharedAppObjs.sbServer.SendHandshake();

                        // Need to do some special stuff for the next state, so don't use the normal change state
                        nextState = SbControl.ServerState.Encrypt;
                        // The handshake is resent every 50 ms, giving up after 201 timeouts, about
                        // 10 s.
                        eventTimeout = 50;
                        timeoutMax = 200;
                        break;

                    case SbControl.ServerState.Encrypt:
                        msg = "Requesting Encrypt...";
                        if (GuiStatusMsgCallback != null)
                            GuiStatusMsgCallback(msg);
                        SharedObjects.log.Write(Logging.MsgType.Info, moduleName, msg);

                        success = SharedAppObjs.sbServer.SendCrypt();
                        if (success == false)
                        {
                            // Stop the transfer
                            sharedAppObjs.StopTransfer(SbControl.Result.SendCommandError);
                        }
                        else
                        {
                            nextState = SbControl.ServerState.ReadEncrypt;
                            // After the next send-done timeoutMax is 5, so the encrypt reply gets
                            // 6 waits of 6000 ms, about 36 s.
                            eventTimeout = 6000;
                        }
                        break;

                    case SbControl.ServerState.ReadEncrypt:
                        // The first read uses addrOffset as it stands. Each later read moves on by
                        // the word-aligned length of the previous buffer.
                        if (SharedAppObjs.sbControl.seqNum != 0)
                            SharedAppObjs.sbControl.addrOffset += SharedAppObjs.sbServer.WordAlign(SharedAppObjs.sbControl.rwBufferLen);

                        // The address is shown as addrOffset*4, so an offset of 0x40 shows as
                        // 0x00000100.
                        msg = "Reading Encrypt Binary " + SharedAppObjs.sbControl.seqNum.ToString() + " Address = 0x" + (SharedAppObjs.sbControl.addrOffset * 4).ToString("X8");
                        SharedObjects.log.Write(Logging.MsgType.Info, moduleName, msg);

                        success = SharedAppObjs.sbServer.SendRead(SharedAppObjs.sbControl.addrOffset);
                        if (success == false)
                        {
                            // Stop the transfer
                            sharedAppObjs.StopTransfer(SbControl.Result.SendCommandError);
                        }
                        else
                        {
                            // Timeouts above 5 are split into fifths, for example 1000 becomes 200
                            // ms per wait, about 1200 ms over the 6 allowed waits. Values of 5 or
                            // less are used as they are.
                            if (ConfigData.loadTimeout > SbControl.SB_MAX_RETRIES)
                                eventTimeout = ConfigData.loadTimeout / SbControl.SB_MAX_RETRIES;
                            else
                                eventTimeout = ConfigData.loadTimeout;

                            // seqNum advances only here, with or without a progress callback.
                            // Block 40 gives 1% and block 4000 gives 100%, where it stays for a
                            // longer image (a 256 KB flash has 4096 blocks): the progress bar
                            // takes no more.
                            percentComplete = (byte)Math.Min(100, SharedAppObjs.sbControl.seqNum++ / 40);
                            if (ReportProgressCallback != null)
                            {
                                // Only increases are reported, so the callback sees each
                                // percentage at most once.
                                if (percentComplete > lastPercentComplete)
                                {
                                    ReportProgressCallback(percentComplete);
                                    lastPercentComplete = percentComplete;
                                }
                            }
                        }
                        break;

                    // A zero timeout with success false ends the loop after this pass, and the
                    // result is reported as Canceled.
                    case SbControl.ServerState.Cancel:
                        SharedAppObjs.sbControl.result = SbControl.Result.Canceled;
                        nextState = SbControl.ServerState.Idle;
                        eventTimeout = 0;
                        success = false;
                        break;

                    case SbControl.ServerState.Idle:
                        // Do nothing, should never get here if success is being checked on the while
                        break;

                    default:
                        msg = "Unknown Server State = " + SharedAppObjs.sbControl.state;
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                        sharedAppObjs.StopTransfer(SbControl.Result.Failure);
                        success = false;
                        break;
                }       // State Switch
            }       // While Loop

            // Don't do this stuff if paused or exiting
            if (threadCtrl.exitThread == false && threadCtrl.pauseThread == false)
            {
                msg = serialBootToolUtils.GetResultStr(SharedAppObjs.sbControl.result);

                if (GuiStatusMsgCallback != null)
                    GuiStatusMsgCallback(msg);

                if (SharedAppObjs.sbControl.result == SbControl.Result.Success)
                {
                    SharedObjects.log.Write(Logging.MsgType.Info, moduleName, msg);
                    success = true;
                }
                else
                {
                    SharedObjects.log.Write(Logging.MsgType.Error, moduleName, msg);
                    success = false;
                }
            }

            // Back to idle
            SharedAppObjs.sbControl.state = SbControl.ServerState.Idle;
            return(success);
        }


        /// <summary>
        /// The state is set before the event so that the woken loop sees Cancel. ChangeState then
        /// won't replace it. A thread that has ended is left alone, so its Cancel cannot land on
        /// another transfer or stay after it.
        /// </summary>
        public void StopEncryptOperations()
        {
            if ((taskThread != null) && (taskThread.IsAlive == true))
            {
                SharedAppObjs.sbControl.state = SbControl.ServerState.Cancel;
                SharedAppObjs.sbControl.sendDoneEvent.Set();
            }
        }



        /// <summary>
        /// A move to the current state is a no-op. Cancel and Idle can't be left from here.
        /// </summary>
        private void ChangeState(SbControl.ServerState newState)
        {
            // If we are canceling, don't allow any state changes other than to idle
            if ((SharedAppObjs.sbControl.state != SbControl.ServerState.Cancel) &&
                (SharedAppObjs.sbControl.state != SbControl.ServerState.Idle) &&
                (SharedAppObjs.sbControl.state != newState))
            {
                // Update the GUI
                string msg = SharedAppObjs.sbServer.GetServerStateStr(newState);
                if (GuiStatusMsgCallback != null)
                    GuiStatusMsgCallback(msg);
                SharedObjects.log.Write(Logging.MsgType.Info, moduleName, msg);


                // Save the new state
                SharedAppObjs.sbControl.state = newState;
            }
        }
    }
}
