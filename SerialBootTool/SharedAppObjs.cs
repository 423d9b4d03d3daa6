/*
 * Holds process-wide static instances (serial, I/O thread, server, command utilities, transfer
 * control, file manager) and the selected device family, plus per-instance helpers for logging
 * setup, pass/fail logging and stopping a transfer. Transfer threads share sbControl here:
 * StopTransfer writes its state and result, which a running transfer loop reads to finish.
 */
using System.Windows.Forms;
using GaldaRo;

namespace SerialBootTool
{
    public class SharedAppObjs
    {
        public const string ProgramNameStr = "SerialBootTool";

        /// <summary>
        /// Statics are built once on first use of the class and shared by every instance;
        /// constructing SharedAppObjs only adds another serialBootToolUtils.
        /// </summary>
        public static SerialMgr serialMgr = new SerialMgr();
        public static IoThreadMgr ioThreadMgr = new IoThreadMgr();
        public static SbServer sbServer = new SbServer();
        public static MtCmdUtils mtCmdUtils = new MtCmdUtils();
        public static BleCmdUtils bleCmdUtils = new BleCmdUtils();
        public static SbControl sbControl = new SbControl();
        public static FileMgr fileMgr = new FileMgr();
        public static DeviceFamilySelect.DeviceFamily deviceFamily = DeviceFamilySelect.DeviceFamily.BLE;

        private SerialBootToolUtils serialBootToolUtils = new SerialBootToolUtils();

        /// <summary>
        /// File and console output both start off; the levels set here only matter once one is
        /// switched on.
        /// </summary>
        public void InitLogging()
        {
            SharedObjects.log.SetFileLogging(false);
            SharedObjects.log.SetFileMsgLevel(Logging.MsgType.Debug);
            SharedObjects.log.SetConsoleLogging(false);
            SharedObjects.log.SetConsoleMsgLevel(Logging.MsgType.Info);

            SharedObjects.log.SetFileMsgLevel(Logging.MsgType.Debug);
        }


        /// <summary>
        /// Success logs the message unchanged at Info; failure appends " - Failed" at Warning, so
        /// (false, m, "Read") gives "Read - Failed".
        /// </summary>
        public void LogResult(bool result, string moduleName, string logMsg)
        {
            string successMsg = "Success";
            Logging.MsgType logType = Logging.MsgType.Info;
            if (result == false)
            {
                // Set an error flag
                successMsg = "Failed";
                logType = Logging.MsgType.Warning;
            }

            if (result == true)
                SharedObjects.log.Write(logType, moduleName, logMsg);
            else
                SharedObjects.log.Write(logType, moduleName, logMsg + " - " + successMsg);
        }


        /// <summary>
        /// Same shape as LogResult, but success is logged at Debug instead of Info.
        /// </summary>
        public void LogResultRxTx(bool result, string moduleName, string logMsg)
        {
            string successMsg = "Success";
            Logging.MsgType logType = Logging.MsgType.Debug;
            if (result == false)
            {
                // Set an error flag
                successMsg = "Failed";
                logType = Logging.MsgType.Warning;
            }

            if (result == true)
                SharedObjects.log.Write(logType, moduleName, logMsg);
            else
                SharedObjects.log.Write(logType, moduleName, logMsg + " - " + successMsg);
        }


        /// <summary>
        /// Idle ends any loop that runs while state is not Idle, as the encrypt handler's does;
        /// result stays for the caller to report.
        /// </summary>
        public void StopTransfer(SbControl.Result result)
        {
            sbControl.state = SbControl.ServerState.Idle;
            sbControl.result = result;
            string logMsg = "Transfer Stopped -> " + serialBootToolUtils.GetResultStr(result);
            SharedObjects.log.Write(Logging.MsgType.Warning, "", logMsg);
        }
    }
}
