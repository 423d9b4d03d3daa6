using System;
using System.Windows.Forms;

namespace OtaServer
{
    static class Program
    {
        static GaldaRo.CmdLineArgs cmdLineArgs = new GaldaRo.CmdLineArgs();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Start the Windows Form application.
            Application.EnableVisualStyles();
            // Must run before any form is created, or WinForms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            cmdLineArgs.Set(args);
            Application.Run(new OtaServer(cmdLineArgs));
            // Returns whatever exit code the form set through Environment.ExitCode, which is zero
            // unless it sets one.
            return Environment.ExitCode;
        }
    }
}
