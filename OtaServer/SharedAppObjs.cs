/*
 * Holds the OtaServer host's process-wide pieces: fixed message strings, typed byte and ushort
 * enums that take their command id values from Mt and OtaCommon, static serial, message,
 * command-utility and IO-thread manager instances, and a device type guarded by a mutex. The
 * logging helpers choose a level and suffix from a success flag before writing to the shared
 * GaldaRo log. Instances carry no state of their own, so every SharedAppObjs object reads and
 * writes the same static fields.
 */
using System;

using System.Threading;

namespace OtaServer
{
    public class SharedAppObjs
    {
        public const string ProgramNameStr = "OtaServer";

        // Create common message strings
        public const string MsgSuccess = "Msg Processing Success";
        /// <summary>
        /// Appended after " - " to the logged text whenever a helper below gets a false result.
        /// </summary>
        public const string MsgFailure = "Msg Processing Failure";

        // Device Types
        public enum DeviceType
        {     
            Coordinator = 0,
            Router = 1,
            EndDevice = 2,
            /// <summary>
            /// The stored device type starts at this value until SetDeviceType replaces it.
            /// </summary>
            Unknown = 3
        }

        // MT command ids by subsystem, with the values Mt.cs and OtaCommon.cs give
        public enum ZAppMtSysAppCmdIds : byte
        {
            MT_APP_MSG = Mt.MT_APP_MSG,
            MT_APP_USER_TEST = Mt.MT_APP_USER_TEST,
            OTA_APP_READ_ATTRIBUTE_IND = GaldaRo.OtaCommon.OTA_APP_READ_ATTRIBUTE_IND,
            OTA_APP_IMAGE_NOTIFY_RSP = GaldaRo.OtaCommon.OTA_APP_IMAGE_NOTIFY_RSP,
            OTA_APP_DEVICE_IND = GaldaRo.OtaCommon.OTA_APP_DEVICE_IND,
            OTA_APP_JOIN_IND = GaldaRo.OtaCommon.OTA_APP_JOIN_IND,
            OTA_APP_ENDPOINT_IND = GaldaRo.OtaCommon.OTA_APP_ENDPOINT_IND,
            OTA_APP_DONGLE_IND = GaldaRo.OtaCommon.OTA_APP_DONGLE_IND
        }

        public enum ZAppMtSysAppRetCodes : byte
        {
            MT_RPC_SUCCESS = 0
        }

        /// <summary>
        /// Subsystem id of MT_UTIL_CALLBACK_SUB_CMD; all ones names every subsystem.
        /// </summary>
        public enum CallbackSubCmdId : ushort
        {
            MT_UTIL_DISABLE_SUBSCRIBE = 0xFFFF
        }

        public enum MtSysNwkCmdId : byte
        {
            MT_NLME_NETWORK_DISCOVERY_REQ = Mt.MT_NLME_NETWORK_DISCOVERY_REQ,
            MT_NLME_DATA_CONF = Mt.MT_NLDE_DATA_CONF,
            MT_NLME_DATA_IND = Mt.MT_NLDE_DATA_IND,
            MT_NLME_JOIN_IND = Mt.MT_NLME_JOIN_IND,
            MT_NLME_NETWORK_DISCOVERY_CONF = Mt.MT_NLME_NETWORK_DISCOVERY_CONF
        }

        public enum MtSysCmdId : byte
        {
            MT_SYS_OSAL_NV_READ = Mt.MT_SYS_OSAL_NV_READ,
            MT_SYS_OSAL_NV_WRITE = Mt.MT_SYS_OSAL_NV_WRITE,
            MT_SYS_RESET_IND = Mt.MT_SYS_RESET_IND
        }

        public enum MtSysOtaCmdId : byte
        {
            MT_OTA_FILE_READ_REQ = Mt.MT_OTA_FILE_READ_REQ,
            MT_OTA_NEXT_IMG_REQ = Mt.MT_OTA_NEXT_IMG_REQ,
            MT_OTA_STATUS_IND = Mt.MT_OTA_STATUS_IND
        }

