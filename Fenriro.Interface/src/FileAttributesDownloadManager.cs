/*
 * Loads a FolderBrowserItem's file size, last-write time and delta flag on one background worker
 * shared by the whole process. LoadFileAttributes starts the worker only when it is idle. The
 * worker resolves where the file's bytes live for the active browsing mode: the live file, the
 * latest backup copy, or the versioned copy for the active snapshot. It then reads the file's
 * FileInfo and writes the results back onto the item, including calling UpdateAttributes, all off
 * the calling thread. The item's attributesLoaded flag is set after any attempt, whether it
 * succeeds or fails, so each item is tried once.
 */
namespace Fenriro.Interface
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Fenriro.Common;
    using Fenriro.UICommon;
    using Fenriro.SystemController;
    using Fenriro.Common.Properties;

    public static class FileAttributesDownloadManager
    {
        /// <summary>
        /// The single worker that all loads share; only one item is processed at a time.
        /// </summary>
        private static BackgroundWorker downloaderThread;
        private static EventHandler attributesDownloaded;

        /// <summary>
        /// Subscription changes are synchronized on the class.
        /// </summary>
        public static event EventHandler AttributesDownloaded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                attributesDownloaded += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                attributesDownloaded -= value;
            }
        }

        /// <summary>
        /// Wires the worker once, before first use; the progress and completion handlers are
        /// attached but empty.
        /// </summary>
        static FileAttributesDownloadManager()
        {
            downloaderThread = new BackgroundWorker();
            downloaderThread.WorkerReportsProgress = true;
            downloaderThread.WorkerSupportsCancellation = true;
            downloaderThread.DoWork += new DoWorkEventHandler(FileAttributesDownloadManager.downloaderThread_DoWork);
            downloaderThread.ProgressChanged += new ProgressChangedEventHandler(FileAttributesDownloadManager.downloaderThread_ProgressChanged);
            downloaderThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileAttributesDownloadManager.downloaderThread_RunWorkerCompleted);
        }

        /// <summary>
        /// Maps the item's original path to the file to read for UISystemController.ActiveMode,
        /// returning an empty string when no copy is found. Backup paths are built as global
        /// destination path, module name, LATEST_DIR or HISTORY_DIR, then the original path with
        /// its colon removed, so C:\docs\a.txt becomes ...\C\docs\a.txt.
        /// </summary>
        private static string GetActualPath(FolderBrowserItem CurrentItem)
        {
            string filePath = "";
            switch (UISystemController.ActiveMode)
            {
                case ActiveModeType.Current:
                    // Current mode reads the live file, but only if it still exists.
                    if (File.Exists(CurrentItem.FilePath))
                        filePath = CurrentItem.FilePath;
                    break;

                case ActiveModeType.Latest:
                    {
                        string latestDir = SystemController.Instance.GetGlobalDestinationPath(SystemController.Instance.GetUNCPath(), SystemController.Instance.GetProcessID(), SystemController.Instance.GetProcessName(), SystemController.Instance.GetDestinationFolder()) + @"\" + UISystemController.ActiveModule.ModuleName + @"\" + FileNames.Default.LATEST_DIR;
                        string path = latestDir + @"\" + CurrentItem.FilePath.Replace(@":", "");
                        if (WhCopyUtilities.FileExists(path))
                            filePath = path;
                        break;
                    }
                case ActiveModeType.History:
                    {
                        string latestDir = SystemController.Instance.GetGlobalDestinationPath(SystemController.Instance.GetUNCPath(), SystemController.Instance.GetProcessID(), SystemController.Instance.GetProcessName(), SystemController.Instance.GetDestinationFolder()) + @"\" + UISystemController.ActiveModule.ModuleName + @"\" + FileNames.Default.LATEST_DIR;
                        string latestPath = latestDir + @"\" + CurrentItem.FilePath.Replace(@":", "");
                        string historyDir = SystemController.Instance.GetGlobalDestinationPath(SystemController.Instance.GetUNCPath(), SystemController.Instance.GetProcessID(), SystemController.Instance.GetProcessName(), SystemController.Instance.GetDestinationFolder()) + @"\" + UISystemController.ActiveModule.ModuleName + @"\" + FileNames.Default.HISTORY_DIR;
                        string historyPath = historyDir + @"\" + CurrentItem.FilePath.Replace(@":", "");
                        // fileName is the part of the path after the last backslash; historyFolder
                        // is the directory holding the history copies of that file.
                        string fileName = CurrentItem.FilePath.Substring(CurrentItem.FilePath.LastIndexOf(@"\") + 1, CurrentItem.FilePath.Length - (CurrentItem.FilePath.LastIndexOf(@"\") + 1));
                        string historyFolder = historyPath.Substring(0, historyPath.LastIndexOf(@"\"));
                        XMLMetaData data = null;
                        // altdata.dat in that folder holds the metadata used to ask whether the
                        // file had a backup at the snapshot time.
                        if (WhCopyUtilities.FileExists(WhCopyUtilities.AddFinalSlashToPath(historyFolder) + "altdata.dat"))
                        {
                            string xmlFilePath = WhCopyUtilities.AddFinalSlashToPath(historyFolder) + "altdata.dat";
                            XMLMetaDataManager manager = new XMLMetaDataManager();
                            data = manager.Deserialize(xmlFilePath);
                        }
                        XMLMetaDataFile file = data.FileDictionary[fileName];
                        // When the file has no backup at the snapshot time, filePath stays empty.
                        if (file.FileBackupAt(UISystemController.ActiveSnapshot.SnapshotTime))
                        {
                            // Versioned copies named fileName followed by a dash are sorted
                            // ordinally, ignoring case, and the scan below takes the first match
                            // in that order. With no versions, the latest copy is used.
                            List<string> files = WhCopyUtilities.Win32GetFilePattern_WithFullPattern(historyFolder, fileName + "-*");
                            files.Sort(StringComparer.OrdinalIgnoreCase);
                            if (files.Count == 0)
                            {
                                filePath = latestPath;
                            }
                            else
                            {
                                string match = "";
                                foreach (string candidate in files)
                                {
                                    if (!candidate.EndsWith(".csdsig"))
                                    {
                                        // Reads a 19-character stamp that ends four characters
                                        // before the end of the name, taking the year at offset 0,
                                        // month at 5, day at 8, hour at 11, minute at 14 and
                                        // second at 17. A name not in that shape makes Substring
                                        // or int.Parse throw, which DoWork catches.
                                        string s = candidate.Substring(candidate.Length - 0x17, 0x13);
                                        DateTime matchDate = new DateTime(int.Parse(s.Substring(0, 4)), int.Parse(s.Substring(5, 2)), int.Parse(s.Substring(8, 2)), int.Parse(s.Substring(11, 2)), int.Parse(s.Substring(14, 2)), int.Parse(s.Substring(0x11, 2)));
                                        DateTime snapshotTime = UISystemController.ActiveSnapshot.SnapshotTime;
                                        // The snapshot time is rebuilt without fractions of a
                                        // second, so a copy stamped in the same second counts as a
                                        // match.
                                        DateTime snapshotSeconds = new DateTime(snapshotTime.Year, UISystemController.ActiveSnapshot.SnapshotTime.Month, UISystemController.ActiveSnapshot.SnapshotTime.Day, UISystemController.ActiveSnapshot.SnapshotTime.Hour, UISystemController.ActiveSnapshot.SnapshotTime.Minute, UISystemController.ActiveSnapshot.SnapshotTime.Second);
                                        // The first copy stamped at or after the snapshot is
                                        // taken.
                                        if (snapshotSeconds <= matchDate)
                                        {
                                            match = candidate;
                                            break;
                                        }
                                    }
                                }
                                // No copy is stamped at or after the snapshot, so the latest copy
                                // is used instead.
                                if (match == "")
                                {
                                    filePath = latestPath;
                                    break;
                                }
                                filePath = match;
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
            return filePath;
        }

        /// <summary>
        /// Runs on the worker thread; items already marked loaded are skipped.
        /// </summary>
        private static void downloaderThread_DoWork(object sender, DoWorkEventArgs e)
        {
            FolderBrowserItem argument = (FolderBrowserItem) e.Argument;
            try
            {
                if (!argument.attributesLoaded)
                {
                    string str = GetActualPath(argument);
                    // Over-long names are marked loaded without reading attributes, leaving size
                    // and date untouched.
                    if (!WhCopyUtilities.IsFileNameTooLong(str))
                    {
                        FileInfo info = new FileInfo(str);
                        argument.FileSize = info.Length;
                        argument.LastModified = new DateTime?(info.LastWriteTime);
                        argument.UpdateAttributes();
                        // A resolved path ending in .dlt marks the item as a delta.
                        if (str.EndsWith(".dlt"))
                            argument.Delta = true;
                        argument.attributesLoaded = true;
                    }
                    else
                    {
                        argument.attributesLoaded = true;
                    }
                }
            }
            catch
            {
                // Any failure, whether in path resolution or FileInfo, still marks the item loaded
                // so it is not retried.
                argument.attributesLoaded = true;
            }
        }

        private static void downloaderThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private static void downloaderThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        public static bool IsBusy
        {
            get {return  downloaderThread.IsBusy; }
        }

        /// <summary>
        /// Returns false without queuing anything when a load is already running, so the caller
        /// must retry later. Returns true once the worker has been started with Item.
        /// </summary>
        public static bool LoadFileAttributes(FolderBrowserItem Item)
        {
            bool flag;
            if (downloaderThread.IsBusy)
            {
                flag = false;
            }
            else
            {
                flag = true;
                downloaderThread.RunWorkerAsync(Item);
            }
            return flag;
        }
    }

}
