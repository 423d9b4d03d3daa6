/*
 * Tests the ZPort library against stubs/zpidevice.py, which each test starts through ZpiDevice
 * either behind a socat pty pair or on a TCP port that the script reports in its first output
 * line. The tests reach the device through the shared Controller.Instance, either by scanning
 * serial ports or by AddNetworkZPort with the host:port string. They then check the identity
 * fields, SendMsg results, events and tracing. ZpiDevice owns the processes it starts, kills them
 * in reverse order on Dispose and deletes the serial link. Because the Controller is shared, each
 * test either stops its ZPort or checks that the Controller dropped it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EVTARIX.ZPortLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs stubs/zpidevice.py, over TCP on 127.0.0.1 or behind a socat pty pair whose
    /// application end is linked as /dev/ttyUSBzp* so that SerialPort.GetPortNames() lists it.
    /// </summary>
    sealed class ZpiDevice : IDisposable
    {
        /// <summary>
        /// Holds processes in start order, so socat, when used, comes before the script.
        /// </summary>
        readonly List<Process> procs = new List<Process>();
        public string Connection;
        /// <summary>
        /// Set only in serial mode, so Dispose deletes a link only when socat made one.
        /// </summary>
        string link;

        public ZpiDevice(string serialName, string args)
        {
            // Walks up from the test binary's folder until it finds stubs/zpidevice.py.
            // BaseDirectory ends in '/', and without TrimEnd GetDirectoryName would return that
            // same folder again instead of its parent.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/zpidevice.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            if (serialName != null)
            {
                // Builds the device end of the pair, e.g. /dev/ttyUSBzp1 gives /tmp/ttyUSBzp1dev.
                // The library opens serialName and the script opens dev.
                string dev = "/tmp/" + Path.GetFileName(serialName) + "dev";
                Start("socat", "pty,raw,echo=0,link=" + serialName + " pty,raw,echo=0,link=" + dev);
                // Waits at most 50 × 100 ms = 5 s for socat to create both links, then goes on
                // whether or not they exist.
                for (int i = 0; i < 50 && !(File.Exists(serialName) && File.Exists(dev)); i++)
                    Thread.Sleep(100);
                args = "--serial " + dev + " " + args;
                Connection = link = serialName;
            }
            else
                args = "--tcp " + args;
            // Starts the script only after the links are in place, so it can open dev at once.
            Process p = Start("python3", Path.Combine(root, "stubs/zpidevice.py") + " " + args);
            if (serialName == null)
                Connection = "127.0.0.1:" + p.StandardOutput.ReadLine().Split(' ')[1];
        }

        Process Start(string file, string args)
        {
            // Redirects standard output so the TCP port line can be read.
            ProcessStartInfo si = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            Process p = Process.Start(si);
            procs.Add(p);
            return p;
        }

        public void Dispose()
        {
            // Reverses the list in place, so the script is killed before socat. Dispose can run
            // twice, as the SendMsg test does: the second call reverses the list back, Kill throws
            // on exited processes and that is swallowed, and File.Delete on an absent link does
            // nothing.
            procs.Reverse();
            foreach (Process p in procs)
            {
                try { p.Kill(); p.WaitForExit(5000); } catch { }
            }
            // Deletes the link because a killed socat leaves it behind.
            if (link != null)
                File.Delete(link);
        }
    }

    /// <summary>
    /// Each test stops its ZPort, so that no heartbeat of an earlier test runs into a later one.
    /// </summary>
    public class ZPortLibTests
    {
        /// <summary>
        /// Connect registers the TCP endpoint with the shared Controller and fails the test at once
        /// when it returns null.
        /// </summary>
        static ZPort Connect(ZpiDevice dev)
        {
            ZPort zp = Controller.Instance.AddNetworkZPort(dev.Connection);
            Assert.NotNull(zp);
            return zp;
        }

        [Theory]
        [InlineData("/dev/ttyUSBzp1", "", ZPort.SpiFormatVersion.SPI_VER2)]
        [InlineData("/dev/ttyUSBzp2", "--ver1", ZPort.SpiFormatVersion.SPI_VER1)]
        public void ManualScanFindsASerialDeviceInEachFrameFormat(string port, string format, ZPort.SpiFormatVersion version)
        {
            // The identity values passed to the script here are the ones the assertions below
            // expect back from the scan.
            using (ZpiDevice dev = new ZpiDevice(port, format + " --ieee 0x0011223344556677 --nwk 0x796F --type END_DEVICE --state 6 --caps 0x1179 --version 2.7.3"))
            {
                Controller.Instance.ManualScan(new PortSettings[] { new PortSettings(port, true) });
                // Looks the port up by name, because ZPortList may hold ports from other tests.
                ZPort zp = Array.Find(Controller.Instance.ZPortList, z => z.Name == port);
                Assert.NotNull(zp);
                Assert.Equal(version, zp.SpiVersion);
                Assert.Equal(0x0011223344556677UL, zp.ID);
                Assert.Equal(0x796F, zp.NetworkAddress);
                Assert.Equal("END_DEVICE", zp.DeviceType.ToString());
                Assert.Equal("DEV_END_DEVICE", zp.DeviceState.ToString());
                Assert.Equal(0x1179, zp.Capabilities);
                Assert.Equal("2.7.3", zp.StackVersion);
                Assert.True(zp.IsDongle);
                zp.Stop();
            }
        }

        [Fact]
        public void AutoScanKeepsScanningUntilADeviceAnswers()
        {
            string port = "/dev/ttyUSBzp3";
            ManualResetEvent found = new ManualResetEvent(false);
            // Sets the event only for this test's port, since the handler sees every port the
            // shared Controller finds.
            Controller.NewZPortFoundEventHandler handler = delegate(ZPort zp) { if (zp.Name == port) found.Set(); };
            Controller.AddOnNewZPortFound(handler);
            using (ZpiDevice dev = new ZpiDevice(port, "--answer-after 4"))
            {
                try
                {
                    Controller.Instance.StartAutoScan();
                    Assert.True(found.WaitOne(20000));
                }
                finally
                {
                    // The finally block stops scanning, removes the handler and stops the port
                    // even when the wait fails, so none of them reaches later tests.
                    Controller.Instance.StopAutoScan();
                    Controller.Instance.RemoveOnNewZPortFound(handler);
                    ZPort zp = Array.Find(Controller.Instance.ZPortList, z => z.Name == port);
                    if (zp != null)
                        zp.Stop();
                }
            }
        }

        [Fact]
        public void AddNetworkZPortConnectsOverTcp()
        {
            // Passing null for the serial name selects TCP mode.
            using (ZpiDevice dev = new ZpiDevice(null, "--ieee 0x0807060504030201 --nwk 0x1234 --type ROUTER --state 7"))
            {
                ZPort zp = Connect(dev);
                Assert.Equal(dev.Connection, zp.Name);
                Assert.Equal(0x0807060504030201UL, zp.ID);
                Assert.Equal(0x1234, zp.NetworkAddress);
                Assert.Equal("ROUTER", zp.DeviceType.ToString());
                Assert.Contains(zp, Controller.Instance.ZPortList);
                zp.Stop();
            }
            // A connection string without a port gives null instead of a ZPort.
            Assert.Null(Controller.Instance.AddNetworkZPort("127.0.0.1"));
            // A byte of line noise before each answer, and the answer's last byte coming later.
            using (ZpiDevice dev = new ZpiDevice(null, "--noise"))
                Connect(dev).Stop();
        }

        [Fact]
        public void SendMsgWaitsForTheMatchingResponseOnly()
        {
            using (ZpiDevice dev = new ZpiDevice(null, "--caps 0x0042"))
            {
                ZPort zp = Connect(dev);
                // Passing a message with a timeout returns a Response, while the overloads below
                // return only an error code. A message name that does not resolve gives
                // INVALID_CMD_ID.
                ZPort.Response rsp = zp.SendMsg(new EVTARIX.ZPI2.SYS_PING(), 2000);
                Assert.Equal(ZPort.SEND_ERROR_CODE.NO_ERROR, rsp.ErrorCode);
                Assert.Equal(0x0042, ((EVTARIX.ZPI2.SYS_PING_RESPONSE)rsp.ResponseObject).Capabilities);
                Assert.Equal(ZPort.SEND_ERROR_CODE.NO_ERROR, zp.SendMsg(new EVTARIX.ZPI2.SYS_VERSION()));
                Assert.Equal(ZPort.SEND_ERROR_CODE.INVALID_CMD_ID, zp.SendMsg("EVTARIX.ZPI2.NO_SUCH_MESSAGE"));
                // A hard reset gets no matching response within 1000 ms, so the Response carries
                // NO_MATCHING_RESPONSE_MESSAGE and a null ResponseObject.
                rsp = zp.SendMsg(new EVTARIX.ZPI1.SYS_RESET(EVTARIX.ZPI1.SYS_RESET.RESET_TYPE.HARD), 1000);
                Assert.Equal(ZPort.SEND_ERROR_CODE.NO_MATCHING_RESPONSE_MESSAGE, rsp.ErrorCode);
                Assert.Null(rsp.ResponseObject);
                // Waits up to 30 × 100 ms for the reset to finish before the device is killed.
                for (int i = 0; i < 30 && zp.Resetting; i++)
                    Thread.Sleep(100);
                // Kills the device early. The 500 ms sleep comes before the write that must then
                // fail with COM_PORT_WRITE_ERROR.
                dev.Dispose();
                Thread.Sleep(500);
                Assert.Equal(ZPort.SEND_ERROR_CODE.COM_PORT_WRITE_ERROR, zp.SendMsg(new EVTARIX.ZPI2.SYS_VERSION()));
                zp.Stop();
            }
        }

        [Fact]
        public void MessagesFromTheDeviceAndLostHeartbeatAreReported()
        {
            // The script is asked for an indication and later for silence. The handler counts only
            // a SYS_RESET_IND whose Reason is 0.
            using (ZpiDevice dev = new ZpiDevice(null, "--ind-after 1.5 --mute-after 2"))
            {
                ZPort zp = Connect(dev);
                ManualResetEvent ind = new ManualResetEvent(false), lost = new ManualResetEvent(false);
                zp.AddOnMsgAvail(delegate(ZPort sender, MsgAvailEventArgs e)
                {
                    if (e.ID2 == EVTARIX.ZPI2.MESSAGE_ID.SYS_RESET_IND && ((EVTARIX.ZPI2.SYS_RESET_IND)e.Message).Reason == 0)
                        ind.Set();
                });
                zp.AddOnNoRsp(delegate(ZPort sender) { lost.Set(); });
                Assert.True(ind.WaitOne(5000));
                // After the heartbeat is lost, the Controller has dropped the port, so this test
                // has no Stop.
                Assert.True(lost.WaitOne(40000));
                Assert.DoesNotContain(zp, Controller.Instance.ZPortList);
            }
        }

        [Fact]
        public void ResetWaitsForTheIndicationAndTheTraceStopsWithTraceOff()
        {
            // Uses a fresh file name each run, so an old trace cannot satisfy the checks below.
            string trace = Path.Combine(Path.GetTempPath(), "zportlib-test-" + Guid.NewGuid() + ".html");
            using (ZpiDevice dev = new ZpiDevice(null, ""))
            {
                ZPort zp = Connect(dev);
                Assert.True(zp.TraceOn(trace, true));
                ManualResetEvent heartbeat = new ManualResetEvent(false);
                // Resetting is already false when Reset returns, so Reset waits for the reset
                // indication.
                Assert.True(zp.Reset());
                Assert.False(zp.Resetting);
                // An outgoing SYS_PING in the trace shows the heartbeat running again after the
                // reset.
                zp.AddOnTrace(delegate(ZPort sender, ZPort.MESSAGE_TYPE type, string html, string txt)
                {
                    if (type == ZPort.MESSAGE_TYPE.OUTGOING && txt.Contains("SYS_PING"))
                        heartbeat.Set();
                });
                Assert.True(heartbeat.WaitOne(10000));
                Thread.Sleep(200);
                Assert.True(zp.TraceOff());
                // This SYS_VERSION is sent after TraceOff, so the last assertion requires it to be
                // absent from the file.
                zp.SendMsg(new EVTARIX.ZPI2.SYS_VERSION(), 2000);
                zp.Stop();
            }
            // Reads the file only after Stop and Dispose, then deletes it.
            string html = File.ReadAllText(trace);
            File.Delete(trace);
            Assert.Contains("SYS_RESET (0x4100)<BR>&nbsp;&nbsp;&nbsp;&nbsp;Type: SOFT (0x1)", html);
            Assert.Contains("SYS_RESET_IND (0x4180)<BR>&nbsp;&nbsp;&nbsp;&nbsp;Reason: 0x02", html);
            Assert.DoesNotContain("SYS_VERSION", html);
        }
    }
}
