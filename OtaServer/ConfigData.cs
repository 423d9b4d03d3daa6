/*
 * Holds the server's tunable settings as public static fields, each beside a public constant
 * giving its default, so the whole process shares one copy of every value. XmlDataReader.Read
 * fills most of them from an XML file, passing each field by ref together with its Default
 * constant as the fallback.
 */
namespace OtaServer
{
    public class ConfigData
    {
        private const string moduleName = "ConfigData";

        public const bool DefaultLogRxBytes = false;
        public static bool logRxBytes = false;

        public const bool DefaultLogRxPackets = false;
        public static bool logRxPackets = false;

        public const bool DefaultLogTxBytes = false;
        public static bool logTxBytes = false;

        public const uint DefaultMaxDownloads = 0;
        public static uint maxDownloads = DefaultMaxDownloads;

        /// <summary>
        /// Read loads writeSleepDelay, serverTimeout, downloadStart and downloadTimeout as Int32
        /// values bounded to 0 through 32767.
        /// </summary>
        public const int DefaultWriteSleepDelay = 0;
        public static int writeSleepDelay = DefaultWriteSleepDelay;

        public const int DefaultServerTimeout = 10;
        public static int serverTimeout = DefaultServerTimeout;

        public const bool DefaultSendFailMtOtaNextImageRsp = false;
        public static bool sendFailMtOtaNextImageRsp = DefaultSendFailMtOtaNextImageRsp;

        public const bool DefaultUseSingleImageFile = true;
        public static bool useSingleImageFile = DefaultUseSingleImageFile;

        public const bool DefaultPreventAutoJoin = true;
        public static bool preventAutoJoin = DefaultPreventAutoJoin;

        public const int DefaultDownloadStart = 60;
        public static int downloadStart = DefaultDownloadStart;

        public const int DefaultDownloadTimeout = 300;
        public static int downloadTimeout = DefaultDownloadTimeout;
    }
}
