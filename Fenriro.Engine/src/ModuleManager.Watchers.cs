/*
 * Keeps one backup module's watch state: it starts FileSystemWatcher objects over the module's
 * folders and over the drive roots holding its includes, and turns their events into text records
 * in a change log. The constructor has to run first, since it opens the error log that LOG writes
 * to. Each folder gets two watchers: the even-indexed one reports file names and the odd-indexed
 * one reports folder names. The handlers reshape each path (mount-point form, a final '\' for
 * folders), drop excluded and illegal-character paths, and append "Type>path>time" lines to
 * ModuleLogFile under FileWriteLock, or to TempLogFile while WriteToTemp is set. Each line written
 * adds one to ChangeCount. Folder renames seen on a drive root rewrite the include and exclude
 * paths and fill TopLevelRenames and PendingRename, while UpdateStatus passes errors to
 * StatusChangedEvent subscribers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Security.Principal;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Common.Properties;

namespace Fenriro.Engine {
    public partial class ModuleManager {
        /// <summary>
        /// Raised by UpdateStatus when it has subscribers, and invoked directly by the rename
        /// handlers and the rename watcher error handler.
        /// </summary>
        public event OnStatusChanged StatusChangedEvent;

        /// <summary>
        /// Puts every flag, counter and list into its idle state, works on InternalModule rather
        /// than SetupModule, opens the module's error log, and finally calls
        /// InitialiseSnapshotCount. ModuleLogFile is left null here, so it must be assigned before
        /// watcher events that write to it arrive while WriteToTemp is false.
        /// </summary>
        public ModuleManager(XMLModule SetupModule, int LogLevel) {
            InternalModule = new XMLModule();
            XMLModule.CopyModules(SetupModule, ref InternalModule);
            // DateTime.MinValue stands for "no snapshot finished yet", as LastModuleError below
            // stands for "no error yet".
            Urgency_LastSnapshotFinished = DateTime.MinValue;

            ModuleLogFile = null;
            ModuleStatus = Definitions.Status.OK;
            ModuleErrorNo = 0;
            LastModuleError = DateTime.MinValue;
            LastExceptionDetails = "";
            LastExtraInfo = "";
            ChangeCount = 0;
            // -1 is a value no real file count can take, so it marks a count that has not been
            // taken.
            FileCount = -1;
            Progress = new Int64[2];
            Progress[0] = 0;
            Progress[1] = 0;
            WritingFile = "";
            OldPath = "";
            DoBackupNow = false;
            DoRestoreNow = false;
            TookCheckYet = false;
            FoundFolderMissing = new List<string>();
            CheckUponBackupOnly = false;

            IsBackupDeviceFAT = false;
            IsSourceNetworkDrive = false;
            UNCBackupPath = "";

            PostponedData = new PostponedClass();
            MarkForDeletion = false;
            WriteToTemp = false;
            VSSResult = Definitions.VSSResult.Failed;
            VSSPath = new List<string>();
            ClosedFileName = "";
            AbortCheck = false;
            AbortSnapshot = false;
            AbortRestore = false;
            // -1 means no rename is pending; RenameFSW_Renamed only ever stores 0 or a higher
            // include index here.
            PendingRename = -1;
            DoNotRunCleanup = false;
            TopLevelRenames = new SortedList<string, string>(); //path to upper changed path
            // Two separate locks: FileWriteLock guards change-log writes and LogTraceLock guards
            // error-log writes, so logging never waits on a change-record write.
            FileWriteLock = new object();
            LogTraceLock = new object();
            this.LogLevel = LogLevel;
            Discarding = false;
            SkippedFiles = new List<SkippedFile>();
            IllegalCharacterFiles = new List<string>();

            ModuleFileCounts = new XMLFileCounts();

            ModuleManagerLogFile = new WhLogFile();
            // The error log lives in the master folder and is named after the module, e.g. the
            // master path with a final slash, then the module name, then the MODULE_ERRORLOG
            // suffix.
            ModuleManagerLogFile.FileName = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) + InternalModule.ModuleName + Fenriro.Common.Properties.FileNames.Default.MODULE_ERRORLOG;
            // Opened for writing with read sharing, so the file can be read while this instance
            // keeps appending to it.
            ModuleManagerLogFile.FileOpen(true, FileAccess.Write, FileShare.Read);

            InitialiseSnapshotCount();
        }

        /// <summary>
        /// Builds and enables the folder watchers and then the drive-root rename watchers. It
        /// returns false only when an exception escapes, which is logged. Folders that are missing
        /// or cannot be listed simply leave their watchers idle.
        /// </summary>
        private bool WormWatcherStart() {
            try {
                // A network source gets no watchers at all, yet the call still reports success.
                if (IsSourceNetworkDrive) { return true; }

                WormWatcherList = new List<FileSystemWatcher>();
                RenameWatchers = new List<FileSystemWatcher>();

                int foldercount;
                // The same list choice is made again inside the loop below, so index y / 2 always
                // points into the list that was counted here.
                if (InternalModule.UseFSWList) {
                    foldercount = InternalModule.FSWList.Count;
                }
                else {
                    foldercount = InternalModule.IncludeList.Count;
                }
                // Two watchers per folder. With three folders, indexes 0 to 5 are made, and y / 2
                // maps them to folders 0, 0, 1, 1, 2, 2.
                for (int x = 0; x < foldercount; x++) {
                    WormWatcherList.Add(new FileSystemWatcher());
                    WormWatcherList.Add(new FileSystemWatcher());
                }

                WormWatcherInit();
                for (int y = 0; y < WormWatcherList.Count; y++) {

                    string currentpath;
                    if (InternalModule.UseFSWList) {
                        currentpath = InternalModule.FSWList[y / 2].Path;
                    }
                    else {
                        currentpath = InternalModule.IncludeList[y / 2].Path;
                    }

                    if (Directory.Exists(currentpath)) {
                        try {
                            // The listing is only a probe for read access and its result is
                            // discarded. A denied folder is reported as 2011 and any other failure
                            // as 2013, both with status OK, and that watcher is then skipped. Each
                            // of the folder's two watchers probes and reports on its own.
                            Directory.GetDirectories(currentpath);
                        } catch (UnauthorizedAccessException) {
                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, currentpath, Definitions.Status.OK, 2011, new Exception(currentpath));
                            continue;
                        }
                        catch (Exception Ex) {
                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, currentpath, Definitions.Status.OK, 2013, Ex);
                            continue;
                        }

                        // A mount point path ("/home/a/Docs\") is watched without its final '\',
                        // which this machine's watcher would take as part of the folder name.
                        WormWatcherList[y].Path = currentpath.StartsWith("/") && currentpath.EndsWith("\\") ? currentpath.Substring(0, currentpath.Length - 1) : currentpath;
                        WormWatcherList[y].Filter = InternalModule.Details.PositiveFilter;
                        WormWatcherList[y].IncludeSubdirectories = InternalModule.Details.IncludeSubDirs;
                        // Even indexes watch file names and odd indexes watch folder names.
                        // WormWatcher_GeneralChange reads NotifyFilter to tell which of the two
                        // sent an event.
                        if (y % 2 == 0) {
                            WormWatcherList[y].NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                        }
                        else {
                            WormWatcherList[y].NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                        }
                        // 524288 bytes is 512 KB of event buffer for each watcher.
                        WormWatcherList[y].InternalBufferSize = 524288;
                        TookCheckYet = false;

                        // Begin watching.
                        WormWatcherList[y].EnableRaisingEvents = true;
                    }
                }

                // Collects the first character of each include path without duplicates. For
                // example, "C:\Docs", "C:\Pics" and "D:\Work" give C and D, so one root watcher is
                // made per drive.
                if (InternalModule.IncludeList.Count > 0) {
                    List<string> DriveLetterCheckList = new List<string>();
                    for (int i = 0; i < InternalModule.IncludeList.Count; i++) {
                        if (i > 0) {
                            if (!DriveLetterCheckList.Contains(InternalModule.IncludeList[i].Path.Substring(0, 1))) {
                                DriveLetterCheckList.Add(InternalModule.IncludeList[i].Path.Substring(0, 1));
                            }
                        }
                        else { DriveLetterCheckList.Add(InternalModule.IncludeList[0].Path.Substring(0, 1)); }
                    }

                    foreach (string driveletter in DriveLetterCheckList) {
                        // Only roots that exist get a watcher. The first character is taken as a
                        // drive letter and "X:\" is built from it.
                        if (Directory.Exists(driveletter + ":\\")) {
                            FileSystemWatcher fsw = new FileSystemWatcher();

                            // Each root watcher stays disabled until every one has been built; the
                            // loop below enables them together.
                            fsw.EnableRaisingEvents = false;
                            fsw.IncludeSubdirectories = true;
                            fsw.Path = driveletter + ":\\";

                            fsw.Renamed += new RenamedEventHandler(RenameFSW_Renamed);
                            fsw.Error += new ErrorEventHandler(RenameFSW_Error);
                            // Only folder-name changes are watched and only Renamed and Error are
                            // handled, so these watchers react only to renamed folders anywhere on
                            // the drive, including parents of the includes.
                            fsw.NotifyFilter = NotifyFilters.DirectoryName;

                            RenameWatchers.Add(fsw);
                        }
                    }
                }
                foreach (FileSystemWatcher fsw in RenameWatchers) {
                    fsw.EnableRaisingEvents = true;
                }

                return true;
            } catch (Exception ex) {
                LOG(Verb.High, "Exception in Wormwatcher Start: " + ex.Message + ", " + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// True unless the module status is LOSTCONNECTION; every other status counts as watching.
        /// </summary>
        public Boolean WormWatcherStatus() {
            return !(ModuleStatus == Definitions.Status.LOSTCONNECTION);
        }

        /// <summary>
        /// Handles both real watcher events and records passed in by the rename handlers. For the
        /// rename handlers, sender is the DateTime of the change instead of a watcher. It decides
        /// whether the path is a folder, drops duplicates, illegal names and excluded paths, and
        /// appends one record.
        /// </summary>
        private void WormWatcher_GeneralChange(object sender, FileSystemEventArgs e) {
            try {
                string FullPath = WhCopyUtilities.ExpandPath(e.FullPath);
                // Only watcher events are reshaped to the include form; calls passed in by the
                // rename handlers keep their path.
                if (sender is FileSystemWatcher) { FullPath = IncludePathOf((FileSystemWatcher)sender, FullPath); }

                bool dirtydir;

                if (sender is DateTime) {
                    // A call passed in with a DateTime carries no watcher filter, so a final '\'
                    // on the path is what marks a folder.
                    dirtydir = e.FullPath.EndsWith("\\");
                }
                else {//value is the FileSystemWatcher
                    // A path counts as a folder when the directory-name watcher sent it, or when
                    // it exists as a folder right now.
                    dirtydir = ((int)(sender as FileSystemWatcher).NotifyFilter & (int)NotifyFilters.DirectoryName) > 0
                    || WhCopyUtilities.DirectoryExists(e.FullPath);

                    // Folders also reach the file-name watcher, for example through LastWrite.
                    // They are dropped here, so each folder is logged only by its directory-name
                    // watcher.
                    if (dirtydir && ((int)(sender as FileSystemWatcher).NotifyFilter & (int)NotifyFilters.FileName) > 0) {
                        return;
                    }
                    if (!dirtydir && ((int)(sender as FileSystemWatcher).NotifyFilter & (int)NotifyFilters.DirectoryName) > 0) {
                        return;
                    }
                    if (e.ChangeType == WatcherChangeTypes.Changed) {
                        if (dirtydir) {//directories get changed and created a lot; we ignore this, because they will be included in a test already
                            return;
                        }
                    }

                    // A second Changed for the same path in a row is dropped; for example, two
                    // write notices for one save give one record. OldPath is shared with the
                    // rename handlers, which set it to the new name, so a Changed right after a
                    // rename of that path is dropped too.
                    if (FullPath == OldPath && e.ChangeType == WatcherChangeTypes.Changed) {
                        return;
                    }
                    OldPath = FullPath;
                    if (dirtydir) {
                        // Folders carry a final '\' from here on, so the exclude check and the log
                        // tell them apart from files.
                        FullPath = WhCopyUtilities.AddFinalSlashToPath(FullPath);
                    }
                }
                // A path with illegal characters is reported as 4500 with status OK and kept in
                // IllegalCharacterFiles, and no record is written for it.
                if (WhCopyUtilities.ContainsIllegalCharacters(FullPath)) {
                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.OK, 4500, new Exception(FullPath));
                    IllegalCharacterFiles.Add(FullPath);
                    return;
                }

                // Folders and files go through the same exclude test; the watchers still see
                // events inside excluded areas, so this test is where they are removed.
                if (dirtydir) {
                    if (WhCopyUtilities.ExcludeEntry(FullPath, InternalModule.ExcludeList)) {//do filtering here. but we ARE watching in the exclude zone
                        return;
                    }
                }
                else {
                    if (WhCopyUtilities.ExcludeEntry(FullPath, InternalModule.ExcludeList)) {//do filtering here. but we ARE watching in the exclude zone
                        return;
                    }
                }
                DateTime time;
                // A record passed in by a rename handler keeps that handler's time; a watcher
                // event is stamped with the current time.
                if (sender is DateTime) {
                    time = (DateTime)sender;
                }
                else {
                    time = DateTime.Now;
                }
                // One record per line, for example "Created>C:\Docs\a.txt>" followed by the time
                // in the current culture's format.
                string s = e.ChangeType + ">" + FullPath + ">" + time.ToString();
                s += "\r\n";

                // While WriteToTemp is set, records go to TempLogFile, and that write does not
                // take FileWriteLock.
                if (!WriteToTemp) {
                    lock (FileWriteLock) {
                        ModuleLogFile.FileWrite(s, true);
                    }

                }
                else {
                    TempLogFile.FileWrite(s, true);
                }
                ChangeCount++;
            } catch (PathTooLongException pex) {
                LOG(Verb.High, "EXCEPTION: " + pex.Message + ", " + pex.StackTrace);
                TookCheckYet = false;
            } catch (ArgumentException aex) {
                LOG(Verb.High, "EXCEPTION: " + aex.Message + ", " + aex.StackTrace);
                TookCheckYet = false;
            } catch (UnauthorizedAccessException uaex) {
                LOG(Verb.High, "EXCEPTION: " + uaex.Message + ", " + uaex.StackTrace);
                TookCheckYet = false;
            } catch (Exception ex) {
                // Logging is wrapped on its own so a failure while logging still lets 7006 be
                // reported below.
                try {
                    LOG(Verb.High, "EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                    LOG(Verb.High, "Exception details: " + e.ChangeType + ", " + e.FullPath);
                } catch { }
                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, "", Definitions.Status.OK, 7006, ex);
                TookCheckYet = false;
            }
        }

        /// <summary>
        /// Works like WormWatcher_Renamed, but the caller supplies the change time, and the
        /// reported paths are used without the include-form reshaping.
        /// </summary>
        private void WormWatcher_Renamed_NoEvent(RenamedEventArgs e, DateTime ChangeTime) {
            try {
                OldPath = e.FullPath;
                string fullPath = e.FullPath;
                string oldFullPath = e.OldFullPath;
                // Only the new path is tested, because after a rename the old path no longer
                // exists; both paths then get a final '\' to match folder excludes.
                if (WhCopyUtilities.DirectoryExists(e.FullPath)) {
                    fullPath = WhCopyUtilities.AddFinalSlashToPath(fullPath);
                    oldFullPath = WhCopyUtilities.AddFinalSlashToPath(oldFullPath);
                }
                // A rename that stays entirely inside excluded areas leaves no record.
                if (WhCopyUtilities.ExcludeEntry(fullPath, InternalModule.ExcludeList) && WhCopyUtilities.ExcludeEntry(oldFullPath, InternalModule.ExcludeList)) { return; }
                // A file moved into an excluded area is logged as a Deleted of its old path. For
                // example, with "C:\Docs\tmp\" excluded, moving "C:\Docs\a.txt" there gives a
                // Deleted record for "C:\Docs\a.txt". Passing ChangeTime as the sender makes
                // WormWatcher_GeneralChange use that time.
                if (WhCopyUtilities.ExcludeEntry(fullPath, InternalModule.ExcludeList)) {
                    if (WhCopyUtilities.FileExists(e.FullPath)) {
                        WormWatcher_GeneralChange(ChangeTime, new FileSystemEventArgs(WatcherChangeTypes.Deleted, WhCopyUtilities.PathGetDirectoryName(e.OldFullPath), WhCopyUtilities.PathGetFileName(e.OldFullPath)));
                        return;
                    }
                }
                else if (WhCopyUtilities.ExcludeEntry(oldFullPath, InternalModule.ExcludeList)) {
                    if (WhCopyUtilities.FileExists(e.FullPath)) {
                        WormWatcher_GeneralChange(ChangeTime, new FileSystemEventArgs(WatcherChangeTypes.Created, WhCopyUtilities.PathGetDirectoryName(e.FullPath), WhCopyUtilities.PathGetFileName(e.FullPath)));
                        return;
                    }
                }

                string newfile = e.FullPath;
                string oldfile = e.OldFullPath;

                // Written as "Renamed>old>new>time", with the paths exactly as reported and the
                // time in the current culture's format.
                string s = e.ChangeType + ">" + oldfile + ">" + newfile + ">" + ChangeTime;
                s += "\r\n";

                if (!WriteToTemp) {
                    lock (FileWriteLock) {
                        ModuleLogFile.FileWrite(s, true);
                    }
                }
                else {
                    TempLogFile.FileWrite(s, true);
                }
                ChangeCount++;
            } catch (PathTooLongException pex) {
                LOG(Verb.High, "EXCEPTION: " + pex.Message + ", " + pex.StackTrace);
                TookCheckYet = false;
            } catch (ArgumentException aex) {
                LOG(Verb.High, "EXCEPTION: " + aex.Message + ", " + aex.StackTrace);
                TookCheckYet = false;
            } catch (UnauthorizedAccessException uaex) {
                LOG(Verb.High, "EXCEPTION: " + uaex.Message + ", " + uaex.StackTrace);
                TookCheckYet = false;
            } catch (Exception ex) {
                try {
                    LOG(Verb.High, "EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                    LOG(Verb.High, "Exception details: " + e.ChangeType + ", " + e.FullPath + ", " + e.Name + ", " + e.OldFullPath + ", " + e.OldName); ;
                } catch { }
                // This failure goes straight to StatusChangedEvent as 7007 at verbosity 3 with the
                // error flag set, without passing through UpdateStatus.
                TookCheckYet = false;
                OnStatusChangedEventArgs Args = new OnStatusChangedEventArgs(3, InternalModule.ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, null, true, 7007, ex);
                StatusChangedEvent(this, Args);
            }
        }

        /// <summary>
        /// A path the watcher reports in the form of the include it watches: a mount point
        /// include "/home/a/Docs\" is watched as "/home/a/Docs", which reports
        /// "/home/a/Docs/x.txt" for "/home/a/Docs\x.txt". Other paths are kept as reported.
        /// </summary>
        private static string IncludePathOf(FileSystemWatcher Watcher, string FullPath) {
            // Only the separator right after the watched path is changed to '\'; deeper ones stay.
            // For example, "/home/a/Docs/sub/x.txt" becomes "/home/a/Docs\sub/x.txt", and
            // "C:\Docs\x.txt" under "C:\Docs" is returned unchanged.
            return FullPath.StartsWith(Watcher.Path + "/") ? WhCopyUtilities.AddFinalSlashToPath(Watcher.Path) + FullPath.Substring(Watcher.Path.Length + 1) : FullPath;
        }

        /// <summary>
        /// Handles a rename from a folder watcher. Moves into or out of excluded areas are turned
        /// into Deleted or Created records; any other rename is written as one record holding both
        /// names.
        /// </summary>
        private void WormWatcher_Renamed(object sender, RenamedEventArgs e) {
            try {
                // OldPath takes the raw new name, so a Changed that WormWatcher_GeneralChange
                // receives right after for the same path is dropped.
                OldPath = e.FullPath;
                string fullPath = IncludePathOf((FileSystemWatcher)sender, e.FullPath);
                string oldFullPath = IncludePathOf((FileSystemWatcher)sender, e.OldFullPath);
                // The folder test uses the reported new path, since the old one is gone after the
                // rename.
                bool dirty = WhCopyUtilities.DirectoryExists(e.FullPath);
                if (dirty) {
                    fullPath = WhCopyUtilities.AddFinalSlashToPath(fullPath);
                    oldFullPath = WhCopyUtilities.AddFinalSlashToPath(oldFullPath);
                }
                if (WhCopyUtilities.ExcludeEntry(fullPath, InternalModule.ExcludeList) && WhCopyUtilities.ExcludeEntry(oldFullPath, InternalModule.ExcludeList)) {
                    return;
                }
                if (WhCopyUtilities.ExcludeEntry(fullPath, InternalModule.ExcludeList)) {
                    if (WhCopyUtilities.FileExists(e.FullPath)) {
                        WormWatcher_GeneralChange(DateTime.Now, new FileSystemEventArgs(WatcherChangeTypes.Deleted, WhCopyUtilities.PathGetDirectoryName(e.OldFullPath), WhCopyUtilities.PathGetFileName(e.OldFullPath)));
                        return;
                    }
                }
                else if (WhCopyUtilities.ExcludeEntry(oldFullPath, InternalModule.ExcludeList)) {
                    if (WhCopyUtilities.FileExists(e.FullPath)) {
                        WormWatcher_GeneralChange(DateTime.Now, new FileSystemEventArgs(WatcherChangeTypes.Created, WhCopyUtilities.PathGetDirectoryName(e.FullPath), WhCopyUtilities.PathGetFileName(e.FullPath)));
                        return;
                    }
                }
                string newfile = IncludePathOf((FileSystemWatcher)sender, e.FullPath);
                if (dirty) {
                    newfile = WhCopyUtilities.AddFinalSlashToPath(newfile);
                }
                // The old path gets a final '\' exactly when the new one has it. For example,
                // renaming folder "C:\Docs\Old" to "C:\Docs\New" writes
                // "Renamed>C:\Docs\Old\>C:\Docs\New\>" followed by the time.
                string oldfile = WhCopyUtilities.RemoveFinalSlashFromPath(IncludePathOf((FileSystemWatcher)sender, e.OldFullPath)) + (newfile.EndsWith(@"\") ? @"\" : "");

                string s = e.ChangeType + ">" + oldfile + ">" + newfile + ">" + DateTime.Now;
                s += "\r\n";

                if (!WriteToTemp) {
                    lock (FileWriteLock) {
                        ModuleLogFile.FileWrite(s, true);
                    }
                }
                else {
                    TempLogFile.FileWrite(s, true);
                }
                ChangeCount++;
            } catch (PathTooLongException pex) {
                LOG(Verb.High, "EXCEPTION: " + pex.Message + ", " + pex.StackTrace);
                TookCheckYet = false;
            } catch (ArgumentException aex) {
                LOG(Verb.High, "EXCEPTION: " + aex.Message + ", " + aex.StackTrace);
                TookCheckYet = false;
            } catch (UnauthorizedAccessException uaex) {
                LOG(Verb.High, "EXCEPTION: " + uaex.Message + ", " + uaex.StackTrace);
                TookCheckYet = false;
            } catch (Exception ex) {
                try {
                    LOG(Verb.High, "EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                    LOG(Verb.High, "Exception details: " + e.ChangeType + ", " + e.FullPath + ", " + e.Name + ", " + e.OldFullPath + ", " + e.OldName); ;
                } catch { }
                TookCheckYet = false;
                // Reported directly as 7013 at verbosity 3 with the error flag set.
                OnStatusChangedEventArgs Args = new OnStatusChangedEventArgs(3, InternalModule.ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, null, true, 7013, ex);
                StatusChangedEvent(this, Args);
            }
        }

        /// <summary>
        /// Handles a folder rename seen by a drive-root watcher. If an include or exclude lies at
        /// or below the old folder, its path and any watcher on it are moved to the new name. One
        /// "Renamed" record for the folder is then written, and the rename is remembered in
        /// TopLevelRenames and PendingRename.
        /// </summary>
        private void RenameFSW_Renamed(object sender, RenamedEventArgs e) {
            //foreach include, foreach rename. if not in either, ignore.
            // foreach include, replace 
            bool changed = false;
            // Rises by one for each include examined. It ends as the index of the matched include,
            // or as the last include's index when none matched, and it stays -1 only when there
            // are no includes.
            int longestmatch = -1;
            // The old folder with a final separator, '/' read as '\', as the paths below are compared.
            string oldFolder = WhCopyUtilities.AddFinalSlashToPath(e.OldFullPath).Replace('/', '\\');
            try {
                // Nothing is done unless the new name exists as a folder, which also ignores
                // renames of entries that are not folders.
                if (WhCopyUtilities.DirectoryExists(e.FullPath)) {
                    foreach (XMLInclude inc in InternalModule.IncludeList) {
                        longestmatch++;
                        // Matches when the include path is the old folder or lies below it,
                        // ignoring case and the kind of separator, so renaming any parent of an
                        // include folder counts. Only the first matching include is rewritten.
                        if (WhCopyUtilities.AddFinalSlashToPath(inc.Path).Replace('/', '\\').StartsWith(oldFolder, StringComparison.OrdinalIgnoreCase)) {
                            LOG(Verb.High, "RENAMED INCLUDE: " + e.OldFullPath + " to " + e.FullPath);
                            LOG(Verb.High, "OLD INCLUDE: " + inc.Path);
                            foreach (FileSystemWatcher fsw in WormWatcherList) {
                                if (fsw.Path == inc.Path) {
                                    // The watcher path gets the same substitution as the include,
                                    // done before the include changes, so both keep holding the
                                    // same text. For example, "C:\Docs" renamed to "C:\Papers"
                                    // turns "C:\Docs\Work" into "C:\Papers\Work".
                                    fsw.Path = fsw.Path.Replace(e.OldFullPath, e.FullPath);
                                }
                            }
                            inc.Path = inc.Path.Replace(e.OldFullPath, e.FullPath);
                            LOG(Verb.High, "NEW INCLUDE: " + inc.Path);
                            changed = true;
                            break;
                        }
                    }
                    // Unlike the includes, every matching exclude is rewritten, not just the first
                    // one.
                    foreach (XMLExclude ex in InternalModule.ExcludeList) {
                        if (ex.Path != "") {
                            if (WhCopyUtilities.AddFinalSlashToPath(ex.Path).Replace('/', '\\').StartsWith(oldFolder, StringComparison.OrdinalIgnoreCase)) {
                                LOG(Verb.High, "RENAMED EXCLUDE: " + e.OldFullPath + " to " + e.FullPath);
                                LOG(Verb.High, "OLD EXCLUDE: " + ex.Path);
                                ex.Path = ex.Path.Replace(e.OldFullPath, e.FullPath);
                                LOG(Verb.High, "NEW EXCLUDE: " + ex.Path);
                                changed = true;
                                // When only excludes matched and there are no includes,
                                // PendingRename is still set to 0 and not left at -1.
                                if (longestmatch == -1) { longestmatch = 0; }
                            }
                        }
                    }
                }
            }
            catch { }
            if (changed) {
                try {
                    string newPath = e.FullPath
                            + (e.FullPath.EndsWith(@"\") ? "" : @"\");//ensure we always entail a directory as a directory
                    string oldPath = e.OldFullPath
                            + (e.OldFullPath.EndsWith(@"\") ? "" : @"\");//ensure we always entail a path as a directory
                    // For example "Renamed>C:\Docs\>C:\Papers\>" followed by the time; both sides
                    // always end in '\' so the record reads as a folder rename.
                    string s = "Renamed>" + oldPath + ">" + newPath + ">" + DateTime.Now;
                    s += "\r\n";

                    if (!WriteToTemp) {
                        lock (FileWriteLock) {
                            ModuleLogFile.FileWrite(s, true);
                        }
                    }
                    else {
                        TempLogFile.FileWrite(s, true);
                    }
                    ChangeCount++;
                    DoNotRunCleanup = true;
                    LOG(Verb.Low, "Setting Pending Rename to " + longestmatch.ToString());
                    PendingRename = longestmatch;
                    // All three branches store the same mapping, and only the first also clears
                    // TookCheckYet. Removing before adding lets a second rename of the same old
                    // folder replace its entry, since SortedList.Add throws on a duplicate key.
                    if (TreeViewOperations != null && TreeViewOperations.Count > 0) {
                        LOG(Verb.Low, "Set TookCheckYet to false");
                        TookCheckYet = false;
                        TopLevelRenames.Remove(oldPath);
                        TopLevelRenames.Add(oldPath, newPath);
                    }
                    else if (!TookCheckYet) {
                        LOG(Verb.High, "Adding to TopLevelRenames");
                        TopLevelRenames.Remove(oldPath);
                        TopLevelRenames.Add(oldPath, newPath);
                    }
                    else {
                        LOG(Verb.High, "Adding to TopLevelRenames");
                        TopLevelRenames.Remove(oldPath);
                        TopLevelRenames.Add(oldPath, newPath);
                    }
                } catch (Exception ex) {
                    LOG(Verb.High, "EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                    TookCheckYet = false;
                    OnStatusChangedEventArgs Args = new OnStatusChangedEventArgs(3, InternalModule.ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, null, true, 7012, ex);
                    StatusChangedEvent(this, Args);
                }
            }
        }

        /// <summary>
        /// Raised for the drive-root rename watchers. A buffer overflow, where events were lost, is
        /// reported as 7011 and any other watcher failure as 7010, both at verbosity 1 with the
        /// error flag set. TookCheckYet is cleared either way.
        /// </summary>
        private void RenameFSW_Error(object sender, ErrorEventArgs e) {
            if (e.GetException().GetType() == typeof(System.IO.InternalBufferOverflowException)) {
                OnStatusChangedEventArgs Args = new OnStatusChangedEventArgs(1, InternalModule.ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, null, true, 7011, null);
                StatusChangedEvent(this, Args);
            }
            else {
                OnStatusChangedEventArgs Args = new OnStatusChangedEventArgs(1, InternalModule.ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, null, true, 7010, null);
                StatusChangedEvent(this, Args);
            }
            TookCheckYet = false;
        }

        /// <summary>
        /// Records a status or message and passes it on. A status other than OK is stored in
        /// ModuleStatus, and OK never overwrites a stored failure. Messages below 2000 are
        /// informational and clear the last details. 5000 to 5999 are clearing codes. Any other
        /// number of 2000 or more becomes the current error, with its time, extra info and
        /// exception text. The event's error flag is false only when the status is OK and no error
        /// number remains.
        /// </summary>
        internal void UpdateStatus(int Verbosity, string MethodName, string ExtraInfo, Definitions.Status CurrentStatus, int MessageNo, Exception Ex = null) {
            LOG(Verb.Low, "Updating Status: " + MethodName + ", " + ExtraInfo + ", " + CurrentStatus + ", " + MessageNo + ", " + (Ex == null ? "" : Ex.Message + ", " + Ex.StackTrace));
            if (CurrentStatus != Definitions.Status.OK) {
                ModuleStatus = CurrentStatus;
            }

            int SaveErrorNo;
            if (MessageNo >= 2000) {
                if (MessageNo >= 5000 && MessageNo <= 5999) {
                    //clear the last exception
                    switch (MessageNo) {
                        case 5000: if (ModuleErrorNo < 4000) { ModuleErrorNo = 0; } break;
                        case 5001: if (ModuleErrorNo == 0) { ModuleErrorNo = 5001; } break;
                        case 5002: ModuleErrorNo = 0; break;
                        case 5003: if (ModuleErrorNo == 0) { ModuleErrorNo = 5003; } break;
                    }
                    LastExceptionDetails = "";
                    LastExtraInfo = "";
                }
                else {
                    ModuleErrorNo = MessageNo;
                    LastModuleError = DateTime.Now;
                    LastExtraInfo = "";
                    LastExceptionDetails = "";
                    if (ExtraInfo != null) { LastExtraInfo = ExtraInfo; }
                    if (Ex != null) { LastExceptionDetails = Ex.Message + ", " + Ex.StackTrace; }
                }
                // For a clearing code, this is the error number left after the switch, so a kept
                // 4500 or a stored 5001 still raises the event with the error flag set.
                SaveErrorNo = ModuleErrorNo;
            }
            else {
                SaveErrorNo = 0;
                LastExceptionDetails = "";
                LastExtraInfo = "";
            }
            if (StatusChangedEvent != null) {
                OnStatusChangedEventArgs Args;
                if (CurrentStatus == Definitions.Status.OK && SaveErrorNo == 0) {
                    Args = new OnStatusChangedEventArgs(Verbosity, InternalModule.ModuleName, MethodName, ExtraInfo, false, MessageNo, Ex);
                }
                else {
                    Args = new OnStatusChangedEventArgs(Verbosity, InternalModule.ModuleName, MethodName, ExtraInfo, true, MessageNo, Ex);
                }
                StatusChangedEvent(this, Args);
            }
        }

        /// <summary>
        /// At LogLevel 0, Low entries are dropped and High ones are kept. Each entry gets the short
        /// date and an HH:mm:ss time and is appended under LogTraceLock. Nothing is written while
        /// the error log is null.
        /// </summary>
        private void LOG(Verb Verbosity, string LogText) {
            if (LogLevel == 0 && Verbosity == Verb.Low) { return; }
            if (ModuleManagerLogFile != null) {
                LogText = DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + ": " + LogText + "\r\n";
                lock (LogTraceLock) {ModuleManagerLogFile.FileWrite(LogText, true);}
            }
        }

        public bool LatestDriveExists() {
            // An empty UNCBackupPath means no network backup path is set.
            if (UNCBackupPath != "") {
                return Directory.Exists(UNCBackupPath);
            }
            else {
                // Without a UNC backup path, the root of the first include's latest destination is
                // checked, e.g. "E:\" from "E:\Backup\Docs", or the mount point "/mnt/backup". This
                // needs at least one include.
                return Directory.Exists(Hardware.GetDriveRoot(InternalModule.IncludeList[0].LatestDestPath));
            }
        }

        /// <summary>
        /// Returns true only when no snapshot has succeeded yet. Once one has, it returns false
        /// whether or not the cached master file is found. The branch for a missing file only logs
        /// the paths it checked, so it needs at least one include.
        /// </summary>
        public Boolean FirstTime() {
            if (FoundOneSnapshotSuccess) {
                if (XMLMasterFile.CachedMasterFileExists(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder))) {
                    return false;
                }
                else {
                    string upperStr = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
                    if (upperStr != "") {
                        // Cuts the last path part. For example, "E:\Backup\Docs" becomes
                        // "E:\Backup", and the brand subfolder and master file name are then
                        // added. A path without '\' makes LastIndexOf return -1, and Substring
                        // then throws.
                        upperStr = upperStr.Substring(0, upperStr.LastIndexOf(@"\"));
                        upperStr = upperStr + (upperStr.EndsWith(@"\") ? "" : @"\") + ProductBrandManager.FENRIRO_SUBDIR + @"\" + XMLMasterFile.GetMasterFileName();
                        // If the master file is not under the brand subfolder, the same folder
                        // with DATA_DIR is logged instead.
                        if (!File.Exists(upperStr)) {
                            upperStr = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder);
                            upperStr = upperStr.Substring(0, upperStr.LastIndexOf(@"\"));
                            upperStr = upperStr + (upperStr.EndsWith(@"\") ? "" : @"\") + FileNames.Default.DATA_DIR + @"\" + XMLMasterFile.GetMasterFileName();
                        }
                        LOG(Verb.High, "First time because file does not exist: " + upperStr);
                    }
                    LOG(Verb.High, "First time because destpath does not exist");
                    return false;
                }
            }
            LOG(Verb.High, "First time because FoundOneSnapshotSuccess = false");
            return true;
        }
    }
}