        public enum MtSysUtilCmdId : byte
        {
            MT_UTIL_CALLBACK_SUB_CMD = Mt.MT_UTIL_CALLBACK_SUB_CMD
        }

        public enum MtSysDebugCmdId : byte
        {
            MT_DEBUG_MSG = Mt.MT_DEBUG_MSG
        }

        // Host applicatin specific shared objects
        public static GaldaRo.SerialMgr serialMgr = new GaldaRo.SerialMgr();
        /// <summary>
        /// Static fields are created once when the type is first used and are shared by all
        /// callers, whichever SharedAppObjs instance they go through.
        /// </summary>
        public static MtOtaMsgs mtOtaMsgs = new MtOtaMsgs();
        public static GaldaRo.MtCmdUtils mtCmdUtils= new GaldaRo.MtCmdUtils();
        public static GaldaRo.IoThreadMgr ioThreadMgr = new GaldaRo.IoThreadMgr();

        /// <summary>
        /// Read and written only through GetDeviceType and SetDeviceType, which hold
        /// deviceTypeMutex around each access.
        /// </summary>
        private static SharedAppObjs.DeviceType deviceType = SharedAppObjs.DeviceType.Unknown;
        /// <summary>
        /// A Mutex belongs to the thread that acquires it, so each WaitOne below is paired with a
        /// ReleaseMutex on the same thread within the same method.
        /// </summary>
        private static Mutex deviceTypeMutex = new Mutex();

        public void InitLogging()
        {
            // Setup File Logging
            GaldaRo.SharedObjects.log.SetFileLogging(false);
            GaldaRo.SharedObjects.log.SetFileMsgLevel(GaldaRo.Logging.MsgType.Debug);

            // Setup Console Logging
            GaldaRo.SharedObjects.log.SetConsoleLogging(false);
            // Console messages are filtered at Info while the file level is set to Debug.
            GaldaRo.SharedObjects.log.SetConsoleMsgLevel(GaldaRo.Logging.MsgType.Info);

            // Setup File Logging
            GaldaRo.SharedObjects.log.SetFileMsgLevel(GaldaRo.Logging.MsgType.Debug);

            return;
        }

        /// <summary>
        /// A true result writes logMsg unchanged at Info, so MsgSuccess is never shown here. A
        /// false result logs at Warning with a suffix, e.g. (false, "Ota", "Read attr") writes
        /// "Read attr - Msg Processing Failure".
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
            // Logged at Debug with a fixed suffix, to pair with the LogResultRxTx line written
            // after the message is handled.
            GaldaRo.SharedObjects.log.Write(GaldaRo.Logging.MsgType.Debug, moduleName, logMsg + " - Processing Msg");

            return;
        }

        /// <summary>
        /// Unlike LogResult, this always appends a suffix. For example, (true, "Mt", "Rx frame")
        /// writes "Rx frame - Msg Processing Success" at Debug, and a false result writes the
        /// failure text at Warning.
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

        public SharedAppObjs.DeviceType GetDeviceType()
        {
            SharedAppObjs.DeviceType retDeviceType = DeviceType.Unknown;

            // WaitOne has no timeout, so this blocks until any SetDeviceType in progress releases
            // the mutex.
            deviceTypeMutex.WaitOne();
            // The value is copied while the mutex is held, so the mutex can be released before the
            // method returns.
            retDeviceType = SharedAppObjs.deviceType;
            deviceTypeMutex.ReleaseMutex();

            return retDeviceType;
        }

        public void SetDeviceType(SharedAppObjs.DeviceType newDeviceType)
        {
            // Any enum value is stored as given, including Unknown, and it replaces the earlier
            // value for all callers.
            deviceTypeMutex.WaitOne();
            SharedAppObjs.deviceType = newDeviceType;
            deviceTypeMutex.ReleaseMutex();

            return;
        }
    }
}
