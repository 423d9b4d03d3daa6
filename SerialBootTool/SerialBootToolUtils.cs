/*
 * Turns the two status enums declared in SbControl into text for display. GetFwStatusStr handles
 * FwStatus values and GetResultStr handles Result values. Neither method keeps any state, so a
 * single instance can serve every caller. Any value not named in a switch falls to a default that
 * shows its number in hex, so an unlisted code still produces readable text rather than an empty
 * string.
 */
using System;
using System.Windows.Forms;

namespace SerialBootTool
{
    public class SerialBootToolUtils
    {
        public const string moduleName = "SerialBootToolUtils";

        public SerialBootToolUtils()
        { 
        }

        /// <summary>
        /// Several texts here match those from GetResultStr, such as "General Failure" and "Serial
        /// Port Error", so the text alone does not tell which enum produced it.
        /// </summary>
        public string GetFwStatusStr(SbControl.FwStatus fwStatus)
        {
            string statusStr = string.Empty;
            
            switch (fwStatus)
            {
                case SbControl.FwStatus.SB_SUCCESS:
                    statusStr = "Download Completed Successfully";
                    break;
                case SbControl.FwStatus.SB_FAILURE:
                    statusStr = "General Failure";
                    break;
                case SbControl.FwStatus.SB_INVALID_FCS:
                    statusStr = "Invalid Incoming FCS Checksum";
                    break;
                case SbControl.FwStatus.SB_INVALID_FILE:
                    statusStr = "Bad Image File";
                    break;
                case SbControl.FwStatus.SB_FILESYSTEM_ERROR:
                    statusStr = "File System Error";
                    break;
                case SbControl.FwStatus.SB_ALREADY_STARTED:
                    statusStr = "A Download Is Already In Progress";
                    break;
                case SbControl.FwStatus.SB_NO_RESPONSE:
                    statusStr = "Response Timeout From Target";
                    break;
                case SbControl.FwStatus.SB_VALIDATE_FAILED:
                    statusStr = "Verification Of Image Failed";
                    break;
                case SbControl.FwStatus.SB_CANCELED:
                    statusStr = "Operation Canceled";
                    break;
                case SbControl.FwStatus.SB_OUT_OF_SEQUENCE:
                    statusStr = "Out Of Sequence Operation";
                    break;
                case SbControl.FwStatus.SB_SERIALPORT_ERROR:
                    statusStr = "Serial Port Error";
                    break;
                // The only success case apart from SB_SUCCESS, with its own wording for an upload
                // rather than a download.
                case SbControl.FwStatus.SB_ENCRYPT_SUCCESS:
                    statusStr = "Encrypt Uploaded Successfully";
                    break;
                default:
                    // "X2" pads to at least two upper-case hex digits: 5 gives "0x05" and 200
                    // gives "0xC8", while 300 gives the three digits "0x12C".
                    statusStr = "Undefined Firmware Status 0x" + ((int)fwStatus).ToString("X2");
                    break;
            }
            return statusStr;
        }

        /// <summary>
        /// Maps Result values, which include the three Verify mismatches and a separate
        /// SendCommandError, to display text.
        /// </summary>
        public string GetResultStr(SbControl.Result result)
        {
            string resultStr = string.Empty;

            switch (result)
            {
                case SbControl.Result.Success:
                    resultStr = "Operation Completed Successfully";
                    break;
                case SbControl.Result.Failure:
                    resultStr = "General Failure";
                    break;
                case SbControl.Result.ImageReadError:
                    resultStr = "Error Reading Image File";
                    break;
                case SbControl.Result.AlreadyStarted:
                    resultStr = "A Download Is Already In Progress";
                    break;
                case SbControl.Result.NoResponse:
                    resultStr = "Response Timeout From Target";
                    break;
                case SbControl.Result.ValidateFailed:
                    resultStr = "Verification Of Image Failed";
                    break;
                case SbControl.Result.Canceled:
                    resultStr = "Operation Canceled";
                    break;
                case SbControl.Result.VerifyAddrMismatch:
                    resultStr = "Verify Address Mismatch";
                    break;
                case SbControl.Result.VerifyBufLenMismatch:
                    resultStr = "Verify Buffer Length Mismatch";
                    break;
                case SbControl.Result.VerifyDataMismatch:
                    resultStr = "Verify Data Mismatch";
                    break;
                case SbControl.Result.SerialPortError:
                    resultStr = "Serial Port Error";
                    break;
                case SbControl.Result.ResponseFailure:
                    resultStr = "Incoming Message Handing Error";
                    break;
                case SbControl.Result.DeviceResponseError:
                    resultStr = "Device Response Indicates An Error";
                    break;
                case SbControl.Result.UnknownBootloadHeader:
                    resultStr = "Unknown Bootloader Header";
                    break;
                case SbControl.Result.SendCommandError:
                    resultStr = "Send Command Error";
                    break;
                default:
                    // Formats the number the same way as the firmware-status default, so 18
                    // becomes "Undefined Result 0x12".
                    resultStr = "Undefined Result 0x" + ((int)result).ToString("X2");
                    break; 
            }
            return resultStr;
        }
    }
}
