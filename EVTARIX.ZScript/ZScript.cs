using EVTARIX.ZPI1;
using EVTARIX.ZPI2;
using EVTARIX.ZPortLib;
using System;
using System.IO;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime;
using Microsoft.Vsa;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml;

namespace EVTARIX.ZScript
{
    public class ZScript
	{
    //Class Constants
    private const string GLOBAL_DEVICELIST_NAME = "DeviceList";
    private const string GLOBAL_TIMEOUT_NAME = "Timeout";
    private const string LOCAL_TESTCFG_NAME = "TestConfig";
    private const string TRACE_LOG_NAME = "Trace.log";
    private const string TRANSFER_LOG_NAME = "Serial.html";
    public const string SCRIPT_EXTENSION = ".zjs";
    private const int TIMEOUT_CHECK_INTERVAL = 500;
    private const int RESPONSE_WAIT = 1000; //One Second
    private const int DEC_BASE = 10;
    private const int HEX_BASE = 16;
    private const int TIMEOUT_INTERVAL = 5;

		#region Public Delegates
		public delegate void TraceMessageEventHandler(string traceMsg);
		public delegate void TransferMessageEventHandler(string transferMsgHtml, string transferMsgTxt);
		public delegate void ScriptPausedEventHandler();
		#endregion

		#region Public Events
		public event TraceMessageEventHandler OnTraceMessage;
		public event TransferMessageEventHandler OnTransferMessage;
		public event ScriptPausedEventHandler OnScriptPaused;
		#endregion

		#region Public Enums
		public enum TEST_RESULT
		{
			PASSED = 0,
			FAILED,
			USER_ABORTED,
			COMPILE_TIME_ERROR,
			RUNTIME_ERROR,
			READ_CONFIG_ERROR, 
			PREREQUISITE_ERROR,
      HARDWARE_ERROR,
      TIMEOUT
		}
		#endregion

		#region Private Variables
    private Core fScriptCore;
		private string errorMsg;			//Error message
		private string configID;
    private string outPath;			//Path for script
		private static ListDictionary devInfoList;		//Database of information about the found SoCs
		private static ListDictionary varList;			//Variables coded in the config file
		private static ListDictionary srcFiles;
    private ZPortLib.Controller zportLib;
		private StreamWriter traceFile, transferFile;
		private int	timeout;
    private bool isAborted = false;
    private DateTime transTS;
    private bool isPaused = false;
    private bool localCfgLoaded = false;
    private bool isRunTimeError = false;
    #endregion

		#region Constructor
		public ZScript()
		{
			zportLib = EVTARIX.ZPortLib.Controller.Instance;
			devInfoList = new ListDictionary();
			varList = new ListDictionary();
			srcFiles = new ListDictionary();
			outPath = Environment.CurrentDirectory;
			timeout = TIMEOUT_INTERVAL * RESPONSE_WAIT;
			localCfgLoaded = false;
		} // END ZScript
		#endregion Constructor
	
		#region Nested Classes
		private class FileInfo
		{
			private string fileName;
			private string source;
			private int lineCnt;
			private int startsAt;
			private int endsAt;
			private ListDictionary incList;


      #region Constructors
      public FileInfo(string fName, int start) 
			{
				fileName = fName;
				startsAt = start;
				IncludeList = new ListDictionary();
			}// END FileInfo
      #endregion 

      #region Public Properties
      public string FileName
			{
				get {return fileName;}
			} // END FileName (Property)

			public string SourceCode
			{
				get {return source;}
				// Setting the source also fixes the line count and the end line. startsAt must
				// therefore be final before the source is assigned.
				set {source = value; lineCnt = CountLines(); endsAt = startsAt + lineCnt;}
			} // END SourceCode (Property)


			public int LineCount
			{
				get {return lineCnt;}
			} // END LineCount (Property)


			public int StartsAtLine
			{
				get {return startsAt;}
			} // END StartsAtLine (Property)


			public int EndsAtLine
			{
				get {return endsAt;}
			} // END EndsAtLine (Property)


			public ListDictionary IncludeList
			{
				get {return incList;}
				set {incList = value;}
			} // END IncludeList (Property)
			#endregion

			#region Public Methods
			/// <summary>
			/// Line numbers start at 1. Null is returned when lineNum is past the last line that
			/// has characters.
			/// </summary>
			public string GetSrcAtLine(int lineNum)
			{
				int currLine = 1;
				int currPos = 0;

				while(currPos < source.Length)
				{
					if(currLine == lineNum)
					{
						string lineSrc = source.Substring(currPos);
						
						if(lineSrc.IndexOf('\n') != -1)
						{
							lineSrc = lineSrc.Substring(0, lineSrc.IndexOf('\n'));
						}
						
						return lineSrc;
					}
					
					if(source[currPos] == '\n')
					{
						currLine++;
					}
					
					currPos++;
				}
				
				return null;
			} //END GetSrcAtLine
			#endregion

      #region Private Methods
      /// <summary>
      /// Counts '\n' plus one, so an empty source has 1 line and "a\nb\n" has 3.
      /// </summary>
      private int CountLines() 
			{
				int lineCount = 1;
				int currPos = 0;

				while(currPos < source.Length)
				{
					if (source[currPos] == '\n')
					{
						lineCount++;
					}

					currPos++;
				}

				return (lineCount);
			} // END CountLines
      #endregion 

      #region Public Methods
      /// <summary>
      /// Returns the line on which lineSrc first starts. If it is never found, the total line count
      /// is returned instead.
      /// </summary>
      public static int GetLineNumber(string fileSrc, string lineSrc)
      {
        int currLine = 1;
        int currPos = 0;

        while(currPos < fileSrc.Length)
        {
            if(fileSrc[currPos] == '\n')
            {
              currLine++;
              currPos++;
              continue;
            }
			
            if(fileSrc.Substring(currPos).StartsWith(lineSrc))
            {
              return (currLine);
            }

            currPos++;
        }

        return (currLine);
      } // END GetLineNumber
      #endregion 
    } // END FileInfo class
		
		private class DeviceConfig
		{
			private EVTARIX.ZPortLib.ZPort zport;
		  private string id;
			private string conn;
			private EVTARIX.ZPI1.SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE expType;
			private EVTARIX.ZPortLib.PortSettings ps;
			private EVTARIX.ZPortLib.ZPort.MsgAvailEventHandler msgAvail;
			private EVTARIX.ZPortLib.ZPort.TraceEventHandler trace;
			private EVTARIX.ZPortLib.ZPort.ErrorEventHandler error;

      #region Constructor
      public DeviceConfig(EVTARIX.ZPortLib.ZPort zp, string devId, string devConn, 
				EVTARIX.ZPI1.SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE devType, 
				EVTARIX.ZPortLib.PortSettings pSettings)
			{
				zport = zp;
				id = devId;
				conn = devConn;
				expType = devType;
				ps = pSettings;
				trace = null;
				msgAvail = null;
				error = null;
			} // END DeviceConfig
      #endregion 

      #region Public Properties
			public EVTARIX.ZPortLib.ZPort Device
			{
				get {return zport;}
				set {zport = value;}
			}

		  public string ID
			{
				get {return id;}
				set {id = value;}
			} // END ID (Property)

			
			public string Connection
			{
				get {return conn;}
				set {conn = value;}
			} // END Connection (Property)


			public EVTARIX.ZPI1.SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE ExpectedType
			{
				get {return expType; }
				set {expType = value; }
			} // END ExpectedType (Property)
			
			
			public EVTARIX.ZPortLib.PortSettings ComSettings
			{
				get {return ps;}
				set {ps = value;}
			} // END ComSettings (Property)


			public EVTARIX.ZPortLib.ZPort.MsgAvailEventHandler MessageAvailHandle
			{
				get {return msgAvail;}
				set {msgAvail = value;}
			}


			public EVTARIX.ZPortLib.ZPort.TraceEventHandler TraceHandle
			{
				get {return trace;}
				set {trace = value;}
			}


			public EVTARIX.ZPortLib.ZPort.ErrorEventHandler ErrorHandle
			{
				get {return error;}
				set {error = value;}
			}
      #endregion
		} // END DeviceConfig class

