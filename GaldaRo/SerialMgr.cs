/*
 * Wraps one serial port. OpenPort builds a SerialPort from the stored settings, opens it, and
 * starts a background read thread that is handed that exact port object. The thread loops only
 * while the shared serialPort field still refers to its own port, so clearing or replacing that
 * field is what ends it. ClosePort clears the field first, then closes the port and waits for the
 * thread. WriteData and IsPortOpen read the field once without taking portLock, so they can run
 * alongside an open or close.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace GaldaRo
{
    /// <summary>
    /// One serial port on System.IO.Ports.SerialPort. Received bytes are read on a background
    /// thread and handed to DataReceivedCallback in the order they arrive; every open and close is
    /// reported through PortStatusChangeCallback.
    /// </summary>
    public class SerialMgr
    {
        public struct PortSettings
        {
            public string portName;
            public int baudRate;
            public Handshake flowOfControl;
            public Parity parity;
            public StopBits stopBits;
            public int dataBits;
        }

        #region Delegates

        public delegate void DataReceivedDelegate(byte[] data);
        public delegate void PortStatusChangeDelegate(bool portOpen);

        #endregion

        #region Callbacks

        public DataReceivedDelegate DataReceivedCallback;
        public PortStatusChangeDelegate PortStatusChangeCallback;

        #endregion

        private const string moduleName = "SerialMgr";

        /// <summary>
        /// Defaults are 115200 baud, 8 data bits, no parity, one stop bit and no handshake. The
        /// port name is empty, which SerialPort rejects, so OpenPort logs the error and returns
        /// false until settings with a name are set.
        /// </summary>
        private PortSettings portSettings = new PortSettings() { portName = string.Empty, baudRate = 115200, flowOfControl = Handshake.None, parity = Parity.None, stopBits = StopBits.One, dataBits = 8 };
        private SerialPort serialPort = null;
        private Thread readThread = null;
        /// <summary>
        /// Serializes OpenPort and ClosePort only; IsPortOpen, WriteData and ReadThread read
        /// serialPort without it.
        /// </summary>
        private readonly object portLock = new object();

        public PortSettings GetPortSettings()
        {
            return portSettings;
        }

        /// <summary>
        /// Used by the next OpenPort.
        /// </summary>
        public void SetPortSettings(PortSettings newPortSettings)
        {
            portSettings = newPortSettings;
        }

        public bool IsPortOpen()
        {
            // The field is read once into a local, so a ClosePort that nulls it between the null
            // check and IsOpen cannot cause a null dereference.
            SerialPort port = serialPort;
            return (port != null) && port.IsOpen;
        }

        /// <summary>
        /// Returns false, with the reason in the log, if the port cannot be opened.
        /// </summary>
        public bool OpenPort()
        {
            lock (portLock)
            {
                // An already open port returns true at once, and PortStatusChangeCallback is not
                // raised again.
                if (IsPortOpen())
                {
                    return true;
                }

                try
                {
                    SerialPort port = new SerialPort(portSettings.portName, portSettings.baudRate, portSettings.parity, portSettings.dataBits, portSettings.stopBits);
                    port.Handshake = portSettings.flowOfControl;
                    // Read gives up after 100 ms with a TimeoutException, so an idle read loop
                    // still rechecks serialPort at least that often.
                    port.ReadTimeout = 100;
                    port.Open();
                    // The field is set only after Open succeeds, so a failed open leaves
                    // serialPort as it was. A read thread still bound to an older port object sees
                    // the new reference here and leaves its loop.
                    serialPort = port;
                }
                catch (Exception ex)
                {
                    SharedObjects.log.Write(Logging.MsgType.Error, moduleName, "Open " + portSettings.portName + " Failed: " + ex.Message);
                    return false;
                }

                readThread = new Thread(ReadThread);
                readThread.Name = moduleName;
                readThread.IsBackground = true;
                // The thread receives the port itself rather than reading the field, so it can
                // compare against serialPort to learn that it has been replaced or closed.
                readThread.Start(serialPort);
            }

            PortStatusChangeCallback?.Invoke(true);
            return true;
        }

        public bool ClosePort()
        {
            bool result = true;

            lock (portLock)
            {
                SerialPort port = serialPort;
                // Clearing the field before Close stops the read loop. Its pending Read then times
                // out or throws, and the catch finds serialPort no longer equal to its port, so it
                // exits without logging.
                serialPort = null;
                if (port != null)
                {
                    try
                    {
                        port.Close();
                    }
                    catch (Exception ex)
                    {
                        SharedObjects.log.Write(Logging.MsgType.Error, moduleName, "Close Failed: " + ex.Message);
                        result = false;
                    }

                    // After a read fault, ReadThread calls ClosePort on its own thread, and
                    // joining itself would hang, so the join is skipped then. Otherwise it waits
                    // up to 1000 ms.
                    if ((readThread != null) && (readThread != Thread.CurrentThread))
                    {
                        readThread.Join(1000);
                    }
                    readThread = null;
                }
            }

            // The closed status is reported even when no port was open.
            PortStatusChangeCallback?.Invoke(false);
            return result;
        }

        public bool WriteData(byte[] data, out string errMsg)
        {
            errMsg = null;
            try
            {
                SerialPort port = serialPort;
                if (port == null)
                {
                    errMsg = "Port Not Open";
                    return false;
                }

                // Any exception from Write is returned as errMsg with false. This covers a port
                // closed after the null check and a null data array.
                port.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        private void ReadThread(object portObject)
        {
            SerialPort port = (SerialPort)portObject;
            byte[] buffer = new byte[4096];

            while (serialPort == port)
            {
                int count;
                try
                {
                    // Read blocks until at least one byte is available or 100 ms pass, and returns
                    // at most 4096 bytes.
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    // A read fault other than the timeout closes the port, unless it is closed already.
                    if (serialPort == port)
                    {
                        SharedObjects.log.Write(Logging.MsgType.Error, moduleName, "Read Failed: " + ex.Message);
                        ClosePort();
                    }
                    break;
                }

                if (count > 0)
                {
                    // buffer is reused by the next Read, so each chunk goes out in its own array
                    // of exactly count bytes. For example, 7 bytes read gives a 7-byte array.
                    byte[] data = new byte[count];
                    Array.Copy(buffer, data, count);
                    DataReceivedCallback?.Invoke(data);
                }
            }
        }
    }
}
