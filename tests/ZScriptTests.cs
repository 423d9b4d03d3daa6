/*
 * Runs the ZScript example program under mono against stubs/zpidevice.py on a pty pair, and checks
 * the TEST_RESULT line and the messages it prints. All tests of the class share one ZScriptRig
 * through IClassFixture. The rig starts socat and the script once, copies ping.zjs and Local.xml
 * into a temp folder named after the process id, and writes a Global.xml that points at the pty
 * link. Each Run writes any extra files into that folder, so files left by one run stay there for
 * later ones, then runs the example there and collects its standard output. Dispose kills the
 * processes, removes both links and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ZPI device stand-in (stubs/zpidevice.py) behind a socat pty pair linked as /dev/ttyUSBzs[pid], and a
    /// temporary folder holding the example's ping.zjs and Local.xml and a Global.xml naming that link.
    /// Run starts the ZScript example program there, as the README does.
    /// </summary>
    public sealed class ZScriptRig : IDisposable
    {
        readonly List<Process> procs = new List<Process>();
        /// <summary>
        /// Run uses this folder as the example's working directory, and the assertions match paths
        /// built from it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "zscript" + Process.GetCurrentProcess().Id);
        /// <summary>
        /// link is the port name written into Global.xml, and dev is the other end, which the
        /// device script opens.
        /// </summary>
        readonly string link, dev;

        public ZScriptRig()
        {
            // Walks up to the folder holding stubs/zpidevice.py. TrimEnd is needed so that
            // GetDirectoryName moves to the parent.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/zpidevice.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Directory.CreateDirectory(Dir);
            link = "/dev/ttyUSBzs" + Process.GetCurrentProcess().Id;
            dev = "/tmp/ttyUSBzs" + Process.GetCurrentProcess().Id + "dev";
            Start("socat", "pty,raw,echo=0,link=" + link + " pty,raw,echo=0,link=" + dev);
            // Waits at most 5 s for socat's links before starting the script on dev.
            for (int i = 0; i < 50 && !(File.Exists(link) && File.Exists(dev)); i++)
                Thread.Sleep(100);
            Start("python3", Path.Combine(root, "stubs/zpidevice.py") + " --serial " + dev);

            // Copies with overwrite, so a folder left over from an earlier run with the same
            // process id does not make the copy fail.
            foreach (string f in new[] { "ping.zjs", "Local.xml" })
                File.Copy(Path.Combine(root, "ZScriptExample", f), Path.Combine(Dir, f), true);
            // Every "/dev/ttyUSBzs" in the example's Global.xml becomes the link, e.g.
            // "/dev/ttyUSBzs4242" for process 4242.
            File.WriteAllText(Path.Combine(Dir, "Global.xml"), File.ReadAllText(Path.Combine(root, "ZScriptExample/Global.xml"))
                .Replace("/dev/ttyUSBzs", link));
        }

        Process Start(string file, string args)
        {
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Dir });
            // Reads the output asynchronously, so a full pipe never blocks socat or the script.
            p.BeginOutputReadLine();
            procs.Add(p);
            return p;
        }

        /// <summary>
        /// Writes the given files into the folder, runs the example with args and returns its output. When a line
        /// of output equals waitFor, the line send is written to its standard input.
        /// </summary>
        public string Run(string args, string waitFor = null, string send = null, params string[] files)
        {
            // files holds name/content pairs. An odd last entry is ignored: with 3 entries, i = 0
            // writes one file and i = 2 fails the check 3 < 3.
            for (int i = 0; i + 1 < files.Length; i += 2)
                File.WriteAllText(Path.Combine(Dir, files[i]), files[i + 1]);
            ProcessStartInfo si = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZScriptExample.exe") + " " + args)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Dir };
            // Lets Mono map the Windows-style paths the program uses. The messages asserted below
            // still show backslashes, e.g. Dir + "\nosuch.zjs".
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Output lines arrive on pool threads, so appends take a lock.
            StringBuilder output = new StringBuilder();
            using (Process p = Process.Start(si))
            {
                p.OutputDataReceived += (s, e) =>
                {
                    // A null Data marks the end of the stream.
                    if (e.Data == null) return;
                    lock (output) output.AppendLine(e.Data);
                    // Sends the reply once for each line equal to waitFor. An IOException from a
                    // program that has already exited is ignored.
                    if (e.Data == waitFor)
                        try { p.StandardInput.WriteLine(send); } catch (IOException) { }
                };
                p.BeginOutputReadLine();
                // Bounds each run at 30 s and puts the output gathered so far into the failure
                // message.
                if (!p.WaitForExit(30000)) { p.Kill(); Assert.Fail("example did not end: " + output); }
                // The second WaitForExit, without a timeout, waits until the asynchronous output
                // has been fully delivered, so the returned text is complete.
                p.WaitForExit();
            }
            return output.ToString();
        }

        public void Dispose()
        {
            // Kills the device script before socat.
            procs.Reverse();
            foreach (Process p in procs)
                try { p.Kill(); p.WaitForExit(5000); } catch { }
            // A killed socat leaves its links behind.
            File.Delete(link);
            File.Delete(dev);
            // Deletes the folder recursively, including files that tests wrote through Run.
            Directory.Delete(Dir, true);
        }
    }

    public class ZScriptTests : IClassFixture<ZScriptRig>
    {
        readonly ZScriptRig rig;

        public ZScriptTests(ZScriptRig rig) { this.rig = rig; }

        [Fact]
        public void PingScriptPassesAndCompleteFalseFails()
        {
            string output = rig.Run("ping.zjs");
            Assert.Contains("TEST_RESULT: PASSED", output);
            // PingCount in Local.xml, read with GetCfgVal, is 2.
            Assert.Equal(2, output.Split(new[] { "DEV1: SYS_PING_RESPONSE, capabilities 0x179" }, StringSplitOptions.None).Length - 1);

            // The handler completes with false on the ping response, which must yield FAILED.
            output = rig.Run("fail.zjs", null, null, "fail.zjs",
                "ZEngine.add_OnMessageZPI2(function (d, id, msg) { if (id == EVTARIX.ZPI2.MESSAGE_ID.SYS_PING_RESPONSE) ZEngine.Complete(false); });\n" +
                "ZEngine.Send('DEV1', new EVTARIX.ZPI2.SYS_PING());\n");
            Assert.Contains("TEST_RESULT: FAILED", output);

            // The response's handler runs while the script body is still busy.
            output = rig.Run("busy.zjs", null, null, "busy.zjs",
                "ZEngine.add_OnMessageZPI2(function (d, id, msg) { if (id == EVTARIX.ZPI2.MESSAGE_ID.SYS_PING_RESPONSE) ZEngine.Complete(true); });\n" +
                "ZEngine.Send('DEV1', new EVTARIX.ZPI2.SYS_PING());\n" +
                "for (var t = Date.now(); Date.now() - t < 1000;) ;\n");
            Assert.Contains("TEST_RESULT: PASSED", output);
        }

        [Fact]
        public void ErrorsNameTheFileAndLine()
        {
            string output = rig.Run("syntax.zjs", null, null, "syntax.zjs", "var a = 1;\nvar b = ;\n");
            Assert.Contains("TEST_RESULT: COMPILE_TIME_ERROR", output);
            Assert.Contains("syntax.zjs\nLine: 2\nSource: var b = ;", output);

            output = rig.Run("main.zjs", null, null, "inc.zjs", "// helper\nfunction helper() {\n  return missing.value;\n}\n",
                "main.zjs", "var a = 1;\ninclude \"inc.zjs\";\nhelper();\n");
            Assert.Contains("TEST_RESULT: RUNTIME_ERROR", output);
            Assert.Contains("Error: missing is not defined", output);
            Assert.Contains("inc.zjs\nLine: 3\nSource:   return missing.value;", output);
        }

        [Fact]
        public void AMissingOrCircularIncludeIsACompileTimeErrorAndMergesNothing()
        {
            string output = rig.Run("incmissing.zjs", null, null, "incmissing.zjs", "var a = 1;\ninclude \"nosuch.zjs\";\n");
            Assert.Contains("TEST_RESULT: COMPILE_TIME_ERROR", output);
            Assert.Contains("Unable to load include script file: '" + rig.Dir + "\\nosuch.zjs'", output);
            // Merging a script whose include is missing reports that nothing was merged.
            Assert.Contains("nothing merged", rig.Run("--merge incmissing.zjs merged.zjs"));

            // Two files that include each other must end as a compile-time error, not run without
            // end.
            output = rig.Run("loopa.zjs", null, null, "loopa.zjs", "include \"loopb.zjs\";\n", "loopb.zjs", "include \"loopa.zjs\";\n");
            Assert.Contains("TEST_RESULT: COMPILE_TIME_ERROR", output);
            Assert.Contains("File is being included too many times: " + rig.Dir + "\\loopa.zjs", output);
        }

        [Fact]
        public void AReadOnlyScriptRuns()
        {
            // For root only an immutable file cannot be opened for writing.
            string script = Path.Combine(rig.Dir, "readonly.zjs");
            // chattr +i makes the file immutable, which needs root. The finally block clears the
            // flag so that Dispose can delete the folder.
            File.WriteAllText(script, "ZEngine.Complete(true);\n");
            Process.Start("chattr", "+i " + script).WaitForExit();
            try { Assert.Contains("TEST_RESULT: PASSED", rig.Run("readonly.zjs")); }
            finally { Process.Start("chattr", "-i " + script).WaitForExit(); }
        }

        [Fact]
        public void GenerateScriptMergesTheIncludedFiles()
        {
            // The include line is replaced by b.zjs's text. b.zjs has no final newline, yet the
            // merged text has one after "a = 2;".
            Assert.Contains("merged into merged.zjs", rig.Run("--merge a.zjs merged.zjs", null, null,
                "a.zjs", "var a = 1;\ninclude \"b.zjs\";\nZEngine.Complete(a == 2);\n", "b.zjs", "// b\na = 2;"));
            Assert.Equal("var a = 1;\n// b\na = 2;\nZEngine.Complete(a == 2);\n", File.ReadAllText(Path.Combine(rig.Dir, "merged.zjs")));
        }

        [Fact]
        public void PauseResumeTerminateAndTimeout()
        {
            // The example prints "paused", and the test answers "resume" so the script goes on to
            // Complete(true).
            string output = rig.Run("pause.zjs", "paused", "resume", "pause.zjs", "ZEngine.Pause();\nZEngine.Complete(true);\n");
            Assert.Contains("TEST_RESULT: PASSED", output);
            // Reuses the pause.zjs written above. Answering "terminate" instead gives
            // USER_ABORTED.
            Assert.Contains("TEST_RESULT: USER_ABORTED", rig.Run("pause.zjs", "paused", "terminate"));

            // wait.zjs never completes. Its WriteLog text appears as "trace: waiting", which
            // triggers the terminate.
            output = rig.Run("wait.zjs", "trace: waiting", "terminate", "wait.zjs", "ZEngine.WriteLog('waiting');\n");
            Assert.Contains("TEST_RESULT: USER_ABORTED", output);

            // Run without input, the same script must end in TIMEOUT within Run's 30 s bound.
            Assert.Contains("TEST_RESULT: TIMEOUT", rig.Run("wait.zjs"));
        }

        [Fact]
        public void MissingAndMalformedGlobalConfigs()
        {
            // A global configuration file that does not exist gives PREREQUISITE_ERROR, while an
            // unclosed root element gives READ_CONFIG_ERROR.
            Assert.Contains("TEST_RESULT: PREREQUISITE_ERROR", rig.Run("ping.zjs missing.xml"));
            string output = rig.Run("ping.zjs bad.xml", null, null, "bad.xml", "<GlobalConfig><Timeout>1</Timeout>");
            Assert.Contains("TEST_RESULT: READ_CONFIG_ERROR", output);
            // A local configuration with no variables.
            Assert.Contains("TEST_RESULT: PASSED", rig.Run("pass.zjs Global.xml novars.xml", null, null, "pass.zjs", "ZEngine.Complete(true);\n",
                "novars.xml", "<LocalConfig><TestConfig><ConfigID>A</ConfigID><DeviceList><Device><ID>DEV1</ID></Device></DeviceList></TestConfig></LocalConfig>"));
        }

        [Fact]
        public void OtherScriptsGoToTheVbStandIn()
        {
            // A .vbs script is routed to the VB path, which reports a compile-time error.
            string output = rig.Run("test.vbs", null, null, "test.vbs", "Sub Main\nEnd Sub\n");
            Assert.Contains("TEST_RESULT: COMPILE_TIME_ERROR", output);
            Assert.Contains("VB scripts cannot be compiled here", output);
        }
    }
}
