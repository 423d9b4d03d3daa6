#define DEBUG

using System;
using System.IO.Ports;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net;
using EVTARIX.ZCmdMatchings;

namespace EVTARIX.ZPortLib
{
	/// <summary>
	/// This is the Controller class of ZPort coomunication library
	/// It initializes all the communication ports on the PC and covert all possible 
	/// device ports ino ZPorts
	/// </summary>
	public sealed class Controller : IDisposable
    {
        //Time interval before the Controller nexts scan for new devices
        private const int SCAN_INTERVAL = 5000; //ms
        private const string DEFAULT_COMPORT = "COM1";

        private PortManager     portManager;
        private ListDictionary  scannerList;
        private ListDictionary  zportList;
        private Timer           thrScanZPort;
       
        private static Controller instance;

        //the default connection port from user's perspective
        string curComport = DEFAULT_COMPORT;
        bool   scanInprogress = false;

        /// <summary>
        /// The event signaling a new device was found and plugged in
        /// </summary>
        public delegate void NewZPortFoundEventHandler(ZPort zp);

        static private event NewZPortFoundEventHandler OnNewZPortFoundHandler;
     
        /// <summary>
        /// The constructor
        /// </summary>
        /// 
        public Controller()
        {
          // When the process is the Visual Studio designer, the lists and portManager stay null.
          // Any later call that uses them then throws.
          if(Process.GetCurrentProcess().ProcessName != "devenv") //avoid crash in Design View
          {
            scannerList  = new ListDictionary();
            zportList    = new ListDictionary();
            portManager  = TransportManager.PortInstance;

            InitScanners();
          }

        }

        private void InitScanners()
        {
            // Called again before every scan. AddScanner only updates settings for ports it
            // already knows, so ports added since the last scan are picked up without duplicates.
            foreach ( string pname in portManager.PortList )
               AddScanner( new PortSettings(pname, true) );
        }

   #region Public Properties

        /// <summary>
        /// Singleton style accessing to the Controller object
        /// </summary>
        static public Controller Instance
        {
            get
            {
                // No lock is used, so two threads reading Instance at first use can each build a
                // Controller.
                if (instance == null)
                {
                    instance = new Controller();
                }
                return instance;
            }
        }

        /// <summary>
        /// Start device monitoring. Controller will scan newly connected devices every SCAN_INTERVAL ms
        /// </summary>
        /// 
        public void	StartAutoScan()
        {
            foreach ( DongleScanner scanner in scannerList.Values )
                scanner.Enabled = true;

            // Start timer threads to scan, and initialize all found devices.
            StopAutoScan();
            thrScanZPort = new Timer(new TimerCallback(this.ScanZPorts), null, 0, SCAN_INTERVAL);
        }

        /// <summary>
        /// Stops device monitoring
        /// </summary>
        public void StopAutoScan()
        {
            if (thrScanZPort != null)
            {
                thrScanZPort.Dispose();
            }
        }

        /// <summary>
        /// Causes the Controller to do a manual scan on all the ports to determine
        /// if new devices have been plugged in or unplugged
        /// </summary>
        public void ManualScan()
        {
            // Start timer threads to scan, and initialize all found devices.
            foreach ( DongleScanner scanner in scannerList.Values )
                scanner.Enabled = true;

            // SCan manually
            ScanZPorts(null);
        }

        /// <summary>
        /// Causes the Controller to do a manual scan on the ports listed in the 
        /// scanList
        /// </summary>
        /// <param name="scanList"></param>
        public void ManualScan( PortSettings[] scanList )
        {           
            // Scan Manually
            ScanZPorts( scanList );
        }

        #endregion


        /// <summary>
        /// Add a handler to the internal static OnNewZPortFound Event
        /// </summary>
        /// <param name="handler"></param>
        static public void AddOnNewZPortFound( NewZPortFoundEventHandler handler )
		{
			// The event is static, so its subscribers are shared by every Controller instance.
			if( handler != null )
                OnNewZPortFoundHandler += handler;
		}

        /// <summary>
        /// Remove a handler to the internal static OnNewZPortFound Event
        /// </summary>
        /// <param name="handler"></param>
        public void RemoveOnNewZPortFound( NewZPortFoundEventHandler handler )
		{
			if( handler != null )
                OnNewZPortFoundHandler -= handler;
		}

        #region Private Methods