		/// <summary>
		/// This class represents the base class that all scripts being execute derived from.
		/// </summary>
		/// <remarks>
		/// This base class is defined in here because this prevents users from being able to
		/// easily change it.
		/// </remarks>
		public class Core 
		{
			//Delegates
			public delegate void MessageProxyHandlerZPI1(string zportID, EVTARIX.ZPI1.MESSAGE_ID id, Object msg);		//To be used with ProxyZPI1
			public delegate void MessageProxyHandlerZPI2(string zportID, EVTARIX.ZPI2.MESSAGE_ID id, Object msg);		//To be used with ProxyZPI2
			internal delegate void CoreTraceMessageEventHandler(string traceMsg);
			internal delegate void CoreScriptPausedEventHandler();
			internal delegate void CoreSendMessageEventHandler(string zportID, Object msg);

			//Class Events
			public event MessageProxyHandlerZPI1 OnMessageZPI1;
			public event MessageProxyHandlerZPI2 OnMessageZPI2;
			internal event CoreTraceMessageEventHandler	 OnCoreTraceMessage;
			internal event CoreScriptPausedEventHandler	 OnCoreScriptPaused;
			internal event CoreSendMessageEventHandler	 OnCoreSendMessage;

			#region Private Variables
			private bool fIsRunning = false;
      private IVsaCodeItem fCodeItem;
      private IVsaEngine fVSAEngine;
      private VsaSite fVSASite;
      private string scriptName;
			private string errorDetail;
			private bool isPassed = false;
			private bool isPaused = false;	
			#endregion Private Variables

			#region Properties
			public bool IsRunning
			{
				get { return fIsRunning; }
			} // END IsRunning (Property)


			internal bool IsPaused
			{
				get {return isPaused;}
			} // END IsPaused (Property)


			internal bool IsPassed
			{
				get {return isPassed;}
			} // END IsPassed (Property)


			public string ErrorDetail
			{
				get {return errorDetail;}
				set {errorDetail = value;}
			} // END ErrorDetail (Property)


			public IVsaCodeItem CodeItem
			{
				get { return fCodeItem; }
			} // END CodeItem (Property)
		
			public string ScriptName
			{
				get {return scriptName;}
			} // END ScriptName (Property)
			#endregion Properties

			#region Constructor
			/// <summary>
			/// Scripts ending in SCRIPT_EXTENSION are compiled as JScript, and all others as Visual
			/// Basic. Any exception during setup is swallowed, leaving the engine or code item
			/// possibly unset.
			/// </summary>
			public Core(string sn) 
			{	
				//Create an instance of our SiteHelper object 
				try
				{
					isPaused = false;
					fVSASite = new ZScript.VsaSite(this); 	
					scriptName = sn;
        
					// Create the engine now. Set the moniker property now too. 
          if (scriptName.EndsWith(SCRIPT_EXTENSION))
          {
            fVSAEngine = new Microsoft.JScript.Vsa.VsaEngine();
          }
          else
          {
            fVSAEngine = new Microsoft.VisualBasic.Vsa.VsaEngine();
          }

          // Also the prefix that Run searches for in stack traces to recover the failing line.
          fVSAEngine.RootMoniker = "EVTARIX://Core";
                  
					// Now set the site.
					fVSAEngine.Site = fVSASite; 	

					fVSAEngine.InitNew(); 	

					// change the root namespace
					fVSAEngine.RootNamespace = "ZScript";

					// ignore any cached stuff
					fVSAEngine.RevokeCache();

          fVSAEngine.GenerateDebugInfo = true;

					// Create an VsaItems object — a collection of items that our
					// engine will compile for our assembly.
					IVsaItems items = fVSAEngine.Items;

          if (scriptName.EndsWith(SCRIPT_EXTENSION))
          {
            fCodeItem = (IVsaCodeItem) items.CreateItem("JScript", VsaItemType.Code, VsaItemFlag.None);
          }
          else
          {
            fCodeItem = (IVsaCodeItem) items.CreateItem("VBScript", VsaItemType.Code, VsaItemFlag.None);
          }

					// Reference System.dll, mscorlib.dll and the message library so the script can use them.
					IVsaReferenceItem vsarefitem = null;

					vsarefitem = (IVsaReferenceItem) fVSAEngine.Items.CreateItem( "system.dll", VsaItemType.Reference, VsaItemFlag.None);
					vsarefitem.AssemblyName = "system.dll";

          vsarefitem = (IVsaReferenceItem) fVSAEngine.Items.CreateItem( "mscorlib.dll", VsaItemType.Reference, VsaItemFlag.None);
          vsarefitem.AssemblyName = "mscorlib.dll";

					// The message library is loaded from the current working directory, not the
					// script's directory.
					vsarefitem = (IVsaReferenceItem) fVSAEngine.Items.CreateItem( System.Environment.CurrentDirectory + "\\EVTARIX.ZPI.dll", VsaItemType.Reference, VsaItemFlag.None);
					vsarefitem.AssemblyName = Environment.CurrentDirectory + "\\EVTARIX.ZPI.dll";
					
					// Lastly, create a global item to access the script object of our host.
					// The name "ZEngine" must match the name VsaSite.GetGlobalInstance checks.
					// That is how scripts reach this Core instance.
					fVSAEngine.Items.CreateItem( "ZEngine", VsaItemType.AppGlobal, VsaItemFlag.None);
				}
				catch
				{
				}
			} // END Core
			#endregion Constructor

			#region Public Methods
			/// <summary>
			/// This method is called internally from ZScript.
			/// </summary>
			/// <param name="zportID">The identifier of the ZPort from which the message was intercepted.</param>
			/// <param name="inMsg">A MsgAvailEventArgs object containing the message.</param>
			/// <returns>Void.</returns>
			public void SendToScript(string zportID, EVTARIX.ZPortLib.MsgAvailEventArgs inMsg)
			{	
			
				// Incoming messages are held here while the host has paused the script. This
				// blocks the thread that raised the event.
				while (isPaused == true)
					System.Threading.Thread.Sleep(100);

				if (fIsRunning == true)
				{
					if (OnMessageZPI1 != null)
					{
						try
						{
							OnMessageZPI1(zportID, inMsg.ID1, inMsg.Message);
						}
						catch (InvalidCastException ex)
						{
							WriteLog("Warning: " + ex.Message + " (Thread created by: " + inMsg.ID1 + ")");
						}
						catch (Exception ex)
						{
							errorDetail = "Error handling command in script.  Command " + inMsg.ID1 + ".\n" + "Error message: " + ex.Message;
							Complete(false);
						}
					}

					if (OnMessageZPI2 != null)
					{
						try
						{
							OnMessageZPI2(zportID, inMsg.ID2, inMsg.Message);
						}
						catch (InvalidCastException ex)
						{
							WriteLog("Warning: " + ex.Message + " (Thread created by: " + inMsg.ID2 + ")");
						}
						catch (Exception ex)
						{
							errorDetail = "Error handling command in script.  Command " + inMsg.ID2 + ".\n" + "Error message: " + ex.Message;
							Complete(false);
						}
					}	
				}

				// Once the script has completed, the engine is closed on the next incoming
				// message. Errors from closing are ignored.
				if (fIsRunning == false)
				{
					try
					{
						if (fVSAEngine.IsRunning == true)
						{
							fVSAEngine.Close();
						}
					}
					catch
					{
					}
				}
			} // END SendToScript
		
			
			/// <summary>
			/// This method is called by ZScript to determine if there are any
			/// indications of problems when compiled the script.  This method
			/// also generates the PE kernel.
			/// </summary>
			/// <returns>True if there are no compile errors.</returns>
			public bool Compile()
			{
				bool result = false;
				
				try
				{
					result = fVSAEngine.Compile();
				}
				catch (Exception ex)
				{
					errorDetail = "Compiling Error: " + ex.Message;
					return false;
				}

				return result;
			} // END Compile


