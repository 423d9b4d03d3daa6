using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EVTARIX.ZPortLib
{
	/// <summary>
	/// TransportManager is the base level class for Port and Socket connections.
	/// In the case of the port, it uses the Win32 to get comm port information and communicate with it.
	/// For socket connection it uses the Dot Net Socket library to communicate with the remote device.
	/// </summary>
	internal abstract class TransportManager
	{
		//types
		public delegate void RxDataAvailEventHandler(DataAvailEventArgs e);
		public delegate void ConnectionErrorEventHandler(ErrorEventArgs e);

		//instance data
		private static PortManager portInstance = null;
		/// <summary>
		/// Both singletons are created lazily without locking, so two threads reaching a getter at
		/// once can each construct an instance.
		/// </summary>
		private static SocketManager socketInstance = null;
		
		/// <summary>
		/// Registered delegate called when data a transport connection receives data.
		/// </summary>
		protected RxDataAvailEventHandler OnRxDataAvailHandler;
		protected ConnectionErrorEventHandler OnConnectionErrorHandler;

		/// <summary>
		/// Open the connection for either serial port or socket with the specified setting
		/// </summary>
		/// <param name="connName"></param>
		/// <returns></returns>
		public abstract bool OpenConnection(string connName);

		/// <summary>
		/// Close the transport connection
		/// </summary>
		/// <param name="connName"></param>
		public abstract void CloseConnection(string connName);

		/// <summary>
		/// Send buffer
		/// </summary>
		/// <param name="connName"></param>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public abstract bool SendBuffer(string connName, byte[] buffer);

		public static PortManager PortInstance
		{
			get
			{
				if (portInstance == null)
				{
					portInstance = new PortManager();
				}
				return portInstance;
			}
		}

		public static SocketManager SocketInstance
		{
			get
			{
				if (socketInstance == null)
				{
					socketInstance = new SocketManager();
				}
				return socketInstance;
			}
		}

		public virtual ArrayList PortList
		{
			get
			{
				return null;
			}
		}

		public void AddOnRxDataAvail(string connName, RxDataAvailEventHandler handler)
		{
			if (handler != null)
			{
				OnRxDataAvailHandler += handler;
			}
			else
			{
				// Passing null drops every handler registered so far, not just one.
				OnRxDataAvailHandler = null;
			}
		}

		public void AddOnConnectionError(string connName, ConnectionErrorEventHandler handler)
		{
			if (handler != null)
			{
				OnConnectionErrorHandler += handler;
			}
			else
			{
				// Passing null drops every handler registered so far, not just one.
				OnConnectionErrorHandler = null;
			}
		}

	}
	/// <summary>
	/// SocketManager has the Dot Net specific functionality for opening a socket connection and sending/receiving data.
	/// </summary>
	internal class SocketManager:TransportManager
	{
		private const int BUFFER_SIZE = 1024;
		private const int READ_WAIT_INTERVAL = 30;
		
		private ListDictionary socketList;
		private ListDictionary inBuffers;
		private ArrayList socketNameList;

		public SocketManager()
		{
			socketList = new ListDictionary();
			inBuffers = new ListDictionary();
			socketNameList = new ArrayList();
		}
		
		private string GetMachine(string socketName)
		{
			// Expects "host:port"; without a colon IndexOf returns -1 and Substring throws.
			return socketName.Substring(0,socketName.IndexOf(':'));
		}

		private int GetPortNumber(string socketName)
		{
			// Everything after the first colon must parse as an int, or this throws.
			return int.Parse(socketName.Substring(socketName.IndexOf(':') + 1));
		}

		private void EstablishConnection(string socketName)
		{
			// The socket is stored before Connect, so a failed connect leaves an unconnected entry
			// that OpenConnection will retry later.
			socketList[socketName] = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			
			IPHostEntry hostInfo = Dns.GetHostEntry(GetMachine(socketName));
			// The first IPv4 address is tried, as this is an InterNetwork socket.
			IPEndPoint endPoint = new IPEndPoint(Array.Find(hostInfo.AddressList, delegate(IPAddress address) { return address.AddressFamily == AddressFamily.InterNetwork; }), GetPortNumber(socketName));
			
			((Socket)socketList[socketName]).Connect(endPoint);
			 
			((Socket)socketList[socketName]).BeginReceive((byte[])(inBuffers[socketName]), 0, (BUFFER_SIZE - 1), SocketFlags.None, new AsyncCallback(ReceiveCallback), socketName);
		}

		private void ReceiveCallback(IAsyncResult result)
		{
			string name;
			int receivedByteCount;
			
			try
			{
				//Get send socket name and then end receive on byte[]
				name = result.AsyncState.ToString();
				// Zero bytes means the peer closed; the socket is then closed, so the next receive
				// fails and ends the loop through the error handler.
				receivedByteCount = ((Socket)socketList[name]).EndReceive(result);

				//If no bytes are read, the socket is closed...
				if (0 != receivedByteCount)
				{
					//Put received bytes into byte[]
					byte[] recByteArray = new byte[receivedByteCount];
					// Copies out only the received bytes, because the shared buffer is reused for
					// the next receive.
					Array.Copy(((byte[])inBuffers[name]), recByteArray, receivedByteCount);

					//Notify client subscribers if any
					DataAvailEventArgs e1 = new DataAvailEventArgs(recByteArray,name);
					if (OnRxDataAvailHandler != null)
					{
						try
						{
							OnRxDataAvailHandler(e1);
						}
						catch (Exception e)
						{
							throw e;
						}
					}
					else
					{
						        // Without subscribers the data is dropped, and the short sleep
						        // slows the receive loop.
						        Thread.Sleep(READ_WAIT_INTERVAL);
					}
				}
				else
				{
					((Socket)socketList[name]).Close();
				}
				//Set recbyte[] = "0"
				Array.Clear(((byte[])inBuffers[name]),0,BUFFER_SIZE);
				//Begin (Start) receiving again
				((Socket)socketList[name]).BeginReceive((byte[])(inBuffers[name]), 0, (BUFFER_SIZE - 1), SocketFlags.None, new AsyncCallback(ReceiveCallback), name);		
			}
			catch (Exception e)
			{
				// Any receive or handler exception ends the receive loop, because no new
				// BeginReceive is posted; this call throws if no error handler is registered.
				OnConnectionErrorHandler(new ErrorEventArgs(e));	
			}
		}

		public override bool OpenConnection(string socketName)
		{
			//are there any existing socket connections
			if (socketList.Contains(socketName))
			{
				//has this connection already been made
				if (!((Socket)socketList[socketName]).Connected)
				{
					try
					{
						// Reconnects a known name whose socket has dropped, reusing its existing
						// receive buffer.
						EstablishConnection(socketName);
					}
					catch
					{
						return false;
					}
				}
				else
				{
					return true;
				}
			}
			else
			{
				try
				{
					// The buffer is added before connecting, so a failed first attempt leaves it
					// in place and later calls take the branch above.
					inBuffers.Add(socketName,new byte[BUFFER_SIZE]);
					EstablishConnection(socketName);
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		public override void CloseConnection(string socketName)
		{
			//NOOP
		}

		public override bool SendBuffer(string socketName, byte[] outBfr)
		{
			try
			{
				((Socket)socketList[socketName]).Send(outBfr);
				return true;
			}
			catch
			{
				return false;
			}
		}
	}

	/// <summary>
	/// PortManager calls the windows wrapper function to actually communicate with the serial port.
	/// </summary>
	internal class PortManager:TransportManager
	{
		/// <summary>
		/// Minimum gap in milliseconds that SendBuffer keeps between writes on one port.
		/// </summary>
		private const int NXT_PKT_WAIT_INTERVAL = 50;
		private const int MAX_PORTS = 32;
		/// <summary>
		/// These collections are static but the constructor recreates them, so building a second
		/// PortManager discards the ports known to the first.
		/// </summary>
		private static ListDictionary portHandleList;
		private static ListDictionary sendTSList;//last send time stamp
		private static ArrayList portNameList;

		public PortManager()
		{
			portHandleList = new ListDictionary();
			sendTSList = new ListDictionary();
			portNameList = new ArrayList();

			BuildPortList();

		}

		private void BuildPortList()
		{
			Debug.WriteLine("TransportManager::BuildPortList()-> Begin");
			try
			{
				foreach (string name in SerialPort.GetPortNames())
				{
					Debug.WriteLine("TransportManager::BuildPortList()-> Check To Add " + name);
					if (!portHandleList.Contains(name))
					{
						Debug.WriteLine("TransportManager::BuildPortList()-> Adding " + name);
						portHandleList.Add(name, CreatePortObj(name));
						portNameList.Add(name);
						sendTSList.Add(name,new DateTime());
						// Stamping "now" makes the first send on a new port wait the full gap.
						sendTSList[name] = DateTime.Now;
					}
				}

				//can we find any of the port names in the existing connection list
				//this is the case where users unplugged devices and we need to clean up
				//the list
				string[] knownNames = new string[portHandleList.Keys.Count];
				// Keys are copied first because entries are removed while iterating.
				portHandleList.Keys.CopyTo(knownNames, 0);
				foreach (string name in knownNames)
				{
					Debug.WriteLine("TransportManager::BuildPortList()-> Checking For Remove " + name);
					bool found = false;
					foreach (string curName in SerialPort.GetPortNames())
					{
						if (name.Equals(curName))
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						Debug.WriteLine("TransportManager::BuildPortList()-> Removed " + name);
						// Ports that have disappeared are closed and forgotten so that PortList
						// matches the system list.
						CloseConnection(name);
						portHandleList.Remove(name);
						portNameList.Remove(name);
						sendTSList.Remove(name);
					}
				}
			}
			catch
			{
			}
			Debug.WriteLine("TransportManager::BuildPortList()-> Done");
		}

		private SerialPort CreatePortObj(string name)
		{	
			Debug.WriteLine("TransportManager::CreatePortObj()-> New " + name);
			SerialPort s = new SerialPort();
			s.PortName = name;
			s.DataReceived += new SerialDataReceivedEventHandler(this.OnEventDataReceived);
			s.ErrorReceived += new SerialErrorReceivedEventHandler(this.OnPortError);
			return s;
		}
		
		void OnEventDataReceived(object sender, SerialDataReceivedEventArgs e) 
		{
			try
			{
				byte[] receivedByteArray = new byte[256];
				// Reads at most 256 bytes per event; any remaining bytes are picked up by later
				// events.
				int count = ((SerialPort)sender).Read(receivedByteArray,0,256);

				if (count > 0)
				{
					byte[] recByteArray = new byte[count];
					Array.Copy(receivedByteArray, recByteArray, count);

					String dataAvailPortName = ((SerialPort)sender).PortName;
					DataAvailEventArgs e1 = new DataAvailEventArgs(recByteArray,dataAvailPortName);

					if (OnRxDataAvailHandler != null)
					{
						OnRxDataAvailHandler(e1);
					}
				}
			}
			catch (Exception ex)
			{
				// This message comes from closing the port while a read is pending, so it is not
				// reported as an error.
				if(!ex.Message.StartsWith("The I/O operation has been aborted because of either a thread exit or an application request."))
				{
					// Throws if no error handler is registered.
					OnConnectionErrorHandler(new ErrorEventArgs(ex));
				}
			}
		}

		private void OnPortError(object sender, SerialErrorReceivedEventArgs e)
		{
			if (OnConnectionErrorHandler != null)
				try
				{
					OnConnectionErrorHandler(new ErrorEventArgs(new Exception("Error communicating to " + ((SerialPort)sender).PortName)));
				}
				catch
				{
				}
		}

		private SerialPort GetPort(string portName)
		{
			return (SerialPort)portHandleList[portName];
		}

		public override ArrayList PortList
		{
			get
			{
				BuildPortList();
				return portNameList;
			}
		}

		public override bool OpenConnection(string portName)
		{
			try
			{
				if (!((SerialPort)portHandleList[portName]).IsOpen)
				{
					((SerialPort)portHandleList[portName]).Open();
					// Keeps the stream's finalizer from running on a port that has already gone,
					// which could raise an exception on the finalizer thread.
					GC.SuppressFinalize(((SerialPort)portHandleList[portName]).BaseStream);
					// Mono's SerialPort never raises DataReceived, so there a reader thread raises it
					// for as long as this opening of the port lasts.
					if (Type.GetType("Mono.Runtime") != null)
					{
						SerialPort port = (SerialPort)portHandleList[portName];
						Stream stream = port.BaseStream;
						Thread reader = new Thread(delegate()
						{
							try
							{
								while (port.IsOpen && port.BaseStream == stream)
								{
									if (port.BytesToRead > 0)
										OnEventDataReceived(port, null);
									else
										Thread.Sleep(10);
								}
							}
							catch
							{
							}
						});
						reader.IsBackground = true;
						reader.Start();
					}
					return true;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		public void ModifySettings(string portName, PortSettings pSettings)
		{
			// Unknown port names are ignored without any error.
			if (portHandleList.Contains(portName) && portHandleList[portName] != null)
			{
				Debug.WriteLine("TransportManager::ModifySettings()-> Port " + portName);
				try
				{
					((SerialPort)portHandleList[portName]).BaudRate = pSettings.BaudRate;
					((SerialPort)portHandleList[portName]).DataBits = pSettings.DataBits;
					((SerialPort)portHandleList[portName]).Parity = pSettings.Parity;
					((SerialPort)portHandleList[portName]).StopBits = pSettings.StopBits;
					((SerialPort)portHandleList[portName]).RtsEnable = pSettings.RtsCts;
					((SerialPort)portHandleList[portName]).DtrEnable = pSettings.DtrDsr;
				}
				catch (Exception e)
				{
					Debug.WriteLine("TransportManager::ModifySettings()-> Close exception handled on port " + portName + ".\n");
					Debug.WriteLine("TransportManager::ModifySettings()-> Exception Info =  " + e + ".\n");
				}
			}
		}

		public override void CloseConnection(string portName)
		{
			try
			{
				if (portHandleList.Contains(portName))
				{
					if (portHandleList[portName] != null)
					{
						Debug.WriteLine("TransportManager::CloseConnection()-> Close " + portName);
						if (((SerialPort)portHandleList[portName]).IsOpen)
						{
							((SerialPort)portHandleList[portName]).DiscardInBuffer();
							((SerialPort)portHandleList[portName]).Close();	
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine("TransportManager::CloseConnection()-> Close exception handled on port " + portName + ".\n");
				Debug.WriteLine("TransportManager::CloseConnection()-> Exception Info = " + e + ".\n");
			}
		}

		internal void Dispose()
		{
		}

		public override bool SendBuffer(string portName, byte[] buffer)
		{
			bool isSent = true;
			object port = portHandleList[portName];
			try
			{
				// Locking on the SerialPort object serializes senders per port; an unknown name
				// passes null here, which throws and makes the send fail.
				Monitor.Enter(port);
				// Busy-waits until NXT_PKT_WAIT_INTERVAL ms have passed since the last send,
				// holding the lock and a CPU core.
				while(true)
				{
						DateTime time = DateTime.Now;
						TimeSpan diff = time.Subtract((DateTime)sendTSList[portName]);
						if(diff.TotalMilliseconds >= NXT_PKT_WAIT_INTERVAL)
							break;
				}
				// A closed port skips the write but still returns true and refreshes the
				// timestamp.
				if (((SerialPort)portHandleList[portName]).IsOpen)
				{
					((SerialPort)portHandleList[portName]).Write(buffer,0,buffer.Length);	
				}
				sendTSList[portName] = DateTime.Now;
			}
			catch
			{
				isSent = false;
			}
			finally
			{
				if (port != null)
					Monitor.Exit(port);
			}
			return isSent;
		}
	}
	#region class DataAvailEventArgs
	/// <summary>
	/// This class provides event parameters for the callback to the OnDataAvailable function.
	/// </summary>
	internal class DataAvailEventArgs: EventArgs
	{
		private byte[] dataBuffer;
		private string portName;

		public DataAvailEventArgs(byte[] buffer, string port)

		{
			dataBuffer = buffer;
			portName = port;
		}

		public byte[] DataBuffer
		{
			get
			{
				return dataBuffer;
			}
		}

		public string ComPortName
		{
			get
			{
				return portName;
			}
		}
	}
	#endregion

	/// <summary>
	/// This class encapsulates the serial port settings in a data class.
	/// </summary>
	public class PortSettings
	{
		//member variables
		private int dataBits;
		private Parity parity;
		private int baudRate;
		private StopBits stopBits;
		private bool rtsCts;
		private bool dtrDsr;
		private bool isSerialConnection;
		private string connName;
		
		//contstants
		public enum DataBitsValue
		{
			DATABITS_5, 
			DATABITS_6, 
			DATABITS_7, 
			DATABITS_8
		}
		public enum ParityValue
		{
			PARITY_EVEN,
			PARITY_MARK,
			PARITY_NONE,
			PARITY_ODD,
			PARITY_SPACE
		}
		public enum StopBitsValue
		{
			STOPBITS_1,
			STOPBITS_1_5,
			STOPBITS_2
		}
		
		//default constructor
		public PortSettings(string name, bool isSerial)
		{
			connName = name;
			isSerialConnection = isSerial;
			dataBits = 8;
			parity = Parity.None;
			baudRate = 38400;
			stopBits = StopBits.One;
			rtsCts = false;
			dtrDsr = false;
		}

		//constructor
		public PortSettings(string name, bool isSerial, DataBitsValue dataBitsValue, ParityValue parityValue, int baudRateValue, StopBitsValue stopBitsValue, bool rts, bool dtr)
		{
			connName = name;
			isSerialConnection = isSerial;
			SetDataBits(dataBitsValue);
			SetParity(parityValue);
			baudRate = baudRateValue;
			SetStopBits(stopBitsValue);
			rtsCts = rts;
			dtrDsr = dtr;
		}

		private void SetDataBits(DataBitsValue dbv)
		{
			switch(dbv)
			{
				case DataBitsValue.DATABITS_5:
					dataBits = 5;
					break;
				case DataBitsValue.DATABITS_6:
					dataBits = 6;
					break;
				case DataBitsValue.DATABITS_7:
					dataBits = 7;
					break;
				case DataBitsValue.DATABITS_8:
					dataBits = 8;
					break;
				default:
					dataBits = 8;
					break;
			}
		}
		
		private void SetParity(ParityValue pv)
		{
			switch(pv)
			{
				case ParityValue.PARITY_EVEN:
					parity = Parity.Even;
					break;
				case ParityValue.PARITY_MARK:
					parity = Parity.Mark;
					break;
				case ParityValue.PARITY_NONE:
					parity = Parity.None;
					break;
				case ParityValue.PARITY_ODD:
					parity = Parity.Odd;
					break;
				case ParityValue.PARITY_SPACE:
					parity = Parity.Space;
					break;
				default:
					parity = Parity.None;
					break;
			}
		}
		
		private void SetStopBits(StopBitsValue sbv)
		{
			switch(sbv)
			{
				case StopBitsValue.STOPBITS_1:
					stopBits = StopBits.One;
					break;
				case StopBitsValue.STOPBITS_1_5:
					stopBits = StopBits.OnePointFive;
					break;
				case StopBitsValue.STOPBITS_2:
					stopBits = StopBits.Two;
					break;
				default:
					stopBits = StopBits.One;
					break;
			}
		}			

		internal string Name
		{
			get
			{
				return connName;
			}
		}

		internal bool IsSerialConnection
		{
			get
			{
				return isSerialConnection;
			}
		}

		internal int DataBits
		{
			get
			{
				return dataBits;
			}
		}
		
		internal Parity Parity
		{
			get
			{
				return parity;
			}
		}

		internal int BaudRate
		{
			get
			{
				return baudRate;
			}

			set
			{
				baudRate = value;
			}
		}
		
		internal StopBits StopBits
		{
			get
			{
				return stopBits;
			}
		}

		internal bool RtsCts
		{
			get
			{
				return rtsCts;
			}
			set
			{
				rtsCts = value;
			}
		}
		
		internal bool DtrDsr
		{
			get
			{
				return dtrDsr;
			}
			set
			{
				dtrDsr = value;
			}
		}


	}
}
