using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GaldaRo;
using SerialBootTool;
using Xunit;
using Sbt = SerialBootTool.SerialBootTool;

namespace Tests
{
    // One SerialBootTool window (its message loop on its own thread) wired to a socat pty pair;
    // each test starts the serial-bootloader stand-in (stubs/sbdevice.py) on the far end.
    public class SerialBootToolFixture : IDisposable
    {
        public string Root, PortApp, PortDev, Dir;
        public Sbt Form;
        Process socat;

        public SerialBootToolFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "stubs/sbdevice.py"))) Root = Path.GetDirectoryName(Root);
            Dir = Path.Combine(Path.GetTempPath(), "sbt" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(Dir);
            PortApp = "/tmp/ttySBT" + Process.GetCurrentProcess().Id + "A";
            PortDev = "/tmp/ttySBT" + Process.GetCurrentProcess().Id + "B";
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + PortApp + " pty,raw,echo=0,link=" + PortDev);
            for (int i = 0; i < 50 && !File.Exists(PortDev); i++) Thread.Sleep(100);

            // The form reads its config from the current directory (the test output holds a copy)
            // and asks for a family when none is set.
            Assert.True(File.Exists("SerialBootToolConfig.xml"));
            // The generated Settings type is looked up by name, and DeviceFamily is set on its
            // Default instance to BLE before the form is built.
            Type settings = typeof(Sbt).Assembly.GetType("SerialBootTool.Properties.Settings");
            settings.GetProperty("DeviceFamily").SetValue(settings.GetProperty("Default").GetValue(null), (int)DeviceFamilySelect.DeviceFamily.BLE);
            // The predicate keeps no form open, so every dialog or message box the form raises is
            // closed, and its caption is ignored.
            Form = WindowThread.Start(() => new Sbt(new CmdLineArgs()), f => false, caption => { });
            SerialMgr.PortSettings port = new SerialMgr.PortSettings { portName = PortApp, baudRate = 115200, flowOfControl = Handshake.None, parity = Parity.None, stopBits = StopBits.One, dataBits = 8 };
            // Only the settings are stored here. Each test opens the port itself.
            SharedAppObjs.serialMgr.SetPortSettings(port);
        }

        public void Dispose()
        {
            try { socat.Kill(); socat.WaitForExit(2000); } catch { }
            // A killed socat leaves its links behind.
            File.Delete(PortApp);
            File.Delete(PortDev);
        }
    }

    public class SerialBootToolTests : IClassFixture<SerialBootToolFixture>, IDisposable
    {
        readonly SerialBootToolFixture fx;
        Process device;
        readonly ConcurrentQueue<string> deviceLines = new ConcurrentQueue<string>();
        readonly string flash;
        /// <summary>
        /// The image is 1000 bytes of (i * 7 + 3) cut to a byte, shared by all tests.
        /// </summary>
        static readonly byte[] Image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7 + 3)).ToArray();

        public SerialBootToolTests(SerialBootToolFixture fx)
        {
            this.fx = fx;
            // xUnit builds a new instance for every test. The flash file is removed, the image
            // rewritten and the family reset to BLE each time, undoing the family change made by
            // the invalidate test.
            flash = Path.Combine(fx.Dir, "flash.bin");
            File.Delete(flash);
            File.WriteAllBytes(Path.Combine(fx.Dir, "image.bin"), Image);
            SharedAppObjs.deviceFamily = DeviceFamilySelect.DeviceFamily.BLE;
        }

        void StartDevice(string args)
        {
            device = new Process { StartInfo = new ProcessStartInfo("python3", Path.Combine(fx.Root, "stubs/sbdevice.py") + " " + fx.PortDev + " --flash " + flash + " " + args) { UseShellExecute = false, RedirectStandardOutput = true } };
            device.OutputDataReceived += (s, e) => { if (e.Data != null) deviceLines.Enqueue(e.Data); };
            device.Start();
            device.BeginOutputReadLine();
            for (int i = 0; i < 100 && !deviceLines.Contains("READY"); i++) Thread.Sleep(50);
        }

        public void Dispose()
        {
            // Some tests leave the port already closed, so it is closed only if it is open.
            if (SharedAppObjs.serialMgr.IsPortOpen()) SharedAppObjs.serialMgr.ClosePort();
            try { device?.Kill(); device?.WaitForExit(2000); } catch { }
        }

        // Starts a load as WriteImage does; optionally cancels once the device has seen cancelAfter.
        SbControl.Result Load(string cancelAfter = null)
        {
            // The load runs on the shared control object, so the image goes into it first.
            Assert.True(SharedAppObjs.serialMgr.OpenPort());
            SbControl c = SharedAppObjs.sbControl;
            Assert.Equal(SbControl.Result.Success, SharedAppObjs.sbServer.ReadImageIntoMemory(ref SharedAppObjs.sbControl, Path.Combine(fx.Dir, "image.bin")));
            // These are the starting values the load expects. Result starts as Failure, so a load
            // that never sets it reads as failed.
            c.seqNum = 0xFFFF; c.addrOffset = 0; c.result = SbControl.Result.Failure; c.state = SbControl.ServerState.Handshake;
            ManualResetEvent done = new ManualResetEvent(false);
            LoadThread load = new LoadThread { LoadCompleteCallback = ok => done.Set() };
            load.Start();
            if (cancelAfter != null)
            {
                // Waits up to 5 seconds for a device line with the cancelAfter prefix, then stops
                // the load.
                for (int i = 0; i < 100 && !deviceLines.Any(l => l.StartsWith(cancelAfter)); i++) Thread.Sleep(50);
                load.StopLoadOperations();
            }
            // Whether it completes or is cancelled, the load must call back within 30 seconds.
            Assert.True(done.WaitOne(30000));
            return c.result;
        }

        [Theory]
        [InlineData("--rev 0")]
        [InlineData("--rev 1 --cc2538")]
        [InlineData("--rev 1")]
        [InlineData("--rev 1 --max-data 96")]
        public void LoadWritesVerifiesAndEnablesTheImage(string device)
        {
            StartDevice(device);
            Assert.Equal(SbControl.Result.Success, Load());
            // The device's flash equals the image padded with 0xFF.
            int end = Array.FindLastIndex(Image, b => b != 0xFF) + 1;
            Assert.Equal(Image.Take(end), File.ReadAllBytes(flash));
            // The device's lines reach the test a little after its answers.
            Assert.True(Until(() => deviceLines.Any(l => l.StartsWith("ENABLE 1"))));
        }

        [Theory]
        [InlineData("--rev 0 --corrupt 300", SbControl.Result.VerifyDataMismatch)]
        [InlineData("--rev 1 --fail WRITE", SbControl.Result.DeviceResponseError)]
        public void LoadFailsOnBadVerifyOrDeviceStatus(string device, SbControl.Result result)
        {
            StartDevice(device);
            Assert.Equal(result, Load());
            // A failed load must never reach the enable step.
            Assert.DoesNotContain(deviceLines, l => l.StartsWith("ENABLE"));
        }

        [Fact]
        public void LoadRetriesAnUnansweredWriteThenFails()
        {
            StartDevice("--mute WRITE");
            int timeout = ConfigData.loadTimeout;
            // Shortens the wait for each answer to 250 ms. The finally restores it so later tests
            // keep the configured timeout.
            ConfigData.loadTimeout = 250;
            try { Assert.Equal(SbControl.Result.NoResponse, Load()); }
            finally { ConfigData.loadTimeout = timeout; }
            Assert.Equal(1 + SbControl.SB_MAX_RETRIES, deviceLines.Count(l => l.StartsWith("WRITE")));
        }

        [Fact]
        public void CancelStopsALoad()
        {
            StartDevice("--mute WRITE");
            Stopwatch watch = Stopwatch.StartNew();
            // Writes go unanswered, so the load would keep waiting. It is cancelled as soon as the
            // first WRITE arrives.
            Assert.Equal(SbControl.Result.Canceled, Load("WRITE"));
            // The cancel must end the load within 3 seconds.
            Assert.True(watch.ElapsedMilliseconds < 3000);
        }

        [Theory]
        [InlineData("--rev 0", true)]
        [InlineData("--rev 1", true)]
        [InlineData("--rev 0", false)]
        public void EncryptReadsBackTheDevicesEncryptedImage(string device, bool progress)
        {
            File.WriteAllBytes(flash, Image);
            StartDevice(device);
            Assert.True(SharedAppObjs.serialMgr.OpenPort());
            SbControl c = SharedAppObjs.sbControl;
            c.seqNum = 0; c.addrOffset = 0; c.result = SbControl.Result.Failure; c.state = SbControl.ServerState.Handshake;
            ManualResetEvent done = new ManualResetEvent(false);
            bool success = false;
            EncryptThread encrypt = new EncryptThread { EncryptCompleteCallback = ok => { success = ok; done.Set(); } };
            // Runs with and without a progress callback.
            if (progress) encrypt.ReportProgressCallback = p => { };
            encrypt.Start();
            Assert.True(done.WaitOne(30000));
            Assert.True(success);
            // The expected data is the image padded with 0xFF to 1024 bytes, each byte XORed with
            // 0xA5. For example, the first byte 3 becomes 0xA6, and padding becomes 0x5A.
            byte[] expected = Image.Concat(Enumerable.Repeat((byte)0xFF, 1024 - Image.Length)).Select(b => (byte)(b ^ 0xA5)).ToArray();
            Assert.Equal(expected, c.encryptData.Cast<byte>());
            // The Cancel button stops every thread it has started, this ended one too.
            ((Thread)typeof(EncryptThread).GetField("taskThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(encrypt)).Join(5000);
            encrypt.StopEncryptOperations();
            // Stopping after the end must leave the shared state Idle.
            Assert.Equal(SbControl.ServerState.Idle, c.state);
        }

        // Calls a handler of the form on its own thread, as a click does.
        void Click(string handler)
        {
            MethodInfo click = typeof(Sbt).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            // Passes a null sender and EventArgs.Empty, and blocks until the handler returns on
            // the form's thread.
            fx.Form.Invoke(new Action(() => click.Invoke(fx.Form, new object[] { null, EventArgs.Empty })));
        }

        static bool Until(Func<bool> condition)
        {
            // Tries up to 300 times, 50 ms apart (about 15 seconds), and checks once more after
            // the loop.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void LoadImageButtonHandsNoResetVectorVerifyToTheVerify()
        {
            StartDevice("--rev 0 --corrupt 1");
            Type settings = typeof(Sbt).Assembly.GetType("SerialBootTool.Properties.Settings");
            // Sets the file the handler loads, through the Settings Default instance.
            settings.GetProperty("ImageFile_FileName").SetValue(settings.GetProperty("Default").GetValue(null), Path.Combine(fx.Dir, "image.bin"));
            CheckBox noResetVectorVerify = (CheckBox)typeof(Sbt).GetField("cbNoResetVectorVerify", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fx.Form);
            fx.Form.Invoke(new Action(() => noResetVectorVerify.Checked = true));
            Click("btnLoadImage_Click");
            // The corrupted byte lies in the reset vector, which verify then skips.
            Assert.True(Until(() => SharedAppObjs.sbControl.state == SbControl.ServerState.Idle && !SharedAppObjs.serialMgr.IsPortOpen()));
            Assert.Equal(SbControl.Result.Success, SharedAppObjs.sbControl.result);
            // Unchecks the box again, since the form is shared with the other tests.
            fx.Form.Invoke(new Action(() => noResetVectorVerify.Checked = false));
        }

        [Fact]
        public void EncryptImageButtonStartsNoReadWhenItsFileDialogIsCancelled()
        {
            StartDevice("--rev 0");
            // The save dialog is closed unanswered, as its Cancel does.
            Click("btnEncryptImage_Click");
            // No file was chosen, so the encrypt never started.
            Assert.Equal(SbControl.ServerState.Idle, SharedAppObjs.sbControl.state);
            Button encrypt = (Button)typeof(Sbt).GetField("btnEncryptImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fx.Form);
            // The button must be usable again after the cancelled dialog.
            Assert.True(encrypt.Enabled);
        }

        [Theory]
        [InlineData(DeviceFamilySelect.DeviceFamily.RF4CE, "TGT_BOOTLOAD 1")]
        [InlineData(DeviceFamilySelect.DeviceFamily.BLE, "FORCE_BOOT 1")]
        public void InvalidateImageSendsItsFrameToTheDevice(DeviceFamilySelect.DeviceFamily family, string frame)
        {
            StartDevice("");
            SharedAppObjs.deviceFamily = family;
            Click("tsmiInvalidateImage_Click");
            Assert.True(Until(() => deviceLines.Contains(frame)));
            // The handler leaves the port closed once the frame is sent.
            Assert.False(SharedAppObjs.serialMgr.IsPortOpen());
        }

        [Fact]
        public void OpenCloseTogglesThePort()
        {
            // Each toggle returns true: the first opens the port and the second closes it.
            Assert.True(fx.Form.OpenClose_SerialPort());
            Assert.True(SharedAppObjs.serialMgr.IsPortOpen());
            Assert.True(fx.Form.OpenClose_SerialPort());
            Assert.False(SharedAppObjs.serialMgr.IsPortOpen());
        }

        [Fact]
        public void ConfigOfAnotherVersionIsRefused()
        {
            string bad = Path.Combine(fx.Dir, "bad.xml");
            // Reads the config from the current directory and changes its version text before
            // writing the copy.
            File.WriteAllText(bad, File.ReadAllText("SerialBootToolConfig.xml").Replace("0.0.1", "0.0.2"));
            // The config with the changed version is refused, while the untouched one is accepted.
            Assert.False(new XmlDataReader().Read(bad));
            Assert.True(new XmlDataReader().Read("SerialBootToolConfig.xml"));
        }

        [Fact]
        public void OperationsLogWritesItsFile()
        {
            string log = Path.Combine(fx.Dir, "ops.log");
            // The log is opened on the form's thread.
            Assert.True((bool)fx.Form.Invoke(new Func<bool>(() => fx.Form.OpenOperationsLog(log))));
            SharedObjects.log.Write(Logging.MsgType.Info, "test", "logged line");
            // File logging is turned off and the log closed before the file is read.
            SharedObjects.log.SetFileLogging(false);
            SharedObjects.log.Close();
            Assert.Contains("logged line", File.ReadAllText(log));
        }
    }
}
