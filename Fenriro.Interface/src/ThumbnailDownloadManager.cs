/*
 * Loads thumbnails for folder-browser items on one shared BackgroundWorker, one item at a time.
 * LoadImageThumbnail starts the worker only when it is idle and returns false otherwise, so
 * callers must try again later. The worker picks the copy of the file to read for the active mode
 * through GetActualPath. It shows a fixed icon for delta files, scales real images into a 75 by 75
 * frame and hands the result to the item through UpdateThumbnail. Every outcome, including errors
 * and non-image files, sets thumbnailLoaded, which stops the item from being processed again.
 */
namespace Fenriro.Interface
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Collections.Generic;
    using System.IO;

    public static class ThumbnailDownloadManager
    {
        private static BackgroundWorker downloaderThread;

        private static EventHandler thumbnailDownloaded;

        public static event EventHandler ThumbnailDownloaded
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                thumbnailDownloaded += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                thumbnailDownloaded -= value;
            }
        }

        /// <summary>
        /// The worker is built once, with progress reporting and cancellation enabled and all three
        /// handlers attached.
        /// </summary>
        static ThumbnailDownloadManager()
        {
            downloaderThread = new BackgroundWorker();
            downloaderThread.WorkerReportsProgress = true;
            downloaderThread.WorkerSupportsCancellation = true;
	        downloaderThread.DoWork += downloaderThread_DoWork;
	        downloaderThread.ProgressChanged += downloaderThread_ProgressChanged;
	        downloaderThread.RunWorkerCompleted += downloaderThread_RunWorkerCompleted;
        }

        public static bool IsBusy
        {
            get
            {
                return downloaderThread.IsBusy;
            }
        }

        /// <summary>
        /// Returns true when the item was handed to the worker. An item passed while the worker is
        /// busy is not stored anywhere.
        /// </summary>
        public static bool LoadImageThumbnail(FolderBrowserItem Item)
        {
            if (! downloaderThread.IsBusy)
            {
                downloaderThread.RunWorkerAsync(Item);
                return true;
            }

            return false;
        }

        private static void downloaderThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private static void downloaderThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Chooses the file to thumbnail for the active mode, or returns "" when none applies.
        /// Current mode uses the live path if that file exists. Latest mode uses the mirror under
        /// LATEST_DIR, built from the destination root, module name and the path with colons
        /// removed, if that copy exists. For example, C:\Pics\a.jpg becomes
        /// ...\LATEST_DIR\C\Pics\a.jpg. History mode consults the history folder's metadata and
        /// delta files. Any other mode gives "".
        /// </summary>
        private static string GetActualPath(FolderBrowserItem CurrentItem)
        {
            string filePath = "";

            ActiveModeType ActiveMode = UISystemController.ActiveMode;
            switch (ActiveMode)
            {
                case ActiveModeType.Current :
                    if (File.Exists(CurrentItem.FilePath))
                    {
                        filePath = CurrentItem.FilePath;
                    }
                    break;

                case ActiveModeType.Latest:
                    string LatestPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
                    LatestPath = LatestPath + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.LATEST_DIR;
                    string LatestHistory = LatestPath + "\\" + CurrentItem.FilePath.Replace(@":", "");

                    string HistoryPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
                    HistoryPath = HistoryPath + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.HISTORY_DIR;
                    string HistoryFile = HistoryPath + "\\" + CurrentItem.FilePath.Replace(@":", "");

                    if (Fenriro.Common.WhCopyUtilities.FileExists(LatestHistory))
                    {
                        filePath = LatestHistory;
                    }
                    break;

                case ActiveModeType.History:
                    string CurrentPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
                    CurrentPath = CurrentPath + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.LATEST_DIR;
                    string CurrentHistory = CurrentPath + "\\" + CurrentItem.FilePath.Replace(@":", "");

                    HistoryPath = SystemController.SystemController.Instance.GetGlobalDestinationPath(SystemController.SystemController.Instance.GetUNCPath(), SystemController.SystemController.Instance.GetProcessID(), SystemController.SystemController.Instance.GetProcessName(), SystemController.SystemController.Instance.GetDestinationFolder());
                    HistoryPath = HistoryPath + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.HISTORY_DIR;
                    HistoryFile = HistoryPath + "\\" + CurrentItem.FilePath.Replace(@":", "");

                    // FileName is the text after the last backslash. PathInHistory is the folder
                    // of the history copy, where altdata.dat and the delta files are looked for.
                    string FileName = CurrentItem.FilePath.Substring(CurrentItem.FilePath.LastIndexOf(@"\") + 1, CurrentItem.FilePath.Length - (CurrentItem.FilePath.LastIndexOf(@"\") + 1));
                    string PathInHistory = HistoryFile.Substring(0,HistoryFile.LastIndexOf(@"\"));

                    Fenriro.Common.XMLMetaData _xMetaData = null;
                    if (Fenriro.Common.WhCopyUtilities.FileExists(Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(PathInHistory) + "altdata.dat"))
                    {
                        string _metaDataPath = Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(PathInHistory) + "altdata.dat";
                        _xMetaData = new Fenriro.Common.XMLMetaDataManager().Deserialize(_metaDataPath);
                    }
                    Fenriro.Common.XMLMetaDataFile _metaDataFile = _xMetaData.FileDictionary[FileName];

                    // Check if the file was changed at the current snapshot time
                    if (_metaDataFile.FileBackupAt(UISystemController.ActiveSnapshot.SnapshotTime))
                    {
                        //Get a list of all the instances of the file
                        List<string> DeltaFileNames = Fenriro.Common.WhCopyUtilities.Win32GetFilePattern_WithFullPattern(PathInHistory, FileName + "-*");
                        // Candidates are listed as FileName-* and sorted by ordinal,
                        // case-insensitive name. The loop takes the first one in that order whose
                        // time is at or after the active snapshot.
                        DeltaFileNames.Sort(StringComparer.OrdinalIgnoreCase);

                        // With no candidates, the copy under LATEST_DIR is used.
                        if (DeltaFileNames.Count == 0)
                        {
                            filePath = CurrentHistory;
                        }
                        else
                        {
                            string deltaFile = "";
                            foreach (string _deltaFile in DeltaFileNames)
                            {
                                //ignore the signature
                                if (!_deltaFile.EndsWith(".csdsig"))
                                {
                                    // The timestamp is the 19 characters ending four before the
                                    // end of the name. Year is read from 0-3, month 5-6, day 8-9,
                                    // hour 11-12, minute 14-15 and second 17-18; the characters
                                    // between are not checked. A name that is too short or has
                                    // non-digits there throws, and the catch in DoWork absorbs it.
                                    string timeString = _deltaFile.Substring(_deltaFile.Length - 23, 19);
                                    DateTime fileDateTime = new DateTime(int.Parse(timeString.Substring(0, 4)), int.Parse(timeString.Substring(5, 2)), int.Parse(timeString.Substring(8, 2)), int.Parse(timeString.Substring(11, 2)), int.Parse(timeString.Substring(14, 2)), int.Parse(timeString.Substring(17, 2)));

                                    // The snapshot time is cut to whole seconds before the
                                    // comparison, matching the second resolution of the parsed
                                    // name.
                                    if (
                                        new DateTime(
                                                     UISystemController.ActiveSnapshot.SnapshotTime.Year,
                                                     UISystemController.ActiveSnapshot.SnapshotTime.Month,
                                                     UISystemController.ActiveSnapshot.SnapshotTime.Day,
                                                     UISystemController.ActiveSnapshot.SnapshotTime.Hour,
                                                     UISystemController.ActiveSnapshot.SnapshotTime.Minute,
                                                     UISystemController.ActiveSnapshot.SnapshotTime.Second) 
                                                     <= fileDateTime)
                                    {
                                        deltaFile = _deltaFile;
                                        break;
                                    }
                                }
                            }

                            // When no delta is at or after the snapshot, the LATEST_DIR copy is
                            // used. When the file was not backed up at the snapshot time, filePath
                            // stays "".
                            if (deltaFile == "")
                            {
                                filePath = CurrentHistory;
                            }
                            else
                            {
                                filePath = deltaFile;
                            }
                        }
                    }
                    break;
            }
            
            
            
            return filePath;
        }

        /// <summary>
        /// Runs on the worker with the item passed to RunWorkerAsync. Only the listed image
        /// extensions, compared in upper case, are loaded; any other item is just marked done.
        /// </summary>
        private static void downloaderThread_DoWork(object sender, DoWorkEventArgs e)
        {
            FolderBrowserItem CurrentItem = (FolderBrowserItem) e.Argument;
            try
            {
                switch (CurrentItem.FileExtension.ToUpper())
                {
                    case ".JPG":
                    case ".BMP":
                    case ".PNG":
                    case ".GIF":
                    case ".TIF":
                    case ".JPEG":
                    {
                        // Items already processed are skipped, so repeated requests do no work.
                        if (!CurrentItem.thumbnailLoaded)
                        {
                            string filePath = GetActualPath(CurrentItem);

                            // delta file
                            if (filePath.EndsWith(".dlt"))
                            {
                                // A resolved .dlt path gets the fixed delta icon instead of being
                                // decoded.
                                CurrentItem.BitmapImage = Interface.Properties.Resources.DeltaIcon;
                                CurrentItem.thumbnailLoaded = true;
                                CurrentItem.UpdateThumbnail();
                            }
                            else
                            {
                                // Paths reported as too long are marked done without a thumbnail.
                                // An empty path from GetActualPath also reaches this check, and it
                                // ends marked done either here or in the catch.
                                if (!Fenriro.Common.WhCopyUtilities.IsFileNameTooLong(filePath))
                                {
                                    // The image is resized to the size GetNewSize returns for a 75
                                    // by 75 box, then placed on a transparent 75 by 75 frame. The
                                    // item gets a clone, so both intermediate images are disposed
                                    // right away.
                                    Image CurrentImage = Image.FromFile(filePath);
                                    CurrentImage = new Bitmap(CurrentImage, DrawingCommon.GetNewSize(
                                        CurrentImage.Width, CurrentImage.Height, 75, 75));

                                    Image ThumbnailImage = DrawingCommon.AddImageToFrameImage(Color.Transparent, CurrentImage, 75, 75);
                                    CurrentItem.BitmapImage = (Image) ThumbnailImage.Clone();
                                    CurrentItem.thumbnailLoaded = true;
                                    CurrentImage.Dispose();
                                    CurrentImage = null;
                                    ThumbnailImage.Dispose();
                                    ThumbnailImage = null;

                                    CurrentItem.UpdateThumbnail();
                                }
                                else
                                {
                                    CurrentItem.thumbnailLoaded = true;
                                }
                            }
                            
                            // A full collection is forced after every image-type item, whether or
                            // not a bitmap was created.
                            GC.Collect();
                        }
                        break;
                    }

                    default:
                    {
                        CurrentItem.thumbnailLoaded = true;
                        break;
                    }
                }
            }
            catch
            {
                // A failure still marks the item done, so the check on thumbnailLoaded keeps it
                // from being retried.
                CurrentItem.thumbnailLoaded = true;
            }
            return;
        }
    }
}
