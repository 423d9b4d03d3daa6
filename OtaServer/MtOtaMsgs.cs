using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using GaldaRo;
using static GaldaRo.MtCmds.Nlme.NetDiscConf;

namespace OtaServer
{
    //=====================================================================
    // This ProcessResponse() function needs to be called by the worker
    // thread each time a complete message has been captured.  It will
    // decode the message type and execute the appropriate routine.
    //=====================================================================
    //
    public class MtOtaMsgs
    {
        /// <summary>
        /// Source tag passed with every log entry and every message box raised from this class, so
        /// a line in the log or a dialog on screen can be traced back here.
        /// </summary>
        private const string moduleName = "MtOtaMsgs";
        /// <summary>
        /// Byte-level packer and unpacker: every decoder reads through it with a msgIdx cursor
        /// passed by ref and an out parseError flag, and every sender writes through it into an
        /// ArrayList that is later turned into the frame payload.
        /// </summary>
        private GaldaRo.DataUtils dataUtils = new GaldaRo.DataUtils();
        /// <summary>
        /// Shows the error boxes raised from the catch blocks and from TxCommandError and
        /// RxCommandError; each box is parented to SharedObjects.mainWin.
        /// </summary>
        private GaldaRo.MsgBox msgBox = new GaldaRo.MsgBox();
        /// <summary>
        /// Converts OTA file ids and AF address structures to and from the byte stream; these calls
        /// report failure by returning false rather than through parseError, so the OTA handlers
        /// set parseError themselves when they fail.
        /// </summary>
        private GaldaRo.OtaCommon otaCommon = new GaldaRo.OtaCommon();
        /// <summary>
        /// Instance used for the LogStartRxTx and LogResultRxTx pairs and for GetDeviceType in the
        /// reset handler; the static members of the same class (mtCmdUtils, serialMgr, ioThreadMgr,
        /// mtOtaMsgs) are reached through the type name instead.
        /// </summary>
        private SharedAppObjs sharedAppObjs = new SharedAppObjs();
        /// <summary>
        /// Formats node ids, PAN ids, device types, device states and error texts for the log
        /// lines, and starts PAN scans from the dongle and reset handlers.
        /// </summary>
        private OtaServerUtils otaServerUtils= new OtaServerUtils();

        /// <summary>
        /// Starts true and is cleared by the first dongle indication that reports a coordinator or
        /// router; a reset indication on a router or end device sets it back to true. While it is
        /// true, discovered PANs are not passed to PanIndicationCallback and a completed scan is
        /// not announced on the GUI status line.
        /// </summary>
        private bool autoScanForPans = true;
        /// <summary>
        /// Set only after MtSendLeave has handed its request to Send successfully. The dongle and
        /// reset handlers both read it to decide whether to start a rescan, and only the dongle
        /// handler clears it again.
        /// </summary>
        private bool leavePanInProgress = false;

        /// <summary>
        /// Upper bound on the PAN records read from one discovery confirm; a larger count byte in
        /// the message is clamped to this value before the record loop starts.
        /// </summary>
        const int MT_MAX_DISC_NETWORKS = 16;

        // MT RPC Subsystem Ids (Lower 5 Bits Of The Message Type)
        private enum MtRpcSysId : byte
        {
            /// <summary>
            /// ProcessResponse compares type &amp; 0x1F with these values to route received frames,
            /// and the Tx methods pass the same values as the subsystem byte to Send, so each value
            /// serves both directions.
            /// </summary>
            MT_RPC_SYS_SYS = 0x01,
            MT_RPC_SYS_NWK = 0x03,
            MT_RPC_SYS_UTIL = 0x07,
            MT_RPC_SYS_DBG = 0x08,
            MT_RPC_SYS_APP = 0x09,
            MT_RPC_SYS_OTA = 0x0A,
        }

        // These are used by the callback system for tracking rx vs tx messages.
        public const string rxStr = "Rx - ";
        /// <summary>
        /// Prefixed to the command name in every LogStartRxTx and LogResultRxTx call, rxStr for
        /// decoded input and txStr for built output, so the log shows the direction of each entry.
        /// </summary>
        public const string txStr = "Tx - ";
        
        // =================
        // Callback Delegates
        // =================
        // SysApp Indications To User
        public ReadAttrIndicationDelegate  ReadAttrIndicationCallback;
        /// <summary>
        /// Outside code assigns these public delegate fields; the decoders test them for null
        /// before invoking, so an unset delegate only drops that indication while the message
        /// itself still counts as decoded.
        /// </summary>
        public DeviceIndicationDelegate    DeviceIndicationCallback;
        public JoinIndicationDelegate      JoinIndicationCallback;
        public EndpointIndicationDelegate  EndpointIndicationCallback;
        public DongleIndicationDelegate    DongleIndicationCallback;
        public PanIndicationDelegate       PanIndicationCallback;
        public LeaveIndicationDelegate     LeaveIndicationCallback;
        // SysOta Indications To User
        public DownloadAbortedDelegate            DownloadAbortedCallback;
        /// <summary>
        /// These serve the image server: DownloadAbortedCallback, GetImageBlockCallback and
        /// GetImageSizeCallback feed MtOtaFileReadRsp, GetNextImageCallback and
        /// GetDownloadCountCallback steer OtaProcessOtaGetImgReq, ClearAbortFlagCallback fires from
        /// MtOtaNextImgRsp, and ReadIndication, DownloadCompleteIndication and AbortDownload report
        /// progress, completion and aborts.
        /// </summary>
        public ReadIndicationDelegate             ReadIndicationCallback;
        public ClearAbortFlagDelegate             ClearAbortFlagCallback;
        public DownloadCompleteIndicationDelegate DownloadCompleteIndicationCallback;
        public AbortDownloadDelegate              AbortDownloadCallback;
        public GetDownloadCountDelegate           GetDownloadCountCallback;
        public GetImageBlockDelegate              GetImageBlockCallback;
        public GetImageSizeDelegate               GetImageSizeCallback;
        public GetNextImageDelegate               GetNextImageCallback;
        // OSAL Read/Write Response Handler Callback
        public BlockRequestDelay.OsalNvReadRspDelegate  OsalNvReadRspCallback;
        /// <summary>
        /// Receive the decoded NV read and write replies; the matching requests go out through
        /// MtSysOsalNvRead and MtSysOsalNvWrite, which only report whether Send succeeded.
        /// </summary>
        public BlockRequestDelay.OsalNvWriteRspDelegate OsalNvWriteRspCallback;
        // GUI Communications
        public GuiStatusMsgDelegate GuiStatusMsgCallback;

        //=============================================================
        // Process RPC_SYS_APP Messages
        //SysApp Indications To User
        //=============================================================
        //

