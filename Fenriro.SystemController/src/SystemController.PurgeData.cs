/*
 * Removes one backed-up file or folder from a module's backup destination, and answers status and
 * change-list queries about modules. RemoveFileOrFolderCompletely builds the Latest and History
 * target paths and rejects sources with parent segments. It also refuses to start while any module
 * is busy; otherwise it hands a PurgeParameters object to a BackgroundWorker and returns at once.
 * PurgeDataThread_DoWork pauses the module's schedule, deletes the data, subtracts the freed bytes
 * from the results file or GlobalResultsCache, updates metadata and optionally adds an exclusion
 * rule; its finally block always restores the saved schedules. Outcomes travel through the shared
 * PurgeErrors list and PurgeSize field, and completion is signalled through finishedPurge. The
 * remaining methods read xMaster, xStatus, per-module .dat change logs and stored results
 * collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Reflection;
using Fenriro.Common;

namespace Fenriro.SystemController
{
    public partial class SystemController : ISystemController
    {
        /// <summary>
        /// Runs on the worker thread with the PurgeParameters built by
        /// RemoveFileOrFolderCompletely. A deletion failure sets RealFailure and adds a message to
        /// PurgeErrors instead of stopping, so size bookkeeping, metadata and exclusion still run
        /// afterwards. Only an exception that escapes the inner handlers jumps to the outer catch.
        /// </summary>
        private void PurgeDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // e.Argument is the object passed to RunWorkerAsync; the as cast yields null for any
            // other type.
            PurgeParameters Parameters = e.Argument as PurgeParameters;

            try
            {
                // Set when any file deletion or directory removal fails; later it selects which
                // wording the exclusion-failure message uses.
                bool RealFailure = false;

                // Make sure maintenance lock file exists.
                StreamWriter sw = File.CreateText(XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.MAINT_LOCK);
                // File.CreateText creates the lock file or truncates an existing one, and closing
                // the writer at once leaves an empty marker file in the master folder.
                sw.Close();

                // Pause this thread && allow others to remove their data
                LOG("Pausing Modules");
                // With all three permissions false and Persistent false, automatic, manual and
                // restore runs are switched off for this module while its data is deleted.
                // UnpauseModules in the finally block puts back the schedules the caller saved.
                ScheduleSettings SSettings = new ScheduleSettings();
                SSettings.AllowAuto = false;
                SSettings.AllowManual = false;
                SSettings.AllowRestore = false;
                SSettings.Persistent = false;
                SSettings.ModuleName = Parameters.Module.ModuleName;
                MessageEventArgs ME;
                // A failure here is only logged, and the purge goes ahead with the schedule
                // unchanged.
                if (UpdatePermissions(SSettings, out ME) == Definitions.ReturnResult.FAILED)
                {
                    LOG("Cannot update permissions: " + ME.ErrorNumber);
                }
                LOG("Paused Modules");

                // Remove the data from latest and history.
                Int64 LatestSize = 0, HistorySize = 0;
                // A file has one Latest copy plus any number of timestamped History copies found
                // by pattern, while a folder is removed as two whole directory trees.
                if (Parameters.IsFile)
                {
                    // File

                    LOG("Purging File");

                    // Latest:
                    LatestSize = WhCopyUtilities.Win32GetFileSize(Parameters.LatestPath);
                    // The size is read before deletion so it can be subtracted from the recorded
                    // totals afterwards.
                    LOG("FileSize = " + LatestSize.ToString());
                    LOG("Deleting Latest: " + Parameters.LatestPath);
                    // A Latest copy that does not exist is skipped without any error entry.
                    if (WhCopyUtilities.FileExists(Parameters.LatestPath))
                    {
                        try
                        {
                            WhCopyUtilities.FileDelete(Parameters.LatestPath);
                        }
                        catch (Exception ex)
                        {
                            LOG("ENCOUNTERED EXCEPTION Deleting Latest: " + ex.Message + ", " + ex.StackTrace);
                            PurgeErrors.Add("Could not delete file: " + Parameters.LatestPath);
                            RealFailure = true;
                        }
                    }
                    LOG("Deleted Latest");

                    // History:
                    List<string> HistoryFiles = WhCopyUtilities.Win32GetFilePattern_WithFullPattern(WhCopyUtilities.PathGetDirectoryName(Parameters.HistoryPath), WhCopyUtilities.PathGetFileName(Parameters.HistoryPath) + "*");
                    // The search looks in the History file's parent folder for its name followed
                    // by '*', and returns full paths, which the filter below compares with
                    // HistoryPath.
                    LOG("History Files Count = " + HistoryFiles.Count.ToString());

                    // Search the files for mismatches of this path, due to WhCopyUtilities.Win32GetFilePattern_WithFullPattern only searching for a beginning like "\\filename.pst*".
                    LOG("Looking for mismatches");
                    try
                    {
                        // Mismatches are collected first and removed afterwards, because removing
                        // from HistoryFiles inside its own foreach would throw
                        // InvalidOperationException. Example: for ...\report.pst the pattern also
                        // returns ...\report.pst.old plus a timestamp; stripping the timestamp
                        // leaves ...\report.pst.old, which differs from HistoryPath, so that file
                        // is dropped.
                        List<string> nonCompat = new List<string>();
                        foreach (string HistoryFile in HistoryFiles)
                        {
                            if (WhCopyUtilities.RemoveTimeStamp(HistoryFile) != Parameters.HistoryPath)
                            {
                                nonCompat.Add(HistoryFile);
                            }
                        }
                        LOG("Non-matches count = " + nonCompat.Count.ToString());
                        foreach (string removal in nonCompat)
                        {
                            HistoryFiles.Remove(removal);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If filtering throws, the exception is only logged and HistoryFiles keeps
                        // every entry not yet removed; those entries are then sized and deleted
                        // below.
                        LOG("ENCOUNTERED EXCEPTION Removing non-matching file: " + ex.Message + ", " + ex.StackTrace);
                    }

                    // Retrieving file sizes
                    LOG("Getting History FileSizes");
                    // All sizes are summed before any deletion, so HistorySize covers every
                    // matched copy: copies of 100, 120 and 80 bytes give 300.
                    foreach (string Item in HistoryFiles)
                    {
                        HistorySize += WhCopyUtilities.Win32GetFileSize(Item);
                    }
                    LOG("History FileSize = " + HistorySize.ToString());

                    // Deleting files.
                    foreach (string Item in HistoryFiles)
                    {
                        // Each copy is deleted in its own try, so one file that cannot be deleted
                        // does not stop the rest, and each failure gets its own PurgeErrors entry.
                        try
                        {
                            WhCopyUtilities.FileDelete(Item);
                        }
                        catch (Exception ex)
                        {
                            LOG("ENCOUNTERED EXCEPTION Deleting History file: " + Item + ", " + ex.Message + ", " + ex.StackTrace);
                            PurgeErrors.Add("Could not delete file: " + Item);
                            RealFailure = true;
                        }
                    }
                    LOG("Deleted History Files");
                }
                else
                {
                    // Folder

                    LOG("Purging Folder");

                    // Latest:
                    Int64 ItemCount;
                    // Both trees are measured before deleting; ItemCount is an out value the call
                    // requires and is overwritten by every call.
                    LatestSize = WhCopyUtilities.Win32GetDirectorySize(Parameters.LatestPath, false, out ItemCount);
                    HistorySize = WhCopyUtilities.Win32GetDirectorySize(Parameters.HistoryPath, true, out ItemCount);
                    LOG("Sizes to delete = " + LatestSize + ", " + HistorySize);

                    // When a directory is only partly removed, the size left behind is measured
                    // again and subtracted, so LatestSize becomes the bytes actually freed: 500
                    // measured and 200 still present gives 300, which is used both in the message
                    // and in the totals.
                    if (WhCopyUtilities.Win32DeleteDirectory(Parameters.LatestPath) == Definitions.ReturnResult.FAILED)
                    {
                        LOG("CANNOT DELETE DIRECTORY: " + Parameters.LatestPath);
                        LatestSize -= WhCopyUtilities.Win32GetDirectorySize(Parameters.LatestPath, false, out ItemCount);
                        LOG("New Latest size to delete = " + LatestSize);
                        PurgeErrors.Add("Failed to delete " + Parameters.LatestPath + " completely. (" + LatestSize.ToString() + " deleted).");
                        RealFailure = true;
                    }
                    LOG("Deleted " + Parameters.LatestPath);

                    // History:
                    if (WhCopyUtilities.Win32DeleteDirectory(Parameters.HistoryPath) == Definitions.ReturnResult.FAILED)
                    {
                        LOG("CANNOT DELETE DIRECTORY: " + Parameters.HistoryPath);
                        // Same partial-removal accounting as for Latest, applied to the History
                        // tree.
                        HistorySize -= WhCopyUtilities.Win32GetDirectorySize(Parameters.HistoryPath, true, out ItemCount);
                        LOG("New History size to delete = " + HistorySize);
                        PurgeErrors.Add("Failed to delete " + Parameters.HistoryPath + " completely. (" + HistorySize.ToString() + " deleted).");
                        RealFailure = true;
                    }
                    LOG("Deleted " + Parameters.HistoryPath);
                }

                // Update ResultsFile sizes
                Exception ex2;
                // A true return from UpdateLatestAndHistorySize takes the branch that logs and
                // reports a failure and calls GetFullSnapshotList. A false return takes the branch
                // that adjusts the in-memory GlobalResultsCache instead.
                if (XMLResultsCollectionFile.UpdateLatestAndHistorySize(Parameters.Module.ModuleName, LatestSize, HistorySize, out ex2))
                {
                    LOG("CANNOT UPDATE RESULTS FILE: " + ex2.Message + ", " + ex2.StackTrace);
                    PurgeErrors.Add("Could not update size change in backup history. The graph data may not be updated correctly.");
                    GetFullSnapshotList();
                }
                else
                {
                    // Update results cache
                    lock (UpdateResultsCacheLock)
                    {
                        // Holding UpdateResultsCacheLock keeps other users of GlobalResultsCache
                        // from seeing a half-adjusted results list.
                        string ModuleName = Parameters.Module.ModuleName;
                        if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                        {
                            // Walks from the newest result backwards, subtracting the freed bytes
                            // and setting ManualSizeMaintained, and stops after the first SUCCESS
                            // entry, which is itself adjusted. Example: results [SUCCESS, FAILED,
                            // FAILED] at indexes 0 to 2 adjust 2, 1 and 0, while [FAILED, SUCCESS,
                            // FAILED] adjust 2 and 1 and leave 0 untouched.
                            for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                            {
                                GlobalResultsCache[ModuleName].ResultsList[i].SizeOfHistory -= HistorySize;
                                GlobalResultsCache[ModuleName].ResultsList[i].SizeOfLatest -= LatestSize;
                                GlobalResultsCache[ModuleName].ResultsList[i].ManualSizeMaintained = true;
                                if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == Definitions.OperationResults.SUCCESS)
                                    break;
                            }
                        }
                    }
                }
                // PurgeSize was zeroed when the request started and now holds the combined freed
                // bytes, for example 300 + 1200 = 1500.
                PurgeSize = LatestSize + HistorySize;
                LOG("Updated Results");

                // Update the metadata file
                List<string> Errors = new List<string>();
                // The return value and the Errors list are checked separately. The call can return
                // FAILED, add messages to Errors, or both, and each case adds its own PurgeErrors
                // entries. The call also receives the system-controller log stream and
                // LogFileLock.
                if (HistoryFolderManager.RemoveMetaDataEntry(Parameters.LatestPath, Parameters.IsFile, Parameters.Module, Errors, new XMLErrors(), SysContLogFile.FStream, LogFileLock, 1) == Definitions.ReturnResult.FAILED)
                {
                    LOG("Meta Data Update FAILED!");
                    PurgeErrors.Add("Could not update backup version history. The deleted files may not be visualised correctly in the " + ProductBrandManager.BrowserName + " Browser.");
                }
                if (Errors.Count > 0)
                {
                    foreach (string Msg in Errors)
                    {
                        LOG("ERROR WHEN UPDATING META DATA: " + Msg);
                        PurgeErrors.Add("Error while updating versioning data: " + Msg);
                    }
                }
                LOG("Updated Metadata");

                // Mark it as excluded from being processed from its next scheduled run, given that it's included and not excluded AFAIK.
                if (Parameters.ExcludeFromNowOn)
                {
                    // Double check that it's actually included before we do this.
                    bool Included = false;
                    // Origin is the folder that holds the purged item, with a trailing slash: for
                    // the file C:\Docs\a.txt it is C:\Docs\, and for the folder C:\Docs it is
                    // C:\Docs\.
                    string Origin = Parameters.IsFile ? WhCopyUtilities.AddFinalSlashToPath(WhCopyUtilities.PathGetDirectoryName(Parameters.PathToSource)) : WhCopyUtilities.AddFinalSlashToPath(Parameters.PathToSource);
                    foreach (XMLInclude inclusion in Parameters.Module.IncludeList)
                    {
                        LOG("Checking against " + inclusion.Path);
                        // This is a case-insensitive substring match anywhere in Origin, not a
                        // prefix test, so the include C:\Docs\ matches the Origin C:\Docs\Sub\.
                        // The first matching include ends the search.
                        if (Origin.IndexOf(inclusion.Path, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // We have an include.
                            Included = true;
                            break;
                        }
                    }

                    // When no include matches, nothing is added to the module and only INCLUDE NOT
                    // FOUND is logged.
                    if (Included)
                    {
                        LOG("Excluding from backup");

                        // Add an exclusion rule.
                        if (!Parameters.IsFile)
                        {
                            // Folder

                            // Make an exlusion
                            XMLExclude newEx = new XMLExclude();
                            // A folder rule sets only Path. FileFilter and Recursive keep whatever
                            // defaults XMLExclude gives them, and those defaults are part of the
                            // duplicate test below.
                            newEx.Path = WhCopyUtilities.AddFinalSlashToPath(Parameters.PathToSource);

                            // See if we already have this exact exclusion
                            bool Match = false;
                            // The loop sets Match without breaking, so a single identical rule
                            // with the same Path, FileFilter and Recursive is enough to skip
                            // adding another.
                            foreach (XMLExclude ex in Parameters.Module.ExcludeList)
                            {
                                if (ex.Path == newEx.Path && ex.FileFilter == newEx.FileFilter && ex.Recursive == newEx.Recursive)
                                {
                                    Match = true;
                                    LOG("Already found this exclude path!");
                                }
                            }
                            if (!Match)
                            {
                                // Add the rule
                                Parameters.Module.ExcludeList.Add(newEx);

                                // Update
                                MessageEventArgs ME3;
                                // The new rule is already in Parameters.Module.ExcludeList when
                                // the module is handed over, and passing it by ref lets the call
                                // update the field in place.
                                if (ModifyModuleDetails(ref Parameters.Module, true, out ME3) == Definitions.ReturnResult.FAILED)
                                {
                                    LOG("FAILED TO ADD EXCLUSION RULE : " + Parameters.PathToSource);
                                    // RealFailure false means the deletion itself worked, so the
                                    // message says the data is already gone. Otherwise earlier
                                    // PurgeErrors entries describe the deletion problem, and this
                                    // entry covers only the rule.
                                    if (!RealFailure)
                                    {
                                        PurgeErrors.Add("The folder has been removed from the backup, but Oops!Backup failed to add the new exclusion rule. Please try and exclude the folder manually from the tree view in the manager.");
                                    }
                                    else
                                    {
                                        PurgeErrors.Add("Oops!Backup failed to add the new exclusion rule. Please try to exclude the folder manually from the tree view in the manager.");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // File

                            // Make an exlusion
                            XMLExclude newEx = new XMLExclude();
                            // A file rule targets the file's parent folder, uses the file name as
                            // the filter and is not recursive: C:\Docs\a.txt gives Path C:\Docs\
                            // and FileFilter a.txt.
                            newEx.Path = WhCopyUtilities.AddFinalSlashToPath(WhCopyUtilities.PathGetDirectoryName(Parameters.PathToSource));
                            newEx.FileFilter = WhCopyUtilities.PathGetFileName(Parameters.PathToSource);
                            newEx.Recursive = false;

                            // See if we already have this exact exclusion
                            bool Match = false;
                            // Same exact duplicate test on Path, FileFilter and Recursive as for
                            // folders.
                            foreach (XMLExclude ex in Parameters.Module.ExcludeList)
                            {
                                if (ex.Path == newEx.Path && ex.FileFilter == newEx.FileFilter && ex.Recursive == newEx.Recursive)
                                {
                                    Match = true;
                                    LOG("Already found this exclude path!");
                                }
                            }
                            if (!Match)
                            {
                                // Add the rule
                                Parameters.Module.ExcludeList.Add(newEx);

                                // Update
                                MessageEventArgs ME4;
                                if (ModifyModuleDetails(ref Parameters.Module, true, out ME4) == Definitions.ReturnResult.FAILED)
                                {
                                    LOG("FAILED TO ADD EXCLUSION RULE : " + newEx.Path + ", " + newEx.FileFilter);
                                    if (!RealFailure)
                                    {
                                        PurgeErrors.Add("The file has been removed from the backup, but Oops!Backup failed to add the new exclusion rule. Please try and exclude the file manually from the tree view in the manager.");
                                    }
                                    else
                                    {
                                        PurgeErrors.Add("Oops!Backup failed to add the new exclusion rule. Please try to exclude the file manually from the tree view in the manager.");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Didn't find an include, we cannot exclude it.
                        LOG("INCLUDE NOT FOUND");
                    }
                    LOG("Excluded from backup");
                }

                // Removal of all associated indexing references for the removed components
                if (!Parameters.IsFile)
                {
                    // Only folder purges touch the include/exclude document; file purges skip this
                    // step.
                    XMLIncludeExcludeCollection IncExc;
                    if (XMLIncludeExcludeFile.GetDocument(out IncExc, Parameters.Module.ModuleName) == Definitions.ReturnResult.SUCCESS)
                    {
                        LOG("Updating IncExcCollection document.");
                        foreach (XMLIncludeExcludeWithAction IncExcWithAction in IncExc.XIncExcList)
                        {
                            // Both sides get a final slash before a case-sensitive compare, so
                            // C:\Docs matches C:\Docs\ but C:\docs\ does not. Only DIRECT_INCLUDE
                            // entries are considered.
                            if (IncExcWithAction.Action == Definitions.TreeViewChanges.DIRECT_INCLUDE &&
                                WhCopyUtilities.AddFinalSlashToPath(IncExcWithAction.Include.Path) == WhCopyUtilities.AddFinalSlashToPath(Parameters.PathToSource))
                            {
                                // The matching include's LatestDestPath is set to the literal text
                                // PURGED.
                                IncExcWithAction.Include.LatestDestPath = "PURGED";
                                LOG("We have a match for " + IncExcWithAction.Include.Path);
                            }
                        }
                        // The document is written back whenever it was read, whether or not any
                        // entry matched.
                        XMLIncludeExcludeFile.SetDocument(ref IncExc, Parameters.Module.ModuleName);
                    }
                    else
                    {
                        LOG("Failed to retrieve IncExcCollection document");
                    }
                }
            }
            catch (Exception ex5)
            {
                LOG("ENCOUNTERED EXCEPTION: " + ex5.Message + ", " + ex5.StackTrace);
                // Any exception from the steps above lands here and adds one generic message, and
                // the steps after the one that threw do not run.
                PurgeErrors.Add("Encountered an error while attempting to remove the " + (Parameters.IsFile ? "file" : "folder") + " from the backup drive. Please contact support@backup-support.example if this error persists.");
            }
            finally
            {
                // Runs on success and failure alike, putting back the schedule permissions
                // captured before the worker started.
                UnpauseModules(Parameters.SavedSettings);
            }
        }

        /// <summary>
        /// BackgroundWorker raises this after DoWork returns, on the synchronization context
        /// captured by RunWorkerAsync when one exists. It only signals completion through
        /// finishedPurge, while PurgeErrors and PurgeSize carry the outcome.
        /// </summary>
        private void PurgeDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (finishedPurge != null)
            {
                finishedPurge(this, new EventArgs());
            }
        }

        /// <summary>
        /// Starts the purge in the background and returns SUCCESS once the worker is started, not
        /// when deletion finishes; the result arrives through finishedPurge, PurgeErrors and
        /// PurgeSize. FAILED comes only from the busy check (message 9802) or from an exception
        /// during setup (9800 for folders, 9801 for files).
        /// </summary>
        public Definitions.ReturnResult RemoveFileOrFolderCompletely(XMLModule Module, string PathToSource, bool IsFile, bool ExcludeFromNowOn, out MessageEventArgs ReturnMessage)
        {
            LOG("RECEIVED REQUEST: " + MethodBase.GetCurrentMethod().Name + ", " + PathToSource + ", IsFile = " + IsFile.ToString() + ", Exclude = " + ExcludeFromNowOn.ToString());

            // Save for later
            List<ScheduleSettings> SavedSchedules = GetSchedulePermissions();

            //  Output
            ReturnMessage = null;

            // Lists
            PurgeErrors = new List<string>();
            // PurgeErrors is replaced and PurgeSize zeroed on every request, so these shared
            // fields describe only the latest purge. The schedule list captured just above is what
            // the worker restores at the end.
            PurgeSize = 0;

            try
            {
                // Setup paths
                string globalLatestPath = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName,xMaster.DestinationFolder) + "\\" + Module.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.LATEST_DIR;
                string globalHistoryPath = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName,xMaster.DestinationFolder) + "\\" + Module.ModuleName + "\\" + Fenriro.Common.Properties.FileNames.Default.HISTORY_DIR;
                // The source maps under Latest as the engine lays it out: its first character, then
                // the path after its root, the first '\' or '/'. For example, "C:\Docs\a.txt"
                // becomes "<latest>\C\Docs\a.txt", and "/data/a.txt" "<latest>\/\data/a.txt".
                string fullLatestPath = WhCopyUtilities.AddFinalSlashToPath(globalLatestPath) + PathToSource.Substring(0, 1) + "\\" + PathToSource.Substring(PathToSource.IndexOfAny(new[] { '\\', '/' }) + 1);
                // History mirrors Latest by swapping the Latest root for the History root, so
                // <root>\Mod\<LATEST>\C\Docs becomes <root>\Mod\<HISTORY>\C\Docs. A source with no
                // separator keeps its whole text after its first character, so abc maps to
                // <latest>\a\abc. An empty source makes Substring throw, and the catch reports
                // that as 9800 or 9801.
                string fullHistoryPath = fullLatestPath.Replace(globalLatestPath, globalHistoryPath);
                LOG(fullLatestPath + ", " + fullHistoryPath);

                // The source path must stay within the module's backup folders.
                if (HasParentSegment(PathToSource))
                {
                    // The paths have been built but nothing has been deleted or changed yet; the
                    // ArgumentException is turned into a 9800 or 9801 message by the catch below.
                    LOG("Path leaves the backup folder: " + PathToSource);
                    throw new ArgumentException("Invalid path: " + PathToSource);
                }

                // Check all modules are not busy, making sure we have exclusive access..
                if (IsAnyModuleBusy())
                {
                    // Nothing has been changed at this point, so returning FAILED leaves nothing
                    // to undo except the reset of PurgeErrors and PurgeSize.
                    LOG("Module was found busy");
                    ReturnMessage = new MessageEventArgs(9802, new ModuleErrorStruct("", 0), "", "", Definitions.MessageSeverity.ERROR);
                    return Definitions.ReturnResult.FAILED;
                }

                // Put all together on background thread (delete and update at same time)
                // Send in all the parameters in a PurgeParams object
                LOG("Starting Background Thread");
                PurgeParameters newPurge = new PurgeParameters();
                newPurge.Module = Module;

                // Thread safety changes
                foreach (XMLInclude inc in newPurge.Module.IncludeList)
                {
                    // Each include gets the Latest root plus the include's first character, so the
                    // include D:\Photos gets <latest>\D. These are the include objects in the
                    // caller's Module.IncludeList, because the loop walks that same list.
                    inc.LatestDestPath = globalLatestPath + "\\" + inc.Path.Substring(0, 1);
                    LOG("Latest Dest Path set as: " + inc.LatestDestPath);
                }

                newPurge.PathToSource = PathToSource;
                newPurge.LatestPath = fullLatestPath;
                newPurge.HistoryPath = fullHistoryPath;
                newPurge.IsFile = IsFile;
                newPurge.ExcludeFromNowOn = ExcludeFromNowOn;
                newPurge.SavedSettings = SavedSchedules;

                // Create a background thread
                PurgeDataThread = new BackgroundWorker();
                // A new BackgroundWorker is created for each request and stored in
                // PurgeDataThread, replacing any earlier reference.
                PurgeDataThread.DoWork += new DoWorkEventHandler(PurgeDataThread_DoWork);
                PurgeDataThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PurgeDataThread_RunWorkerCompleted);

                // Start the work
                PurgeDataThread.RunWorkerAsync(newPurge);
                LOG("Started Background Thread");
            }
            catch (Exception ex)
            {
                // Setup failures return FAILED with the exception text at CRITICAL severity,
                // unlike the ERROR severity used for the busy case.
                LOG("ENCOUNTERED EXCEPTION: " + ex.Message + ", " + ex.StackTrace);
                if (!IsFile)
                {
                    ReturnMessage = new MessageEventArgs(9800, new ModuleErrorStruct("", 0), ex.Message, "", Definitions.MessageSeverity.CRITICAL);
                }
                else
                {
                    ReturnMessage = new MessageEventArgs(9801, new ModuleErrorStruct("", 0), ex.Message, "", Definitions.MessageSeverity.CRITICAL);
                }
                return Definitions.ReturnResult.FAILED;
            }

            return Definitions.ReturnResult.SUCCESS;
        }

        /// <summary>
        /// Splits on both separators and flags a segment that contains .. and is empty after
        /// trimming trailing dots and spaces. C:\a\..\b is flagged by its .. segment, and ... or
        /// '.. ' are flagged too, but a..b is not because trimming leaves text. A lone . or the
        /// empty segment from a doubled separator is not flagged, since neither contains two dots.
        /// </summary>
        private static bool HasParentSegment(string path)
        {
            foreach (string segment in path.Split('\\', '/'))
            {
                if (segment.Contains("..") && segment.TrimEnd('.', ' ').Length == 0)
                    return true;
            }
            return false;
        }

        // For services

        public List<XMLModule> GetModuleList()
        {
            // GetModuleList = Get loaded modules from Master File
            List<XMLModule> myList = new List<XMLModule>();
            // Each module is copied into a new XMLModule through CopyModules while ModuleListLock
            // is held, so the list is built from one consistent view and holds new objects rather
            // than the master's own.
            XMLModule newMod;

            lock (ModuleListLock)
            {
                foreach (XMLModule m in xMaster.ModuleList)
                {
                    newMod = new XMLModule();
                    XMLModule.CopyModules(m, ref newMod);
                    myList.Add(newMod);
                }
            }
            return myList;
        }

        public List<string> GetModuleNames()
        {
            // Names are collected under the same ModuleListLock as GetModuleList, in the order of
            // xMaster.ModuleList.
            List<string> myList = new List<string>();

            lock (ModuleListLock)
            {
                foreach (XMLModule m in xMaster.ModuleList)
                {
                    myList.Add(m.ModuleName);
                }
            }
            return myList;
        }

        public bool IsFirstRun()
        {
            // A first run needs both the device ID and the UNC backup path to be null or empty; if
            // either one is set the result is false.
            if (xMaster.DeviceID == null || xMaster.DeviceID == "")
            {
                if (xMaster.UNCBackupPath == null || xMaster.UNCBackupPath == "")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns ChangeCount from the first status entry whose name matches exactly,
        /// case-sensitive, or -1 when none matches. The status getters below use the same lookup
        /// and differ only in the field they read and their fallback value.
        /// </summary>
        public int GetNumberOfChanges(string ModuleName)
        {
            // GetNew(Number|List)OfChanges = Get new change count from Status File
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    return Module.ChangeCount;
                }
            }
            return -1;
        }

        public Definitions.Status GetModuleStatus(string ModuleName)
        {
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    return Module.Status;
                }
            }
            // An unknown module reports IDLE, so this value cannot tell a missing module from an
            // idle one.
            return Definitions.Status.IDLE;
        }

        public Definitions.PendingStatus GetModulePendingStatus(string ModuleName)
        {
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    return Module.PendingStatus;
                }
            }
            return Definitions.PendingStatus.NOT_PENDING;
        }

        public bool IsCheckPending(string ModuleName)
        {
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    return Module.CheckPending;
                }
            }
            return false;
        }


        public int GetModuleRemainingMinutes(string ModuleName)
        {
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    return Module.RemainingMinutes;
                }
            }
            // -1 means the module has no status entry, as in GetNumberOfChanges.
            return -1;
        }

        public int GetModuleError(string ModuleName)
        {
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    return Module.ErrNo;
                }
            }
            return 0; // no error
        }

        public Definitions.GlobalStatus GetGlobalStatus()
        {
            return xStatus.GlobalStatus;
        }

        //for the UI
        //get notifications list
        public List<int> GetNotifications(string ModuleName)
        {
            return new List<int>(); // notifications are defunct, actually notifications were never implemented..
        }

        //for the UI
        //get new changes list
        public Definitions.ReturnResult GetNewChanges(string ModuleName, int MaximumAmount, out int TotalChanges, ref XMLLog ChangesLog)
        {
            // TotalChanges comes from the status ChangeCount, not from the lines read, and
            // MaximumAmount is capped at 1000. A ChangeCount of 0 returns SUCCESS with ChangesLog
            // untouched, and an unknown module returns FAILED.
            TotalChanges = 0;
            bool FoundIt = false;
            if (MaximumAmount > 1000)
                MaximumAmount = 1000;

            //get the change count in the status file
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    FoundIt = true;
                    if (Module.ChangeCount == 0)
                    {
                        // we still return success because we checked and succeeded in getting all the new changes
                        return Definitions.ReturnResult.SUCCESS;
                    }
                    TotalChanges = Module.ChangeCount;
                    break;
                }
            }
            if (!FoundIt)
            {
                // just means that the module status was not in the cache
                return Definitions.ReturnResult.FAILED;
            }

            // get the change count in the log
            string LogPath = XMLMasterFile.GetMasterPath() + "\\" + ModuleName + ".dat";

            // Reading works on a .tmp copy so the module's .dat log is not held open. The finally
            // block closes and deletes the copy on every exit, including the early returns inside
            // the try.
            FileStream fs = null;
            try
            {
                if (!File.Exists(LogPath))
                {
                    // If we cannot get the changes, that's an error
                    return Definitions.ReturnResult.FAILED;
                }
                // Overwrite is true so a .tmp left by an earlier call does not make the copy
                // throw.
                File.Copy(LogPath, LogPath + ".tmp", true);
                fs = new FileStream(LogPath + ".tmp", FileMode.Open);
                // The stream starts at its end and each ReadLastLine call returns one line, so
                // entries come back from the bottom of the file upwards until the call returns
                // null.
                fs.Seek(0, System.IO.SeekOrigin.End);
                string Entry;
                string Type = "", Path = "", OldPath = "";
                DateTime Modified;

                // check if it fails / or nothing to retrieve anymore
                try
                {
                    // An empty copy, or one whose last line is empty, returns FAILED before any
                    // entry is added.
                    Entry = WhCopyUtilities.ReadLastLine(fs, Encoding.UTF8, "\n");
                    // create a null member of the entry would lead to problems when we do a null == "" comparison
                    if (Entry == null || Entry == "")
                    {
                        // If we cannot get the changes, that's an error
                        return Definitions.ReturnResult.FAILED;
                    }
                }
                catch
                {
                    // failed to get anything, don't tell the user to try again later because it would be the same anyway
                    return Definitions.ReturnResult.FAILED;
                }

                // retrieve, even if we doget null value, controlled by the loop condition at the bottom which does the next retrieval
                do
                {
                    // breakdown the log entry string
                    if (Entry.IndexOf('>') >= 0 && Entry.IndexOf('>') != -1)
                    {
                        // Lines are '>'-separated as Type>Path>Time, or Renamed>OldPath>Path>Time.
                        // For Kind>C:\a.txt>stamp, Type is Kind, Path is C:\a.txt and Modified is
                        // parsed from stamp, while a line without '>' is skipped.
                        Type = Entry.Substring(0, Entry.IndexOf('>'));

                        // dealing with null or missing values
                        if (Type != null && Type != "")
                        {
                            Entry = Entry.Remove(0, Entry.IndexOf('>') + 1);

                            if (Type == "Renamed")
                            {
                                // A Renamed line without a further '>' is skipped; continue inside
                                // a do-while jumps to the while condition, which reads the next
                                // line.
                                if (Entry.IndexOf('>') == -1)
                                    continue;
                                OldPath = Entry.Substring(0, Entry.IndexOf('>'));
                                Entry = Entry.Remove(0, Entry.IndexOf('>') + 1);
                            }
                            else
                            {
                                OldPath = "";
                            }

                            if (Entry.IndexOf('>') != -1)
                            {
                                Path = Entry.Substring(0, Entry.IndexOf('>'));
                                Entry = Entry.Remove(0, Entry.IndexOf('>') + 1);
                                // DateTime.Parse throws on text it cannot read, and that exception
                                // ends the whole read in the outer catch with FAILED, even if
                                // entries were already added to ChangesLog.
                                Modified = DateTime.Parse(Entry);
                                ChangesLog.AddLogEntry(Type, Path, OldPath, 0, Modified);
                                // The limit counts every entry in ChangesLog, including any the
                                // caller put there before, and is tested after adding, so a
                                // MaximumAmount of 0 or less still adds one entry.
                                if (ChangesLog.LogEntries.Count >= MaximumAmount)
                                    break;
                            }
                        }
                    }
                } // continue to retrieve drivens until MaximumAmount is reached
                while ((Entry = WhCopyUtilities.ReadLastLine(fs, Encoding.UTF8, "\n")) != null); // either the list is empty (ie null retrieal) OR the "MaximumAmount" has already been read.
                // Reached when the lines run out or the limit is hit.
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception ex)
            {
                LOG("EXCEPTION: " + ex.Message + ": " + ex.StackTrace);
                return Definitions.ReturnResult.FAILED;
            }
            finally
            {
                // cleanup
                if (fs != null)
                {
                    fs.Close();
                }
                // Deleting the copy here covers the success path and every failure path alike.
                if (File.Exists(LogPath + ".tmp"))
                {
                    File.Delete(LogPath + ".tmp");
                }
            }
        }

        //for the UI
        //get new changes list
        public Definitions.ReturnResult GetUniqueNewChanges(string ModuleName, int MaximumAmount, out int TotalChanges, ref XMLLog ChangesLog)
        {
            // Same status lookup, file copy and backward read as GetNewChanges, except that each
            // Path is added only once.
            TotalChanges = 0;
            bool FoundIt = false;
            if (MaximumAmount > 1000)
                MaximumAmount = 1000;

            //get the change count in the status file
            foreach (XMLStatusModule Module in xStatus.StatusList)
            {
                if (Module.ModuleName == ModuleName)
                {
                    FoundIt = true;
                    if (Module.ChangeCount == 0)
                    {
                        // we still return success because we checked and succeeded in getting all the new changes
                        return Definitions.ReturnResult.SUCCESS;
                    }
                    TotalChanges = Module.ChangeCount;
                    break;
                }
            }
            if (!FoundIt)
            {
                // just means that the module status was not in the cache
                return Definitions.ReturnResult.FAILED;
            }

            // get the change count in the log
            string LogPath = XMLMasterFile.GetMasterPath() + "\\" + ModuleName + ".dat";

            FileStream fs = null;
            try
            {
                if (!File.Exists(LogPath))
                {
                    // If we cannot get the changes, that's an error
                    return Definitions.ReturnResult.FAILED;
                }

                File.Copy(LogPath, LogPath + ".tmp", true);
                fs = new FileStream(LogPath + ".tmp", FileMode.Open);
                fs.Seek(0, System.IO.SeekOrigin.End);
                string Entry;
                string Type = "", Path = "", OldPath = "";
                DateTime Modified;

                // check if it fails / or nothing to retrieve anymore
                try
                {
                    Entry = WhCopyUtilities.ReadLastLine(fs, Encoding.UTF8, "\n");
                    // create a null member of the entry would lead to problems when we do a null == "" comparison
                    if (Entry == null || Entry == "")
                    {
                        // If we cannot get the changes, that's an error
                        return Definitions.ReturnResult.FAILED;
                    }
                }
                catch
                {
                    // failed to get anything, don't tell the user to try again later because it would be the same anyway
                    return Definitions.ReturnResult.FAILED;
                }

                // To avoid showing the same item twice -- AND it could be a time saver cos history.dat is continually moved further forward with duplicate entries.
                SortedDictionary<string, int> DupeCheck = new SortedDictionary<string, int>();

                // retrieve, even if we doget null value, controlled by the loop condition at the bottom which does the next retrieval
                do
                {
                    // breakdown the log entry string
                    if (Entry.IndexOf('>') >= 0 && Entry.IndexOf('>') != -1)
                    {
                        Type = Entry.Substring(0, Entry.IndexOf('>'));

                        // dealing with null or missing values
                        if (Type != null && Type != "")
                        {
                            Entry = Entry.Remove(0, Entry.IndexOf('>') + 1);

                            if (Type == "Renamed")
                            {
                                if (Entry.IndexOf('>') == -1)
                                    continue;
                                OldPath = Entry.Substring(0, Entry.IndexOf('>'));
                                Entry = Entry.Remove(0, Entry.IndexOf('>') + 1);
                            }
                            else
                            {
                                OldPath = "";
                            }
                            if (Entry.IndexOf('>') != -1)
                            {
                                Path = Entry.Substring(0, Entry.IndexOf('>'));
                                Entry = Entry.Remove(0, Entry.IndexOf('>') + 1);
                                Modified = DateTime.Parse(Entry);

                                // to avoid dupes
                                if (!DupeCheck.ContainsKey(Path))
                                {
                                    // Because lines are read from the end of the file upwards, the
                                    // line nearest the end wins for each Path and earlier lines
                                    // for it are dropped. The key is Path alone, case-sensitive,
                                    // so a Renamed line and another change to the same path count
                                    // as one.
                                    DupeCheck.Add(Path, 0);
                                    ChangesLog.AddLogEntry(Type, Path, OldPath, 0, Modified);
                                }
                                // The limit is still tested after a skipped duplicate, so a run of
                                // duplicates keeps reading without raising the count.
                                if (ChangesLog.LogEntries.Count >= MaximumAmount)
                                    break;
                            }
                        }
                    }
                } // continue to retrieve drivens until MaximumAmount is reached
                while ((Entry = WhCopyUtilities.ReadLastLine(fs, Encoding.UTF8, "\n")) != null); // either the list is empty (ie null retrieal) OR the "MaximumAmount" has already been read.
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception ex)
            {
                LOG("EXCEPTION: " + ex.Message + ": " + ex.StackTrace);
                return Definitions.ReturnResult.FAILED;
            }
            finally
            {
                // cleanup
                if (fs != null)
                {
                    fs.Close();
                }
                if (File.Exists(LogPath + ".tmp"))
                {
                    File.Delete(LogPath + ".tmp");
                }
            }
        }

        //for the UI
        //get old changes list
        public void GetOldChanges(ref XMLResultsCollection OldResultsList, string ModuleName, int MaximumAmount, out int TotalChanges, ref XMLLog ChangeLog)
        {
            // Builds the list from stored per-snapshot logs instead of the .dat file, with
            // MaximumAmount capped at 1000. TotalChanges adds up the TotalChanges of every SUCCESS
            // result, however many entries are copied.
            TotalChanges = 0;
            if (MaximumAmount > 1000)
                MaximumAmount = 1000;

            try
            {
                // The results are newest at the bottom and we need to read them out the other way, so go downwards.
                int TempTotalChanges = 0;
                // Results are walked from the last index down, so newer snapshots are read first,
                // and each snapshot's entries are also taken last to first.
                for (int i = OldResultsList.ResultsList.Count - 1; i > -1; i--)
                {
                    if (OldResultsList.ResultsList[i].SnapshotResult == Definitions.OperationResults.SUCCESS)
                    {
                        // only successful
                        TotalChanges = TotalChanges + OldResultsList.ResultsList[i].TotalChanges;

                        // Once the copied count reaches MaximumAmount no more snapshot logs are
                        // loaded, but the loop keeps summing TotalChanges over the remaining
                        // results.
                        if (TempTotalChanges < MaximumAmount)
                        {
                            // get the change count in the log
                            XMLLog tempChangesLog = new XMLLog();
                            if (XMLLogFile.GetDocument(ref tempChangesLog, ModuleName, OldResultsList.ResultsList[i].SnapshotTime) == Definitions.ReturnResult.SUCCESS)
                            {
                                for (int j = tempChangesLog.LogEntries.Count - 1; j > -1; j--)
                                {
                                    // Entries whose ChangeType starts with TVO: are neither copied
                                    // nor counted.
                                    if (!tempChangesLog.LogEntries[j].ChangeType.StartsWith("TVO:"))
                                    {
                                        ChangeLog.LogEntries.Add( tempChangesLog.LogEntries[j]);

                                        // The counter is compared before it is incremented, so an
                                        // entry is added and counted even when the counter already
                                        // equals MaximumAmount, and the break follows it.
                                        if (TempTotalChanges++ >= MaximumAmount)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; ChangeLog keeps the entries added before the exception,
                // and TotalChanges keeps the sum reached so far.
                LOG("EXCEPTION: " + ex.Message + ": " + ex.StackTrace);
                return;
            }
        }
    }
}
