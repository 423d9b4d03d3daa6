using System;
using System.Windows.Forms;

namespace GaldaRo
{
    /// <summary>
    /// Message boxes for the user, callable from any thread: the box is shown on the UI thread of
    /// its owner form. Each message also goes to the log. With no owner form (a program run with
    /// no window) the message goes to the log and the error output only, and the default result
    /// is returned. After a Fatal message the program ends.
    /// </summary>
    public class MsgBox
    {
        public enum MsgTypes
        {
            Info,
            Warning,
            Error,
            Fatal
        }

        public enum MsgButtons
        {
            Ok,
            YesNo
        }

        public enum MsgResult
        {
            Ok,
            Yes,
            No
        }

        private delegate MsgResult ShowDelegate(Form owner, MsgTypes msgType, MsgButtons msgButtons, MsgResult defaultResult, string msg, string moduleName);

        public void UserMsgBox(Form owner, MsgTypes msgType, string msg, string moduleName)
        {
            UserMsgBox(owner, msgType, MsgButtons.Ok, MsgResult.Ok, msg, moduleName);
        }

        /// <summary>
        /// Returns the button pressed; defaultResult is the button that has the focus.
        /// </summary>
        public MsgResult UserMsgBox(Form owner, MsgTypes msgType, MsgButtons msgButtons, MsgResult defaultResult, string msg, string moduleName)
        {
            SharedObjects.log.Write(LogType(msgType), moduleName, msg);

            MsgResult result = defaultResult;
            if (owner == null)
            {
                Console.Error.WriteLine(msgType.ToString() + " - " + moduleName + ": " + msg);
            }
            else if (owner.IsHandleCreated && !owner.IsDisposed && owner.InvokeRequired)
            {
                result = (MsgResult)owner.Invoke(new ShowDelegate(Show), owner, msgType, msgButtons, defaultResult, msg, moduleName);
            }
            else
            {
                result = Show(owner, msgType, msgButtons, defaultResult, msg, moduleName);
            }

            if (msgType == MsgTypes.Fatal)
            {
                SharedObjects.programExit = true;
                SharedObjects.log.Close();
                Environment.Exit(1);
            }

            return result;
        }

        private MsgResult Show(Form owner, MsgTypes msgType, MsgButtons msgButtons, MsgResult defaultResult, string msg, string moduleName)
        {
            MessageBoxIcon icon = MessageBoxIcon.Error;
            if (msgType == MsgTypes.Info)
            {
                icon = MessageBoxIcon.Information;
            }
            else if (msgType == MsgTypes.Warning)
            {
                icon = MessageBoxIcon.Warning;
            }

            MessageBoxButtons buttons = (msgButtons == MsgButtons.YesNo) ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            MessageBoxDefaultButton defaultButton = (defaultResult == MsgResult.No) ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1;
            string caption = (SharedObjects.programName + " " + msgType.ToString() + " - " + moduleName).Trim();

            IWin32Window window = (owner.IsHandleCreated && !owner.IsDisposed) ? owner : null;
            DialogResult dialogResult = MessageBox.Show(window, msg, caption, buttons, icon, defaultButton);

            switch (dialogResult)
            {
                case DialogResult.Yes:
                    return MsgResult.Yes;
                case DialogResult.No:
                    return MsgResult.No;
                default:
                    return MsgResult.Ok;
            }
        }

        private Logging.MsgType LogType(MsgTypes msgType)
        {
            switch (msgType)
            {
                case MsgTypes.Info:
                    return Logging.MsgType.Info;
                case MsgTypes.Warning:
                    return Logging.MsgType.Warning;
                default:
                    return Logging.MsgType.Error;
            }
        }
    }
}