			/// <summary>
			/// This method is called by ZScript after compiling to execute
			/// the script.  It is also used to check for runtime errors.
			/// </summary>
			/// <returns>True if no runtime errors are detected.</returns>
			public bool Run()
			{
				try
				{
					fVSAEngine.Run();
				}
				catch (VsaException e)
				{
					string errorMessage = null;

					fIsRunning = false;
			
					if (e.InnerException != null)
					{
						// A thread abort is treated as a runtime failure with no detail text, so
						// ErrorDetail keeps its earlier value.
						if (e.InnerException.GetType() != typeof(System.Threading.ThreadAbortException))
						{
							errorMessage = e.InnerException.Message;

              string tempSearchString;
              if (scriptName.EndsWith(SCRIPT_EXTENSION))
              {
                tempSearchString = "EVTARIX://Core/JScript:line ";
              }
              else
              {
                tempSearchString = "EVTARIX://Core/VBScript:line ";
              }

							// This parse depends on the RootMoniker set in the Core constructor
							// and on the item names "JScript" and "VBScript". Changing any of them
							// means the marker is no longer found in the stack trace.
							int start = e.InnerException.StackTrace.IndexOf(tempSearchString);
							start = start + tempSearchString.Length;
							int end = e.InnerException.StackTrace.Substring(start).IndexOf("\r");
							// The number is the line in the merged source. GetSrcDetail maps it
							// back to the file and line it came from.
							int lineNum = Convert.ToInt16(e.InnerException.StackTrace.Substring(start, end));

							errorDetail = "\nError: " + errorMessage + GetSrcDetail(lineNum) + "\n";
						}
						return false;
					}
				}
				// A VsaException without an inner exception also reaches here and counts as
				// success.
				return true;
			} // END Run


			/// <summary>
			/// This method is called by ZScript to indicate that the script
			/// has begun running.
			/// </summary>
			/// <returns>Void.</returns>
			public void Start()
			{
			  fIsRunning = true;				
			} // END Start

			
			/// <summary>
			/// This method is called by ZScript to stop the execution of the script.
			/// </summary>
			/// <returns>Void.</returns>
			public void Reset()
			{
				fVSAEngine.Reset();
				fIsRunning = false;			
			} // END Reset

			
			/// <summary>
			/// This method is called internally from the script and is
			/// used to send commands to the ZPortLib.
			/// </summary>
			/// <param name="zportID">The identifier of the ZPort to which the message will be sent.</param>
			/// <param name="outMsg">A valid ZigBee request message.</param>
			/// <returns>Void.</returns>
			public void Send(string zportID, Object outMsg)
			{
				// Outgoing sends are also held while paused.
				while (isPaused == true)
					System.Threading.Thread.Sleep(100);

				if (this.OnCoreSendMessage != null)
				{					
					this.OnCoreSendMessage(zportID, outMsg);
				}
			} // END Send
		
		
			/// <summary>
			/// This method gets a variable from the config file.
			/// </summary>
			/// <param name="cfgName">The name of the variable.</param>
			/// <returns>Object Object representing the variable value.</returns>
			public Object GetCfgVal(string cfgName)
			{
				if (varList.Contains(cfgName) == false)
				{
					// The script is marked as failed before the exception is thrown, so it ends
					// even if the script catches the exception.
					Complete(false);
					throw (new VsaException(VsaError.ItemNotFound, "Variable name not found in config file: '" + cfgName + "'"));	
				}

				return varList[cfgName];
			} // END GetCfgVal


			/// <summary>
			/// This method requests that ZScript write to the log.  If verbose
			/// trace messaging is turned off, this method will do nothing.
			/// </summary>
			/// <param name="text">The string to write.</param>
			/// <returns>Void.</returns>
			public void WriteLog(string text)
			{
				if (this.OnCoreTraceMessage != null)
				{					
					this.OnCoreTraceMessage(text);
				}
			} //END WriteLog


			/// <summary>
			/// This method imediately pauses the script.
			/// </summary>
			/// <remarks>
			/// This method is called by the host ScriptEmbedder, and users should not be
			/// attempting to pause scripts from within the script.
			/// </remarks>
			/// <returns>Void.</returns>
			internal void HoldIncomings()
			{
				isPaused = true;
			} //END HoldIncomings


			/// <summary>
			/// This method pauses the script and allows the user to the resume the script from the host
			/// application.  This essentally acts like a software breakpoint, allowing the user to hault
			/// the script and resume at their leisure.
			/// </summary>
			/// <returns>Void.</returns>
			public void Pause()
			{
				// Set before the notification, so a Resume that answers it is not lost.
				isPaused = true;

				if (this.OnCoreScriptPaused != null)
				{
					// The pause notification is raised on its own thread, because the current
					// thread is about to block until Resume.
					System.Threading.Thread newThread = new System.Threading.Thread(new System.Threading.ThreadStart(OnCoreScriptPaused));
					newThread.Start();
				}
			
				while (isPaused == true)
				{
					System.Threading.Thread.Sleep(100);
				}
			} //END Pause


			/// <summary>
			/// This method pauses the script for a specified amount of time.  While the script is paused
			/// it does not respond to events.
			/// </summary>
			/// <param name="ms">The amount of time to pause the script.</param>
			/// <returns>Void.</returns>
			public void Pause(int ms)
			{
				System.Threading.Thread.Sleep(ms);
			} //END Pause


			/// <summary>
			/// This method resumes the script after it has been paused.
			/// </summary>
			/// <returns>Void.</returns>
			public void Resume()
			{
				isPaused = false;				
			} //END Resume


			/// <summary>
			/// This method signals the completion of the script.  All scripts should call
			/// this method as their last action.
			/// </summary>
			/// <param name="result">A boolean value indicating that the test reached a passing of failing state.</param>
			/// <returns>Void.</returns>
			public void Complete(bool result)
			{
				// Clearing fIsRunning is what ends the wait loop in ExecuteScript.
				fIsRunning = false;
				isPassed = result;
			} //END Complete
			#endregion Public Methods

			#region Internal Methods
			/// <summary>
			/// This method is called internally if there are errors detected when Compiling the script.
			/// </summary>
			/// <param name="lineNum">The line number where the error occurred.</param>
			/// <param name="desc">A description of the error.</param>
			/// <returns>Void.</returns>
			internal void CompileError(int lineNum, string desc)
			{
				// Errors accumulate. ExecuteScript clears ErrorDetail before each compile.
				errorDetail = errorDetail + "\nError: " + desc + GetSrcDetail(Convert.ToInt16(lineNum.ToString())) + "\n";
			} //END CompileError
			#endregion Internal Methods
		} // END Core

		/// <summary>
		/// This class is used to create an instance of the the compiling environment
		/// for the Core to begin creation.  It also points to the Core via the 
		/// instance of the core, so that we can respond to events.
		/// </summary>
		private class VsaSite : Microsoft.Vsa.IVsaSite
		{
			//Private Variables
			private Core				scriptCore;

			#region Constructor
			public VsaSite(Core sCore)
			{
				scriptCore = sCore;
			}//END VsaSite
			#endregion Constructor

			#region Public Methods
			public void Notify(String notify, Object info){ }//END Notify

			public Object GetEventSourceInstance(String itemName, String eventSourceName)
			{
				//This is empty, because the script does not use events.
				return new Object();
			}//END GetEventSourceInstance

			public Object GetGlobalInstance(String p_sName)
			{
				// Only "ZEngine" is resolved. Any other global name gets null.
				if(p_sName == "ZEngine")
					return scriptCore;
				else
					return null;
			}//END GetGlobalInstance

			public bool OnCompilerError(IVsaError err)
			{
				// Each compiler error is recorded with its merged-source line. Returning true lets
				// compilation continue and report further errors.
				scriptCore.CompileError(Convert.ToInt16(err.Line.ToString()), err.Description);
				return true;
			}//END OnCompilerError

			public void GetCompiledState(out byte[] pe, out byte[] debug_info)
			{
				// No cached compiled image is supplied, so the script is always compiled from
				// source.
				pe = null;
				debug_info = null;
			}//END GetCompiledState
			#endregion Public Methods
		} // END VsaSite


    #region Protected Classes
    /// <summary>
    /// This class represents a test script file
    /// </summary>
    protected class ScriptFile
    {
      #region Member variables and Properties

      #region File Property
      protected System.IO.Stream fFile;

      private System.IO.Stream File
      {
        get { return fFile; }
      } // END File (Property)
      #endregion File Property

      #region Code Property
      public string Code 
      {
        get { return fCode; }
      } // END Code (Property)
      
      protected string fCode;
      #endregion Code Property

      #region Filename Property
      protected string fFileName;

      public string Filename 
      {
        get { return fFileName; }
      } // END Filename (Property)
      #endregion Filename Property

      #endregion Member variables and Properties

