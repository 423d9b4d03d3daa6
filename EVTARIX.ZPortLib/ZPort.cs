#define DEBUG

using System;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Diagnostics;
using EVTARIX.ZPI1;

namespace EVTARIX.ZPortLib
{
	/// <summary>
	/// The ZPort class.
	/// </summary>
	public sealed class ZPort
    {

		#region Constants
		// Heartbeat interval in milliseconds.
		private const int HEARTBEAT_INTERVAL = 3000;
		// Max consecutive heartbeat command retries without any response.
		private const int MAX_NORSP_HBCMD_SENT = 5;
		// Dummy command id.
		private const ushort DUMMY_CMD_ID = 0xFFFF;
		private const int RESET_RESPONSE_TIMEOUT = 3000;
		private const int RESET_WAIT_INTERVAL = 100;
		private const int DONGLE_NWK_ADDR = 65534;
		#endregion

		#region Enums
		/// <summary>
		/// AF error codes
		/// </summary>
		public enum SEND_ERROR_CODE
		{
			NO_ERROR = 0,
			INVALID_ZPORT,
			INVALID_CMD_ID,
			INVALID_PARAM,
			INVALID_ENUM_TYPE,
			COM_PORT_WRITE_ERROR,
			TIMEOUT,
			RESETTING,
			UNSUPPORT_OAD_VERSION,
			STOPPED,
			NO_MATCHING_RESPONSE_MESSAGE
		};

		/// <summary>
		/// Message types for Trace sniffer used in the GUI logging feature.
		/// </summary>
		public enum MESSAGE_TYPE
		{
			INCOMING = 0,
			OUTGOING
		};

		/// <summary>
		/// RPC subsystems.
		/// </summary>
		public enum RPC_SUBSYTEM
		{
			MT_RPC_SYS_RES0 = 0,
			MT_RPC_SYS_SYS = 0x0100,
			MT_RPC_SYS_MAC = 0x0200,
			MT_RPC_SYS_NWK = 0x0300,
			MT_RPC_SYS_AF = 0x0400,
			MT_RPC_SYS_ZDO = 0x0500,
			MT_RPC_SYS_SAPI = 0x0600,
			MT_RPC_SYS_UTIL = 0x0700,
			MT_RPC_SYS_DBG = 0x0800,
			MT_RPC_SYS_APP = 0x0900,
			MT_RPC_SYS_MAX = 0x1000
		};

		/// <summary>
		/// Message format versions.
		/// </summary>
		public enum SpiFormatVersion
		{
			SPI_VER1 = 0,
			SPI_VER2
		};
		#endregion

		#region Fields
		private ulong IEEEAddr;
		private MsgQueue msgQueue = null;
		private bool isRunning = false;
		private bool gotPing = false;
		private bool gotSysInfo = false;
		private bool gotSysVer = false;
		private bool isZBBoard = false, isDongle = false, isZOADEnabled = false;
		private int HBCmdSentCnt = 0, pingExpectedCnt = 0;
		private string version = "";
		private event MsgAvailEventHandler OnMsgAvailHandler;
		private event NoRspEventHandler OnNoRspHandler;
		private event ErrorEventHandler OnErrorHandler;
		private event TraceEventHandler OnTraceHandler;
		private object expectedRsp;
		private bool stopHB = false;
		private bool resumeHBAfterReset = false; // the heartbeat was on when a reset suspended it
		private Thread hbThread;
		private ushort expectedRspCmdID;
		private ushort nwkAddr;
		private SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE devType_ZPI1;
		private SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_STATE devState_ZPI1;
		private EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE devType_ZPI2;
		private EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE.DEVICE_STATE devState_ZPI2;
		private ZCmdMatchings1.Matchings cmdMatchings1 = null;
		private ZCmdMatchings2.Matchings cmdMatchings2 = null;
		private DateTime lastRspTime;
		private bool resetting = false;
		private bool isAssociated = false;
		private bool isScanning = false;
		private StreamWriter logFile = null;
		private object logFileLock = new object(); // trace writes come from the rx and the sending threads
		private DateTime resetTS; // reset time stamp.
		private string portName;
		private ushort capsValue;
		private PortSettings connSettings;
		#endregion

		#region Structs
		public struct Response
		{
			private object rspObject;
			private SEND_ERROR_CODE errorCode;

			public Response(object obj, SEND_ERROR_CODE err)
			{
				this.rspObject = obj;
				this.errorCode = err;
			}

			public object ResponseObject
			{
				get { return rspObject; }
				set { rspObject = value; }
			}

			public SEND_ERROR_CODE ErrorCode
			{
				get { return errorCode; }
				set { errorCode = value; }
			}
		};
		#endregion

		#region Delegates
		public delegate void MsgAvailEventHandler(ZPort sender, MsgAvailEventArgs e);
		public delegate void NoRspEventHandler(ZPort sender);
		public delegate void ErrorEventHandler(ZPort sender, ErrorEventArgs e);
		public delegate void TraceEventHandler(ZPort sender, MESSAGE_TYPE type, String traceMsgHtml, String traceMsgTxt);
		#endregion

		#region public properties and methods

		internal PortSettings COMSettings
		{
			set
			{
				connSettings = value;
				msgQueue.ComPortSettings = value;
			}
		}

		/// <summary>
		/// ConnectionSettings property
		/// </summary>
		public PortSettings ConnectionSettings
		{
			get { return connSettings; }
		}

		/// <summary>
		/// Constructor commment
		/// </summary>
		/// <param name="ps"></param>
		internal ZPort(PortSettings ps)
		{
			portName = ps.Name;
			connSettings = ps;
			msgQueue = new MsgQueue (ps);
			InitZPort();
		}

