/*
 * Runs the host side of a serial bootloader exchange. It builds and sends handshake, write, read,
 * enable, crypt and target-bootload commands through SharedAppObjs.mtCmdUtils, and ProcessResponse
 * decodes the target's replies to those commands. All transfer state lives in the shared
 * SharedAppObjs.sbControl. The handshake reply sets the bootloader revision, device type, buffer
 * length and address width there, and those values then decide how addresses are encoded, how read
 * replies are unpacked and how large each block is. ReadImageIntoMemory loads the image into
 * xferData padded with 0xff. GetNextDataSet slices it into blocks and advances addrOffset in
 * 4-byte words, and Validate-state read replies are compared back against it. Each reply handler
 * sets sendDoneEvent to release the waiting sender; on failure it also calls StopTransfer, and
 * RxCommandError closes the port and clears the I/O queues.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using GaldaRo;
using static GaldaRo.SbCmds;
using static SerialBootTool.SerialBootTool;

namespace SerialBootTool
{
	/// <summary>
	/// Holds only helper objects of its own. Every piece of protocol state is read and written
	/// through the static SharedAppObjs.sbControl, so separate SbServer instances would act on the
	/// same transfer.
	/// </summary>
	public class SbServer
	{
        public const int SB_MAX_RETRIES = 5;
        /// <summary>
        /// Upper bound applied to rwBufferLen after a good handshake. No block written or read is
        /// larger than 128 bytes, whatever maximum the target reports.
        /// </summary>
        public const uint MaxTransferSize = 128;

        /// <summary>
        /// Prefixes for log lines: replies are logged with rxStr.
        /// </summary>
        public const string rxStr = "Rx - ";
        public const string txStr = "Tx - ";

        private const string moduleName = "SbServer";

        /// <summary>
        /// Added to byte addresses sent to a CC2538 and subtracted from addresses in its read
        /// replies. Inside the tool, addresses therefore stay zero-based word offsets.
        /// </summary>
        private const uint SB_CC2538_FLASH_START_ADDR = 0x00200000;
        /// <summary>
        /// Serves three roles: the buffer length for revision 0 targets, the read length assumed in
        /// revision 0 read replies, and the unit to which the image buffer is rounded up and
        /// padded.
        /// </summary>
        private const uint SB_DEFAULT_RW_BUF_LEN = 64;
        private const byte SB_DEVICE_TYPE_UNKNOWN = 0;
        private const uint SB_PAGE_SIZE_UNKNOWN = 0;
        private const byte SB_RPC_SYS_BOOT = 0x0D;
        private const byte SB_RPC_CMD_AREQ = 0x40;
        private const byte SB_TGT_BOOTLOAD = 0x10;
        private const byte SB_MB_BOOT_APP = 0x01;
        private const byte SB_MB_WAIT_HS = 0x02;
        /// <summary>
        /// Message type byte passed to every Send call in this class.
        /// </summary>
        private const byte SbMsgType = 0x4d;
        /// <summary>
        /// Minimum mtMsg.length at which a handshake reply is unpacked as the extended header. A
        /// shorter reply is treated as revision 0.
        /// </summary>
        private const uint serialBootNewHeaderSize = 5;

        public SerialBootTool.GuiStatusMsgDelegate GuiStatusMsgCallback;

        /// <summary>
        /// The sharedAppObjs instance is used for StopTransfer and logging. Transfer state itself
        /// is reached through the static SharedAppObjs.sbControl.
        /// </summary>
        private SharedAppObjs sharedAppObjs = new SharedAppObjs();
        private DataUtils dataUtils = new DataUtils();
        private MsgBox msgBox = new MsgBox();
        private SerialBootToolUtils serialBootToolUtils = new SerialBootToolUtils();

		public SbServer ()
		{
		}

        // -----------
        // Word Align
        // -----------
        public uint WordAlign(uint address)
        {
            // Converts a byte address or count to 4-byte words by shifting right two bits, which
            // drops the low two bits. Example: 0x103 becomes 0x40.
            return (address >> 2);
        }

        // -----------
        // Byte Align
        // -----------
        public uint ByteAlign(uint address)
        {
            // Converts a word address back to bytes by shifting left two bits. Example: 0x40
            // becomes 0x100. A round trip through WordAlign is exact only for multiples of 4.
            return (address << 2);
        }

        // -------------------------------
        // Process Target's MT Response
        //   mtMsg - Incoming MT Message
        // -------------------------------
		public bool ProcessResponse(MtMsg mtMsg)
		{
			// Returns the handler's result. It returns false for an unsupported command or when a
			// handler throws.
			bool rc = false;
            // The 0x80 bit marks a synchronous response. Clearing it makes both forms of a command
            // reach the same case; for example, a cmd of 0x83 becomes 0x03.
            const byte MT_RPC_CMD_SRSP = 0x80;

			string err;

            try
            {
                // ------------------
                // Remove SRSP Flag
                // ------------------
                if ((mtMsg.cmd & MT_RPC_CMD_SRSP) == MT_RPC_CMD_SRSP)
                {
                    // Applying ~ to a byte promotes it to int and gives a negative value, so
                    // unchecked is needed to cast it back to the byte 0x7F mask.
                    mtMsg.cmd &= unchecked((byte)~MT_RPC_CMD_SRSP);
                }

                // ---------------
                // Process Packet
                // ---------------
                switch (mtMsg.cmd)
                {
                    // ------------------
                    // SB_WRITE_CMD_RSP
                    // ------------------
                    case (byte)SerialBootTool.MtCmdId.SbWriteCmd:
                        // Every handler receives ref SharedAppObjs.sbControl. Inside a handler,
                        // sbControl and SharedAppObjs.sbControl therefore name the same storage,
                        // and a write through either is seen through the other.
                        rc = this.ProcessWriteRsp(mtMsg, ref SharedAppObjs.sbControl);
                        break;

                    // ------------------
                    // SB_READ_CMD_RSP
                    // ------------------
                    case (byte)SerialBootTool.MtCmdId.SbReadCmd:
                        rc = this.ProcessReadRsp(mtMsg, ref SharedAppObjs.sbControl);
                        break;

                    // ------------------
                    // SB_ENABLE_CMD_RSP
                    // ------------------
                    case (byte)SerialBootTool.MtCmdId.SbEnableCmd:
                        rc = this.ProcessEnableRsp(mtMsg, ref SharedAppObjs.sbControl);
                        break;

                    // ---------------------
                    // SB_HANDSHAKE_CMD_RSP
                    // ---------------------
                    case (byte)SerialBootTool.MtCmdId.SbHandshakeCmd:
                        rc = this.ProcessHandshakeRsp(mtMsg, ref SharedAppObjs.sbControl);
                        break;

                    // ------------------
                    // SB_CRYPT_CMD_RSP
                    // ------------------
                    case (byte)SerialBootTool.MtCmdId.SbCryptCmd:
                        rc = this.ProcessCryptRsp(mtMsg, ref SharedAppObjs.sbControl);
                        break;

				    // --------------------------------------------------
                    // Error - ProcessResponse Command Not Supported
				    // --------------------------------------------------
				    default:
					    // Only the low five bits of the type are logged. rc is still false at this
					    // point, so the line is logged as a failure.
					    sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + "ProcessResponse Command Not Supported. Type  = 0x" + (mtMsg.type & 0x1f).ToString("X2") + " Command = 0x" + mtMsg.cmd.ToString("X2"));
					    rc = false;
					    break;
				}

		    }
            catch (Exception ex)
            {
                // ------------------
                // Abort Transfer
                // ------------------
                sharedAppObjs.StopTransfer(SbControl.Result.ResponseFailure);

			    // Any exception thrown by a handler aborts the transfer with ResponseFailure and
			    // reports the type, command and exception text. This path does not set
			    // sendDoneEvent itself.
			    err = "Process Response Problem" + Environment.NewLine
                        + "Type  = 0x" + (mtMsg.type & 0x1f).ToString("X2") + Environment.NewLine 
                        + "Command = 0x" + mtMsg.cmd.ToString("X2") + Environment.NewLine 
                        + ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, err, moduleName);

                rc = false;
            }

            return (rc);
		}

        // --------------------------------
        // Process SB_WRITE_CMD Response
        //   mtMsg - Incoming MT Message
        // --------------------------------
        private bool ProcessWriteRsp(MtMsg mtMsg, ref SbControl sbControl)
        {
            // A write reply counts only in the Write state. Status 0 sets sendDoneEvent so the
            // next block can go out. A nonzero status stops the transfer with DeviceResponseError
            // and shows the firmware status text.
            bool rc = false;
            string cmdName = "SB_WRITE_CMD";
            int index = 0;
            bool dataErr = false;
            Write.Rx writeRx = new Write.Rx();
            string mBoxStr;

            // -------------------------------------
            // Check RPC Response For Error Status
            // -------------------------------------
            if (sbControl.state == SbControl.ServerState.Write)
            {
                // ----------------------------------------------------------
                // Unpack Status From Data
                // ----------------------------------------------------------
                writeRx.status = dataUtils.Unload8Bits(mtMsg.data, ref index, ref dataErr);
                // dataErr means the status byte could not be unloaded, for example from empty
                // data. rc stays false, and RxCommandError below then closes the port.
                if (!dataErr)
                {
                    // ----------------------------
                    // Check Write Response Status
                    // ----------------------------
                    if (writeRx.status != 0)
                    {
                        // -------------------------------------------------------
                        // Failure
                        // -------------------------------------------------------
                        sharedAppObjs.StopTransfer(SbControl.Result.DeviceResponseError);
                        // The event is set on failure as well as on success, so whatever waits on
                        // it is released either way and can see the stopped transfer.
                        SharedAppObjs.sbControl.sendDoneEvent.Set();
                        
                        mBoxStr = "Write Command Fail Code Received" + Environment.NewLine
                                    + serialBootToolUtils.GetFwStatusStr((SbControl.FwStatus) writeRx.status) + Environment.NewLine;

                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);
                        
                        rc = false;
                    }
                    else
                    {
                        {
                            // -------------------------------------------------------
                            // Success: Set Event To Continue
                            // -------------------------------------------------------
                            SharedAppObjs.sbControl.sendDoneEvent.Set();

                            rc = true;
                        }
                    }
                }
                    // ---------
                    // Error
                    // ---------
                else
                {
                    rc = false;
                }
            }
            else
            {
                // ---------
                // Error
                // ---------
                rc = true;
                // A write reply outside the Write state is only logged. rc is true, so
                // RxCommandError does not run, the port stays open and no event is set.
                sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + "Write Response Received When Not In Write State State = " + GetServerStateStr(SharedAppObjs.sbControl.state));
            }

            if (!rc)
            {
                this.RxCommandError(cmdName);
            }

            // The status is added to the log only when it was unpacked. Otherwise writeRx.status
            // still holds its default value.
            string errInfo = string.Empty;
            if (!dataErr)
            {
                errInfo = " - Status = 0x" + writeRx.status.ToString("X2");
            }
            sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + cmdName + errInfo);

            return (rc);
        }

        // ----------------------------------------
        // Process SB_READ_CMD_CMD Response
        //   mtMsg - Incoming MT Message
        // ----------------------------------------
        private bool ProcessReadRsp(MtMsg mtMsg, ref SbControl sbControl)
        {
            // Unpacks status, address and length, then acts by server state. In Validate the data
            // is compared with the image; in ReadEncrypt the signature bytes are collected; any
            // other state stops the transfer. Every path ends at ProcessReadRspError for error
            // handling and logging.
            bool rc = false;
            string cmdName = "SB_READ_CMD";
            int index = 0;
            bool dataErr = false;
            Read.Rx readRx = new Read.Rx();
            string mBoxStr;

            // ---------------------------------------------------------------------
            // Unpack Length, Address & Status From Data And Update Log Display
            // ---------------------------------------------------------------------
            readRx.status = this.dataUtils.Unload8Bits(mtMsg.data, ref index, ref dataErr);
            if (!dataErr)
            {
                // ----------------------------
                // Check Read Response Status
                // ----------------------------
                if (readRx.status != 0)
                {
                    //
                    // Incoming Read ReadEncrypt Status Failure is OK
                    //

                    // Handle Device's Signature Phase
                    if (sbControl.state == SbControl.ServerState.ReadEncrypt)
                    {
                        // In ReadEncrypt, a nonzero status marks the end of the signature read. It
                        // counts as success: the transfer is stopped with Success and rc is true,
                        // so the port stays open.
                        sharedAppObjs.StopTransfer(SbControl.Result.Success);
                        SharedAppObjs.sbControl.sendDoneEvent.Set();
                        rc = true;
                    }
                    else
                    {
                        // -------------------------------------------------------
                        // Failure
                        // -------------------------------------------------------
                        sharedAppObjs.StopTransfer(SbControl.Result.DeviceResponseError);
                        SharedAppObjs.sbControl.sendDoneEvent.Set();
                        mBoxStr = "Read Command Fail Code Received" + Environment.NewLine
                                    + serialBootToolUtils.GetFwStatusStr((SbControl.FwStatus) readRx.status) + Environment.NewLine;
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);
                        rc = false;
                    }
                }
                else
                {
                    // -----------------------------------------------------
                    // Success: Unpack Address & Length
                    // -----------------------------------------------------
                    if (sbControl.bootloaderRev > 0)
                    {
                        // Revision 1 and later replies carry a 32-bit address and then a 32-bit
                        // length after the status byte. A short buffer sets dataErr and skips to
                        // the error label.
                        readRx.address = dataUtils.Unload32Bits(mtMsg.data, ref index, ref dataErr, false);
                        if (dataErr)
                        {
                            goto ProcessReadRspError;
                        }
                        if (sbControl.deviceType == SbControl.DeviceType.CC2538)
                        {
                            // A CC2538 reports a byte address in its flash space. Subtracting the
                            // base and shifting gives the word offset kept in addrOffset. Example:
                            // 0x00200100 gives 0x100, then 0x40.
                            readRx.address -= SB_CC2538_FLASH_START_ADDR;
                            readRx.address = this.WordAlign(readRx.address);
                        }

                        readRx.length = dataUtils.Unload32Bits(mtMsg.data, ref index, ref dataErr, false);
                        if (dataErr)
                        {
                            goto ProcessReadRspError;
                        }
                    }
                    else
                    {
                        // A revision 0 reply carries only a 16-bit address and no length, so the
                        // length is taken as 64.
                        readRx.address = (uint) dataUtils.Unload16Bits(mtMsg.data, ref index, ref dataErr, false);
                        if (dataErr)
                        {
                            goto ProcessReadRspError;
                        }

                        readRx.length = SB_DEFAULT_RW_BUF_LEN;
                    }

                    // -------------------------
                    // Handle Verify Or Encrypt
                    // -------------------------
                    if (sbControl.state == SbControl.ServerState.Validate)
                    {
                        // -------------------
                        // Handle CC2538
                        // -------------------
                        uint rcvDataLen = readRx.length;
                        // For a CC2538, the data count is mtMsg.length minus the bytes already
                        // consumed. After status, address and length, index is 9, so a length of
                        // 73 gives 64 data bytes.
                        if (sbControl.deviceType == SbControl.DeviceType.CC2538)
                        {
                            uint ccIndex = (uint) index; 
                            rcvDataLen = mtMsg.length - ccIndex;
                        }

                        // The buffer has the requested length. If a CC2538 returned fewer bytes,
                        // the rest is set to 0xff so it lines up with the 0xff-padded image. If
                        // more bytes arrived than requested, Array.Copy throws and the catch stops
                        // the transfer with ValidateFailed.
                        byte[] xferData = new byte[readRx.length];
                        try
                        {
                            Array.Copy(mtMsg.data, (long) index, xferData, 0, (long) rcvDataLen);
                            
                            // -------------------------------------------
                            // Pad with 0xff for 4 byte word boundary
                            // -------------------------------------------
                            for (uint pad = rcvDataLen; pad < readRx.length; pad++)
                            {
                                xferData[pad] = 0xff;
                            }
                        }
                        catch (Exception ex)
                        {
                            // ---------------------
                            // Failure: Abort
                            // ---------------------
                            sharedAppObjs.StopTransfer(SbControl.Result.ValidateFailed);
                            SharedAppObjs.sbControl.sendDoneEvent.Set();
                            
                            mBoxStr = "Image Validation Data Error" + Environment.NewLine
                                        + ex.Message + Environment.NewLine;

                            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                            rc = false;

                            goto ProcessReadRspError;
                        }

                        // Only rcvDataLen bytes are compared, not the whole buffer. When
                        // verification fails, the sbControl.result it set becomes the reason
                        // passed to StopTransfer.
                        rc = this.VerifyDataSet(readRx.address, xferData, rcvDataLen, ref SharedAppObjs.sbControl);
                        if (!rc)
                        {
                            sharedAppObjs.StopTransfer(sbControl.result);
                        }
                   
                        // Set on both outcomes. The sender then either goes on to the next read or
                        // finds the transfer stopped.
                        SharedAppObjs.sbControl.sendDoneEvent.Set();
                    }
                    else if (sbControl.state == SbControl.ServerState.ReadEncrypt)
                    {
                        // ----------------------------------
                        // Check Rx Signature Read Complete
                        // ----------------------------------
                        if (readRx.status != 0)
                        {
                            sharedAppObjs.StopTransfer(SbControl.Result.Success);
                            SharedAppObjs.sbControl.sendDoneEvent.Set();

                            goto ProcessReadRspError;
                        }

                        // -----------------
                        // Verify Address
                        // -----------------
                        if (sbControl.addrOffset != readRx.address)
                        {
                            sharedAppObjs.StopTransfer(SbControl.Result.Failure);
                            SharedAppObjs.sbControl.sendDoneEvent.Set();
                            sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + "Read Encrypt Response Received With The Wrong Address"  + Environment.NewLine
                                + " Address = 0x" + sbControl.addrOffset.ToString("X8") + Environment.NewLine
                                + " Rx Address = 0x" + readRx.address.ToString("X8"));

                            goto ProcessReadRspError;
                        }

                        // -------------------------
                        // Handle Signature Bytes
                        // -------------------------
                        byte[] xferData = new byte[readRx.length];
                        try
                        {
                            // Signature bytes are appended in arrival order. encryptData is
                            // created on the first block. A reply shorter than readRx.length makes
                            // the copy throw into the catch.
                            Array.Copy(mtMsg.data, (long) index, xferData, 0, (long) readRx.length);
                            if (SharedAppObjs.sbControl.encryptData == null)
                            {
                                SharedAppObjs.sbControl.encryptData = new ArrayList();
                            }
                            SharedAppObjs.sbControl.encryptData.AddRange(xferData);
                        }
                        catch (Exception ex)
                        {
                            // ---------------------
                            // Failure: Abort
                            // ---------------------
                            sharedAppObjs.StopTransfer(SbControl.Result.ValidateFailed);
                            SharedAppObjs.sbControl.sendDoneEvent.Set();

                            mBoxStr = "Encrypt Data Error" + Environment.NewLine
                                        + ex.Message + Environment.NewLine;

                            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                            rc = false;

                            goto ProcessReadRspError;
                        }

                        SharedAppObjs.sbControl.sendDoneEvent.Set();
                    }
                    else
                    {
                        // -------------------------
                        // Failure
                        // -------------------------
                        sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + "Read Response Received When Not In Proper State State = " + GetServerStateStr(sbControl.state));
                        // A read reply in any other state stops the transfer with Failure. rc is
                        // set to true, so the port is not closed.
                        sharedAppObjs.StopTransfer(SbControl.Result.Failure);
                        SharedAppObjs.sbControl.sendDoneEvent.Set();
                        rc = true;
                        goto ProcessReadRspError;
                    }

                    rc = true;
                }
            }
            else
            {
                // ---------
                // Error
                // ---------
                rc = false;
            }

    // All paths join here. RxCommandError runs only when rc is false, and the status appears in
    // the log only if it was unpacked.
    ProcessReadRspError:

            // ---------------
            // Process Error
            // ---------------
            if (!rc)
            {
                this.RxCommandError(cmdName);
            }

            string errInfo = string.Empty;
            if (!dataErr)
            {
                errInfo = " - Status = 0x" + readRx.status.ToString("X2");
            }
            sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + cmdName + errInfo);

            return (rc);
        }

        // -----------------------------------------
        // Process SB_ENABLE_CMD Response
        //   mtMsg - Incoming MT Message
        // -----------------------------------------
		private bool ProcessEnableRsp(MtMsg mtMsg, ref SbControl sbControl)
		{
			// Status 0 is a success in any state, but only the Enable state records Success and
			// releases sendDoneEvent. In other states it just returns true. A nonzero status stops
			// the transfer with DeviceResponseError.
			bool rc = false;
			string cmdName = "SB_ENABLE_CMD";
			int index = 0;
			bool dataErr = false;
			Enable.Rx enableRx = new Enable.Rx();
            string mBoxStr;

            // -------------------------------------
            // Check RPC Response For Error Status
            // -------------------------------------
            enableRx.status = dataUtils.Unload8Bits(mtMsg.data, ref index, ref dataErr);
            if (!dataErr)
            {
                // ----------------------------
                // Check Enable Response Status
                // ----------------------------
                if (enableRx.status != 0)
                {
                    // -------------------------------------------------------
                    // Failure
                    // -------------------------------------------------------
                    sharedAppObjs.StopTransfer(SbControl.Result.DeviceResponseError);
                    SharedAppObjs.sbControl.sendDoneEvent.Set();

                    mBoxStr = "Enable Command Fail Code Received" + Environment.NewLine
                                + serialBootToolUtils.GetFwStatusStr((SbControl.FwStatus) enableRx.status) + Environment.NewLine;

                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                    rc = false;
                }
                else
                {
                    // -------------------------------------------------------
                    // Success: Set Event To Continue Encrypt Or Restart App
                    // -------------------------------------------------------
                    if (sbControl.state == SbControl.ServerState.Enable)
                    {
                        // The result is set directly instead of through StopTransfer, so the
                        // transfer is not stopped here.
                        sbControl.result = SbControl.Result.Success;
                        SharedAppObjs.sbControl.sendDoneEvent.Set();
                    }
                    rc = true;
                }
            }
                // ---------
                // Error
                // ---------
            else
            {
                rc = false;
            }

            if (!rc)
            {
                this.RxCommandError(cmdName);
            }

            string errInfo = string.Empty;
            if (!dataErr)
            {
                errInfo = " - Status = 0x" + enableRx.status.ToString("X2");
            }
            sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + cmdName + errInfo);

            return rc;
        }

        // ---
        // Process SB_HANDSHAKE_CMD Response
        //   mtMsg - Incoming MT Message
        // ---
        private bool ProcessHandshakeRsp(MtMsg mtMsg, ref SbControl sbControl)
        {
            // Reads the target's capabilities and fills sbControl with them. Later address
            // encoding, block sizing and read decoding all depend on these values. Unpacking
            // happens only in the Handshake state.
            bool rc = false;
            string cmdName = "SB_HANDSHAKE_CMD";
            int index = 0;
            bool dataErr = false;
            Handshake.Rx handshakeRx = new Handshake.Rx();
            string mBoxStr;

            // Outside the Handshake state nothing is unpacked and dataErr stays false. The code
            // below still clamps rwBufferLen and returns true, but it does not set the event.
            if (sbControl.state == SbControl.ServerState.Handshake)
            {
                // ----------------------------------------------------------
                // Unpack Status From Data
                // ----------------------------------------------------------
                handshakeRx.status = dataUtils.Unload8Bits(mtMsg.data, ref index, ref dataErr);
                if (dataErr)
                {
                    goto HandshakeError;
                }

                // Check Handshake Response Status
                if (handshakeRx.status != 0)
                {
                    // -------------------------------------------------------
                    // Failure
                    // -------------------------------------------------------
                    sharedAppObjs.StopTransfer(SbControl.Result.DeviceResponseError);
                    SharedAppObjs.sbControl.sendDoneEvent.Set();

                    mBoxStr = "Handshake Command Fail Code Received" + Environment.NewLine
                                + serialBootToolUtils.GetFwStatusStr((SbControl.FwStatus) handshakeRx.status) + Environment.NewLine;

                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                    rc = false;
                    goto HandshakeError;
                }
                else
                {
                    // ---------------------------------------------------------
                    // Unpack Bootload Header Version If Data Present In Packet
                    // ---------------------------------------------------------
                    if (mtMsg.length >= serialBootNewHeaderSize)
                    {
                        // -----------------
                        // Unload Header
                        // -----------------
                        handshakeRx.bootloaderRev = dataUtils.Unload32Bits(mtMsg.data, ref index, ref dataErr, false);
                        if (dataErr)
                        {
                            goto HandshakeError;
                        }

                        handshakeRx.deviceType = dataUtils.Unload8Bits(mtMsg.data, ref index, ref dataErr);
                        if (dataErr)
                        {
                            goto HandshakeError;
                        }

                        handshakeRx.maxDataLen = dataUtils.Unload32Bits(mtMsg.data, ref index, ref dataErr, false);
                        if (dataErr)
                        {
                            goto HandshakeError;
                        }

                        handshakeRx.pageSize = dataUtils.Unload32Bits(mtMsg.data, ref index, ref dataErr, false);
                        if (dataErr)
                        {
                            goto HandshakeError;
                        }

                        sbControl.bootloaderRev = handshakeRx.bootloaderRev;
                    }
                    else
                    {
                        // Original Bootloader Header
                        sbControl.bootloaderRev = 0;
                    }

                    // ----------------
                    // Update Control
                    // ----------------
                    switch (sbControl.bootloaderRev)
                    {
                        // A revision 0 target gets a 64-byte buffer, an unknown type and page
                        // size, and 2-byte address fields. AddAddressLength and VerifyDataSet both
                        // rely on that address width.
                        case 0:
                            sbControl.deviceType = SbControl.DeviceType.Unknown;
                            sbControl.rwBufferLen = SB_DEFAULT_RW_BUF_LEN;
                            sbControl.devicePageSize = SB_PAGE_SIZE_UNKNOWN;
                            sbControl.addrFieldLen = 2;
                            break;

                        // The target's own values are used with 4-byte address fields. rwBufferLen
                        // can still be cut down by the clamp below.
                        case 1:
                            sbControl.deviceType = (SbControl.DeviceType)handshakeRx.deviceType;
                            sbControl.rwBufferLen = handshakeRx.maxDataLen;
                            sbControl.devicePageSize = handshakeRx.pageSize;
                            sbControl.addrFieldLen = 4;
                            break;

                        // An unknown revision stops the transfer. Setting dataErr skips the clamp
                        // and the success step, so rc stays false and RxCommandError runs.
                        default:
                            sharedAppObjs.StopTransfer(SbControl.Result.UnknownBootloadHeader);
                            SharedAppObjs.sbControl.sendDoneEvent.Set();

                            mBoxStr = "Unknown Version Of Bootloader Header"
                                        + Environment.NewLine
                                        + "Version = " + sbControl.bootloaderRev.ToString()
                                        + Environment.NewLine;

                            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);
                            dataErr = true;
                            break;
                    }

                    // These values are logged before the MaxTransferSize clamp, so the buffer
                    // length shown can be larger than the one used.
                    string logInfoStr = "Bootload Header Info ->"
                                        + " - Boot Loader Revision = " + sbControl.bootloaderRev.ToString()
                                        + " - Device Type = " + sbControl.deviceType.ToString()
                                        + " - RW Buffer Length = " + sbControl.rwBufferLen.ToString()
                                        + " - Device Page Size = " + sbControl.devicePageSize.ToString()
                                        + " - Address Field Length = " + sbControl.addrFieldLen.ToString();

                    SharedObjects.log.Write(Logging.MsgType.Info, moduleName, logInfoStr);
                }
            }

            // Example: a target that reports a maxDataLen of 256 triggers the warning, and
            // rwBufferLen becomes 128.
            if (!dataErr)
            {
                // --------------------------------
                // Restrict Buffer Size If Needed
                // --------------------------------
                if (sbControl.rwBufferLen > MaxTransferSize)
                {
                    string bufLenInfo = "Requested RwBufferLength ("
                                        + sbControl.rwBufferLen.ToString() + ") Exceeds MT Maximum Message Length, "
                                        + "Using MaxTransferSize ("
                                        + MaxTransferSize.ToString() + ")";

                    SharedObjects.log.Write(Logging.MsgType.Warning, moduleName, bufLenInfo);

                    sbControl.rwBufferLen = MaxTransferSize;
                }

                rc = true;

                // ---------------
                // Signal Upcall
                // ---------------
                // Only after the clamp above, so the first write is no longer than the rest.
                if (sbControl.state == SbControl.ServerState.Handshake)
                {
                    SharedAppObjs.sbControl.sendDoneEvent.Set();
                }
            }

            // Unlike the other handlers, errInfo stays empty, so the handshake log line never
            // shows a status byte.
            HandshakeError:
            if (!rc)
            {
                this.RxCommandError(cmdName);
            }

            string errInfo = string.Empty;
            sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + cmdName + errInfo);

            return rc;
        }

        // ---
        // Process SB_CRYPT_CMD Response
        //   mtMsg - Incoming MT Message
        // ---
        private bool ProcessCryptRsp(MtMsg mtMsg, ref SbControl sbControl)
        {
            // A status of 0 is followed by Crypt.signatureLength signature bytes. On success they
            // are only written to the debug log and are not stored in sbControl.
            bool rc = false;
            string cmdName = "SB_CRYPT_CMD";
            int index = 0;
            bool dataErr = false;
            Crypt.Rx cryptRx = new Crypt.Rx();
            string mBoxStr;

            cryptRx.status = dataUtils.Unload8Bits(mtMsg.data, ref index, ref dataErr);
            if (!dataErr)
            {
                // Check Crypt Response Status
                if (cryptRx.status != 0)
                {
                    // -------------------------------------------------------
                    // Failure
                    // -------------------------------------------------------
                    sharedAppObjs.StopTransfer(SbControl.Result.DeviceResponseError);
                    SharedAppObjs.sbControl.sendDoneEvent.Set();

                    mBoxStr = "Crypt Command Fail Code Received" + Environment.NewLine
                                + serialBootToolUtils.GetFwStatusStr((SbControl.FwStatus) cryptRx.status) + Environment.NewLine;

                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                    rc = false;
                }
                else
                {
                    // -----------------------
                    // Unload Signature Bytes
                    // -----------------------
                    dataUtils.UnloadDataBytes(mtMsg.data, Crypt.signatureLength, ref index, ref cryptRx.signature, ref dataErr);
                    // If the signature bytes are short, dataErr is set and rc stays false. This
                    // path neither sets the event nor stops the transfer; only RxCommandError
                    // runs.
                    if (!dataErr)
                    {
                        SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, 
                            "Signature Bytes" + Environment.NewLine
                            + this.dataUtils.GetStringFromBytes(cryptRx.signature, " ", false));

                        // ------------------------
                        // Set Event To Read Data
                        // ------------------------
                        SharedAppObjs.sbControl.sendDoneEvent.Set();

                        rc = true;
                    }
                }
            }
            else
            {
                // ---------
                // Error
                // ---------
                rc = false;
            }

            if (!rc)
            {
                this.RxCommandError(cmdName);
            }

            string errInfo = string.Empty;
            if (!dataErr)
            {
                errInfo = " - Status = 0x" + cryptRx.status.ToString("X2");
            }
            sharedAppObjs.LogResultRxTx(rc, moduleName, rxStr + cmdName + errInfo);

            return (rc);
        }

        // --------------------------
        // Get Next Packet Of Data
        // --------------------------
        public bool GetNextDataSet(ref SbControl sbControl, out byte[] data)
        {
            // Produces the next block of the image and advances seqNum and addrOffset together.
            // seqNum is counted in blocks and addrOffset in words. Returns false with a message
            // box if anything throws.
            uint transferLen;

            bool rc = true;

            data = null;

            try
            {
                // ----------------
                // Update Sequence
                // ----------------
                sbControl.seqNum++;

                // --------------------------------------------------
                // Update Address Offset
                // --------------------------------------------------
                if (sbControl.seqNum == 0)
                {
                    // seqNum is incremented before this test, so addrOffset resets to 0 only when
                    // the incremented value is 0. Otherwise it advances by rwBufferLen in words;
                    // for example, 128 bytes add 32.
                    sbControl.addrOffset = 0;
                }
                else
                {
                    sbControl.addrOffset += this.WordAlign(sbControl.rwBufferLen);
                }

                // ---------------------------------------------
                // See If Read Ahead Len Goes Beyond Image Len
                // ---------------------------------------------
                transferLen = sbControl.rwBufferLen;
                // The byte start of this block. Example: seqNum 2 with a 64-byte buffer starts at
                // byte 128, which is word 32.
                uint addrBegin = sbControl.seqNum * sbControl.rwBufferLen;
                // When less than a full block remains, the unsigned difference wraps, and the cast
                // to long makes it negative. Example: a 192-byte image, 128-byte buffer and seqNum
                // 1 give 192-128-128, so 64 bytes are sent.
                if ((long)((ulong)sbControl.xferData.Length - (ulong)addrBegin - (ulong)transferLen) <= 0)
                {
                    transferLen = (uint)((ulong)sbControl.xferData.Length - (ulong)addrBegin);
                }

                // -------------------
                // Handle Bootloader
                // -------------------
                if (sbControl.bootloaderRev > 0)
                {
                    // ------------------------------------------------
                    // Strip Appened 0xff From Raw Program Flash Data
                    // ------------------------------------------------
                    uint addrEnd = addrBegin + transferLen - 1;
                    // For revision 1 and later, trailing 0xff bytes in the block are not sent,
                    // including padding from ReadImageIntoMemory. A 128-byte block ending in ten
                    // 0xff bytes sends 118. addrOffset still advances by the full buffer length.
                    while (transferLen > 0 && sbControl.xferData[addrEnd] == 0xff)
                    {
                        transferLen--;
                        addrEnd--;
                    }
                    if (transferLen > 0)
                    {
                        data = new byte[transferLen];
                    }
                    else
                    {
                        // ---------------------------------------------------
                        // Don't Leave Packet (SOP, LEN, CMD, FCS) Empty
                        // ---------------------------------------------------
                        transferLen = 1;
                        byte[] transferData = { 0xff };
                        data = transferData;
                    }
                }
                else
                {
                    // Revision 0 always sends the full transferLen, padding included.
                    data = new byte[transferLen];
                }

                // ---------------------------------------
                // Copy Data And Update Address & Number
                // ---------------------------------------
                Array.Copy(sbControl.xferData, (long) addrBegin, data, 0, (long) transferLen);
            }
            catch (Exception ex)
            {
                // When this path is taken, data can be null or unfilled. The return value is the
                // only signal of failure.
                string mBoxStr = "Problem Getting The Next Set Of Data" + Environment.NewLine
                                    + ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                rc = false;
            }

            return (rc);
        }

        // -------------------------
        // Verify Incoming Data Set
        // -------------------------
        private bool VerifyDataSet(uint address, byte[] data, uint length, ref SbControl sbControl)
        {
            // Checks the address, then the length (except on a CC2538), then the bytes against the
            // image at addrOffset. A check failure sets sbControl.result, which the caller passes
            // to StopTransfer. A thrown exception returns false and leaves result as it was.
            bool rc = true;

            try
            {
                // ---------------------
                // Verify Address
                // ---------------------
                uint truncAddress = sbControl.addrOffset;
                // A revision 0 reply has a 16-bit address, so only the low 16 bits of addrOffset
                // are compared. Example: 0x12345 is compared as 0x2345.
                if (sbControl.bootloaderRev == 0)
                {
                    truncAddress &= (uint)0xffff;
                }
                if (truncAddress != address)
                {
                    string mBoxStr = "Verify Address Mismatch" + Environment.NewLine
                                        + "Truncated Address = 0x" + truncAddress.ToString("X8") + Environment.NewLine
                                        + "Address = 0x" + (address * 4).ToString("X8") + Environment.NewLine;

                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                    sbControl.result = SbControl.Result.VerifyAddrMismatch;
                    rc = false;
                    goto Verify_Exit;
                }

                // ---------------------
                // Verify Length
                // ---------------------
                // The last block is only what is left of the image, the length SendRead asked for.
                if (length != Math.Min(sbControl.rwBufferLen, (uint)sbControl.xferData.Length - ByteAlign(sbControl.addrOffset)) && sbControl.deviceType != SbControl.DeviceType.CC2538)
                {
                    // Example: with a 192-byte image, a 128-byte buffer and addrOffset 32 words,
                    // the expected length is 64, so a 64-byte reply passes and a 128-byte one
                    // lands here.
                    string mBoxStr = "Verify Buffer Length Mismatch" + Environment.NewLine
                                        + "Address = 0x" + (address * 4).ToString("X8") + Environment.NewLine
                                        + "Length = 0x" + length.ToString("X8") + Environment.NewLine
                                        + "Buffer Length = 0x" + sbControl.rwBufferLen.ToString("X8") + Environment.NewLine;

                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                    sbControl.result = SbControl.Result.VerifyBufLenMismatch;
                    rc = false;
                    goto Verify_Exit;
                }

                // 
                // Program Memory Processing
                //
                int skipResetVectorCnt = 0;

                // This flag affects only the block at offset 0. There, the first 3 bytes are left
                // out of both sides of the comparison.
                if ((sbControl.noResetVectorVerify) && (sbControl.addrOffset == 0))
                {
                    skipResetVectorCnt = 3;     // Skip The Reset Vector Bytes
                }
                else
                {
                    skipResetVectorCnt = 0;
                }

                // -------------------------------
                // Extract Data For Compare
                // -------------------------------
                byte[] extractRcvData = new byte[length - skipResetVectorCnt];
                // Both slices hold length minus skip bytes. The image slice starts at addrOffset
                // times 4 plus skip; for example, addrOffset 16 starts at byte 64.
                Array.Copy(data, (long)skipResetVectorCnt, extractRcvData, 0, (long)(length - skipResetVectorCnt));

                byte[] extractXmitData = new byte[length - skipResetVectorCnt];
                Array.Copy(sbControl.xferData, (long) (ByteAlign(sbControl.addrOffset) + skipResetVectorCnt), extractXmitData, 0, (long)(length - skipResetVectorCnt));

                // -------------------------
                // Compare Bytes
                // -------------------------
                if (!this.dataUtils.ArrayEquals(extractRcvData, extractXmitData))
                {
                    string mBoxStr =  "Verify Data Mismatch" + Environment.NewLine
                                        + "Address = 0x" + (address * 4).ToString("X8") + Environment.NewLine;

                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                    sbControl.result = SbControl.Result.VerifyDataMismatch;
                    rc = false;
                }
            }
            catch (Exception ex)
            {
                // An exception, such as a length beyond the end of data or of the image, returns
                // false without setting sbControl.result.
                string mBoxStr = "Problem Verifying Data" + Environment.NewLine
                                    + ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                rc = false;
            }

        Verify_Exit:
            return (rc);
        }

        // --------------------------
        // Calculate Image Word Length
        // --------------------------
        public uint CalcImageWordLen(uint fileLength)
        {
            // Rounds a byte count up to whole 4-byte words. 0 gives 0, 8 gives 2, and 130 gives
            // 33.
            uint imageLength = 0;

            if (fileLength > 0)
            {
                ulong imageLen = fileLength / 4;

                Int32 add4bytes;
                if (Convert.ToBoolean(fileLength % 4))
                    add4bytes = 1;
                else
                    add4bytes = 0;

                imageLength = (uint)(imageLen + (ulong)add4bytes);
            }

            return (imageLength);
        }


        // ---------------------------------
        // Copy File Data Into Memory
        //   pathFileName - Image File With Path
        // ---------------------------------
        public SbControl.Result ReadImageIntoMemory(ref SbControl sbControl, string pathFileName)
        {
            // Reads the file into xferData and sets imageLen in words. The buffer size is rounded
            // up to a multiple of 64, with every byte past the file set to 0xff. Returns
            // ImageReadError on any read, empty-file or copy problem.
            SbControl.Result rc = SbControl.Result.Success;
            byte[] readInMem = null;

            try
            {
                // The whole file is read in one call. A read failure jumps straight to the exit
                // with ImageReadError.
                readInMem = File.ReadAllBytes(pathFileName);
            }
            catch (Exception ex)
            {
                string mBoxStr = "Problem Reading Image File" + Environment.NewLine
                                    + "Filename = " + pathFileName + Environment.NewLine
                                    + ex.Message + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                rc = SbControl.Result.ImageReadError;
                goto ReadImageIntoMemoryExit;
            }

            if (readInMem.Length == 0 || readInMem == null)
            {
                string mBoxStr = "No Data Found In Image File" + Environment.NewLine
                                    + "Filename = " + pathFileName + Environment.NewLine;

                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                rc = SbControl.Result.ImageReadError;
            }
            else
            {
                // ---------------
                // Get File Info
                // ---------------
                sbControl.imageLen = this.CalcImageWordLen((uint) readInMem.Length);

                // --------------------------
                // Allocate Memory For Image
                // --------------------------
                sbControl.xferData = new byte[((this.ByteAlign(sbControl.imageLen) + SB_DEFAULT_RW_BUF_LEN - 1) / SB_DEFAULT_RW_BUF_LEN) * SB_DEFAULT_RW_BUF_LEN];

                // -------------------
                // Copy Image In RAM
                // -------------------
                try
                {
                    // The buffer is the word-rounded length rounded up to 64 bytes. Example: a
                    // 130-byte file gives 33 words, then 132 bytes, then a 192-byte buffer.
                    Array.Copy(readInMem, 0, sbControl.xferData, 0, (long) readInMem.Length);

                    // ---------------------------------------------------
                    // Pad The End With 0xff
                    // ---------------------------------------------------
                    int fillCount = (int) (SB_DEFAULT_RW_BUF_LEN - readInMem.Length % SB_DEFAULT_RW_BUF_LEN);

                    // With 130 bytes, fillCount is 64 - 2 = 62, filling bytes 130 to 191, the end
                    // of the buffer. A file that is a multiple of 64 gives a fillCount of 64, and
                    // no fill is needed.
                    if (fillCount < SB_DEFAULT_RW_BUF_LEN)
                    {
                        for (int pad = readInMem.Length; pad < readInMem.Length + fillCount; pad++)
                        {
                            sbControl.xferData[pad] = 0xff;
                        }
                    }

                    rc = SbControl.Result.Success;
                }
                catch (Exception ex)
                {
                    string mBoxStr = "Problem Storing Image File Data" + Environment.NewLine
                                        + ex.Message + Environment.NewLine;

                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);

                    rc = SbControl.Result.ImageReadError;
                }
            }

        ReadImageIntoMemoryExit:
            return (rc);
        }
        

        // --------------------
        // Transmit Hand Shake
        // --------------------
        public bool SendHandshake()
        {
            // Sends the handshake with no payload. The reply is handled later by
            // ProcessHandshakeRsp. A send failure shows a message box and returns false.
            bool rc = false;
            string cmdName = "SB_HANDSHAKE_CMD";

            // -------------------
            // Send Message
            // -------------------
            rc = SharedAppObjs.mtCmdUtils.Send(SbMsgType, (byte)MtCmdId.SbHandshakeCmd, null, cmdName);
            if (rc)
            {
                rc = true;
            }

            if (!rc)
            {
                this.TxCommandError(cmdName);
            }

            return (rc);
        }

        // -----------------------
        // Transmit Reboot Device
        // -----------------------
        public bool SendRebootApp()
        {
            // Sends the SbTargetBootLoad command with no payload. Only a send failure is reported;
            // the reply is not handled by ProcessResponse.
            bool rc = false;
            string cmdName = "SB_TGT_BOOTLOAD";

            // -------------------
            // Send Message
            // -------------------
            rc = SharedAppObjs.mtCmdUtils.Send(SbMsgType, (byte)MtCmdId.SbTargetBootLoad, null, cmdName);
            if (rc)
            {
                rc = true;
            }

            if (!rc)
            {
                this.TxCommandError(cmdName);
            }

            return (rc);
        }

        // --------------------
        // Transmit Enable App
        // --------------------
        public bool SendEnable()
        {
            // Sends enable with no payload. ProcessEnableRsp sets Success only when the server is
            // in the Enable state.
            bool rc = false;
            string cmdName = "SB_ENABLE_CMD";

            rc = SharedAppObjs.mtCmdUtils.Send(SbMsgType, (byte)MtCmdId.SbEnableCmd, null, cmdName);
            if (rc)
            {
                rc = true;
            }

            if (!rc)
            {
                this.TxCommandError(cmdName);
            }

            return (rc);
        }

        // -------------------
        // Transmit Write
        // -------------------
        public bool SendWrite(uint address, byte[] xferData)
        {
            // The payload is the address field (a word address), then the byte count when the
            // revision is above 0, then the data bytes. The reply is matched in ProcessWriteRsp,
            // which requires the Write state.
            bool rc = false;
            string cmdName = "SB_WRITE_CMD";
            bool dataErrWrite = false;
            int index = 0;
            ArrayList txData = new ArrayList();

            rc = this.AddAddressLength(address, ref txData, ref index, ref dataErrWrite, (uint)xferData.Length, ref SharedAppObjs.sbControl);
            if (rc)
            {
                // --------
                // Data
                // --------
                if (xferData != null)
                {
                    this.dataUtils.LoadDataBytes(ref txData, ref index, xferData, xferData.Length, ref dataErrWrite);
                    if (dataErrWrite)
                    {
                        goto TxWriteSendError;
                    }
                }

                // -------------------
                // Send Message
                // -------------------
                byte[] sendData = (byte[])txData.ToArray(typeof(byte));
                // ArrayList holds the bytes boxed; ToArray with typeof(byte) converts them back to
                // a byte[] for Send.
                rc = SharedAppObjs.mtCmdUtils.Send(SbMsgType, (byte)MtCmdId.SbWriteCmd, sendData, cmdName);
                if (rc)
                {
                    rc = true;
                }
            }

        TxWriteSendError:
            if (!rc)
            {
                this.TxCommandError(cmdName);
            }

            return rc;
        }

        // -------------------
        // Transmit Read
        // -------------------
        public bool SendRead(uint address)
        {
            // The payload is only the address field and, for revision 1 and later, a length. The
            // reply is decoded by ProcessReadRsp according to the current server state.
            bool rc = false;
            string cmdName = "SB_READ_CMD";
            bool dataErrRead = false;
            int index = 0;
            ArrayList txData = new ArrayList();
            uint transferLen;

            transferLen = SharedAppObjs.sbControl.rwBufferLen;
            if (SharedAppObjs.sbControl.bootloaderRev > 0 && SharedAppObjs.sbControl.xferData != null)
            {
                // This repeats the end-of-image clip from GetNextDataSet, so the length asked for
                // matches the block that was written. Revision 0, and a read
                // with no image loaded (encrypt), always asks for rwBufferLen.
                uint addrBegin = SharedAppObjs.sbControl.seqNum * SharedAppObjs.sbControl.rwBufferLen;
                if ((long)((ulong)SharedAppObjs.sbControl.xferData.Length - (ulong)addrBegin - (ulong)transferLen) <= 0)
                {
                    transferLen = (uint)((ulong)SharedAppObjs.sbControl.xferData.Length - (ulong)addrBegin);
                }
            }
            rc = this.AddAddressLength(address, ref txData, ref index, ref dataErrRead, transferLen, ref SharedAppObjs.sbControl);

            // -------------------
            // Send Message
            // -------------------
            byte[] sendData = (byte[])txData.ToArray(typeof(byte));
            rc = SharedAppObjs.mtCmdUtils.Send(SbMsgType, (byte)MtCmdId.SbReadCmd, sendData, cmdName);
            if (rc)
            {
                rc = true;
            }

            // -------------------
            // Process Error
            // -------------------
            if (!rc)
            {
                this.TxCommandError(cmdName);
            }

            return (rc);
        }

        // ------------------------------
        // Transmit Crypt
        // ------------------------------
        public bool SendCrypt()
        {
            // Sends crypt with no payload. ProcessCryptRsp expects a status byte and then the
            // signature bytes.
            bool rc = false;
            string cmdName = "SB_CRYPT_CMD";

            rc = SharedAppObjs.mtCmdUtils.Send(SbMsgType, (byte)MtCmdId.SbCryptCmd, null, cmdName);
            if (rc)
            {
                rc = true;
            }

            if (!rc)
            {
                this.TxCommandError(cmdName);
            }

            return (rc);
        }

        // -----------------
        // Add Address To Buffer
        // -----------------
        private bool AddAddressLength(uint address, ref ArrayList data, ref int index, ref bool dataErr, uint imageBytes, ref SbControl sbControl)
        {
            // Writes the address in the width chosen at handshake, then the length for revision 1
            // and later. The ref index is advanced past each field. Returns false as soon as a
            // load sets dataErr.
            bool rc = false;
            if (sbControl.addrFieldLen == 2)
            {
                // The ushort cast keeps only the low 16 bits. VerifyDataSet likewise truncates
                // addrOffset for revision 0.
                this.dataUtils.Load16Bits(ref data, ref index, (ushort) address, ref dataErr, false);
                if (dataErr)
                {
                    goto AddAddressLengthError;
                }
            }
            else
            {
                uint targetAddress = address;

                // Turns a word offset into a CC2538 flash byte address, the reverse of
                // ProcessReadRsp. Example: 0x40 gives 0x100, then 0x00200100.
                if (sbControl.deviceType == SbControl.DeviceType.CC2538)
                {
                    targetAddress = ByteAlign(targetAddress);
                    targetAddress += SB_CC2538_FLASH_START_ADDR;
                }

                this.dataUtils.Load32Bits(ref data, ref index, targetAddress, ref dataErr, false);
                if (dataErr)
                {
                    goto AddAddressLengthError;
                }
            }

            // A revision 0 payload is only the 2-byte address, with no length.
            if (sbControl.bootloaderRev > 0)
            {
                this.dataUtils.Load32Bits(ref data, ref index, imageBytes, ref dataErr, false);
                if (dataErr)
                {
                    goto AddAddressLengthError;
                }
            }

            rc = true;

        AddAddressLengthError:

            return (rc);
        }

        // ------------------------
        // Get Server State String
        // ------------------------
		public string GetServerStateStr(SbControl.ServerState serverState)
        {
            // Gives a display name for a state, used in log lines. A value with no case is shown
            // as its number in hex.
            string stateStr = string.Empty;

            switch (serverState)
            {
                case SbControl.ServerState.Idle:
                    stateStr = "Idle";
                    break;

                case SbControl.ServerState.Handshake:
                    stateStr = "Handshake";
                    break;

                case SbControl.ServerState.Write:
                    stateStr = "Write Image";
                    break;

                case SbControl.ServerState.PrepValidate:
                    stateStr = "Prep Valdiate";
                    break;

                case SbControl.ServerState.Validate:
                    stateStr = "Validate Image";
                    break;

                case SbControl.ServerState.Enable:
                    stateStr = "Enable Target";
                    break;

                case SbControl.ServerState.Encrypt:
                    stateStr = "Encrypt Image";
                    break;

                case SbControl.ServerState.ReadEncrypt:
                    stateStr = "Read Encrypt Image";
                    break;

                case SbControl.ServerState.Cancel:
                    stateStr = "Cancel Operation";
                    break;

                default:
                    stateStr = "Unknown Server State 0x" + ((int)serverState).ToString("X2");
                    break;
            }

            return (stateStr);
        }


        // -------------------
        // Tx Command Error
        // -------------------
        public void TxCommandError(string txCmdName)
        {
            // Only shows a message box. Unlike RxCommandError, it leaves the port and queues as
            // they are.
            string mBoxStr = "Error Sending " + txCmdName + Environment.NewLine;

            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, mBoxStr, moduleName);
        }

        // ---------------------
        // Rx Message Error
        // ---------------------
        private void RxCommandError(string rxCmdName)
        {
            // ---------------------
            // Handle Rx Error
            // ---------------------
            if (SharedAppObjs.serialMgr.IsPortOpen())
            {
                // When the port is open, the error is logged, the port is closed and then the
                // queues are cleared. When it is already closed, only the queues are cleared.
                string mBoxStr = "Error Processing Incoming " + rxCmdName + Environment.NewLine;

                SharedObjects.log.Write(Logging.MsgType.Error, moduleName, mBoxStr);

                SharedAppObjs.serialMgr.ClosePort();
                SharedAppObjs.ioThreadMgr.ClearQueues();
            }
            else
            {
                SharedAppObjs.ioThreadMgr.ClearQueues();
            }
        }
	}
}
