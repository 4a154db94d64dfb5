using System;
using System.IO;
using Fenriro.Common;
using Fenriro.Common.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// The log of the windows (browser, manager, previews), kept in the master folder under
    /// FileNames.UILOG_FILE. The file is opened afresh on the first line written after a start or
    /// a CloseLog; the previous run's log is kept as ".old".
    /// </summary>
    public static class UILogProvider
    {
        private static WhLogFile uiLogFile = null;
        private static object logFileLock = new object();

        /// <summary>
        /// Writes one time-stamped line. A log that cannot be opened drops its lines.
        /// </summary>
        public static void WriteToLog(string Text)
        {
            lock (logFileLock)
            {
                if (uiLogFile == null)
                {
                    uiLogFile = new WhLogFile();
                    uiLogFile.FileName = XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.UILOG_FILE;
                    try
                    {
                        if (File.Exists(uiLogFile.FileName))
                        {
                            WhCopyUtilities.FileSafeMove(uiLogFile.FileName, uiLogFile.FileName + ".old");
                        }
                    }
                    catch
                    {
                    }
                    uiLogFile.FileOpen(true, FileAccess.Write, FileShare.Read);
                }
                uiLogFile.FileWrite(DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + ": " + Text + "\r\n", true);
            }
        }

        /// <summary>
        /// Closes the log file when the manager exits.
        /// </summary>
        public static void CloseLog()
        {
            lock (logFileLock)
            {
                if (uiLogFile != null)
                {
                    uiLogFile.FileClose();
                    uiLogFile = null;
                }
            }
        }
    }
}