      #region Public Methods
      /// <summary>
      /// This method opens the file at filename path and 
      /// populates the File and Code properties
      /// </summary>
      /// <param name="filename">The file (include path) to be opened</param>
      /// <returns>true on success</returns>
      public bool Open(string filename)
      {
        bool rslt = false;

        try
        {
          fFile = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          fFileName = filename;

          if (fFile != null)
          {
            StreamReader reader;
            
            reader = new StreamReader(fFile);
            fCode  = reader.ReadToEnd();
          }

          rslt = true;
        }
        catch
        {
          return false;
        }

        return rslt;
      } // END Open


      public bool Close()
      {
        try
        {
          fFile.Close();
        }
        catch
        {
          return false;
        }

        return true;
      } // END Close
      #endregion Public Methods

      #region Constructors
      public ScriptFile()
      { } // END ScriptFile
      #endregion Constructors
    } // END ScriptFile
		#endregion
    #endregion Nested Classes

    #region Public Methods
		#region Miscellaneous Methods
		private string GetFilePath(string filename)
		{
			// Names without a drive separator are taken as relative to the current directory.
			if (filename.IndexOf(":\\") == -1) 
			{ 
				filename = Environment.CurrentDirectory + "\\" + filename; 
			}

			return (filename);
		} // END GetFilePath


		/// <summary>
		/// This method generates a single script file from multiple files by
		/// determining all the files included with include statements.
		/// </summary>
		/// <param name="inScript">Name of the script file</param>
		/// <param name="outScript">Name of file to write the script to</param>
		/// <returns>true on success</returns>
		public bool GenerateScript(string inScript, string outScript)
		{
			// Clearing first keeps files from an earlier merge from being reported as included too
			// many times.
			srcFiles.Clear();
			errorMsg = "";

			// Load code to be compiled; a file that cannot be loaded gives no code
			FileInfo fInfo = GetSrcCode(GetFilePath(inScript), 1);
			string script = (fInfo == null) ? "" : fInfo.SourceCode;

			if (script == "")
			{
				return (false);
			}

			StreamWriter sw = new StreamWriter(GetFilePath(outScript), false);
			sw.Write(script);

			sw.Flush();
			sw.Close();

			return (true);
		} // END GenerateScript
		#endregion

		#region Methods to Execute Script and Manage Config
		/// <summary>
		/// This method is responsible for executing a test script.  It calls
		/// a number of helper methods to read and process the config file,
		/// compile, and execute the script.
		/// </summary>
		/// <remarks>
		/// This method will thows:
		/// 
		/// ArgumentNullException - if sourceCode == null.
		/// VsaException(VsaError.ScriptEngineClosed) - if the engine is closed.
		/// VsaException(VsaError.GenericError) - if the compile fails.
		/// FileNotFoundException - if the config file cannot be found.
		/// FileLoadException - if the config file could not be opened.
		/// Any number of others sever errors thrown by the parser.
		/// </remarks>
		/// <param name="scriptName">The script to be executed.</param>
		/// <returns>Whatever result is returned by the script.</returns>
		public TEST_RESULT Run(string scriptName, bool resetBefore, bool resetAfter)
		{
      ClearInfoList();
      zportLib.ManualScan();

      foreach (ZPort zp in zportLib.ZPortList)
      {
        // Without a global config, every port found is registered under its own name as both ID
        // and connection, and a device type of 0 accepts any device.
        devInfoList.Add(zp.Name, new DeviceConfig(null, zp.Name, zp.Name, 0,  new EVTARIX.ZPortLib.PortSettings(zp.Name, true)));
      }

      // Keeps the directory including its trailing backslash. A name with no backslash gives an
      // empty path, so logs go to the working directory.
      outPath = scriptName.Substring(0, scriptName.LastIndexOf("\\") + 1);
			return (this.ExecuteScript(GetFilePath(scriptName), resetBefore, resetAfter));
		} // END Run


		/// <summary>
		/// This method is responsible for executing a test script.  It calls
		/// a number of helper methods to read and process the config file,
		/// compile, and execute the script.
		/// </summary>
		/// <remarks>
		/// This method will thows:
		/// 
		/// ArgumentNullException - if sourceCode == null.
		/// VsaException(VsaError.ScriptEngineClosed) - if the engine is closed.
		/// VsaException(VsaError.GenericError) - if the compile fails.
		/// FileNotFoundException - if the config file cannot be found.
		/// FileLoadException - if the config file could not be opened.
		/// Any number of others sever errors thrown by the parser.
		/// </remarks>
		/// <param name="scriptName">Name of the script to be executed.</param>
		/// <param name="globalCfgName">Name of the Global configuration file.</param>
		/// <returns>Whatever result is returned by the script.</returns>
		public TEST_RESULT Run(string scriptName, string globalCfgName, bool resetBefore, bool resetAfter)
		{
      TEST_RESULT ret;
      outPath = scriptName.Substring(0, scriptName.LastIndexOf("\\") + 1);

      if ((ret = this.LoadGlobalConfig(GetFilePath(globalCfgName))) != TEST_RESULT.PASSED)
      {
        return ret;
      }

			return (this.ExecuteScript(GetFilePath(scriptName), resetBefore, resetAfter));
		} // END Run


		/// <summary>
		/// This method is responsible for executing a test script.  It calls
		/// a number of helper methods to read and process the local and global
		/// config files, compile, and execute the script.  Use this method
		/// if no specific configuration is defined in the local config.
		/// </summary>
		/// <remarks>
		/// This method will thows:
		/// 
		/// ArgumentNullException - if sourceCode == null.
		/// VsaException(VsaError.ScriptEngineClosed) - if the engine is closed.
		/// VsaException(VsaError.GenericError) - if the compile fails.
		/// FileNotFoundException - if the config file cannot be found.
		/// FileLoadException - if the config file could not be opened.
		/// Any number of others sever errors thrown by the parser.
		/// </remarks>
		/// <param name="scriptName">Name of the script to be executed.</param>
		/// <param name="globalCfgName">Name of the Global configuration file.</param>
		/// <param name="localCfgName">Name of the local configuration file that contains multiple configurations.</param>
		/// <returns>Whatever result is returned by the script.</returns>
		public TEST_RESULT Run(string scriptName, string globalCfgName, string localCfgName, bool resetBefore, bool resetAfter)
		{
      outPath = scriptName.Substring(0, scriptName.LastIndexOf("\\") + 1);
			// An empty cfgID selects the first TestConfig in the local file.
			return (Run(this.GetFilePath(scriptName), this.GetFilePath(globalCfgName), this.GetFilePath(localCfgName), "", resetBefore, resetAfter));
		} // END Run


		/// <summary>
		/// This method is responsible for executing a test script.  It calls
		/// a number of helper methods to read and process the local and global
		/// config files, compile, and execute the script.  Use this method
		/// if a specific configuration is defined in the local config.
		/// </summary>
		/// <remarks>
		/// This method will thows:
		/// 
		/// ArgumentNullException - if sourceCode == null.
		/// VsaException(VsaError.ScriptEngineClosed) - if the engine is closed.
		/// VsaException(VsaError.GenericError) - if the compile fails.
		/// FileNotFoundException - if the config file cannot be found.
		/// FileLoadException - if the config file could not be opened.
		/// Any number of others sever errors thrown by the parser.
		/// </remarks>
		/// <param name="scriptName">Name of the script to be executed.</param>
		/// <param name="globalCfgName">Name of the Global configuration file.</param>
		/// <param name="localCfgName">Name of the local configuration file that contains multiple configurations.</param>
		/// <param name="cfgID">The specific configuration ID that should be loaded.</param>
		/// <returns>Whatever result is returned by the script.</returns>
		public TEST_RESULT Run(string scriptName, string globalCfgName, string localCfgName, string cfgID, bool resetBefore, bool resetAfter)
		{
			TEST_RESULT ret;
      outPath = scriptName.Substring(0, scriptName.LastIndexOf("\\") + 1);

			//Load Global Configuration. 
      ret = this.LoadGlobalConfig(GetFilePath(globalCfgName));

			if (ret != TEST_RESULT.PASSED)
			{
				return (ret);
			}

			//Load Local Configuration.
      ret = LoadLocalConfig(GetFilePath(localCfgName), cfgID);

			if(ret != TEST_RESULT.PASSED)
			{
				return (ret);
			}

      return (this.ExecuteScript(GetFilePath(scriptName), resetBefore, resetAfter));
		} // END Run