        private DongleScanner AddScanner( PortSettings ps )
        {
            DongleScanner scanner;
            
            //Create the scanner only when it is not yet created
            if (!scannerList.Contains(ps.Name))
            {
                ZPort zp = new ZPort(ps);
                scanner = new DongleScanner(zp);
                scannerList.Add(ps.Name, scanner);
                // When a port stops answering, it is dropped from zportList. Its scanner stays in
                // scannerList so a later scan can find the board again.
                zp.AddOnNoRsp( new ZPort.NoRspEventHandler(RemoveZPort) ); //in case USB port is unplugged
            }
            else
            {   // we already have a scanner on this port - update the Port Settings
                // This is needed if any settings change seining it was last scanned.
                ((DongleScanner)scannerList[ps.Name]).ZPortObj.COMSettings = ps;
                scanner = ((DongleScanner)scannerList[ps.Name]);
            }

            return scanner;
        }
        /// <summary>
        /// Stops handling serial data on opened comports
        /// </summary>
        private void StopAllZPorts()
        {
            try
            {
                if (zportList != null)
                    foreach (ZPort zp in zportList.Values)
                        zp.Stop();

            }
            catch
            { }
        }

        // called when the controller object is about to get out of scope
        public void Dispose()
        {
            // Call public Dispose on the zport objects
            StopAutoScan();
            StopAllZPorts();

            // Call public Dispose on the portManager object
            if (portManager != null)
            {
                portManager.Dispose();
            }
        }

        /// <summary>
        /// call back method to deal with disconnected USB deivce
        /// Gets called if a USB port is unplugged
        /// </summary>
        /// <param name="sender"></param>
        private void RemoveZPort(ZPort sender)
        {
            // This runs on whatever thread raises NoRsp, while the scan thread may be enumerating
            // zportList. ListDictionary has no synchronization.
            zportList.Remove(sender.Name); //remove it
        }

        /// <summary>
        /// User's access to connection ports on the Computer
        /// </summary>
        public string[] COMPortList
        {
            get
            {
                int i = 0;
                ArrayList ports = portManager.PortList;
                // This returns a copy, so callers cannot change portManager's list.
                string[] names = new string[ports.Count];
                foreach ( string s in ports )
                    names[i++] = s;
                return names;
            }
        }

        /// <summary>
        /// User's access to current default connection port 
        /// </summary>
        public string CurrentComport
        {
            get { return curComport; }
            set { curComport = value; }
        }

        #endregion

        #region Scanning ZPorts for devices

        internal class DongleScanner
        {
            internal const int IDWAIT_INTERVAL_DEFAULT = 3000;
            internal const int IDWAIT_INTERVAL_CNT     = 10;

            private ZPort  zPort;  // the ZPort in question
            /// <summary>
            /// Cleared by ScanPort when it finishes and polled by WaitForScan. ScanZPorts sets it
            /// to true on the calling thread before each scan thread starts, so WaitForScan cannot
            /// see a scanner as idle before its thread has begun.
            /// </summary>
            private bool   isBusy;
            private bool   isEnabled;
            private int    timeoutInterval; // scan timeout value in ms

            internal DongleScanner( ZPort zp )
            {
                zPort  = zp;
                isBusy = false;
                isEnabled = false;
                // Each wait step is IDWAIT_INTERVAL_DEFAULT / IDWAIT_INTERVAL_CNT, so 3000 / 10
                // gives 300 ms, and a full scan of one port waits at most about 3 s.
                timeoutInterval = (IDWAIT_INTERVAL_DEFAULT / IDWAIT_INTERVAL_CNT);
            }

            internal int TimeoutValue
            {
                // Integer division loses the remainder, so setting 3005 stores 300 and reads back
                // 3000.
                get { return timeoutInterval * IDWAIT_INTERVAL_CNT; }
                // timeout will be set accurate only if the value setis a multiple of IDWAIT_INTERVAL_CNT
                set { timeoutInterval = value / IDWAIT_INTERVAL_CNT; }
            }

            internal bool IsBusy
            {
                get { return isBusy; }
                set { isBusy = value; }
            }

            internal bool Enabled
            {
                get { return isEnabled; }
                set { isEnabled = value; }
            }

            internal ZPort ZPortObj
            {
                get { return zPort; }
            }

