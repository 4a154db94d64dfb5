/*
 * Drives a folder view that lists either the live contents of a source folder or what a backup
 * holds for it at the active snapshot, and fills the shared list view owned by UISystemController.
 * LoadDirectoryEx rebuilds a sorted set of FolderBrowserItem entries from the disk, the Latest
 * backup copy or the altdata.dat metadata, then mirrors them into that list view. Draw queues
 * entries that still lack thumbnails or attributes. A 50 ms timer hands them one at a time to
 * static download managers, whose completion events set the redraw flag. Navigation uses a
 * visited-path history, a parent-folder step bounded by the module include path, and next/previous
 * stepping over the sorted entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Fenriro.Common;
using Fenriro.UICommon;
using Fenriro.Interface.Controls;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace Fenriro.Interface
{
    /// <summary>
    /// Carries the full path of the file the user chose when ItemClick raises FileSelected.
    /// </summary>
    public class FileSelectedEventArgs
    {
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        private string filePath = "";

        public FileSelectedEventArgs(string FilePath) {
            filePath = FilePath;
        }
    }

    /// <summary>
    /// Keeps its frame geometry in left, top, width and height, which SetPosition sets; SetPosition
    /// also calls SetLayout, which creates the location button that Draw positions, so SetPosition
    /// has to run before Draw.
    /// </summary>
    public class FolderBrowser
    {
        /// <summary>
        /// Gets a <see cref="Rectangle"/> indicating the area available for controls in this widget.
        /// This is useful when deciding if you need to hide additional controls or not.
        /// </summary>
        public Rectangle Border
        {
            get { return new Rectangle(left, top, width, height); }
        }

        /// <summary>
        /// Extends Border 100 pixels downward to cover the location button and reflection that Draw
        /// paints below the frame; the button sits 20 pixels under the bottom edge and is 24 high,
        /// so it fits inside that band.
        /// </summary>
        public Rectangle DrawAreaRequired
        {
            get { return new Rectangle(left, top, width, height + 100); }
        }

        /// <summary>
        /// Reports the flag that a directory load or a finished thumbnail or attribute download
        /// sets; Draw clears it again.
        /// </summary>
        public bool DrawRequired
        {
            get
            {
                if (drawRequired) { return true; }
                return false;
            }
        }

        #region "Event: FolderViewChanged"
        public event EventHandler FolderViewChanged;
        #endregion "Event: FolderViewChanged"

        #region "Event: BackToModuleManager"
        /// <summary>
        /// Raised by the home and close buttons, and by Up when the parent folder lies outside the
        /// module include path or cannot be worked out.
        /// </summary>
        public event EventHandler BackToModuleManager;
        #endregion "Event: BackToModuleManager"

        #region "Event: FileSelected"
        /// <summary>
        /// Raised by ItemClick with the clicked file's path.
        /// </summary>
        public event FileSelectedEventHandler FileSelected;
        #endregion "Event: FileSelected"

        private bool drawRequired = false;
        /// <summary>
        /// Frame geometry in parent-control pixels, computed by SetPosition; all zero until it
        /// runs.
        /// </summary>
        private int width;
        private int height;
        private int left;
        private int top;

        private Font font = new Font("Microsoft Sans Serif", 9);
        private Font fontHeader = new Font("Microsoft Sans Serif", 8);

        /// <summary>
        /// Holds the control passed to SetPosition; Draw reads its width for the reflection bitmap
        /// and the black band under it.
        /// </summary>
        private Control parentControl = new Control();

        private Fenriro.Interface.Controls.Button btnBorder;
        private Fenriro.Interface.Controls.Button btnLocation;
        private Fenriro.Interface.Controls.Button btnName;

        /// <summary>
        /// Paths the user has visited, oldest first; LoadDirectoryEx appends a path only if it is
        /// not already present, and Back removes entries from the end.
        /// </summary>
        private List<string> history = new List<string>();
        private List<string> up = new List<string>();

        /// <summary>
        /// Items waiting for a thumbnail; Draw fills it in large-icon view and each timer tick
        /// takes at most one item, and a failed load sends the item to the back.
        /// </summary>
        private Queue<FolderBrowserItem> itemsPendingIcon = new Queue<FolderBrowserItem>();

        /// <summary>
        /// Works like the thumbnail queue but for file attributes, and Draw fills it in details
        /// view.
        /// </summary>
        private Queue<FolderBrowserItem> itemsPendingAttributes = new Queue<FolderBrowserItem>();

        /// <summary>
        /// Entries of the shown folder, kept in ordinal, case-insensitive key order; folder keys
        /// carry a prefix so folders group together, and the next/previous file methods step
        /// through this order by index.
        /// </summary>
        private SortedList<string, FolderBrowserItem> folderItems = new SortedList<string, FolderBrowserItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Ticks every 50 ms from construction on and drives the two loaders.
        /// </summary>
        private Timer loaderTimer = new Timer();
        /// <summary>
        /// Set when the live folder, its Latest copy or its history metadata cannot be found for
        /// the requested path.
        /// </summary>
        private bool noBackupAvailable = false;
        private Image infoImage = global::Fenriro.Interface.Properties.Resources.NoBackupFolder;

        /// <summary>
        /// Snapshot that was active when the current listing was built, captured at the start of
        /// LoadDirectoryEx.
        /// </summary>
        private XMLResults lastSnapshot;
        public XMLResults LastSnapshot
        {
            get { return lastSnapshot; }
            set { lastSnapshot = value; }
        }
        #region "Constructor"
        /// <summary>
        /// Subscribes to static events of the two download managers and of the shared folder
        /// browser control, so UISystemController.FolderBrowserControl must already exist; the
        /// loader timer starts at once, and its ticks do nothing while both queues are empty.
        /// </summary>
        public FolderBrowser() {

            ThumbnailDownloadManager.ThumbnailDownloaded += new EventHandler(ThumbnailDownloadManager_ThumbnailDownloaded);
            FileAttributesDownloadManager.AttributesDownloaded += new EventHandler(FileAttributesDownloadManager_AttributesDownloaded);

            loaderTimer.Interval = 50;
            loaderTimer.Enabled = true;
            loaderTimer.Tick += new EventHandler(thumbnailLoaderTimer_Tick);
            UISystemController.FolderBrowserControl.ItemDoubleClick += new ListViewEventHandler(FolderBrowserControl_ItemDoubleClick);
            UISystemController.FolderBrowserControl.CloseButtonClick += new EventHandler(FolderBrowserControl_CloseButtonClick);
            UISystemController.FolderBrowserControl.ItemRestoreClick += new ListViewEventHandler(FolderBrowserControl_ItemRestoreClick);
            UISystemController.FolderBrowserControl.ItemPreviewClick += new ListViewEventHandler(FolderBrowserControl_ItemPreviewClick);
            UISystemController.FolderBrowserControl.HomeButtonClick += new EventHandler(FolderBrowserControl_HomeButtonClick);
        }

        /// <summary>
        /// Home and close both hand control back to the module manager through the same event.
        /// </summary>
        void FolderBrowserControl_HomeButtonClick(object sender, EventArgs e)
        {
            if (BackToModuleManager != null) { BackToModuleManager(this, new EventArgs()); }
        }

        void FolderBrowserControl_CloseButtonClick(object sender, EventArgs e)
        {
            if (BackToModuleManager != null) { BackToModuleManager(this, new EventArgs()); }
        }

        /// <summary>
        /// Preview behaves like a double-click: folders open and files raise FileSelected.
        /// </summary>
        void FolderBrowserControl_ItemPreviewClick(object Sender, System.Windows.Forms.ListViewItem Item)
        {
            if (Item.Tag != null && Item.Tag is FolderBrowserItem)
            {
                ItemClick((FolderBrowserItem)Item.Tag);
            }
        }

        /// <summary>
        /// Restore is left to the item itself; rows whose Tag is not a FolderBrowserItem are
        /// ignored.
        /// </summary>
        void FolderBrowserControl_ItemRestoreClick(object Sender, System.Windows.Forms.ListViewItem Item)
        {
            if (Item.Tag != null && Item.Tag is FolderBrowserItem)
            {
                ((Fenriro.Interface.FolderBrowserItem)Item.Tag).Restore();
            }
        }

        #endregion "Constructor"

        #region "Methods"
        /// <summary>
        /// Needs SetPosition to have run, since the geometry and btnLocation come from it; the
        /// redraw flag is cleared first, so a download that finishes during painting sets it again.
        /// </summary>
        public void Draw(Graphics Graphics)
        {
            drawRequired = false;

            // Only the queue for the current view is filled: thumbnails for large icons,
            // attributes for the details columns; the Contains check keeps repeated draws from
            // queuing an item twice.
            if (UISystemController.FolderBrowserControl.ListView.View == System.Windows.Forms.View.LargeIcon)
            {
                foreach (FolderBrowserItem i in folderItems.Values)
                {
                    if (i.thumbnailLoaded == false && !itemsPendingIcon.Contains(i))
                    {
                        itemsPendingIcon.Enqueue(i);
                    }
                }
            }
            else if (UISystemController.FolderBrowserControl.ListView.View == System.Windows.Forms.View.Details)
            {
                foreach (FolderBrowserItem i in folderItems.Values)
                {
                    if (i.attributesLoaded == false && !itemsPendingAttributes.Contains(i))
                    {
                        itemsPendingAttributes.Enqueue(i);
                    }
                }
            }

            // The reflection comes from an off-screen bitmap as wide as the parent and 150 high,
            // filled across the frame's inner width, then drawn below the frame starting at top +
            // height.
            Bitmap reflection = new Bitmap(this.parentControl.Width, 150);
            Graphics reflectG = Graphics.FromImage(reflection);
            reflectG.FillRectangle(Brushes.GhostWhite, left + 1, 0, width - 2, DrawingCommon.GetReflectionHeight(150, height)); // leaving a 1px border either side
            DrawingCommon.DrawReflection(Graphics, reflection, Color.Black, 125, 0, top + height);
            reflection.Dispose();
            reflection = null;
            reflectG.Dispose();
            reflectG = null;
            GC.Collect();

            Graphics.FillRectangle(Brushes.Black, new Rectangle(0, top + height + DrawingCommon.GetReflectionHeight(150, 125), this.parentControl.Width, top + height + DrawingCommon.GetReflectionHeight(150, 125)));

            if (btnLocation != null)
            {
                // The label is the active source path shortened to fit the frame width; the button
                // is then sized to the measured text plus 20 and centred on the frame. With left
                // 175 and width 850 the centre is 600, so a label measuring 200 gives a 220-wide
                // button whose left edge is 490.
                btnLocation.Label = DrawingCommon.ReverseTruncateStringToFit(Graphics, UISystemController.ActiveSourcePath, width, btnLocation.Height, font);
                btnLocation.TextAlignment = TextAlignment.Center;
                btnLocation.SetWidth((int)Graphics.MeasureString(btnLocation.Label, font).Width + 20);
                btnLocation.SetLeft(left + (width / 2) - (btnLocation.Width / 2));
                btnLocation.SetTop(top + height + 20);
                btnLocation.Draw(Graphics);
            }
        }

        public bool HitTest(Point P, out FolderBrowserItem Item, bool Click, bool DoubleClick, out bool ShowHandCursor)
        {
            bool isHitTest = false;
            ShowHandCursor = false;

            Item = null;

            return isHitTest;
        }

        /// <summary>
        /// Centres a frame 350 pixels narrower and 200 shorter than the parent, starting 100 from
        /// the top, and moves the shared folder browser control onto it. For a 1200 by 800 parent:
        /// width 850, height 600, left 600 - 425 = 175.
        /// </summary>
        public void SetPosition(Control ParentControl)
        {
            parentControl = ParentControl;
            width = ParentControl.Width - 350;
            top = 100;
            height = ParentControl.Height - top - 100;
            left = (ParentControl.Width / 2) - (width / 2);

            UISystemController.FolderBrowserControl.Top = top;
            UISystemController.FolderBrowserControl.Left = left;
            UISystemController.FolderBrowserControl.Height = height;
            UISystemController.FolderBrowserControl.Width = width;
            SetLayout();
        }

        /// <summary>
        /// Rebuilds all three buttons from the current geometry on each call; the location button
        /// starts fully transparent, and Draw later replaces its label, width and position.
        /// </summary>
        public void SetLayout()
        {
            //Create the border 
            btnBorder = new Controls.Button(left, top, width, height, "", 255, 1, Color.GhostWhite, Color.Gray, Color.LemonChiffon, fontHeader, TextAlignment.Center);
            btnLocation = new Controls.Button(left - 10 + 140  , top - 9 , width - 160, 24, "", 125, 5, Color.Black, Color.Black, Color.White, font, TextAlignment.Center);

            btnBorder.Alpha = 255;
            btnLocation.Alpha = 0;

            btnName = new Controls.Button(0, 0, 0, 16, "", 0, 5, Color.Gainsboro, Color.Gainsboro, Color.DimGray, fontHeader, TextAlignment.Left);
            btnName.Alpha = 0;
        }

        /// <summary>
        /// A double-click opens folders or selects files through ItemClick.
        /// </summary>
        void FolderBrowserControl_ItemDoubleClick(object Sender, System.Windows.Forms.ListViewItem Item)
        {
            if (Item.Tag != null && Item.Tag is FolderBrowserItem)
            {
                ItemClick((FolderBrowserItem)Item.Tag);
            }
        }

        /// <summary>
        /// Only the Folder and File types react; Folder_Ghost and File_Ghost entries fall through
        /// both branches, so clicking them does nothing here.
        /// </summary>
        public void ItemClick(FolderBrowserItem Item)
        {
            if (Item.FileType == FileType.Folder)
            {
                if (UISystemController.MainToolTip != null)
                {
                    // Tooltips from the old listing are removed before the view changes.
                    UISystemController.MainToolTip.RemoveAll();
                }
                // Opening a folder records it in history, so Back can later return to it.
                LoadDirectory(Item.FilePath, true, false);
            }
            else if (Item.FileType == FileType.File)
            {
                if (UISystemController.MainToolTip != null)
                {
                    UISystemController.MainToolTip.RemoveAll();
                }

                this.itemsPendingIcon.Clear(); // we no longer need to download thumbnails

                // raise the file selected list so that the previewer panel is selected 
                if(this.FileSelected != null) {
                    this.FileSelected(this, new FileSelectedEventArgs(Item.FilePath));
                }
            }
        }

        #endregion "Methods"

        #region "Thumbnail loading"
        /// <summary>
        /// Each tick starts at most one thumbnail load and one attribute load.
        /// </summary>
        private void thumbnailLoaderTimer_Tick(object sender, EventArgs e)
        {
            LoadNextThumbnail();
            LoadNextAttributes();
        }

        /// <summary>
        /// Waits while the manager is busy; a load that returns false puts the item at the back of
        /// the queue, so it is retried after the others. Exceptions are swallowed so a bad item
        /// cannot stop the timer.
        /// </summary>
        private void LoadNextThumbnail()
        {
            try
            {
                if (this.itemsPendingIcon.Count > 0 && !ThumbnailDownloadManager.IsBusy)
                {
                    FolderBrowserItem item = this.itemsPendingIcon.Dequeue();
                    if (!ThumbnailDownloadManager.LoadImageThumbnail(item))
                    {
                        Console.WriteLine("Thumbnail Skipped: " + item.FilePath);
                        this.itemsPendingIcon.Enqueue(item);
                    }
                }
            }
            catch { }

        }
        /// <summary>
        /// Completion only sets the flag that DrawRequired reports; no painting happens here.
        /// </summary>
        void ThumbnailDownloadManager_ThumbnailDownloaded(object sender, EventArgs e)
        {
            drawRequired = true;
        }

        /// <summary>
        /// Works like LoadNextThumbnail for attributes, without the log line for a skipped item.
        /// </summary>
        private void LoadNextAttributes()
        {
            try
            {
                if (this.itemsPendingAttributes.Count > 0 && !FileAttributesDownloadManager.IsBusy)
                {
                    FolderBrowserItem item = this.itemsPendingAttributes.Dequeue();
                    if (!FileAttributesDownloadManager.LoadFileAttributes(item))
                    {
                        this.itemsPendingAttributes.Enqueue(item);
                    }
                }
            }
            catch { }

        }
        void FileAttributesDownloadManager_AttributesDownloaded(object sender, EventArgs e)
        {
            drawRequired = true;
        }
        #endregion "Thumbnail loading"

        /// <summary>
        /// Clears the shared active source path held by UISystemController and leaves the current
        /// listing untouched.
        /// </summary>
        public void ResetFolderPath()
        {
            UISystemController.ActiveSourcePath = "";
        }
        private void TriggerViewChangedEvent()
        {
            if (FolderViewChanged != null)
            {
                FolderViewChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Sets the shared active source path first, because LoadDirectoryEx and every mode branch
        /// read the path from UISystemController rather than from a parameter.
        /// </summary>
        public void LoadDirectory(string url, bool RememberHistory, bool ResetHistory)
        {
            UISystemController.ActiveSourcePath = url;
            LoadDirectoryEx(RememberHistory, ResetHistory);
        }

        /// <summary>
        /// Reloads whatever path UISystemController already holds, under its current mode and
        /// snapshot.
        /// </summary>
        public void LoadDirectory( bool RememberHistory, bool ResetHistory)
        {
            LoadDirectoryEx(RememberHistory, ResetHistory);
        }



        /// <summary>
        /// Rebuilds the listing from scratch: it tears down the old entries, picks a source by
        /// UISystemController.ActiveMode, then mirrors the sorted entries into the list view and
        /// refreshes the snapshot slider. ResetHistory empties history before RememberHistory
        /// appends the path, so passing both starts the history at this path.
        /// </summary>
        public void LoadDirectoryEx(bool RememberHistory, bool ResetHistory)
        {
            UISystemController.FolderBrowserControl.ListView.Items.Clear();
            UISystemController.FolderBrowserControl.ResetImages();

            this.lastSnapshot = UISystemController.ActiveSnapshot;

            noBackupAvailable = false;

            // Both pending queues are cleared, because the loop below disposes the items they
            // may still hold.
            itemsPendingIcon.Clear();
            itemsPendingAttributes.Clear();

            // The thumbnail memory counter restarts at zero, and the old items are disposed before
            // the dictionary is cleared.
            UISystemController.ThumbnailMemorySize = 0;
            foreach (FolderBrowserItem i in folderItems.Values)
            {
                if (i != null) { i.Dispose(); }
            }
            folderItems.Clear();
            

            if (ResetHistory) { history.Clear(); }

            // A path is not appended twice, so revisiting a path already in history leaves the
            // list unchanged.
            if (RememberHistory)
            {
                if (!history.Contains(UISystemController.ActiveSourcePath)) { history.Add(UISystemController.ActiveSourcePath); }
            }

            try
            {
                switch (UISystemController.ActiveMode)
                {
                    // Current mode lists the live source folder: subfolders first, then every file
                    // matching "*".
                    case ActiveModeType.Current:
                        //All folders
                        if (Directory.Exists(UISystemController.ActiveSourcePath))
                        {
                            try
                            {
                                List<string> directoryList = WhCopyUtilities.Win32GetDirectories(UISystemController.ActiveSourcePath);
                                // Names are sorted case-insensitively before they are added, the
                                // same order the dictionary keeps.
                                directoryList.Sort(StringComparer.OrdinalIgnoreCase);
                                foreach (string d in directoryList)
                                {
                                    DirectoryInfo thisFolder = new DirectoryInfo(d);
                                    if ((thisFolder.Attributes & FileAttributes.ReparsePoint) == 0 || (thisFolder.Attributes & FileAttributes.Hidden) == 0 || (thisFolder.Attributes & FileAttributes.System) == 0)
                                    {
                                        FolderBrowserItem item = new FolderBrowserItem(this);
                                        item.FilePath = d;
                                        item.FileName = thisFolder.Name;
                                        item.FileType = FileType.Folder;
                                        // The prefix keeps a folder key apart from a file with the
                                        // same name, and places folders ahead of file names that
                                        // start with a letter or digit, because '.' sorts below
                                        // those characters.
                                        folderItems.Add(@"..00000000" + thisFolder.Name, item);
                                    }
                                }

                                //All files                    
                                List<string> fileList = WhCopyUtilities.Win32GetFilePattern(UISystemController.ActiveSourcePath, "*");
                                fileList.Sort(StringComparer.OrdinalIgnoreCase);
                                foreach (string f in fileList)
                                {
                                    FileInfo thisFile = new FileInfo(f);
                                    FolderBrowserItem item = new FolderBrowserItem(this);
                                    item.FilePath = f;
                                    item.FileName = thisFile.Name;
                                    item.FileExtension = thisFile.Extension.ToUpper();
                                    item.FileType = FileType.File;
                                    // Files are keyed by bare name, which is the key the
                                    // next/previous file methods look up.
                                    folderItems.Add(thisFile.Name, item);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while reading the live folder, not only access
                                // denial, ends the load here, after the list view has been cleared
                                // and before anything is added to it.
                                UILogProvider.WriteToLog("FolderBrowser - Cannot load directory (UnauthorizedAccessException).");
                                UILogProvider.WriteToLog(ex.Message);
                                MessageBox.Show("Please ensure that you have access to this folder.", ProductBrandManager.ProductName + " is unable to open this folder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        }
                        else { noBackupAvailable = true; }
                        break;
                    // Latest mode lists the newest backup copy of the source folder. The copy
                    // lives under the destination root, the module name and the latest directory
                    // name, followed by the source path with colons removed, so C:\Docs maps to a
                    // trailing C\Docs; metadata for the same folder sits under the history
                    // directory name instead.
                    case ActiveModeType.Latest:
                        {
                            // The destination root comes from the system controller's UNC path,
                            // process ID, process name and destination folder.
                            string sLatestDir = Fenriro.SystemController.SystemController.Instance.GetGlobalDestinationPath(Fenriro.SystemController.SystemController.Instance.GetUNCPath(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessID(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessName(),
                                Fenriro.SystemController.SystemController.Instance.GetDestinationFolder());

                            sLatestDir = sLatestDir + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.LATEST_DIR;

                            string backupLatestFolderDir = sLatestDir + "\\" + UISystemController.ActiveSourcePath.Replace(":", "");

                            // v1.5: Copy aware historical folder
                            string backupHistoryFolderRoot = Fenriro.SystemController.SystemController.Instance.GetGlobalDestinationPath(Fenriro.SystemController.SystemController.Instance.GetUNCPath(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessID(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessName(),
                                Fenriro.SystemController.SystemController.Instance.GetDestinationFolder());

                            backupHistoryFolderRoot = backupHistoryFolderRoot + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.HISTORY_DIR;
                            string backupHistoryFolderDir =  backupHistoryFolderRoot + "\\" + UISystemController.ActiveSourcePath.Replace(":", "");



                            // Loading folder names from Latest
                            if (WhCopyUtilities.DirectoryExists(backupLatestFolderDir))
                            {
                                try
                                {
                                    List<string> directoryList = WhCopyUtilities.Win32GetDirectories(backupLatestFolderDir);

                                    directoryList.Sort(StringComparer.OrdinalIgnoreCase);
                                    foreach (string d in directoryList)
                                    {
                                        string shortFolderName = WhCopyUtilities.PathGetFileName(d);
                                        FolderBrowserItem item = new FolderBrowserItem(this);
                                        // The source path of the folder: the folder shown plus
                                        // its name, as in the other modes.
                                        item.FilePath = WhCopyUtilities.AddFinalSlashToCopyOfPath(UISystemController.ActiveSourcePath) + shortFolderName;
                                        item.FileName = shortFolderName;
                                        item.FileType = FileType.Folder;
                                        folderItems.Add(@"..00000000" + shortFolderName, item);

                                    }

                                    // Loading filenames from Latest
                                    List<string> fileList = WhCopyUtilities.Win32GetFilePattern(backupLatestFolderDir, "*");
                                    fileList.Sort(StringComparer.OrdinalIgnoreCase);
                                    foreach (string f in fileList)
                                    {
                                        // Files ending in .csdsig are left out of the listing.
                                        if (!f.EndsWith(".csdsig"))
                                        {
                                            string shortFileName = WhCopyUtilities.PathGetFileName(f);
                                            FolderBrowserItem item = new FolderBrowserItem(this);
                                            item.FilePath = WhCopyUtilities.AddFinalSlashToCopyOfPath(UISystemController.ActiveSourcePath) + shortFileName;
                                            item.FileName = shortFileName;
                                            if (shortFileName.Contains("."))
                                            {
                                                // The extension runs from the last dot and is
                                                // upper-cased, so report.final.pdf gives .PDF; a
                                                // name without a dot gets an empty extension.
                                                item.FileExtension = shortFileName.Substring(shortFileName.LastIndexOf('.')).ToUpper();
                                            }
                                            else { item.FileExtension = ""; }
                                            item.FileType = FileType.File;
                                            folderItems.Add(shortFileName, item);
                                        }
                                    }
                                }
                                catch (UnauthorizedAccessException ex) {
                                    // Access denial steps back to the previous folder in history
                                    // and stops; other exceptions reach the outer handler.
                                    UILogProvider.WriteToLog("FolderBrowser - Cannot load directory (UnauthorizedAccessException).");
                                    UILogProvider.WriteToLog(ex.Message);
                                    MessageBox.Show("Access to this folder is denied.");
                                    Back();
                                    return;
                                }
                                // Try to load from integrity data first.
                                XMLMetaData metaData = null;
                                // When altdata.dat is present in the matching history folder, it
                                // supplies items that the Latest copy lacks.
                                if (WhCopyUtilities.FileExists(WhCopyUtilities.AddFinalSlashToPath(backupHistoryFolderDir) + "altdata.dat"))
                                {
                                    string fileNameAltData = WhCopyUtilities.AddFinalSlashToPath(backupHistoryFolderDir) + "altdata.dat";
                                    metaData = (new XMLMetaDataManager()).Deserialize(fileNameAltData);
                                }
                                // Populate files and folders not in Latest, starting with Folders
                                if (metaData != null)
                                {
                                    foreach (XMLMetaDataFolder folder in metaData.FolderDictionary.Values)
                                    {
                                        // A folder is added as a ghost when it existed at the
                                        // active snapshot's time but was not backed up at that
                                        // time; a name already listed from Latest keeps its Latest
                                        // entry.
                                        if (folder.FolderExistedAt(UISystemController.ActiveSnapshot.SnapshotTime) && (!folder.FolderBackupAt(UISystemController.ActiveSnapshot.SnapshotTime)))
                                        {
                                            FolderBrowserItem folderItem = new FolderBrowserItem(this);
                                            folderItem.FilePath = WhCopyUtilities.AddFinalSlashToCopyOfPath(UISystemController.ActiveSourcePath) + folder.Name;
                                            folderItem.FileName = folder.Name;
                                            folderItem.FileType = FileType.Folder_Ghost;
                                            if (!folderItems.ContainsKey(@"..00000000" + folder.Name))
                                            {
                                                folderItems.Add(@"..00000000" + folder.Name, folderItem);
                                            }
                                        }
                                    }
                                    // Repeating same for files
                                    foreach (XMLMetaDataFile file in metaData.FileDictionary.Values)
                                    {
                                        // Files follow the same rule as folders; these ghost files
                                        // get no extension, unlike the files read from Latest.
                                        if (file.FileExistedAt(UISystemController.ActiveSnapshot.SnapshotTime) && (!file.FileBackupAt(UISystemController.ActiveSnapshot.SnapshotTime)))
                                        {
                                            FolderBrowserItem fileItem = new FolderBrowserItem(this);
                                            fileItem.FilePath = WhCopyUtilities.AddFinalSlashToCopyOfPath(UISystemController.ActiveSourcePath) + file.Name;
                                            fileItem.FileName = file.Name;
                                            fileItem.FileType = FileType.File_Ghost;
                                            if (!folderItems.ContainsKey(file.Name))
                                            {
                                                folderItems.Add(file.Name, fileItem);
                                            }
                                        }
                                    }
                                }
                            }
                            else { noBackupAvailable = true; }
                            break;
                        }
                    // History mode builds the listing only from altdata.dat. Every folder or file
                    // that existed at the snapshot time is listed, as a normal entry if it was
                    // backed up then and as a ghost otherwise. Without the metadata file the
                    // listing stays empty and noBackupAvailable is set.
                    case ActiveModeType.History:
                        {
                            string sLatestDir = Fenriro.SystemController.SystemController.Instance.GetGlobalDestinationPath(Fenriro.SystemController.SystemController.Instance.GetUNCPath(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessID(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessName(),
                                Fenriro.SystemController.SystemController.Instance.GetDestinationFolder());

                            sLatestDir = sLatestDir + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.LATEST_DIR;
                            string backupLatestFolderDir = sLatestDir + "\\" + UISystemController.ActiveSourcePath.Replace(":", "");

                            // v1.5: Copy aware historical folder
                            string backupHistoryFolderRoot = Fenriro.SystemController.SystemController.Instance.GetGlobalDestinationPath(Fenriro.SystemController.SystemController.Instance.GetUNCPath(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessID(),
                                Fenriro.SystemController.SystemController.Instance.GetProcessName(),
                                Fenriro.SystemController.SystemController.Instance.GetDestinationFolder());

                            backupHistoryFolderRoot = backupHistoryFolderRoot + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.HISTORY_DIR;

                            string backupHistoryFolderDir =  backupHistoryFolderRoot + @"\" + UISystemController.ActiveSourcePath.Replace(":", "");

                            // Try alternate data (integrity file) first
                            XMLMetaData metaData = null;

                            if (WhCopyUtilities.FileExists(WhCopyUtilities.AddFinalSlashToPath(backupHistoryFolderDir) + "altdata.dat"))
                            {
                                string fileNameAltData = WhCopyUtilities.AddFinalSlashToPath (backupHistoryFolderDir) + "altdata.dat";
                                metaData = (new XMLMetaDataManager()).Deserialize(fileNameAltData);
                            }
                            else
                            {
                                noBackupAvailable = true;
                            }

                            // Then subfolders that are backed up and have existed during the current snapshot time
                            if (metaData != null)
                            {
                                foreach (XMLMetaDataFolder folder in metaData.FolderDictionary.Values)
                                {
                                    if (folder.FolderExistedAt(UISystemController.ActiveSnapshot.SnapshotTime))
                                    {
                                        FolderBrowserItem folderItem = new FolderBrowserItem(this);
                                        folderItem.FilePath = WhCopyUtilities.AddFinalSlashToCopyOfPath(UISystemController.ActiveSourcePath) + folder.Name;
                                        folderItem.FileName = folder.Name;
                                        folderItem.FileType = FileType.Folder_Ghost;

                                        // A duplicate key makes Add throw, and the outer catch
                                        // turns that into the backup-drive message.
                                        folderItems.Add(@"..00000000" + folder.Name, folderItem);

                                        // The final type is chosen after insertion; the dictionary
                                        // holds the same object, so it sees the changed value.
                                        if (folder.FolderBackupAt(UISystemController.ActiveSnapshot.SnapshotTime))
                                        {
                                            folderItem.FileType = FileType.Folder;
                                        }
                                        else
                                        {
                                            folderItem.FileType = FileType.Folder_Ghost;
                                        }
                                    }
                                }

                                // Repeating same for files
                                foreach (XMLMetaDataFile file in metaData.FileDictionary.Values)
                                {
                                    if (file.FileExistedAt(UISystemController.ActiveSnapshot.SnapshotTime))
                                    {
                                        FolderBrowserItem fileItem = new FolderBrowserItem(this);
                                        fileItem.FilePath = WhCopyUtilities.AddFinalSlashToCopyOfPath(UISystemController.ActiveSourcePath) + file.Name;
                                        fileItem.FileName = file.Name;
                                        if (file.Name.LastIndexOf(".") > -1)
                                        {
                                            // Same extension rule as Latest, from the last dot to
                                            // the end and upper-cased; a name without a dot leaves
                                            // the extension unset.
                                            fileItem.FileExtension = file.Name.Substring(file.Name.LastIndexOf("."), file.Name.Length - file.Name.LastIndexOf(".")).ToUpper();
                                        }
                                        fileItem.FileType = FileType.File_Ghost;

                                        folderItems.Add(file.Name, fileItem);

                                        if (file.FileBackupAt(UISystemController.ActiveSnapshot.SnapshotTime))
                                        {
                                            fileItem.FileType = FileType.File;
                                        }
                                        else
                                        {
                                            fileItem.FileType = FileType.File_Ghost;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Any other failure while loading is reported as a possibly disconnected backup
                // drive, and the method returns before filling the list view.
                UILogProvider.WriteToLog("FolderBrowser - Cannot load directory.");
                UILogProvider.WriteToLog(ex.Message);
                MessageBox.Show("Please ensure your Backup Drive is still connected.", ProductBrandManager.ProductName + " is unable to browse this folder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Entries go to the list view in dictionary order. Ghosts appear only when the
            // control's ShowExcludedFiles is on, but they stay in folderItems either way, so file
            // stepping still meets them.
            foreach (FolderBrowserItem i in folderItems.Values)
            {
                if (UISystemController.FolderBrowserControl.ShowExcludedFiles || (i.FileType != FileType.File_Ghost && i.FileType != FileType.Folder_Ghost))
                {
                    // Tag and ListViewItem link the row and the entry in both directions; the
                    // click handlers read Tag to get back the FolderBrowserItem.
                    System.Windows.Forms.ListViewItem item = UISystemController.FolderBrowserControl.ListView.Items.Add(i.FileName, 0);
                    item.Tag = i;
                    i.ListViewItem = item;
                    item.ImageIndex = UISystemController.FolderBrowserControl.GetImageIndex(i.FileType, i.FilePath, i.FileExtension);
                    if (i.FileType == FileType.Folder || i.FileType == FileType.Folder_Ghost)
                    {
                        item.ForeColor = Color.SteelBlue;
                    }
                }
            }

            UISystemController.FolderBrowserControl.Alternate();
            // The snapshot slider is refreshed for the shown folder, and the redraw flag is set so
            // the next Draw queues loads for the new entries.
            UISystemController.SliderControl.ResetSnapshotsFolder(true, UISystemController.ActiveSourcePath);

            drawRequired = true;
            UISystemController.DisableThumbnails = false;
        }

        /// <summary>
        /// Returns to the previous path in history. With history A, B, C it loads B without
        /// recording it, then drops C, leaving A, B; with one entry or none it returns false and
        /// does nothing.
        /// </summary>
        public bool Back()
        {
            if (history.Count > 1)
            {
                LoadDirectory(history[history.Count - 2], false, false);
                history.RemoveAt(history.Count - 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves to the parent folder only while the parent stays within the active module include
        /// path; the final slash is added before the prefix test, so a parent of C:\Data passes for
        /// an include path of C:\Data\. Otherwise, or when splitting the path throws,
        /// BackToModuleManager is raised and false returned.
        /// </summary>
        public bool Up()
        {
            try
            {
                string nextFolder = WhCopyUtilities.PathGetDirectoryName(WhCopyUtilities.RemoveFinalSlashFromPath(UISystemController.ActiveSourcePath));
                
                if (UISystemController.ActiveModuleInclude != null && WhCopyUtilities.AddFinalSlashToPath(nextFolder).StartsWith(UISystemController.ActiveModuleInclude.Path))
                {
                    LoadDirectory(nextFolder, false, false);
                    return true;
                }
                else
                {
                    if (BackToModuleManager != null) { BackToModuleManager(this, new EventArgs()); }
                }

            }
            catch
            {
                if (BackToModuleManager != null) { BackToModuleManager(this, new EventArgs()); }
            }
            return false;
        }

        /// <summary>
        /// Checks, without moving, whether GetNextFile would succeed. The current file's name is
        /// the text after the last backslash, looked up as a key; folder keys carry a prefix, so
        /// only file entries match. With keys ..00000000Sub, a.txt, b.txt, c.txt and C:\Docs\b.txt
        /// active, the index is 2, and the check passes because c.txt is a File.
        /// </summary>
        public bool TestGetNextFile()
        {
            String thisFile = UISystemController.ActiveSourceFilePath.Substring(UISystemController.ActiveSourceFilePath.LastIndexOf("\\") + 1, UISystemController.ActiveSourceFilePath.Length - UISystemController.ActiveSourceFilePath.LastIndexOf("\\") - 1);
            int index = folderItems.IndexOfKey(thisFile);

            if (index >= 0 && folderItems.Count > index + 1 && folderItems.Values[index + 1].FileType == FileType.File)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the active file to the next entry and refreshes the slider for it; the step is
        /// refused at the end of the list, for a name that is not found (index -1), or when the
        /// next entry is a ghost or folder.
        /// </summary>
        public bool GetNextFile()
        {
            String thisFile = UISystemController.ActiveSourceFilePath.Substring(UISystemController.ActiveSourceFilePath.LastIndexOf("\\") + 1, UISystemController.ActiveSourceFilePath.Length - UISystemController.ActiveSourceFilePath.LastIndexOf("\\") - 1);
            int index = folderItems.IndexOfKey(thisFile);

            if (index >= 0 && folderItems.Count > index + 1 && folderItems.Values[index + 1].FileType == FileType.File)
            {
                UISystemController.ActiveSourceFilePath = folderItems.Values[index + 1].FilePath;
                UISystemController.SliderControl.ResetSnapshotsFile(true, UISystemController.ActiveSourceFilePath);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of GetNextFile: the index must be above 0, since the first entry has no
        /// predecessor, and a folder or ghost just before the current file stops the step.
        /// </summary>
        public bool GetPreviousFile()
        {
            String thisFile = UISystemController.ActiveSourceFilePath.Substring(UISystemController.ActiveSourceFilePath.LastIndexOf("\\") + 1, UISystemController.ActiveSourceFilePath.Length - UISystemController.ActiveSourceFilePath.LastIndexOf("\\") - 1);
            int index = folderItems.IndexOfKey(thisFile);

            if (index > 0 && folderItems.Values[index - 1].FileType == FileType.File)
            {
                UISystemController.ActiveSourceFilePath = folderItems.Values[index - 1].FilePath;
                UISystemController.SliderControl.ResetSnapshotsFile(true, UISystemController.ActiveSourceFilePath);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the same test as GetPreviousFile without changing the active file.
        /// </summary>
        public bool TestGetPreviousFile()
        {
            String thisFile = UISystemController.ActiveSourceFilePath.Substring(UISystemController.ActiveSourceFilePath.LastIndexOf("\\") + 1, UISystemController.ActiveSourceFilePath.Length - UISystemController.ActiveSourceFilePath.LastIndexOf("\\") - 1);
            int index = folderItems.IndexOfKey(thisFile);

            if (index > 0 && folderItems.Values[index - 1].FileType == FileType.File)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the image, font, buttons, timer and entries, and nulls each of those fields
        /// after disposing it; disposing the timer ends the loader ticks.
        /// </summary>
        public void Dispose()
        {
            if (infoImage != null) { infoImage.Dispose(); infoImage = null; }
            if (font != null) { font.Dispose(); font = null; }
            if (btnBorder != null) { btnBorder.Dispose(); btnBorder = null; }
            if (btnLocation != null) { btnLocation.Dispose(); btnLocation = null; }
            if (loaderTimer != null) { loaderTimer.Dispose(); loaderTimer = null; }
            foreach (FolderBrowserItem item in folderItems.Values)
            {
                if (item != null) { item.Dispose(); }
            }
        }
    }
}
