/*
 * Loads server settings from an XML file into the static fields of ConfigData. Read first checks
 * the file's version element, then reads each setting in a fixed order through XmlDataReaderUtils,
 * writing straight into the ConfigData field passed by ref and stopping at the first getter that
 * returns false. Any exception raised while loading or reading is shown to the user in an error
 * box and becomes a false return, so a caller only has to check the bool.
 */
using System;
using System.Xml;
using GaldaRo;

namespace OtaServer
{
    public class XmlDataReader
    {
        private const string moduleName = "XmlDataReader";

        /// <summary>
        /// Passed to VerifyVersion along with the "version" element name; if that call returns
        /// false, Read reads no settings.
        /// </summary>
        private const string xmlFormatVersion = "0.0.3";

        public DataUtils dataUtils = new DataUtils();
        private MsgBox msgBox = new MsgBox();
        private XmlDataReaderUtils xmlDataReaderUtils = new XmlDataReaderUtils();

        // ---------------------------------------------------------------------

        public XmlDataReader()
        {
        }

        // ---------------------------------------------------------------------

        public bool Read(string xmlFileName)
        {
            // Overwritten by every step, so it is still true at the end only if each step returned
            // true.
            bool success = true;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Load throws on a missing or malformed file, which sends control to the catch
                // below before any getter runs.
                xmlDoc.Load(xmlFileName);

                success = xmlDataReaderUtils.VerifyVersion(xmlDoc, xmlFileName, "version", "Version Numbers", xmlFormatVersion, moduleName);

                if (success == true)
                {
                    // Each getter runs only when all earlier ones returned true, so after a
                    // failure the remaining ConfigData fields keep whatever values they held,
                    // while settings read before the failure stay changed.
                    success = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "log_rx_bytes", "Log Rx Bytes", ref ConfigData.logRxBytes, ConfigData.DefaultLogRxBytes, moduleName);

                    if (success == true)
                    {
                        success = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "log_rx_packets", "Log Rx Packets", ref ConfigData.logRxPackets, ConfigData.DefaultLogRxPackets, moduleName);

                        if (success == true)
                        {
                            success = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "log_tx_bytes", "Log Tx Bytes", ref ConfigData.logTxBytes, ConfigData.DefaultLogTxBytes, moduleName);

                            if (success == true)
                            {
                                // For Int32 settings, the two numbers after the ref field are the
                                // accepted range, here 0 through 32767, and the default constant
                                // follows them.
                                success = xmlDataReaderUtils.GetInt32(xmlDoc, xmlFileName, "write_sleep_delay", "Write Sleep Delay", ref ConfigData.writeSleepDelay, 0, 32767, ConfigData.DefaultWriteSleepDelay, moduleName);

                                if (success == true)
                                {
                                    success = xmlDataReaderUtils.GetInt32(xmlDoc, xmlFileName, "server_timeout", "Server Timeout", ref ConfigData.serverTimeout, 0, 32767, ConfigData.DefaultServerTimeout, moduleName);

                                    if (success == true)
                                    {
                                        success = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "send_fail_mt_ota_next_image_rsp", "Send Fail Mt Ota Next Image Rsp", ref ConfigData.sendFailMtOtaNextImageRsp, ConfigData.DefaultSendFailMtOtaNextImageRsp, moduleName);

                                        if (success == true)
                                        {
                                            success = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "use_single_image_file", "Use Single Image File", ref ConfigData.useSingleImageFile, ConfigData.DefaultUseSingleImageFile, moduleName);

                                            if (success == true)
                                            {
                                                success = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "prevent_auto_join", "Prevent Auto Join", ref ConfigData.preventAutoJoin, ConfigData.DefaultPreventAutoJoin, moduleName);

                                                if (success == true)
                                                {
                                                    success = xmlDataReaderUtils.GetInt32(xmlDoc, xmlFileName, "download_start", "Download Start", ref ConfigData.downloadStart, 0, 32767, ConfigData.DefaultDownloadStart, moduleName);

                                                    if (success == true)
                                                    {
                                                        success = xmlDataReaderUtils.GetInt32(xmlDoc, xmlFileName, "download_timeout", "Download Timeout", ref ConfigData.downloadTimeout, 0, 32767, ConfigData.DefaultDownloadTimeout, moduleName);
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
            }
            catch (Exception ex)
            {
                // Puts the exception text and the file name on separate lines of the message.
                string msgText = "Error Reading XML File" +
                                 Environment.NewLine + ex.Message +
                                 Environment.NewLine + xmlFileName +
                                 Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msgText, moduleName);

                // Forces false even if earlier steps had set success, since an exception can leave
                // the read only partly done.
                success = false;
            }

            return success;
        }
    }
}