            /// <summary>
            /// Scan this port for a SoC. 
            /// The port is STARTED and LEFT OPEN at the end
            /// </summary>
            internal void ScanPort() 
            {
                if (isEnabled)
                {
                    // IsScanning stays set until the end of this method. WaitForScan clears it for
                    // every port if the 10 s wait runs out.
                    zPort.IsScanning = true;
                    zPort.DoID( false );

                    // If DoID did not leave the port connected, the wait loop is skipped and the
                    // scanner is marked idle at once.
                    if ( zPort.IsConnected )
                    {
                        for ( int i = 0; i < IDWAIT_INTERVAL_CNT; i++ ) 
                        {
                            //Give it time
                            Thread.Sleep( timeoutInterval );

                            // The loop stops early on the first poll that sees a board. Otherwise
                            // it polls every timeoutInterval ms for IDWAIT_INTERVAL_CNT polls.
                            if ( zPort.IsZBBoard ) 
                            {
                                Debug.WriteLine("Controller::ScanPort()->Device found on " + zPort.Name);
                                break;
                            }
                            else if ( i == 5  ) 
                            {
                                // On the sixth poll, about 1.8 s in with the default timing, the
                                // ID request is sent once more with true as its argument.
                                zPort.DoID( true );
                            }
                        }
                    }
                }

                // These run even when the scanner is disabled. That way a disabled port still
                // clears IsBusy and never holds up WaitForScan.
                zPort.IsScanning = false;
                isBusy = false;
            }

        }

        /// <summary>
        /// This is the main scan function which starts individual threads to scan each port
        /// for Zigbee devices. It is called by the timer after every SCAN_INTERVAL seconds
        /// </summary>
        /// <param name="scanList"></param>
        private void ScanZPorts( object scanList )
        {
            // This guard keeps a timer tick from starting a scan while another scan is running.
            lock ( scannerList )
            {
                if ( scanInprogress )
                    return;

                scanInprogress = true;
            }

            //try init the scanners again
            InitScanners();
 
            // Close any opened ZPorts.
            StopAllZPorts();

            // Clear zigbee port
            zportList.Clear();

            // With an explicit list, only the ports named in it stay enabled. With no list, the
            // scanners keep their current Enabled state.
            if (scanList != null) 
            {
                // Disable all the scanners in the scannerList
                foreach (DongleScanner scanner in scannerList.Values)
                    scanner.Enabled = false;

                foreach (PortSettings ps in (PortSettings[])scanList) 
                {
                    // Update the ZPortPortSettings (does nothing if port is not actually a serial port)
                    if (scannerList.Contains(ps.Name))
                    {
                        ((DongleScanner)scannerList[ps.Name]).ZPortObj.COMSettings = ps;
                    }
                    else
                    {
                        // Add a new netwrok scanner 
                        if (!ps.IsSerialConnection)
                        {
                            // AddNetworkZPort scans the new port right away on this thread. It
                            // returns null, and adds nothing, when the name has no ':'.
                            AddNetworkZPort(ps.Name);
                        }
                    }

                    // Enable the scanner on the required ports
                    if (scannerList.Contains(ps.Name))
                        ((DongleScanner)scannerList[ps.Name]).Enabled = true;

                    // Give some time to initialize the new coms. 
                    Thread.Sleep(100);
                }
            }

            // Scan all the ports for devices
            foreach ( DongleScanner scanner in scannerList.Values )
            {
                // There is one thread per scanner, including disabled ones, which just reset their
                // flags and exit.
                Thread scanThread    = new Thread( new ThreadStart(scanner.ScanPort) );
                scanThread.Name      = "Scan Port " + scanner.ZPortObj.Name;
                scanner.IsBusy       = true;
                scanThread.Priority  = ThreadPriority.Normal;
                scanThread.Start();
            }

            //Wait for all the scanner threads to finish or for timeout
            WaitForScan();

            // Asynchronous operations on GUI caused by adding port selections should be 
            // disabled when scan is in progress.
            AddNewDevicesFound();

            scanInprogress = false;
        }

        /// <summary>
        /// Wait for all the scans to complete or for time out - 10s
        /// </summary>
        private void WaitForScan()
        {
            // The wait is capped at 10000 ms, whatever each scanner's TimeoutValue is.
            bool busy = true;
            DateTime stime = DateTime.Now;

            Debug.WriteLine("Controller::WaitForScan()-> Begin");
            while ( busy && DateTime.Now.Subtract(stime).TotalMilliseconds < 10000 )
            {
                busy = false;

                foreach ( DongleScanner scanner in scannerList.Values )
                {
                    if ( scanner.IsBusy )
                    {
                        busy = true;
                        break;
                    }

                    // This sleep happens once for each idle scanner checked before the first busy
                    // one. With many ports, each check pass takes longer.
                    Thread.Sleep(100);
                }

                Thread.Sleep(100);
            }

            // On timeout the scan threads are not stopped. Only IsScanning is cleared, and any
            // late IsZBBoard result is missed by the AddNewDevicesFound call that follows.
            if (busy)
            {
                foreach (DongleScanner scanner in scannerList.Values)
                    scanner.ZPortObj.IsScanning = false;  
            }
            Debug.WriteLine("Controller::WaitForScan()-> Done");
        }

