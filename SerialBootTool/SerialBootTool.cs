/*
 * Runs a serial bootloader front end. The constructor reads the XML config and saved settings,
 * then wires callbacks so that received bytes pass from serialMgr through the parser queue,
 * MtComParser and the message queue to sbServer.ProcessResponse, while frames queued by mtCmdUtils
 * or bleCmdUtils go through the transmit queue to serialMgr.WriteData. Loading an image or reading
 * an encrypted image sets the shared sbControl state to Handshake and starts a LoadThread or
 * EncryptThread, whose status, progress and completion callbacks are re-posted to the UI thread
 * with BeginInvoke. Buttons and menu items are enabled or shown from the port state, the transfer
 * state and the selected device family. Closing the window runs the I/O shutdown on its own thread
 * and closes the form again once that finishes.
 */
using System;
using System.IO.Ports;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using GaldaRo;

namespace SerialBootTool
{
    public partial class SerialBootTool : Form
    {
        #region Declarations
        /// <summary>
        /// Source tag passed to every log write and message box in this form.
        /// </summary>
        private const string moduleName = "SerialBootTool";

        /// <summary>
        /// Used as the window caption, as SharedObjects.programName and as the title given to
        /// AboutForm.
        /// </summary>
        public static string ProgramTitle = "SerialBootTool";
        /// <summary>
        /// Appended directly to ProgramTitle, so the leading " - " gives a caption of
        /// "SerialBootTool - v1.3.2"; the NoVersion command line argument leaves it off.
        /// </summary>
        public static string ProgramVersion = " - v1.3.2";

        /// <summary>
        /// Signature of the status text callback handed to sbServer, LoadThread and EncryptThread;
        /// every one of them is pointed at GuiStatusMsg, which moves the call to the UI thread.
        /// </summary>
        public delegate void GuiStatusMsgDelegate(string statusMsg);
        /// <summary>
        /// Signature of the callback that IoHandlerExitThread calls once the I/O threads and the
        /// port are shut down.
        /// </summary>
        public delegate void IoHandlerExitCompleteDelegate();

        /// <summary>
        /// Stays null until InitIoHandler assigns it, and IoHandlerExitThread calls it only when it
        /// is set.
        /// </summary>
        public IoHandlerExitCompleteDelegate IoHandlerExitCompleteCallback;

        /// <summary>
        /// Used with the blocking Invoke rather than BeginInvoke, so a caller off the UI thread
        /// still gets the bool result of the open or close.
        /// </summary>
        private delegate bool OpenClose_SerialPortDelegate();

        /// <summary>
        /// Holds the shutdown thread so StartIoHandlerExit can poll its ThreadState until it leaves
        /// Unstarted.
        /// </summary>
        private Thread taskThread;

        /// <summary>
        /// Turns raw byte chunks into messages; its DataParserCallback is set to DataParser in
        /// InitIoHandler.
        /// </summary>
        private MtComParser mtComParser = new MtComParser();
        /// <summary>
        /// Used only to turn byte arrays into text for the Rx and Tx debug log entries.
        /// </summary>
        private DataUtils dataUtils = new DataUtils();
        /// <summary>
        /// Every user-facing dialog in this form goes through this one instance.
        /// </summary>
        private MsgBox msgBox = new MsgBox();
        /// <summary>
        /// Instance used only for the IsMonoRunning checks.
        /// </summary>
        private SharedObjects sharedObjs = new SharedObjects();

        /// <summary>
        /// Created once in the constructor and reused by btnPortSettings_Click, so the dialog is
        /// seeded once from saved settings and then kept between showings.
        /// </summary>
        private ComSelect comSelect;

        /// <summary>
        /// Instance used for InitLogging, LogResultRxTx and StopTransfer; the serial manager,
        /// thread manager, sbServer and sbControl are reached through static members of the same
        /// class.
        /// </summary>
        private SharedAppObjs sharedAppObjs = new SharedAppObjs();
        /// <summary>
        /// Maps SbControl.Result values to the text shown in the status bar and log.
        /// </summary>
        private SerialBootToolUtils serialBootToolUtils = new SerialBootToolUtils();

        /// <summary>
        /// Holds the most recently started load thread; it is not cleared when the load completes,
        /// so Cancel and FormClosing may call into a thread that has already finished.
        /// </summary>
        private LoadThread loadThread;
        /// <summary>
        /// Holds the most recently started read-encrypt thread, kept the same way as loadThread.
        /// </summary>
        private EncryptThread encryptThread;

        /// <summary>
        /// The byte is assigned straight to pbProgressBar.Value, whose range keeps the ProgressBar
        /// defaults of 0 to 100, so 100 fills the bar.
        /// </summary>
        public delegate void ReportProgressDelegate(byte progress);

        /// <summary>
        /// When CmdLineArgs.FindArg finds this argument, the constructor leaves the version off the
        /// caption.
        /// </summary>
        public static string cmdArgNoVersion = "NoVersion";
        /// <summary>
        /// The Open/Close button text doubles as the port state: OpenClose_SerialPort compares
        /// btnOpenClose.Text with this string to choose between opening and closing.
        /// </summary>
        private static string openPortStr = "Open";
        /// <summary>
        /// Shown on btnOpenClose while the port is open, so the next click closes it.
        /// </summary>
        private static string closePortStr = "Close";
        /// <summary>
        /// Status strip text set by PortStatusChange when serialMgr reports the port opened.
        /// </summary>
        private static string openPortStatusStr = "Port Open";
        /// <summary>
        /// Status strip text set at Load and whenever serialMgr reports the port closed.
        /// </summary>
        private static string closedPortStatusStr = "Port Closed";
        #endregion

        //============================================================================
        // I/O Handling
        //============================================================================
        //-----------------------------------
        // Init_IoHandler
        //-----------------------------------
        public void InitIoHandler()
        {
            // Attach Callback routines to SharedAppObjs.serialMgr
            SharedAppObjs.serialMgr.DataReceivedCallback = new SerialMgr.DataReceivedDelegate(DataReceived);
            // serialMgr reports open and close events through PortStatusChange, which may run on a
            // non-UI thread and so re-posts itself with BeginInvoke.
            SharedAppObjs.serialMgr.PortStatusChangeCallback = new SerialMgr.PortStatusChangeDelegate(PortStatusChange);

            // Attach Callback routines to mtComParser
            mtComParser.DataParserCallback = new MtComParser.DataParserDelegate(DataParser);

            // Attach Callback routines to SharedAppObjs.ioThreadMgr.rxParser
            SharedAppObjs.ioThreadMgr.rxParser.RxParserCallback = new RxParserThread.RxParserDelegate(RxParser);

            // Attach Callback routines to SharedAppObjs.ioThreadMgr.rxData
            SharedAppObjs.ioThreadMgr.rxData.RxDataCallback = new RxDataThread.RxDataDelegate(RxData);

            // Attach Callback routines to SharedAppObjs.ioThreadMgr.txData
            SharedAppObjs.ioThreadMgr.txData.TxDataCallback = new TxDataThread.TxDataDelegate(TxData);
            // TxData also calls TxResult directly after every write, so results reach the form
            // from both paths.
            SharedAppObjs.ioThreadMgr.txData.TxResultCallback = new TxDataThread.TxResultDelegate(TxResult);
            // TxWaiting only re-posts itself to the UI thread.
            SharedAppObjs.ioThreadMgr.txData.TxWaitingCallback = new TxDataThread.TxWaitingDelegate(TxWaiting);

            // Attach Callback Routines to SharedAppObjs.mtCmdUtils
            SharedAppObjs.mtCmdUtils.TxDataQueueCallback = new MtCmdUtils.TxDataQueueDelegate(TxDataQueue);

            // Attach Callback Routines to SharedAppObjs.bleCmdUtils
            SharedAppObjs.bleCmdUtils.TxDataQueueCallback = new BleCmdUtils.TxDataQueueDelegate(TxDataQueue);

            // Define Delegate For IoHandlerExitComplete
            IoHandlerExitCompleteCallback = new IoHandlerExitCompleteDelegate(IoHandlerExitComplete);

            // Initialize Threads In SharedAppObjs.ioThreadMgr
            SharedAppObjs.ioThreadMgr.Init();
        }

        //-----------------------------------
        // StartIoHandlerExit
        //-----------------------------------
        public void StartIoHandlerExit()
        {
            // Shutdown runs on its own thread so FormClosing can return at once while WaitForPause
            // blocks elsewhere; the end of the sequence comes back through IoHandlerExitComplete.
            taskThread = new Thread(IoHandlerExitThread);
            // Thread name that shows in debuggers and thread listings.
            taskThread.Name = "IoHandlerExit";
            // Runs IoHandlerExitThread, which ends by calling IoHandlerExitCompleteCallback.
            taskThread.Start();
            // Sleep(0) gives up the rest of the time slice so the new thread has a chance to start
            // before the poll below.
            Thread.Sleep(0);
            // Spins until the new thread has started, so StartIoHandlerExit returns only after
            // the exit sequence has begun (it may already have ended). Thread.Sleep(0) above
            // yields the rest of this time slice first.
            do { } while ((taskThread.ThreadState & ThreadState.Unstarted) != 0);
        }

