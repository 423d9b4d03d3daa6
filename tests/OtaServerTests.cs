using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GaldaRo;
using Xunit;

namespace Tests
{
    // Each job runs OtaServer.exe as README starts it (from a folder of its own, with its config),
    // against the dongle stand-in (stubs/otadongle.py) on the far end of a socat pty pair.
    public class OtaServerTests : IDisposable
    {
        /// <summary>
        /// Counts constructor calls in this process. Interlocked keeps the increment atomic, so
        /// each instance gets a distinct id even if instances are built at the same time.
        /// </summary>
        static int runs;
        readonly string root, dir, portApp, portDev, log;
        readonly Process socat;
        Process dongle;

        public OtaServerTests()
        {
            root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/otadongle.py"))) root = Path.GetDirectoryName(root);
            // Example: process 4321 building its second instance gets "4321_2". Its folder is then
            // otaserver4321_2 and its links are /tmp/ttyOta4321_2A and /tmp/ttyOta4321_2B.
            string id = Process.GetCurrentProcess().Id + "_" + Interlocked.Increment(ref runs);
            dir = Path.Combine(Path.GetTempPath(), "otaserver" + id);
            Directory.CreateDirectory(dir);
            // The copies overwrite any earlier ones. The server then starts from a folder that
            // holds only these files, the config and whatever the test adds.
            foreach (string file in new[] { "OtaServer.exe", "GaldaRo.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file), true);
            // Replacing a string with itself copies the repository config unchanged. A later
            // Config call re-reads the original, so edits never pile up.
            Config("0.0.3", "0.0.3");
            log = Path.Combine(dir, "run.log");
            portApp = "/tmp/ttyOta" + id + "A";
            portDev = "/tmp/ttyOta" + id + "B";
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + portApp + " pty,raw,echo=0,link=" + portDev);
            // Waits at most 5 seconds (50 × 100 ms) for the link to appear, and carries on even if
            // it never does.
            for (int i = 0; i < 50 && !File.Exists(portDev); i++) Thread.Sleep(100);
        }

        public void Dispose()
        {
            // Each cleanup group has its own try, so a failure in one does not stop the next or
            // throw out of Dispose.
            try { dongle?.Kill(); } catch { }
            try { socat.Kill(); socat.WaitForExit(2000); } catch { }
            try { Directory.Delete(dir, true); File.Delete(portApp); File.Delete(portDev); } catch { }
        }

        void Config(string from, string to)
        {
            // The template is read from the repository root each time. Replace changes every
            // occurrence of from, and writes the file unchanged if from is absent.
            string xml = File.ReadAllText(Path.Combine(root, "OtaServer/OtaServerConfig.xml"));
            File.WriteAllText(Path.Combine(dir, "OtaServerConfig.xml"), xml.Replace(from, to));
        }

        internal static byte[] Image(ushort manufacturer, ushort type, uint version, int length)
        {
            // The array is the 56-byte header plus length payload bytes. Each byte is (i * 13 +
            // version) cut to a byte; for example, version 2 at i = 20 gives 262, stored as 6.
            // Images of different versions therefore differ.
            byte[] image = Enumerable.Range(0, 56 + length).Select(i => (byte)(i * 13 + version)).ToArray();
            // imageSize is the whole array, header included. A 3000-byte payload gives 3056, and a
            // 600-byte one gives 656.
            OtaCommon.OtaImageHeader header = new OtaCommon.OtaImageHeader
            {
                magicNumber = OtaCommon.OTA_HDR_MAGIC_NUMBER, headerVersion = OtaCommon.OTA_HDR_HEADER_VERSION, headerLength = 56,
                fileId = new OtaCommon.ZclOTA_FileID { manufacturer = manufacturer, type = type, version = version }, imageSize = (uint)image.Length
            };
            // OtaWriteHeader writes the header fields over the first bytes of the array. The
            // method is internal static, so the window tests reuse it.
            Assert.True(new OtaCommon().OtaWriteHeader(header, ref image));
            return image;
        }

        void StartDongle(string args)
        {
            dongle = Process.Start(new ProcessStartInfo("python3", Path.Combine(root, "stubs/otadongle.py") + " " + portDev +
                " --manufacturer 0x1234 --image-type 0x0005 --version 1 --out " + Path.Combine(dir, "client.bin") + " " + args) { UseShellExecute = false });
        }

        // Runs the server with the given options; returns its exit code, or null if it was still
        // running (waiting at a message box) when the log showed logUntil.
        int? Run(string args, int timeoutSeconds, string logUntil = null)
        {
            // The server talks to the app end of the pty and logs to run.log in the job folder.
            using (Process server = Process.Start(new ProcessStartInfo("mono", "OtaServer.exe -po " + portApp + " -lf " + log + " " + args) { WorkingDirectory = dir, UseShellExecute = false }))
            {
                // Polls every 100 ms, up to timeoutSeconds * 10 times. It stops early when the
                // server exits or when the log first contains logUntil.
                for (int i = 0; i < timeoutSeconds * 10 && !server.HasExited; i++)
                {
                    Thread.Sleep(100);
                    if (logUntil != null && File.Exists(log) && ReadLog().Contains(logUntil)) break;
                }
                // The exit code is read before Kill, so a server that had to be killed returns
                // null.
                int? exitCode = server.HasExited ? server.ExitCode : (int?)null;
                if (!server.HasExited) server.Kill();
                return exitCode;
            }
        }

        string ReadLog()
        {
            // FileShare.ReadWrite lets the test read the log while the server still holds it open
            // for writing.
            using (FileStream stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void UpdateWithoutPanDownloadsTheImageAndLogsTheRun()
        {
            byte[] image = Image(0x1234, 0x0005, 2, 3000);
            File.WriteAllBytes(Path.Combine(dir, "image.zigbee"), image);
            StartDongle("");
            // The run must end on its own with exit code 0 within 60 seconds.
            Assert.Equal(0, Run("-if " + Path.Combine(dir, "image.zigbee"), 60));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(dir, "client.bin")));
            string runLog = ReadLog();
            Assert.Contains("Node 0x796F - Download Complete - Status 0x00", runLog);
            Assert.Contains("Command Line Update Succeeded", runLog);
        }

        [Fact]
        public void UpdateWithPanScansJoinsAndDownloads()
        {
            byte[] image = Image(0x1234, 0x0005, 2, 3000);
            File.WriteAllBytes(Path.Combine(dir, "image.zigbee"), image);
            StartDongle("--pan 2B00:15 --pan 1A62:11");
            Assert.Equal(0, Run("-if " + Path.Combine(dir, "image.zigbee") + " -pa 1A62 -ch 11", 90));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(dir, "client.bin")));
            Assert.Contains("Joining Pan 0x1A62", ReadLog());
        }

