/*
 * Starts the WinForms application: parses the command-line arguments into one CmdLineArgs and runs
 * the SerialBootTool window with them until it closes.
 */
using System;
using System.Windows.Forms;

namespace SerialBootTool
{
    static class Program
    {
        static GaldaRo.CmdLineArgs cmdLineArgs = new GaldaRo.CmdLineArgs();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            cmdLineArgs.Set(args);
            Application.Run(new SerialBootTool(cmdLineArgs));
        }
    }
}