        //-----------------------------------
        // IoHandlerExit
        //-----------------------------------
        [STAThread]
        public void IoHandlerExitThread()
        {
            // The steps run in this order: queues cleared, I/O threads paused and waited on, port
            // closed, and only then the threads told to exit, so the port is closed after
            // WaitForPause returns.
            SharedAppObjs.ioThreadMgr.ClearQueues();
            // Asks the I/O threads to pause; WaitForPause on the next line blocks this shutdown
            // thread until they have.
            SharedAppObjs.ioThreadMgr.PauseThreads();
            // Blocks here, on the shutdown thread, not on the UI thread.
            SharedAppObjs.ioThreadMgr.WaitForPause();
            // Closed only after the threads are paused, before they are told to exit.
            SharedAppObjs.serialMgr.ClosePort();
            // Last step of the shutdown before the completion callback.
            SharedAppObjs.ioThreadMgr.ExitThreads();

            // call back to complete the exit
            if (IoHandlerExitCompleteCallback != null)
            {
                // Points at IoHandlerExitComplete, which marshals to the UI thread and calls Close
                // with programExit already true.
                IoHandlerExitCompleteCallback();
            }
        }

        //-----------------------------------
        // DataReceived -> Data comes from reading Ports directly
        //-----------------------------------
        public void DataReceived(byte[] data)
        {
            // Runs on the thread serialMgr uses for reads; the chunk is only wrapped and queued,
            // and parsing happens later on the rx parser thread.
            RxParserThread.RxParserData rxParserData = new RxParserThread.RxParserData();
            // The byte array is stored by reference in the queued item.
            rxParserData.data = data;
            // Appended at the tail so chunks reach RxParser in arrival order.
            SharedAppObjs.ioThreadMgr.rxParser.dataQ.AddQTail(rxParserData);
        }

        //-----------------------------------
        // PortStatusChange
        //-----------------------------------
        public void PortStatusChange(bool portOpen)
        {
            // serialMgr may report status from a non-UI thread, and the status strip and button
            // may only be touched on the UI thread.
            if (this.InvokeRequired)
            {
                // Asynchronous: the caller does not wait, and the call re-enters this method on
                // the UI thread with the same portOpen value.
                this.BeginInvoke(new SerialMgr.PortStatusChangeDelegate(PortStatusChange), portOpen);
                return;
            }

            // Open sets the button to Close; closed sets it back to Open, which keeps the text in
            // step with the state that OpenClose_SerialPort reads.
            if (portOpen)
            {
                // Status strip text for an open port.
                tsslPortStatus.Text = openPortStatusStr;
                // Next click on the button will close the port.
                btnOpenClose.Text = closePortStr;
            }
            else
            {
                // Status strip text for a closed port.
                tsslPortStatus.Text = closedPortStatusStr;
                // Next click on the button will open the port.
                btnOpenClose.Text = openPortStr;
                // On close the rx and tx queues are emptied, so frames left from the old session
                // are not handled once the port reopens.
                SharedAppObjs.ioThreadMgr.ClearQueues();
            }
            // Log line recording the port status change.
            string msg = "Serial Status = " + tsslPortStatus;
            // Written at Info level under this form's module name.
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, msg);
            // true disables file selection, port settings, device family and Invalidate Image
            // while the port is open; false re-enables them, re-applies the device family
            // visibility and disables Cancel.
            UserInputBasedOnPortStatus(portOpen);
        }

        //-----------------------------------
        // DataParser -> Messages come from the MtComParser
        //-----------------------------------
        public void DataParser(MtComParser.ComParserData comParserData)
        {
            // Called by mtComParser once per complete message; the item is queued for the rx data
            // thread, which calls RxData.
            RxDataThread.RxData rxData = new RxDataThread.RxData();
            // Raw bytes of the parsed message, carried along with the tag.
            rxData.data = comParserData.data;
            // The tag carries the parsed message object; RxData casts it to MtMsg, so anything
            // else in the tag would throw InvalidCastException there.
            rxData.tag = comParserData.tag;
            // Queued in order for the rx data thread.
            SharedAppObjs.ioThreadMgr.rxData.dataQ.AddQTail(rxData);
        }

        //-----------------------------------
        // TxDataQueue -> Queues TxData to be Transmitted
        //-----------------------------------
        public bool TxDataQueue(TxDataThread.TxData txData)
        {
            // Whatever AddQTail reports is returned unchanged to mtCmdUtils or bleCmdUtils, the
            // callers of TxDataQueueCallback.
            return SharedAppObjs.ioThreadMgr.txData.dataQ.AddQTail(txData);
        }

        //-----------------------------------
        // RxParser -> Parse Incoming Bytes (Not Message Based)
        //-----------------------------------
        public void RxParser(RxParserThread.RxParserData rxParserData)
        {
            // logRxBytes comes from the XML config read in the constructor.
            if (ConfigData.logRxBytes)
            {
                // Logs the whole received chunk as text before parsing.
                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Rx Bytes" + System.Environment.NewLine + dataUtils.GetStringFromBytes(rxParserData.data, " ", false));
            }
            // Feeds the chunk to mtComParser, which calls DataParser for each complete message it
            // finds; a message split across chunks is handled by the parser, not here.
            mtComParser.DataParser(rxParserData.data);
        }

        //-----------------------------------
        // RxData -> Used To Parse Rx Messages
        //-----------------------------------
        public void RxData(RxDataThread.RxData rxData)
        {
            // Cast back from the tag set in DataParser.
            MtMsg mtMsg = (MtMsg)rxData.tag;
            // Runs on the rx data thread, not the UI thread, so ProcessResponse must not touch
            // controls directly.
            SharedAppObjs.sbServer.ProcessResponse(mtMsg);
        }

        //-----------------------------------
        // TxData -> Transmit Bytes
        //-----------------------------------
        public bool TxData(TxDataThread.TxData txData)
        {
            // Filled by WriteData; a non-null value leads TxResult to show an error dialog.
            string errMsg = null;

            // Transmit txData
            bool result = SharedAppObjs.serialMgr.WriteData(txData.data, out errMsg);
            // Logged after the write, so the bytes appear in the log whether or not the write
            // succeeded.
            if (ConfigData.logTxBytes)
            {
                // Logs the transmitted frame as text at Debug level.
                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Tx Bytes" + System.Environment.NewLine + dataUtils.GetStringFromBytes(txData.data, " ", false));
            }

            // Process Transmit Result
            TxResult(result, txData.cmdName, errMsg);

            // Returned to the transmit thread that called this through TxDataCallback.
            return (result);
        }

        //-----------------------------------
        // TxResult -> prints the result from a Tx to the status bar
        //-----------------------------------
        public void TxResult(bool result, string cmdName, string errMsg)
        {
            // Reached both from TxData on the transmit thread and through TxResultCallback, so it
            // marshals itself to the UI thread before touching anything.
            if (this.InvokeRequired)
            {
                // Re-posts with the same three arguments and returns at once.
                this.BeginInvoke(new TxDataThread.TxResultDelegate(TxResult), result, cmdName, errMsg);
                // Leaves the off-thread call; the posted call does the work.
                return;
            }

            // Write Msg
            sharedAppObjs.LogResultRxTx(result, moduleName, "Tx - " + cmdName);

            // if there's a Tx Error, stop the transfer
            if ((result == false) && (SharedAppObjs.sbControl.state != SbControl.ServerState.Handshake))
            {
                // A failed write stops the transfer with SendCommandError unless the state is
                // Handshake; for example a failed write while still in Handshake is only logged,
                // and the transfer keeps running.
                sharedAppObjs.StopTransfer(SbControl.Result.SendCommandError);
            }

            // Check for errMsg
            if (errMsg != null)
            {
                // Shown whenever WriteData supplied an error text, regardless of the result or the
                // transfer state.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);
            }
        }

