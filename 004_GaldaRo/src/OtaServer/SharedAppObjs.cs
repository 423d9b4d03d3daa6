using System;

using System.Threading;

namespace OtaServer
{
    /// <summary>
    /// The fields below are static and shared by the whole program. The instance methods only touch
    /// static state, so every instance reads and writes the same values.
    /// </summary>
    public class SharedAppObjs
    {
        public const string ProgramNameStr = "OtaServer";

        // Create common message strings
        public const string MsgSuccess = "Msg Processing Success";
        public const string MsgFailure = "Msg Processing Failure";

        // Device Types
        public enum DeviceType
        {     
            Coordinator = 0,
            Router = 1,
            EndDevice = 2,
            Unknown = 3
        }

        // Host applicatin specific shared objects
        public static GaldaRo.SerialMgr serialMgr = new GaldaRo.SerialMgr();
        public static MtOtaMsgs mtOtaMsgs = new MtOtaMsgs();
        public static GaldaRo.MtCmdUtils mtCmdUtils= new GaldaRo.MtCmdUtils();
        public static GaldaRo.IoThreadMgr ioThreadMgr = new GaldaRo.IoThreadMgr();

        /// <summary>
        /// Stays Unknown until SetDeviceType is called.
        /// </summary>
        private static SharedAppObjs.DeviceType deviceType = SharedAppObjs.DeviceType.Unknown;
        /// <summary>
        /// All reads and writes of deviceType go through this mutex.
        /// </summary>
        private static Mutex deviceTypeMutex = new Mutex();

        public void InitLogging()
        {
            // Setup File Logging
            GaldaRo.SharedObjects.log.SetFileLogging(false);
            // File logging is turned off, but the level is set so Debug applies if it is turned on
            // later.
            GaldaRo.SharedObjects.log.SetFileMsgLevel(GaldaRo.Logging.MsgType.Debug);

            // Setup Console Logging
            GaldaRo.SharedObjects.log.SetConsoleLogging(false);
            GaldaRo.SharedObjects.log.SetConsoleMsgLevel(GaldaRo.Logging.MsgType.Info);

            // Setup File Logging
            GaldaRo.SharedObjects.log.SetFileMsgLevel(GaldaRo.Logging.MsgType.Debug);

            return;
        }

        /// <summary>
        /// A success logs logMsg unchanged at Info. A failure logs at Warning with a suffix; for
        /// example ("Send" -&gt; "Send - Msg Processing Failure").
        /// </summary>
        public void LogResult(bool result, string moduleName, string logMsg)
        {
            string resultMsg = SharedAppObjs.MsgSuccess;
            GaldaRo.Logging.MsgType msgLevel = GaldaRo.Logging.MsgType.Info;

            if (result == false)
            {
                resultMsg = SharedAppObjs.MsgFailure;
                msgLevel = GaldaRo.Logging.MsgType.Warning;
            }

            if (result == true)
            {
                GaldaRo.SharedObjects.log.Write(msgLevel, moduleName, logMsg);
            }
            else
            {
                GaldaRo.SharedObjects.log.Write(msgLevel, moduleName, logMsg + " - " + resultMsg);
            }

            return;
        }

        public void LogStartRxTx(string moduleName, string logMsg)
        {
            GaldaRo.Logging.MsgType msgLevel = GaldaRo.Logging.MsgType.Debug;
            GaldaRo.SharedObjects.log.Write(msgLevel, moduleName, logMsg + " - Processing Msg");

            return;
        }

        /// <summary>
        /// Unlike LogResult, this always adds the suffix. A success logs at Debug, for example "Rx
        /// - Msg Processing Success".
        /// </summary>
        public void LogResultRxTx(bool result, string moduleName, string logMsg)
        {
            string resultMsg = SharedAppObjs.MsgSuccess;
            GaldaRo.Logging.MsgType msgLevel = GaldaRo.Logging.MsgType.Debug;

            if (result == false)
            {
                resultMsg = SharedAppObjs.MsgFailure;
                msgLevel = GaldaRo.Logging.MsgType.Warning;
            }

            GaldaRo.SharedObjects.log.Write(msgLevel, moduleName, logMsg + " - " + resultMsg);

            return;
        }

        /// <summary>
        /// Returns a snapshot of the value, which another thread may change right after the mutex
        /// is released.
        /// </summary>
        public SharedAppObjs.DeviceType GetDeviceType()
        {
            SharedAppObjs.DeviceType retDeviceType = DeviceType.Unknown;

            deviceTypeMutex.WaitOne();
            retDeviceType = SharedAppObjs.deviceType;
            deviceTypeMutex.ReleaseMutex();

            return retDeviceType;
        }

        public void SetDeviceType(SharedAppObjs.DeviceType newDeviceType)
        {
            deviceTypeMutex.WaitOne();
            SharedAppObjs.deviceType = newDeviceType;
            deviceTypeMutex.ReleaseMutex();

            return;
        }
    }
}