		/// <summary>
		/// This method simply Resumes the script, if it has been paused.  If the script calls the
		/// Pause method, the script will halt and wait for a call to this method to continue execution.
		/// </summary>
		/// <returns>Void.</returns>
		public void Resume()
		{
			// Clears the host flag and releases both the script-initiated Pause and any message or
			// send held by HoldIncomings.
			isPaused = false;

			if (fScriptCore != null)
			{
				fScriptCore.Resume();
			}
		} // END Resume


		public void Pause()
		{
			isPaused = true;

			if (fScriptCore != null)
			{
				fScriptCore.HoldIncomings();
			}
		}


		/// <summary>
		/// This methods ensures that resources associated with the object
		/// marked for garbage collection are properly released.
		/// </summary>
		/// <returns>Void</returns>
		public void Dispose()
		{
			if (traceFile != null)
			{
				traceFile.Close();
			}

			if (transferFile != null)
			{
				transferFile.Close();
			}

			zportLib.Dispose();
		}

    
		/// <summary>
		/// This method terminates the script immediately.  This may or may
		/// not result in any devices being in a clean state.
		/// </summary>
		/// <returns>Void.</returns>
		public void Terminate()
		{
			// The abort flag is checked only after the wait loop ends. Completing the core is what
			// ends that loop.
			isAborted = true;

			if (fScriptCore != null)
			{
				fScriptCore.Complete(false);
			} 

			// A script held in its own Pause, or in a send held by Pause, is released so it can end.
			Resume();
		} // END Terminate
		#endregion
    #endregion

		#region Properties and Events
		public string ErrorMessage
		{
			get {return errorMsg;}
		} // END ErrorMessage (Property)


		public bool IsPaused
		{
			get {return isPaused;}
		} // END IsPaused (Property)


		public string ConfigurationID
		{
			get {return configID;}
		} // END ConfigurationID (Property)

		#endregion
	 
    #region Private Methods

    #region Device Handling
		/// <summary>
		/// This method resets all the devices that were found.
		/// </summary>
		/// <returns>Void.</returns>
		private void ResetDevices()
		{
			traceFile.WriteLine("Reset devices");

			foreach (ZPort zp in zportLib.ZPortList)
			{
				zp.Reset();
			}
		} // END ResetDevices


		/// <summary>
		/// This method collects the port settings of all configured devices.
		/// </summary>
		/// <returns>The port settings, one per configured device.</returns>
		private EVTARIX.ZPortLib.PortSettings[] GetPortSettings()
		{
			EVTARIX.ZPortLib.PortSettings[] settings = new EVTARIX.ZPortLib.PortSettings[devInfoList.Count];
			int idx = 0;

			foreach (DeviceConfig dc in devInfoList.Values)
			{
				settings[idx] = dc.ComSettings;
				idx++;
			}

			return (settings);
		} // END GetPortSettings


		/// <summary>
		/// This method verifies that the configured devices are connected
		/// and of the expected device type.
		/// </summary>
		/// <returns>PASSED if all devices are usable, otherwise an appropriate error code</returns>
		private TEST_RESULT CheckHardware()
		{
			foreach (DeviceConfig dc in devInfoList.Values)
			{
				if (dc.Device == null)
				{
					// An unconnected device is fatal only when a local config selected the
					// devices. Otherwise it is left unbound.
					if (localCfgLoaded == true)
					{
						errorMsg = "Unable to connect to specified device: Connection - '" + dc.Connection + "'";
						return (TEST_RESULT.PREREQUISITE_ERROR);
					}
				}
				else if (dc.Device.SpiVersion == 0)
				{
					// ExpectedType is a set of flags. A device passes if it shares any flag with
					// the expected type, and an ExpectedType of 0 accepts any device. The type
					// check only runs when SpiVersion is 0.
					if ((dc.ExpectedType & dc.Device.DeviceType) == 0 && dc.ExpectedType != 0)
					{
						errorMsg = "Unexpected device type - " + dc.ID + ": Expected " + dc.ExpectedType.ToString() + ", Actual " + dc.Device.DeviceType.ToString();
						return (TEST_RESULT.HARDWARE_ERROR);
					}
				}
			}

			return (TEST_RESULT.PASSED);
		} // END CheckHardware


		/// <summary>
		/// This method scans for devices if none have been found yet.
		/// </summary>
		/// <returns>Void.</returns>
		private void CheckScan()
		{
			bool doScan = false;

			if (zportLib.ZPortList == null)
			{
				doScan = true;
			}
			else if (zportLib.ZPortList.Length == 0)
			{
				doScan = true;
			}

			if (doScan == true)
			{
				zportLib.ManualScan(GetPortSettings());
			}
		} // END CheckScan
    #endregion

    #region Execute Script and Manage Altering control flow
		/// <summary>
		/// This method reads the specified script file and
		/// sets up the environment to run the script
		/// </summary>
		/// <param name="scriptName">Name of the script file</param>
		/// <returns>PASSED if no fatal errors, otherwise an appropriate error code</returns>
		private TEST_RESULT ExecuteScript(string scriptName, bool resetBefore, bool resetAfter)
		{
			errorMsg = "";
			isRunTimeError = isAborted = isPaused = false;

			//Make sure file exists
			if (File.Exists(scriptName) == false)
			{
				errorMsg = "Script file not found: " + scriptName;
				return (TEST_RESULT.PREREQUISITE_ERROR);
			}

			//Initalize devices
			CheckScan();

			foreach(DeviceConfig dc in devInfoList.Values)
			{
				foreach (ZPort zp in zportLib.ZPortList)
				{
					// Binds each configured device to the first port with the same name, ignoring
					// case. Devices that are already bound are skipped, so a port is not rebound
					// on a later run.
					if (zp.Name.ToUpper() == dc.Connection.ToUpper() && dc.Device == null)
					{
						// The heartbeat is turned off and tracing goes to a file named after the
						// device ID in the script's directory.
						zp.SetHeartbeat(false);
						zp.TraceOn((outPath + dc.ID), true);
						dc.Device = zp;

						//Add in the event handler for messages
						dc.MessageAvailHandle = new EVTARIX.ZPortLib.ZPort.MsgAvailEventHandler(this.MessageHandler);
						dc.Device.AddOnMsgAvail(dc.MessageAvailHandle);
						dc.TraceHandle = new EVTARIX.ZPortLib.ZPort.TraceEventHandler(this.WriteTransferLog);
						dc.Device.AddOnTrace(dc.TraceHandle);
						dc.ErrorHandle = new EVTARIX.ZPortLib.ZPort.ErrorEventHandler(this.ErrorHandler);
						dc.Device.AddOnError(dc.ErrorHandle);
            
            break;
					}
				}
			}
			
			TEST_RESULT hCheck = this.CheckHardware();
			
			if (hCheck != TEST_RESULT.PASSED)
			{
				return (hCheck);
			}

			// The log files are opened once per ZScript instance. Their names use the configID in
			// effect at the first run, and later runs keep writing to the same files.
			if (traceFile == null) 
			{
				traceFile = new StreamWriter((outPath + configID + TRACE_LOG_NAME), false); 
			}

			if (transferFile == null)
			{
				transferFile = new StreamWriter((outPath + configID + TRANSFER_LOG_NAME), false);
			}

			if (resetBefore == true)
			{
				ResetDevices();
			}

			//Read script file and create scriptObject
			if (LoadScript(scriptName) == false)
			{
				return TEST_RESULT.COMPILE_TIME_ERROR;
			}

			//Compile source into a pe
			fScriptCore.ErrorDetail = "";
			if (fScriptCore.Compile() == false)
			{
				errorMsg = fScriptCore.ErrorDetail;
				return TEST_RESULT.COMPILE_TIME_ERROR;
			}

			//Run script
			fScriptCore.Start();
			// Starts the inactivity clock just before the script body executes.
			transTS = DateTime.Now;
			if (fScriptCore.Run() == false)
			{
				errorMsg = fScriptCore.ErrorDetail;
				return TEST_RESULT.RUNTIME_ERROR;
			}

			//Wait for completion
			while (fScriptCore.IsRunning == true)
			{				
				if (isRunTimeError == true)
				{
					return TEST_RESULT.RUNTIME_ERROR;
				}

        // transTS is refreshed on every send and every received message, so this is an inactivity
        // timeout, not a total run time. The default is TIMEOUT_INTERVAL * RESPONSE_WAIT = 5 *
        // 1000 = 5000 ms. No timeout is counted while the script core is paused.
        if ((DateTime.Now.Subtract(transTS).TotalMilliseconds > timeout) && fScriptCore.IsPaused == false)
				{
					if (resetAfter == true)
					{
						ResetDevices();
					}
					return TEST_RESULT.TIMEOUT;
				}

				System.Threading.Thread.Sleep(TIMEOUT_CHECK_INTERVAL);
			}

			//Complete normally
			
			if (resetAfter == true)
			{
				ResetDevices();
			}

			// Abort takes priority over the pass or fail result, because Terminate also calls
			// Complete(false).
			if (isAborted == true)
				return TEST_RESULT.USER_ABORTED;
			else
			{
				if (fScriptCore.IsPassed == false)
				{
					errorMsg = fScriptCore.ErrorDetail;
					return TEST_RESULT.FAILED;
				}
				else
					return TEST_RESULT.PASSED;
			}
		} // END ExecuteScript
		#endregion

