/*
 * Collects, on a BackgroundWorker, the times of a file's stored copies together with a size-based
 * change percentage for each, and hands both lists to subscribers of SnapshotsWithChangesObtained.
 * GetShapshotsWithChanges wraps the path and latest time in an argument object and starts the
 * current worker. DoWork calls GetSnapshots, which reads the history folder and the latest copy
 * under the global destination path and returns parallel lists. RunWorkerCompleted publishes only
 * results from the worker held in the static field, so replacing a busy worker, as both public
 * methods do, drops the older run's result. All state is static and shared by every caller.
 */
using System.ComponentModel;
using Fenriro.UICommon;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using Fenriro.SystemController;
using Fenriro.Common;
using Fenriro.Common.Properties;
using Fenriro.Interface;

namespace Fenriro.Interface
{
    /// <summary>
    /// ActiveSnapshotsDownloadManager collects the snapshot times of a file
    /// together with the change percentage of each snapshot in the background
    /// </summary>
    public static class ActiveSnapshotsDownloadManager
    {
        #region Members

        /// <summary>
        /// Handlers of SnapshotsWithChangesObtained; raised once for each run of the current worker
        /// that finishes with a result.
        /// </summary>
        private static OnActiveSnapshotsDownloadManagerFinished ac;
        /// <summary>
        /// The current worker. The static constructor creates the first one and the public methods
        /// may replace it; RunWorkerCompleted compares its sender against this field.
        /// </summary>
        private static BackgroundWorker downloaderThread;

        #endregion

        #region Events

        public static event OnActiveSnapshotsDownloadManagerFinished SnapshotsWithChangesObtained
        {
            // Synchronized on a static accessor locks on the type, so handlers added and removed
            // from several threads do not lose updates to the delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { ac += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { ac -= value; }
        }
        #endregion

        #region Construction & Initialization