        public bool OtaProcessSysApp2ReadAttrRsp(Byte[] data)
        {
            // Decodes a read-attribute indication whose subsystem and sub-command header bytes
            // were already stripped by MtProcessSysApp, and hands it to
            // ReadAttrIndicationCallback; it returns true only when every field, including the
            // trailing value bytes, was read.
            bool success = false;
            string rxCmdText = "OTA_APP_READ_ATTRIBUTE_IND";
            bool parseError = false;
            // Created before the try block so the log detail after parsing can read whatever
            // fields were filled, even when parsing stopped early.
            GaldaRo.MtCmds.OtaApp.ReadAttrInd.Rx readAttrIndRx = new GaldaRo.MtCmds.OtaApp.ReadAttrInd.Rx();

            // Every decoder opens with LogStartRxTx and ends with LogResultRxTx, so each received
            // command leaves a paired start and result entry in the log.
            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                // A null or empty payload skips parsing entirely; success then stays false, which
                // leads to the RxCommandError prompt below.
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    // Fields are read in wire order through one msgIdx cursor, and each nested
                    // check stops at the first field that fails. Layout: panId, cluster, srcAddr
                    // and attrId at 2 bytes each, then status, dataType and len at 1 byte each,
                    // then len value bytes; a 4-byte value therefore needs 11 + 4 = 15 bytes.
                    readAttrIndRx.panId = dataUtils.Unload16Bits(data, ref msgIdx,
                        out parseError, false);
                    if (!parseError)
                    {
                        readAttrIndRx.cluster = dataUtils.Unload16Bits(data, ref msgIdx,
                            out parseError, false);
                        if (!parseError)
                        {
                            readAttrIndRx.srcAddr = dataUtils.Unload16Bits(data, ref msgIdx,
                                out parseError, false);
                            if (!parseError)
                            {
                                readAttrIndRx.attrId = dataUtils.Unload16Bits(data, ref msgIdx,
                                    out parseError, false);
                                if (!parseError)
                                {
                                    // status and dataType are passed through to the callback as
                                    // received; a non-zero status is not treated as a decode
                                    // failure here.
                                    readAttrIndRx.status = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                                    if (!parseError)
                                    {
                                        readAttrIndRx.dataType = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                                        if (!parseError)
                                        {
                                            readAttrIndRx.len = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                                            if (!parseError)
                                            {
                                                // Sized from the received length byte;
                                                // UnloadDataBytes then supplies the value through
                                                // its out parameter, taking len bytes from msgIdx
                                                // onward, so a len of 0 yields an empty value.
                                                readAttrIndRx.data = new Byte[readAttrIndRx.len];

                                                dataUtils.UnloadDataBytes(data, readAttrIndRx.len, ref msgIdx,
                                                    out readAttrIndRx.data, out parseError);
                                                if (!parseError)
                                                {
                                                    //
                                                    // Rx Message Was Parsed Successfully - Send To GUI
                                                    //
                                                    if (ReadAttrIndicationCallback != null)
                                                    {
                                                        // Reached only when every field, value bytes
                                                        // included, was decoded; the callback runs on the
                                                        // thread that called ProcessResponse.
                                                        ReadAttrIndicationCallback(readAttrIndRx);
                                                    }
                                                    success = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    // Raises a Yes/No question; answering Yes closes the serial port and clears
                    // both queues, so a single undecodable indication can stop the link.
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                // Detail text is added only when the last read did not fail; parseError starts
                // false, so for an empty payload the detail shows the default values of
                // readAttrIndRx.
                if (!parseError)
                {
                    // dataType is a single byte printed with four hex digits, so a type of 0x20
                    // appears as 0x0020 in the log line.
                    extraInfo =
                    " - " + otaServerUtils.GetNodeId(readAttrIndRx.srcAddr) +
                    " - AttrId 0x" + readAttrIndRx.attrId.ToString("X4") +
                    " - DataType 0x" + readAttrIndRx.dataType.ToString("X4");

                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                // Any exception thrown while decoding or inside a callback is caught here, shown
                // in an error box and turned into a false return, so it never reaches
                // ProcessResponse.
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;
        }
        //
        public bool OtaProcessSysApp2ImageNotifyRsp(Byte[] data)
        {
            bool success = false;
            string rxCmdText = "OTA_APP_IMAGE_NOTIFY_RSP";

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        // 
        public bool OtaProcessSysApp2DeviceInd(Byte[] data)
        {
            // Decodes a device indication of two 16-bit fields, pan then addr, a 4-byte payload,
            // and forwards it to DeviceIndicationCallback; only addr reaches the log line.
            bool success = false;
            string rxCmdText = "OTA_APP_DEVICE_IND";
            bool parseError= false;
            GaldaRo.MtCmds.OtaApp.DeviceInd.Rx deviceIndRx = new GaldaRo.MtCmds.OtaApp.DeviceInd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    deviceIndRx.pan = dataUtils.Unload16Bits(data, ref msgIdx,
                        out parseError, false);
                    if (!parseError)
                    {
                        deviceIndRx.addr = dataUtils.Unload16Bits(data, ref msgIdx,
                            out parseError, false);
                        if (!parseError)
                        {
                            //
                            // Rx Message Was Parsed Successfully - Send To GUI
                            //
                            if (DeviceIndicationCallback != null)
                            {
                                DeviceIndicationCallback(deviceIndRx);
                            }
                            success = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo =
                    " - " + otaServerUtils.GetNodeId(deviceIndRx.addr);
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        // 
        public bool OtaProcessSysApp2JoinInd(Byte[] data)
        {
            // Decodes a join indication carrying a single 2-byte pan id and forwards it to
            // JoinIndicationCallback; any bytes after the first two are not read.
            bool success = false;
            string rxCmdText = "OTA_APP_JOIN_IND";
            bool parseError = false;
            GaldaRo.MtCmds.OtaApp.JoinInd.Rx joinIndRx = new GaldaRo.MtCmds.OtaApp.JoinInd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    joinIndRx.pan = dataUtils.Unload16Bits(data, ref msgIdx,
                        out parseError, false);
                    if (!parseError)
                    {
                        //
                        // Rx Message Was Parsed Successfully - Send To GUI
                        //
                        if (JoinIndicationCallback != null)
                        {
                            JoinIndicationCallback(joinIndRx);
                        }
                        success = true;
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo =
                    " - " + otaServerUtils.GetPanId(joinIndRx.pan);
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        //
        public bool OtaProcessSysApp2EndpointInd(Byte[] data)
        {
            // Decodes an endpoint indication of pan (2 bytes), addr (2 bytes) and endPoint (1
            // byte), a 5-byte payload, for EndpointIndicationCallback; the log shows the node and
            // the endpoint as two hex digits.
            bool success = false;
            string rxCmdText = "OTA_APP_ENDPOINT_IND";
            bool parseError = false;
            GaldaRo.MtCmds.OtaApp.EndpointInd.Rx endpointIndRx = new GaldaRo.MtCmds.OtaApp.EndpointInd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    endpointIndRx.pan = dataUtils.Unload16Bits(data, ref msgIdx,
                        out parseError, false);
                    if (!parseError)
                    {
                        endpointIndRx.addr = dataUtils.Unload16Bits(data, ref msgIdx,
                            out parseError, false);
                        if (!parseError)
                        {
                            endpointIndRx.endPoint = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (!parseError)
                            {
                                //
                                // Rx Message Was Parsed Successfully - Send To GUI
                                //
                                if (EndpointIndicationCallback != null)
                                {
                                    EndpointIndicationCallback(endpointIndRx);
                                }
                                success = true;
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo =
                    " - " + otaServerUtils.GetNodeId(endpointIndRx.addr) +
                    " - Endpoint 0x" + endpointIndRx.endPoint.ToString("X2");

                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        //
        public bool OtaProcessSysApp2DongleInd(Byte[] data)
        {
            // Decodes the dongle's own status: logicalType (1), panId (2), shortAddr (2),
            // otaEndpoint (1), channel (1) and devState (1), 8 bytes in all. After logging it may
            // start a PAN scan, depending on autoScanForPans, leavePanInProgress and
            // ConfigData.preventAutoJoin.
            bool success = false;
            string rxCmdText = "OTA_APP_DONGLE_IND";
            bool parseError = false;
            GaldaRo.MtCmds.OtaApp.DongleInd.Rx dongleIndRx = new GaldaRo.MtCmds.OtaApp.DongleInd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    // logicalType comes first here, ahead of the pan id, unlike the other APP
                    // indications, which start with the pan.
                    dongleIndRx.logicalType = dataUtils.Unload8Bits(data, ref msgIdx,
                        out parseError);
                    if (!parseError)
                    {
                        dongleIndRx.panId = dataUtils.Unload16Bits(data, ref msgIdx,
                            out parseError, false);
                        if (!parseError)
                        {
                            dongleIndRx.shortAddr = dataUtils.
                                Unload16Bits(data, ref msgIdx, out parseError, false);
                            if (!parseError)
                            {
                                dongleIndRx.otaEndpoint = dataUtils.Unload8Bits(data, ref msgIdx,
                                    out parseError);
                                if (!parseError)
                                {
                                    dongleIndRx.channel = dataUtils.Unload8Bits(data, ref msgIdx,
                                        out parseError);
                                    if (!parseError)
                                    {
                                        dongleIndRx.devState = dataUtils.
                                            Unload8Bits(data, ref msgIdx, out parseError);
                                        if (!parseError)
                                        {
                                            //
                                            // Rx Message Was Parsed Successfully - Send To GUI
                                            //
                                            if (DongleIndicationCallback != null)
                                            {
                                                DongleIndicationCallback(dongleIndRx);
                                            }
                                            success = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo =
                    " - " + otaServerUtils.GetPanId(dongleIndRx.panId) +
                    " - " + otaServerUtils.GetNodeId(dongleIndRx.shortAddr) +
                    " - Channel 0x" + dongleIndRx.channel.ToString("X2") +
                    " - Type " + otaServerUtils.GetDeviceType((SharedAppObjs.DeviceType)dongleIndRx.logicalType) +
                    " - State " + otaServerUtils.GetDeviceState((ZDApp.DeviceState)dongleIndRx.devState);

                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

                //
                // Do Start Scanning From Coordinator Even If Prompts
                // Want To Auto Join, Scanning Should Be Delayed Until
                // After Coordinator Is On A Network As Well
                //
                if (autoScanForPans)
                {
                    // Both accepted values come from Sapi.DeviceStart.LogicalType and are cast to
                    // byte to compare with the raw field read from the payload.
                    if ((dongleIndRx.logicalType ==
                        (byte)GaldaRo.MtCmds.Sapi.DeviceStart.LogicalType.Coordinator) ||
                        (dongleIndRx.logicalType ==
                        (byte)GaldaRo.MtCmds.Sapi.DeviceStart.LogicalType.Router))
                    {
                        // A rescan starts here only after a leave sent by MtSendLeave, with auto
                        // join disabled in ConfigData and a reported pan id of 0xFFFE; the leave
                        // flag is cleared before scanning so the same leave cannot start a second
                        // scan from here.
                        if (ConfigData.preventAutoJoin &&
                            (dongleIndRx.panId == 0xFFFE) && leavePanInProgress)
                        {
                            leavePanInProgress = false;
                            otaServerUtils.ScanForPans();
                        }
                        autoScanForPans = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        //
        #region MtProcessSysAppMsg

        public bool MtProcessSysApp(GaldaRo.MtMsg mtMsg)
        {
            // Handles APP frames whose cmd byte is MT_APP_MSG; any other cmd returns false with no
            // log entry. Such a frame is either a one-byte quick reply or an indication whose data
            // holds a subsystem byte, a sub-command id and then the payload.
            bool success = false;

            if ((mtMsg.cmd == (byte)SharedAppObjs.ZAppMtSysAppCmdIds.MT_APP_MSG))
            {
                // Verify Synchronous Response Type For The App Subsystem
                byte msgVerify = (byte)MtRpc.CmdType.MT_RPC_CMD_SRSP | (byte)MtRpcSysId.MT_RPC_SYS_APP;
                if ((mtMsg.type & msgVerify) == msgVerify && (mtMsg.length == 1))
                {
                    // Short Rx Mt Message From WpanDongle
                    // MT Messages To Be Received
                    // MT_APP_MSG                     0x00 - Basic Return Code 
                    // MT_APP_USER_TEST               0x01 - Basic Return Code 

                    string rxTxDescmsgType = string.Empty;
                    switch (mtMsg.cmd)
                    {
                    case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.MT_APP_MSG:
                        rxTxDescmsgType = "MT_APP_MSG";
                        break;

                    case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.MT_APP_USER_TEST:
                        rxTxDescmsgType = "MT_APP_USER_TEST";
                        break;

                    default:
                        rxTxDescmsgType = "Unknown Command Name 0x" + mtMsg.cmd.ToString("X2");
                        break;
                    }
                    sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxTxDescmsgType);

                    bool appMsgSuccess = false;
                    // The single data byte is the return code; a non-success value is logged as a
                    // failed result, but the frame still counts as handled, so success is true
                    // either way.
                    if (mtMsg.data[0] == (byte)SharedAppObjs.ZAppMtSysAppRetCodes.MT_RPC_SUCCESS)
                    {
                        appMsgSuccess = true;
                    }
                    sharedAppObjs.LogResultRxTx(appMsgSuccess, moduleName, rxStr + rxTxDescmsgType +
                        "- MT_RPC_SYS_APP Quick Success Response");
                    success = true;
                }
                else if (mtMsg.data.Length < 2)
                {
                    //
                    // Message Should Have At Least 2 Of 3 Bytes. Cmd = Subsystem,
                    // Data[0] = subsystemID, Data[1] = SubsystemCmdId because this
                    // was not received, error out
                    //
                    success = false;
                    // Fewer than two data bytes leaves no sub-command id at data[1] to dispatch
                    // on, so the frame is logged as a failure without the RxCommandError prompt.
                    sharedAppObjs.LogResultRxTx(success, moduleName,
                        "Rx - MtProcessSysApp Not Enough Data Bytes - Cmd = 0x" + mtMsg.cmd.ToString("X2") +
                        " - Type = 0x" + mtMsg.type.ToString("X2") + " - Length = 0x" + mtMsg.length.ToString("X2"));

                }
                else
                {
                    //
                    // Start Decoding By SubCmdID Value
                    //
                    byte subCmdID = mtMsg.data[1];
                    // The payload is everything after the two header bytes; for example, 10 data
                    // bytes give incomingMsgLen 8, copied from index 2 into a new array so each
                    // decoder parses from offset 0.
                    int incomingMsgLen = mtMsg.data.Length - 2;

                    if (incomingMsgLen > 0)
                    {
                        int msgIdx = 2;
                        bool parseError;
                        byte[] incomingMsg = new byte[incomingMsgLen];
                        dataUtils.UnloadDataBytes(mtMsg.data, incomingMsgLen, ref msgIdx,
                            out incomingMsg, out parseError);

                        // A failed copy returns false quietly, with no log result and no prompt.
                        if (parseError)
                        {
                            success = false;
                        }
                        else
                        {
                            // Dispatch on data[1]; each handler does its own start and result
                            // logging and its own error prompt, and its return value becomes this
                            // method's result.
                            switch (subCmdID)
                            {

                            # region SysApp Indications To User

                            case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.OTA_APP_READ_ATTRIBUTE_IND:
                                success = OtaProcessSysApp2ReadAttrRsp(incomingMsg);
                                break;

                            case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.OTA_APP_IMAGE_NOTIFY_RSP:
                                success = OtaProcessSysApp2ImageNotifyRsp(incomingMsg);
                                break;

                            case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.OTA_APP_DEVICE_IND:
                                success = OtaProcessSysApp2DeviceInd(incomingMsg);
                                break;

                            case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.OTA_APP_JOIN_IND:
                                success = OtaProcessSysApp2JoinInd(incomingMsg);
                                break;

                            case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.OTA_APP_ENDPOINT_IND:
                                success = OtaProcessSysApp2EndpointInd(incomingMsg);
                                break;

                            case (byte)SharedAppObjs.ZAppMtSysAppCmdIds.OTA_APP_DONGLE_IND:
                                success = OtaProcessSysApp2DongleInd(incomingMsg);
                                break;

                            default:
                                // Unknown sub-command ids are logged as failures without the
                                // RxCommandError prompt.
                                success = false;
                                sharedAppObjs.LogResultRxTx(success, moduleName,
                                    "Rx - MtProcessSysApp Command Not Supported = 0x" + subCmdID.ToString("X2"));
                                break;

                            # endregion
                            }

                        }
                    }
                    else
                    {
                        //
                        // Very Possible That Quick Response Ever Received, Just
                        // Log It And Move On
                        //
                        success = false;
                        // Exactly two data bytes means a header with no payload; this is logged as
                        // a failure and the method returns false without prompting.
                        sharedAppObjs.LogResultRxTx(success, moduleName,
                            "Rx - MtProcessSysApp No Message Data - Cmd = 0x" + mtMsg.cmd.ToString("X2") +
                            " - Type = 0x" + mtMsg.type.ToString("X2") + " - Length = 0x" + mtMsg.length.ToString("X2"));
                    }
                }
            }
            //
            // Handle Return True
            //
            return success;

        }
        //
        #endregion
        //=============================================================
        // END - Process RPC_SYS_APP Messages
        //SysApp Indications To User
        //=============================================================
        //




        //=============================================================
        // Process RPC_SYS_NWK Messages
        // MtSysNwkCmdId Value - Description
        //-------------------------------------
        // MT_NLME_DATA_CONF   0x80 - Data conf
        // MT_NLME_DATA_IND    0x81 - Data ind
        // MT_NLME_JOIN_IND    0x84 - Join ind
        // MT_NLME_NETWORK_DISCOVERY_CONF 0x89 - Network Discovery Conf
        // MT_NLME_NETWORK_DISCOVERY_REQ  0x09 - Network Discovery Req
        //=============================================================
        //
        #region MtProcessSysNwkRspMsg
        // MT_NLME_DATA_CONF = 0x80
        public bool MtProcessNwkDataConf(Byte[] data)
        {
            // Decodes a two-byte data confirm, ndsuHandle then status. No callback is raised and
            // only the status reaches the log; a non-zero status still counts as a successful
            // decode.
            bool success = false;
            string rxCmdText = "MT_NLME_DATA_CONF";
            bool parseError = false;
            GaldaRo.MtCmds.Nlme.DataConf.Rx rxData = new GaldaRo.MtCmds.Nlme.DataConf.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    rxData.ndsuHandle = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                    if (!parseError)
                    {
                        rxData.status = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                        if (!parseError)
                        {
                            success = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - Status = 0x" + rxData.status.ToString("X2");
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;
        }

        // MT call-back MT_NLME_DATA_IND(0x81)
        public bool MtProcessNwkDataInd(Byte[] data)
        {
            // Reads srcAddress (2 bytes) and ndsuLength (1 byte) for the log line only; any data
            // bytes that follow in the frame are not read and no callback is raised.
            bool success = false;
            string rxCmdText = "MT_NLME_DATA_IND";
            bool parseError = false;
            GaldaRo.MtCmds.Nlme.DataInd.Rx rxData = new GaldaRo.MtCmds.Nlme.DataInd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    rxData.srcAddress = dataUtils.Unload16Bits(data, ref msgIdx, out parseError, false);
                    if (!parseError)
                    {
                        rxData.ndsuLength = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);

                        if (!parseError)
                        {
                            success = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - SrcAddress = 0x" + rxData.srcAddress.ToString("X4") +
                    " - Length = 0x" + rxData.ndsuLength.ToString("X2");
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }

        // MT_NLME_JOIN_IND = 0x84
        // Provide Indications When A Node Joins The Network
        public bool MtProcessNwkJoinInd(Byte[] data)
        {
            // Reads shortAddress (2), extendedAddress (8) and capability (1), so a complete
            // payload is 11 bytes; only the short address reaches the log and nothing is forwarded
            // to a callback.
            bool success = false;
            string rxCmdText = "MT_NLME_JOIN_IND";
            bool parseError = false;
            GaldaRo.MtCmds.Nlme.JoinInd.Rx joinIndRx = new GaldaRo.MtCmds.Nlme.JoinInd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    joinIndRx.shortAddress=dataUtils.Unload16Bits(data, ref msgIdx, out parseError, false);
                    if (!parseError)
                    {
                        // Unload64Bits takes the 8-byte extended address; a payload cut short
                        // inside it fails this step, so capability is never read and the decode
                        // returns false.
                        joinIndRx.extendedAddress=dataUtils.Unload64Bits(data, ref msgIdx, out parseError, false);
                        if (!parseError)
                        {
                            joinIndRx.capability = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (!parseError)
                            {
                                success = true;
                            }
                        }

                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - Address = 0x" + joinIndRx.shortAddress.ToString("X4");
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }

        //==============================================
        // MT_NLME_NETWORK_DISCOVERY_CONF 0x89
        //==============================================
        //

        public bool MtProcessNwkNetworkNotify(Byte[] data)
        {
            // Decodes a network discovery confirm: a count byte, then one 9-byte record per PAN (a
            // 2-byte pan id and seven single-byte fields). Each record is forwarded and logged as
            // soon as it is read, and the message counts as valid only if every record up to the
            // count was decoded.
            bool success = false;
            string rxCmdText = "MT_NLME_NETWORK_DISCOVERY_CONF";
            bool parseError = false;
            // Kept apart from success because records can already have been forwarded when a later
            // record fails, and the result must then still be reported as invalid.
            bool validDataReceived = false;
            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    // Disable Any Callback Subscription
                    GaldaRo.MtCmds.Util.CallbackSubCmd.Tx offCallbackSubCmdTx
                        = new GaldaRo.MtCmds.Util.CallbackSubCmd.Tx();
                    // Before any record is read, a subscription change with
                    // MT_UTIL_DISABLE_SUBSCRIBE and action 0 (Convert.ToByte(false)) is sent back
                    // to the dongle; it goes out even if the records then fail to decode.
                    offCallbackSubCmdTx.commandId
                        = (UInt16)SharedAppObjs.CallbackSubCmdId.MT_UTIL_DISABLE_SUBSCRIBE;
                    offCallbackSubCmdTx.action
                        = Convert.ToByte(false);
                    // MtSubscribeCallback sends from inside this receive handler; if it fails it
                    // shows its own Tx error box, but decoding of the PAN records here continues
                    // regardless.
                    MtSubscribeCallback(offCallbackSubCmdTx);

                    int msgIdx = 0;

                    Byte numNetworks =
                        dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                    if (!parseError)
                    {
                        // For example, a count of 20 is treated as 16, so at most 1 + 16 * 9 = 145
                        // bytes are consumed and any further records in the payload are ignored.
                        if (numNetworks > MT_MAX_DISC_NETWORKS)
                        {
                            numNetworks = MT_MAX_DISC_NETWORKS;
                        }

                        // With a count of 3 the records occupy payload bytes 1 to 27. A break on a
                        // short record leaves parseError set, so the message is reported invalid
                        // even though the earlier records were already forwarded and logged.
                        for (int i = 0; i < numNetworks; i++)
                        {
                            // A new PanInfo is created per record, so each callback invocation
                            // receives its own object.
                            PanInfo panInfoRx = new PanInfo();
                            panInfoRx.panId =
                                dataUtils.Unload16Bits(data, ref msgIdx, out parseError, false);
                            if (parseError)
                            {
                                break;
                            }
                            panInfoRx.logicalChannel =
                                dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (parseError)
                            {
                                break;
                            }
                            panInfoRx.beaconOrder =
                                dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (parseError)
                            {
                                break;
                            }
                            panInfoRx.superFrameOrder =
                                dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (parseError)
                            {
                                break;
                            }
                            panInfoRx.routerCapacity =
                                dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (parseError)
                            {
                                break;
                            }
                            panInfoRx.deviceCapacity =
                                dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (parseError)
                            {
                                break;
                            }
                            panInfoRx.version =
                                dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (parseError)
                            {
                                break;
                            }
                            panInfoRx.stackProfile =
                                dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (parseError)
                            {
                                break;
                            }

                            if (PanIndicationCallback != null)
                            {
                                // Records are withheld from the GUI while autoScanForPans is set,
                                // which covers the time before the dongle first reports as
                                // coordinator or router and the time after a router or end-device
                                // reset; they are still written to the log below.
                                if (!autoScanForPans)
                                {
                                    PanIndicationCallback(panInfoRx);
                                }
                            }

                            // Every decoded record is written to the log file, whether or not it
                            // was passed to PanIndicationCallback.
                            string debugMsg =
                                "New Pan Discovered -> " + otaServerUtils.GetPanId(panInfoRx.panId);

                            // Send String To Log File
                            SharedObjects.log.Write(Logging.MsgType.Info, moduleName,
                                debugMsg);
                        }

                        // A count of zero also reaches this point with parseError false, so an
                        // empty discovery is valid and, with the flag clear, still announces Scan
                        // Complete.
                        if (!parseError)
                        {
                            validDataReceived = true;

                            // Data Parsed Okay
                            if (GuiStatusMsgCallback != null)
                            {
                                if (!autoScanForPans)
                                {
                                    string debugMsg = "Scan Complete";
                                    GuiStatusMsgCallback(debugMsg);

                                    // Send String To Log File
                                    SharedObjects.log.Write(Logging.MsgType.Info, moduleName,
                                        debugMsg);
                                }
                            }
                        }
                    }

                }

                if (validDataReceived)
                {
                    success = true;
                }
                else
                {
                    // Didn't Receive Valid Message Payload From MT Call Back
                    RxCommandError(rxCmdText);
                }


                // Trigger Rx/Tx Log Response
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText);
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        //
        //==============================================
        // MT_NWK_NWK_DISC_REQ 0x09
        //==============================================
        //
        public bool MtProcessNwkNwkDiscReq(Byte[] data)
        {
            // Decodes the one-byte status reply to a network discovery request. Any decoded status
            // counts as success; the value only chooses between a scan started message and a scan
            // failed message on the GUI status line.
            bool success = false;
            string rxCmdText = "MT_NLME_NETWORK_DISCOVERY_REQ";
            bool parseError = false;
            GaldaRo.MtCmds.Nlme.NetDiscReq.Rx rxData = new GaldaRo.MtCmds.Nlme.NetDiscReq.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    rxData.status =
                        dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                    if (!parseError)
                    {
                        success = true;

                        // ZSuccess means the discovery is running; its results arrive later as
                        // MT_NLME_NETWORK_DISCOVERY_CONF and are decoded by
                        // MtProcessNwkNetworkNotify.
                        if (rxData.status == (int)ZStatusValues.ZSuccess)
                        {
                            // Data Parsed Okay
                            if (GuiStatusMsgCallback != null)
                            {
                                string debugMsg =
                                    "Scan Started... (Scan may take 30 seconds)";
                                GuiStatusMsgCallback(debugMsg);

                                // Send String To Log File
                                SharedObjects.log.Write(Logging.MsgType.Info, moduleName,
                                    rxStr + rxCmdText + " - " + debugMsg);
                            }
                        }
                        else
                        {
                            // Data Parsed Okay
                            if (GuiStatusMsgCallback != null)
                            {
                                // String Output For MsgBox Output
                                string debugDataMsg = " - Status = 0x" + rxData.status.ToString("X2") +
                                    " -> " + otaServerUtils.GetZbErrorMsg(rxData.status);

                                // GetZbErrorMsg turns the status byte into readable text, which is
                                // appended to the hex status for the GUI line and the warning log.
                                string debugMainMsg = "Scan Failed" + debugDataMsg;
                                GuiStatusMsgCallback(debugMainMsg);

                                // Send String To Log File
                                SharedObjects.log.Write(Logging.MsgType.Warning, moduleName,
                                    rxStr + rxCmdText + " - " + debugMainMsg + debugDataMsg);
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - Status 0x" + rxData.status.ToString("X2");
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }


        //=============================================================
        //
        public bool MtProcessNwk(GaldaRo.MtMsg mtMsg)
        {
            // Routes NWK subsystem frames by cmd; the data array is passed on without checks
            // because each NWK decoder tests for null or empty data itself.
            bool success = false;
            //
            // NWK Layer Commands
            //
            switch (mtMsg.cmd)
            {
            case (byte)SharedAppObjs.MtSysNwkCmdId.MT_NLME_DATA_CONF:
                success = MtProcessNwkDataConf(mtMsg.data);
                break;
                        
            case (byte)SharedAppObjs.MtSysNwkCmdId.MT_NLME_DATA_IND:
                success = MtProcessNwkDataInd(mtMsg.data);
                break;
            case (byte)SharedAppObjs.MtSysNwkCmdId.MT_NLME_JOIN_IND:
                success = MtProcessNwkJoinInd(mtMsg.data);
                break;
            case (byte)SharedAppObjs.MtSysNwkCmdId.MT_NLME_NETWORK_DISCOVERY_CONF:
                success = MtProcessNwkNetworkNotify(mtMsg.data);
                break;
            case (byte)SharedAppObjs.MtSysNwkCmdId.MT_NLME_NETWORK_DISCOVERY_REQ:
                success = MtProcessNwkNwkDiscReq(mtMsg.data);
                break;
            default:
                // Unknown NWK command ids are logged as failures without the RxCommandError
                // prompt.
                success = false;
                sharedAppObjs.LogResultRxTx(success, moduleName,
                    "Rx - MtProcessNWK Command Not Supported = 0x" + mtMsg.cmd.ToString("X2"));
                break;

            }

            return success;

        }
        #endregion
        //=============================================================
        // END - Process RPC_SYS_NWK Messages
        //=============================================================
        //





        //=============================================================
        // Process RPC_SYS_SYS Messages
        // MtSysCmdId / Value

        //MT_SYS_OSAL_NV_READ   0x08 - OSAL NV Read
        //MT_SYS_OSAL_NV_WRITE  0x09 - OSAL NV Write
        //MT_SYS_RESET_IND      0x80 - SoC MCU Hardware Reset Indication
        //=============================================================
        #region MtProcessMcuSysMsg




       
        // Corresponding To MT_NV_READ 0x08
        // Return Status
        //     * `ZSuccess` (0)
        //     * `ZFailure` (1)
        //     * `ZInvalidParameter` (2)
        public bool MtProcessOsalNvRead(Byte[] data)
        {
            // Decodes an NV read reply: status (1), length (1), then length value bytes, so a
            // length of 4 needs 6 bytes. The decoded structure goes to OsalNvReadRspCallback
            // whatever the status value is.
            bool success = false;
            string rxCmdText = "MT_SYS_OSAL_NV_READ";
            bool parseError = false;
            
            GaldaRo.MtCmds.Sys.OsalNvRead.Rx osalNvReadRx
                = new GaldaRo.MtCmds.Sys.OsalNvRead.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;

                    // The status is not checked here; ZFailure or ZInvalidParameter replies are
                    // decoded and forwarded the same way, and only the log line shows the value.
                    osalNvReadRx.status = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                    if (!parseError)
                    {
                        osalNvReadRx.length = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                        if (!parseError)
                        {
                            // A zero length reads no further bytes and leaves value without a new
                            // array.
                            if (osalNvReadRx.length > 0)
                            {
                                osalNvReadRx.value = new Byte[osalNvReadRx.length];
                                dataUtils.UnloadDataBytes(data, osalNvReadRx.length, ref msgIdx,
                                    out osalNvReadRx.value, out parseError);
                            }

                            if (!parseError)
                            {
                                if (OsalNvReadRspCallback != null)
                                {
                                    OsalNvReadRspCallback(osalNvReadRx);
                                }

                                success = true;
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - Status 0x" + osalNvReadRx.status.ToString("X2");
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }


        // Corresponding To MT_NV_WRITE 0x09
        // Return Status
        //     * `ZSuccess` (0)
        //     * `ZFailure` (1)
        //     * `ZInvalidParameter` (2)
        public bool MtProcessOsalNvWrite(Byte[] data)
        {
            // The NV write reply is a single status byte, forwarded to OsalNvWriteRspCallback
            // without being interpreted; only the log line shows the value.
            bool success = false;
            string rxCmdText = "MT_SYS_OSAL_NV_WRITE";
            bool parseError = false;

            GaldaRo.MtCmds.Sys.OsalNvWrite.Rx rxData
                = new GaldaRo.MtCmds.Sys.OsalNvWrite.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;

                    rxData.status = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                    if (!parseError)
                    {
                        if (OsalNvWriteRspCallback != null)
                        {
                            OsalNvWriteRspCallback(rxData);
                        }

                        success = true;
                    }

                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - Status 0x" + rxData.status.ToString("X2");
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }


        // Decodes The MT_SYS_RESET_IND Message
        public bool MtProcessResetInd(Byte[] data)
        {
            // Treats a reset indication as the device leaving its network: the payload is not
            // read, LeaveIndicationCallback fires, and for routers and end devices the PAN scan
            // state is rearmed.
            bool success = false;
            string rxCmdText = "MT_SYS_RESET_IND";
            
            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                success = true;
                if (LeaveIndicationCallback != null)
                {
                    LeaveIndicationCallback();
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText);

                // Uses the device type held by SharedAppObjs rather than anything in this message;
                // for a coordinator the block is skipped, so autoScanForPans keeps its current
                // value.
                SharedAppObjs.DeviceType zbDeviceType = sharedAppObjs.GetDeviceType();
                if ((zbDeviceType == SharedAppObjs.DeviceType.Router) ||
                    (zbDeviceType == SharedAppObjs.DeviceType.EndDevice))
                {
                    // A pending leave with auto join disabled starts an immediate rescan here;
                    // leavePanInProgress stays set, since only the dongle handler clears it.
                    if (ConfigData.preventAutoJoin && leavePanInProgress)
                    {
                        otaServerUtils.ScanForPans();
                    }
                    // Rearming the flag hides discovered PANs from the GUI again until the next
                    // dongle indication from a coordinator or router clears it.
                    autoScanForPans = true;
                }
            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;
        }




        //
        //
        // MtProcessSystemMsg
        //
        public bool MtProcessSystemMsg(GaldaRo.MtMsg mtMsg)
        {
            // Routes SYS subsystem frames by cmd; every branch assigns success, so the initial
            // true is always replaced.
            bool success = true;
            switch (mtMsg.cmd)
            {
            case (byte)SharedAppObjs.MtSysCmdId.MT_SYS_OSAL_NV_READ:
                success = MtProcessOsalNvRead(mtMsg.data);
                break;

            case (byte)SharedAppObjs.MtSysCmdId.MT_SYS_OSAL_NV_WRITE:
                success = MtProcessOsalNvWrite(mtMsg.data);
                break;

            case (byte)SharedAppObjs.MtSysCmdId.MT_SYS_RESET_IND:
                success = MtProcessResetInd(mtMsg.data);
                break;

            default:
                success = false;
                sharedAppObjs.LogResultRxTx(success, moduleName,
                    "Rx - MtProcessSystemMsg Command Not Supported = 0x" + mtMsg.cmd.ToString("X2"));
                break;

            }

            return success;

        }
        #endregion

        //=============================================================
        // END = Process RPC_SYS_SYS Messages
        //=============================================================
        //




        //=============================================================
        // Process RPC_SYS_OTA Messages
        // MtSysOtaCmdId/Value
        // MT_OTA_FILE_READ_REQ  0x00 - Read File Request (from client)
        // MT_OTA_NEXT_IMG_REQ   0x01 - Get Image Request (from client)
        // MT_OTA_FILE_READ_RSP  0x80 - Read File Response (to client)
        // MT_OTA_NEXT_IMG_RSP   0x81 - Get Image Response (to client)
        // MT_OTA_STATUS_IND     0x82 - Status Indication (from client)
        //=============================================================
        #region MtProcessSysOtaRspMsgs
        // ===========================================================
        // OTA Read File Request - MT_OTA_FILE_READ_REQ,0x00
        // Answered With The Requested Number Of Bytes To The Client
        // ===========================================================
        public bool OtaProcessOtaReadFileReq(Byte[] data)
        {
            // Handles a client's block request and answers it at once from the receive path: it
            // decodes the file id, AF address, 4-byte offset and 1-byte request length, copies
            // them into a FileReadRsp.Tx, and returns the result of sending that reply.
            bool success = false;
            string rxCmdText = "MT_OTA_FILE_READ_REQ";
            bool parseError = false;

            GaldaRo.MtCmds.Ota.FileReadReq.Rx fileReadReqRx
                = new GaldaRo.MtCmds.Ota.FileReadReq.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    if ((data != null) && (data.Length > 0))
                    {
                        int msgIdx = 0;
                        GaldaRo.OtaCommon.ZclOTA_FileID fileIdTemp;
                        // OtaStreamToFileId signals failure through its return value, so
                        // parseError is set here to keep the later log detail from reading the
                        // unfilled fields.
                        if (!otaCommon.OtaStreamToFileId(out fileIdTemp, data, ref msgIdx))
                        {
                            parseError = true;
                        }
                        else
                        {
                            fileReadReqRx.fileId = fileIdTemp;

                            GaldaRo.AfAddrType afAddrTypeTemp = new GaldaRo.AfAddrType();
                            if (!otaCommon.OtaStreamToAfAddr(out afAddrTypeTemp, data, ref msgIdx))
                            {
                                parseError = true;
                            }
                            else
                            {
                                fileReadReqRx.afAddrType = afAddrTypeTemp;

                                // offset is the byte position in the image the client wants next;
                                // it is echoed in the reply and logged in hex and decimal, for
                                // example 0x400 (1024).
                                fileReadReqRx.offset = dataUtils.Unload32Bits(data, ref msgIdx,
                                    out parseError, false);
                                if (!parseError)
                                {
                                    fileReadReqRx.reqLen = dataUtils.Unload8Bits(data, ref msgIdx,
                                        out parseError);
                                    if (!parseError)
                                    {
                                        GaldaRo.MtCmds.Ota.FileReadRsp.Tx fileReadRspTx
                                            = new GaldaRo.MtCmds.Ota.FileReadRsp.Tx();
                                        fileReadRspTx.fileId = fileReadReqRx.fileId;
                                        fileReadRspTx.afAddrType = fileReadReqRx.afAddrType;
                                        fileReadRspTx.offset = fileReadReqRx.offset;
                                        fileReadRspTx.reqLen = fileReadReqRx.reqLen;

                                        // MtOtaFileReadRsp builds and sends the reply and consults
                                        // the abort and image callbacks; if it fails it shows its
                                        // own Tx error box, and success false then also brings up
                                        // this handler's Rx prompt.
                                        success = MtOtaFileReadRsp(fileReadRspTx);
                                    }
                                }
                            }
                        }

                    }

                    if (success)
                    {
                        // Success, Don't Need Any Response

                        // Log Succesful Indication Reception
                        success = true;
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - " + otaServerUtils.GetNodeId(fileReadReqRx.afAddrType.shortAddr) +
                        " - Offset 0x" + fileReadReqRx.offset.ToString("X") +
                        " (" + fileReadReqRx.offset.ToString() + ")";
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }

        // ===========================================================
        // OTA Next Image Request - MT_OTA_NEXT_IMG_REQ,0x01
        // ===========================================================
        public bool OtaProcessOtaGetImgReq(Byte[] data)
        {
            // Handles a client's query for a newer image. After decoding the file id, AF address,
            // options (1), hwVer (2) and the IEEE address (Z_EXTADDR_LEN bytes), it asks
            // GetNextImageCallback for a match and replies through MtOtaNextImgRsp with success
            // and the image size, with no image available, or not at all while downloads may be
            // running.
            bool success = false;
            string rxCmdText = "MT_OTA_NEXT_IMG_REQ";
            bool parseError = false;

            GaldaRo.MtCmds.Ota.NextImgReq.Rx getImgRx = new GaldaRo.MtCmds.Ota.NextImgReq.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    GaldaRo.OtaCommon.ZclOTA_FileID fileIdTemp;
                    if (!otaCommon.OtaStreamToFileId(out fileIdTemp, data, ref msgIdx))
                    {
                        parseError = true;
                    }
                    else
                    {
                        getImgRx.fileId = fileIdTemp;

                        GaldaRo.AfAddrType afAddrTypeTemp = new GaldaRo.AfAddrType();
                        if (!otaCommon.OtaStreamToAfAddr(out afAddrTypeTemp, data, ref msgIdx))
                        {
                            parseError = true;
                        }
                        else
                        {
                            getImgRx.afAddrType = afAddrTypeTemp;

                            getImgRx.options = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                            if (!parseError)
                            {
                                getImgRx.hwVer = dataUtils.Unload16Bits(data, ref msgIdx,
                                    out parseError, false);
                                if (!parseError)
                                {
                                    // Allocated to the extended address length, so UnloadDataBytes
                                    // reads exactly that many bytes for the IEEE address.
                                    getImgRx.ieee = new Byte[ZComDef.Z_EXTADDR_LEN];
                                    dataUtils.UnloadDataBytes(data, getImgRx.ieee.Length, ref msgIdx,
                                        out getImgRx.ieee, out parseError);
                                    if (!parseError)
                                    {
                                        GaldaRo.OtaCommon.ZclOTA_FileID fileId
                                            = new GaldaRo.OtaCommon.ZclOTA_FileID();
                                        // Stays false when no GetNextImageCallback is attached,
                                        // which sends such requests to the no-image branch and,
                                        // through the check below, to a failure reply.
                                        bool moreToCome = false;

                                        // The && stops at a null callback, so the no-image branch
                                        // runs in that case; the fileId filled in by the callback
                                        // becomes the reply's file id in both branches.
                                        if (GetNextImageCallback != null
                                            && GetNextImageCallback(getImgRx, out fileId, out moreToCome))
                                        {
                                            // Get Image Size
                                            UInt32 imageSize = 0;
                                            bool imageSizeOk = true;
                                            if (GetImageSizeCallback != null)
                                            {
                                                imageSize = GetImageSizeCallback(fileId);
                                                // A zero-length image sends no reply at all; success
                                                // stays false, so the Rx error prompt follows for
                                                // this request.
                                                if (imageSize == 0)
                                                {
                                                    string zmsg = "Image File Size Is Zero Length";
                                                    GuiStatusMsgCallback(zmsg);
                                                    SharedObjects.log.Write(Logging.MsgType.Warning, moduleName, zmsg);
                                                    imageSizeOk = false;
                                                }
                                            }

                                            if (imageSizeOk)
                                            {
                                                //
                                                // Do MT_OTA_NEXT_IMG_RSP - Let Callback Routine Do Anything Special
                                                // The PC SBL May Need To Wait A Moment, More Sophisticated PCs Maybe Added Later
                                                GaldaRo.MtCmds.Ota.NextImgRsp.Tx nextImageRspTx
                                                    = new GaldaRo.MtCmds.Ota.NextImgRsp.Tx();
                                                nextImageRspTx.fileId = fileId;
                                                nextImageRspTx.afAddrType = getImgRx.afAddrType;
                                                // otaSuccess makes MtOtaNextImgRsp append the 4-byte
                                                // image size and clear the client's abort flag
                                                // before sending.
                                                nextImageRspTx.status = (byte)GaldaRo.OtaCommon.OTA_IMG_RSP_STATUS.otaSuccess;
                                                nextImageRspTx.options = getImgRx.options;
                                                nextImageRspTx.imageSize = imageSize;
                                                success = MtOtaNextImgRsp(nextImageRspTx);
                                            }

                                        }
                                        else
                                        {
                                            // First See If Image Was Not Found Because Of A Current Abort Flag
                                            int downloadcount = 0;
                                            // Count of downloads currently in progress, or 0 when
                                            // no count callback is attached.
                                            if (SharedAppObjs.mtOtaMsgs.GetDownloadCountCallback != null)
                                            {
                                                downloadcount = SharedAppObjs.mtOtaMsgs.GetDownloadCountCallback();
                                            }

                                            // A failure reply is sent when nothing more is to
                                            // come, when ConfigData.sendFailMtOtaNextImageRsp
                                            // forces it, or when no download is running. Example:
                                            // moreToCome true, the flag off and two active
                                            // downloads sends nothing; moreToCome true with zero
                                            // downloads sends otaNoImageAvailable.
                                            if (!moreToCome || ConfigData.sendFailMtOtaNextImageRsp || downloadcount == 0)
                                            {
                                                GaldaRo.MtCmds.Ota.NextImgRsp.Tx nextImageRspTx
                                                    = new GaldaRo.MtCmds.Ota.NextImgRsp.Tx();
                                                nextImageRspTx.fileId = fileId;
                                                nextImageRspTx.afAddrType = getImgRx.afAddrType;
                                                nextImageRspTx.status = (byte)GaldaRo.OtaCommon.OTA_IMG_RSP_STATUS.otaNoImageAvailable;
                                                nextImageRspTx.options = getImgRx.options;
                                                // This zero is never written to the packet, because
                                                // MtOtaNextImgRsp adds the size field only for
                                                // otaSuccess.
                                                nextImageRspTx.imageSize = 0;

                                                success = MtOtaNextImgRsp(nextImageRspTx);
                                            }
                                            else
                                            {
                                                // A withheld reply is logged as a warning and still
                                                // returns true, so the client simply gets no answer
                                                // and no error prompt appears.
                                                if (moreToCome)
                                                {
                                                    string debugMainMsg = otaServerUtils.GetNodeId(getImgRx.afAddrType.shortAddr) + 
                                                        " - MT_OTA_NEXT_IMG_RSP Has Been Intentionally Suppressed To Protect Any Downloads That Maybe In Progress";
                                                    SharedObjects.log.Write(Logging.MsgType.Warning, moduleName, debugMainMsg);
                                                }
                                                
                                                // Could Just Be A Normal Download Transition, So Just Ignore, Well
                                                // Exit With 1 Info Log Message In Place
                                                success = true;

                                            }

                                        }

                                        if (success)
                                        {
                                            // Success, Don't Need Any Response

                                            // Log Succesful Data Reception
                                            success = true;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - " + otaServerUtils.GetNodeId(getImgRx.afAddrType.shortAddr);
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }


        // ===========================================================
        // OTA Status Indication - MT_OTA_STATUS_IND,0x82
        // ===========================================================
        public bool OtaProcessOtaStatusInd(Byte[] data)
        {
            // Decodes pan (2), shortAddr (2), type (1), status (1) and optional (1), a 7-byte
            // payload. Only a type equal to OtaCommon.MT_OTA_DL_COMPLETE is forwarded, to
            // DownloadCompleteIndicationCallback, but every decoded indication returns true.
            bool success = false;
            string rxCmdText = "MT_OTA_STATUS_IND";
            bool parseError = false;
            GaldaRo.MtCmds.Ota.StatusInd.Rx statusIndRx = new GaldaRo.MtCmds.Ota.StatusInd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    statusIndRx.pan = dataUtils.Unload16Bits(data, ref msgIdx,
                        out parseError, false);
                    if (!parseError)
                    {
                        statusIndRx.shortAddr = dataUtils.Unload16Bits(data, ref msgIdx,
                            out parseError, false);
                        if (!parseError)
                        {
                            statusIndRx.type = dataUtils.Unload8Bits(data, ref msgIdx,
                                out parseError);
                            if (!parseError)
                            {
                                statusIndRx.status = dataUtils.Unload8Bits(data, ref msgIdx,
                                    out parseError);
                                if (!parseError)
                                {
                                    statusIndRx.optional = dataUtils.Unload8Bits(data, ref msgIdx,
                                        out parseError);
                                    if (!parseError)
                                    {
                                        // Other indication types are logged with their node and
                                        // status and otherwise ignored.
                                        if ((DownloadCompleteIndicationCallback != null) &&
                                            (statusIndRx.type == OtaCommon.MT_OTA_DL_COMPLETE))
                                        {
                                            DownloadCompleteIndicationCallback(statusIndRx);
                                        }
                                        success = true;
                                    }
                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - " + otaServerUtils.GetNodeId(statusIndRx.shortAddr) +
                    " - Status 0x" + statusIndRx.status.ToString("X2");

                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }





        //
        // Rx - MT_RPC_SYS_OTA
        //
        public bool MtProcessSysOta(GaldaRo.MtMsg mtMsg)
        {
            // Routes OTA subsystem frames by cmd; a null or empty data array returns false before
            // dispatch and leaves no log entry, as the UTIL and DBG routers below do too.
            bool success = false;
            if (mtMsg.data != null && mtMsg.data.Length > 0)
            {
                switch (mtMsg.cmd)
                {
                case (byte)SharedAppObjs.MtSysOtaCmdId.MT_OTA_FILE_READ_REQ:
                    success = OtaProcessOtaReadFileReq(mtMsg.data);
                        break;

                case (byte)SharedAppObjs.MtSysOtaCmdId.MT_OTA_NEXT_IMG_REQ:
                    success = OtaProcessOtaGetImgReq(mtMsg.data);
                        break;

                case (byte)SharedAppObjs.MtSysOtaCmdId.MT_OTA_STATUS_IND:
                    success = OtaProcessOtaStatusInd(mtMsg.data);
                    break;

                default:
                    success = false;
                    sharedAppObjs.LogResultRxTx(success, moduleName,
                        "Rx - MtProcessSysOta Command Not Supported = 0x" + mtMsg.cmd.ToString("X2"));
                    break;

                }
            }

            return success;

        }
        #endregion

        //=============================================================
        // END - Process RPC_SYS_OTA Messages
        // MtSysOtaCmdId/Value
        // 
        //=============================================================
        //




        //=============================================================
        // Process RPC_SYS_UTIL Messages
        // MtSysUtilCmdId/Value
        // 
        // MT_UTIL_CALLBACK_SUB_CMD    (0x06)
        //=============================================================
        #region MtProcessAppMsg
        // 
        //MT_UTIL_CALLBACK_SUB_CMD command for subscription management
        // Common Routine For Subscription Managemgr
        public bool MtProcessUtilCallbackSubCmd( Byte[] data )
        {
            // Decodes the one-byte status answering a callback subscription command, where 0 means
            // registered. A non-zero status is shown on the GUI status line and logged as a
            // warning, yet the decode itself still returns true.
            bool success = false;
            string rxCmdText = "MT_UTIL_CALLBACK_SUB_CMD";
            bool parseError = false;
            GaldaRo.MtCmds.Util.CallbackSubCmd.Rx callbackRx
                = new GaldaRo.MtCmds.Util.CallbackSubCmd.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;
                    callbackRx.status = dataUtils.Unload8Bits(data, ref msgIdx, out parseError);
                    if (!parseError)
                    {
                        success = true;

                        if (callbackRx.status != 0)
                        {
                            // Data Parsed Okay
                            if (GuiStatusMsgCallback != null)
                            {
                                string debugMsg
                                    = "Cannot Register Util Callback";
                                GuiStatusMsgCallback(debugMsg);

                                // Send String To Log File
                                SharedObjects.log.Write(Logging.MsgType.Warning, moduleName,
                                    debugMsg + " - Status = 0x" + callbackRx.status.ToString("X2"));
                            }
                        }
                        else
                        {
                            // Data Parsed Okay
                            if (GuiStatusMsgCallback != null)
                            {
                                string debugMsg
                                    = "Util Callback Registered";

                                // Send String To Log File
                                SharedObjects.log.Write(Logging.MsgType.Info, moduleName,
                                    debugMsg);
                            }
                        }

                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - Status = 0x" + callbackRx.status.ToString("X2");
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;
        }
        //
        //
        // MtProcessSysUtil
        // 
        public bool MtProcessSysUtil(GaldaRo.MtMsg mtMsg)
        {
            // Only MT_UTIL_CALLBACK_SUB_CMD is decoded on the UTIL subsystem; any other cmd is
            // logged as unsupported without the prompt.
            bool success = false;
            if ((mtMsg.data != null) &&
                (mtMsg.data.Length > 0))
            {
                switch (mtMsg.cmd)
                {
                case (byte)SharedAppObjs.MtSysUtilCmdId.MT_UTIL_CALLBACK_SUB_CMD:
                    success = MtProcessUtilCallbackSubCmd(mtMsg.data);
                    break;

                default:
                    success = false;
                    sharedAppObjs.LogResultRxTx(success, moduleName,
                        "Rx - MtProcessSysUtil Command Not Supported = 0x" + mtMsg.cmd.ToString("X2"));
                    break;

                }
            }

            return success;

        }
        #endregion
        //=============================================================
        // END - Process RPC_SYS_UTIL Messages
        // MtSysUtilCmdId/Value
        // 
        // MT_UTIL_CALLBACK_SUB_CMD    (0x06)
        //=============================================================





        //=============================================================
        // Process RPC_SYS_DEBUG Messages
        // MtSysDebugCmdId/Value
        // MT_DEBUG_MSG        0x80
        //=============================================================
        #region MtProcessSysDebug

        public bool MtProcessDebugMsg(Byte[] data)
        {
            // Treats the entire payload as text: every byte is copied, converted with
            // GetAsciiStringFromBytes, and the resulting string appears only in the log line.
            bool success = false;
            string rxCmdText = "MT_DEBUG_MSG";
            string stringData = string.Empty;
            bool parseError = false;
            GaldaRo.MtCmds.Debug.Msg.Rx rxData = new GaldaRo.MtCmds.Debug.Msg.Rx();

            sharedAppObjs.LogStartRxTx(moduleName, rxStr + rxCmdText);

            try
            {
                if ((data != null) && (data.Length > 0))
                {
                    int msgIdx = 0;

                    // Sized to the whole payload, with no length field read first, so a 5-byte
                    // payload becomes a 5-character message.
                    rxData.message = new Byte[data.Length];
                    dataUtils.UnloadDataBytes(data, data.Length, ref msgIdx,
                        out rxData.message, out parseError);
                    if (!parseError)
                    {
                        success = true;
                        stringData = dataUtils.GetAsciiStringFromBytes(rxData.message);
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    RxCommandError(rxCmdText);
                }

                //
                // Trigger Rx/Tx Log Response
                //
                string extraInfo = string.Empty;
                if (!parseError)
                {
                    extraInfo = " - " + stringData;
                }
                sharedAppObjs.LogResultRxTx(success, moduleName, rxStr + rxCmdText + extraInfo);

            }
            catch (Exception ex)
            {
                string msg = "Rx Message Processing Problem" + Environment.NewLine +
                    "Command = " + rxCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        //
        // 
        // MtProcessSysDebug
        //
        public bool MtProcessSysDebug(GaldaRo.MtMsg mtMsg)
        {
            // Only MT_DEBUG_MSG is decoded on the DBG subsystem; any other cmd is logged as
            // unsupported without the prompt.
            bool success = false;
            if ((mtMsg.data != null) && (mtMsg.data.Length > 0))
            {
                switch (mtMsg.cmd)
                {
                case (byte)SharedAppObjs.MtSysDebugCmdId.MT_DEBUG_MSG:
                    success = MtProcessDebugMsg(mtMsg.data);
                    break;

                default:
                    success = false;
                    sharedAppObjs.LogResultRxTx(success, moduleName,
                        "Rx - MtProcessSysDebug Command Not Supported = 0x" + mtMsg.cmd.ToString("X2"));
                    break;

                }
            }

            return success;
        }
        #endregion
        //=============================================================
        // END - Process RPC_SYS_DEBUG Messages
        // MtSysDebugCmdId/Value
        // MT_DEBUG_MSG        0x80
        //=============================================================
        //







        //=============================================================
        // Determine The Type Of Mt Message Received
        //=============================================================
        #region ProcessResponse
        //
        // ProcessResponse
        //
        public bool ProcessResponse(GaldaRo.MtMsg mtMsg)
        {
            // Entry point for each complete received frame: the low five bits of type select the
            // subsystem router, which then picks the decoder by cmd. Example: type 0x6A masks to
            // 0x0A and goes to MtProcessSysOta, and type 0x49 masks to 0x09, the APP path. The
            // returned bool is the decoder's result.
            bool success = false;

            switch (mtMsg.type & 0x1F)
            {
            //
            // Process Commands By Subsystem
            //
    
            case (byte)MtRpcSysId.MT_RPC_SYS_SYS:
                success = MtProcessSystemMsg(mtMsg);
                break;

            case (byte)MtRpcSysId.MT_RPC_SYS_NWK:
                success = MtProcessNwk(mtMsg);
                break;

            case (byte)MtRpcSysId.MT_RPC_SYS_APP:
                success = MtProcessSysApp(mtMsg);
                break;

            case (byte)MtRpcSysId.MT_RPC_SYS_OTA:
                success = MtProcessSysOta(mtMsg);
                break;

            case (byte)MtRpcSysId.MT_RPC_SYS_UTIL:
                success = MtProcessSysUtil(mtMsg);
                break;

            case (byte)MtRpcSysId.MT_RPC_SYS_DBG:
                success = MtProcessSysDebug(mtMsg);
                break;

            // Subsystem ids without a router here are logged with their masked type and cmd and
            // return false, without the RxCommandError prompt.
            default:
                success = false;
                sharedAppObjs.LogResultRxTx(success, moduleName,
                    "Rx - ProcessResponse Command Not Supported. Type  = 0x" + (mtMsg.type & 0x1F).ToString("X2") +
                    " Command = 0x" + mtMsg.cmd.ToString("X2"));
                break;

            }

            return success;

        }
        #endregion
        //=============================================================
        // Send Commands
        //=============================================================









        #region Tx-SYS-APP-Indication&Responses

        public bool MtSendImageNotify(GaldaRo.MtCmds.OtaApp.ImageNotifyReq.Tx imageNotifyReqTx)
        {
            // Packs an image notify request into 15 bytes, type and command (1 each), dstAddr (2),
            // endpoint, payloadType and jitter (1 each), manufacturer and imageType (2 each) and
            // version (4), then sends it on the APP subsystem with the ImageNotifyReq command id.
            bool success = false;
            string txCmdText = "OTA_APP_IMAGE_NOTIFY_REQ";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                // A byte list grown by the Load calls at msgIdx; ToArray(typeof(Byte)) later turns
                // it into the payload handed to Send.
                ArrayList otaAppDataPacket = new ArrayList();
                int msgIdx = 0;
                // type and command lead the payload, the same two-byte header that MtProcessSysApp
                // strips from incoming APP frames before dispatching on the second byte.
                dataUtils.Load8Bits(ref otaAppDataPacket, ref msgIdx, imageNotifyReqTx.type,
                    out parseError);
                if (!parseError)
                {
                    dataUtils.Load8Bits(ref otaAppDataPacket, ref msgIdx, imageNotifyReqTx.command,
                        out parseError);
                    if (!parseError)
                    {
                        dataUtils.Load16Bits(ref otaAppDataPacket, ref msgIdx, imageNotifyReqTx.dstAddr,
                            out parseError, false);
                        if (!parseError)
                        {
                            dataUtils.Load8Bits(ref otaAppDataPacket, ref msgIdx,
                                imageNotifyReqTx.endpoint, out parseError);
                            if (!parseError)
                            {
                                dataUtils.Load8Bits(ref otaAppDataPacket, ref msgIdx,
                                    imageNotifyReqTx.payloadType, out parseError);
                                if (!parseError)
                                {
                                    dataUtils.Load8Bits(ref otaAppDataPacket, ref msgIdx,
                                        imageNotifyReqTx.jitter, out parseError);
                                    if (!parseError)
                                    {
                                        dataUtils.Load16Bits(ref otaAppDataPacket, ref msgIdx,
                                            imageNotifyReqTx.manufacturer, out parseError, false);
                                        if (!parseError)
                                        {
                                            dataUtils.Load16Bits(ref otaAppDataPacket, ref msgIdx,
                                                imageNotifyReqTx.imageType, out parseError, false);
                                            if (!parseError)
                                            {
                                                dataUtils.Load32Bits(ref otaAppDataPacket, ref msgIdx,
                                                    imageNotifyReqTx.version, out parseError, false);
                                                if (!parseError)
                                                {
                                                    //
                                                    // Start Message With Type
                                                    //
                                                    txCmdText = txCmdText + " - " +
                                                        otaServerUtils.GetNodeId(imageNotifyReqTx.dstAddr);

                                                    //
                                                    // Send Port Data
                                                    //
                                                    Byte[] dataBytes = (Byte[])otaAppDataPacket.ToArray(typeof(Byte));
                                                    // Send gets the subsystem and command id as separate
                                                    // bytes plus the payload; txCmdText was extended
                                                    // with the destination node first, so the node
                                                    // appears in the text passed along.
                                                    success = SharedAppObjs.mtCmdUtils.Send(
                                                        (Byte)MtRpcSysId.MT_RPC_SYS_APP,
                                                        (Byte)GaldaRo.MtCmds.OtaApp.ImageNotifyReq.Parameter.CmdID,
                                                        dataBytes, txCmdText);

                                                    if (success)
                                                    {
                                                        success = true;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    // TxCommandError only shows an error box; unlike the Rx path, it offers no
                    // port close and no queue clearing.
                    TxCommandError(txCmdText);

                }

            }
            catch (Exception ex)
            {
                // Exceptions while packing or sending are shown in an error box and turned into a
                // false return, the same handling every Tx method below uses.
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }


        public bool MtSendReadAttribute(GaldaRo.MtCmds.OtaApp.ReadAttributeReq.Tx readAttributeReqTx)
        {
            // Packs a read attribute request: type, command, dstAddr (2), endpoint, cluster (2),
            // numAttr, then numAttr 16-bit attribute ids; three ids give 8 + 3 * 2 = 14 bytes,
            // sent on the APP subsystem.
            bool success = false;
            string txCmdText = "OTA_APP_READ_ATTRIBUTE_REQ";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                ArrayList mtDataPacket = new ArrayList();
                int msgIdx = 0;

                // The cap is written back into readAttributeReqTx.numAttr, so the count byte and
                // the id loop agree and no more than OtaCommon.OTA_APP_MAX_ATTRIBUTES ids are
                // sent.
                if (readAttributeReqTx.numAttr > OtaCommon.OTA_APP_MAX_ATTRIBUTES)
                {
                    readAttributeReqTx.numAttr = OtaCommon.OTA_APP_MAX_ATTRIBUTES;
                }

                dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, readAttributeReqTx.type, out parseError);
                if (!parseError)
                {
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, readAttributeReqTx.command, out parseError);
                    if (!parseError)
                    {
                        dataUtils.Load16Bits(ref mtDataPacket, ref msgIdx, readAttributeReqTx.dstAddr, out parseError, false);
                        if (!parseError)
                        {
                            dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, readAttributeReqTx.endpoint, out parseError);
                            if (!parseError)
                            {
                                dataUtils.Load16Bits(ref mtDataPacket, ref msgIdx, readAttributeReqTx.cluster, out parseError, false);
                                if (!parseError)
                                {
                                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, readAttributeReqTx.numAttr, out parseError);
                                    if (!parseError)
                                    {
                                        // attrId must hold at least numAttr entries after the cap;
                                        // a packing failure stops the loop and leaves the message
                                        // unsent.
                                        for (int i = 0; i < readAttributeReqTx.numAttr; i++)
                                        {
                                            dataUtils.Load16Bits(ref mtDataPacket, ref msgIdx,
                                                readAttributeReqTx.attrId[i], out parseError, false);
                                            if (parseError)
                                            {
                                                break;
                                            }
                                        }
                                        if (!parseError)
                                        {
                                            txCmdText = txCmdText + " - " +
                                                otaServerUtils.GetNodeId(readAttributeReqTx.dstAddr);

                                            //
                                            // Send Port Data
                                            //
                                            Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));
                                            success = SharedAppObjs.mtCmdUtils.Send(
                                                (Byte)MtRpcSysId.MT_RPC_SYS_APP,
                                                (Byte)GaldaRo.MtCmds.OtaApp.ReadAttributeReq.Parameter.CmdID,
                                                dataBytes, txCmdText);
                                            if (success)
                                            {
                                                success = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);

                }
            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }


        public bool MtSendLeave()
        {
            // Sends a two-byte leave request whose type and command come from a new LeaveReq.Tx;
            // once Send reports success it sets leavePanInProgress, so the next reset or dongle
            // indication may start a PAN rescan.
            bool success = false;
            string txCmdText = "OTA_APP_LEAVE_REQ";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                ArrayList mtDataPacket = new ArrayList();
                int msgIdx = 0;

                GaldaRo.MtCmds.OtaApp.LeaveReq.Tx leaveReqTx = new GaldaRo.MtCmds.OtaApp.LeaveReq.Tx();
                dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, leaveReqTx.type, out parseError);
                if (!parseError)
                {
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, leaveReqTx.command, out parseError);
                    if (!parseError)
                    {
                        //
                        // Send Port Data
                        //
                        Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));
                        success = SharedAppObjs.mtCmdUtils.Send(
                            (Byte)MtRpcSysId.MT_RPC_SYS_APP,
                            (Byte)GaldaRo.MtCmds.OtaApp.LeaveReq.Parameter.CmdID,
                            dataBytes, txCmdText);
                        if (success)
                        {
                            success = true;
                            // Set only on a successful send, so a failed leave never arms the
                            // rescan logic in the reset and dongle handlers.
                            leavePanInProgress = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);

                }

            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }


        public bool MtSendJoin(GaldaRo.MtCmds.OtaApp.JoinReq.Tx joinReqTx)
        {
            // Packs a join request into 5 bytes, type, command, panId (2) and channel (1), and
            // names the target PAN in the text passed to Send.
            bool success = false;
            string txCmdText = "OTA_APP_JOIN_REQ";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                ArrayList mtDataPacket = new ArrayList();
                int msgIdx = 0;

                dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, joinReqTx.type, out parseError);
                if (!parseError)
                {
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, joinReqTx.command, out parseError);
                    if (!parseError)
                    {
                        dataUtils.Load16Bits(ref mtDataPacket, ref msgIdx, joinReqTx.panId, out parseError, false);
                        if (!parseError)
                        {
                            dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, joinReqTx.channel, out parseError);
                            if (!parseError)
                            {
                                txCmdText = txCmdText + " - " + otaServerUtils.GetPanId(joinReqTx.panId);
                                
                                //
                                // Send Port Data
                                //
                                Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));
                                success = SharedAppObjs.mtCmdUtils.Send(
                                    (Byte)MtRpcSysId.MT_RPC_SYS_APP,
                                    (Byte)GaldaRo.MtCmds.OtaApp.JoinReq.Parameter.CmdID,
                                    dataBytes, txCmdText);
                                if (success)
                                {
                                    success = true;
                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);

                }
            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }

        public bool MtDeviceDiscoveryRequest()
        {
            // Sends a two-byte discovery request, type and command, taken from a new
            // DiscoveryReq.Tx on the APP subsystem; no fields come from the caller.
            bool success = false;
            string txCmdText = "OTA_APP_DISCOVERY_REQ";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                ArrayList mtDataPacket = new ArrayList();
                int msgIdx = 0;

                GaldaRo.MtCmds.OtaApp.DiscoveryReq.Tx discoveryReqTx 
                    = new GaldaRo.MtCmds.OtaApp.DiscoveryReq.Tx();
                dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, discoveryReqTx.type, out parseError);
                if (!parseError)
                {
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx,
                        discoveryReqTx.command, out parseError);
                    if (!parseError)
                    {
                        //
                        // Send Port Data
                        //
                        Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));
                        success = SharedAppObjs.mtCmdUtils.Send(
                            (Byte)MtRpcSysId.MT_RPC_SYS_APP,
                            (Byte)GaldaRo.MtCmds.OtaApp.DiscoveryReq.Parameter.CmdID,
                            dataBytes, txCmdText);
                        if (success)
                        {
                            success = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);

                }

            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        #endregion
        //





        #region Tx-SYS-UTIL

        // Subscribe/Unsubscribe Callbacks
        public bool MtSubscribeCallback(
            GaldaRo.MtCmds.Util.CallbackSubCmd.Tx callbackSubCmdTx)
        {
            // Packs commandId (2 bytes) and action (1 byte) into a 3-byte UTIL payload;
            // MtProcessNwkNetworkNotify uses it to turn subscriptions off, and a reply with the
            // MT_UTIL_CALLBACK_SUB_CMD id is decoded by MtProcessUtilCallbackSubCmd.
            bool success = false;
            string txCmdText = "MT_UTIL_CALLBACK_SUB_CMD";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                ArrayList mtDataPacket = new ArrayList();
                int msgIdx = 0;
                dataUtils.Load16Bits(ref mtDataPacket, ref msgIdx, callbackSubCmdTx.commandId,
                    out parseError, false);
                if (!parseError)
                {
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, callbackSubCmdTx.action,
                        out parseError);
                    if (!parseError)
                    {
                        //
                        // Send Port Data
                        //
                        Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));
                        success = SharedAppObjs.mtCmdUtils.Send(
                            (Byte)MtRpcSysId.MT_RPC_SYS_UTIL,
                            (Byte)GaldaRo.MtCmds.Util.CallbackSubCmd.CmdID,
                            dataBytes, txCmdText);
                        if (success)
                        {
                            success = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);

                }
            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        #endregion



        #region Tx-SYS-NWK
        // Discover Networks



        public bool MtNetworkDiscoveryRequest(
            GaldaRo.MtCmds.Nlme.NetDiscReq.Tx netDiscReqTx)
        {
            // Packs a 32-bit channelMask and a 1-byte duration, 5 bytes, for the NWK subsystem;
            // the immediate status reply is decoded by MtProcessNwkNwkDiscReq and the PAN list
            // that follows by MtProcessNwkNetworkNotify.
            bool success = false;
            string txCmdText = "MT_NLME_NETWORK_DISCOVERY_REQ";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                ArrayList mtDataPacket = new ArrayList();
                int msgIdx = 0;

                // channelMask is loaded as a full 32-bit value before the duration byte, matching
                // the field order of the request.
                dataUtils.Load32Bits(ref mtDataPacket, ref msgIdx, netDiscReqTx.channelMask,
                    out parseError, false);
                if (!parseError)
                {
                    //
                    // Load The duration parameter
                    //
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, netDiscReqTx.duration,
                        out parseError);
                    if (!parseError)
                    {
                        //
                        // Send Port Data
                        //
                        Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));
                        success = SharedAppObjs.mtCmdUtils.Send(
                            (Byte)MtRpcSysId.MT_RPC_SYS_NWK,
                            (Byte)GaldaRo.MtCmds.Nlme.NetDiscReq.Parameter.CmdID,
                            dataBytes, txCmdText );
                        if(success)
                        {
                            success = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);
                }
            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        #endregion




        /***************************************************************
        *                          Tx MSGS-SYS-OTA
        * MT_OTA_FILE_READ_RSP  0x80 - Read File Response (to client)
        * MT_OTA_NEXT_IMG_RSP   0x81 - Get Image Response (to client)
        */
        // ===========================================================
        // OTA Read File Response - MT_OTA_FILE_READ_RSP,0x80
        // OTA server sends "chunks" of requested number of bytes to the client
        // ===========================================================
        public bool MtOtaFileReadRsp(GaldaRo.MtCmds.Ota.FileReadRsp.Tx fileReadRspTx)
        {
            // Builds and sends the answer to one block request: file id and AF address first, then
            // a status byte, the 4-byte offset, the block length byte and the block itself. The
            // abort and image callbacks decide the content; a download treated as aborted gets
            // otaAbort with offset and length 0, and AbortDownloadCallback runs only after that
            // reply was sent.
            bool success = false;
            string txCmdText = "MT_OTA_FILE_READ_RSP";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                ArrayList mtDataPacket = new ArrayList();
                int msgIdx = 0;
                if (!otaCommon.OtaFileIdToStream(fileReadRspTx.fileId, ref mtDataPacket, ref msgIdx))
                {
                    parseError = true;
                }
                // Load The afAddrType_t destination 
                else if (!otaCommon.OtaAfAddrToStream(fileReadRspTx.afAddrType, ref mtDataPacket, ref msgIdx))
                {
                    parseError = true;
                }
                else
                {
                    // Local Copies Of Updated Group Fields
                    int imageSize = 0;
                    Byte blockLen = 0;
                    // Default status when no abort applies but no block bytes were supplied,
                    // either because GetImageBlockCallback returned 0 or because none is attached.
                    Byte retValue = (Byte)OtaCommon.OTA_IMG_RSP_STATUS.otaNoImageAvailable;

                    // Check To See If Any Abort Flags Are Present, And Decide Whether To
                    // Proceed With The Download Or Not
                    if (DownloadAbortedCallback != null 
                        && !DownloadAbortedCallback(fileReadRspTx))
                    {
                        if (GetImageBlockCallback != null)
                        {
                            // The block is requested for reqLen bytes at the client's offset and
                            // placed at msgIdx + 6, which leaves room for the 1-byte status,
                            // 4-byte offset and 1-byte length loaded after this call; the callback
                            // returns how many bytes it supplied.
                            blockLen = GetImageBlockCallback(fileReadRspTx.fileId, fileReadRspTx.offset, ref mtDataPacket, msgIdx + 6, fileReadRspTx.reqLen);
                        }
                        else
                        {
                            blockLen = 0;
                        }
                        if (GetImageSizeCallback != null)
                        {
                            // The image size is not put in the packet; it is only passed on to
                            // ReadIndicationCallback for progress reporting.
                            imageSize = (int)GetImageSizeCallback(fileReadRspTx.fileId);
                        }
                        else
                        {
                            imageSize = 0;
                        }

                        if (blockLen != 0)
                        {
                            // Return Code
                            retValue = (Byte)OtaCommon.OTA_IMG_RSP_STATUS.otaSuccess;
                        }
                    }
                    else
                    {
                        // Also reached when DownloadAbortedCallback is null, because the data path
                        // needs it attached and returning false. The offset and length are zeroed,
                        // so the abort reply carries no data.
                        retValue = (Byte)OtaCommon.OTA_IMG_RSP_STATUS.otaAbort;

                        fileReadRspTx.offset = 0;
                        blockLen = 0;
                    }

                    // Return Code
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, retValue, out parseError);
                    if (!parseError)
                    {
                        // The Offset Is Always Included
                        dataUtils.Load32Bits(ref mtDataPacket, ref msgIdx, fileReadRspTx.offset,
                            out parseError, false);
                        if (!parseError)
                        {
                            // Send Data Length Or 0 Inside Of Getimageblock()
                            dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, blockLen, out parseError);
                            if (!parseError)
                            {
                                // Log Sucessful Data Packets
                                if (retValue == (Byte)OtaCommon.OTA_IMG_RSP_STATUS.otaSuccess &&
                                    ReadIndicationCallback != null)
                                {
                                    // Progress is reported only for otaSuccess replies and before
                                    // Send, so it fires even if the send then fails.
                                    ReadIndicationCallback(fileReadRspTx, blockLen, (UInt32)imageSize);
                                }

                                Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));

                                //
                                // Send Port Data
                                //
                                txCmdText = txCmdText + " - " +
                                    otaServerUtils.GetNodeId(fileReadRspTx.afAddrType.shortAddr) +
                                    " - Offset 0x" + fileReadRspTx.offset.ToString("X") +
                                    " (" + fileReadRspTx.offset.ToString() + ")";

                                success = SharedAppObjs.mtCmdUtils.Send(
                                        (Byte)MtRpcSysId.MT_RPC_SYS_OTA,
                                        (Byte)GaldaRo.MtCmds.Ota.FileReadRsp.Parameter.CmdID,
                                        dataBytes, txCmdText);
                                if (success)
                                {
                                    // Abort The Download
                                    if (retValue == (Byte)OtaCommon.OTA_IMG_RSP_STATUS.otaAbort &&
                                        AbortDownloadCallback != null)
                                    {
                                        // The abort is finalized through the callback only after
                                        // the abort reply has gone out successfully.
                                        AbortDownloadCallback(fileReadRspTx);
                                    }

                                    // No Change
                                    success = true;
                                }
                            }
                        }
                    }
                }

                // Log Failed Transmission
                if (!success)
                {
                    TxCommandError( txCmdText );
                }
            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }

        // ===========================================================
        // OTA Next Image Response - MT_OTA_NEXT_IMG_RSP,0x81
        // ===========================================================
        public bool MtOtaNextImgRsp(GaldaRo.MtCmds.Ota.NextImgRsp.Tx nextImgRspTx)
        {
            // Packs file id, AF address, status and options, plus the 4-byte image size only when
            // status is otaSuccess, so a no-image reply is 4 bytes shorter; a success reply also
            // clears the client's abort flag through ClearAbortFlagCallback before sending.
            bool success = false;
            string txCmdText = "MT_OTA_NEXT_IMG_RSP";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                int msgIdx = 0;
                ArrayList mtDataPacket = new ArrayList();
                if (!otaCommon.OtaFileIdToStream(nextImgRspTx.fileId, ref mtDataPacket, ref msgIdx))
                {
                    parseError = true;
                }
                else if (!otaCommon.OtaAfAddrToStream(nextImgRspTx.afAddrType, ref mtDataPacket, ref msgIdx))
                {
                    parseError = true;
                }
                else
                {
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, nextImgRspTx.status, out parseError);
                    if (!parseError)
                    {
                        dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, nextImgRspTx.options,
                            out parseError);
                        if (!parseError)
                        {
                            if (nextImgRspTx.status == (Byte)GaldaRo.OtaCommon.OTA_IMG_RSP_STATUS.otaSuccess)
                            {
                                dataUtils.Load32Bits(ref mtDataPacket, ref msgIdx, nextImgRspTx.imageSize,
                                    out parseError, false);
                                if (!parseError && ClearAbortFlagCallback != null)
                                {
                                    // Clearing happens before Send, so the client's abort flag is
                                    // reset even if the send then fails.
                                    ClearAbortFlagCallback(nextImgRspTx.afAddrType.shortAddr);
                                }
                            }

                            if (!parseError)
                            {
                                Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));

                                //
                                // Send Port Data
                                //
                                txCmdText = txCmdText + " - " +
                                    otaServerUtils.GetPanId(nextImgRspTx.afAddrType.panId) +
                                    " - " + otaServerUtils.GetNodeId(nextImgRspTx.afAddrType.shortAddr) +
                                    " - Status 0x" + nextImgRspTx.status.ToString("X2");

                                success = SharedAppObjs.mtCmdUtils.Send(
                                        (Byte)MtRpcSysId.MT_RPC_SYS_OTA,
                                        (Byte)GaldaRo.MtCmds.Ota.NextImgRsp.Parameter.CmdID,
                                        dataBytes, txCmdText);
                                if (success)
                                {
                                    success = true;
                                }
                            }
                        }
                    }
                }

                // Log Failed Transmission
                if (!success)
                {
                    TxCommandError( txCmdText );
                }

            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        #region MtSysOsal
        //###################################################
        // NV Interface MT Calls
        // MT_SYS_OSAL_NV_READ,MT_SYS_OSAL_NV_WRITE
        //###################################################
        //
        ///////////////////////////////
        // Send Read Request To Local Node
        ///////////////////////////////
        public bool MtSysOsalNvRead(GaldaRo.MtCmds.Sys.OsalNvRead.Tx osalNvReadTx)
        {
            // Packs the NV item id (2 bytes) and offset (1 byte) and sends them as SREQ_SYS with
            // MtMsg.TimeoutMs; the value read arrives separately through MtProcessOsalNvRead and
            // OsalNvReadRspCallback.
            bool success = false;
            string txCmdText = "MT_SYS_OSAL_NV_READ";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                int msgIdx = 0;
                ArrayList mtDataPacket = new ArrayList();

                dataUtils.Load16Bits(ref mtDataPacket, ref msgIdx ,osalNvReadTx.id, out parseError, false);
                if (!parseError)
                {

                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, osalNvReadTx.offset, out parseError);
                    if (!parseError)
                    {
                        Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));

                        txCmdText = txCmdText + " - Id 0x" + osalNvReadTx.id.ToString("X4") +
                            " - Offset 0x" + osalNvReadTx.offset.ToString("X2");
                        // success reflects only that Send returned true; the read value and its
                        // status come through the callback, not through this return value.
                        if (SharedAppObjs.mtCmdUtils.Send(
                            (byte)GaldaRo.MtTypes.SREQ_SYS,
                            (byte)GaldaRo.MtCmds.Sys.OsalNvRead.Parameter.CmdID,
                            dataBytes, txCmdText, MtMsg.TimeoutMs))
                        // Blocked Waiting For Response, Notice Delay Parameter
                        {
                            success = true;
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);

                }
            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }

        ///////////////////////////////
        // Send Write Request To Local Node
        ///////////////////////////////
        public bool MtSysOsalNvWrite(GaldaRo.MtCmds.Sys.OsalNvWrite.Tx osalNvWriteTx)
        {
            // Packs id (2), offset (1), length (1) and the value bytes, and sends them as SREQ_SYS
            // with MtMsg.TimeoutMs; the status reply is decoded by MtProcessOsalNvWrite.
            bool success = false;
            string txCmdText = "MT_SYS_OSAL_NV_WRITE";
            bool parseError = false;

            sharedAppObjs.LogStartRxTx(moduleName, txStr + txCmdText);

            try
            {
                int msgIdx = 0;
                ArrayList mtDataPacket = new ArrayList();

                dataUtils.Load16Bits(ref mtDataPacket, ref msgIdx, osalNvWriteTx.id,
                    out parseError, false);
                if (!parseError)
                {
                    dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, osalNvWriteTx.offset,
                        out parseError);
                    if (!parseError)
                    {
                        dataUtils.Load8Bits(ref mtDataPacket, ref msgIdx, osalNvWriteTx.length,
                            out parseError);
                        if (!parseError)
                        {
                            // length is not derived from value; LoadDataBytes writes whatever
                            // value holds, so the caller must keep the length byte and the value
                            // array consistent.
                            dataUtils.LoadDataBytes(ref mtDataPacket, ref msgIdx, osalNvWriteTx.value,
                                out parseError);
                            if (!parseError)
                            {
                                Byte[] dataBytes = (Byte[])mtDataPacket.ToArray(typeof(Byte));
                                
                                txCmdText = txCmdText + " - Id 0x" + osalNvWriteTx.id.ToString("X4") +
                                    " - Offset 0x" + osalNvWriteTx.offset.ToString("X2") +
                                    " - Length 0x" + osalNvWriteTx.length.ToString("X2");
                                if (SharedAppObjs.mtCmdUtils.Send(
                                    (byte)GaldaRo.MtTypes.SREQ_SYS, 
                                    (byte)GaldaRo.MtCmds.Sys.OsalNvWrite.Parameter.CmdID,
                                    dataBytes, txCmdText, MtMsg.TimeoutMs))
                                // Blocked Waiting For Response, Notice Delay Parameter
                                {
                                    success = true;
                                }
                            }
                        }
                    }
                }

                //
                // Check Success Result
                //
                if (!success)
                {
                    TxCommandError(txCmdText);

                }
            }
            catch (Exception ex)
            {
                string msg = "Tx Message Processing Problem" + Environment.NewLine +
                    "Command = " + txCmdText + Environment.NewLine + ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);

                success = false;
            }

            return success;

        }
        #endregion
        #region Common Msg Routines

        //---------------
        // TX Common Routine
        //--------------
        private void TxCommandError(string txCmdName)
        {

            // Shows a plain error box naming the command; every Tx method calls it when packing or
            // sending fails.
            string msg = "Error Sending " + txCmdName + Environment.NewLine;
            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
        }

        private void RxCommandError(string rxCmdName)
        {
            // Asks whether to close the port and clear the Rx and Tx queues, with Yes as the
            // default button; the answer is returned by UserMsgBox, so the calling decoder waits
            // for it, and Yes closes the port through SharedAppObjs.serialMgr before ioThreadMgr
            // clears the queues.
            string msg = "Error Processing Incoming " + rxCmdName + Environment.NewLine +
            "Do You Wish To Close The Port And Clear Rx & Tx Queues?" + Environment.NewLine;
            MsgBox.MsgResult result = MsgBox.MsgResult.Yes;
            result = msgBox.UserMsgBox( SharedObjects.mainWin, MsgBox.MsgTypes.Error, 
                MsgBox.MsgButtons.YesNo, MsgBox.MsgResult.Yes, msg, moduleName);
            if(result==MsgBox.MsgResult.Yes)
            {
                SharedAppObjs.serialMgr.ClosePort();
                SharedAppObjs.ioThreadMgr.ClearQueues();
            }
        }
        #endregion
    }
}
