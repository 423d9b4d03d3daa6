using System;
using System.Windows.Forms;

namespace GaldaRo
{
    /// <summary>
    /// Objects shared by every part of a program: its main window (the owner of message boxes),
    /// its name, its log and the flag that tells running operations the program is ending.
    /// </summary>
    public class SharedObjects
    {
        public delegate void DisplayMsgDelegate(MsgBox.MsgTypes msgType, string msg);

        public static Form mainWin = null;
        public static string programName = string.Empty;
        public static Logging log = new Logging();
        public static volatile bool programExit = false;

        public bool IsMonoRunning()
        {
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
