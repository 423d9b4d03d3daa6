/*
 * Main window of the OTA server. Its constructor sets up logging, the command-line options, the
 * XML config, every MtOtaMsgs callback and the serial I/O pipeline, in that order. Received bytes
 * pass from SerialMgr's read thread to two queued worker threads, one parsing frames and one
 * handing messages to MtOtaMsgs, which calls back here. Outgoing commands go through a transmit
 * queue to SerialMgr.WriteData. Dongle indications may arrive off the UI thread and are reposted
 * with BeginInvoke before they touch the tree or status bar. Image serving shares two locked
 * collections across threads: images handed out, keyed by file id, and the set of short addresses
 * with a download under way. Closing takes two passes, the first cancelled while a worker thread
 * stops the I/O.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using GaldaRo;
using static GaldaRo.MtCmds.Nlme.NetDiscConf;

namespace OtaServer
{
    // SysApp Indications To User
    public delegate void ReadAttrIndicationDelegate(MtCmds.OtaApp.ReadAttrInd.Rx readAttrIndRx);
    public delegate void DeviceIndicationDelegate(MtCmds.OtaApp.DeviceInd.Rx deviceIndRx);
    public delegate void JoinIndicationDelegate(MtCmds.OtaApp.JoinInd.Rx joinIndRx);
    public delegate void EndpointIndicationDelegate(MtCmds.OtaApp.EndpointInd.Rx endpointIndRx);
    public delegate void DongleIndicationDelegate(MtCmds.OtaApp.DongleInd.Rx dongleIndRx);
    public delegate void PanIndicationDelegate(PanInfo panInfo);
    public delegate void LeaveIndicationDelegate();
    // SysOta Indications To User
    public delegate bool DownloadAbortedDelegate(MtCmds.Ota.FileReadRsp.Tx fileReadRspTx);
    public delegate void ReadIndicationDelegate(MtCmds.Ota.FileReadRsp.Tx fileReadRspTx, byte len, UInt32 imageSize);
    public delegate void ClearAbortFlagDelegate(UInt16 shortAddr);
    public delegate void DownloadCompleteIndicationDelegate(MtCmds.Ota.StatusInd.Rx statusIndRx);
    public delegate void AbortDownloadDelegate(MtCmds.Ota.FileReadRsp.Tx fileReadRspTx);
    public delegate int GetDownloadCountDelegate();
    /// <summary>
    /// Adds at most reqLen bytes of the image from offset to the packet and returns how many; 0
    /// means there is no data there.
    /// </summary>
    public delegate byte GetImageBlockDelegate(OtaCommon.ZclOTA_FileID fileId, UInt32 offset, ref ArrayList packet, int dataIdx, byte reqLen);
    public delegate UInt32 GetImageSizeDelegate(OtaCommon.ZclOTA_FileID fileId);
    public delegate bool GetNextImageDelegate(MtCmds.Ota.NextImgReq.Rx nextImgReqRx, out OtaCommon.ZclOTA_FileID fileId, out bool moreToCome);

    /// <summary>
    /// The server's main window: the dongle's port, its requests (scan, join, leave, discover
    /// devices, read attributes, image notify, block request delay), a tree of the PANs, devices,
    /// endpoints and attribute values the dongle reported, and a status line. Given
    /// command-line options it runs one scripted update (CommandLineThread) and closes with its
    /// result as the exit code.
    /// </summary>
    public class OtaServer : Form
    {
        #region Declarations
        private const string moduleName = "OtaServer";
        // ZCL OTA upgrade cluster, whose attributes Read Attributes asks for
        private const UInt16 otaClusterId = 0x0019;
        public const string ConfigFileName = "OtaServerConfig.xml";

        // Command line options, given as "-pa 1A62" (CmdLineArgs matches them with or without the '-'),
        // each followed by its value except cmdArgNoVersionCheck
        public const string cmdArgPortName = "po";
        public const string cmdArgBaudRate = "br";
        public const string cmdArgFlowOfControl = "fc";
        public const string cmdArgParity = "py";
        public const string cmdArgStopBits = "sb";
        public const string cmdArgDataBits = "db";
        public const string cmdArgImageFile = "if";
        public const string cmdArgImageDirectory = "id";
        public const string cmdArgLogFile = "lf";
        public const string cmdArgPanId = "pa";
        public const string cmdArgChannel = "ch";
        public const string cmdArgDeviceId = "de";
        public const string cmdArgEndPoint = "ep";
        public const string cmdArgNoVersionCheck = "nv";

        /// <summary>
        /// Filled from the command line, then changed by the port settings dialog and the Image
        /// Notify file picker. It holds the current settings, not only the ones given at startup.
        /// </summary>
        public ConsoleArgs consoleArgs = new ConsoleArgs();
        public SharedAppObjs sharedAppObjs = new SharedAppObjs();

        private delegate bool OpenClose_SerialPortDelegate();
        private delegate TreeNode FindPanDelegate(UInt16 panId);

        private MtComParser mtComParser = new MtComParser();
        private DataUtils dataUtils = new DataUtils();
        private MsgBox msgBox = new MsgBox();
        private OtaCommon otaCommon = new OtaCommon();
        private OtaServerUtils otaServerUtils = new OtaServerUtils();
        private ComSelect comSelect = new ComSelect();
        private CommandLineThread commandLineThread;
        /// <summary>
        /// Set by CommandLineComplete and read by IoHandlerExitThread on another thread, so a run
        /// that has already finished is not asked to stop.
        /// </summary>
        private volatile bool commandLineDone = false;

        // Dongle state, as its last indications gave it
        private volatile ZDApp.DeviceState deviceState = ZDApp.DeviceState.InvalidState;
        /// <summary>
        /// Starts at 0xFFFE, the same value LeaveIndication sets when the dongle is on no PAN.
        /// </summary>
        private volatile UInt16 currentPanId = 0xFFFE;

        // Images handed out, by file id; nodes downloading (a file read from any other node is aborted)
        private Dictionary<OtaCommon.ZclOTA_FileID, byte[]> images = new Dictionary<OtaCommon.ZclOTA_FileID, byte[]>();
        private HashSet<UInt16> downloads = new HashSet<UInt16>();

        // The endpoint node the last Read Attributes asked; its device's values are added under it
        private TreeNode readAttrEndpoint;

        // Without -if or -id, every Image Notify asks for the image to offer
        private bool askForImage;

        private TextBox tbComPortInfo;
        private Button btnPortSettings;
        private Button btnOpenClose;
        protected FlowLayoutPanel flpControls;
        protected TreeView tvPans;
        private ToolStripStatusLabel tsslOperationStatus;
        private ToolStripStatusLabel tsslPortStatus;

        private static string openPortStr = "Open";
        private static string closePortStr = "Close";
        private static string openPortStatusStr = "Port Open";
        private static string closedPortStatusStr = "Port Closed";
        #endregion

        //============================================================================
        // Initialization
        //============================================================================
        public OtaServer(CmdLineArgs cmdLineArgs)
        {
            InitializeComponent();
            Text = SharedAppObjs.ProgramNameStr;

            // Pointer To this Form
            SharedObjects.mainWin = this;
            SharedObjects.programName = SharedAppObjs.ProgramNameStr;

            // Init Logging
            sharedAppObjs.InitLogging();

            bool runCommandLine = GetConsoleArgs(cmdLineArgs);
            // Decided once from the command line. A file picked later in Image Notify does not
            // clear it, so every later Image Notify asks again, starting from the last pick.
            askForImage = (consoleArgs.imageFullPathFilename == String.Empty) && (consoleArgs.imageFullPathDirectory == String.Empty);
            if (consoleArgs.logFullPathFilename != String.Empty)
            {
                // File logging is turned on only when the log file opens. Otherwise it is turned
                // off, an error is shown, and startup continues.
                bool logOpen = SharedObjects.log.SetPathAndLogFileName(consoleArgs.logFullPathFilename);
                SharedObjects.log.SetFileLogging(logOpen);
                if (!logOpen)
                {
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, "Cannot Open The Log File" + Environment.NewLine +
                                      consoleArgs.logFullPathFilename + Environment.NewLine, moduleName);
                }
            }

            // Load XML Config Data Into ConfigData
            XmlDataReader xmlData = new XmlDataReader();
            // The config is looked up beside the program's own assembly, not in the working
            // directory. On failure the constructor returns here, so no MtOtaMsgs callbacks, I/O
            // handler, port settings or command-line run are set up.
            if (xmlData.Read(Path.Combine(Path.GetDirectoryName(typeof(OtaServer).Assembly.Location), ConfigFileName)) == false)
            {
                string msg = "OtaServer Cannot Read Config Data File" + Environment.NewLine +
                             "The Program Cannot Continue To Run" + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Fatal, msg, moduleName);
                return;
            }

            // Attach The MtOtaMsgs Callbacks
            MtOtaMsgs mtOtaMsgs = SharedAppObjs.mtOtaMsgs;
            // Each assignment replaces any handler already on the shared MtOtaMsgs.
            // BlockRequestDelay later does the same for the NV read and write callbacks only.
            mtOtaMsgs.ReadAttrIndicationCallback = ReadAttrIndication;
            mtOtaMsgs.DeviceIndicationCallback = DeviceIndication;
            mtOtaMsgs.JoinIndicationCallback = JoinIndication;
            mtOtaMsgs.EndpointIndicationCallback = EndpointIndication;
            mtOtaMsgs.DongleIndicationCallback = DongleIndication;
            mtOtaMsgs.PanIndicationCallback = PanIndication;
            mtOtaMsgs.LeaveIndicationCallback = LeaveIndication;
            mtOtaMsgs.DownloadAbortedCallback = DownloadAborted;
            mtOtaMsgs.ReadIndicationCallback = ReadIndication;
            mtOtaMsgs.ClearAbortFlagCallback = ClearAbortFlag;
            mtOtaMsgs.DownloadCompleteIndicationCallback = DownloadCompleteIndication;
            mtOtaMsgs.AbortDownloadCallback = AbortDownload;
            mtOtaMsgs.GetDownloadCountCallback = GetDownloadCount;
            mtOtaMsgs.GetImageBlockCallback = GetImageBlock;
            mtOtaMsgs.GetImageSizeCallback = GetImageSize;
            mtOtaMsgs.GetNextImageCallback = GetNextImage;
            // GuiStatusMsg reposts itself to the UI thread, so MtOtaMsgs may call it from any
            // thread.
            mtOtaMsgs.GuiStatusMsgCallback = GuiStatusMsg;

            // Init The IoHandler
            InitIoHandler();

            // Init Port Settings and ComSelect
            comSelect.SetPortSettings(consoleArgs.portSettings);
            // Pushes the command-line port settings into SerialMgr, so the first Open uses them
            // without the dialog.
            UpdatePortSettings();

            if (runCommandLine)
            {
                commandLineThread = new CommandLineThread();
                commandLineThread.CommandLineCompleteCallback = CommandLineComplete;
                // Started once the window exists, since the run opens the port through it
                Shown += delegate { commandLineThread.Start(this); };
            }
        }

        private void InitializeComponent()
        {
            tbComPortInfo = new TextBox();
            tbComPortInfo.ReadOnly = true;
            tbComPortInfo.Width = 300;
            btnPortSettings = new Button();
            btnPortSettings.Text = "Port Settings";
            btnPortSettings.AutoSize = true;
            btnPortSettings.Click += new EventHandler(btnPortSettings_Click);
            btnOpenClose = new Button();
            btnOpenClose.Text = openPortStr;
            btnOpenClose.Click += new EventHandler(btnOpenClose_Click);
            flpControls = new FlowLayoutPanel();
            flpControls.Dock = DockStyle.Top;
            flpControls.AutoSize = true;
            flpControls.Controls.AddRange(new Control[] { tbComPortInfo, btnPortSettings, btnOpenClose });
            flpControls.SetFlowBreak(btnOpenClose, true);
            AddButton("Scan", btnScan_Click);
            AddButton("Join", btnJoin_Click);
            AddButton("Leave", btnLeave_Click);
            AddButton("Discover", btnDiscover_Click);
            AddButton("Read Attributes", btnReadAttributes_Click);
            AddButton("Image Notify", btnImageNotify_Click);
            AddButton("Block Request Delay", btnBlockRequestDelay_Click);

            tvPans = new TreeView();
            tvPans.Dock = DockStyle.Fill;
            // The requests use the selected node, which stays marked while a button has the focus
            tvPans.HideSelection = false;

            tsslOperationStatus = new ToolStripStatusLabel("Ready");
            tsslOperationStatus.Spring = true;
            tsslOperationStatus.TextAlign = ContentAlignment.MiddleLeft;
            tsslPortStatus = new ToolStripStatusLabel(closedPortStatusStr);
            StatusStrip ssStatus = new StatusStrip();
            ssStatus.Items.AddRange(new ToolStripItem[] { tsslOperationStatus, tsslPortStatus });

            Controls.AddRange(new Control[] { tvPans, flpControls, ssStatus });
            ClientSize = new Size(640, 420);
            FormClosing += new FormClosingEventHandler(OtaServer_FormClosing);
        }

        /// <summary>
        /// Buttons join flpControls after the flow break set on btnOpenClose, so they form a second
        /// row in the order they are added.
        /// </summary>
        private void AddButton(string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            flpControls.Controls.Add(button);
        }

        /// <summary>
        /// Fills consoleArgs from the command line; returns true when any option was given, which
        /// makes this a command-line run.
        /// </summary>
        private bool GetConsoleArgs(CmdLineArgs cmdLineArgs)
        {
            bool found = false;
            // Defaults are reset on each call (115200 baud, 8 data bits, no parity, one stop bit,
            // no handshake, no port name); each option then overrides only its own field.
            consoleArgs.portSettings.portName = String.Empty;
            consoleArgs.portSettings.baudRate = 115200;
            consoleArgs.portSettings.flowOfControl = Handshake.None;
            consoleArgs.portSettings.parity = Parity.None;
            consoleArgs.portSettings.stopBits = StopBits.One;
            consoleArgs.portSettings.dataBits = 8;

            string[] cmdArgs = { cmdArgPortName, cmdArgBaudRate, cmdArgFlowOfControl, cmdArgParity, cmdArgStopBits, cmdArgDataBits,
                                 cmdArgImageFile, cmdArgImageDirectory, cmdArgLogFile, cmdArgPanId, cmdArgChannel, cmdArgDeviceId, cmdArgEndPoint };
            foreach (string cmdArg in cmdArgs)
            {
                string value = cmdLineArgs.GetArgValue(cmdArg);
                if (value == null)
                {
                    continue;
                }
                // found is set before parsing, so an option whose value fails to parse still makes
                // this a command-line run.
                found = true;
                try
                {
                    switch (cmdArg)
                    {
                        case cmdArgPortName: consoleArgs.portSettings.portName = value; break;
                        case cmdArgBaudRate: consoleArgs.portSettings.baudRate = Int32.Parse(value); break;
                        // Enum.Parse ignores case, so "none", "even" or "one" match. It also
                        // accepts the enum's number, so "1" for stop bits gives StopBits.One.
                        case cmdArgFlowOfControl: consoleArgs.portSettings.flowOfControl = (Handshake)Enum.Parse(typeof(Handshake), value, true); break;
                        case cmdArgParity: consoleArgs.portSettings.parity = (Parity)Enum.Parse(typeof(Parity), value, true); break;
                        case cmdArgStopBits: consoleArgs.portSettings.stopBits = (StopBits)Enum.Parse(typeof(StopBits), value, true); break;
                        case cmdArgDataBits: consoleArgs.portSettings.dataBits = Int32.Parse(value); break;
                        // Path.GetFullPath resolves a relative path against the current directory
                        // at startup.
                        case cmdArgImageFile: consoleArgs.imageFullPathFilename = Path.GetFullPath(value); break;
                        case cmdArgImageDirectory: consoleArgs.imageFullPathDirectory = Path.GetFullPath(value); break;
                        case cmdArgLogFile: consoleArgs.logFullPathFilename = Path.GetFullPath(value); break;
                        // PAN, device and endpoint are hex (0x optional), the channel decimal
                        case cmdArgPanId: consoleArgs.panId = Convert.ToUInt16(value, 16); break;
                        case cmdArgChannel: consoleArgs.channelNum = Int32.Parse(value); break;
                        case cmdArgDeviceId: consoleArgs.deviceId = Convert.ToUInt16(value, 16); break;
                        // Convert with base 16 accepts an optional "0x". "0A" gives 10, while
                        // "100" overflows a byte and is reported.
                        case cmdArgEndPoint: consoleArgs.endPoint = Convert.ToByte(value, 16); break;
                    }
                }
                catch (Exception ex)
                {
                    // A bad value keeps the setting it had before, shows a message, and parsing
                    // goes on with the next option.
                    string msg = "Bad Command Line Value" + Environment.NewLine +
                                 cmdArg + " " + value + Environment.NewLine + ex.Message + Environment.NewLine;
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                }
            }
            // nv takes no value, so FindArg checks only that it is present; it is not part of the
            // value loop.
            if (cmdLineArgs.FindArg(cmdArgNoVersionCheck))
            {
                consoleArgs.noVersionCheck = true;
                found = true;
            }

            return found;
        }

        //============================================================================
        // I/O Handling
        //============================================================================
        public void InitIoHandler()
        {
            // Port -> rxParser thread -> mtComParser -> rxData thread -> mtOtaMsgs
            SharedAppObjs.serialMgr.DataReceivedCallback = new SerialMgr.DataReceivedDelegate(DataReceived);
            // PortStatusChangeCallback runs on whichever thread opens or closes the port,
            // including the read thread after a read fault.
            SharedAppObjs.serialMgr.PortStatusChangeCallback = new SerialMgr.PortStatusChangeDelegate(PortStatusChange);
            mtComParser.DataParserCallback = new MtComParser.DataParserDelegate(DataParser);
            SharedAppObjs.ioThreadMgr.rxParser.RxParserCallback = new RxParserThread.RxParserDelegate(RxParser);
            SharedAppObjs.ioThreadMgr.rxData.RxDataCallback = new RxDataThread.RxDataDelegate(RxData);

            // mtCmdUtils -> txData thread -> port
            SharedAppObjs.ioThreadMgr.txData.TxDataCallback = new TxDataThread.TxDataDelegate(TxData);
            SharedAppObjs.mtCmdUtils.TxDataQueueCallback = new MtCmdUtils.TxDataQueueDelegate(TxDataQueue);

            SharedAppObjs.ioThreadMgr.Init();
        }

        public void DataReceived(byte[] data)
        {
            // Runs on SerialMgr's read thread and only queues the chunk; parsing happens on the
            // rxParser thread.
            RxParserThread.RxParserData rxParserData = new RxParserThread.RxParserData();
            rxParserData.data = data;
            SharedAppObjs.ioThreadMgr.rxParser.dataQ.AddQTail(rxParserData);
        }

        public void PortStatusChange(bool portOpen)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new SerialMgr.PortStatusChangeDelegate(PortStatusChange), portOpen);
                return;
            }

            // The Port Settings button stays disabled while the port is open, because SerialMgr
            // applies new settings only on the next OpenPort.
            tsslPortStatus.Text = portOpen ? openPortStatusStr : closedPortStatusStr;
            btnOpenClose.Text = portOpen ? closePortStr : openPortStr;
            btnPortSettings.Enabled = !portOpen;
            if (!portOpen)
            {
                // On every close, queued received and outgoing data is dropped, whoever closed the
                // port.
                SharedAppObjs.ioThreadMgr.ClearQueues();
            }
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, "Serial Status = " + tsslPortStatus.Text);
        }

        public void RxParser(RxParserThread.RxParserData rxParserData)
        {
            if (ConfigData.logRxBytes)
            {
                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Rx Bytes" + Environment.NewLine + dataUtils.GetStringFromBytes(rxParserData.data, " ", false));
            }
            // mtComParser's DataParserCallback is DataParser below, which queues each message it
            // reports for the rxData thread.
            mtComParser.DataParser(rxParserData.data);
        }

        public void DataParser(MtComParser.ComParserData comParserData)
        {
            RxDataThread.RxData rxData = new RxDataThread.RxData();
            rxData.data = comParserData.data;
            rxData.tag = comParserData.tag;
            SharedAppObjs.ioThreadMgr.rxData.dataQ.AddQTail(rxData);
        }

        public void RxData(RxDataThread.RxData rxData)
        {
            // tag carries the MtMsg that mtComParser attached; MtOtaMsgs decodes it and calls the
            // indication callbacks set in the constructor.
            MtMsg mtMsg = (MtMsg)rxData.tag;
            if (ConfigData.logRxPackets)
            {
                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Rx Packet" + Environment.NewLine + dataUtils.GetStringFromBytes(rxData.data, " ", false));
            }
            SharedAppObjs.mtOtaMsgs.ProcessResponse(mtMsg);
        }

        public bool TxDataQueue(TxDataThread.TxData txData)
        {
            // Returns AddQTail's result, which is always true, so queuing never fails.
            return SharedAppObjs.ioThreadMgr.txData.dataQ.AddQTail(txData);
        }

        public bool TxData(TxDataThread.TxData txData)
        {
            string errMsg = null;

            // Runs on the txData thread. The result is logged either way, and errMsg is set only
            // on failure, so the message box appears only then.
            bool result = SharedAppObjs.serialMgr.WriteData(txData.data, out errMsg);
            if (ConfigData.logTxBytes)
            {
                SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Tx Bytes" + Environment.NewLine + dataUtils.GetStringFromBytes(txData.data, " ", false));
            }
            sharedAppObjs.LogResultRxTx(result, moduleName, "Tx - " + txData.cmdName);
            if (errMsg != null)
            {
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);
            }
            // Gives the dongle time between writes
            if (ConfigData.writeSleepDelay > 0)
            {
                // The sleep holds the txData thread, so the next queued command goes out at least
                // writeSleepDelay ms after this one.
                Thread.Sleep(ConfigData.writeSleepDelay);
            }

            return result;
        }

        //============================================================================
        // Closing
        //============================================================================
        private void OtaServer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The first close stops the command line run and the I/O threads on a thread of its
            // own, which closes the form again when done
            if (SharedObjects.programExit == false)
            {
                // programExit is set before the cancel, so the second Close, posted by
                // IoHandlerExitThread, passes through this handler without being cancelled.
                SharedObjects.programExit = true;
                Thread exitThread = new Thread(IoHandlerExitThread);
                exitThread.Name = "IoHandlerExit";
                exitThread.Start();
                // Cancelling keeps the window open, and its message loop running, while the exit
                // thread does its work.
                e.Cancel = true;
            }
        }

        private void IoHandlerExitThread()
        {
            if ((commandLineThread != null) && !commandLineDone)
            {
                // Stops a command-line run only if it has not already reported completion.
                commandLineThread.ExitCommandLineThread();
            }
            // Steps run in this order: queues emptied, I/O threads paused and waited for, port
            // closed, threads ended, then logging closed.
            SharedAppObjs.ioThreadMgr.ClearQueues();
            SharedAppObjs.ioThreadMgr.PauseThreads();
            SharedAppObjs.ioThreadMgr.WaitForPause();
            SharedAppObjs.serialMgr.ClosePort();
            SharedAppObjs.ioThreadMgr.ExitThreads();
            SharedObjects.log.SetFileLogging(false);
            SharedObjects.log.Close();
            // This runs on a worker thread, so Close is posted to the UI thread. By then
            // programExit is true, and the form really closes.
            BeginInvoke(new MethodInvoker(Close));
        }

        private void CommandLineComplete(bool success)
        {
            commandLineDone = true;
            // The exit code is 0 on success and 1 on failure. The posted Close then goes through
            // the same two-pass shutdown, which skips stopping the finished run.
            Environment.ExitCode = success ? 0 : 1;
            SharedObjects.log.Write(Logging.MsgType.Info, moduleName, "Command Line Update " + (success ? "Succeeded" : "Failed"));
            BeginInvoke(new MethodInvoker(Close));
        }

        //============================================================================
        // Port Settings
        //============================================================================
        private void btnPortSettings_Click(object sender, EventArgs e)
        {
            if (comSelect.ShowDialog(this) == DialogResult.OK)
            {
                // Cancel changes nothing. On OK the dialog's settings replace
                // consoleArgs.portSettings, then go to SerialMgr for the next open.
                consoleArgs.portSettings = comSelect.GetPortSettings();
                UpdatePortSettings();
            }
        }

        private void btnOpenClose_Click(object sender, EventArgs e)
        {
            OpenClose_SerialPort();
        }

        private void UpdatePortSettings()
        {
            // SerialMgr.PortSettings is a struct local, so every field must be assigned before it
            // can be passed on.
            SerialMgr.PortSettings portSettings;
            portSettings.portName = consoleArgs.portSettings.portName;
            portSettings.baudRate = consoleArgs.portSettings.baudRate;
            portSettings.flowOfControl = consoleArgs.portSettings.flowOfControl;
            portSettings.parity = consoleArgs.portSettings.parity;
            portSettings.stopBits = consoleArgs.portSettings.stopBits;
            portSettings.dataBits = consoleArgs.portSettings.dataBits;
            SharedAppObjs.serialMgr.SetPortSettings(portSettings);

            if (portSettings.portName == String.Empty)
            {
                // An empty port name shows a prompt instead of the settings line.
                tbComPortInfo.Text = "Press The Port Settings Button";
            }
            else
            {
                tbComPortInfo.Text = portSettings.portName + ", " + portSettings.baudRate + ", " + portSettings.flowOfControl + ", " +
                                     portSettings.parity + ", " + portSettings.stopBits + ", " + portSettings.dataBits;
            }
        }

        /// <summary>
        /// Opens the port when it is closed and closes it when it is open; from another thread it
        /// runs on the window's thread and returns its result.
        /// </summary>
        public bool OpenClose_SerialPort()
        {
            bool result = true;

            if (InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the call, so a caller on another
                // thread, such as the command-line run, gets the real result.
                return (bool)Invoke(new OpenClose_SerialPortDelegate(OpenClose_SerialPort));
            }

            if (!SharedAppObjs.serialMgr.IsPortOpen())
            {
                result = SharedAppObjs.serialMgr.OpenPort();
                if (result == false)
                {
                    // SerialMgr has already logged the exception; this adds a user message, naming
                    // the port as "Unknown" when none is set.
                    string portName = consoleArgs.portSettings.portName == String.Empty ? "Unknown" : consoleArgs.portSettings.portName;
                    string msg = "Failed Connecting To " + portName + Environment.NewLine +
                                 "Check Port Settings" + Environment.NewLine;
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                }
            }
            else
            {
                result = SharedAppObjs.serialMgr.ClosePort();
                // PortStatusChange, called from inside ClosePort on this thread, has already
                // emptied the queues once.
                SharedAppObjs.ioThreadMgr.ClearQueues();
                if (result == false)
                {
                    string msg = "Port Close Failed " + consoleArgs.portSettings.portName + Environment.NewLine;
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                }
            }

            return result;
        }

        //============================================================================
        // Requests To The Dongle
        //============================================================================
        private void btnScan_Click(object sender, EventArgs e)
        {
            otaServerUtils.ScanForPans();
        }

        private void btnJoin_Click(object sender, EventArgs e)
        {
            // SelectedNode climbs to level 0, so any node under a PAN selects that PAN.
            TreeNode panNode = SelectedNode(0, "Pan");
            if (panNode != null)
            {
                MtCmds.OtaApp.JoinReq.Tx joinReqTx = new MtCmds.OtaApp.JoinReq.Tx();
                joinReqTx.panId = ((PanInfo)panNode.Tag).panId;
                // A PAN node made by PanNode rather than by a scan carries a PanInfo with only
                // panId set, so its channel is the field's default value.
                joinReqTx.channel = ((PanInfo)panNode.Tag).logicalChannel;
                SharedAppObjs.mtOtaMsgs.MtSendJoin(joinReqTx);
            }
        }

        private void btnLeave_Click(object sender, EventArgs e)
        {
            SharedAppObjs.mtOtaMsgs.MtSendLeave();
        }

        private void btnDiscover_Click(object sender, EventArgs e)
        {
            SharedAppObjs.mtOtaMsgs.MtDeviceDiscoveryRequest();
        }

        /// <summary>
        /// Asks the selected endpoint for every OTA attribute, OtaCommon.OTA_APP_MAX_ATTRIBUTES ids a
        /// request.
        /// </summary>
        private void btnReadAttributes_Click(object sender, EventArgs e)
        {
            TreeNode endpointNode = SelectedNode(2, "Endpoint");
            if (endpointNode != null)
            {
                // Remembered so ReadAttrIndication can file replies under this node. A later Read
                // Attributes on another endpoint redirects them.
                readAttrEndpoint = endpointNode;
                MtCmds.OtaApp.EndpointInd.Rx endpoint = (MtCmds.OtaApp.EndpointInd.Rx)endpointNode.Tag;
                // Ids are requested in blocks of OTA_APP_MAX_ATTRIBUTES. For example, with 10 ids
                // in the range and a maximum of 4, three requests carry 4, 4 and 2 ids.
                for (UInt16 attrId = ZclOta.ATTRID_UPGRADE_SERVER_ID; attrId <= ZclOta.ATTRID_IMAGE_STAMP; attrId += OtaCommon.OTA_APP_MAX_ATTRIBUTES)
                {
                    MtCmds.OtaApp.ReadAttributeReq.Tx readAttributeReqTx = new MtCmds.OtaApp.ReadAttributeReq.Tx();
                    readAttributeReqTx.dstAddr = endpoint.addr;
                    readAttributeReqTx.endpoint = endpoint.endPoint;
                    readAttributeReqTx.cluster = otaClusterId;
                    // The last block is cut to the ids left up to ATTRID_IMAGE_STAMP inclusive:
                    // with ids 8 and 9 left, 9 + 1 - 8 = 2.
                    readAttributeReqTx.numAttr = (byte)Math.Min(OtaCommon.OTA_APP_MAX_ATTRIBUTES, ZclOta.ATTRID_IMAGE_STAMP + 1 - attrId);
                    readAttributeReqTx.attrId = new UInt16[readAttributeReqTx.numAttr];
                    for (int i = 0; i < readAttributeReqTx.numAttr; i++)
                    {
                        readAttributeReqTx.attrId[i] = (UInt16)(attrId + i);
                    }
                    SharedAppObjs.mtOtaMsgs.MtSendReadAttribute(readAttributeReqTx);
                }
            }
        }

        /// <summary>
        /// Notifies the selected device (at the selected endpoint, else at every endpoint) as the
        /// command line run does. With no image from the command line, the image to offer is asked
        /// for first.
        /// </summary>
        private void btnImageNotify_Click(object sender, EventArgs e)
        {
            TreeNode deviceNode = SelectedNode(1, "Device");
            if (deviceNode == null)
            {
                return;
            }
            if (askForImage)
            {
                OpenFileDialog ofdImage = new OpenFileDialog();
                ofdImage.Title = "Image To Offer";
                ofdImage.FileName = consoleArgs.imageFullPathFilename;
                ofdImage.Filter = "ZigBee Images (*.zigbee)|*.zigbee|All Files (*.*)|*.*";
                if (ofdImage.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Both the file and its directory are kept, so GetNextImage can use the file when
                // useSingleImageFile is set and search the directory otherwise.
                consoleArgs.imageFullPathFilename = ofdImage.FileName;
                consoleArgs.imageFullPathDirectory = Path.GetDirectoryName(ofdImage.FileName);
            }

            MtCmds.OtaApp.ImageNotifyReq.Tx imageNotifyTx = new MtCmds.OtaApp.ImageNotifyReq.Tx();
            imageNotifyTx.dstAddr = ((MtCmds.OtaApp.DeviceInd.Rx)deviceNode.Tag).addr;
            // At level 2 or deeper (an endpoint or one of its attribute nodes) the endpoint's
            // number is sent. A device node sends 0xFF.
            imageNotifyTx.endpoint = (tvPans.SelectedNode.Level >= 2) ? ((MtCmds.OtaApp.EndpointInd.Rx)SelectedNode(2, "Endpoint").Tag).endPoint : (byte)0xFF;
            imageNotifyTx.payloadType = 0;
            imageNotifyTx.jitter = 100;
            imageNotifyTx.manufacturer = 0;
            imageNotifyTx.imageType = 0;
            imageNotifyTx.version = 0;
            SharedAppObjs.mtOtaMsgs.MtSendImageNotify(imageNotifyTx);
        }

        private void btnBlockRequestDelay_Click(object sender, EventArgs e)
        {
            // using disposes the dialog once ShowDialog returns; its FormClosed handler has
            // already detached the NV callbacks.
            using (BlockRequestDelay blockRequestDelay = new BlockRequestDelay())
            {
                blockRequestDelay.ShowDialog(this);
            }
        }

        /// <summary>
        /// The selected tree node, or its parent at the given level (0 PAN, 1 device, 2 endpoint);
        /// null, after a message, when nothing that deep is selected.
        /// </summary>
        private TreeNode SelectedNode(int level, string what)
        {
            TreeNode node = tvPans.SelectedNode;
            // Climbs until the wanted level: an attribute node at level 3 yields its endpoint for
            // level 2. A node shallower than the level, such as a PAN when a device is wanted,
            // stays as it is and fails the level check.
            while ((node != null) && (node.Level > level))
            {
                node = node.Parent;
            }
            if ((node == null) || (node.Level != level))
            {
                msgBox.UserMsgBox(this, MsgBox.MsgTypes.Warning, "Select A " + what + Environment.NewLine, moduleName);
                return null;
            }
            return node;
        }

        //============================================================================
        // Dongle And Network State
        //============================================================================
        public ZDApp.DeviceState GetDeviceState()
        {
            return deviceState;
        }

        public UInt16 GetCurrentPanId()
        {
            return currentPanId;
        }

        public bool PanExists(UInt16 panId)
        {
            return FindPan(panId) != null;
        }

        /// <summary>
        /// The tree node of a PAN the scans reported (its Tag is the PanInfo), or null.
        /// </summary>
        public TreeNode FindPan(UInt16 panId)
        {
            if (InvokeRequired)
            {
                // TreeView may only be touched on the UI thread, so other threads, for example
                // through PanExists, block here until the search has run there.
                return (TreeNode)Invoke(new FindPanDelegate(FindPan), panId);
            }

            foreach (TreeNode node in tvPans.Nodes)
            {
                // Every top-level node gets a PanInfo Tag in the same call that adds it, in
                // PanIndication or PanNode, so the cast holds.
                if (((PanInfo)node.Tag).panId == panId)
                {
                    return node;
                }
            }
            return null;
        }

        private void DongleIndication(MtCmds.OtaApp.DongleInd.Rx dongleIndRx)
        {
            // Sets only volatile fields and calls GuiStatusMsg, which reposts itself, so no Invoke
            // is needed here.
            deviceState = (ZDApp.DeviceState)dongleIndRx.devState;
            currentPanId = dongleIndRx.panId;
            sharedAppObjs.SetDeviceType((SharedAppObjs.DeviceType)dongleIndRx.logicalType);
            GuiStatusMsg("Dongle " + otaServerUtils.GetDeviceType((SharedAppObjs.DeviceType)dongleIndRx.logicalType) + " - " +
                         otaServerUtils.GetPanId(dongleIndRx.panId) + " - " + otaServerUtils.GetShortDeviceState(deviceState));
        }

        private void JoinIndication(MtCmds.OtaApp.JoinInd.Rx joinIndRx)
        {
            currentPanId = joinIndRx.pan;
            GuiStatusMsg("Joined " + otaServerUtils.GetPanId(joinIndRx.pan));
        }

        /// <summary>
        /// The dongle was reset: it is on no PAN and its state is unknown until it reports again.
        /// </summary>
        private void LeaveIndication()
        {
            // Other threads read these through GetCurrentPanId and GetDeviceState; the tree is
            // kept.
            currentPanId = 0xFFFE;
            deviceState = ZDApp.DeviceState.InvalidState;
            GuiStatusMsg("Dongle Reset");
        }

        private void PanIndication(PanInfo panInfo)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new PanIndicationDelegate(PanIndication), panInfo);
                return;
            }

            // A PAN reported again by a later scan updates its existing node instead of adding
            // another.
            TreeNode node = FindPan(panInfo.panId);
            if (node == null)
            {
                node = tvPans.Nodes.Add(String.Empty);
            }
            node.Text = otaServerUtils.GetPanId(panInfo.panId) + " - Channel " + panInfo.logicalChannel;
            // The PanInfo here replaces the partial one PanNode may have stored.
            node.Tag = panInfo;
        }

        /// <summary>
        /// The PAN's node, added when the scans did not report it.
        /// </summary>
        private TreeNode PanNode(UInt16 panId)
        {
            TreeNode node = FindPan(panId);
            if (node == null)
            {
                node = tvPans.Nodes.Add(otaServerUtils.GetPanId(panId));
                // Made when a device report names a PAN no scan has shown; only panId is set until
                // PanIndication replaces the Tag.
                node.Tag = new PanInfo() { panId = panId };
            }
            return node;
        }

        /// <summary>
        /// The child named key, added when missing, with the text and tag given.
        /// </summary>
        private TreeNode ChildNode(TreeNode parent, string key, string text, object tag)
        {
            // Nodes[key] looks up by Name, which Add(key, text) sets. The key stays fixed while
            // the text may change, so an attribute node first shown as a status is updated in
            // place when a value arrives.
            TreeNode node = parent.Nodes[key] ?? parent.Nodes.Add(key, text);
            node.Text = text;
            node.Tag = tag;
            // Within an update the tree is redrawn once, rather than scrolled below the parent
            tvPans.BeginUpdate();
            parent.Expand();
            tvPans.EndUpdate();
            return node;
        }

        private TreeNode DeviceNode(UInt16 panId, UInt16 addr)
        {
            string nodeId = otaServerUtils.GetNodeId(addr);
            // Each call replaces the device node's Tag with a new record holding only pan and
            // addr, even when the indication carried more.
            return ChildNode(PanNode(panId), nodeId, nodeId, new MtCmds.OtaApp.DeviceInd.Rx() { pan = panId, addr = addr });
        }

        private void DeviceIndication(MtCmds.OtaApp.DeviceInd.Rx deviceIndRx)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DeviceIndicationDelegate(DeviceIndication), deviceIndRx);
                return;
            }

            DeviceNode(deviceIndRx.pan, deviceIndRx.addr);
            GuiStatusMsg("Device " + otaServerUtils.GetNodeId(deviceIndRx.addr) + " - " + otaServerUtils.GetPanId(deviceIndRx.pan));
        }

        private void EndpointIndication(MtCmds.OtaApp.EndpointInd.Rx endpointIndRx)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EndpointIndicationDelegate(EndpointIndication), endpointIndRx);
                return;
            }

            string endpoint = "Endpoint 0x" + endpointIndRx.endPoint.ToString("X2");
            // The endpoint node keeps the whole indication as its Tag; Read Attributes and Image
            // Notify read addr and endPoint from it.
            ChildNode(DeviceNode(endpointIndRx.pan, endpointIndRx.addr), endpoint, endpoint, endpointIndRx);
            GuiStatusMsg("Endpoint 0x" + endpointIndRx.endPoint.ToString("X2") + " - " + otaServerUtils.GetNodeId(endpointIndRx.addr));
        }

        /// <summary>
        /// Shows the value (a number, little endian, up to 8 bytes) or the status of an attribute,
        /// under the endpoint last asked when it is the sender's.
        /// </summary>
        private void ReadAttrIndication(MtCmds.OtaApp.ReadAttrInd.Rx readAttrIndRx)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ReadAttrIndicationDelegate(ReadAttrIndication), readAttrIndRx);
                return;
            }

            string name = otaServerUtils.GetOtaAttrName(readAttrIndRx.attrId);
            string text = name + " - " + otaServerUtils.GetZclStatusMsg(readAttrIndRx.status);
            if ((readAttrIndRx.status == Zcl.ZCL_STATUS_SUCCESS) && (readAttrIndRx.data.Length <= 8))
            {
                UInt64 value = 0;
                for (int i = readAttrIndRx.data.Length - 1; i >= 0; i--)
                {
                    // Bytes are read from the last one back, so data { 0x34, 0x12 } becomes 0x12,
                    // then 0x1234, shown as "0x1234" with 2 hex digits per byte. Empty data shows
                    // "0x0". Success values longer than 8 bytes are shown as separate hex bytes
                    // instead.
                    value = (value << 8) | readAttrIndRx.data[i];
                }
                text = name + " = 0x" + value.ToString("X" + (readAttrIndRx.data.Length * 2));
            }
            else if (readAttrIndRx.status == Zcl.ZCL_STATUS_SUCCESS)
            {
                text = name + " = " + dataUtils.GetStringFromBytes(readAttrIndRx.data, " ", false);
            }
            // Only the device address is compared, so a reply from another endpoint of the same
            // device is also filed under this node.
            if ((readAttrEndpoint != null) && (((MtCmds.OtaApp.EndpointInd.Rx)readAttrEndpoint.Tag).addr == readAttrIndRx.srcAddr))
            {
                ChildNode(readAttrEndpoint, name, text, readAttrIndRx);
            }
            GuiStatusMsg(otaServerUtils.GetNodeId(readAttrIndRx.srcAddr) + " - " + text);
        }

        public void GuiStatusMsg(string statusMsg)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new GuiStatusMsgDelegate(GuiStatusMsg), statusMsg);
                return;
            }

            // Called from other threads, the label changes only after the posted call runs, after
            // GuiStatusMsg has already returned.
            tsslOperationStatus.Text = statusMsg;
        }

        //============================================================================
        // Images And Downloads
        //============================================================================
        public int GetDownloadCount()
        {
            lock (downloads)
            {
                // Number of nodes between a successful next image response and their completion or
                // abort.
                return downloads.Count;
            }
        }

        /// <summary>
        /// Offers the client an image of its manufacturer and type, of another version unless the
        /// version check is off: the image file, or the first such file in the image directory.
        /// </summary>
        private bool GetNextImage(MtCmds.Ota.NextImgReq.Rx nextImgReqRx, out OtaCommon.ZclOTA_FileID fileId, out bool moreToCome)
        {
            fileId = nextImgReqRx.fileId;
            moreToCome = false;

            List<string> files = new List<string>();
            // With useSingleImageFile and a file given, only that file is tried. Otherwise the
            // directory is searched, and a missing directory leaves no candidates, so the answer
            // is false.
            if (ConfigData.useSingleImageFile && (consoleArgs.imageFullPathFilename != String.Empty))
            {
                files.Add(consoleArgs.imageFullPathFilename);
            }
            else if (Directory.Exists(consoleArgs.imageFullPathDirectory))
            {
                // Files named for the client's manufacturer and type, any version
                string fileName = String.Empty;
                OtaCommon.ZclOTA_FileID anyVersion = nextImgReqRx.fileId;
                anyVersion.version = 0xFFFFFFFF;
                otaCommon.OtaGetFileName(ref fileName, anyVersion, null);
                // The name OtaGetFileName builds is used as a Directory.GetFiles search pattern,
                // and the first candidate that passes, in the order GetFiles returns them, wins.
                files.AddRange(Directory.GetFiles(consoleArgs.imageFullPathDirectory, fileName));
            }

            foreach (string file in files)
            {
                // A file gone since the listing is read as null and handed to OtaParseHeader like
                // any other.
                byte[] image = File.Exists(file) ? File.ReadAllBytes(file) : null;
                OtaCommon.OtaImageHeader header = new OtaCommon.OtaImageHeader();
                if (otaCommon.OtaParseHeader(ref header, image) &&
                    (header.fileId.manufacturer == nextImgReqRx.fileId.manufacturer) &&
                    (header.fileId.type == nextImgReqRx.fileId.type) &&
                    (consoleArgs.noVersionCheck || (header.fileId.version != nextImgReqRx.fileId.version)))
                {
                    lock (images)
                    {
                        // Stored under the header's own file id, which GetImageSize and
                        // GetImageBlock look up later. A file with the same id replaces the
                        // earlier entry.
                        images[header.fileId] = image;
                    }
                    fileId = header.fileId;
                    GuiStatusMsg(otaServerUtils.GetNodeId(nextImgReqRx.afAddrType.shortAddr) + " - Image " + Path.GetFileName(file));
                    return true;
                }
            }

            GuiStatusMsg(otaServerUtils.GetNodeId(nextImgReqRx.afAddrType.shortAddr) + " - No Image For Manufacturer 0x" +
                         nextImgReqRx.fileId.manufacturer.ToString("X4") + " Type 0x" + nextImgReqRx.fileId.type.ToString("X4"));
            return false;
        }

        private byte[] GetImage(OtaCommon.ZclOTA_FileID fileId)
        {
            byte[] image = null;
            lock (images)
            {
                images.TryGetValue(fileId, out image);
            }
            return image;
        }

        /// <summary>
        /// The image size its OTA header gives, 0 for an image not handed out.
        /// </summary>
        private UInt32 GetImageSize(OtaCommon.ZclOTA_FileID fileId)
        {
            OtaCommon.OtaImageHeader header = new OtaCommon.OtaImageHeader();
            // The header is parsed again on each call, so each block request parses it once more
            // through GetImageBlock.
            return otaCommon.OtaParseHeader(ref header, GetImage(fileId)) ? header.imageSize : 0;
        }

        private byte GetImageBlock(OtaCommon.ZclOTA_FileID fileId, UInt32 offset, ref ArrayList packet, int dataIdx, byte reqLen)
        {
            byte[] image = GetImage(fileId);
            UInt32 imageSize = GetImageSize(fileId);
            // Returns 0 past the end of the size the header gives, or past the bytes actually
            // read, whichever comes first.
            if ((image == null) || (offset >= imageSize) || (offset >= image.Length))
            {
                return 0;
            }

            // Takes the smallest of the request, the rest of the image and the rest of the file.
            // With reqLen 64, imageSize 1000 and a 1000-byte file, offset 960 gives 40. The result
            // never exceeds reqLen, so the byte cast keeps it.
            int len = (int)Math.Min(Math.Min(reqLen, imageSize - offset), image.Length - offset);
            byte[] block = new byte[len];
            Array.Copy(image, offset, block, 0, len);
            // Added last: the header fields inserted before it afterwards bring it to dataIdx
            packet.AddRange(block);
            return (byte)len;
        }

        /// <summary>
        /// A successful next image response starts the node's download.
        /// </summary>
        private void ClearAbortFlag(UInt16 shortAddr)
        {
            lock (downloads)
            {
                // HashSet.Add leaves a node already in the set unchanged.
                downloads.Add(shortAddr);
            }
            GuiStatusMsg(otaServerUtils.GetNodeId(shortAddr) + " - Download Started");
        }

        private bool DownloadAborted(MtCmds.Ota.FileReadRsp.Tx fileReadRspTx)
        {
            lock (downloads)
            {
                // Aborted means not in the set: a node that never got a next image response, or
                // one whose download was aborted or completed.
                return !downloads.Contains(fileReadRspTx.afAddrType.shortAddr);
            }
        }

        private void AbortDownload(MtCmds.Ota.FileReadRsp.Tx fileReadRspTx)
        {
            lock (downloads)
            {
                downloads.Remove(fileReadRspTx.afAddrType.shortAddr);
            }
            GuiStatusMsg(otaServerUtils.GetNodeId(fileReadRspTx.afAddrType.shortAddr) + " - Download Aborted");
        }

        private void ReadIndication(MtCmds.Ota.FileReadRsp.Tx fileReadRspTx, byte len, UInt32 imageSize)
        {
            if (commandLineThread != null)
            {
                // Each block served counts as progress for the command-line run when there is one.
                commandLineThread.DownloadDataUpdate();
            }
            // Shows the end of the block just sent: offset 960 with len 40 shows "1000 Of 1000
            // Bytes".
            GuiStatusMsg(otaServerUtils.GetNodeId(fileReadRspTx.afAddrType.shortAddr) + " - " +
                         (fileReadRspTx.offset + len) + " Of " + imageSize + " Bytes");
        }

        private void DownloadCompleteIndication(MtCmds.Ota.StatusInd.Rx statusIndRx)
        {
            lock (downloads)
            {
                // The node leaves the set whatever the status. Status 0 is logged as Info and any
                // other value as a Warning.
                downloads.Remove(statusIndRx.shortAddr);
            }
            string msg = otaServerUtils.GetNodeId(statusIndRx.shortAddr) + " - Download Complete - Status 0x" + statusIndRx.status.ToString("X2");
            SharedObjects.log.Write(statusIndRx.status == 0 ? Logging.MsgType.Info : Logging.MsgType.Warning, moduleName, msg);
            GuiStatusMsg(msg);
        }
    }
}