        //-----------------------------------
        // TxWaiting -> called when checking for the Tx Queue
        //-----------------------------------
        public void TxWaiting(bool waiting)
        {
            // Only marshals to the UI thread and returns.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new TxDataThread.TxWaitingDelegate(TxWaiting), waiting);
                return;
            }
        }

        //============================================================================
        // Initialization
        //============================================================================
        //-----------------------------------
        // Main Program
        //-----------------------------------
        public SerialBootTool(CmdLineArgs cmdLineArgs)
        {
            // Must run first: every later step reads or writes the controls it creates.
            InitializeComponent();

            // Program Name with Version
            Text = ProgramTitle;
            // Counts recognised command line arguments.
            int cmdArgs = 0;
            // Without the NoVersion argument the caption becomes ProgramTitle plus ProgramVersion.
            if(cmdLineArgs.FindArg(cmdArgNoVersion) == false)
            {
                // Caption with the version suffix.
                Text += ProgramVersion;
            }
            else
            {
                // Counted when the NoVersion argument is present.
                cmdArgs++;
            }

            // Pointer To this Form
            SharedObjects.mainWin = this;
            // Both shared values are set before InitLogging, the next step.
            SharedObjects.programName = ProgramTitle;

            // Init Logging
            sharedAppObjs.InitLogging();

            // Load XML Config Data Into Struct's
            XmlDataReader xmlData = new XmlDataReader();
            // On a config read failure the constructor shows a fatal box and returns early, so the
            // sbServer status callback, InitIoHandler, the device family and comSelect are all
            // left unset.
            if (xmlData.Read("SerialBootToolConfig.xml") == false)
            {
                // Cannot Continue, Display msg, quit
                string msg = "SerialBootTool Cannot Read Config Data File" + System.Environment.NewLine +
                             "The Program Cannot Continue To Run" + System.Environment.NewLine +
                             "Have A Nice Day" + System.Environment.NewLine;
                // Fatal message box for an unreadable config file.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Fatal, msg, moduleName);

                // quit
                return;
            }

            // Attach the GuiStatusMsg Callback For Sb Server
            SharedAppObjs.sbServer.GuiStatusMsgCallback = new GuiStatusMsgDelegate(GuiStatusMsg);

            // Init The IoHandler
            InitIoHandler();

            // Get Device Family Selection -> if set to be always prompted
            if (Properties.Settings.Default.DeviceFamily == (int)DeviceFamilySelect.DeviceFamily.Ask)
            {
                // Only when the saved DeviceFamily equals Ask is the user prompted; cancelling the
                // dialog ends construction with a fatal box, while OK stores the choice in
                // settings and the status label.
                if (GetDeviceFamily() == false)
                {
                    // Cannot Continue, Display msg, quit
                    string msg = "SerialBootTool Cannot Continue Without A Device Family" + System.Environment.NewLine +
                                 "The Program Cannot Continue To Run" + System.Environment.NewLine +
                                 "Have A Nice Day" + System.Environment.NewLine;
                    // Fatal message box when no device family was chosen.
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Fatal, msg, moduleName);

                    // quit
                    return;
                }
            }
            else
            {
                // Shows the enum name of the saved device family when no prompt was needed.
                tsslDeviceFamily.Text = ((DeviceFamilySelect.DeviceFamily)Properties.Settings.Default.DeviceFamily).ToString();
            }

            // Set the device family
            SharedAppObjs.deviceFamily = (DeviceFamilySelect.DeviceFamily)Properties.Settings.Default.DeviceFamily;
            // Applies the device family to the visibility of the Encrypt button, the reset vector
            // checkbox and the Invalidate Image menu item.
            UserInputBasedOnDeviceFamily();

            //=======================================
            // Set Data Into Gui
            //=======================================
            string str = "Device Family = " + tsslDeviceFamily.Text;
            // Logs the device family as shown in the status strip.
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, str);

            // Init Port Settings and ComSelect
            comSelect = new ComSelect();
            // A struct local: all six fields are assigned below, as C# requires before the struct
            // is passed to SetPortSettings.
            ComSelect.PortSettings portSettings;
            // Saved port name; an empty value makes UpdatePortSettings show a prompt instead of
            // settings.
            portSettings.portName = Properties.Settings.Default.PortName;
            // Saved baud rate.
            portSettings.baudRate = Properties.Settings.Default.BaudRate;
            // Saved flow control.
            portSettings.flowOfControl = Properties.Settings.Default.FlowOfControl;
            // Saved parity.
            portSettings.parity = Properties.Settings.Default.Parity;
            // Saved stop bits.
            portSettings.stopBits = Properties.Settings.Default.StopBits;
            // Saved data bits.
            portSettings.dataBits = Properties.Settings.Default.DataBits;
            // Seeds the port dialog with the saved settings.
            comSelect.SetPortSettings(portSettings);

            // Copies the same six saved values into serialMgr so the first Open uses them.
            UpdateSerialMgrPortSettings();
        }

        //-----------------------------------
        // SerialBootTool_Load
        //-----------------------------------
        private void SerialBootTool_Load(object sender, EventArgs e)
        {
            //
            // Image File Settings
            //
            tbImageFile.Text = Properties.Settings.Default.ImageFile_FileName;
            // Load runs after the constructor and restores the saved image path and checkbox state
            // into the controls.
            cbNoResetVectorVerify.Checked = Properties.Settings.Default.NoResetVectorVerify;

            //
            // Gui Status
            //
            tsslOperationStatus.Text = "Ready";
            // Starts closed; PortStatusChange updates it once serialMgr reports a change.
            tsslPortStatus.Text = closedPortStatusStr;
            // No transfer is running at startup, so Cancel starts disabled.
            btnCancel.Enabled = false;

            //
            // Init input items based on port status
            //
            UserInputBasedOnPortStatus(false);

            //
            // Update At Startup
            //
            UpdatePortSettings();

            //
            // Set Device Family Based On Current Config Settings
            //
            SharedAppObjs.deviceFamily = (DeviceFamilySelect.DeviceFamily)Properties.Settings.Default.DeviceFamily;
            // Re-applies the device family, which the constructor also did, so the visibility is
            // settled before the window is shown.
            UserInputBasedOnDeviceFamily();

            //
            // Setup Tool Tips
            //
            LoadToolTips();
        }

        //-----------------------------------
        // SerialBootTool_FormClosing
        //-----------------------------------
        private void SerialBootTool_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Defaults to Yes so an idle tool exits without asking.
            MsgBox.MsgResult result = MsgBox.MsgResult.Yes;

            // set programExit flag to exit running operations
            if (SharedObjects.programExit == false)
            {
                //
                // Check For SbControl State
                //
                if (SharedAppObjs.sbControl.state != SbControl.ServerState.Idle)
                {
                    // The prompt appears only while sbControl is not Idle.
                    string msg = "Download Operation In Progress" + System.Environment.NewLine +
                                 "Do You Want To Exit The Program?" + System.Environment.NewLine;
                    // Yes/No warning whose default button is Yes.
                    result = msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Warning, MsgBox.MsgButtons.YesNo, MsgBox.MsgResult.Yes, msg, moduleName);
                }

                // Both branches cancel this close; on Yes the real close comes later, when
                // IoHandlerExitComplete calls Close and this handler finds programExit already
                // true and lets it through. For example, first Exit click: programExit false,
                // close cancelled, shutdown started; second call from IoHandlerExitComplete: block
                // skipped, form closes.
                if (result == MsgBox.MsgResult.Yes)
                {
                    // disable closing
                    SharedObjects.programExit = true;

                    // disable serial boot tool
                    this.Enabled = false;

                    // Close Operations Log If On
                    if (tsmiUseOperationsLog.Checked == true)
                    {
                        // Stops file logging before closing the log.
                        SharedObjects.log.SetFileLogging(false);
                        // Closes the operations log file.
                        SharedObjects.log.Close();
                    }

                    // stop threads
                    if (loadThread != null)
                    {
                        // The load and encrypt threads are stopped before StartIoHandlerExit shuts
                        // down the I/O threads they depend on.
                        loadThread.threadCtrl.ExitThread();
                    }
                    // Same for the read-encrypt thread, if one was ever started.
                    if (encryptThread != null)
                    {
                        // Asks the encrypt thread to exit.
                        encryptThread.threadCtrl.ExitThread();
                    }

                    // save last settings
                    Properties.Settings.Default.Save();

                    // call io handler exit - do this after the other threads are stopped
                    StartIoHandlerExit();

                    // cancel close
                    e.Cancel = true;
                }
                else
                {
                    // cancel close
                    e.Cancel = true;
                }
            }
        }
        
        //-----------------------------------
        // IoHandlerExitCompleteCallback
        //-----------------------------------
        public void IoHandlerExitComplete()
        {
            // Called on the shutdown thread, so it re-posts itself to the UI thread.
            if (this.InvokeRequired)
            {
                // BeginInvoke throws if the window handle no longer exists; the failure is
                // swallowed and the method returns.
                try
                {
                    // Re-posts this method to the UI thread.
                    this.BeginInvoke(new IoHandlerExitCompleteDelegate(IoHandlerExitComplete));
                }
                catch { }
                // The off-thread call returns; the posted call does the close.
                return;
            }

            // check if Mono Running & set Enabled
            if (sharedObjs.IsMonoRunning() == true)
            {
                // The form was disabled in FormClosing; only when IsMonoRunning reports true is it
                // re-enabled before Close, otherwise it closes while still disabled.
                this.Enabled = true;
            }

            // bye bye
            this.Close();
        }

        //-----------------------------------
        // SerialBootTool_Shown
        //-----------------------------------
        private void SerialBootTool_Shown(object sender, EventArgs e)
        {
            // check if Mono Running
            if (SharedObjects.programExit == true)
            {
                // Calls IsMonoRunning only when programExit is already set; the returned value is
                // not used here.
                sharedObjs.IsMonoRunning();
            }
        }

        //============================================================================
        // Programming Code
        //============================================================================

        //-----------------------------------
        // LoadToolTip
        //-----------------------------------
        private void LoadToolTips()
        {
            // ToolTip covers only Controls; menu items and status labels are ToolStrip items, so
            // they get their text through ToolTipText instead.
            ToolTip ttip = new ToolTip();
            // Shows tips even while the form is not the active window.
            ttip.ShowAlways = true;

            //
            // Menu
            //
            tsmiFile.ToolTipText = "";
            // Hovering Exit shows the tip.
            tsmiExit.ToolTipText = "Program Exit";
            // Empty text means the top-level Options menu shows no tip.
            tsmiOptions.ToolTipText = "";
            // Tip for the port settings menu item.
            tsmiPortSettings.ToolTipText = "Serial Port Settings For Communications";
            // Tip for the device family menu item.
            tsmiSelectDeviceFamily.ToolTipText = "Select The Type Of Device Family";
            // Tip text spans three lines through Environment.NewLine.
            tsmiInvalidateImage.ToolTipText = "Invalidate Image" + System.Environment.NewLine +
                                              "Once A Image Is Invalidated," + System.Environment.NewLine +
                                              "Use Load Image To Restore Device Operations";
            // Tip text spans three lines through Environment.NewLine.
            tsmiUseOperationsLog.ToolTipText = "Write An Operations Log" + System.Environment.NewLine +
                                               "Used For Debugging Program Operation" + System.Environment.NewLine +
                                               "Performace Maybe Impacted When Using This Option";
            // Empty text means the top-level About menu shows no tip.
            tsmiAbout.ToolTipText = "";
            // Tip for the About item.
            tsmiAboutSerialBootTool.ToolTipText = "Program Version Information";

            //
            // Image File Selection
            //
            ttip.SetToolTip(tbImageFile, "Image File Name And Location");
            // Tip for the file selection button.
            ttip.SetToolTip(btnSelectFile, "Select The File To Use");

            //
            // Port Settings
            //
            ttip.SetToolTip(tbComPortInfo, "Serial Port Settings For Server Communications");
            // Tip for the port settings button.
            ttip.SetToolTip(btnPortSettings, "Change Serial Port Settings");
            // Tip for the Open/Close button.
            ttip.SetToolTip(btnOpenClose, "Open Or Close Serial Port");

            //
            // Gui Info
            //
            tsslOperationStatus.ToolTipText = "Current Operational Status";
            // The status strip shows these because ShowItemToolTips is set on it.
            tsslPortStatus.ToolTipText = "Current Serial Port Status";
            // Tip for the device family label.
            tsslDeviceFamily.ToolTipText = "Device Family";

            //
            // Transfer Image
            //
            ttip.SetToolTip(cbNoResetVectorVerify, "Skip Verification Of The Reset Vector After Writing Image" + System.Environment.NewLine +
                                                   "(Default = Disabled)");

            // The button this describes is visible only for the BLE family.
            ttip.SetToolTip(btnEncryptImage, "Download An Encrypted Image From The Device");
            // Tip for the Load Image button.
            ttip.SetToolTip(btnLoadImage, "Upload An Image To The Device");
            // Tip for the Cancel button.
            ttip.SetToolTip(btnCancel, "Cancel The Operation In Progress");

            //
            // Progress Bar
            //
            ttip.SetToolTip(pbProgressBar, "Progress Of The Operation In Progress");
        }
        
        //-----------------------------------
        // tsmiExit_Click
        //-----------------------------------
        private void tsmiExit_Click(object sender, EventArgs e)
        {
            // Goes through SerialBootTool_FormClosing like any other close.
            Close();
        }

        //-----------------------------------
        // tsmiPortSettings_Click
        //-----------------------------------
        private void tsmiPortSettings_Click(object sender, EventArgs e)
        {
            // Menu and button share one handler, so both save and apply settings the same way.
            btnPortSettings_Click(sender, e);
        }

        //-----------------------------------
        // tsmiUseOperationsLog_Click
        //-----------------------------------
        private void tsmiUseOperationsLog_Click(object sender, EventArgs e)
        {
            // check for toggle off
            if (tsmiUseOperationsLog.Checked == true)
            {
                // Toggle Off
                tsmiUseOperationsLog.Checked = false;
                // Turning off stops file logging and closes the file; the Checked mark is the only
                // record of whether logging is on.
                SharedObjects.log.SetFileLogging(false);
                // Closes the log file.
                SharedObjects.log.Close();
                // Nothing else to do when switching off.
                return;
            }

            // toggle "On", launch file open dialog box
            bool result = OpenOperationsLog(null);
            // The null argument forces the file dialog; the item is checked only when a log file
            // was opened.
            if (result == true)
            {
                // check the menu option
                tsmiUseOperationsLog.Checked = true;
            }
        }

        //-----------------------------------
        // tsmiSelectDeviceFamily_Click
        //-----------------------------------
        private void tsmiSelectDeviceFamily_Click(object sender, EventArgs e)
        {
            // The result is ignored: after a cancel the saved family is unchanged, so the lines
            // below re-apply the same family.
            GetDeviceFamily();

            // Set the device family
            SharedAppObjs.deviceFamily = (DeviceFamilySelect.DeviceFamily)Properties.Settings.Default.DeviceFamily;
            // Applies the possibly new family to the button and menu visibility.
            UserInputBasedOnDeviceFamily();

            //=======================================
            // Set Data Into Gui
            //=======================================
            string str = "Device Family = " + tsslDeviceFamily.Text;
            // Logs the family as shown in the status strip.
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, str);
        }

        //-----------------------------------
        // tsmiInvalidateImage_Click
        //-----------------------------------
        private void tsmiInvalidateImage_Click(object sender, EventArgs e)
        {
            // turn on port
            bool result = OpenClose_SerialPort();
            // This menu item is enabled only while the port is closed (see
            // UserInputBasedOnPortStatus), so this first toggle opens the port and the toggle at
            // the end closes it again; a port that did not open is not toggled again.
            if (result == true)
            {
                // RF4CE sends a reboot request through sbServer; BLE sends the UTIL_ForceBoot
                // command through bleCmdUtils; any other family sends nothing, though the port is
                // still opened and closed.
                if (SharedAppObjs.deviceFamily == DeviceFamilySelect.DeviceFamily.RF4CE)
                {
                    // tell OtaServer to reboot app
                    SharedAppObjs.sbServer.SendRebootApp();
                }
                else if (SharedAppObjs.deviceFamily == DeviceFamilySelect.DeviceFamily.BLE)
                {
                    // force boot
                    result = SharedAppObjs.bleCmdUtils.Send((byte)BleCmds.PacketType.Command, 0xFE83, null, "UTIL_ForceBoot");
                    // Send reports false when the command could not be queued.
                    if (result == false)
                    {
                        // Reports the failed queueing through sbServer.
                        SharedAppObjs.sbServer.TxCommandError("UTIL_ForceBoot");
                    }
                }

                // The frame is only queued: let the transmit thread write it before the port
                // closes, as closing empties the queue.
                for (int wait = 0; (wait < 20) && (SharedAppObjs.ioThreadMgr.txData.dataQ.GetQLength() > 0); wait++)
                {
                    // Waits in 50 ms steps, at most 20 times, while frames remain queued, then 50
                    // ms more, so at worst about 1050 ms; this runs on the UI thread, so the
                    // window does not respond during the wait.
                    Thread.Sleep(50);
                }
                // Extra pause after the queue empties, before the port is closed.
                Thread.Sleep(50);
            }

            // turn off port, if the first toggle opened it
            if (SharedAppObjs.serialMgr.IsPortOpen() == true)
            {
                // Called only when the port is open, so this toggle closes it.
                OpenClose_SerialPort();
            }
        }

        //-----------------------------------
        // tsmiAboutSerialBootTool_Click
        //-----------------------------------
        private void tsmiAboutSerialBootTool_Click(object sender, EventArgs e)
        {
            // Given the title and version strings for display.
            AboutForm frmAbout = new AboutForm(ProgramTitle, ProgramVersion);
            // Modal: the handler waits until the About window is closed.
            frmAbout.ShowDialog();
        }

        //-----------------------------------
        // btnSelectFile_Click
        //-----------------------------------
        private void btnSelectFile_Click(object sender, EventArgs e)
        {
            // The stream is opened only to confirm the chosen file can be opened; nothing is read
            // from it, and it is closed at the end.
            Stream binStream = null;

            // Dialog for choosing the image file.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // RestoreDirectory puts the process working directory back after the dialog closes.
            openFileDialog.RestoreDirectory = true;
            
            // get starting directory from config data
            if ((Properties.Settings.Default.ImageFile_Directory != null) && (Properties.Settings.Default.ImageFile_Directory.Length > 0))
            {
                // Starts in the directory of the last chosen image.
                openFileDialog.InitialDirectory = Properties.Settings.Default.ImageFile_Directory;
            }
            else
            {
                // With no saved directory, starts from the directory taken from the assembly's
                // CodeBase.
                openFileDialog.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            }

            // Dialog title.
            openFileDialog.Title = "Select Bin File";
            // Two filters; FilterIndex is 1-based, so 1 selects the .bin filter.
            openFileDialog.Filter = "bin files (*.bin)|*.bin|All files (*.*)|*.*";
            // Starts on the .bin filter.
            openFileDialog.FilterIndex = 1;
            // Nothing changes unless the user presses OK.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // OpenFile can throw, for example if the file is locked or access is denied; that
                // is reported below.
                try
                {
                    // OpenFile opens the selected file read-only; on success the path and its
                    // directory are stored in settings.
                    if ((binStream = openFileDialog.OpenFile()) != null)
                    {
                        // Save File Settings
                        Properties.Settings.Default.ImageFile_FileName = openFileDialog.FileName;
                        // The directory is kept for the next dialog; Settings.Save runs only in
                        // btnPortSettings_Click and FormClosing, not here.
                        Properties.Settings.Default.ImageFile_Directory = new FileInfo(openFileDialog.FileName).DirectoryName;

                        // Put Filename in the GUI
                        tbImageFile.Text = openFileDialog.FileName;
                    }
                    else
                    {
                        // Error text for a file that could not be opened.
                        string msg = "Cannot Open The File" + System.Environment.NewLine +
                                     "Filename = " + openFileDialog.FileName + System.Environment.NewLine;
                        // Error dialog for that case.
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                    }
                }
                catch (Exception ex)
                {
                    // Error text that includes the exception message.
                    string msg = "Cannot Open Or Read File" + System.Environment.NewLine +
                                 "Filename = " + openFileDialog.FileName + System.Environment.NewLine +
                                 ex.Message + System.Environment.NewLine;
                    // Error dialog for the exception case.
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                }
            }

            // Close Stream
            if (binStream != null)
            {
                // Releases the probe stream from the check above.
                binStream.Close();
            }
        }

        //-----------------------------------
        // btnPortSettings_Click
        //-----------------------------------
        private void btnPortSettings_Click(object sender, EventArgs e)
        {
            // Modal with this form as owner; the button is enabled only while the port is closed,
            // so settings change only then.
            comSelect.ShowDialog(this);
            // Cancel leaves both the saved settings and serialMgr unchanged.
            if (comSelect.DialogResult == DialogResult.OK)
            {
                // get comport setting object
                ComSelect.PortSettings portSettings = comSelect.GetPortSettings();

                // save comport setting
                Properties.Settings.Default.PortName = portSettings.portName;
                // Saved baud rate.
                Properties.Settings.Default.BaudRate = portSettings.baudRate;
                // Saved flow control.
                Properties.Settings.Default.FlowOfControl = portSettings.flowOfControl;
                // Saved parity.
                Properties.Settings.Default.Parity = portSettings.parity;
                // Saved stop bits.
                Properties.Settings.Default.StopBits = portSettings.stopBits;
                // Saved data bits.
                Properties.Settings.Default.DataBits = portSettings.dataBits;
                // Saved to disk at once, unlike the file and device family choices, which wait for
                // exit.
                Properties.Settings.Default.Save();

                // Pushes the new settings to serialMgr for the next OpenPort.
                UpdateSerialMgrPortSettings();
                // Refreshes the read-only summary text box.
                UpdatePortSettings();
            }
        }

        //-----------------------------------
        // btnOpenClose_Click
        //-----------------------------------
        private void btnOpenClose_Click(object sender, EventArgs e)
        {
            // Toggles the port according to the current button text.
            OpenClose_SerialPort();
        }
        
        //-----------------------------------
        // OpenClose_SerialPort
        //-----------------------------------
        public bool OpenClose_SerialPort()
        {
            // Starts true and is also returned as true when the marshalled Invoke throws, because
            // the exception is swallowed.
            bool result = true;

            // The method is called from other threads as well as from the UI thread.
            if (this.InvokeRequired)
            {
                // A failed Invoke is ignored, leaving result true.
                try
                {
                    // Blocks the calling thread until the UI thread has done the toggle, so the
                    // bool result can be returned.
                    result = (bool)this.Invoke(new OpenClose_SerialPortDelegate(OpenClose_SerialPort));
                }
                catch { }
            }
            else
            {
                // Disabled for the whole toggle so a second click cannot start another while a
                // message box is up; re-enabled at the end.
                btnOpenClose.Enabled = false;
                // "Open" on the button means the port is closed and this call opens it; any other
                // text means close.
                if (btnOpenClose.Text == openPortStr)
                {
                    // Port Open
                    btnOpenClose.Text = closePortStr;
                    // The text is switched to Close before OpenPort and put back to Open if
                    // opening fails.
                    result = SharedAppObjs.serialMgr.OpenPort();

                    // check for port open error
                    if (result == false)
                    {
                        // Reads back the settings serialMgr holds to name the port in the error
                        // text.
                        SerialMgr.PortSettings portSettings = SharedAppObjs.serialMgr.GetPortSettings();
                        // Port name for the message.
                        string portName = portSettings.portName;
                        // An empty name means no port has been chosen yet.
                        if (portName == string.Empty)
                        {
                            // Placeholder shown instead of an empty name.
                            portName = "Unknown";
                        }

                        // Error text naming the port.
                        string msg = "Failed Connecting To " + portName + System.Environment.NewLine +
                                     "Check Port Settings" + System.Environment.NewLine;
                        // Error dialog for a failed open.
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                        // Restores the button so the next click tries to open again.
                        btnOpenClose.Text = openPortStr;
                    }
                }
                else
                {
                    // Defaults to Yes so an idle port closes without asking.
                    MsgBox.MsgResult msgResult = MsgBox.MsgResult.Yes;

                    // Check For LoadImage In Progress
                    if (SharedAppObjs.sbControl.state != SbControl.ServerState.Idle)
                    {
                        // The prompt appears only while sbControl is not Idle.
                        string msg = "Communication Operation In Progress" + System.Environment.NewLine +
                                     "Do You Want To Close The Port?" + System.Environment.NewLine;
                        // Yes/No warning whose default button is Yes.
                        msgResult = msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Warning, MsgBox.MsgButtons.YesNo, MsgBox.MsgResult.Yes, msg, moduleName);
                    }

                    // force close if requested
                    if (msgResult == MsgBox.MsgResult.Yes)
                    {
                        // check for image transfer is on, stop it
                        if (SharedAppObjs.sbControl.state != SbControl.ServerState.Idle)
                        {
                            // A running transfer is stopped with Canceled before the port under it
                            // is closed.
                            sharedAppObjs.StopTransfer(SbControl.Result.Canceled);
                        }

                        // close the port
                        result = SharedAppObjs.serialMgr.ClosePort();
                        // Queues are emptied after the close, so nothing left over is sent once
                        // the port reopens.
                        SharedAppObjs.ioThreadMgr.ClearQueues();

                        // the close result doesn't matter, update button below
                        btnOpenClose.Text = openPortStr;

                        // check for not closed
                        if (result == false)
                        {
                            // Cannot Continue, Display msg, quit
                            string msg = "Port Close Failed " + Properties.Settings.Default.PortName + System.Environment.NewLine;
                            // Error dialog naming the saved port.
                            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                            // If ClosePort reports failure the button keeps offering Close.
                            btnOpenClose.Text = closePortStr;
                        }
                    }
                }

                // Re-enabled on every path through the toggle.
                btnOpenClose.Enabled = true;
            }

            // True after a successful open or close; after a close declined at the prompt it is
            // still the initial true.
            return (result);
        }

        //-----------------------------------
        // btnEncryptImage_Click
        //-----------------------------------
        private void btnEncryptImage_Click(object sender, EventArgs e)
        {
            // Stays true when the dialog is cancelled, so no failure box is shown then.
            bool result = true;
            // Set on a cancelled dialog or a file problem; when set, no read is started.
            bool fileError = false;
            // Transfer buttons are disabled before the dialog, and re-enabled on every path that
            // starts no thread.
            UserInputBasedOnImageTransfer(true);

            // Dialog for choosing the output file.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // RestoreDirectory puts the process working directory back after the dialog closes.
            saveFileDialog.RestoreDirectory = true;

            // get starting directory from config data
            if ((Properties.Settings.Default.EncryptFile_AutoDetect != null) && (Properties.Settings.Default.EncryptFile_AutoDetect.Length > 0))
            {
                // The saved EncryptFile_AutoDetect value is used as the starting directory.
                saveFileDialog.InitialDirectory = Properties.Settings.Default.EncryptFile_AutoDetect;
            }
            else
            {
                // With no saved directory, starts from the directory taken from the assembly's
                // CodeBase.
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            }

            // Dialog title.
            saveFileDialog.Title = "Output File Needed -> Select Existing Or Enter New BIN Filename & Location";
            // Two filters: .bin files and all files.
            saveFileDialog.Filter = "bin files (*.bin)|*.bin|All files (*.*)|*.*";
            // FilterIndex is 1-based, so this picks the .bin filter.
            saveFileDialog.FilterIndex = 1;
            // Only OK goes on to open the file.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // fileMgr calls can throw; the exception is reported below.
                try
                {
                    // OpenOrCreate checks the path can be opened or created before the device is
                    // read; the result of Delete becomes result, but a failed Delete does not set
                    // fileError, so ReadEncrypt still runs and its result replaces it.
                    SharedAppObjs.fileMgr.SetFileMode(FileMode.OpenOrCreate);

                    // open & delete existing file (if exists) -> we re-write the whole file
                    if (SharedAppObjs.fileMgr.Open(saveFileDialog.FileName) == true)
                    {
                        // Save File Settings (path/filename)
                        Properties.Settings.Default.EncryptFile_FileName = saveFileDialog.FileName;
                        // The output directory is saved back into EncryptFile_AutoDetect for the
                        // next dialog.
                        Properties.Settings.Default.EncryptFile_AutoDetect = new FileInfo(saveFileDialog.FileName).DirectoryName;

                        // delete image file
                        result = SharedAppObjs.fileMgr.Delete();
                    }
                    else
                    {
                        // Error text for a file that could not be opened or created.
                        string msg = "Cannot Open Or Create The File" + System.Environment.NewLine +
                                     "Filename = " + saveFileDialog.FileName + System.Environment.NewLine;
                        // Error dialog for that case.
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                        // Marks the start as failed.
                        result = false;
                        // No read is started.
                        fileError = true;
                    }
                }
                catch (Exception ex)
                {
                    // Error text that includes the exception message.
                    string msg = "Cannot Create Or Open File" + System.Environment.NewLine +
                                 "Filename = " + saveFileDialog.FileName + System.Environment.NewLine +
                                 ex.Message + System.Environment.NewLine;
                    // Error dialog for the exception case.
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                    // Marks the start as failed.
                    result = false;
                    // No read is started.
                    fileError = true;
                }
            }
            else
            {
                // A cancelled dialog starts no read and gives back the transfer buttons.
                fileError = true;
                // Transfer buttons return at once, as no thread will call EncryptComplete.
                UserInputBasedOnImageTransfer(false);
            }

            // Reached with the path saved in EncryptFile_FileName, which EncryptComplete later
            // reopens to write the data.
            if (fileError == false)
            {
                // log msg
                string str = "Begin Read Encrypt -> Encrypt File = " + Properties.Settings.Default.EncryptFile_FileName;
                // Logs the output file path before the read starts.
                SharedObjects.log.Write(Logging.MsgType.Info, moduleName, str);

                // start read encrypt
                result = ReadEncrypt(Properties.Settings.Default.EncryptFile_FileName);
            }

            // check if read failed
            if(result == false)
            {
                // Shown after a file error or a failed ReadEncrypt; on a cancelled dialog result
                // stays true and nothing is shown.
                string msg = "Read Encrypted Failed " + Properties.Settings.Default.EncryptFile_FileName + System.Environment.NewLine;
                // Error dialog for the failed start.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                // Restores the transfer buttons since no thread will finish the operation.
                UserInputBasedOnImageTransfer(false);
            }

        }

        //-----------------------------------
        // btnLoadImage_Click
        //-----------------------------------
        private void btnLoadImage_Click(object sender, EventArgs e)
        {
            // Buttons disabled first; LoadComplete or the failure branch below re-enables them.
            UserInputBasedOnImageTransfer(true);

            // The checkbox is copied into settings before the log line and WriteImage, so both see
            // the value in use.
            Properties.Settings.Default.NoResetVectorVerify = cbNoResetVectorVerify.Checked;

            // log msg
            string str = "Begin Load Image -> Image File = " + Properties.Settings.Default.ImageFile_FileName + " -> No Reset Vector Verify = " + Properties.Settings.Default.NoResetVectorVerify.ToString();
            // Logs the image file and the checkbox value before the load starts.
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, str);

            // start the Load operations
            bool result = WriteImage(Properties.Settings.Default.ImageFile_FileName, Properties.Settings.Default.NoResetVectorVerify);
            // WriteImage returns false for a port that would not open or an image that could not
            // be read.
            if (result == false)
            {
                // Error text naming the image file.
                string msg = "Image Load Failed " + Properties.Settings.Default.ImageFile_FileName + System.Environment.NewLine;
                // Error dialog for the failed load start.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                // Restores the transfer buttons since no load thread was started.
                UserInputBasedOnImageTransfer(false);
            }
        }

        //-----------------------------------
        // btnCancel_Click
        //-----------------------------------
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // set gui status
            btnCancel.Enabled = false;

            // stop the Load thread
            if (loadThread != null)
            {
                // Asks the load thread to stop; the thread still reports back through
                // LoadComplete.
                loadThread.StopLoadOperations();
            }

            // stop the Read Encrypt thread
            if (encryptThread != null)
            {
                // Asks the read-encrypt thread to stop.
                encryptThread.StopEncryptOperations();
            }
        }

        //-----------------------------------
        // WriteImage
        //-----------------------------------
        private bool WriteImage(string filename, bool noResetVectorVerify)
        {
            // Stays true unless the port fails to open or the image read fails.
            bool result = true;

            // check if state is idle
            if (SharedAppObjs.sbControl.state == SbControl.ServerState.Idle)
            {
                // check that the port is open
                if (SharedAppObjs.serialMgr.IsPortOpen() == false)
                {
                    // open the port
                    result = OpenClose_SerialPort();
                    // A closed port is opened here; on the UI thread the toggle goes by the button
                    // text, which reads Open while the port is closed.
                    if (result == false)
                    {
                        // Serial Port Was Not Open, Cannot Continue
                        string msg = serialBootToolUtils.GetResultStr(SbControl.Result.SerialPortError);
                        // Status text for the serial port error.
                        GuiStatusMsg(msg);
                        // Logged as an error as well.
                        SharedObjects.log.Write(Logging.MsgType.Error, moduleName, msg);
                    }
                }

                // Continues only with an open port.
                if (result == true)
                {
                    // first read the image into memory for processing
                    SharedAppObjs.sbControl.result = SharedAppObjs.sbServer.ReadImageIntoMemory(ref SharedAppObjs.sbControl, filename);

                    // check for read error
                    if (SharedAppObjs.sbControl.result != SbControl.Result.Success)
                    {
                        // Status text for the image read error.
                        string msg = serialBootToolUtils.GetResultStr(SbControl.Result.ImageReadError);
                        // Shown in the status strip.
                        GuiStatusMsg(msg);
                        // Logged as an error as well.
                        SharedObjects.log.Write(Logging.MsgType.Error, moduleName, msg);
                        // A failed read leaves sbControl Idle, so a new attempt can start.
                        result = false;
                    }
                    else
                    {
                        // set initial sequence number (255, 255) -> ref toolbox.cs
                        SharedAppObjs.sbControl.seqNum = 0xFFFF;

                        // clear the address offset, used for EHAM targets
                        SharedAppObjs.sbControl.addrOffset = 0;

                        // skip the reset vector bytes in verify if asked
                        SharedAppObjs.sbControl.noResetVectorVerify = noResetVectorVerify;

                        // set result to failure (to be updated on each File Writer State)
                        SharedAppObjs.sbControl.result = SbControl.Result.Failure;

                        // set writer state
                        SharedAppObjs.sbControl.state = SbControl.ServerState.Handshake;

                        // start the LoadThread
                        loadThread = new LoadThread();
                        // All three callbacks are set before Start, so the thread can use them
                        // from its first step.
                        loadThread.LoadCompleteCallback = LoadComplete;
                        // Status text goes through GuiStatusMsg.
                        loadThread.GuiStatusMsgCallback = GuiStatusMsg;
                        // Progress goes through ReportProgress.
                        loadThread.ReportProgressCallback = ReportProgress;
                        // The handshake and transfer run on the load thread from here on.
                        loadThread.Start();
                    }
                }
            }
            else
            {
                // already in a file writing operation, flash folded
                string msg = serialBootToolUtils.GetResultStr(SbControl.Result.AlreadyStarted);
                // result stays true on this path, so btnLoadImage_Click shows no failure dialog;
                // only the status strip and log carry the message.
                GuiStatusMsg(msg);
                // Logged as a warning.
                SharedObjects.log.Write(Logging.MsgType.Warning, moduleName, msg);
            }

            // return result of writer started
            return result;
        }

        //-----------------------------------
        // ReadEncrypt
        //-----------------------------------
        private bool ReadEncrypt(string filename)
        {
            // Stays true unless the port fails to open or a transfer is already running.
            bool result = true;

            // check if state is idle
            if (SharedAppObjs.sbControl.state == SbControl.ServerState.Idle)
            {
                // check that the port is open
                if (SharedAppObjs.serialMgr.IsPortOpen() == false)
                {
                    // open the port
                    result = OpenClose_SerialPort();
                    // A closed port is opened the same way as in WriteImage.
                    if (result == false)
                    {
                        // Serial Port Was Not Open, Cannot Continue
                        string msg = serialBootToolUtils.GetResultStr(SbControl.Result.SerialPortError);
                        // Status text for the serial port error.
                        GuiStatusMsg(msg);
                        // Logged as an error as well.
                        SharedObjects.log.Write(Logging.MsgType.Error, moduleName, msg);
                    }
                }

                // Unlike WriteImage, no image is read in first; the data collected by the thread
                // ends up in sbControl.encryptData.
                if (result == true)
                {
                    // set initial sequence number (0,0) -> for 8051 only
                    SharedAppObjs.sbControl.seqNum = 0;

                    // clear the address offset, not used for 8051
                    SharedAppObjs.sbControl.addrOffset = 0;

                    // set result to failure (to be updated on each File Writer State)
                    SharedAppObjs.sbControl.result = SbControl.Result.Failure;

                    // set writer state
                    SharedAppObjs.sbControl.state = SbControl.ServerState.Handshake;

                    // start the Encrypt thread
                    encryptThread = new EncryptThread();
                    // Callbacks are set before Start, as in WriteImage.
                    encryptThread.EncryptCompleteCallback = EncryptComplete;
                    // Status text goes through GuiStatusMsg.
                    encryptThread.GuiStatusMsgCallback = GuiStatusMsg;
                    // Progress goes through ReportProgress.
                    encryptThread.ReportProgressCallback = ReportProgress;
                    // The read runs on the encrypt thread from here on.
                    encryptThread.Start();
                }
            }
            else
            {
                // This path returns false, so btnEncryptImage_Click also shows its failure dialog
                // and re-enables the buttons.
                result = false;

                // already in a file writing operation, flash folded
                string msg = serialBootToolUtils.GetResultStr(SbControl.Result.AlreadyStarted);
                // Status text for an operation already in progress.
                GuiStatusMsg(msg);
                // Logged as a warning.
                SharedObjects.log.Write(Logging.MsgType.Warning, moduleName, msg);
            }

            // return result of writer started
            return result;
        }

        //-----------------------------------
        // LoadComplete
        //-----------------------------------
        private void LoadComplete(bool success)
        {
            // Called from the load thread, so it re-posts itself to the UI thread.
            if (this.InvokeRequired)
            {
                // A failed BeginInvoke, such as after the window handle is gone, is ignored.
                try
                {
                    // Re-posts with the same success value.
                    this.BeginInvoke(new LoadThread.LoadCompleteDelegate(LoadComplete), success);
                }
                catch { }
                // The off-thread call returns here.
                return;
            }
            
            // close the port
            if (SharedAppObjs.serialMgr.IsPortOpen() == true)
            {
                // The port is closed before the result dialog, through the same toggle a user
                // close uses, so the button text and queues are updated too.
                OpenClose_SerialPort();
            }

            // Success fills the bar to 100; failure warns and resets it to 0.
            if (success == true)
            {
                // fill progress bar
                ReportProgress(100);

                // display result
                string msg = "Load Image Completed Successfully" + System.Environment.NewLine;
                // Information dialog for a completed load.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Info, msg, moduleName);
            }
            else
            {
                // Warning text for a load that did not finish.
                string msg = "Load Image Did Not Finish Successfully" + System.Environment.NewLine;
                // Warning dialog for that case.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Warning, msg, moduleName);

                // clear progress bar
                ReportProgress(0);
            }

            // Gives back the transfer buttons.
            UserInputBasedOnImageTransfer(false);
        }

        //-----------------------------------
        // EncryptComplete
        //-----------------------------------
        private void EncryptComplete(bool success)
        {
            // Called from the encrypt thread, so it re-posts itself to the UI thread.
            if (this.InvokeRequired)
            {
                // A failed BeginInvoke is ignored.
                try
                {
                    // Re-posts with the same success value.
                    this.BeginInvoke(new EncryptThread.EncryptCompleteDelegate(EncryptComplete), success);
                }
                catch { }
                // The off-thread call returns here.
                return;
            }

            // save file
            if (success == true)
            {
                // Any failure below sets result false, which turns success false, so the user sees
                // the warning path.
                bool result = true;
                // The ArrayList to byte[] conversion and the file calls can throw; those cases
                // land in the catch below.
                try
                {
                    // Reopens the path chosen in btnEncryptImage_Click; encryptData is converted
                    // with ToArray(typeof(byte)), which throws InvalidCastException if any element
                    // is not a byte. A good write closes the file, a failed write deletes it.
                    SharedAppObjs.fileMgr.SetFileMode(System.IO.FileMode.OpenOrCreate);

                    // open the file again
                    if (SharedAppObjs.fileMgr.Open(Properties.Settings.Default.EncryptFile_FileName) == true)
                    {
                        // convert ArrayList to byte array
                        byte[] byteData = (byte[])SharedAppObjs.sbControl.encryptData.ToArray(typeof(byte));

                        // write to file
                        result = SharedAppObjs.fileMgr.Write(byteData);

                        // check write result
                        if (result == true)
                        {
                            // Closed only after a successful write.
                            SharedAppObjs.fileMgr.Close();
                        }
                        else
                        {
                            // A failed write removes the file so no partial output is left.
                            SharedAppObjs.fileMgr.Delete();
                        }
                    }
                    else
                    {
                        // Error text for a file that could not be reopened.
                        string msg = "Cannot Open Or Create The File" + System.Environment.NewLine +
                                     "Filename = " + Properties.Settings.Default.EncryptFile_FileName + System.Environment.NewLine;
                        // Error dialog for that case.
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                        // Treated as a failed save.
                        result = false;
                    }
                }
                catch (Exception ex)
                {
                    // Error text that includes the exception message.
                    string msg = "Cannot Create Or Open File" + System.Environment.NewLine +
                                 "Filename = " + Properties.Settings.Default.EncryptFile_FileName + System.Environment.NewLine +
                                 ex.Message + System.Environment.NewLine;
                    // Error dialog for the exception case.
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                    // Treated as a failed save.
                    result = false;
                }

                // check for data written to file -> error result, file will be deleted
                if (result == false)
                {
                    // A save failure turns the device read into an overall failure, so the
                    // progress bar is reset and the warning is shown.
                    success = false;
                }
            }

            // Success fills the bar to 100; failure warns and resets it to 0.
            if (success == true)
            {
                // fill progress bar
                ReportProgress(100);

                // display result
                string msg = "Read Encrypt Completed Successfully" + System.Environment.NewLine;
                // Information dialog for a completed read.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Info, msg, moduleName);
            }
            else
            {
                // Warning text for a read that did not finish.
                string msg = "Read Encrypt Did Not Finish Successfully" + System.Environment.NewLine;
                // Warning dialog for that case.
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Warning, msg, moduleName);

                // clear progress bar
                ReportProgress(0);
            }

            // close the port
            if (SharedAppObjs.serialMgr.IsPortOpen() == true)
            {
                // Unlike LoadComplete, the port is closed after the result dialog has been
                // dismissed.
                OpenClose_SerialPort();
            }

            // finish gui
            UserInputBasedOnImageTransfer(false);
        }

        //-----------------------------------
        // GuiStatusMsg
        //-----------------------------------
        public void GuiStatusMsg(string statusMsg)
        {
            // Status text arrives from sbServer and the worker threads, so it is marshalled to the
            // UI thread.
            if (this.InvokeRequired)
            {
                // A failed BeginInvoke is ignored.
                try
                {
                    // Re-posts with the same text.
                    this.BeginInvoke(new GuiStatusMsgDelegate(GuiStatusMsg), statusMsg);
                }
                catch { }
                // The off-thread call returns here.
                return;
            }

            // update status
            tsslOperationStatus.Text = statusMsg;
        }

        //-----------------------------------
        // ReportProgress
        //-----------------------------------
        private void ReportProgress(byte progress)
        {
            // Values must stay within 0 to 100: ProgressBar.Value throws
            // ArgumentOutOfRangeException outside its range, and a byte can reach 255.
            if (this.InvokeRequired)
            {
                // A failed BeginInvoke is ignored.
                try
                {
                    // Re-posts with the same value.
                    this.BeginInvoke(new ReportProgressDelegate(ReportProgress), progress);
                }
                catch { }
                // The off-thread call returns here.
                return;
            }

            // update progress bar
            pbProgressBar.Value = progress;
        }

        //-----------------------------------
        // UpdateSerialMgrPortSettings
        //-----------------------------------
        private void UpdateSerialMgrPortSettings()
        {
            // A struct local filled field by field like the ComSelect one in the constructor; the
            // two must list the same six settings.
            SerialMgr.PortSettings portSettings;
            // Saved port name.
            portSettings.portName = Properties.Settings.Default.PortName;
            // Saved baud rate.
            portSettings.baudRate = Properties.Settings.Default.BaudRate;
            // Saved flow control.
            portSettings.flowOfControl = Properties.Settings.Default.FlowOfControl;
            // Saved parity.
            portSettings.parity = Properties.Settings.Default.Parity;
            // Saved stop bits.
            portSettings.stopBits = Properties.Settings.Default.StopBits;
            // Saved data bits.
            portSettings.dataBits = Properties.Settings.Default.DataBits;
            // Hands the saved settings to serialMgr for its next OpenPort.
            SharedAppObjs.serialMgr.SetPortSettings(portSettings);
        }

        //-----------------------------------
        // UserInputBasedOnPortStatus
        //-----------------------------------
        private void UserInputBasedOnPortStatus(bool portOpen)
        {
            // Ends up as the inverse of portOpen: items are enabled only while the port is closed.
            bool enable = false;

            // update with toggle 'portOpen' value
            if (portOpen == false)
            {
                // Closed port enables the items.
                enable = true;
            }
            // Changing the image file is blocked while the port is open.
            btnSelectFile.Enabled = enable;
            // Port settings change only while the port is closed.
            btnPortSettings.Enabled = enable;
            // Same rule for the menu copy of Port Settings.
            tsmiPortSettings.Enabled = enable;
            // The device family changes only while the port is closed.
            tsmiSelectDeviceFamily.Enabled = enable;
            // Invalidate Image opens and closes the port itself, so it is enabled only while the
            // port is closed.
            tsmiInvalidateImage.Enabled = enable;

            // if port closed then update image transfer buttons & disable cancel
            if (portOpen == false)
            {
                // Only on close are transfer visibility and Cancel reset; opening the port leaves
                // the transfer buttons as they are.
                UserInputBasedOnDeviceFamily();
                // Cancel is disabled whenever the port closes.
                btnCancel.Enabled = false;
            }
        }

        //-----------------------------------
        // UserInputBasedOnImageTransfer
        //-----------------------------------
        private void UserInputBasedOnImageTransfer(bool transferInProgress)
        {
            // Only Enabled changes here; a control hidden by UserInputBasedOnDeviceFamily stays
            // hidden.
            if (transferInProgress == true)
            {
                // Encrypt disabled during a transfer.
                btnEncryptImage.Enabled = false;
                // Load disabled during a transfer.
                btnLoadImage.Enabled = false;
                // The checkbox value is frozen during a transfer.
                cbNoResetVectorVerify.Enabled = false;
                // Cancel is usable only during a transfer.
                btnCancel.Enabled = true;
            }
            else
            {
                // Encrypt usable again.
                btnEncryptImage.Enabled = true;
                // Load usable again.
                btnLoadImage.Enabled = true;
                // Checkbox usable again.
                cbNoResetVectorVerify.Enabled = true;
                // Cancel disabled again.
                btnCancel.Enabled = false;
            }
        }

        //-----------------------------------
        // UserInputBasedOnDeviceFamily
        //-----------------------------------
        private void UserInputBasedOnDeviceFamily()
        {
            // BLE shows Encrypt and Invalidate Image and hides the checkbox; RF4CE shows
            // Invalidate Image only; any other family hides both, and for non-BLE families the
            // checkbox follows showNoResetVectorVerify from the config.
            if (SharedAppObjs.deviceFamily == DeviceFamilySelect.DeviceFamily.BLE)
            {
                // Hidden for BLE.
                cbNoResetVectorVerify.Visible = false;
                // Encrypt is offered only for BLE.
                btnEncryptImage.Visible = true;
                // Invalidate Image is offered for BLE.
                tsmiInvalidateImage.Visible = true;
            }
            else
            {
                // RF4CE keeps Invalidate Image.
                if (SharedAppObjs.deviceFamily == DeviceFamilySelect.DeviceFamily.RF4CE)
                {
                    // Shown for RF4CE.
                    tsmiInvalidateImage.Visible = true;
                }
                else
                {
                    // Hidden for every other family.
                    tsmiInvalidateImage.Visible = false;
                }
                // The config flag decides the checkbox for every non-BLE family.
                if (ConfigData.showNoResetVectorVerify == true)
                {
                    // Shown when the config flag is set.
                    cbNoResetVectorVerify.Visible = true;
                }
                else
                {
                    // Hidden when the config flag is clear.
                    cbNoResetVectorVerify.Visible = false;
                }
                // Encrypt is hidden for every non-BLE family.
                btnEncryptImage.Visible = false;
            }
        }

        //-----------------------------------
        // UpdatePortSettings
        //-----------------------------------
        private void UpdatePortSettings()
        {
            // An empty saved port name shows a prompt; otherwise the six settings are joined with
            // ", ", e.g. port name first and data bits last.
            if (Properties.Settings.Default.PortName == string.Empty)
            {
                // Prompt shown until a port is chosen.
                tbComPortInfo.Text = "Press The Port Settings Button";
            }
            else
            {
                // Six saved values joined with ", " in the same order as the settings dialog
                // fields.
                tbComPortInfo.Text = Properties.Settings.Default.PortName + ", " +
                                     Properties.Settings.Default.BaudRate + ", " +
                                     Properties.Settings.Default.FlowOfControl + ", " +
                                     Properties.Settings.Default.Parity + ", " +
                                     Properties.Settings.Default.StopBits + ", " +
                                     Properties.Settings.Default.DataBits;
            }
        }

        //-----------------------------------
        // OpenOperationsLog
        //-----------------------------------
        public bool OpenOperationsLog(string fullPathFileName)
        {
            // Stays true only when a log file was set up and logging started.
            bool result = true;

            // The outer catch covers the dialog; the inner one covers log setup.
            try
            {
                // Starts as OK so a supplied file name skips the dialog and goes straight to
                // setup.
                DialogResult dialogResult = DialogResult.OK;
                // Filled from the dialog or from the argument.
                string saveFileName = string.Empty;

                // check for file name in
                if ((fullPathFileName == null) || (fullPathFileName == string.Empty))
                {
                    // Used only when no file name was passed in.
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // RestoreDirectory puts the process working directory back after the dialog
                    // closes.
                    saveFileDialog.RestoreDirectory = true;
                    // No overwrite prompt, so an existing log file can be chosen without a
                    // warning.
                    saveFileDialog.OverwritePrompt = false;

                    // get starting directory from config data
                    if ((Properties.Settings.Default.LogFile_Directory != null) && (Properties.Settings.Default.LogFile_Directory.Length > 0))
                    {
                        // Starts in the last log directory.
                        saveFileDialog.InitialDirectory = Properties.Settings.Default.LogFile_Directory;
                    }
                    else
                    {
                        // With no saved directory, starts from the directory taken from the
                        // assembly's CodeBase.
                        saveFileDialog.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    }

                    // Dialog title.
                    saveFileDialog.Title = "Select Existing Or Enter New Log Filename And Location";
                    // Two filters: .log files and all files.
                    saveFileDialog.Filter = "log files (*.log)|*.log|All files (*.*)|*.*";
                    // FilterIndex is 1-based, so this picks the .log filter.
                    saveFileDialog.FilterIndex = 1;

                    // show dialog box
                    dialogResult = saveFileDialog.ShowDialog();

                    // set filename
                    saveFileName = saveFileDialog.FileName;
                }
                else
                {
                    // set filename
                    saveFileName = fullPathFileName;
                }

                // A cancelled dialog returns false, leaving the menu item unchecked.
                if (dialogResult == DialogResult.OK)
                {
                    // Log setup can throw; that is reported below.
                    try
                    {
                        // setup logging
                        if (SharedObjects.log.SetPathAndLogFileName(saveFileName) == true)
                        {
                            // Save File Settings
                            Properties.Settings.Default.LogFile_FileName = saveFileName;
                            // The log directory is kept as the starting point for the next dialog.
                            Properties.Settings.Default.LogFile_Directory = new FileInfo(saveFileName).DirectoryName;

                            //
                            // Start Logging
                            //
                            SharedObjects.log.SetFileLogging(true);
                            // The first log lines are the window caption and the device family,
                            // which tie the log to this program build and target.
                            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, this.Text);
                            // Device family as shown in the status strip.
                            string str = "Device Family = " + tsslDeviceFamily.Text;
                            // Written at Info level.
                            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, str);
                        }
                        else
                        {
                            // Error text for a log file that could not be set up.
                            string msg = "Cannot Open Or Create The File" + System.Environment.NewLine +
                                         "Filename = " + saveFileName + System.Environment.NewLine;
                            // Error dialog for that case.
                            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                            // Setup failed.
                            result = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Error text that includes the exception message.
                        string msg = "Cannot Create Or Open File" + System.Environment.NewLine +
                                     "Filename = " + saveFileName + System.Environment.NewLine +
                                     ex.Message + System.Environment.NewLine;
                        // Error dialog for the exception case.
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                        // Setup failed.
                        result = false;
                    }
                }
                else
                {
                    // Cancelled dialog.
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Error text for a failure in the dialog part.
                string msg = "Cannot Open Log File" + System.Environment.NewLine + ex.Message + System.Environment.NewLine;
                // Error dialog owned by this form.
                msgBox.UserMsgBox(this, MsgBox.MsgTypes.Error, msg, moduleName);
                // Setup failed.
                result = false;
            }

            // The menu handler checks the item only when this is true.
            return (result);
        }

        //-----------------------------------
        // GetDeviceFamily
        //-----------------------------------
        private bool GetDeviceFamily()
        {
            // false unless the user presses OK.
            bool result = false;
            // A new dialog is made on each call.
            DeviceFamilySelect deviceFamilySelect = new DeviceFamilySelect();
            // The dialog opens with the current saved family selected.
            deviceFamilySelect.SetDeviceFamily((DeviceFamilySelect.DeviceFamily)Properties.Settings.Default.DeviceFamily);
            // Modal with this form as owner.
            deviceFamilySelect.ShowDialog(this);
            // Cancel leaves the saved setting and the status label unchanged.
            if (deviceFamilySelect.DialogResult == DialogResult.OK)
            {
                // Stored as an int in settings; written to disk only by a later Settings.Save.
                Properties.Settings.Default.DeviceFamily = (int)deviceFamilySelect.GetDeviceFamily();
                // The status strip shows the enum name of the chosen family.
                tsslDeviceFamily.Text = deviceFamilySelect.GetDeviceFamily().ToString();
                // The caller applies the new family after this returns.
                result = true;
            }

            // true only after OK.
            return (result);
        }

        //-----------------------------------
        // SerialBootTool.Resize
        //-----------------------------------
        private void SerialBootTool_Resize(object sender, EventArgs e)
        {
            // Height is pinned while width stays free: dragging the window to 500 pixels tall
            // snaps it back to MinimumSize.Height, 362, and MinimumSize already stops it going
            // shorter.
            Size size = this.Size;
            // Only heights above the minimum are reset.
            if (size.Height > this.MinimumSize.Height)
            {
                // Keeps the current width.
                this.Size = new Size(this.Size.Width, this.MinimumSize.Height);
            }
        }
        //-----------------------------------
    }
}
