/*
 * Compares a source folder tree with its backup copy and raises Created, Changed and Deleted
 * events through WormWatcher_GeneralChange. It also moves the module log into a closed file, using
 * a temporary log to collect writes while the move runs, and replays skipped files. ChangedCreated
 * folds one logged event into SortedChangeList, ToAddToLogLater and TempEntries, and CheckRenames
 * scans a copy of the log for folder renames that reuse a path. The methods share TreeViewChanges,
 * TopLevelRenames, OldPath, WriteToTemp, ModuleLogFile and TempLogFile, and use FileWriteLock
 * wherever the log file is switched or copied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Fenriro.Common;
using System.Windows.Forms;
using Definitions = Fenriro.Common.Definitions;

namespace Fenriro.Engine
{
    /// <summary>
    /// A module manager thread for a single module
    /// </summary>
    public partial class ModuleManager
    {
        /// <summary>
        /// Walks one source folder and its subfolders against the backup folder at Destination,
        /// raising one event per difference. DoIncludes is true only on a top-level call, and every
        /// recursive call passes false. IsSourceFAT is only logged and passed down. Files are
        /// handled before subfolders, and subfolders before deletions.
        /// </summary>
        private void CompareFolder(string Source, string Destination, bool DoIncludes, bool IsSourceFAT)
        {
            Verb theVerb = Verb.Low;
            LOG(theVerb, "Comparing " + Source + " to " + Destination + ". Do Includes = " + DoIncludes.ToString());
            // Once an Include path (without its final slash) occurs anywhere in Source,
            // case-insensitively, every branch inside returns. The exclude and compare steps below
            // then run for that call only through a recursive call. If no Include matches, the
            // method falls through to the excludes.
            if (DoIncludes)
            {
                LOG(Verb.Low, "Doing includes");
                foreach (XMLIncludeExcludeWithAction tvi in TreeViewChanges)
                {
                    if (tvi.Action == Definitions.TreeViewChanges.Include)
                    {
                        LOG(Verb.Low, "Found: " + tvi.Include.Path);
                        if (Source.IndexOf(WhCopyUtilities.RemoveFinalSlashFromPath(tvi.Include.Path), StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            LOG(Verb.Low, "Source is part of a new include!");
                            // Keyed by the UnInclude path. A second UnInclude with the same path
                            // makes Add throw ArgumentException, and nothing in this block catches
                            // it.
                            SortedList<string, string> NewSourceDestinations = new SortedList<string, string>();
                            LOG(Verb.Low, "Checking if new folder is parent of previously included folder");
                            foreach (XMLIncludeExcludeWithAction tvi2 in TreeViewChanges)
                            {
                                if (tvi2.Action == Definitions.TreeViewChanges.UnInclude)
                                {
                                    LOG(Verb.Low, "Checking unincluded action: " + tvi2.Include.Path);
                                    // Matches UnInclude folders whose path contains the new
                                    // include's path, which places them inside the newly included
                                    // folder.
                                    if (tvi2.Include.Path.IndexOf(tvi.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        LOG(Verb.Low, "It is a parent of an old include");
                                        // Strips Source from the old include's path and keeps the
                                        // tail for the backup side. Example: Source "C:\Data" and
                                        // UnInclude "C:\Data\Old" give "\Old", which maps to
                                        // Destination + "\Old".
                                        string NewFolder = tvi2.Include.Path.Replace(Source, "");
                                        NewSourceDestinations.Add(tvi2.Include.Path,
                                            Destination + NewFolder);
                                    }
                                }
                            }
                            // When older includes lie inside the new one, only those folders are
                            // compared, without include handling, and the rest of Source is left
                            // out of this call.
                            if (NewSourceDestinations.Count > 0)
                            {
                                LOG(Verb.Low, "Found " + NewSourceDestinations.Count.ToString() + " NewSourceDestinations");
                                foreach (KeyValuePair<string, string> kvp in NewSourceDestinations)
                                {
                                    CompareFolder(kvp.Key, kvp.Value, false, IsSourceFAT);
                                }
                                return;
                            }
                            LOG(Verb.Low, "Check if folder is a child of previous include (and not an unexclude!)");
                            // Otherwise checks whether Source itself lies inside a folder that was
                            // included before.
                            foreach (XMLIncludeExcludeWithAction cur in TreeViewChanges)
                            {
                                if (cur.Action == Definitions.TreeViewChanges.UnInclude)
                                {
                                    LOG(Verb.Low, "Checking agains unincluded folder: " + cur.Include.Path);
                                    if (Source.IndexOf(cur.Include.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        LOG(Verb.Low, "It is a child. Check unexcluded...");
                                        //this source is a child of a parent unincluded folder, but range still may have been unexcluded
                                        //so check for this
                                        foreach (XMLIncludeExcludeWithAction cur2 in TreeViewChanges)
                                        {
                                            if (cur2.Action == Definitions.TreeViewChanges.UnExclude)
                                            {
                                                LOG(Verb.Low, "Checking against: " + cur2.Exclude.Path);
                                                string Src = Source;
                                                // Adds a slash to Source only when the unexclude
                                                // path ends with one, so "C:\A" still matches
                                                // "C:\A\".
                                                if (cur2.Exclude.Path.EndsWith("\\"))
                                                {
                                                    Src = WhCopyUtilities.AddFinalSlashToPath(Src);
                                                }
                                                // Only whole-folder unexcludes count, meaning those
                                                // with an empty FileFilter. Source inside one is not
                                                // compared at all.
                                                if (Src.IndexOf(cur2.Exclude.Path, StringComparison.OrdinalIgnoreCase) >= 0 && cur2.Exclude.FileFilter == "")
                                                {
                                                    LOG(Verb.Low, "Part of unexclude");
                                                    return;
                                                }
                                            }
                                        }
                                        // Source sits under an earlier include but under no
                                        // unexclude, so it is compared once with DoIncludes false.
                                        // That call skips this block and runs the excludes and the
                                        // compare.
                                        CompareFolder(Source, Destination, false, IsSourceFAT);
                                        return;
                                    }
                                }
                            }
                            // Source matched an include but lies under no earlier include, so
                            // nothing is compared.
                            return;
                        }
                    }
                }
            }
            LOG(Verb.Low, "Doing excludes");
            // An excluded folder gets no events, and neither does any of its subfolders, because
            // recursion starts from here.
            if (WhCopyUtilities.ExcludeEntry(Source, InternalModule.ExcludeList))
            {
                LOG(Verb.Low, "Folder is excluded... skipping check");
                return;
            }
            LOG(Verb.Low, "Checking previous excludes (Unexcluded)");
            // Skips Source when it equals the path of a whole-folder UnExclude exactly. This
            // comparison is case-sensitive, unlike the include checks above.
            foreach (XMLIncludeExcludeWithAction tv in TreeViewChanges)
            {
                if (tv.Action == Definitions.TreeViewChanges.UnExclude)
                {
                    string S = Source;
                    // Aligns the trailing slash with the exclude path before comparing. Example:
                    // Source "C:\A" against "C:\A\" becomes "C:\A\" and matches.
                    if (!Source.EndsWith("\\"))
                    {
                        S = Source + (tv.Exclude.Path.EndsWith("\\") ? "\\" : "");
                    }
                    if (tv.Exclude.FileFilter == "" && tv.Exclude.Path == S)
                    {
                        LOG(Verb.Low, "Folder is an unexclude... skipping check");
                        return;
                    }
                }
            }
            string TodoSource = Source;
            for (int i = TopLevelRenames.Count - 1; i > -1; i--)
            {
                LOG(Verb.High, "Checking against TopLevelRename: " + TopLevelRenames.Keys[i] + ", " + TopLevelRenames.Values[i]);
                if (WhCopyUtilities.RemoveFinalSlashFromPath(TopLevelRenames.Values[i]) == WhCopyUtilities.RemoveFinalSlashFromPath(TodoSource))
                {
                    TodoSource = WhCopyUtilities.RemoveFinalSlashFromPath(TopLevelRenames.Keys[i]);
                    LOG(Verb.High, "Modified source to " + TodoSource);
                }
            }
            if (Source.Length > 3)
            {
                Destination = Destination.Replace(Source.Substring(3), TodoSource.Substring(3));
            }
            LOG(Verb.Low, "Destination: " + Destination);

            // Any exception below is only logged at the catch, and events already raised for this
            // folder stay raised.
            try
            {
                // Set when the backup folder is missing. Every non-excluded file is then reported
                // as Created, and no deletions are looked for.
                bool NewFolder = false;
                // Trailing separators are added only after the rename mapping, because the file
                // and folder names below are joined straight onto these paths. A folder of an
                // include saved with '/' ("/data/Docs/") already ends with one. The events below
                // take Source as their folder, so their paths keep the include's own separator.
                if (!Destination.EndsWith("\\") && !Destination.EndsWith("/"))
                {
                    Destination += Path.DirectorySeparatorChar;
                }
                if (!Source.EndsWith("\\") && !Source.EndsWith("/"))
                {
                    Source += Path.DirectorySeparatorChar;
                }
                // Backup entries are later looked up as Destination plus the bare file name. A
                // source file therefore matches only when the backup keys have that same form.
                Dictionary<string, WhCopyUtilities.FileCompareData> Files = WhCopyUtilities.Win32GetFilePatternAndTimes(Source, "*");
                Dictionary<string, WhCopyUtilities.FileCompareData> BackupFiles = null;
                List<string> Dirs = WhCopyUtilities.Win32GetDirectories(Source);
                List<string> BackupDirs = null;
                // Backup listings are read only when the backup folder exists. Otherwise
                // BackupDirs and BackupFiles stay null, and the deletion passes below are skipped.
                if (WhCopyUtilities.DirectoryExists(Destination))
                {
                    BackupDirs = WhCopyUtilities.Win32GetDirectories(Destination);
                    BackupFiles = WhCopyUtilities.Win32GetFilePatternAndTimes(Destination, "*");
                }
                else
                {
                    NewFolder = true;
                    // Reports the folder itself as Created, dated by its creation time. The
                    // trailing backslash on the name marks it as a folder, which ChangedCreated
                    // tests with EndsWith("\\").
                    WormWatcher_GeneralChange(WhCopyUtilities.GetDirectoryCreationTimeWrapper(Source),
                        new FileSystemEventArgs(WatcherChangeTypes.Created, WhCopyUtilities.PathGetDirectoryName(Source), WhCopyUtilities.PathGetFileName(Source) + "\\"));
                }
                OldPath = "";
                // Excluded files are skipped entirely. They are not counted by type, not reported
                // and not added to Progress.
                foreach (KeyValuePair<string, WhCopyUtilities.FileCompareData> kvp in Files)
                {
                    string key = kvp.Key;
                    if (!WhCopyUtilities.ExcludeEntry(key, InternalModule.ExcludeList))
                    {
                        // The first type that matches wins, so each file raises at most one
                        // counter.
                        if (WhCopyUtilities.IsWordFile(key))
                        {
                            ModuleFileCounts.WordCount += 1;
                        }
                        else if (WhCopyUtilities.IsExcelFile(key))
                        {
                            ModuleFileCounts.ExcelCount += 1;
                        }
                        else if (WhCopyUtilities.IsPowerPointFile(key))
                        {
                            ModuleFileCounts.PowerPointCount += 1;
                        }
                        else if (WhCopyUtilities.IsPictureFile(key))
                        {
                            ModuleFileCounts.PictureCount += 1;
                        }
                        else if (WhCopyUtilities.IsMusicFile(key))
                        {
                            ModuleFileCounts.MusicCount += 1;
                        }
                        // Checked once per file. An abort ends the whole call at once, so later
                        // files, subfolders and deletions in this folder are not reported.
                        if (AbortCheck)
                        {
                            return;
                        }
                        if (!NewFolder)
                        {
                            string BackupFN = Destination + WhCopyUtilities.PathGetFileName(key);
                            // No file of that name in the backup folder, so it is reported as
                            // Created with its own modification time.
                            if (!BackupFiles.ContainsKey(BackupFN))
                            {
                                WormWatcher_GeneralChange(WhCopyUtilities.FileTime2DateTime(kvp.Value.FileTime),
                                    new FileSystemEventArgs(WatcherChangeTypes.Created, Source, WhCopyUtilities.PathGetFileName(key)));
                            }
                            else
                            {
                                long SourceFileSize = 0;
                                long BackupFileSize = 0;
                                DateTime SourceDateTime = WhCopyUtilities.FileTime2DateTime(kvp.Value.FileTime);
                                DateTime DestinationDateTime = WhCopyUtilities.FileTime2DateTime(BackupFiles[BackupFN].FileTime);
                                // Both times are cut to whole seconds, so sub-second parts never
                                // count as a change.
                                SourceDateTime = new DateTime(SourceDateTime.Year, SourceDateTime.Month, SourceDateTime.Day, SourceDateTime.Hour, SourceDateTime.Minute, SourceDateTime.Second);
                                DestinationDateTime = new DateTime(DestinationDateTime.Year, DestinationDateTime.Month, DestinationDateTime.Day, DestinationDateTime.Hour, DestinationDateTime.Minute, DestinationDateTime.Second);
                                bool Add = false;
                                // Differences of 2 seconds or less count as the same time and
                                // raise nothing.
                                double dDiff = System.Math.Abs(SourceDateTime.Subtract(DestinationDateTime).TotalSeconds);
                                if (dDiff > 2)
                                {
                                    // A gap above 90100 seconds always counts as a change,
                                    // whatever the sizes.
                                    if (dDiff > 90100)
                                    {
                                        LOG(Verb.Low, "Changed on FAT file detected (1): " + IsSourceFAT.ToString() + ", " + IsBackupDeviceFAT.ToString() +
                                            ", " + key + ", " + BackupFN + ", " + SourceDateTime.ToString() + ", " + DestinationDateTime.ToString());
                                        Add = true;
                                    }
                                    else
                                    {
                                        bool DefQueueAdd = false;
                                        // Rounds the gap to the nearest multiple of 1800 seconds,
                                        // using Math.Round's default round-half-to-even. Example:
                                        // 3601 s gives 2.0006, so m is 2 and difference is 1. That
                                        // falls within 2, so only the sizes decide. 1000 s gives m
                                        // = 1 and difference -800, so the file is reported as
                                        // changed.
                                        double d2880Div = dDiff / 1800;
                                        int m = (int)System.Math.Round(d2880Div, 0);
                                        double difference = dDiff - (m * 1800);
                                        if (System.Math.Abs(difference) <= 2)
                                        {
                                            DefQueueAdd = true;
                                        }
                                        if (DefQueueAdd)
                                        {
                                            SourceFileSize = kvp.Value.FileSize;
                                            BackupFileSize = BackupFiles[BackupFN].FileSize;
                                            // A gap close to a multiple of 1800 seconds is treated
                                            // as a change only when the file sizes differ.
                                            if (SourceFileSize != BackupFileSize)
                                            {
                                                LOG(Verb.Low, "Changed on FAT file detected (2): " + IsSourceFAT.ToString() + ", " + IsBackupDeviceFAT.ToString() +
                                                    ", " + key + ", " + BackupFN + ", " + SourceDateTime.ToString() + ", " + DestinationDateTime.ToString() +
                                                    ", " + SourceFileSize.ToString() + ", " + BackupFileSize.ToString());
                                                Add = true;
                                            }
                                        }
                                        else
                                        {
                                            LOG(Verb.Low, "Changed on FAT file detected (3): " + IsSourceFAT.ToString() + ", " + IsBackupDeviceFAT.ToString() +
                                                ", " + key + ", " + BackupFN + ", " + SourceDateTime.ToString() + ", " + DestinationDateTime.ToString());
                                            Add = true;
                                        }
                                    }
                                }
                                if (Add)
                                {
                                    WormWatcher_GeneralChange(WhCopyUtilities.FileTime2DateTime(kvp.Value.FileTime),
                                        new FileSystemEventArgs(WatcherChangeTypes.Changed, Source, WhCopyUtilities.PathGetFileName(key)));
                                }
                                // Matched backup entries are removed. Whatever remains in
                                // BackupFiles after this loop has no source file and is checked
                                // for deletion below.
                                BackupFiles.Remove(BackupFN);
                            }
                        }
                        else
                        {
                            WormWatcher_GeneralChange(WhCopyUtilities.FileTime2DateTime(kvp.Value.FileTime),
                                new FileSystemEventArgs(WatcherChangeTypes.Created, Source, WhCopyUtilities.PathGetFileName(key)));
                        }
                        // Counts each non-excluded file handled, whether or not an event was
                        // raised.
                        Progress[0]++;
                    }
                }
                // Each subfolder is compared recursively, with its backup path built from this
                // folder's Destination. Each call repeats the exclude checks for its own
                // subfolder.
                foreach (string dir in Dirs)
                {
                    CompareFolder(WhCopyUtilities.AddFinalSlashToPath(dir),
                        WhCopyUtilities.AddFinalSlashToPath(Destination) + WhCopyUtilities.PathGetFileName(dir), false, IsSourceFAT);
                }
                // A backup subfolder whose name no longer exists under Source is reported as
                // Deleted. It gets DateTime.MinValue as its time and a trailing backslash to mark
                // it as a folder.
                if (BackupDirs != null)
                {
                    foreach (string backupDir in BackupDirs)
                    {
                        if (AbortCheck)
                        {
                            return;
                        }
                        if (backupDir == "" || backupDir == null)
                        {
                            continue;
                        }
                        // Source already ends with a separator here, so the name is joined on
                        // directly.
                        string BackupDirName = Source + WhCopyUtilities.PathGetFileName(backupDir);
                        if (!WhCopyUtilities.DirectoryExists(BackupDirName))
                        {
                            WormWatcher_GeneralChange(DateTime.MinValue,
                                new FileSystemEventArgs(WatcherChangeTypes.Deleted, Source,
                                WhCopyUtilities.PathGetFileName(BackupDirName) + "\\"));
                        }
                    }
                }
                // Only backup files left unmatched by the file loop remain here.
                if (BackupFiles != null)
                {
                    foreach (KeyValuePair<string, WhCopyUtilities.FileCompareData> kvp in BackupFiles)
                    {
                        string key = kvp.Key;
                        if (AbortCheck)
                        {
                            return;
                        }
                        string BackupFN = Source + WhCopyUtilities.PathGetFileName(key);
                        // The disk is checked again before a deletion is reported, and names
                        // ending in ".csdsig" are never reported as deleted.
                        if (!File.Exists(BackupFN) && !key.EndsWith(".csdsig"))
                        {
                            WormWatcher_GeneralChange(DateTime.MinValue,
                                new FileSystemEventArgs(WatcherChangeTypes.Deleted, Source,
                                WhCopyUtilities.PathGetFileName(BackupFN)));
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                LOG(Verb.High, "EXCEPTION: " + Ex.Message + Ex.StackTrace);
            }
        }

        //rotate log file (check validity etc)
        public bool RotateLogFile()
        {
            bool returner = true;
            try
            {
                TempLogFile = new WhLogFile();
                // The temporary log lives in the master path and is named after the module.
                TempLogFile.FileName = XMLMasterFile.GetMasterPath() + "\\" + InternalModule.ModuleName + "_temp.dat";
                // When FileOpen returns true, status 4000 is reported and the method returns true.
                // The finally block still runs on it.
                if (TempLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read))
                {
                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Definitions.Status.None, 4000, null);
                    return returner;
                }
                OldPath = "";
                // The flag and the counter are set under FileWriteLock, the same lock held later
                // while the temporary contents are copied back and the flag is cleared.
                lock (FileWriteLock)
                {
                    WriteToTemp = true;
                    ChangeCount = 0;
                }
                Thread.Sleep(10);
                ModuleLogFile.FileClose();
                bool CopyDone = true;
                try
                {
                    // Overwrites any earlier file at ClosedFileName.
                    File.Copy(ModuleLogFile.FileName, ClosedFileName, true);
                }
                catch (Exception CopyEx)
                {
                    LOG(Verb.High, "CANNOT COPY LOG FILE: " + CopyEx.Message + ", " + CopyEx.StackTrace);
                    CopyDone = false;
                }
                bool return_value = false;
                // The copy failed or did not produce the closed file, so the current log is
                // reopened to carry on. If even that fails, the watcher is stopped.
                if (!CopyDone || !File.Exists(ClosedFileName))
                {
                    // If FileOpen returns true here, the watcher is stopped, the module is marked
                    // Stopped, WriteToTemp is cleared and status 4006 is reported. Otherwise
                    // status 4001 is reported and the temporary entries are still appended below.
                    if (ModuleLogFile.FileOpen(false, FileAccess.ReadWrite, FileShare.Read))
                    {
                        WormWatcherStop();
                        ModuleStatus = Definitions.Status.Stopped;
                        WriteToTemp = false;
                        UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Definitions.Status.None, 4006, null);
                        return returner;
                    }
                    UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Definitions.Status.None, 4001, null);
                }
                else
                {
                    // Marks the copy as done, which later makes the method return false.
                    return_value = true;
                    Thread.Sleep(100);
                    // Up to three FileOpen attempts are made, two seconds apart, with the last one
                    // allowing ReadWrite sharing. Only when all three return true is the module
                    // stopped with status 4007.
                    if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read))
                    {
                        Thread.Sleep(2000);
                        if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.Read))
                        {
                            Thread.Sleep(2000);
                            if (ModuleLogFile.FileOpen(true, FileAccess.ReadWrite, FileShare.ReadWrite))
                            {
                                WormWatcherStop();
                                ModuleStatus = Definitions.Status.Stopped;
                                WriteToTemp = false;
                                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Definitions.Status.None, 4007, null);
                                return returner;
                            }
                        }
                    }
                }
                Thread.Sleep(10);
                Thread.Sleep(10);
                // Copies the temporary log back in 4096-byte blocks. cntRead is passed by ref, and
                // its value after each read decides both how much is written and whether the loop
                // goes on.
                byte[] cBuffer = new byte[4096];
                int cntRead = 4096;
                lock (FileWriteLock)
                {
                    // Cleared inside the lock, so the flag flip and the copy-back are one step for
                    // anything else that takes FileWriteLock.
                    WriteToTemp = false;
                    // Rewinds to the start before reading and flushes pending writes so they are
                    // included.
                    TempLogFile.FileSeek(SeekOrigin.Begin);
                    TempLogFile.FlushFile();
                    // A short read ends the loop. Example: 9000 bytes are read as 4096, 4096 and
                    // 808. With exactly 8192 bytes, the third read returns 0 and writes nothing.
                    while (cntRead >= 4096)
                    {
                        TempLogFile.FileRead(ref cBuffer, ref cntRead);
                        if (cntRead > 0)
                        {
                            ModuleLogFile.FileWrite(cBuffer, cntRead);
                        }
                    }
                }
                ModuleLogFile.FlushFile();
                // Only the branch where the copy to ClosedFileName succeeded returns false.
                if (return_value)
                {
                    return false;
                }
            }
            catch (Exception Ex)
            {
                // Any exception is reported as status 4002 with the exception, and the method
                // returns true.
                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Definitions.Status.None, 4002, Ex);
                return returner;
            }
            finally
            {
                // Cleanup failures are only logged and never change the result.
                try
                {
                    TempLogFile.FileClose();
                    File.Delete(TempLogFile.FileName);
                }
                catch (Exception Ex)
                {
                    LOG(Verb.High, "CANNOT DELETE TEMP LOG FILE: " + Ex.Message + ", " + Ex.StackTrace);
                }
            }
            return returner;
        }
        /// <summary>
        /// Raises the saved event of each skipped file again through WormWatcher_GeneralChange,
        /// with that file's last modification time. It returns false when the loop completes and
        /// true when any exception is thrown. The list itself is not cleared here.
        /// </summary>
        public bool ReaddSkippedFiles()
        {
            try
            {
                // An empty list is only logged. The loop then does nothing, and the method returns
                // false.
                if (SkippedFiles.Count == 0)
                {
                    LOG(Verb.Low, "No skipped files");
                }
                foreach (SkippedFile sf in SkippedFiles)
                {
                    LOG(Verb.Low, "Re-adding skipped file " + sf.FSEvent.FullPath);
                    WormWatcher_GeneralChange(sf.LastModTime, sf.FSEvent);
                }
            }
            catch
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Folds one logged Created, Changed or Deleted event into the pending change state.
        /// SortedChangeList holds a single entry per path, and the latest event replaces the
        /// earlier one. ToAddToLogLater is re-added so it keeps the newest time. Each recorded
        /// event is also added to TempEntries. A path ending in "\" is handled as a folder.
        /// TotalSize grows by a file's size only the first time that path is seen.
        /// </summary>
        private void ChangedCreated(string ReadLine, string Type, DateTime _DateTime,
            ref long TotalSize, bool AddTotalSize, ref Dictionary<string, DateTime> ToAddToLogLater)
        {
            if (!ReadLine.EndsWith("\\"))
            {
                // A file still on disk is stored with its current size under the given type,
                // replacing any earlier entry.
                if (WhCopyUtilities.FileExists(ReadLine))
                {
                    LOG(Verb.Low, "File Exists: " + ReadLine);
                    long FileSize = WhCopyUtilities.Win32GetFileSize(ReadLine);
                    if (SortedChangeList.ContainsKey(ReadLine))
                    {
                        SortedChangeList.Remove(ReadLine);
                    }
                    SortedChangeList.Add(ReadLine, new ListEntry(Type, FileSize, ""));
                    // The size is added only for a path not yet in ToAddToLogLater. Example: two
                    // Changed lines for a 100-byte file add 100 once. The second line finds the
                    // key, removes it and re-adds it without adding to the total.
                    if (ToAddToLogLater.ContainsKey(ReadLine))
                    {
                        ToAddToLogLater.Remove(ReadLine);
                    }
                    else if (AddTotalSize)
                    {
                        TotalSize += FileSize;
                    }
                    ToAddToLogLater.Add(ReadLine, _DateTime);
                    TempEntries.AddLogEntry(Type, ReadLine, "", 0, _DateTime);
                    return;
                }
                // A missing path without a trailing slash may have been a folder. Every entry
                // whose key contains the path plus "\" is dropped, except a Renamed entry for
                // exactly that folder.
                if (Type == "Deleted")
                {
                    List<string> toRemove = new List<string>();
                    string rl = ReadLine + "\\";
                    foreach (KeyValuePair<string, ListEntry> kvp in SortedChangeList)
                    {
                        if (kvp.Key.Contains(rl))
                        {
                            if (!(kvp.Key == rl && kvp.Value.Type == "Renamed"))
                            {
                                toRemove.Add(kvp.Key);
                            }
                        }
                    }
                    foreach (string tb in toRemove)
                    {
                        SortedChangeList.Remove(tb);
                    }
                    // Remove on a key that is absent just returns false, so a fresh Deleted entry
                    // is always added after it.
                    SortedChangeList.Remove(ReadLine);
                    SortedChangeList.Add(ReadLine, new ListEntry(Type, 0, ""));
                    if (ToAddToLogLater.ContainsKey(ReadLine))
                    {
                        ToAddToLogLater.Remove(ReadLine);
                    }
                    ToAddToLogLater.Add(ReadLine, _DateTime);
                    TempEntries.AddLogEntry(Type, ReadLine, "", 0, _DateTime);
                }
                else
                {
                    // When a path already recorded as Deleted arrives as Changed, the deletion is
                    // kept and nothing is recorded, not even in TempEntries. Any other event
                    // replaces the entry with size 0.
                    if (SortedChangeList.ContainsKey(ReadLine))
                    {
                        ListEntry le;
                        if (SortedChangeList.TryGetValue(ReadLine, out le) && (le.Type == "Deleted" && Type == "Changed"))
                        {
                            return;
                        }
                        SortedChangeList.Remove(ReadLine);
                    }
                    SortedChangeList.Add(ReadLine, new ListEntry(Type, 0, ""));
                    if (ToAddToLogLater.ContainsKey(ReadLine))
                    {
                        ToAddToLogLater.Remove(ReadLine);
                    }
                    ToAddToLogLater.Add(ReadLine, _DateTime);
                    TempEntries.AddLogEntry(Type, ReadLine, "", 0, _DateTime);
                }
            }
            else
            {
                // A deleted folder drops every entry whose key contains the folder path, which
                // covers its contents and its own slash form, but keeps a Renamed entry for
                // exactly that folder. Example: deleting "C:\D\" removes "C:\D\x.txt" and stores
                // "C:\D" as Deleted.
                if (Type == "Deleted")
                {
                    List<string> toRemove = new List<string>();
                    foreach (KeyValuePair<string, ListEntry> kvp in SortedChangeList)
                    {
                        if (kvp.Key.Contains(ReadLine))
                        {
                            if (!(kvp.Key == ReadLine && kvp.Value.Type == "Renamed"))
                            {
                                toRemove.Add(kvp.Key);
                            }
                        }
                    }
                    foreach (string tb in toRemove)
                    {
                        SortedChangeList.Remove(tb);
                    }
                    // Deleted folders are stored without the trailing slash, the same form a
                    // missing path takes in the file branch above.
                    string fn = WhCopyUtilities.RemoveFinalSlashFromPath(ReadLine);
                    SortedChangeList.Remove(fn);
                    SortedChangeList.Add(fn, new ListEntry(Type, 0, ""));
                    if (ToAddToLogLater.ContainsKey(fn))
                    {
                        ToAddToLogLater.Remove(fn);
                    }
                    ToAddToLogLater.Add(fn, _DateTime);
                    TempEntries.AddLogEntry(Type, fn, "", 0, _DateTime);
                }
                else if (Type == "Created")
                {
                    //delete treeviewchange folder so that new file+folder entry is submitted to excludes check... not strictly necessary, but neater
                    ListEntry le;
                    // The slash-less form of the folder is dropped before the folder is stored
                    // with its slash, so one folder never holds two keys. For a folder event that
                    // is neither Deleted nor Created, nothing is recorded.
                    if (SortedChangeList.TryGetValue(WhCopyUtilities.RemoveFinalSlashFromPath(ReadLine), out le))
                    {
                        SortedChangeList.Remove(WhCopyUtilities.RemoveFinalSlashFromPath(ReadLine));
                    }
                    if (SortedChangeList.ContainsKey(ReadLine))
                    {
                        SortedChangeList.Remove(ReadLine);
                    }
                    SortedChangeList.Add(ReadLine, new ListEntry(Type, 0, ""));
                    if (ToAddToLogLater.ContainsKey(ReadLine))
                    {
                        ToAddToLogLater.Remove(ReadLine);
                    }
                    ToAddToLogLater.Add(ReadLine, _DateTime);
                    TempEntries.AddLogEntry(Type, ReadLine, "", 0, _DateTime);
                }
            }
        }

        /// <summary>
        /// Reads a copy of the module log line by line. Each line has the form event&gt;[old
        /// path&gt;]path&gt;time. It returns Fail when a folder rename (a path ending in "\")
        /// reuses a path or old path already seen in an earlier folder rename. It returns Success
        /// otherwise, including for an empty log. Any exception reports status 4003 and returns
        /// Fail.
        /// </summary>
        public Definitions.ReturnResult CheckRenames()
        {
            LOG(Verb.Low, "Check Renames...");
            TextReader tr = null;
            try
            {
                //create a temp file from which to read, to prevent concurrency problems
                lock (FileWriteLock)
                {
                    // The copy is taken under FileWriteLock so that no write is in progress during
                    // the copy. All reading then works from the copy.
                    File.Copy(ModuleLogFile.FileName, ModuleLogFile.FileName + ".tempfile", true);
                }
                tr = new StreamReader(ModuleLogFile.FileName + ".tempfile");
                List<string> FoldersRenamedAlready = new List<string>();
                string readLine;
                string eventName, oldpath = null;
                try
                {
                    readLine = tr.ReadLine();
                    // A first line that is empty or missing ends the scan with Success, whatever
                    // follows it.
                    if (readLine == null || readLine == "")
                    {
                        LOG(Verb.Low, "No changes found (1)");
                        return Definitions.ReturnResult.Success;
                    }
                }
                catch
                {
                    LOG(Verb.Low, "No changes found (2)");
                    return Definitions.ReturnResult.Success;
                }
                do
                {
                    // Lines without '>' are skipped.
                    if (readLine.IndexOf('>') >= 0)
                    {
                        eventName = readLine.Substring(0, readLine.IndexOf('>'));
                        if (eventName != null && eventName != "")
                        {//check for this because the file might not have been completely written
                            readLine = readLine.Remove(0, readLine.IndexOf('>') + 1);
                            // Example: "Renamed>C:\Old\>C:\New\>" followed by the time gives
                            // eventName "Renamed" and oldpath "C:\Old\", and leaves "C:\New\>"
                            // plus the time in readLine.
                            if (eventName == "Renamed")
                            {
                                //without a further '>' there is no oldpath, and the entry is skipped below
                                if (readLine.IndexOf('>') != -1)
                                {
                                    oldpath = readLine.Substring(0, readLine.IndexOf('>'));
                                    readLine = readLine.Remove(0, readLine.IndexOf('>') + 1);
                                }
                            }
                            else
                            {
                                oldpath = "";
                            }
                            if (readLine.IndexOf('>') != -1)
                            {
                                //filename= part included in some old entries, so...
                                string remainder = readLine.Substring(0, readLine.IndexOf('>'));
                                readLine = readLine.Remove(0, readLine.IndexOf('>') + 1);
                                // Text that does not parse as a date throws FormatException, and
                                // the outer catch turns it into Fail.
                                DateTime dt = DateTime.Parse(readLine);
                                readLine = remainder;
                                if (eventName == "Renamed" && readLine.EndsWith("\\"))
                                {
                                    //already renamed (must've deleted then re-renamed to another place)
                                    if (FoldersRenamedAlready.Contains(readLine) || FoldersRenamedAlready.Contains(oldpath))
                                    {
                                        return Definitions.ReturnResult.Fail;
                                    }
                                    // Both names are recorded. Example: renaming A\ to B\ and then
                                    // B\ to C\ fails on the second line, because its old path B\
                                    // is already listed.
                                    FoldersRenamedAlready.Add(readLine);
                                    FoldersRenamedAlready.Add(oldpath);
                                }
                            }
                        }
                    }
                    // Reading stops when ReadLine returns null, at the end of the copy.
                    string t = tr.ReadLine();
                    readLine = t;
                } while (readLine != null);
                return Definitions.ReturnResult.Success;
            }
            catch (Exception Ex)
            {
                UpdateStatus(1, MethodInfo.GetCurrentMethod().Name, null, Definitions.Status.None, 4003, Ex);
                return Definitions.ReturnResult.Fail;
            }
            finally
            {
                // Closes the reader before deleting the copy, and any failure here is ignored
                // without changing the result.
                try
                {
                    if (tr != null)
                    {
                        tr.Close();
                    }
                    if (File.Exists(ModuleLogFile.FileName + ".tempfile"))
                    {
                        File.Delete(ModuleLogFile.FileName + ".tempfile");
                    }
                }
                catch
                {
                    //well... bollocks to you! Doesn't really matter anyhow!
                }
            }
        }
    }
}