    #region LoadScript
    private bool LoadScript(string scriptName)
    {
      //Create core to execute the script
      fScriptCore = new Core(scriptName);
      fScriptCore.OnCoreTraceMessage += new Core.CoreTraceMessageEventHandler(this.SendTraceMessage);
      fScriptCore.OnCoreScriptPaused += new Core.CoreScriptPausedEventHandler(this.SendPauseIndication);
      fScriptCore.OnCoreSendMessage += new Core.CoreSendMessageEventHandler(this.SendMessageToDongle);

      // Cleared before loading so GetSrcDetail maps only files from this script.
      srcFiles.Clear();

      //Load the script file
      FileInfo fInfo = GetSrcCode(scriptName, 1);
      fScriptCore.CodeItem.SourceText = (fInfo == null) ? "" : fInfo.SourceCode;
      if (fScriptCore.CodeItem.SourceText == "")
      {
        return false;
      }

      return true;
    } //END LoadScript

		private MatchCollection GetIncludes(string src)
		{
			Regex commentRemover;

			// Two regexes to remove comments since single and dualine comment styles differ
			commentRemover = new Regex("//.*");
			src = commentRemover.Replace(src, "");
			commentRemover = new Regex(@"(/\*).*?(\*/)", RegexOptions.Singleline);
			src = commentRemover.Replace(src, "");

			// Requires at least one space after "include", a quoted name on one line, and a
			// trailing semicolon.
			Regex re = new Regex("include +\"[^\r\n]+\";");

			return (re.Matches(src));
		}


		/// <summary>
		/// This method recurssively loads a file and all the included files.
		/// </summary>
		/// <param name="fName">File to be loaded</param>
		/// <returns>FileInfo representing the loaded file including source code</returns>
		private FileInfo GetSrcCode(string fName, int startsAt)
		{
			ScriptFile sf = new ScriptFile();

			if (sf.Open(fName) == true)
			{			
				string src = sf.Code;
				sf.Close();
				FileInfo fInfo = new FileInfo(fName, startsAt);
				// Registered while its includes load too, so a file that includes itself, directly
				// or through another file, is rejected.
				srcFiles.Add(fName, fInfo);
				MatchCollection includes = GetIncludes(src);
			
				foreach(Match m in includes)
				{
					string statement = m.ToString();
					// Takes the text between the first pair of quotes in the matched include
					// statement.
					string fn = statement.Substring(statement.IndexOf("\"") + 1);
					fn = fn.Substring(0, fn.IndexOf("\""));
					// Include paths are resolved relative to the directory of the including file,
					// not the working directory.
					fn = fName.Substring(0, fName.LastIndexOf("\\") + 1) + fn;

					// A file already recorded in srcFiles during this merge is rejected, not
					// merged a second time.
					if (srcFiles.Contains(fn) == false)
					{
						// The included file starts at the include's line in the merged source.
						FileInfo includeFInfo = GetSrcCode(fn, startsAt + FileInfo.GetLineNumber(src, statement) - 1);

						if (includeFInfo == null)
						{
							// The innermost failing file sets the message. Each enclosing level
							// then appends the file that included it, giving a chain like "'c' in
							// 'b'".
							if (errorMsg == "")
								errorMsg = "Unable to load include script file: '" + fn + "'";
							else if (errorMsg.StartsWith("Unable to load include script file: "))
							{
								errorMsg = errorMsg + " in '" + fn + "'";
							}
			
							return (null);
						}

						// Replace swaps every occurrence of this exact include text, not just the
						// matched one.
						src = src.Replace(statement, includeFInfo.SourceCode);
						if (fInfo.IncludeList.Contains(fn) == false)
						{
							fInfo.IncludeList.Add(fn, includeFInfo);
						}
					}
					else
					{
						errorMsg = "File is being included too many times: " + fn;
						return null;
					}
				}

				fInfo.SourceCode = src;
				// Registered again after all its includes have loaded, so srcFiles lists included
				// files before their parents.
				srcFiles.Remove(fName);
				srcFiles.Add(fName, fInfo);
				return (fInfo);
			}

			return (null);
		}
    #endregion

    #region LoadConfig
		
		/// <summary>
		/// This method loads the specified XML file and returns all the
		/// elements with the given name.
		/// </summary>
		/// <returns>The list of matching elements</returns>
		private XmlNodeList LoadXMLFile(string XMLFile, string xmlEntryName)
		{
			XmlDocument xmlDoc  = new XmlDocument();
			xmlDoc.XmlResolver = null;

			//Load Default Configuration file.
			xmlDoc.Load(XMLFile);

			XmlElement root    = xmlDoc.DocumentElement;

			return root.GetElementsByTagName(xmlEntryName);
		} // END LoadXMLFile


		private ulong ReadNumber(XmlNode numNode)
		{
			ulong num;

			if (numNode.InnerText.ToLower().StartsWith("0x"))
			{
				// Convert.ToUInt64 with base 16 accepts a leading "0x", so "0x1F" reads as 31.
				// Anything without the prefix is parsed as decimal.
				num = Convert.ToUInt64(numNode.InnerText, HEX_BASE);
			}
			else
			{
				num = Convert.ToUInt64(numNode.InnerText, DEC_BASE);
			}
			return num;
		} // END ReadNumber


    private void ClearInfoList()
    {
      foreach(DeviceConfig dc in devInfoList.Values)
      {
        if (dc.Device != null)
        {
          if (dc.MessageAvailHandle != null)
          {
            dc.Device.RemoveOnMsgAvail(dc.MessageAvailHandle);
          }

          if (dc.TraceHandle != null)
          {
            dc.Device.RemoveOnTrace(dc.TraceHandle);
          }

          if (dc.ErrorHandle != null)
          {
            dc.Device.RemoveOnError(dc.ErrorHandle);
          }
        }
      }

      devInfoList.Clear();
    } // END ClearInfoList