        //Static Constructor
        static ActiveSnapshotsDownloadManager()
        {
            //Initialize Download Thread
            downloaderThread = new BackgroundWorker();
            downloaderThread.WorkerReportsProgress = true;
            downloaderThread.WorkerSupportsCancellation = true;
            // DoWork runs on a thread-pool thread, while RunWorkerCompleted is raised through the
            // synchronization context captured when the worker was started, which is the UI thread
            // when started from a form.
            downloaderThread.DoWork += new DoWorkEventHandler(downloaderThread_DoWork);
            downloaderThread.ProgressChanged += new ProgressChangedEventHandler(downloaderThread_ProgressChanged);
            downloaderThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(downloaderThread_RunWorkerCompleted);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// is Busy
        /// </summary>
        public static bool IsBusy
        {
            get
            {
                // Reports only the current worker; a replaced worker that is still running is not
                // counted.
                return downloaderThread.IsBusy;
            }
        }

        /// <summary>
        /// Get Shapshots with Changes
        /// </summary>
        public static void GetShapshotsWithChanges(string FilePath, DateTime? LatestSnapshotTime)
        {
            // Starts collecting in the background. A busy worker is not stopped but swapped for a
            // fresh one so this request starts at once; the old worker's result is ignored when it
            // arrives.
            downloaderThread.WorkerSupportsCancellation = true;
            
            // RunWorkerAsync on a busy worker throws InvalidOperationException, so a busy worker
            // is abandoned rather than reused. It still runs GetSnapshots to its end on its own
            // thread.
            if (downloaderThread.IsBusy)
            {
                downloaderThread = null;
                downloaderThread = new BackgroundWorker();
                downloaderThread.WorkerSupportsCancellation = true;
                downloaderThread.DoWork += new DoWorkEventHandler(downloaderThread_DoWork);
                downloaderThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(downloaderThread_RunWorkerCompleted);
            }

            // Each run gets its own argument object, so it reads the path and time given here even
            // if the static worker is replaced later.
            downloaderThread.RunWorkerAsync(new ActiveSnapshotsDownloadManagerArgument(FilePath, LatestSnapshotTime));
        }

        /// <summary>
        /// Cancel Get Shapshots with Changes
        /// </summary>
        public static void CancelGetShapshotsWithChanges()
        {
            downloaderThread.WorkerSupportsCancellation = true;

            // Cancelling means replacing a busy worker: the old run still finishes, and
            // RunWorkerCompleted drops its result because its sender is no longer current. An idle
            // worker is left as it is.
            if (downloaderThread.IsBusy)
            {
                downloaderThread = null;
                downloaderThread = new BackgroundWorker();
                downloaderThread.WorkerSupportsCancellation = true;
                downloaderThread.DoWork += new DoWorkEventHandler(downloaderThread_DoWork);
                downloaderThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(downloaderThread_RunWorkerCompleted);
            }
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Returns snapshot times and change percentages as parallel lists: history versions in
        /// name order, then the latest copy. Any exception is logged and null is returned.
        /// </summary>
        private static ActiveSnapshotsWithChanges GetSnapshots(string FilePath, DateTime? LatestSnapshotTime)
        {
            // Times and paths are added in pairs, and one percentage is added per path, so the
            // returned lists keep the same length and order.
            List<DateTime> remoteSnapshotTimes = new List<DateTime>();
            List<int> changePercentages = new List<int>();
            List<string> remoteSnapshotPaths = new List<string>();

            try
            {

            string latestDestPath = "";
            string historyDestPath = "";

            //Shapshots folder path
            latestDestPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
            // The latest copy sits under the module's latest folder with the original path's
            // colons removed, e.g. C:\Docs\a.txt becomes <latest folder>\C\Docs\a.txt.
            latestDestPath += "\\" + UISystemController.ActiveModule.ModuleName + "\\" + FileNames.Default.LATEST_DIR;
            string latestSnapshotFilePath = latestDestPath + "\\" + FilePath.Replace(":", "");

            //Shapshot history folder path
            historyDestPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
            historyDestPath += "\\" + UISystemController.ActiveModule.ModuleName + "\\" + FileNames.Default.HISTORY_DIR;
            string historySnapshotFilePath = historyDestPath + "\\" + FilePath.Replace(":", "");

            // fileName is the text after the last backslash, or the whole path if there is none,
            // since LastIndexOf then returns -1. filePath is the folder of the history tree that
            // holds this file's entries.
            string fileName = FilePath.Substring(FilePath.LastIndexOf("\\") + 1, FilePath.Length - (FilePath.LastIndexOf("\\") + 1));
            string filePath = historySnapshotFilePath.Substring(0, historySnapshotFilePath.LastIndexOf("\\"));

            if (WhCopyUtilities.DirectoryExists(filePath))
            {
                 // Matches entries in that folder whose names start with the file name followed by
                 // a dash. They are then sorted by name, case-insensitively.
                 List<string> remotePath = WhCopyUtilities.Win32GetFilePattern_WithFullPattern(filePath, fileName + "-*");

                 //sort the list by file name
                 remotePath.Sort(StringComparer.OrdinalIgnoreCase);   

                 foreach (string s in remotePath)
                 {
                     if (s.EndsWith(".csdsig") == false)
                     {
                         // The timestamp is the 19 characters ending four characters before the
                         // end of the name. Year, month, day, hour, minute and second are read at
                         // offsets 0, 5, 8, 11, 14 and 17, so the separators between them are not
                         // checked. A name that is too short or has a non-digit field throws, and
                         // the catch below then ends the whole run.
                         string time = s.Substring(s.Length - 23, 19);
                         DateTime snapshotTime = new DateTime(
                         Int32.Parse(time.Substring(0, 4)),
                         Int32.Parse(time.Substring(5, 2)),
                         Int32.Parse(time.Substring(8, 2)),
                         Int32.Parse(time.Substring(11, 2)),
                         Int32.Parse(time.Substring(14, 2)),
                         Int32.Parse(time.Substring(17, 2)));
                         remoteSnapshotTimes.Add(snapshotTime);

                         remoteSnapshotPaths.Add(s);
                     }
                 }
            }

            // The latest copy is appended last, with the caller's time rather than one parsed from
            // a name. It is left out when the file is missing or no time is given.
            if (WhCopyUtilities.FileExists(latestSnapshotFilePath) && LatestSnapshotTime.HasValue)
            {
                remoteSnapshotTimes.Add(LatestSnapshotTime.Value);
                remoteSnapshotPaths.Add(latestSnapshotFilePath);
            }

            //Calculate change percentage between snapshots
            {
                // Each entry is compared with the size of the last full (non-.dlt) entry before
                // it. -1 means no base size is known yet, and such an entry gets 100%.
                long previousFileSize = -1;

                foreach (string path in remoteSnapshotPaths)
                {
                    int changePercentage = 0;
                
                    long currentFileSize = 0;

                    // A missing file counts as size 0.
                    if (WhCopyUtilities.FileExists(path))
                    {
                        currentFileSize = WhCopyUtilities.Win32GetFileSize(path);
                    }

                    // When the list starts with a .dlt entry, the base is taken from the first
                    // existing non-.dlt entry anywhere in the list, which may come after it.
                    if (previousFileSize == -1 && path.EndsWith(".dlt", StringComparison.CurrentCultureIgnoreCase))
                    {
                        foreach (string o in remoteSnapshotPaths)
                        {
                            if (o.EndsWith(".dlt", StringComparison.CurrentCultureIgnoreCase) == false && WhCopyUtilities.FileExists(o))
                            {
                                previousFileSize = WhCopyUtilities.Win32GetFileSize(o);
                                break;
                            }
                        }
                    }

                    if (previousFileSize == -1)
                    {
                        changePercentage = 100;
                    }
                    else
                    {
                        long diff = 0;
                        // A .dlt entry counts its whole size as change, and a full copy counts its
                        // size difference from the base. Example: base 1000 bytes, full copy of
                        // 1050 gives diff 50, so 5%; a .dlt of 30 bytes gives 3%.
                        if (path.EndsWith(".dlt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            diff = Math.Abs(currentFileSize);
                        }
                        else
                        {
                            diff = Math.Abs(currentFileSize - previousFileSize);
                        }


                        // A zero base is treated as 1 byte to avoid dividing by zero, so any
                        // nonzero diff then reaches the 100 cap.
                        if (previousFileSize == 0)
                        {
                            previousFileSize = 1;
                        }

                        // The cast truncates, and the result is held within 1 to 100: diff 4 on
                        // base 1000 gives 0.4, then 0, then 1; diff 3000 on base 1000 gives 300,
                        // capped to 100.
                        changePercentage = (int)(((double)(diff) / (double)(previousFileSize)) * 100);
                        if (changePercentage < 1)
                        {
                            changePercentage = 1;
                        }

                        if (changePercentage > 100)
                        {
                            changePercentage = 100;
                        }
                    }

                    changePercentages.Add(changePercentage);

                    // Only full copies become the base for later entries; .dlt entries never do.
                    if (path.EndsWith(".dlt", StringComparison.CurrentCultureIgnoreCase) == false)
                    {
                        previousFileSize = currentFileSize;
                    }
                    
                }
            }
            }
            catch (Exception ex)
            {
                // Any failure, such as a malformed name or an unreadable folder, yields null.
                // RunWorkerCompleted treats null as no result, so subscribers are not called.
                UILogProvider.WriteToLog("ActiveSnapshotsDownloadManager - GetSnapshots - failed");
                UILogProvider.WriteToLog(ex.Message);
                return null;
            }

            return new ActiveSnapshotsWithChanges(remoteSnapshotTimes, changePercentages);
        }
        #endregion
        #region Private Events

        private static void downloaderThread_DoWork(object sender, DoWorkEventArgs e)
        {
            ActiveSnapshotsDownloadManagerArgument arg = (ActiveSnapshotsDownloadManagerArgument)e.Argument;           
            // The result travels to RunWorkerCompleted through e.Result.
            e.Result = GetSnapshots(arg.FilePath, arg.LatestSnapshotTime);
        }

        private static void downloaderThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {           
        }

        private static void downloaderThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only the current worker's result is published.
            if (!object.ReferenceEquals(sender, downloaderThread))
            {
                return;
            }
            try
            {
                // Reading e.Result rethrows an exception raised in DoWork, which the catch below
                // logs. Subscribers run on the thread that raises RunWorkerCompleted.
                if (e.Result != null && e.Result is ActiveSnapshotsWithChanges && ac != null)
                {
                    ActiveSnapshotsWithChanges awc = (ActiveSnapshotsWithChanges)e.Result;
                    ac(awc.SnapshotTimes, awc.ChangePercentages);
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("ActiveSnapshotsDownloadManager - Cannot handle WorkerCompleted Event");
                UILogProvider.WriteToLog(ex.Message);
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds the parallel lists passed to subscribers: ChangePercentages[i] belongs to
    /// SnapshotTimes[i]. The constructor stores the lists as given, without copying them.
    /// </summary>
    public class ActiveSnapshotsWithChanges
    {
        #region Members

        private List<DateTime> snapshotTimes;
        private List<int> changePercentages;
        #endregion

        #region Properties
        public List<DateTime> SnapshotTimes 
        {
            get { return snapshotTimes; }
            set { snapshotTimes = value; }
        }

        public List<int> ChangePercentages
        {
            get { return changePercentages; }
            set { changePercentages = value; }
        }
        #endregion

        #region Construction
        /// <summary>
        /// ActiveSnapshotsWithChanges
        /// </summary>
        public ActiveSnapshotsWithChanges(List<DateTime> SnapshotTimes, List<int> ChangePercentages)
        {
            snapshotTimes = SnapshotTimes;
            changePercentages = ChangePercentages;
        }
        #endregion
    }

    /// <summary>
    /// Carries the file path and the latest copy's time from GetShapshotsWithChanges to the worker
    /// thread as the RunWorkerAsync argument.
    /// </summary>
    public class ActiveSnapshotsDownloadManagerArgument
    {
        private string filePath = "";
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        private DateTime? latestSnapshotTime = null;
        public DateTime? LatestSnapshotTime
        {
            get { return latestSnapshotTime; }
            set { latestSnapshotTime = value; }
        }

        public ActiveSnapshotsDownloadManagerArgument(string FilePath, DateTime? LatestSnapshotTime)
        {
            this.FilePath = FilePath;
            this.LatestSnapshotTime = LatestSnapshotTime;
        }
    }
}
