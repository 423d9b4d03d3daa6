using System;
using System.IO;

namespace GaldaRo
{
    /// <summary>
    /// Thread-safe log to the console and/or a file. Each target has its own on/off switch and
    /// lowest message level; a line is written where its type is at or above that level.
    /// </summary>
    public class Logging
    {
        /// <summary>
        /// In rising order of importance.
        /// </summary>
        public enum MsgType
        {
            Debug = 0,
            Info = 1,
            Warning = 2,
            Error = 3
        }

        #region Private Data

        private readonly object logLock = new object();
        private bool fileLogging = false;
        private MsgType fileMsgLevel = MsgType.Debug;
        private bool consoleLogging = false;
        private MsgType consoleMsgLevel = MsgType.Info;
        private StreamWriter logFile = null;

        #endregion

        #region Public Functions

        public void Write(MsgType msgType, string moduleName, string msg)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + msgType.ToString() + " " + moduleName + ": " + msg;

            lock (logLock)
            {
                if (consoleLogging && (msgType >= consoleMsgLevel))
                {
                    Console.WriteLine(line);
                }

                if (fileLogging && (logFile != null) && (msgType >= fileMsgLevel))
                {
                    logFile.WriteLine(line);
                    logFile.Flush();
                }
            }
        }

        public void SetFileLogging(bool enable)
        {
            lock (logLock)
            {
                fileLogging = enable;
            }
        }

        public void SetFileMsgLevel(MsgType msgType)
        {
            lock (logLock)
            {
                fileMsgLevel = msgType;
            }
        }

        public void SetConsoleLogging(bool enable)
        {
            lock (logLock)
            {
                consoleLogging = enable;
            }
        }

        public void SetConsoleMsgLevel(MsgType msgType)
        {
            lock (logLock)
            {
                consoleMsgLevel = msgType;
            }
        }

        /// <summary>
        /// Closes any open log file and starts the named one afresh. Returns false if it cannot be
        /// created; file logging itself is switched with SetFileLogging.
        /// </summary>
        public bool SetPathAndLogFileName(string fullPathFileName)
        {
            lock (logLock)
            {
                CloseFile();
                try
                {
                    logFile = new StreamWriter(fullPathFileName, false);
                }
                catch (Exception)
                {
                    logFile = null;
                }

                return logFile != null;
            }
        }

        public void Close()
        {
            lock (logLock)
            {
                CloseFile();
            }
        }

        #endregion

        #region Private Functions

        private void CloseFile()
        {
            if (logFile != null)
            {
                logFile.Close();
                logFile = null;
            }
        }

        #endregion
    }
}