    private TEST_RESULT LoadGlobalConfig(string globalCfgName)
    {
      ClearInfoList();
      XmlNodeList nodeList = null;

      //Make sure file exists
      if (File.Exists(globalCfgName) == false)
      {
        errorMsg = "Global Config file not found: " + globalCfgName;
        return TEST_RESULT.PREREQUISITE_ERROR;
      }

      try
      {
        nodeList = LoadXMLFile(globalCfgName, GLOBAL_TIMEOUT_NAME);
      }
      catch (Exception e)
      {
        errorMsg = "Error reading Timeout from Global Config file.\n" + e.Message;
        return (TEST_RESULT.READ_CONFIG_ERROR);	
      }

      if (nodeList.Count > 0)
      {
        // The configured Timeout is in seconds. For example, 30 becomes 30 * 1000 = 30000 ms.
        timeout = ((int)ReadNumber(nodeList[0]) * RESPONSE_WAIT);
      }

      try
      {
        nodeList = LoadXMLFile(globalCfgName, GLOBAL_DEVICELIST_NAME);
      }
      catch (Exception e)
      {
        errorMsg = "Error reading DeviceList from Global Config file.\n" + e.Message;
        return (TEST_RESULT.READ_CONFIG_ERROR);	
      }

      if (nodeList.Count == 0)
      {
        errorMsg = "No DeviceList in Global Config file.";
        return (TEST_RESULT.READ_CONFIG_ERROR);
      }

        // Only the first DeviceList element is read. Each child is one device.
        foreach (XmlNode devNode in nodeList[0])
        {
            try
            {
                string sysCom = devNode.SelectSingleNode("Connection").InnerText;

                if (devInfoList.Contains(devNode.SelectSingleNode("ID").InnerText) == false)
                {
                  DeviceConfig dConfig = new DeviceConfig(null, devNode.SelectSingleNode("ID").InnerText, 
                    devNode.SelectSingleNode("Connection").InnerText, 
                    (EVTARIX.ZPI1.SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE)Enum.Parse(typeof(EVTARIX.ZPI1.SYS_GET_DEVICE_INFO_RESPONSE.DEVICE_TYPE), 
                    devNode.SelectSingleNode("DeviceType").InnerText,
                    true), MakeComSettingsObj(devNode.SelectSingleNode("Connection").InnerText, devNode)); //DO NOT CHANGE THIS cast

                  devInfoList.Add(devNode.SelectSingleNode("ID").InnerText, dConfig);
                }
                else
                {
                    errorMsg = devNode.SelectSingleNode("ID").InnerText + " has already been assigned to " + ((DeviceConfig)devInfoList[devNode.SelectSingleNode("ID").InnerText]).Connection;
                  return (TEST_RESULT.READ_CONFIG_ERROR);
                }
            }
            catch (Exception e)
            {
              // A missing element or an unknown DeviceType ends the load.
              errorMsg = "Error reading DeviceList from Global Config file.\n" + e.Message;
              return (TEST_RESULT.READ_CONFIG_ERROR);
            }
        }

      return TEST_RESULT.PASSED;
    } // END LoadGlobalConfig


    private EVTARIX.ZPortLib.PortSettings.DataBitsValue StringToDataBits(string sDataBits)
    {
      switch(sDataBits)
      {
				case "5":
					return (EVTARIX.ZPortLib.PortSettings.DataBitsValue.DATABITS_5);

				case "6":
					return (EVTARIX.ZPortLib.PortSettings.DataBitsValue.DATABITS_6);

				case "7":
					return (EVTARIX.ZPortLib.PortSettings.DataBitsValue.DATABITS_7);

				// An unrecognised or missing value falls back to 8 data bits. The other converters
				// likewise fall back to no parity, one stop bit, no handshaking and 38400 baud.
				default:
				case "8":
					return (EVTARIX.ZPortLib.PortSettings.DataBitsValue.DATABITS_8);
      }
    } // END StringToDataBits


    private EVTARIX.ZPortLib.PortSettings.ParityValue StringToParity(string sParity)
    {
      switch(sParity.ToUpper())
      {
				case "EVEN":
					return (EVTARIX.ZPortLib.PortSettings.ParityValue.PARITY_EVEN);

				case "MARK":
					return (EVTARIX.ZPortLib.PortSettings.ParityValue.PARITY_MARK);

				default:
				case "NONE":
					return (EVTARIX.ZPortLib.PortSettings.ParityValue.PARITY_NONE);

				case "ODD":
					return (EVTARIX.ZPortLib.PortSettings.ParityValue.PARITY_ODD);

				case "SPACE":
					return (EVTARIX.ZPortLib.PortSettings.ParityValue.PARITY_SPACE);
      }
    } // END StringToParity


    private EVTARIX.ZPortLib.PortSettings.StopBitsValue StringToStopBits(string sStopBits)
    {
      switch(sStopBits)
      {
				default: 
				case "1":
					return (EVTARIX.ZPortLib.PortSettings.StopBitsValue.STOPBITS_1);

				case "2":
					return (EVTARIX.ZPortLib.PortSettings.StopBitsValue.STOPBITS_2);
      }
    } // END StringToStopBits


    private bool StringToRts(string sRts)
    {
      if (sRts.ToUpper().Equals("RTS/CTS"))
      {
        return (true);
      }
      else
      { 
        return (false);
      }
    } // END StringToRts


    private bool StringToDsr(string sDsr)
    {
      if (sDsr.ToUpper().Equals("DSR/DTR"))
      {
        return (true);
      }
      else
      {
        return (false);
      }
    } // END StringToDsr


    private int StringToBaudRate(string baudRate)
    {
      // Only these exact rates are accepted. Anything else, including an empty string, becomes
      // 38400.
      if (baudRate.Equals("115200") || baudRate.Equals("57600") || baudRate.Equals("38400") ||
        baudRate.Equals("19200")  || baudRate.Equals("14400") || baudRate.Equals("9600"))
        return (Convert.ToInt32(baudRate));
      else
        return 38400;
    } // END StringToBaudRate


    private EVTARIX.ZPortLib.PortSettings MakeComSettingsObj(string sysCom, XmlNode comSettings)
    {
      string baudRate = "", flowCtrl = "", dsr = "", dataBits = "", parity = "", stopBits = "";

      if (comSettings.SelectSingleNode("BaudRate") != null)
        baudRate = comSettings.SelectSingleNode("BaudRate").InnerText;

      if (comSettings.SelectSingleNode("FlowControl") != null)
        flowCtrl = dsr = comSettings.SelectSingleNode("FlowControl").InnerText;

      if (comSettings.SelectSingleNode("DataBits") != null)
        dataBits = comSettings.SelectSingleNode("DataBits").InnerText;

      if (comSettings.SelectSingleNode("Parity") != null)
        parity = comSettings.SelectSingleNode("Parity").InnerText;

      if (comSettings.SelectSingleNode("StopBits") != null)
        stopBits = comSettings.SelectSingleNode("StopBits").InnerText;

      return (new EVTARIX.ZPortLib.PortSettings(sysCom, true, StringToDataBits(dataBits), StringToParity(parity), 
        StringToBaudRate(baudRate), StringToStopBits(stopBits), StringToRts(flowCtrl), StringToDsr(dsr)));
    } // END MakeComSettingsObj


    private void UpdateDeviceList(string[] deviceNames)
    {
      ListDictionary tempInfoList = new ListDictionary();

      foreach (DeviceConfig dc in devInfoList.Values)
      {
        foreach (string dn in deviceNames)
        {
          if (dn.Equals(dc.ID) == true)
          {
            tempInfoList.Add(dc.ID, dc);
          }
        }
      }

      // Devices not named in the local config are dropped from the list.
      ClearInfoList();
      devInfoList = tempInfoList;
    } // END UpdateDeviceList


    private TEST_RESULT ReadLocalConfig(XmlNode localCfg)
    {
      // Marks the run as local-config driven, which makes unconnected devices fatal in
      // CheckHardware.
      localCfgLoaded = true;
			configID = localCfg.SelectSingleNode("ConfigID").InnerText;
      XmlNodeList deviceNodes = localCfg.SelectSingleNode(GLOBAL_DEVICELIST_NAME).SelectNodes("Device");
      string[] deviceNames = new string[deviceNodes.Count];

      for(int i = 0; i < deviceNodes.Count; i++)
      {
        // Every device in the local config must already exist in the global config, or the load
        // stops with no devices removed.
        if (devInfoList.Contains(deviceNodes[i].SelectSingleNode("ID").InnerText) == true)
        {
          deviceNames[i] = deviceNodes[i].SelectSingleNode("ID").InnerText;
        }
        else
        {
          errorMsg = "Specified Device not found in Global Configuration: ID - '" + deviceNodes[i].SelectSingleNode("ID").InnerText + "'";
          return (TEST_RESULT.PREREQUISITE_ERROR);
        }
      }

      UpdateDeviceList(deviceNames);

      // Get configuration variables
      XmlNodeList varNodes = localCfg.SelectNodes("VariableList/Variable");
      varList.Clear();
      
      if (varNodes.Count > 0)
      {
        foreach(XmlNode varNode in varNodes)
        {
          string varName = varNode.SelectSingleNode("Name").InnerText;
          Object varValue;
                
          // Determine if this is single number or array
          if (varNode.SelectNodes("Value").Count > 1)
          {
            XmlNodeList vals = varNode.SelectNodes("Value");
            ulong[] varVals = new ulong[vals.Count];
            for (int i = 0; i < vals.Count; i++)
            {
              varVals[i] = ReadNumber(vals[i]);
            }
            varValue = varVals;
          }
          else
          {
            varValue = ReadNumber(varNode.SelectSingleNode("Value"));
          }

          // If a variable name repeats, the later value wins.
          if (varList.Contains(varName) == true)
          {
            varList[varName] = varValue;
          }
          else
          {
            varList.Add(varName, varValue);
          }
        }
      }

      return (TEST_RESULT.PASSED);
    } // END ReadLocalConfig
    #endregion
    
