/*
 * Wraps one FileStream with open, read, write, close and delete operations, each done under a
 * single static Mutex shared by every instance, so calls from any thread on any FileMgr run one at
 * a time. Open must succeed before Read or Write can do useful work: it closes any stream already
 * held, opens a new one in the mode set through SetFileMode, and stores the path that Delete later
 * removes. Failures return false and, unless turned off through SetUseMsgBox, are shown to the
 * user through MsgBox against SharedObjects.mainWin. A failed Write also closes the stream, so a
 * fresh Open is needed afterward.
 */
using System;
using System.IO;
using System.Threading;

namespace GaldaRo
{
    public class FileMgr
    {
        private const string moduleName = "FileMgr";
        /// <summary>
        /// Null whenever no file is open; CheckFileOpen tests only this field.
        /// </summary>
        private FileStream fileStream;
        private readonly MsgBox msgBox = new MsgBox();
        private bool useMsgBox = true;
        private FileMode fileMode = FileMode.Open;
        /// <summary>
        /// Set only by a successful Open and cleared only by a successful Delete.
        /// </summary>
        private string filePathName = string.Empty;
        /// <summary>
        /// Static, so two FileMgr objects working on different files still wait for each other. A
        /// Mutex may be taken again by the thread that owns it, which lets Write, Open and Delete
        /// call Close while already holding it.
        /// </summary>
        private static Mutex fileMutex = new Mutex();

        public FileMgr()
        { 
        }

        /// <summary>
        /// Always returns true; the flag is read only when an operation fails.
        /// </summary>
        public bool SetUseMsgBox(bool useMessageBox)
        { 
            bool success = true;

            fileMutex.WaitOne();
            useMsgBox = useMessageBox;
            fileMutex.ReleaseMutex();
            return success;
        }

        /// <summary>
        /// Takes effect at the next Open, not on a stream already open. With the default Open mode,
        /// Open fails when the file does not exist.
        /// </summary>
        public bool SetFileMode(FileMode newFileMode)
        {
            bool success = true;

            fileMutex.WaitOne();
            fileMode = newFileMode;
            fileMutex.ReleaseMutex();
            return success;
        }

        public string GetFilePathName()
        {
            string pathName = string.Empty;

            fileMutex.WaitOne();
            pathName = filePathName;
            fileMutex.ReleaseMutex();
            return pathName;
        }

        public bool CheckFileOpen()
        {
            bool success = true;

            fileMutex.WaitOne();
            if (fileStream == null)
                success = false;
            fileMutex.ReleaseMutex();
            return success;
        }
        
        /// <summary>
        /// The ref array is replaced, not filled: offset 4 and length 10 give a new 14-byte array
        /// with data at indices 4 to 13 and zeros in 0 to 3. A short read, such as at end of file,
        /// returns false but leaves the bytes that did arrive. With no file open, the null stream
        /// throws, and the error is reported and returns false.
        /// </summary>
        public bool Read(ref byte[] readBytes, int offset, int length)
        {
            bool success = true;

            fileMutex.WaitOne();
            try
            {
                readBytes = new byte[offset + length];
                int numBytesRead = fileStream.Read(readBytes, offset, length);
                if (numBytesRead != length)
                    success = false;
            }
            catch (Exception e)
            {
                if (useMsgBox)
                {
                    string errMsg = "Cannot Read From File" + Environment.NewLine
                                  + "Filename = " + filePathName + Environment.NewLine
                                  + e.Message + Environment.NewLine;
                    // Read failures are shown as a warning; the other operations report errors.
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Warning, errMsg, moduleName);
                }
                success = false;
            }
            fileMutex.ReleaseMutex();
            return success;
        }

        public bool Write(byte[] writeBytes)
        {
            bool success = true;

            fileMutex.WaitOne();
            try
            {
                fileStream.Write(writeBytes, 0, writeBytes.Length);
            }
            catch (Exception e)
            {
                if (useMsgBox)
                {
                    string errMsg = "Cannot Write To File" + Environment.NewLine
                                  + "Filename = " + filePathName + Environment.NewLine
                                  + e.Message + Environment.NewLine;
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);
                }
                success = false;
                // The stream is dropped after a failed write, so later Read and Write calls fail
                // until Open is called again.
                Close();
            }
            fileMutex.ReleaseMutex();
            return success;
        }

        public bool Open(string newFilePathName)
        {
            bool success = true;

            fileMutex.WaitOne();
            if ((newFilePathName == null) || (newFilePathName == string.Empty))
            {
                success = false;
            }
            else
            {
                if (fileStream != null)
                    Close();
                try
                {
                    // This constructor opens for reading and writing, except in Append mode, which
                    // gives a write-only stream that Read cannot use.
                    fileStream = new FileStream(newFilePathName, fileMode);
                }
                catch (Exception e)
                {
                    if (useMsgBox)
                    {
                        string errMsg = "Cannot Open File" + Environment.NewLine
                                      + "Filename = " + newFilePathName + Environment.NewLine
                                      + e.Message + Environment.NewLine;
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);
                    }
                    success = false;
                    // The stream was already cleared above and the constructor did not set it, so
                    // this only leaves the field null.
                    Close();
                }
            }
            // After a failure, the old path stays stored even though its stream has been closed.
            if (success)
                filePathName = newFilePathName;
            fileMutex.ReleaseMutex();
            return success;
        }

        /// <summary>
        /// Flushes buffered writes before closing. With nothing open, it only clears the field.
        /// A flush that fails (a full disk) still closes the file, and returns false.
        /// </summary>
        public bool Close()
        {
            // Taken again when the caller already holds it; each WaitOne is matched by its own
            // ReleaseMutex.
            fileMutex.WaitOne();
            bool success = true;
            if (fileStream != null)
            {
                try
                {
                    try
                    {
                        fileStream.Flush();
                    }
                    finally
                    {
                        fileStream.Close();
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
            }
            // Cleared even when Close threw, so the object never keeps a half-closed stream.
            fileStream = null;
            fileMutex.ReleaseMutex();
            return success;
        }

        public bool Delete()
        {
            bool success = true;

            fileMutex.WaitOne();
            // Needs only the path stored by an earlier successful Open, not an open stream.
            if ((filePathName == null) || (filePathName == string.Empty))
            {
                success = false;
            }
            else
            {
                // Releases this object's handle before deleting, so the handle does not stand in
                // the way of the delete.
                if (fileStream != null)
                    Close();
                try
                {
                    File.Delete(filePathName);
                }
                catch (Exception e)
                {
                    if (useMsgBox)
                    {
                        string errMsg = "Cannot Delete File" + Environment.NewLine
                                      + "Filename = " + filePathName + Environment.NewLine
                                      + e.Message + Environment.NewLine;
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, errMsg, moduleName);
                    }
                    success = false;
                    Close();
                }
            }
            if (success)
                filePathName = string.Empty;

            fileMutex.ReleaseMutex();
            return success;
        }
    }
}
