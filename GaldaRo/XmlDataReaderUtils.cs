/*
 * Reads config settings through GetText, which returns the trimmed inner text of the first element
 * with the tag, or null when there is none. All failures go through ReportError, which builds one
 * message from the display name, a detail line and the file name. GetBool and GetInt32 write into
 * the ref argument on every path: the parsed value on success, and the default when the tag is
 * missing or its value fails.
 */
using System;
using System.Xml;

namespace GaldaRo
{
    /// <summary>
    /// Reads single settings from a config file: the first element named by tag, anywhere in the
    /// document. A missing setting takes its default; a bad value, or a missing or wrong version,
    /// is reported through MsgBox (which also logs it) and returns false.
    /// </summary>
    public class XmlDataReaderUtils
    {
        private MsgBox msgBox = new MsgBox();

        public bool VerifyVersion(XmlDocument xmlDoc, string xmlFileName, string tag, string displayName, string expectedVersion, string moduleName)
        {
            string version = GetText(xmlDoc, tag);
            if (version == expectedVersion)
            {
                return true;
            }

            // A missing element fails as well and shows "(none)". The string == comparison is
            // ordinal and case-sensitive, so "1.0" does not match "1.00".
            ReportError(xmlFileName, displayName, "Expected = " + expectedVersion + Environment.NewLine + "Found = " + (version ?? "(none)"), moduleName);
            return false;
        }

        public bool GetBool(XmlDocument xmlDoc, string xmlFileName, string tag, string displayName, ref bool value, bool defaultValue, string moduleName)
        {
            string text = GetText(xmlDoc, tag);
            if (text == null)
            {
                value = defaultValue;
                return true;
            }

            // bool.TryParse accepts "true" or "false" in any letter case; "1" or "yes" fails. On
            // failure it leaves value false, and the next line overwrites that with the default.
            if (bool.TryParse(text, out value))
            {
                return true;
            }

            value = defaultValue;
            ReportError(xmlFileName, displayName, "Value = " + text + " (Expected true Or false)", moduleName);
            return false;
        }

        public bool GetInt32(XmlDocument xmlDoc, string xmlFileName, string tag, string displayName, ref int value, int minValue, int maxValue, int defaultValue, string moduleName)
        {
            string text = GetText(xmlDoc, tag);
            if (text == null)
            {
                value = defaultValue;
                return true;
            }

            int number;
            // The range is inclusive. With 1 to 100, "100" is kept and "101" reports "Range 1 To
            // 100". An element that is present but empty gives "", which fails TryParse and is
            // reported as an error rather than taking the default.
            if (int.TryParse(text, out number) && (number >= minValue) && (number <= maxValue))
            {
                value = number;
                return true;
            }

            value = defaultValue;
            ReportError(xmlFileName, displayName, "Value = " + text + " (Range " + minValue.ToString() + " To " + maxValue.ToString() + ")", moduleName);
            return false;
        }

        private string GetText(XmlDocument xmlDoc, string tag)
        {
            XmlNodeList nodes = xmlDoc.GetElementsByTagName(tag);
            // GetElementsByTagName searches the whole document at any depth, so only the first
            // element in document order counts when the tag name occurs more than once.
            return (nodes.Count > 0) ? nodes[0].InnerText.Trim() : null;
        }

        private void ReportError(string xmlFileName, string displayName, string detail, string moduleName)
        {
            string msg = "Bad XML Setting: " + displayName + Environment.NewLine + detail + Environment.NewLine + xmlFileName + Environment.NewLine;
            msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
        }
    }
}
