/*
 * Loads an XML settings file, checks its format version against the one this reader expects, then
 * copies a fixed sequence of global settings into static ConfigData fields. Each read runs only if
 * every earlier one returned true, so the first failure stops the chain and that false is what
 * Read returns. Exceptions, such as a missing or malformed file, are shown to the user in an error
 * box and also make Read return false.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

/* ======================================================================== */
/*  SerialBootTool - XmlDataReader.cs                                       */
/*                                                                          */
/* ======================================================================== */

using GaldaRo;


namespace SerialBootTool
{
    public class XmlDataReader
    {
        #region Private Data

        private const string moduleName = "XmlDataReader";

        /// <summary>
        /// Passed to VerifyVersion as the expected version, so files written for another format
        /// version stop the read before any setting is touched.
        /// </summary>
        private const string xmlFormatVersion = "0.0.1";

        public DataUtils dataUtils = new DataUtils();

        private MsgBox msgBox = new MsgBox();

        private XmlDataReaderUtils xmlDataReaderUtils = new XmlDataReaderUtils();
        #endregion


        #region Constructors
        public XmlDataReader()
        {

        }
        #endregion


        #region Public Functions

        /// <summary>
        /// Returns true only when the version check and all five setting reads succeed. Settings
        /// are written straight into ConfigData as they are read, so a failure partway leaves
        /// earlier fields updated and later ones unchanged.
        /// </summary>
        public bool Read(string xmlFileName)
        {
            bool status = true;


            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                /* parse the xml file */
                xmlDoc.Load(xmlFileName);


                /* read the xml file version */
                status = xmlDataReaderUtils.VerifyVersion(xmlDoc, xmlFileName, "version", "Version Numbers", xmlFormatVersion, moduleName);
                if (status == true)
                {
                    /* for global settings */
                    status = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "log_rx_bytes", "Log Rx Bytes", ref ConfigData.logRxBytes, false, moduleName);
                    if (status == true)
                    {
                        status = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "log_tx_bytes", "Log Tx Bytes", ref ConfigData.logTxBytes, false, moduleName);
                        if (status == true)
                        {
                            status = xmlDataReaderUtils.GetInt32(xmlDoc, xmlFileName, "load_timeout", "Load Timeout", ref ConfigData.loadTimeout, -1, int.MaxValue, ConfigData.DefaultLoadTimeout, moduleName);
                            if (status == true)
                            {
                                status = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "show_no_reset_vector_verify", "Show No Reset Vector Verify", ref ConfigData.showNoResetVectorVerify, false, moduleName);
                                if (status == true)
                                {                                  
                                    status = xmlDataReaderUtils.GetBool(xmlDoc, xmlFileName, "debug_no_timeout", "Debug No Timeout", ref ConfigData.debugNoTimeout, false, moduleName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Includes the file name so the user can tell which file failed, since the
                // exception message alone may not name it.
                string msg = "Error Reading XML File" + System.Environment.NewLine + ex.Message + System.Environment.NewLine + xmlFileName + System.Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                status = false;
            }

            return status;
        }
        #endregion
    }
}
