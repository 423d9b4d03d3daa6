/*
 * Holds process-wide settings as statics that start from the public default constants, which can
 * be reassigned to restore them.
 */
namespace SerialBootTool
{
    public class ConfigData
    {
        #region Defines

        const string moduleName = "ConfigData";

        // Default values
        public const bool DefaultLogRxBytes = false;
        public const bool DefaultLogTxBytes = false;
        public const int DefaultLoadTimeout = 5000;
        public const bool DefaultShowNoResetVectorVerify = false;
        public const bool DefaultDebugNoTimeout = false;

        #endregion

        #region Public Variables

        public static bool logRxBytes = DefaultLogRxBytes;
        public static bool logTxBytes = DefaultLogTxBytes;
        /// <summary>
        /// The unit of this value is not fixed here; it is only the stored number.
        /// </summary>
        public static int loadTimeout = DefaultLoadTimeout;
        public static bool showNoResetVectorVerify = DefaultShowNoResetVectorVerify;
        public static bool debugNoTimeout = DefaultDebugNoTimeout;
        #endregion
    }
}