		#region Callback Handlers (Traffic and Response)
      
		/// <summary>
		/// This method handles trace messages from the ZPortLib.
		/// </summary>
		/// <remarks>
		/// The reason that this handler is necessary is that we wish to have
		/// the trace displayed inside of Scripter but not the ZPortSender.  If
		/// the trace file for the ZPortLib is turned ON, this method would also
		/// be used to write the data to log files.
		/// 
		/// This method must also replace the ZPort ID with the friendly ID from
		/// the Global Config file.
		/// </remarks>
		/// <param name="zp">The ZPort raising the event.</param>
		/// <param name="transferMsgHtml">A reference to the HTML text that was created by the ZPort.</param>
		/// <param name="transferMsgTxt">A reference to the plain text that was created by the ZPort.</param>
		/// <returns>Void.</returns>	
		private void WriteTransferLog(EVTARIX.ZPortLib.ZPort zp, EVTARIX.ZPortLib.ZPort.MESSAGE_TYPE type, string transferMsgHtml, string transferMsgTxt)
		{
			foreach(DeviceConfig dc in devInfoList.Values)
			{
				// The device bound to this port; its Connection may differ from the port name in case.
				if (dc.Device == zp)
				{
					// Port names in the traffic text are replaced with the device IDs from the
					// config before logging.
					transferMsgHtml = transferMsgHtml.Replace(zp.Name, dc.ID);
					transferMsgTxt = transferMsgTxt.Replace(zp.Name, dc.ID);

					if (this.OnTransferMessage != null)
					{
						this.OnTransferMessage(transferMsgHtml, transferMsgTxt);
					}

					transferFile.WriteLine(transferMsgHtml);
					transferFile.Flush();

					break;
				}
			}
		} // END WriteTransferLog


    /// <summary>
    /// This method is called whenever the ZPort indicates an error has occurred.
    /// </summary>
    /// <param name="eArgs">Error information.</param>
    /// <returns></returns>
    private void ErrorHandler(EVTARIX.ZPortLib.ZPort zp, EVTARIX.ZPortLib.ErrorEventArgs eArgs)
    {
      // Device errors not starting with "Warning:" fail the run on the next poll, with the newest
      // message placed first.
      if (eArgs.ErrorMessage.StartsWith("Warning:") == false)
      {
        isRunTimeError = true;
        errorMsg = eArgs.ErrorMessage + "\n" + errorMsg;
      }
    } // END ErrorHandler
		

		private TEST_RESULT LoadLocalConfig(string localCfgName, string cfgID)
		{
			XmlNodeList nodeList = null;

			//Make sure file exists
			if (File.Exists(localCfgName) == false)
			{
				errorMsg = "Local Config file not found: " + localCfgName;
				return (TEST_RESULT.PREREQUISITE_ERROR);
			}

			try
			{
        nodeList = LoadXMLFile(localCfgName, LOCAL_TESTCFG_NAME);
			}
			catch (Exception e)
			{
				errorMsg = "Error reading Configuration from Local Config file.\n" + e.Message;
				return (TEST_RESULT.READ_CONFIG_ERROR);
			}

			// Determine if file contained any test config
      if (nodeList.Count > 0)
      {
        // If the user wants a specific config.
        if (cfgID != "")
        {
          foreach(XmlNode nd in nodeList)
          {
            if (nd.SelectSingleNode("ConfigID").InnerText == cfgID)
            {
              return(ReadLocalConfig(nd));
            }
          }

          // The search compares ConfigID exactly, case included.
          errorMsg = "Unabled to find local configuration with specified ID: " + cfgID;
          return (TEST_RESULT.READ_CONFIG_ERROR);
        }
        else 
        {
          //Use first configuration listed in Local.
          return(ReadLocalConfig(nodeList[0]));
        }
      }
			
			return(TEST_RESULT.PASSED);
		} // END LoadLocalConfig

		
    /// <summary>
    /// This method handles incoming messages from the ZPortLib.
    /// </summary>
    /// <remarks>
    /// Messages are then sent to the dynamically compiled script
    /// that the user is executing.
    /// </remarks>
    /// <param name="zp">The ZPort object that raised the event.</param>
    /// <param name="msg">The incoming message.</param>
    /// <returns>Void.</returns>
    private void MessageHandler(EVTARIX.ZPortLib.ZPort zp, EVTARIX.ZPortLib.MsgAvailEventArgs msg)
    {
      // Every incoming message resets the inactivity timeout.
      transTS = DateTime.Now;
     
			foreach (DeviceConfig dc in devInfoList.Values)
			{
				if (dc.Device == zp)
				{
          // Messages from ports that match no configured device are dropped.
          fScriptCore.SendToScript(dc.ID, msg);
					break;
				}
			}
      
    } // END MessageHandler
		#endregion

		#region Solicited Response Handlers
		private void SendTraceMessage(string traceMsg)
		{
			traceFile.WriteLine(traceMsg);
			traceFile.Flush();

			if (this.OnTraceMessage != null)
			{
				this.OnTraceMessage(traceMsg);
			}
		} // END SendTraceMessage


		private void SendPauseIndication()
		{
			// The host's pause flag is set here when the script calls Pause. Resume clears it.
			isPaused = true;

			if (this.OnScriptPaused != null)
			{
				this.OnScriptPaused();
			}
		} // END SendPauseIndication
		#endregion

		#region Message Sending Method
		/// <summary>
		/// This method handles outgoing messages from the running script.
		/// </summary>
		/// <remarks>
		/// This method will obtain the appropriate Zport object and
		/// pass the message to the ZPortLib.
		/// </remarks>
		/// <param name="zportID">The ZPort that the message is intended for.</param>
		/// <param name="outMsg">The message object being sent to the device.</param>
		/// <returns>Void.</returns>
		private void SendMessageToDongle(string zportID, object outMsg)
		{
			// Every outgoing message resets the inactivity timeout.
			transTS = DateTime.Now;

			if (devInfoList.Contains(zportID) == false)
			{
				// Thrown into the calling script, so an unknown ID surfaces as a script runtime
				// error.
				throw (new VsaException("'" + zportID + "' is not connected to an operational ZigBee device.  Check your settings."));
			}

			((DeviceConfig) devInfoList[zportID]).Device.SendMsg(outMsg);
		}
		#endregion
    #endregion

    #region VSA Stuff

    #region Private Helper Methods For Debugging

    #region GetSrcDetail
    internal static string GetSrcDetail(int lineNum)
		{
			foreach(FileInfo fInfo in srcFiles.Values)
			{
				// Each merged file spans lines StartsAtLine up to but not including EndsAtLine.
				// Files are searched in srcFiles order, and included files are added before the
				// files that include them, so the innermost file containing the line is matched
				// first. Example: a file starting at line 1 includes a 4-line file at its line 3,
				// so the include covers lines 3..6. An error at merged line 8 lies outside it, and
				// 4 - 1 = 3 lines are subtracted, giving local line 8 - 1 - 3 + 1 = 5.
				if (fInfo.StartsAtLine <= lineNum && fInfo.EndsAtLine > lineNum)
				{
					int includedLines = 0;

					foreach(FileInfo iInfo in fInfo.IncludeList.Values)
					{
						if (iInfo.EndsAtLine <= lineNum)
						{
							// The include statement's own line is replaced by the first line of
							// the included code, so only LineCount - 1 extra lines were added.
							includedLines = includedLines + iInfo.LineCount - 1;
						}
					}

					// The source line is looked up in this file's merged source, which starts at
					// StartsAtLine.
					return ("\nFile: " + fInfo.FileName + "\nLine: " + (lineNum - fInfo.StartsAtLine - includedLines + 1).ToString() + "\nSource: " + fInfo.GetSrcAtLine(lineNum - fInfo.StartsAtLine + 1));
				}
			}

			// Null when no loaded file spans the line. String concatenation then adds nothing to
			// the message.
			return (null);
		} // END GetSrcDetail
		#endregion GetSrcDetail

		#endregion Private Helper Methods For Debugging
    #endregion VSA Stuff
	} // END ZScript
} //EVTARIX.ZScript