        [Fact]
        public void ImageDirectoryServesTheFileOfTheClientsManufacturerAndType()
        {
            string images = Path.Combine(dir, "images");
            Directory.CreateDirectory(images);
            File.WriteAllBytes(Path.Combine(images, "1234-0006-0002.zigbee"), Image(0x1234, 0x0006, 2, 500));
            File.WriteAllBytes(Path.Combine(images, "5678-0005-0002.zigbee"), Image(0x5678, 0x0005, 2, 600));
            File.WriteAllBytes(Path.Combine(images, "1234-0005-0001.zigbee"), Image(0x1234, 0x0005, 1, 700));
            byte[] image = Image(0x1234, 0x0005, 3, 3000);
            File.WriteAllBytes(Path.Combine(images, "1234-0005-0003.zigbee"), image);
            StartDongle("");
            // The server gets a folder rather than a file. The assertion below accepts only the
            // version 3 image with matching manufacturer and type.
            Assert.Equal(0, Run("-id " + images, 60));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(dir, "client.bin")));
        }

        [Fact]
        public void RunFailsWhenNoClientAsksWithinDownloadStart()
        {
            // Cuts the wait from 60 seconds to 2, so the failure arrives fast. The number also
            // ends up in the logged message.
            Config("<download_start>60<", "<download_start>2<");
            File.WriteAllBytes(Path.Combine(dir, "image.zigbee"), Image(0x1234, 0x0005, 2, 100));
            StartDongle("");
            // The notify goes to another device, so the client never asks; the failure is shown in
            // a message box (and logged), and the run ends after it is answered.
            Assert.Null(Run("-if " + Path.Combine(dir, "image.zigbee") + " -de 0x1111", 60, "No Downloads Started Within 2 Seconds"));
            Assert.DoesNotContain("Download Started", ReadLog());
            Assert.False(File.Exists(Path.Combine(dir, "client.bin")));
        }

        [Fact]
        public void ConfigOfAnotherVersionIsReported()
        {
            // The copied config now carries a version other than the one the server expects.
            Config("<version>0.0.3<", "<version>0.0.2<");
            // The server stops at a message box, so Run returns null as soon as the log reports
            // the version it found.
            Assert.Null(Run("-if image.zigbee", 60, "Found = 0.0.2"));
            Assert.Contains("Expected = 0.0.3", ReadLog());
        }

        [Fact]
        public void HeaderWrittenIsReadBackWithItsOptionalFields()
        {
            OtaCommon otaCommon = new OtaCommon();
            OtaCommon.OtaImageHeader header = new OtaCommon.OtaImageHeader
            {
                magicNumber = OtaCommon.OTA_HDR_MAGIC_NUMBER, headerVersion = 0x0100, headerLength = OtaCommon.OTA_HEADER_LEN_MAX,
                fieldControl = OtaCommon.OTA_FC_SCV_PRESENT | OtaCommon.OTA_FC_DSF_PRESENT | OtaCommon.OTA_FC_HWV_PRESENT,
                fileId = new OtaCommon.ZclOTA_FileID { manufacturer = 0x1234, type = 0xABCD, version = 0x01020304 },
                stackVersion = 2, imageSize = 0x11223344, secCredentialVer = 7, minHwVer = 0x0102, maxHwVer = 0x0304
            };
            header.headerString[0] = (byte)'T';
            header.destIEEE[7] = 0x88;
            byte[] data = new byte[OtaCommon.OTA_HEADER_LEN_MAX];
            Assert.True(otaCommon.OtaWriteHeader(header, ref data));
            // The 32-bit image size is stored little-endian: 0x11223344 becomes 44 33 22 11 at the
            // image-size position.
            Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, data.Skip(OtaCommon.OTA_HEADER_IMAGE_SIZE_POS).Take(4));

            // OtaParseHeader fills read through ref, so it starts as null.
            OtaCommon.OtaImageHeader read = null;
            Assert.True(otaCommon.OtaParseHeader(ref read, data));
            Assert.Equal(header.fileId, read.fileId);
            // Packing the fields into object arrays compares six values of different types in one
            // assertion.
            Assert.Equal(new object[] { header.imageSize, header.secCredentialVer, header.minHwVer, header.maxHwVer, header.headerString[0], header.destIEEE[7] },
                         new object[] { read.imageSize, read.secCredentialVer, read.minHwVer, read.maxHwVer, read.headerString[0], read.destIEEE[7] });
            // Without room for the optional fields the header does not parse
            Assert.False(otaCommon.OtaParseHeader(ref read, data.Take(60).ToArray()));
        }

        [Fact]
        public void FileNamesCarryTheFileIdInHex()
        {
            OtaCommon otaCommon = new OtaCommon();
            // The name starts empty and OtaGetFileName fills it through ref.
            string name = "";
            Assert.True(otaCommon.OtaGetFileName(ref name, new OtaCommon.ZclOTA_FileID { manufacturer = 0x1234, type = 0x0005, version = 0x10 }, null));
            // Each ID part is printed in hex: 0x10 becomes 0010 and 0x0005 becomes 0005.
            Assert.Equal("1234-0005-0010.zigbee", name);
            name = "";
            otaCommon.OtaGetFileName(ref name, new OtaCommon.ZclOTA_FileID { manufacturer = 0xFFFF, type = 0xABCD, version = 0xFFFFFFFF }, "_x");
            // Manufacturer 0xFFFF and version 0xFFFFFFFF are printed as "*", and the suffix goes
            // before the .zigbee extension.
            Assert.Equal("*-ABCD-*_x.zigbee", name);

            OtaCommon.ZclOTA_FileID fileId = new OtaCommon.ZclOTA_FileID();
            // Splitting reverses the naming, including an 8-digit version.
            Assert.True(otaCommon.OtaSplitFileName("1A2B-00CD-0102030F.zigbee", ref fileId));
            Assert.Equal(new OtaCommon.ZclOTA_FileID { manufacturer = 0x1A2B, type = 0x00CD, version = 0x0102030F }, fileId);
            // A name without the .zigbee extension is refused.
            Assert.False(otaCommon.OtaSplitFileName("1234-0005-0010", ref fileId));
        }
    }

    // One OtaServer window (its message loop on a thread of its own) on a socat pty pair, with the
    // dongle stand-in on the far end (PANs 2B00 and 1A62, block request delay 20 ms). The window
    // becomes SharedObjects.mainWin, the owner of every message box, so its tests run alone.
    [CollectionDefinition("OtaServerWindow", DisableParallelization = true)]
    public class OtaServerWindowCollection { }

    public class OtaServerWindowFixture : IDisposable
    {
        /// <summary>
        /// The form lives on the thread WindowThread.Start gives it, so its controls must be
        /// reached through Invoke.
        /// </summary>
        public OtaServer.OtaServer Window;
        public readonly string Dir;
        /// <summary>
        /// Both queues are filled from other threads: the process output reader and the message-box
        /// handler. Nothing clears them, so they gather lines across every test in the collection.
        /// </summary>
        public readonly ConcurrentQueue<string> DongleLines = new ConcurrentQueue<string>(), Boxes = new ConcurrentQueue<string>();
        readonly string portApp, portDev;
        readonly Process socat, dongle;

        public OtaServerWindowFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/otadongle.py"))) root = Path.GetDirectoryName(root);
            // Only one fixture exists per process, so the process id alone keeps the names unique.
            string id = "W" + Process.GetCurrentProcess().Id;
            Dir = Path.Combine(Path.GetTempPath(), "otaserver" + id);
            Directory.CreateDirectory(Dir);
            portApp = "/tmp/ttyOta" + id + "A";
            portDev = "/tmp/ttyOta" + id + "B";
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + portApp + " pty,raw,echo=0,link=" + portDev);
            for (int i = 0; i < 50 && !File.Exists(portDev); i++) Thread.Sleep(100);
            // --delay 20 sets the block request delay the dialog test first reads back. The two
            // --pan options give the scan its two networks.
            dongle = new Process { StartInfo = new ProcessStartInfo("python3", Path.Combine(root, "stubs/otadongle.py") + " " + portDev +
                " --manufacturer 0x1234 --image-type 0x0005 --version 1 --delay 20 --pan 2B00:15 --pan 1A62:11 --out " + Path.Combine(Dir, "client.bin"))
                { UseShellExecute = false, RedirectStandardOutput = true } };
            // The handler is attached before Start. BeginOutputReadLine can run only after Start,
            // which is why the three lines come in this order.
            dongle.OutputDataReceived += (s, e) => { if (e.Data != null) DongleLines.Enqueue(e.Data); };
            dongle.Start();
            dongle.BeginOutputReadLine();

            // The window reads its config beside its assembly, which the test run may have copied elsewhere.
            string config = Path.Combine(Path.GetDirectoryName(typeof(OtaServer.OtaServer).Assembly.Location), OtaServer.OtaServer.ConfigFileName);
            // The copy comes from the current directory, which holds the test output's config.
            if (!File.Exists(config)) File.Copy(OtaServer.OtaServer.ConfigFileName, config);
            // Message boxes are closed, their captions noted; the dialogs the tests drive stay.
            Window = WindowThread.Start(() => new OtaServer.OtaServer(new CmdLineArgs()), f => f is OtaServer.BlockRequestDelay || f.Text == "Image To Offer", Boxes.Enqueue);
            // 115200 baud, 8 data bits, no parity, one stop bit and no flow control. This matches
            // the raw pty link.
            OtaServer.SharedAppObjs.serialMgr.SetPortSettings(new SerialMgr.PortSettings { portName = portApp, baudRate = 115200, flowOfControl = Handshake.None, parity = Parity.None, stopBits = StopBits.One, dataBits = 8 });
            // The port is still closed here, so the toggle opens it. The assertion makes the
            // fixture fail early if it cannot.
            Assert.True(Window.OpenClose_SerialPort());
        }

        // The window stays open (closing it ends the program's shared state); its port and threads stop.
        public void Dispose()
        {
            // The far end is stopped first, then the window's port and I/O threads.
            try { dongle.Kill(); } catch { }
            try { socat.Kill(); socat.WaitForExit(2000); } catch { }
            OtaServer.SharedAppObjs.serialMgr.ClosePort();
            OtaServer.SharedAppObjs.ioThreadMgr.ExitThreads();
            try { Directory.Delete(Dir, true); File.Delete(portApp); File.Delete(portDev); } catch { }
        }
    }

    // Each job presses the window's buttons, as a user does, against the dongle stand-in.
    [Collection("OtaServerWindow")]
    public class OtaServerWindowTests : IClassFixture<OtaServerWindowFixture>
    {
        readonly OtaServerWindowFixture fx;
        /// <summary>
        /// These are text prefixes, matched with StartsWith by Node.
        /// </summary>
        const string Pan = "Pan 0x1A62", Client = "Node 0x796F", Endpoint = "Endpoint 0x08";

        public OtaServerWindowTests(OtaServerWindowFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Runs f on the window's thread and blocks until it returns, then casts the result back to
        /// T.
        /// </summary>
        T Do<T>(Func<T> f) => (T)fx.Window.Invoke(f);

        /// <summary>
        /// Flattens the control tree depth-first, without the root itself.
        /// </summary>
        static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>
        /// Finds the first button with this exact text and presses it on the window's thread. First
        /// throws if there is none, and the 0 is returned only because Do needs a value.
        /// </summary>
        void Click(Control root, string text) => Do(() => { All(root).OfType<Button>().First(b => b.Text == text).PerformClick(); return 0; });

        bool Until(Func<bool> done, int seconds = 10)
        {
            // Each check runs on the window's thread. The 100 ms sleep comes after each failed
            // check, so the default 10 seconds means 100 tries.
            for (int i = 0; i < seconds * 10; i++, Thread.Sleep(100))
                if (Do(done)) return true;
            return false;
        }

        // The tree node at the path (each text the start of a node's text), or null
        TreeNode Node(params string[] path)
        {
            TreeNode node = null;
            foreach (string text in path)
                if ((node = (node?.Nodes ?? All(fx.Window).OfType<TreeView>().First().Nodes).Cast<TreeNode>().FirstOrDefault(n => n.Text.StartsWith(text))) == null) break;
            return node;
        }

        void Select(params string[] path)
        {
            Assert.True(Until(() => Node(path) != null));
            // The path is looked up again on the window's thread, where the node can be selected.
            Do(() => Node(path).TreeView.SelectedNode = Node(path));
        }

        void ScanAndJoin()
        {
            Click(fx.Window, "Scan");
            // Waits until both scanned PANs appear in the tree.
            Assert.True(Until(() => Node("Pan 0x2B00 - Channel 15") != null && Node("Pan 0x1A62 - Channel 11") != null));
            // The window is shared by every test in the class. If an earlier test already joined
            // 1A62, joining again is skipped.
            if (fx.Window.GetCurrentPanId() == 0x1A62) return;
            Select(Pan);
            Click(fx.Window, "Join");
            // Joining counts as done only when the window reports PAN 0x1A62 and the Router state.
            Assert.True(Until(() => fx.Window.GetCurrentPanId() == 0x1A62 && fx.Window.GetDeviceState() == OtaServer.ZDApp.DeviceState.Router));
        }

        void Discover()
        {
            ScanAndJoin();
            Click(fx.Window, "Discover");
            // Discovery counts as done when the client's endpoint node appears under its node.
            Assert.True(Until(() => Node(Pan, Client, Endpoint) != null));
        }

        [Fact]
        public void ScanShowsThePansJoinJoinsTheSelectedAndLeaveLeaves()
        {
            ScanAndJoin();
            Click(fx.Window, "Leave");
            // After Leave, the window must report PAN 0xFFFE and the Init state.
            Assert.True(Until(() => fx.Window.GetCurrentPanId() == 0xFFFE && fx.Window.GetDeviceState() == OtaServer.ZDApp.DeviceState.Init));
        }

        [Fact]
        public void DiscoverShowsTheClientAndItsEndpoint()
        {
            Discover();
        }

        [Fact]
        public void ReadAttributesShowsTheClientsValuesWithTheirNames()
        {
            Discover();
            Select(Pan, Client, Endpoint);
            Click(fx.Window, "Read Attributes");
            // Reading adds one child node per attribute, 11 in all.
            Assert.True(Until(() => Node(Pan, Client, Endpoint).Nodes.Count == 11));
            string[] values = Do(() => Node(Pan, Client, Endpoint).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            Assert.Contains("File Version = 0x00000001", values);
            Assert.Contains("Manufacturer Id = 0x1234", values);
            Assert.Contains("Image Type Id = 0x0005", values);
            Assert.Contains("Image Stamp - Unsupported Attribute", values);
        }

        // Each Image Notify asks for the image (the window was started with no -if or -id) and offers the one chosen.
        [Fact]
        public void ImageNotifyStartsADownloadOfTheImage()
        {
            Discover();
            string client = Path.Combine(fx.Dir, "client.bin");
            foreach (uint version in new uint[] { 2, 3 })
            {
                byte[] image = OtaServerTests.Image(0x1234, 0x0005, version, 600);
                string file = Path.Combine(fx.Dir, "image" + version + ".zigbee");
                File.WriteAllBytes(file, image);
                Select(Pan, Client);
                // BeginInvoke queues the click and returns at once. The test thread can then poll
                // for the dialog while the handler runs.
                fx.Window.BeginInvoke(new MethodInvoker(() => Click(fx.Window, "Image Notify")));
                Form dialog = null;
                // The dialog is found by its caption among the application's open forms, and only
                // once it is visible.
                Assert.True(Until(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Image To Offer" && f.Visible)) != null));
                // Typed in as a user does: the folder (the dialog may start in one that is gone), then the file.
                foreach (string name in new[] { fx.Dir, file })
                {
                    // The combo box with DropDown style is the editable file-name box. Open with a
                    // folder in it moves there, and Open with a file picks it.
                    Do(() => All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = name);
                    Click(dialog, "Open");
                }
                // Waits up to 30 seconds until client.bin holds this exact image.
                Assert.True(Until(() => File.Exists(client) && File.ReadAllBytes(client).SequenceEqual(image), 30));
            }
            // Each download is 656 bytes: 600 of payload plus the 56-byte header. DongleLines is
            // never cleared, so the count covers the whole fixture's life.
            Assert.Equal(2, fx.DongleLines.Count(line => line == "download complete: 656 bytes, status 0x00"));
        }

        [Fact]
        public void BlockRequestDelayReadsWritesAndRefusesAnEmptyField()
        {
            // The click is queued, so the test thread is free to find the dialog while the handler
            // runs.
            fx.Window.BeginInvoke(new MethodInvoker(() => Click(fx.Window, "Block Request Delay")));
            OtaServer.BlockRequestDelay dialog = null;
            Assert.True(Until(() => (dialog = Application.OpenForms.OfType<OtaServer.BlockRequestDelay>().FirstOrDefault()) != null));
            TextBox delay = Do(() => All(dialog).OfType<TextBox>().First());
            Assert.True(Until(() => delay.Text == "20"));
            Do(() => delay.Text = " ");
            Click(dialog, "Write");
            // A field holding only a space is refused with a message box. Its caption reaches
            // Boxes, because the fixture closes every box that is not one of the two dialogs.
            Assert.True(Until(() => fx.Boxes.Any(box => box.Contains("BlockRequestDelay"))));
            Do(() => delay.Text = "250");
            Click(dialog, "Write");
            // A valid value is confirmed by the dialog's label.
            Assert.True(Until(() => All(dialog).OfType<Label>().Any(l => l.Text == "Written")));
            Do(() => delay.Text = "");
            Click(dialog, "Read");
            // The field is cleared first, so seeing 250 proves that Read fetched it from the
            // device.
            Assert.True(Until(() => delay.Text == "250"));
            Assert.Single(fx.DongleLines, line => line.StartsWith("rx 21 09"));
            // The dialog is closed on its own thread so it does not stay open for later tests.
            Do(() => { dialog.Close(); return 0; });
        }
    }
}
