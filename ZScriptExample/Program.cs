using System;
using System.Threading;

namespace ZScriptExample
{
    static class Program
    {
        // ZScriptExample SCRIPT [GLOBAL_CONFIG [LOCAL_CONFIG [CONFIG_ID]]]
        // ZScriptExample --merge SCRIPT OUT
        // Runs a test script against the devices of the global config and prints the script's trace
        // messages and its result. Names are relative to the working directory, with "\" between
        // folders; run under MONO_IOMAP=all. While it runs, the lines "pause", "resume" and
        // "terminate" on standard input control the script.
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: ZScriptExample SCRIPT [GLOBAL_CONFIG [LOCAL_CONFIG [CONFIG_ID]]] | --merge SCRIPT OUT");
                return 1;
            }

            EVTARIX.ZScript.ZScript zs = new EVTARIX.ZScript.ZScript();
            if (args[0] == "--merge" && args.Length == 3)
            {
                // Writes SCRIPT with its included files merged in, as it is compiled.
                bool merged = zs.GenerateScript(args[1], args[2]);
                Console.WriteLine(merged ? "merged into " + args[2] : "nothing merged");
                return merged ? 0 : 1;
            }

            zs.OnTraceMessage += delegate(string msg) { Console.WriteLine("trace: " + msg); };
            zs.OnScriptPaused += delegate { Console.WriteLine("paused"); };

            Thread control = new Thread(delegate()
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line == "pause") zs.Pause();
                    else if (line == "resume") zs.Resume();
                    else if (line == "terminate") zs.Terminate();
                }
            });
            control.IsBackground = true;
            control.Start();

            EVTARIX.ZScript.ZScript.TEST_RESULT result = zs.Run(args[0], args.Length > 1 ? args[1] : "Global.xml",
                args.Length > 2 ? args[2] : "Local.xml", args.Length > 3 ? args[3] : "", false, false);

            Console.WriteLine("TEST_RESULT: " + result);
            if (!String.IsNullOrEmpty(zs.ErrorMessage))
            {
                Console.WriteLine(zs.ErrorMessage.Trim());
            }

            zs.Dispose();
            return (int)result;
        }
    }
}