		/// <summary>
		/// Create the command matchings and register the message queue handlers.
		/// </summary>
		private void InitZPort()
		{
			cmdMatchings1 = new ZCmdMatchings1.Matchings();
			cmdMatchings2 = new ZCmdMatchings2.Matchings();
			msgQueue.AddOnMsgAvail( new MsgQueue.MsgAvailEventHandler( OnMsgAvail ) );
			msgQueue.AddOnMsgQueueError( new MsgQueue.MsgQueueErrorEventHandler( OnError ) );
			ResetFlags();
		}

		/// <summary>
		/// Turn heartbeat on/off.
		/// </summary>
		/// <param name="state">false - turn off heartbeat, true - turn on heartbeat.</param>
		public bool SetHeartbeat(bool state)
		{
			if (stopHB == state)
			{
				if( state == true )
				{
					ResumeHB ();
				}
				else
				{
					SuspendHB ();
				}
			}
			return true;
		}

		/// <summary>
		/// turn on log/trace feature.
		/// </summary>
		/// <returns>true - on, false - cannot turn it on</returns>
		public bool TraceOn(string filename, bool overWrite )
		{
			try
			{
				if( filename.EndsWith( ".html" ) == false && filename.EndsWith( ".htm" ) == false )
				{
					filename += ".html";
				}
				if( logFile != null )
				{
					TraceOff();
				}
				lock( logFileLock )
				{
					logFile = new StreamWriter(filename, !overWrite);
					logFile.WriteLine("<p></p>");
				}
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// turn off log/trace feature.
		/// </summary>
		/// <returns>true - off</returns>
		public bool TraceOff()
		{
			try
			{
				lock( logFileLock )
				{
					logFile.Close();
					logFile = null;
				}
			}
			catch
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Private Event Handler
		/// <summary>
		/// <c>OnMsgAvail</c> event handler. This handler will call in COM rx thread.
		/// Thus, only quick processing or checking should be done inside this function. Otherwise, it
		/// is likely to have problem such as missing response message and etc.
		/// </summary>
		/// <param name="eMsg">a <c>MsgAvailEventArgs</c> object with received response message
		/// object, dummy ID matching response message object and response ID.</param>
		private void OnMsgAvail( MsgAvailEventArgs eMsg )
		{
			lastRspTime = DateTime.Now; // update last response time.

			if( msgQueue.MtVer == SpiFormatVersion.SPI_VER1 )
			{
				ProcessResponse1 (eMsg);
			}
			else
			{
				ProcessResponse2 (eMsg);
			}
		}

		private void ProcessResponse1(MsgAvailEventArgs eMsg)
		{
#if DEBUG
			if( logFile != null ||  OnTraceHandler != null )
			{
				try
				{
					WriteTrace( eMsg.ID1.ToString(), ((int)eMsg.ID1).ToString("X4"), eMsg.Message, MESSAGE_TYPE.INCOMING );
				}
				catch( Exception exp )
				{
					Debug.WriteLine( "ZPORTLIB -- Log: " + exp.ToString() );
				}
			}
#endif
			if( eMsg.ID1 == MESSAGE_ID.SYS_PING_RESPONSE )
			{
				HBCmdSentCnt = 0;
				if( false == gotPing )
				{
					// set this on the 1st SYS_PING response
					msgQueue.MtVer = SpiFormatVersion.SPI_VER1;
					gotPing = true;
					if( gotSysInfo )
					{
						isZBBoard = true;
					}
				}

				// store off the capabilities response
				capsValue = (ushort)((SYS_PING_RESPONSE)eMsg.Message).Capabilities;
				// is a SYS_PING cmd send from host.
				if( pingExpectedCnt > 0 )
				{
					if( eMsg.ID1 == (MESSAGE_ID)expectedRspCmdID )
					{
						expectedRsp = eMsg.Message;
						expectedRspCmdID = DUMMY_CMD_ID;
					}
					else
					{
						BubbleMessage1( eMsg );
					}
					pingExpectedCnt--;
				}
			}
			else if( eMsg.ID1 == MESSAGE_ID.SYS_GET_DEVICE_INFO_RESPONSE && gotSysInfo == false )
			{
				IEEEAddr = ((SYS_GET_DEVICE_INFO_RESPONSE)eMsg.Message).IEEEAddr;
				nwkAddr = ((SYS_GET_DEVICE_INFO_RESPONSE)eMsg.Message).ShortAddress;
				devType_ZPI1 = ((SYS_GET_DEVICE_INFO_RESPONSE)eMsg.Message).DeviceType;
				devState_ZPI1 = ((SYS_GET_DEVICE_INFO_RESPONSE)eMsg.Message).DeviceState;
				gotSysInfo = true;

				if( gotPing )
				{
					isZBBoard = true;
				}
				else
				{
					SendQueryCmds1 ();
				}
			}
			else if( eMsg.ID1 == MESSAGE_ID.SYS_VERSION_RESPONSE && gotSysVer == false )
			{
				// query firmware version for reporting purpose.
				string vString = Encoding.ASCII.GetString( ((SYS_VERSION_RESPONSE)eMsg.Message).Version );
				if( vString.ToUpper().IndexOf( "-ZP" ) != -1 )
				{
					isDongle = true;
				}

				// filter out version string.
				Regex exp = new Regex( "[0-9]{1,}\\.[0-9]{1,}\\.[0-9]{1,}" );
				MatchCollection mc = exp.Matches( vString );
				if( mc.Count > 0 )
				{
					version = mc[0].ToString();
				}

				gotSysVer = true;
			}
			else if( eMsg.ID1 == MESSAGE_ID.SYS_RESET_IND && resetting )
			{
				try
				{
					resetting = false;
					if( resumeHBAfterReset )
					{
						ResumeHB();
					}
					BubbleMessage1( eMsg );
				}
				catch
				{
				}
			}
			else
			{
				// All responses should fall into here.
				if( eMsg.ID1 == (MESSAGE_ID)expectedRspCmdID )
				{
					expectedRsp = eMsg.Message;
					expectedRspCmdID = DUMMY_CMD_ID;
				}

				BubbleMessage1 (eMsg);
			}
		}

		private void ProcessResponse2(MsgAvailEventArgs eMsg)
		{
#if DEBUG
			if( logFile != null ||  OnTraceHandler != null )
			{
				try
				{
					WriteTrace( eMsg.ID2.ToString(), ((int)eMsg.ID2).ToString("X4"), eMsg.Message, MESSAGE_TYPE.INCOMING );
				}
				catch( Exception exp )
				{
					Debug.WriteLine( "ZPORTLIB -- Log: " + exp.ToString() );
				}
			}
#endif
			if( eMsg.ID2 == ZPI2.MESSAGE_ID.SYS_PING_RESPONSE )
			{
				HBCmdSentCnt = 0;
				isZBBoard = true;
				isDongle = true;
				// set this on the 1st SYS_PING response
				if( false == gotPing )
				{
					msgQueue.MtVer = SpiFormatVersion.SPI_VER2;
					gotPing = true;
				}

				// store off the capabilities response
				capsValue = (ushort)((EVTARIX.ZPI2.SYS_PING_RESPONSE)eMsg.Message).Capabilities;

				if( ( capsValue & 0x1000 ) != 0 )
				{
					isZOADEnabled = true;
				}

				// is a SYS_PING cmd send from host.
				if( pingExpectedCnt > 0 )
				{
					if( eMsg.ID2 == (ZPI2.MESSAGE_ID)expectedRspCmdID )
					{
						expectedRsp = eMsg.Message;
						expectedRspCmdID = DUMMY_CMD_ID;
					}
					else
					{
						BubbleMessage2( eMsg );
					}
					pingExpectedCnt--;
				}
			}
			else if( eMsg.ID2 == ZPI2.MESSAGE_ID.UTIL_GET_DEVICE_INFO_RESPONSE && gotSysInfo == false )
			{
				IEEEAddr = ((EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE)eMsg.Message).IEEEAddr;
				nwkAddr = ((EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE)eMsg.Message).ShortAddress;
				devType_ZPI2 = ((EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE)eMsg.Message).DeviceType;
				devState_ZPI2 = ((EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO_RESPONSE)eMsg.Message).DeviceState;
				gotSysInfo = true;
				if( gotPing )
				{
					isZBBoard = true;
				}
				else
				{
					SendQueryCmds2 ();
				}
			}
			else if( eMsg.ID2 == ZPI2.MESSAGE_ID.SYS_VERSION_RESPONSE && gotSysVer == false )
			{
				// query firmware version for reporting purpose.
				version = ((EVTARIX.ZPI2.SYS_VERSION_RESPONSE)eMsg.Message).MajorRel.ToString() + ".";
				version = version + ((EVTARIX.ZPI2.SYS_VERSION_RESPONSE)eMsg.Message).MinorRel.ToString() + ".";
				version += ((EVTARIX.ZPI2.SYS_VERSION_RESPONSE)eMsg.Message).HwRev.ToString();

				gotSysVer = true;
			}
			else if( eMsg.ID2 == ZPI2.MESSAGE_ID.SYS_RESET_IND && resetting )
			{
				try
				{
					resetting = false;
					if( resumeHBAfterReset )
					{
						ResumeHB();
					}
					BubbleMessage2( eMsg );
				}
				catch
				{
				}
			}
			else
			{
				// All responses should fall into here.
				if( eMsg.ID2 == (ZPI2.MESSAGE_ID)expectedRspCmdID )
				{
					expectedRsp = eMsg.Message;
					expectedRspCmdID = DUMMY_CMD_ID;
				}

				BubbleMessage2( eMsg );
			}
		}

		/// <summary>
		/// Bubbling response message from inside zportlib to upper layer by firing
		/// event inside zcons.
		/// </summary>
		/// <param name="eMsg">a <c>MsgAvailEventArgs</c> object with received response message
		/// object, dummy ID matching response message object and response ID.</param>
		private void BubbleMessage1(MsgAvailEventArgs eMsg)
		{
			if( eMsg.ID1 == MESSAGE_ID.SYS_OSAL_NV_WRITE_RESPONSE )
			{
				// this sync from NV to RAM and vice versa, thus need to re-query device info
				SYS_GET_DEVICE_INFO msg = new SYS_GET_DEVICE_INFO();
				SendMsg( msg );
				gotSysInfo = false;
			}
			else if( eMsg.ID1 == MESSAGE_ID.ZAPP_STATUSQ_IND )
			{
				SYS_APP_MSG_RESPONSE appRsp = (SYS_APP_MSG_RESPONSE)eMsg.Message;
				if( appRsp.Message.GetType().ToString().EndsWith( "ZLMSGID_STATUSQ_RESPONSE" ) )
				{
					if( appRsp.SrcAddress == DONGLE_NWK_ADDR )
					{
						SYS_APP_MSG_RESPONSE.ZLMSGID_STATUSQ_RESPONSE rsq = (SYS_APP_MSG_RESPONSE.ZLMSGID_STATUSQ_RESPONSE)appRsp.Message;
						msgQueue.OadProtocolVer = rsq.zlsqR_protocolVer;
					}
				}
			}

			if( OnMsgAvailHandler != null && isZBBoard )
			{
				Debug.WriteLine( "ZPORTLIB -- RX (" + portName + "):" + eMsg.ID1.ToString() );
	
				Delegate []dels = OnMsgAvailHandler.GetInvocationList();
                foreach( Delegate dele in dels )
				{
                    MsgAvailEventHandler currDelegate = (MsgAvailEventHandler)dele;
					MsgSender ms = new MsgSender( currDelegate, OnErrorHandler, this, eMsg );
					Thread rsp = new Thread( new ThreadStart( ms.SendToHost ) );
					rsp.Name = "Send Message " + eMsg.ID1.ToString();
					rsp.Start();
				}
			}
		}

		/// <summary>
		/// Bubbling response message from inside zportlib to upper layer by firing
		/// event inside zcons.
		/// </summary>
		/// <param name="eMsg">a <c>MsgAvailEventArgs</c> object with received response message
		/// object, dummy ID matching response message object and response ID.</param>
		private void BubbleMessage2(MsgAvailEventArgs eMsg)
		{
			if( eMsg.ID2 == ZPI2.MESSAGE_ID.SYS_OSAL_NV_WRITE_RESPONSE )
			{
				// this sync from NV to RAM and vice versa, thus need to re-query device info
				EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO msg = new EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO();
				SendMsg( msg );
				gotSysInfo = false;
			}

			if( OnMsgAvailHandler != null && isZBBoard )
			{
				Debug.WriteLine( "ZPORTLIB -- RX (" + portName + "):" + eMsg.ID2.ToString() );
	
				Delegate []dels = OnMsgAvailHandler.GetInvocationList();
                foreach( Delegate dele in dels )
				{
                    MsgAvailEventHandler currDelegate = (MsgAvailEventHandler)dele;
					MsgSender ms = new MsgSender( currDelegate, OnErrorHandler, this, eMsg );
					Thread rsp = new Thread( new ThreadStart( ms.SendToHost ) );
					rsp.Priority = ThreadPriority.Normal;
					rsp.Name = "Send Message " + eMsg.ID2.ToString();
					rsp.Start();
				}
			}
		}

		/// <summary>
		/// Tracing handler to write out SPI messages exchanged.
		/// </summary>
		/// <param name="idName">Name of a trace message ID.</param>
		/// <param name="idHex">Hex version of a trace message ID.</param>
		/// <param name="msg">A trace message object.</param>
		/// <param name="type">The type of incoming or outgoing trace message.</param>
		private void WriteTrace(String idName, String idHex, Object msg, MESSAGE_TYPE type)
		{
			if( isScanning ) return;
			String strHTML, strTxt;

			if( type == MESSAGE_TYPE.INCOMING )
			{
				strHTML = "<BR><FONT size=2 face='Courier New' color='#0000FF'>";
				strTxt = "\n<RX>";
			}
			else
			{
				strHTML = "<BR><FONT size=2 face='Courier New' color='#FF0000'>";
				strTxt = "\n<TX>";
			}

			DateTime currTime = DateTime.Now;
			IFormatProvider ifp = CultureInfo.InvariantCulture;
			strHTML += "<b>" + currTime.ToString( "HH:mm:ss.FF", ifp ) +
					" " + portName +
				"</b> " + idName + " (0x" + idHex + ")";
			strTxt += currTime.ToString( "HH:mm:ss.FF", ifp ) + " " + portName + " " + idName +
				" (0x" + idHex + ")";

			strHTML += GetFieldValue( msg, true, 0 );
			strTxt += GetFieldValue( msg, false, 0 );

			if( OnTraceHandler != null )
			{
				Delegate []dels = OnTraceHandler.GetInvocationList();
				foreach( Delegate dele in dels )
				{
                    TraceEventHandler currDelegate = (TraceEventHandler)dele;
					TraceSender ts = new TraceSender(currDelegate, this, type, strHTML, strTxt);
					Thread rsp = new Thread(new ThreadStart(ts.SendToHost));
					rsp.Priority = ThreadPriority.Normal;
					rsp.Name = "Send Trace " + type.ToString();
					rsp.Start();
				}
			}

			lock( logFileLock )
			{
				if( logFile != null )
				{
					logFile.Write( strHTML );
					logFile.WriteLine( "</FONT>" );
				}
			}
		}

		private string ByteArrayToTraceString( byte [] byteArray, byte arrayLen )
		{
			if( byteArray != null )
			{
				if( byteArray.Length < MsgQueue.VARIABLE_FIELD_LENGTH )
				{
					arrayLen = (byte)byteArray.Length;
				}

				// if arrayLen <= 0, this byteArray is NOT readable data, done with this.
				if( arrayLen > 0 )
				{
					string noControlChar = RemoveUnwantedChars( byteArray, arrayLen );
					string	retStr = noControlChar + " (";

					for( int i = 0; i < arrayLen; i++ )
					{
						retStr += "0x" + byteArray[i].ToString("X2") + ", ";
					}
					// get rid of last ','
					retStr = retStr.Substring(0, retStr.Length - 2);
					// add closing parenthesis
					retStr += ")";
					return retStr;
				}
			}
			return "";
		}

		/// <summary>
		/// convert byte [] into displayable string.
		/// </summary>
		/// <param name="data">byte []</param>
		/// <returns>string</returns>
		public static String GetDisplayText( byte [] data )
		{
			return RemoveUnwantedChars( data, (byte)data.Length );
		}

		/// <summary>
		/// convert byte [] into displayable string.
		/// </summary>
		/// <param name="byteArray">byte []</param>
		/// <param name="arrayLen">array length</param>
		/// <returns>string</returns>
		private static string RemoveUnwantedChars( byte [] byteArray, byte arrayLen )
		{
			// make a copy of the byte array to avoid overwriting the array values
			byte [] charData = new byte[(int)arrayLen];
			Array.Copy( byteArray, 0, charData, 0, (int)arrayLen );

			// if no readable char, transform it into period
			for( int i = 0; i < charData.Length; i++)
			{
				if( charData[i] == 0x00 || charData[i] < 0x20 || charData[i] > 0x7e )
				{
					charData[i] = 0x2e;
				}
			}

			return System.Text.Encoding.ASCII.GetString(charData);
		}

		/// <summary>
		/// Return a string with all field values of input message object.
		/// </summary>
		/// <param name="msg">a <c>object</c> object.</param>
		/// <param name="isHtmlFormat">special trace msg formatting for html</param>
		/// <returns></returns>
		private String GetFieldValue(Object msg, bool isHtmlFormat, byte arrayLen)
		{
			String valueString = null;
			byte arrayOutLen = arrayLen;

			if( msg.GetType().Equals( Type.GetType( "System.Byte[]" ) ) )
			{
				return ByteArrayToTraceString( (byte[])msg, arrayOutLen );
			}
			else
			{
				Type objectType = msg.GetType();
				// Clear the cached field infos
				PropertyInfo piInfo = objectType.GetType().GetProperty("Cache", BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.DeclaredOnly);
				object objInfo = piInfo?.GetValue(objectType,null);
				FieldInfo fiInfo= objInfo?.GetType().GetField("m_fieldInfoCache",BindingFlags.Instance|BindingFlags.FlattenHierarchy|BindingFlags.NonPublic);
				fiInfo?.SetValue(objInfo,null);
				// Get field info
				FieldInfo[] fields = objectType.GetFields();
				foreach (FieldInfo info in fields)
				{
					if( info.IsInitOnly == false )
					{
						if( isHtmlFormat == true )
						{
							valueString = valueString + "<BR>&nbsp;&nbsp;&nbsp;&nbsp;" + info.Name + ": ";
						}
						else
						{
							valueString = valueString + "\n    " + info.Name + ": ";
						}

						if( info.FieldType.Equals( Type.GetType( "System.Byte" ) ) )
						{
							arrayOutLen = (byte)info.GetValue( msg );
							valueString = valueString + "0x" + ((byte)info.GetValue (msg)).ToString("X2"); 
						}
						else if( info.FieldType.Equals( Type.GetType( "System.Int16" ) ) )
						{
							valueString = valueString + "0x" + Convert.ToInt16 (info.GetValue (msg)).ToString("X4");
						}
						else if( info.FieldType.Equals( Type.GetType( "System.UInt16" ) ) )
						{
							valueString = valueString + "0x" + Convert.ToUInt16 (info.GetValue (msg)).ToString("X4");
						}
						else if( info.FieldType.Equals( Type.GetType( "System.UInt32" ) ) )
						{
							valueString = valueString + "0x" + Convert.ToUInt32 (info.GetValue (msg)).ToString("X8");
						}
						else if( info.FieldType.Equals( Type.GetType( "System.UInt64" ) ) )
						{
							valueString = valueString + "0x" + Convert.ToUInt64 (info.GetValue (msg)).ToString("X16");
						}
						else if( info.FieldType.Equals( Type.GetType( "System.Byte[]" ) ) )
						{
							byte [] byteArray = (byte [])info.GetValue (msg);
							valueString += ByteArrayToTraceString( byteArray, arrayOutLen );
							arrayOutLen = 0;
						}
						else if( info.FieldType.Equals( typeof( System.UInt16[] ) ) )
						{
							ushort []uint16Array = (ushort [])info.GetValue( msg );
							if( uint16Array != null )
							{
								int outLen = uint16Array.Length;
								if( outLen >= MsgQueue.VARIABLE_FIELD_LENGTH )
								{
									outLen = arrayOutLen;
								}

								for( int i = 0; i < outLen; i++ )
								{
									valueString = valueString + "0x" + uint16Array[i].ToString("X4") + ", ";
								}
								// get rid of last ','
								valueString = valueString.Substring(0, valueString.Length - 2);
							}
						}
						else if( info.FieldType.Equals( Type.GetType( "System.Object" ) ) )
						{
							Object obj = info.GetValue (msg);
							if( obj != null )
							{
								if( obj.GetType().Equals( Type.GetType( "System.Byte[]" ) ) == false )
								{
									valueString += obj.GetType().ToString().Substring( obj.GetType().ToString().LastIndexOf( '+' ) + 1 );
								}
								valueString += GetFieldValue( obj, isHtmlFormat, arrayOutLen );
							}
						}
						else if( info.FieldType.BaseType.Equals( Type.GetType( "System.Enum" ) ) )
						{
							valueString += info.GetValue (msg).ToString() + " (0x" + Convert.ToInt32(info.GetValue (msg)).ToString("X") + ")";
						}
						else if( info.FieldType.BaseType.Equals( Type.GetType( "System.Array" ) ) )
						{
							for (int inx = 0; inx < ((System.Array)info.GetValue (msg)).Length;inx++)
								valueString += GetFieldValue (((System.Array)info.GetValue (msg)).GetValue(inx), isHtmlFormat, arrayOutLen);
						}
						else
						{
							valueString += info.GetValue (msg).ToString();
						}
					}
				}
				return valueString;
			}
		}

		/// <summary>
		/// Send OnError event to host.
		/// </summary>
		/// <param name="e">a <c>ErrorEventArgs</c> object.</param>
		private void OnError(ErrorEventArgs e)
		{
			if( OnErrorHandler != null && isZBBoard )
			{
				try
				{
					OnErrorHandler( this, e );
				}
				catch( Exception exp )
				{
					// Possibly don't have error handler bound.
					throw exp;
				}
			}
		}

		internal bool IsZBBoard
		{
			get
			{
				return isZBBoard;
			}
		}
		#endregion

		/// <summary>
		/// Start ZPort
		/// </summary>
		internal void DoID( bool isRetry )
		{
			try
			{
				// if not started, try; other worry about if host not connect or host remove device
				if( false == msgQueue.IsStarted )
				{
					msgQueue.StartQueue();
				}
				if( msgQueue.IsStarted && isScanning == true )
				{
					isZBBoard = isDongle = isZOADEnabled = false;
					if( isRetry == false )
					{
						gotPing = gotSysInfo = gotSysVer = false;
					}
					msgQueue.IsKnownFormat = false;
					HBCmdSentCnt = 0;

					// query format version 1 & 2
					SendQueryCmds1();
					SendQueryCmds2();

					HBCmdSentCnt++;
				}
			}
			catch
			{
				isZBBoard = false;
			}
			return;
		}

		private void SendQueryCmds1()
		{
			msgQueue.MtVer = SpiFormatVersion.SPI_VER1;
			SYS_PING msg1 = new SYS_PING();
			msgQueue.SendCommand( msg1 );
			WriteTrace( ZPI1.MESSAGE_ID.SYS_PING.ToString(),
				((UInt16)ZPI1.MESSAGE_ID.SYS_PING).ToString("X4"),
				msg1, MESSAGE_TYPE.OUTGOING );

			SYS_GET_DEVICE_INFO msg2 = new SYS_GET_DEVICE_INFO();
			msgQueue.SendCommand( msg2 );
			WriteTrace( ZPI1.MESSAGE_ID.SYS_GET_DEVICE_INFO.ToString(),
				((UInt16)ZPI1.MESSAGE_ID.SYS_GET_DEVICE_INFO).ToString("X4"),
				msg2, MESSAGE_TYPE.OUTGOING );

			SYS_VERSION msg3 = new SYS_VERSION();
			msgQueue.SendCommand( msg3 );
			WriteTrace( ZPI1.MESSAGE_ID.SYS_VERSION.ToString(),
				((UInt16)ZPI1.MESSAGE_ID.SYS_VERSION).ToString("X4"),
				msg3, MESSAGE_TYPE.OUTGOING );
		}

		private void SendQueryCmds2()
		{
			msgQueue.MtVer = SpiFormatVersion.SPI_VER2;
			EVTARIX.ZPI2.SYS_PING msg1 = new EVTARIX.ZPI2.SYS_PING();
			msgQueue.SendCommand( msg1 );
			WriteTrace( ZPI2.MESSAGE_ID.SYS_PING.ToString(),
				((UInt16)ZPI2.MESSAGE_ID.SYS_PING).ToString("X4"),
				msg1, MESSAGE_TYPE.OUTGOING );

			EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO msg2 = new EVTARIX.ZPI2.UTIL_GET_DEVICE_INFO();
			msgQueue.SendCommand( msg2 );
			WriteTrace( ZPI2.MESSAGE_ID.UTIL_GET_DEVICE_INFO.ToString(),
				((UInt16)ZPI2.MESSAGE_ID.UTIL_GET_DEVICE_INFO).ToString("X4"),
				msg2, MESSAGE_TYPE.OUTGOING );

			EVTARIX.ZPI2.SYS_VERSION msg3 = new EVTARIX.ZPI2.SYS_VERSION();
			msgQueue.SendCommand( msg3 );
			WriteTrace( ZPI2.MESSAGE_ID.SYS_VERSION.ToString(),
				((UInt16)ZPI2.MESSAGE_ID.SYS_VERSION).ToString("X4"),
				msg3, MESSAGE_TYPE.OUTGOING );
		}

		/// <summary>
		/// Strat ZPort
		/// </summary>
		internal void StartZPort()
		{
			if( false == msgQueue.IsStarted )
			{
				msgQueue.StartQueue();
			}
			if( isDongle && false == isRunning )
			{
				hbThread = new Thread( new ThreadStart( Heartbeats ) );
				HBCmdSentCnt = 0;
				isRunning = true;
				hbThread.Start();
				hbThread.Name = Name + " Heartbeats";
			}
		}

		/// <summary>
		/// A heartbeat thread.
		/// </summary>
		private void Heartbeats()
		{
			SYS_PING sysPing = new SYS_PING();

			// While ZPort is started and an error has not occurred
			// or heartbeat is not intentionally stopped (e.g. reset)
			// sending ping command every 3 seconds interval.
			while( ( isRunning == true ) && HBCmdSentCnt < MAX_NORSP_HBCMD_SENT )
			{
				if( DateTime.Now.Subtract(lastRspTime).TotalMilliseconds > HEARTBEAT_INTERVAL && ( stopHB == false ) )
				{
					HBCmdSentCnt++;
					SendMsg( sysPing );
				}

				Thread.Sleep( HEARTBEAT_INTERVAL );
			}
			// Exceeding max consecutive heartbeat commands super timeout.
			if( HBCmdSentCnt >= MAX_NORSP_HBCMD_SENT )
			{
				isRunning = false;
				isZBBoard = false;

				if( OnNoRspHandler != null )
				{
					try
					{
						OnNoRspHandler( this );
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Query ZPort is started or stopped.
		/// </summary>
		/// <returns></returns>
		internal bool IsStarted()
		{
			return isRunning;
		}

		public bool Reset()
		{
			resetting = true;
			SYS_RESET reset = new SYS_RESET( SYS_RESET.RESET_TYPE.SOFT );
			SendMsg( reset );

			while( resetting == true )
			{
				Thread.Sleep( RESET_WAIT_INTERVAL );
				DateTime current = DateTime.Now;
				TimeSpan diff = current.Subtract(this.resetTS);
				if( diff.TotalMilliseconds > RESET_RESPONSE_TIMEOUT )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Stop ZPort
		/// </summary>
		public void Stop()
		{
			if( logFile != null )
			{
				TraceOff();
			}
			ResetFlags();
			if( hbThread != null )
			{
				hbThread.Abort();
			}
			msgQueue.StopQueue();
		}

		/// <summary>
		/// Set flags to default state.
		/// </summary>
		private void ResetFlags()
		{
			isRunning = false;
			isZBBoard = false;
			stopHB = false;
			resumeHBAfterReset = false;
			resetting = false;
			isAssociated = false;
			pingExpectedCnt = 0;
			HBCmdSentCnt = 0;
		}

		/// <summary>
		/// Send a command to SRDY
		/// </summary>
		/// <param name="reqObj">request command</param>
		/// <param name="timeout">time out in ms</param>
		/// <returns>a response object with response object and error code</returns>
		public Response SendMsg( Object reqObj, uint timeout )
		{
			// note the time
			DateTime startTime = DateTime.Now;

			// get the ID of the expected response
			try
			{
				if( msgQueue.MtVer == SpiFormatVersion.SPI_VER1 )
				{
					expectedRspCmdID = (ushort)cmdMatchings1.CmdToRsp[msgQueue.GetCmdID1( reqObj )];
				}
				else
				{
					expectedRspCmdID = (ushort)cmdMatchings2.CmdToRsp[msgQueue.GetCmdID2( reqObj )];
				}
			}
			catch
			{
				expectedRspCmdID = DUMMY_CMD_ID;
			}

			// send the command (the response may clear expectedRspCmdID before SendMsg returns)
			bool rspExpected = expectedRspCmdID != DUMMY_CMD_ID;
			SEND_ERROR_CODE status = SendMsg( reqObj );

			Response rsp = new Response( null, status );
			// if no error send the command okay...
			if( rsp.ErrorCode == SEND_ERROR_CODE.NO_ERROR )
			{
				// ... check if there was a expected response
				if( rspExpected )
				{
					// wait for max response time
					while( ( DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout ) && ( expectedRspCmdID != DUMMY_CMD_ID ) ) { }

					// set response to received object or time out
					if( expectedRspCmdID == DUMMY_CMD_ID )
					{
						rsp.ResponseObject = expectedRsp;
					}
					else
					{
						rsp.ErrorCode = SEND_ERROR_CODE.TIMEOUT;
					}
					expectedRspCmdID = DUMMY_CMD_ID;
				}
				else
				{
					// there was no expected matching response... 
					if( status == SEND_ERROR_CODE.NO_ERROR ) // something wrong with command
					{
						rsp.ErrorCode = SEND_ERROR_CODE.NO_MATCHING_RESPONSE_MESSAGE;
					}
				}
			}
			
			return rsp;
		}

		/// <summary>
		/// Send a command to SRDY
		/// </summary>
		/// <param name="reqObj">request command</param>
		/// <returns>an err code</returns>
		public SEND_ERROR_CODE SendMsg( Object reqObj )
		{
			SEND_ERROR_CODE errCode;

			// stop if trying to send any command while it is stopped.
			if( isDongle == true && isRunning == false )
			{
				return SEND_ERROR_CODE.STOPPED;
			}

			if( reqObj.GetType().ToString().EndsWith( "SYS_PING" ) )
			{
				pingExpectedCnt++;
			}

			// Allow a program to send a command to reset (regardless the state
			// is resetting or not).  Everything else needs to make sure that
			// the resetting state is done first.
			if( resetting == true && reqObj.GetType().ToString().EndsWith( "SYS_RESET" ) == false )
			{
				// Check if reset timed out without getting any response
				DateTime current = DateTime.Now;
				TimeSpan diff = current.Subtract(this.resetTS);
				if( diff.TotalMilliseconds > RESET_RESPONSE_TIMEOUT )
				{
					resetting = false;
					if( resumeHBAfterReset )
					{
						ResumeHB();
					}
				}
				else
				{
					return SEND_ERROR_CODE.RESETTING;
				}
			}

			if ( isZBBoard == false )
			{
				return SEND_ERROR_CODE.INVALID_ZPORT;
			}

			if( reqObj.GetType().ToString().EndsWith( "SYS_RESET" ) )
			{
				resetting = true;
				resetTS = DateTime.Now;
				resumeHBAfterReset |= ( stopHB == false );
				SuspendHB();
			}

			errCode = msgQueue.SendCommand( reqObj );
			if( errCode == SEND_ERROR_CODE.NO_ERROR &&
				( logFile != null || OnTraceHandler != null ) )
			{
				try
				{
					if( msgQueue.MtVer == SpiFormatVersion.SPI_VER1 )
					{
						MESSAGE_ID msgID = (MESSAGE_ID)msgQueue.GetCmdID1(reqObj);
						WriteTrace( msgID.ToString(), ((int)msgID).ToString("X4"), reqObj, MESSAGE_TYPE.OUTGOING );
					}
					else
					{
						ZPI2.MESSAGE_ID msgID = (ZPI2.MESSAGE_ID)msgQueue.GetCmdID2(reqObj);
						WriteTrace( msgID.ToString(), ((int)msgID).ToString("X4"), reqObj, MESSAGE_TYPE.OUTGOING );
					}
				}
				catch(Exception e)
				{
					Debug.WriteLine("ZPORTLIB -- Log: " + e.ToString() );
				}
			}
			return errCode;
		}

		/// <summary>
		/// Stop sending heartbeat
		/// </summary>
		private void SuspendHB()
		{
			stopHB = true;
		}

		/// <summary>
		/// Resume sending heartbeat
		/// </summary>
		private void ResumeHB()
		{
			stopHB = false;
			resumeHBAfterReset = false;
		}

		#region Public properties

		/// <summary>
		/// A property indicate the port is connected or not.
		/// </summary>
		internal bool IsConnected
		{
			get { return msgQueue.IsStarted; }
		}

		/// <summary>
		/// A property indicate the board is resetting or not.
		/// </summary>
		public bool Resetting
		{
			get { return resetting; }
		}

		/// <summary>
		/// Register a function to handle a response message.
		/// </summary>
		/// <param name="handler">a <c>MsgAvailEventHandler</c> object.</param>
		public void AddOnMsgAvail( MsgAvailEventHandler handler )
		{
			if( handler != null )
			{
				OnMsgAvailHandler += handler;
			}
		}

		/// <summary>
		/// Zero the function for message response event handler.
		/// </summary>
		/// <param name="handler">a <c>MsgAvailEventHandler</c> object.</param>
		public void RemoveOnMsgAvail( MsgAvailEventHandler handler )
		{
			if( handler != null )
			{
				OnMsgAvailHandler -= handler;
			}
		}

		/// <summary>
		/// Register a function to handle a error event.
		/// </summary>
		/// <param name="handler">a <c>ErrorEventHandler</c> object.</param>
		public void AddOnError( ErrorEventHandler handler )
		{
			if( handler != null )
			{
				OnErrorHandler += handler;
			}
		}

		/// <summary>
		/// Zero the function for error event handler.
		/// </summary>
		/// <param name="handler">a <c>ErrorEventHandler</c> object.</param>
		public void RemoveOnError( ErrorEventHandler handler )
		{
			if( handler != null )
			{
				OnErrorHandler -= handler;
			}
		}

		/// <summary>
		/// Register a function to handle a response message.
		/// </summary>
		/// <param name="handler">a <c>NoRspEventHandler</c> object.</param>
		public void AddOnNoRsp( NoRspEventHandler handler )
		{
			if( handler != null )
			{
				OnNoRspHandler += handler;
			}
		}

		/// <summary>
		/// Zero the function for message response event handler.
		/// </summary>
		/// <param name="handler">a <c>NoRspEventHandler</c> object.</param>
		public void RemoveOnNoRsp( NoRspEventHandler handler )
		{
			if( handler != null )
			{
				OnNoRspHandler -= handler;
			}
		}

		/// <summary>
		/// Register a function to handle a trace event (Optional feature).
		/// </summary>
		/// <param name="handler">a <c>TransTraceEventHandler</c> object.</param>
		public void AddOnTrace(TraceEventHandler handler)
		{
			if( handler != null )
			{
				OnTraceHandler += handler;
			}
		}

		/// <summary>
		/// Zero the function for trace event handler.
		/// </summary>
		/// <param name="handler">a <c>TransTraceEventHandler</c> object.</param>
		public void RemoveOnTrace(TraceEventHandler handler)
		{
			if( handler != null )
			{
				OnTraceHandler -= handler;
			}
		}

		/// <summary>
		/// Query IEEE address.
		/// </summary>
		public ulong ID
		{
			get { return IEEEAddr; }
		}

		/// <summary>
		/// Query current NWK address.
		/// </summary>
		public ushort NetworkAddress
		{
			get { return nwkAddr; }
		}

		/// <summary>
		/// Query device type.
		/// </summary>
		public SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE DeviceType
		{
			get { return msgQueue.MtVer == SpiFormatVersion.SPI_VER1 ? devType_ZPI1 : (SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE)devType_ZPI2; }
		}

		/// <summary>
		/// Query device state.
		/// </summary>
		public SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_STATE DeviceState
		{
			get { return msgQueue.MtVer == SpiFormatVersion.SPI_VER1 ? devState_ZPI1 : (SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_STATE)devState_ZPI2; }
		}

		/// <summary>
		/// Query OAD Protocol version
		/// </summary>
		public int OadProtocolVersion
		{
			get { return msgQueue.OadProtocolVer; }
		}

		/// <summary>
		/// Query ZPort name.
		/// </summary>
		public string Name
		{
			get { return portName; }
		}

		/// <summary>
		/// Query device association status.
		/// </summary>
		public bool IsAssociated
		{
			get { return isAssociated; }
			set { isAssociated = value; }
		}

		/// <summary>
		/// Query format version.
		/// </summary>
		public SpiFormatVersion SpiVersion
		{
			get { return msgQueue.MtVer; }
		}

		/// <summary>
		/// Query dongle or not.
		/// </summary>
		public bool IsDongle
		{
			get { return isDongle; }
		}

		/// <summary>
		/// Query ZOAD supported or not.
		/// </summary>
		public bool IsZOADEnabled
		{
			get { return isZOADEnabled; }
		}

		/// <summary>
		/// Returns capabilities value in the SYS_PING response message.
		/// </summary>
		public ushort Capabilities
		{
			get { return capsValue; }
		}

		/// <summary>
		/// Query stack version.
		/// </summary>
		public string StackVersion
		{
			get { return version; }
		}

		/// <summary>
		/// Overwrite the scanning flag for the sniffer window.
		/// </summary>
        internal bool IsScanning
        {
            set { isScanning = value; }
        }

        #endregion

        #region internal class for calling back

        /// <summary>
        /// A internal class for calling back each delegate in its own thread
        /// </summary>
        internal class MsgSender
        {
            private MsgAvailEventHandler currDelegate;
            private ErrorEventHandler errorHandler;
            private ZPort zPort;
            private MsgAvailEventArgs currMsgToSend;            

            internal MsgSender(MsgAvailEventHandler d, ErrorEventHandler errHandler, ZPort zp, MsgAvailEventArgs msg)
            {
                currDelegate = d;
				errorHandler = errHandler;
                zPort = zp;
                currMsgToSend = msg;
            }

            internal void SendToHost()
            {
                try
                {
                    currDelegate( zPort, currMsgToSend );
                }
                catch( Exception exp )
                {
					if( this.errorHandler != null )
					{
						Delegate []dels = errorHandler.GetInvocationList();
						foreach( Delegate dele in dels )
						{
							ErrorEventHandler currDelegate2 = (ErrorEventHandler)dele;
							try
							{
								currDelegate2( zPort, new ErrorEventArgs( exp ) );
							}
							catch
							{
							}
						}
					}
				}
            }
        }

        /// <summary>
        /// A internal class for calling back the tracing delegate in its own thread
        /// </summary>
		internal class TraceSender
		{
			private TraceEventHandler currDelegate;
			private ZPort zPort;
			private MESSAGE_TYPE msgType;
			private string traceHtml;
			private string traceTxt;
	        
			internal TraceSender(TraceEventHandler d, ZPort zp, MESSAGE_TYPE type, String traceMsgHtml, String traceMsgTxt)
			{
				currDelegate = d;
				zPort = zp;
				msgType = type;
				traceHtml = traceMsgHtml;
				traceTxt = traceMsgTxt;

			}

			internal void SendToHost()
			{
				try
				{
					currDelegate( zPort, msgType, traceHtml, traceTxt );
				}
				catch (Exception exp)
				{
                    Debug.WriteLine( "ZPORTLIB -- TraceSender: " + exp.Message );
                }
			}
		}
		#endregion
	}
}
