/*
 * Exercises the GaldaRo serial-link library piece by piece: framing and queueing of MT commands,
 * parsing of received frames, byte packing, the queue, the file and XML helpers, the transmit and
 * receive threads, and a serial port driven through a pseudo-terminal pair. Each test builds its
 * objects directly and hooks their callback properties to collect what they pass on. It then
 * checks the collected bytes, flags and events. Tests that start worker threads wait on events
 * with timeouts of a few seconds and stop the threads in finally blocks, so a failure does not
 * leave a thread running into the next test.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using GaldaRo;
using Xunit;

namespace Tests
{
    public class GaldaRoTests
    {
        [Fact]
        public void MtCmdUtilsSendQueuesTheFramedCommand()
        {
            MtCmdUtils mtCmdUtils = new MtCmdUtils();
            List<TxDataThread.TxData> sent = new List<TxDataThread.TxData>();
            // Captures each TxData instead of queuing it; returning true reports the queuing as
            // successful.
            mtCmdUtils.TxDataQueueCallback = txData => { sent.Add(txData); return true; };

            Assert.True(mtCmdUtils.Send(0x21, 0x08, new byte[] { 0x05 }, "NvRead", 1000));
            Assert.True(mtCmdUtils.Send(0x21, 0x01, null, "Ping"));

            // Frame layout is 0xFE, the data length, the two command bytes, the data, then the XOR
            // of every byte after 0xFE: 0x01^0x21^0x08^0x05 = 0x2D. The first Send, given a 1000
            // ms timeout, is queued as stop-and-wait.
            Assert.Equal(new byte[] { 0xFE, 0x01, 0x21, 0x08, 0x05, 0x2D }, sent[0].data);
            Assert.True(sent[0].stopWait);
            Assert.Equal(1000, sent[0].timeoutMs);
            // With no data the length is 0 and the check byte is 0x00^0x21^0x01 = 0x20; without a
            // timeout there is no stop-and-wait.
            Assert.Equal(new byte[] { 0xFE, 0x00, 0x21, 0x01, 0x20 }, sent[1].data);
            Assert.False(sent[1].stopWait);
        }

        [Fact]
        public void MtComParserJoinsASplitFrameAndDropsABadFcs()
        {
            MtComParser parser = new MtComParser();
            List<MtComParser.ComParserData> frames = new List<MtComParser.ComParserData>();
            parser.DataParserCallback = frames.Add;

            // The frame arrives in three pieces, with a stray 0x00 ahead of the 0xFE start byte
            // that the parser skips. No frame is delivered until the last piece completes it.
            parser.DataParser(new byte[] { 0x00, 0xFE, 0x02 });
            parser.DataParser(new byte[] { 0x61, 0x08 });
            // Check byte: 0x02^0x61^0x08^0x00^0x07 = 0x6C.
            parser.DataParser(new byte[] { 0x00, 0x07, 0x6C });
            Assert.Single(frames);
            // data holds only the payload; the command bytes come back in the MtMsg tag.
            Assert.Equal(new byte[] { 0x00, 0x07 }, frames[0].data);
            MtMsg msg = (MtMsg)frames[0].tag;
            Assert.Equal(0x61, msg.type);
            Assert.Equal(0x08, msg.cmd);

            // The same frame with 0x6D fails the check and is dropped without a callback, so the
            // count stays one.
            parser.DataParser(new byte[] { 0xFE, 0x02, 0x61, 0x08, 0x00, 0x07, 0x6D });
            Assert.Single(frames);
        }

        [Fact]
        public void DataUtilsRoundTripAndOverrun()
        {
            DataUtils dataUtils = new DataUtils();
            bool error = false;

            // A block loaded first stays behind what is loaded later at a lower index.
            ArrayList list = new ArrayList();
            int index = 0;
            dataUtils.LoadDataBytes(ref list, ref index, new byte[] { 0xAA, 0xBB }, ref error);
            index = 0;
            dataUtils.Load8Bits(ref list, ref index, 0x12, ref error);
            // The last argument picks byte order: false puts the low byte first (0x3456 gives 56
            // 34), true the high byte first (0x789ABCDE gives 78 9A BC DE).
            dataUtils.Load16Bits(ref list, ref index, 0x3456, ref error, false);
            dataUtils.Load32Bits(ref list, ref index, 0x789ABCDE, ref error, true);
            byte[] bytes = (byte[])list.ToArray(typeof(byte));
            Assert.False(error);
            Assert.Equal(new byte[] { 0x12, 0x56, 0x34, 0x78, 0x9A, 0xBC, 0xDE, 0xAA, 0xBB }, bytes);

            index = 0;
            // Unloading walks the same index forward with the same byte-order flags and gives each
            // value back.
            Assert.Equal(0x12, dataUtils.Unload8Bits(bytes, ref index, ref error));
            Assert.Equal(0x3456, dataUtils.Unload16Bits(bytes, ref index, out error, false));
            Assert.Equal(0x789ABCDEu, dataUtils.Unload32Bits(bytes, ref index, ref error, true));
            byte[] rest;
            dataUtils.UnloadDataBytes(bytes, 2, ref index, out rest, out error);
            Assert.False(error);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, rest);
            index = 1;
            // Eight bytes from index 1 read low byte first, 56 34 78 9A BC DE AA BB, give
            // 0xBBAADEBC9A783456.
            Assert.Equal(0xBBAADEBC9A783456UL, dataUtils.Unload64Bits(bytes, ref index, out error, false));
            Assert.False(error);

            // Four bytes from index 7 would need indexes 7 to 10 of a 9-byte array, so the read
            // sets error and leaves index at 7.
            index = 7;
            dataUtils.Unload32Bits(bytes, ref index, ref error, false);
            Assert.True(error);
            Assert.Equal(7, index);
            byte[] buffer = new byte[3];
            index = 2;
            error = false;
            // Two bytes at index 2 of a 3-byte array would run past its end, so Load16Bits sets
            // error.
            dataUtils.Load16Bits(ref buffer, ref index, 0x0102, ref error, false);
            Assert.True(error);
        }

        [Fact]
        public void QueueMgrKeepsOrderAndSignalsWhileItemsRemain()
        {
            QueueMgr queue = new QueueMgr("Test");
            queue.AddQTail(1);
            queue.AddQTail(2);
            // Adding to the tail sets the event.
            Assert.True(queue.qDataReadyEvent.WaitOne(0));

            object item = null;
            // The event is reset before each removal to see whether RemoveQHead sets it again. It
            // does while items remain but not after the last one, and removal from an empty queue
            // returns false.
            queue.qDataReadyEvent.Reset();
            Assert.True(queue.RemoveQHead(ref item));
            Assert.Equal(1, item);
            Assert.True(queue.qDataReadyEvent.WaitOne(0));

            queue.qDataReadyEvent.Reset();
            Assert.True(queue.RemoveQHead(ref item));
            Assert.Equal(2, item);
            Assert.False(queue.qDataReadyEvent.WaitOne(0));
            Assert.False(queue.RemoveQHead(ref item));
        }

        [Fact]
        public void FileMgrReadsToAnOffsetAndLetsGoOfAFileItCannotWrite()
        {
            // The process id keeps the temporary file name apart from other runs.
            string path = Path.Combine(Path.GetTempPath(), "filemgr" + Process.GetCurrentProcess().Id + ".bin");
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });
            FileMgr fileMgr = new FileMgr();
            // Errors are reported without message boxes, which would block the test.
            fileMgr.SetUseMsgBox(false);
            try
            {
                byte[] read = null;
                Assert.True(fileMgr.Open(path));
                Assert.True(fileMgr.Read(ref read, 2, 3));
                // The array comes back offset plus count long: the file's first three bytes start
                // at index 2 and the two bytes before them stay zero.
                Assert.Equal(new byte[] { 0, 0, 1, 2, 3 }, read);

                // A full disk: neither the write nor the flush of the bytes still buffered gets through.
                Assert.True(fileMgr.Open("/dev/full"));
                Assert.True(fileMgr.Write(new byte[10]));
                Assert.False(fileMgr.Write(new byte[8192]));
                // After the failed write the file is no longer open.
                Assert.False(fileMgr.CheckFileOpen());
                // A fresh FileMgr on another thread must answer within 5 s, so the failure leaves
                // nothing held that blocks other instances.
                Assert.True(Task.Run(() => new FileMgr().CheckFileOpen()).Wait(5000));
            }
            finally
            {
                // The temporary file is removed even when an assert fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void TxDataThreadTellsTheCallerOfAFailedStopWaitSendAndGoesOn()
        {
            // No receive side is attached, as before IoThreadMgr.Init.
            TxDataThread txData = new TxDataThread();
            ConcurrentQueue<string> sent = new ConcurrentQueue<string>();
            bool waiting = true, result = true;
            ManualResetEvent told = new ManualResetEvent(false);
            // Records each command name and returns false, reporting every send as failed.
            txData.TxDataCallback = tx => { sent.Enqueue(tx.cmdName); return false; };
            txData.TxWaitingCallback = w => waiting = w;
            try
            {
                // First is stop-and-wait with a 60 s timeout, yet its txResult must be called with
                // false within 5 s. The thread must also leave the waiting state and still send
                // Second.
                txData.dataQ.AddQTail(new TxDataThread.TxData { cmdName = "First", data = new byte[] { 1 }, stopWait = true, timeoutMs = 60000, txResult = (r, name, err) => { result = r; told.Set(); } });
                txData.dataQ.AddQTail(new TxDataThread.TxData { cmdName = "Second", data = new byte[] { 2 } });
                Assert.True(told.WaitOne(5000));
                Assert.False(result);
                Assert.False(waiting);
                // Second may be sent after told is set, so the test polls up to 50 times 100 ms.
                for (int i = 0; i < 50 && sent.Count < 2; i++) Thread.Sleep(100);
                Assert.Equal(new[] { "First", "Second" }, sent);
            }
            finally
            {
                // Stops the worker thread whether or not the asserts passed.
                txData.threadCtrl.ExitThread();
            }
        }

        [Fact]
        public void RxDataThreadReleasesTheStopWaitLockWhenItsCallbackThrows()
        {
            RxDataThread rxData = new RxDataThread();
            ManualResetEvent called = new ManualResetEvent(false);
            // The callback signals, then throws.
            rxData.RxDataCallback = data => { called.Set(); throw new InvalidOperationException("callback failed"); };
            try
            {
                rxData.dataQ.AddQTail(new RxDataThread.RxData());
                // Once the callback has run and thrown, RxStopWait on another thread must return
                // within 5 s, which it could not if the stop-wait lock were still held.
                Assert.True(called.WaitOne(5000));
                // The transmit thread arms and disarms each wait through RxStopWait.
                Assert.True(Task.Run(() => rxData.RxStopWait(false, null)).Wait(5000));
            }
            finally
            {
                rxData.threadCtrl.ExitThread();
            }
        }

        [Theory]
        [InlineData("0.0.1", "true", "250", true)]
        [InlineData("0.0.2", "true", "250", false)]
        [InlineData("0.0.1", "yes", "250", false)]
        [InlineData("0.0.1", "true", "40000", false)]
        public void XmlDataReaderUtilsReadsChecksVersionAndRange(string version, string flag, string timeout, bool good)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Builds a three-element config from the case's values; only the first case has all of
            // them good.
            xmlDoc.LoadXml("<config><version>" + version + "</version><log_rx_bytes>" + flag + "</log_rx_bytes><load_timeout>" + timeout + "</load_timeout></config>");
            XmlDataReaderUtils utils = new XmlDataReaderUtils();
            bool logRx = false, missing = false;
            int loadTimeout = 0;

            // The checks run in order and && stops at the first that fails: version 0.0.2 does not
            // match 0.0.1, yes is not read as a bool, and 40000 lies outside 0 to 32767. The
            // absent not_there element is accepted and takes its default, true.
            bool result = utils.VerifyVersion(xmlDoc, "test.xml", "version", "Version", "0.0.1", "Test")
                && utils.GetBool(xmlDoc, "test.xml", "log_rx_bytes", "Log Rx Bytes", ref logRx, false, "Test")
                && utils.GetBool(xmlDoc, "test.xml", "not_there", "Not There", ref missing, true, "Test")
                && utils.GetInt32(xmlDoc, "test.xml", "load_timeout", "Load Timeout", ref loadTimeout, 0, 32767, 5000, "Test");

            Assert.Equal(good, result);
            if (good)
            {
                Assert.True(logRx && missing);
                Assert.Equal(250, loadTimeout);
            }
        }

        [Fact]
        public void SerialMgrDeliversBytesFromAPtyPair()
        {
            // socat links two pseudo-terminals at these paths: SerialMgr opens one as its port and
            // the test plays the device on the other.
            string app = "/tmp/ttyGaldaRoA", dev = "/tmp/ttyGaldaRoB";
            // A killed socat leaves its links behind.
            File.Delete(app);
            File.Delete(dev);
            Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + app + " pty,raw,echo=0,link=" + dev) { UseShellExecute = false });
            SerialMgr serialMgr = new SerialMgr();
            try
            {
                // socat creates the links some time after it starts, so the test waits up to 5 s
                // for both.
                for (int i = 0; i < 50 && !(File.Exists(app) && File.Exists(dev)); i++)
                {
                    Thread.Sleep(100);
                }

                MemoryStream received = new MemoryStream();
                ManualResetEvent frameDone = new ManualResetEvent(false);
                List<bool> status = new List<bool>();
                // Records each open (true) and close (false) of the port.
                serialMgr.PortStatusChangeCallback = status.Add;
                // Bytes may arrive over several callbacks, so they are gathered until the 5-byte
                // frame is complete.
                serialMgr.DataReceivedCallback = data =>
                {
                    received.Write(data, 0, data.Length);
                    if (received.Length >= 5) frameDone.Set();
                };
                SerialMgr.PortSettings settings = serialMgr.GetPortSettings();
                settings.portName = app;
                serialMgr.SetPortSettings(settings);
                Assert.True(serialMgr.OpenPort());

                byte[] frame = { 0xFE, 0x00, 0x21, 0x01, 0x20 };
                using (FileStream device = new FileStream(dev, FileMode.Open, FileAccess.ReadWrite))
                {
                    device.Write(frame, 0, frame.Length);
                    device.Flush();
                    Assert.True(frameDone.WaitOne(5000));
                    Assert.Equal(frame, received.ToArray());

                    string errMsg;
                    Assert.True(serialMgr.WriteData(frame, out errMsg));
                    byte[] echo = new byte[5];
                    // The read runs as a task so the test can give up after 5 s instead of
                    // blocking.
                    Task read = Task.Run(() =>
                    {
                        // A pty read can return fewer bytes than asked for, so it loops until all
                        // 5 are in or a read returns 0.
                        for (int n = 0, r = 1; n < 5 && r > 0; n += r) r = device.Read(echo, n, 5 - n);
                    });
                    Assert.True(read.Wait(5000));
                    Assert.Equal(frame, echo);
                }

                Assert.True(serialMgr.ClosePort());
                // One open and one close, in that order.
                Assert.Equal(new[] { true, false }, status);
            }
            finally
            {
                // Closes the port again in case an assert failed while it was open, then stops
                // socat and removes its links.
                serialMgr.ClosePort();
                socat.Kill();
                socat.WaitForExit(2000);
                File.Delete(app);
                File.Delete(dev);
            }
        }
    }
}