        /// <summary>
        /// Insert all the zportlist, Generates new ZPort event
        /// </summary>
        private void AddNewDevicesFound()
        {
            Debug.WriteLine("Controller::AddNewDevicesFound()-> Adding devices");
            foreach ( DongleScanner scanner in scannerList.Values )
            {
                if ( scanner.ZPortObj.IsZBBoard ) 
                {
                    // A port already in zportList is skipped, so the event fires only once per
                    // port until zportList is cleared or RemoveZPort drops it.
                    if ( !zportList.Contains(scanner.ZPortObj.Name) ) 
                    {
                        zportList.Add( scanner.ZPortObj.Name, scanner.ZPortObj );

                        try
                        {
                            // Exceptions are swallowed. The port is still kept in zportList and
                            // announced to subscribers even if starting it failed.
                            scanner.ZPortObj.StartZPort(); // leaves the port open
                        }
                        catch
                        {
                            // Port will close internally
                        }

                        // Tell the UI guy that we found a new device while scanning for them
                        if ( OnNewZPortFoundHandler != null ) 
                        {
                            try 
                            {
                                // A subscriber exception is swallowed, so one failing handler
                                // stops the handlers after it in the invocation list, and the scan
                                // keeps going.
                                OnNewZPortFoundHandler( scanner.ZPortObj );
                            }
                            catch { } // ignore all user callback errors
                        }
                    }
                }
                else
                {
                    // port is open during the scan, need to close it if it is not an embedded device
                    Debug.WriteLine("Controller:AddNewDevicesFound()-> (not Zigbee) Closing Port " + scanner.ZPortObj.Name);
                    // Ports that showed no board are stopped every pass, because scanning leaves
                    // them open.
                    scanner.ZPortObj.Stop();
                }
            }
            Debug.WriteLine("Controller::AddNewDevicesFound()-> Done");
        }

        /// <summary>
        /// User access to all found ZPorts.
        /// </summary>
        public ZPort[] ZPortList
        {
            get
            {
                int i = 0;
                // This is a snapshot. Later scans clear and rebuild zportList without changing an
                // array already returned.
                ZPort[] zp = new ZPort[zportList.Count];
                foreach ( ZPort p in zportList.Values )
                    zp[i++] = p;

                return zp;
            }
        }

        #endregion

        /// <summary>
        /// Check if a host name is a valid ipadress
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        private bool IsValidIP(string host)
        {
            Regex ipvalid = new Regex(@"[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}");
            if (ipvalid.IsMatch(host))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Creates a ZPort from a special network port connection
        /// passed in as connection name
        /// host:port
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns></returns>
        public ZPort AddNetworkZPort(string connectionName)
        {
            // Test if the name contains the port information
            if (connectionName.IndexOf(":") == -1)
                return null;

            DongleScanner scanner = AddScanner(new PortSettings(connectionName, false));
            // This scan runs on the calling thread and blocks it for up to about 3 s with the
            // default timeout.
            scanner.Enabled = true;
            scanner.ScanPort();

            if (!scanner.ZPortObj.IsZBBoard)
                return null;

            // This rescans every scanner's result, so it may also add or stop other ports besides
            // this one.
            AddNewDevicesFound();
            return scanner.ZPortObj;
        }

        /// <summary>
        /// Creates a ZPorf from a special network port host and port pair
        /// passed in as strings
        /// host:port
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="portnumber"></param>
        /// <returns></returns>
        public ZPort AddNetworkZPort(string hostname, int portnumber)
        {
            return AddNetworkZPort(hostname + ":" + portnumber.ToString());
        }

        /// <summary>
        /// Creates a ZPorf from a special network port ip and port pair
        /// passed in as an ipaddress object
        /// host:port
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="portnumber"></param>
        /// <returns></returns>
        public ZPort AddNetworkZPort(IPAddress ip, int portnumber)
        {
            // This relies on IPAddress.ToString. An IPv6 address contains ':' characters of its
            // own.
            return AddNetworkZPort(ip + ":" + portnumber.ToString());
        }


    }
}
