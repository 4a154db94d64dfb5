using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Fenriro.Common;
using static Fenriro.Common.Definitions;
using Fenriro.Common.Properties;

namespace Fenriro.SystemController
{
    // Class providing all Model functionality to the Fenriro Service, and managing the Model for said application
    public partial class SystemController : ISystemController
    {
        // Returns the number of times an error has occurred for the current snapshot for each module added together
        public int GetNumberOfWarnings()
        {
            // Sums TotalErrors from one entry per module. GetSnapshotList with a count of 1
            // returns the newest successful snapshot plus any failed entries after it, oldest
            // first, so index 0 holds that success. If the module has no success at all, index 0
            // is the oldest cached entry. Example: a cache of [S1, F1, S2, F2] gives [S2, F2], so
            // the errors of S2 are added.
            int i = 0;
            XMLResultsCollection xCollection;
            // Iterate through each module
            foreach (string ModuleName in GetModuleNames())
            {
                GetSnapshotList(out xCollection, ModuleName, 1);                                // Ask Model for the most recent snapshot
                // The list is empty when nothing is cached for the module, or when an exception
                // hit before any entry was copied; such a module adds nothing to the total.
                if (xCollection.ResultsList.Count > 0)                                          // Check that there is a snapshot
                {
                    i += xCollection.ResultsList[0].TotalErrors;                                // Add the errors in that snapshot to the running total
                }
            }
            return i;                                                                      // Return the total
        }

        // Returns the last n snapshots for the module specified
        public void GetSnapshotList(out XMLResultsCollection xCollection, string ModuleName, int Count)
        {
            // Assigned before the try so that the out parameter holds a valid collection even when
            // the refresh or the copy throws. The exception is only logged below, and the caller
            // gets whatever was copied before it.
            xCollection = new XMLResultsCollection();
            try
            {
                // Brings the cache up to date first, possibly rebuilding it for every module, so
                // the entries copied below include snapshots logged since the last call.
                UpdateSnapshotList(ModuleName);
                // If we have a cached list, return the required number
                if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                {
                    if (Count == -1)                                                                      // -1 means return all cached snapshots
                    {
                        // The cached XMLResults objects themselves are added, not copies, because
                        // the type is a class. A caller that changes a returned entry therefore
                        // changes the cache.
                        foreach (XMLResults xResults in GlobalResultsCache[ModuleName].ResultsList)
                        {
                            xCollection.ResultsList.Add(xResults);
                        }
                    }
                    else                                                                                    // Otherwise add the last 'count' successes
                    {
                        // Walks from the newest entry back, inserting each one at the front so the
                        // result stays oldest first. Only successes are counted, but every failed
                        // entry met on the way is kept too. Example: a Count of 2 over [S0, S1,
                        // F1, S2, F2] yields [S1, F1, S2, F2].
                        int i = 0;
                        for (int j = GlobalResultsCache[ModuleName].ResultsList.Count - 1; j > -1; j--)
                        {
                            xCollection.ResultsList.Insert(0, GlobalResultsCache[ModuleName].ResultsList[j]);
                            if (xCollection.ResultsList[0].SnapshotResult == OperationResults.Success)
                            {
                                i++;
                            }
                            // The check comes after the insert. A Count of 0, or any negative
                            // value other than -1, therefore still returns the newest entry alone,
                            // and with fewer successes than Count the whole cache is returned.
                            if (i >= Count)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG("Exception in GetSnapshotList (1): " + e.Message + ", " + e.StackTrace);
            }
        }

        // Returns the snapshot list for the specified module, starting at the datetime supplied. 
        public void GetSnapshotList(out XMLResultsCollection xCollection, string ModuleName, DateTime StartAtDateTime)
        {
            // As in the count overload, the out value is set before anything can throw, and an
            // exception leaves the partly built list in place.
            xCollection = new XMLResultsCollection();
            try
            {
                UpdateSnapshotList(ModuleName);
                // return a list of snapshots, beginning with the first entry AFTER StartAtDateTime, to the newest
                if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                {
                    // Copies from the newest entry backwards, inserting at the front, and stops
                    // after copying the newest successful snapshot taken strictly before
                    // StartAtDateTime, so that snapshot becomes the first item. Example: [S1 at 1,
                    // S2 at 3, F at 5] with a start of 4 returns [S2, F]. With a start of 1 no
                    // success is earlier, so the whole cache is returned.
                    for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                    {
                        xCollection.ResultsList.Insert(0, GlobalResultsCache[ModuleName].ResultsList[i]);
                        if (xCollection.ResultsList[0].SnapshotTime.CompareTo(StartAtDateTime) < 0 && xCollection.ResultsList[0].SnapshotResult == OperationResults.Success)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOG("Exception in GetSnapshotList (2): " + e.Message + ", " + e.StackTrace);
            }
        }

        // Gets the snapshot list from history or cache, and adds any new entries to the Global Cache List
        private void UpdateSnapshotList(string ModuleName)
        {
            // If we do not have a cached log, load the whole file
            XMLResultsCollection xCollection = new XMLResultsCollection();

            // Initialised because it is passed by ref below, and a ref argument must be definitely
            // assigned.
            Exception e = new Exception();
            if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
            {
                DateTime Last = GlobalResultsCache[ModuleName].ResultsList[GlobalResultsCache[ModuleName].ResultsList.Count - 1].SnapshotTime;
                lock (UpdateResultsCacheLock)
                {
                    // Read again under the lock, so the boundary includes any entries appended by
                    // a caller that held the lock first; only this value is used from here on.
                    Last = GlobalResultsCache[ModuleName].ResultsList[GlobalResultsCache[ModuleName].ResultsList.Count - 1].SnapshotTime;

                    // xStatus holds each module's LastSnapshotInList. When that time is not newer
                    // than the newest cached entry, the log has nothing new and the file is not
                    // read. Returning from inside the lock statement still releases the lock.
                    foreach (XMLStatusModule xModStatus in xStatus.StatusList)
                    {
                        if (xModStatus.ModuleName == ModuleName && xModStatus.LastSnapshotInList.CompareTo(Last) <= 0)
                        {
                            return;
                        }
                    }

                    // Reads the module's log from the Last timestamp onward. On failure the cache
                    // stays as it was and the error is only logged.
                    if (XMLResultsCollectionFile.GetDocumentTimeStamp(ref xCollection, ModuleName, Last, ref e) == ReturnResult.Failure)
                    {
                        LOG("Cannot get results file!!!! " + e.Message + ", " + e.StackTrace);
                    }
                    else
                    {
                        if (xCollection.ResultsList.Count > 0)
                        {
                            foreach (XMLResults xResults in xCollection.ResultsList)
                            {
                                // Only entries strictly newer than the running Last are appended,
                                // and Last moves forward with each append. An entry equal to the
                                // boundary, or older than one already added, is skipped, so the
                                // cache keeps time order without duplicates.
                                if (xResults.SnapshotTime.CompareTo(Last) > 0)
                                {
                                    GlobalResultsCache[ModuleName].ResultsList.Add(xResults);
                                    Last = GlobalResultsCache[ModuleName].ResultsList[GlobalResultsCache[ModuleName].ResultsList.Count - 1].SnapshotTime;
                                    // Each newly appended success adds one to the module's
                                    // GlobalSnapshotCount; failed entries leave the count
                                    // unchanged.
                                    if (xResults.SnapshotResult == OperationResults.Success)
                                    {
                                        UpdateSnapshotCount(ModuleName, 0, 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // With no cached entries for this module, every module is reloaded.
                // GetFullSnapshotList adds only modules whose log has entries, so a module with an
                // empty log reaches this branch on every call.
                GetFullSnapshotList();
            }
        }

        /// <summary>
        /// Sets or adjusts the counter of successful, unmaintained snapshots for one module. For an
        /// existing module, a zero Count with a non-zero ToAdd adds ToAdd, so 5 with ToAdd -2
        /// becomes 3. Any other pair replaces the value with Count, so (7, 3) stores 7 and (0, 0)
        /// stores 0. A new module is added with Count when Count is non-zero, otherwise with ToAdd.
        /// </summary>
        private void UpdateSnapshotCount(string ModuleName, int Count, int ToAdd)
        {
            // Trace lines are written only when LogTraces in the master settings is positive; they
            // never affect the stored count.
            if (xMaster.LogTraces > 0)
            {
                LOG("Updating Snapshot Count for " + ModuleName + ": Count = " + Count.ToString() + ", ToAdd = " + ToAdd.ToString());
            }
            if (GlobalSnapshotCount.ContainsKey(ModuleName))
            {
                if (Count == 0 && ToAdd != 0)
                {
                    if (xMaster.LogTraces > 0)
                    {
                        LOG("Adding ToAdd to SnapshotCount");
                    }
                    GlobalSnapshotCount[ModuleName] = GlobalSnapshotCount[ModuleName] + ToAdd;
                }
                else
                {
                    if (xMaster.LogTraces > 0)
                    {
                        LOG("Setting SnapshotCount to Count");
                    }
                    GlobalSnapshotCount[ModuleName] = Count;
                }
            }
            else
            {
                if (xMaster.LogTraces > 0)
                {
                    LOG("Adding entry to SnapshotCount");
                }
                if (Count != 0)
                {
                    GlobalSnapshotCount.Add(ModuleName, Count);
                }
                else
                {
                    GlobalSnapshotCount.Add(ModuleName, ToAdd);
                }
            }
        }

        // Gets a full list of snapshots from the log and loads that into the global cache
        private void GetFullSnapshotList()
        {
            // The whole rebuild runs under UpdateResultsCacheLock, and a new dictionary replaces
            // the old one, so modules no longer in the module list drop out of the cache.
            // GlobalSnapshotCount is not cleared, so a module whose log is empty keeps whatever
            // count it had.
            lock (UpdateResultsCacheLock)
            {
                // Clear the cache
                GlobalResultsCache = new Dictionary<string, XMLResultsCollection>();
                XMLResultsCollection xCollection = new XMLResultsCollection();
                List<string> ModuleNames = GetModuleNames();
                string s = null;
                Exception e = null;
                foreach (string ModuleName in ModuleNames)
                {
                    // Load the whole available log
                    if (XMLResultsCollectionFile.GetDocument(ref xCollection, ModuleName, -1, out s, out e) == ReturnResult.Failure)
                    {
                        LOG("Cannot get results file!!!! " + e.Message + ", " + e.StackTrace);
                    }
                    if (xCollection.ResultsList.Count > 0)
                    {
                        int i = 0;
                        // Count the valid snapshots and store that in GlobalSnapshotCount
                        foreach (XMLResults xResults in xCollection.ResultsList)
                        {
                            // Snapshots already maintained are left out of the count, which
                            // MarkMaintainedSnapshots later lowers as it flags entries maintained.
                            if (xResults.SnapshotResult == OperationResults.Success && xResults.Maintained == false)
                            {
                                ++i;
                            }
                        }
                        // Passing Count i with ToAdd 0 always ends as i: an existing entry is
                        // overwritten with i, and a new entry gets i, or gets ToAdd 0 when i is 0.
                        UpdateSnapshotCount(ModuleName, i, 0);
                        GlobalResultsCache.Add(ModuleName, xCollection);
                    }
                    // The filled collection now belongs to the cache. A fresh one is needed before
                    // the next module is read into this variable by ref.
                    xCollection = new XMLResultsCollection();
                }
            }
        }

        // Starts the Maintenance thread
        public void StartMaintenance(bool StopIfNotIdle)
        {
            LOG("Received Start Maintenance request: Stop if not idle = " + StopIfNotIdle.ToString());
            // Each call creates a new thread and overwrites MaintenanceThread, which
            // MaintenanceActive checks. BelowNormal priority ranks it behind normal-priority
            // threads. Because it is a foreground thread, the process stays alive until
            // maintenance ends.
            MaintenanceThread = new Thread(new ParameterizedThreadStart(MaintenanceThreadMethod));
            MaintenanceThread.Priority = ThreadPriority.BelowNormal;
            MaintenanceThread.IsBackground = false;
            LOG("Starting Thread");
            // Reset before Start so that a cancel left over from an earlier run does not stop the
            // new thread at once.
            AbortMaintenance = false;
            // ParameterizedThreadStart passes a single object, so the flag travels as "1" or "0"
            // and is parsed back on the thread.
            MaintenanceThread.Start(StopIfNotIdle?"1":"0");
        }
        
        // Method called on the Maintenance Thread to run Maintenance
        private void MaintenanceThreadMethod(Object _StopIfNotIdle)
        {
            string sStopIfNotIdle = _StopIfNotIdle as string;
            // Any value other than exactly "0", null included, becomes true.
            bool StopIfNotIdle = (sStopIfNotIdle=="0")?false:true;
            LOG("Starting Maintenance Thread - Stop if not idle = " + StopIfNotIdle.ToString());
            // Read before the try so that the finally block can restore these permissions even if
            // pausing or deletion throws.
            List<ScheduleSettings> SavedSettings = GetSchedulePermissions();
            try
            {
                // Create a new Maintenance Lock file
                StreamWriter sw = File.CreateText(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.MAINT_LOCK);
                sw.Close();

                LOG("Pausing Modules");
                // Deny all permissions to pause all active modules
                foreach (string ModuleName in GetModuleNames())
                {
                    // Denies auto, manual and restore permissions without persisting them. A
                    // failure for one module is logged and the remaining modules are still paused.
                    ScheduleSettings ss = new ScheduleSettings();
                    ss.AllowAuto = false;
                    ss.AllowManual = false;
                    ss.AllowRestore = false;
                    ss.Persistent = false;
                    ss.ModuleName = ModuleName;
                    MessageEventArgs me;
                    if (UpdatePermissions(ss, out me) == ReturnResult.Failure)
                    {
                        LOG("Cannot update permissions: " + me.ErrorNumber.ToString());
                    }
                }
                
                // Check we are in a 'deleted' state for each module
                List<string> ModuleNames = GetModuleNames();
                foreach (string ModuleName in ModuleNames)
                {
                    int i;
                    LOG("Checking Module " + ModuleName);
                    if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                    {
                        // Walks newest to oldest, so the first deleted-but-unmaintained entry
                        // found is the newest one, and everything up to its time is handled in one
                        // pass. Every path after a match breaks or returns, so each module is
                        // maintained at most once per run.
                        for (i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                        {
                            if (GlobalResultsCache[ModuleName].ResultsList[i].Deleted == true && GlobalResultsCache[ModuleName].ResultsList[i].Maintained == false)
                            {
                                LOG("Found deleted but not maintained: " + GlobalResultsCache[ModuleName].ResultsList[i].SnapshotTime.ToString());
                                List<string> ReturnedErrors = new List<string>();
                                // Every snapshot at or before this time is the target. The
                                // history, latest and trash folders are built under the module's
                                // folder at the global destination path.
                                DateTime DeleteBefore = GlobalResultsCache[ModuleName].ResultsList[i].SnapshotTime;
                                string HistorySource = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + "\\" + ModuleName + "\\" + FileNames.Default.HISTORY_DIR;
                                string LatestSource = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + "\\" + ModuleName + "\\" + FileNames.Default.LATEST_DIR;
                                string HistoryDest = GetGlobalDestinationPath(xMaster.UNCBackupPath, xMaster.ProcessID, xMaster.ProcessName, xMaster.DestinationFolder) + "\\" + ModuleName + "\\" + FileNames.Default.TRASH_DIR;
                                long sizedeleted = 0;
                                LOG("Calling MaintenanceDeleteTreeSnapshot: " + HistorySource + ", " + LatestSource + ", " + DeleteBefore.ToString());
                                // The history folder is passed as both the first and the third
                                // argument. AbortMaintenance is passed by ref, and its value is
                                // checked right after the call. sizedeleted comes back holding the
                                // amount removed.
                                WhCopyUtilities.MaintenanceDeleteTreeSnapshot(HistorySource, LatestSource, HistorySource, HistoryDest, DeleteBefore, StopIfNotIdle, ref AbortMaintenance, ref ReturnedErrors, ref sizedeleted);
                                if (AbortMaintenance)
                                {
                                    // Returning inside the try still runs the finally block, so
                                    // modules are unpaused, but LastMaintenanceSuccess and
                                    // LastMaintenanceAttempt keep their old values.
                                    return;
                                }
                                LOG("Size deleted = " + sizedeleted.ToString());
                                if (sizedeleted > 0)
                                {
                                    LOG("Updating history");
                                    Exception e;
                                    // A true return from UpdateHistorySize is handled as an error.
                                    // It is logged and added to ReturnedErrors, so the module is
                                    // not marked maintained below, and the cache is rebuilt from
                                    // the logs.
                                    if (XMLResultsCollectionFile.UpdateHistorySize(ModuleName, sizedeleted, out e) == true)
                                    {
                                        LOG("Error while updating history size! " + e.Message + ", " + e.StackTrace);
                                        ReturnedErrors.Add("Error while updating history size! " + e.Message);
                                        GetFullSnapshotList();
                                    }
                                    else
                                    {
                                        lock (UpdateResultsCacheLock)
                                        {
                                            if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                                            {
                                                // Subtracts the deleted amount from entries newest
                                                // first, stopping after the newest successful one.
                                                // Example: with [S1, S2, F3, F4] and 100 removed,
                                                // F4, F3 and S2 each drop by 100 and S1 is
                                                // untouched.
                                                for (int j = GlobalResultsCache[ModuleName].ResultsList.Count - 1; j > -1; j--)
                                                {
                                                    GlobalResultsCache[ModuleName].ResultsList[j].SizeOfHistory -= sizedeleted;
                                                    GlobalResultsCache[ModuleName].ResultsList[j].HistorySizeMaintained = true;
                                                    if (GlobalResultsCache[ModuleName].ResultsList[j].SnapshotResult == OperationResults.Success)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Any error leaves these snapshots unmarked, so they stay in the
                                // deleted-but-unmaintained state this loop searches for; the break
                                // moves on to the next module.
                                if (ReturnedErrors.Count > 0)
                                {
                                    LOG("Maintenance of " + ModuleName + " finished with errors");
                                    foreach (string s in ReturnedErrors)
                                    {
                                        LOG(s);
                                    }
                                    break;
                                }
                                else
                                {
                                    MessageEventArgs mea;
                                    // If the chosen drive is not connected, the module is left
                                    // unmarked and its logs are kept.
                                    if (IsChosenDriveConnected(out mea) == false)
                                    {
                                        break;
                                    }
                                    LOG("Calling MarkMaintainedSnapshots");
                                    // The change and error log files up to DeleteBefore are
                                    // removed only after the results log has marked these
                                    // snapshots maintained.
                                    if (MarkMaintainedSnapshots(ModuleName, DeleteBefore) == ReturnResult.Success)
                                    {
                                        LOG("Success - now deleting logs");
                                        try
                                        {
                                            if (Directory.Exists(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.CHANGES_DIR + "\\" + ModuleName))
                                            {
                                                string[] FileList = Directory.GetFiles(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.CHANGES_DIR + "\\" + ModuleName);
                                                if (FileList.Length > 0)
                                                {
                                                    // Files are keyed by the timestamp taken from each
                                                    // name and deleted in the dictionary's enumeration
                                                    // order, stopping at the first file whose timestamp
                                                    // is after DeleteBefore. Two files with the same
                                                    // timestamp make Add throw; the catch below logs it,
                                                    // and no further file of this module is deleted.
                                                    Dictionary<DateTime, string> dict = new Dictionary<DateTime, string>();
                                                    foreach (string s in FileList)
                                                    {
                                                        dict.Add(WhCopyUtilities.ReturnTimeStampResultsFile(s), s);
                                                    }
                                                    foreach (KeyValuePair<DateTime, string> kvp in dict)
                                                    {
                                                        if (kvp.Key.CompareTo(DeleteBefore) > 0)
                                                        {
                                                            break;
                                                        }
                                                        File.Delete(kvp.Value);
                                                    }
                                                }
                                            }
                                            // Applies the same pruning to the module's error log
                                            // folder. It sits in the same try, so an exception in
                                            // the change folder also skips this one.
                                            if (Directory.Exists(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.ERROR_DIR + "\\" + ModuleName))
                                            {
                                                string[] FileList = Directory.GetFiles(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.ERROR_DIR + "\\" + ModuleName);
                                                if (FileList.Length > 0)
                                                {
                                                    Dictionary<DateTime, string> dict = new Dictionary<DateTime, string>();
                                                    foreach (string s in FileList)
                                                    {
                                                        dict.Add(WhCopyUtilities.ReturnTimeStampResultsFile(s), s);
                                                    }
                                                    foreach (KeyValuePair<DateTime, string> kvp in dict)
                                                    {
                                                        if (kvp.Key.CompareTo(DeleteBefore) > 0)
                                                        {
                                                            break;
                                                        }
                                                        File.Delete(kvp.Value);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            LOG("Exception in Maintenance (1): " + e.Message + ", " + e.StackTrace);
                                        }
                                    }
                                    // Reached whether or not marking succeeded; a failed mark is
                                    // only logged inside MarkMaintainedSnapshots.
                                    break;
                                }
                            }
                        }
                    }
                }
                // Set once the module loop completes without an exception or an abort, even if
                // some modules ended with errors or a disconnected drive. It also clears the
                // urgency flag that TrimSnapshots sets.
                LastMaintenanceSuccess = System.DateTime.Now;
                MaintenanceUrgent = false;
            }
            catch (Exception e)
            {
                LOG("Exception in Maintenance (2): " + e.Message + ", " + e.StackTrace);
            }
            finally 
            {
                // Runs on success, on exception and on the abort return. It puts back the
                // permissions captured at the start and removes the lock file.
                UnpauseModules(SavedSettings);
            }
            // Skipped when the abort return leaves the method, since only the finally block runs
            // on that path.
            LastMaintenanceAttempt = System.DateTime.Now;
        }

        /// <summary>
        /// Restores permissions for every module in the current module list. Each saved setting
        /// whose module name matches is applied in turn. A module with no saved setting gets all
        /// permissions granted, without persisting them.
        /// </summary>
        public void UnpauseModules(List<ScheduleSettings> SavedSettings)
        {
            LOG("Unpausing Modules");
            foreach (string ModuleName in GetModuleNames())
            {
                bool Found = false;
                foreach (ScheduleSettings ss in SavedSettings)
                {
                    if (ss.ModuleName == ModuleName)
                    {
                        Found = true;
                        MessageEventArgs me;
                        if (UpdatePermissions(ss, out me) == ReturnResult.Failure)
                        {
                            LOG("Cannot update permissions!! " + me.ErrorNumber.ToString());
                        }
                    }
                }
                if (!Found)
                {
                    ScheduleSettings ss = new ScheduleSettings();
                    ss.AllowAuto = true;
                    ss.AllowManual = true;
                    ss.AllowRestore = true;
                    ss.Persistent = false;
                    ss.ModuleName = ModuleName;
                    MessageEventArgs me;
                    if (UpdatePermissions(ss, out me) == ReturnResult.Failure)
                    {
                        LOG("Cannot update permissions!! " + me.ErrorNumber.ToString());
                    }
                }
            }
            // Delete Maintenance Lock file
            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.MAINT_LOCK))
            {
                // The lock file is removed after all permission updates, even when some of them
                // failed.
                File.Delete(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.MAINT_LOCK);
            }
        }

        // Sees if the maintenance thread is running (as opposed to being idle)
        public bool MaintenanceActive()
        {
            // MaintenanceThread is null until StartMaintenance has run once; after that, IsAlive
            // reports whether the latest thread is still running.
            if (MaintenanceThread == null)
            {
                return false;
            }
            return MaintenanceThread.IsAlive;
        }

        /// <summary>
        /// Only sets the flag. The maintenance thread passes it by ref to the tree deletion and
        /// returns after that call if the flag is set, unpausing modules in its finally block. A
        /// run already past that call finishes normally.
        /// </summary>
        public void CancelMaintenance()
        {
            AbortMaintenance = true;
        }

        // Deletes snapshots (sets Deleted = True) starting at the point specified and deleting all up to the latest snapshot
        public ReturnResult DeleteSnapshot(string ModuleName, DateTime SnapshotTime)
        {
            try
            {
                LOG("Received Delete Snapshot request: Modulename = " + ModuleName + ", Snapshot Time = " + SnapshotTime.ToString());

                // If we want to delete all snapshots, set the date-time to the last known success. Note that successes after that will still not be deleted
                if (SnapshotTime >= GetLastSuccess(ModuleName))
                {
                    SnapshotTime = GetLastSuccessInHistory(ModuleName);
                }

                // Check the date-time in question is in the list, and is a valid snapshot
                if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                {
                    // Scans oldest first, and only the first successful entry decides. Found is
                    // set if that oldest success is at or before SnapshotTime, and the loop stops
                    // at it either way. Example: with successes at times 5 and 9, a SnapshotTime
                    // of 7 is found, while 3 is not, and the request returns Success with nothing
                    // deleted.
                    bool Found = false;
                    foreach (XMLResults xResults in GlobalResultsCache[ModuleName].ResultsList)
                    {
                        if (xResults.SnapshotTime.CompareTo(SnapshotTime) <= 0 && xResults.SnapshotResult == OperationResults.Success)
                        {
                            if (xMaster.LogTraces > 0)
                            {
                                LOG("Found: " + xResults.SnapshotTime.ToString());
                            }
                            Found = true;
                            break;
                        }
                        else if (xResults.SnapshotResult == OperationResults.Success)
                        {
                            break;
                        }
                    }
                    if (Found == false)
                    {
                        return ReturnResult.Success;
                    }

                    // Delete the snapshos
                    Exception e = new Exception();
                    LOG("Deleting from timestamp");
                    // The results log is changed first; only if that succeeds are the cached
                    // entries at or before SnapshotTime flagged, oldest first, until the first
                    // later entry.
                    if (XMLResultsCollectionFile.DeleteFromTimeStamp(SnapshotTime, ModuleName, out e) == ReturnResult.Success)
                    {
                        LOG("Delete from timestamp returned success");
                        // Mark snapshots in the cache as deleted, if required
                        foreach (XMLResults xResults in GlobalResultsCache[ModuleName].ResultsList)
                        {
                            if (xResults.SnapshotTime.CompareTo(SnapshotTime) > 0)
                            {
                                break;
                            }
                            if (xResults.Deleted == false)
                            {
                                LOG("Marking " + xResults.SnapshotTime.ToString() + " as deleted");
                                xResults.Deleted = true;
                            }
                        }
                    }
                    else
                    {
                        LOG("Error in DeleteSnapshot: " + e.Message + ", " + e.StackTrace);
                        // On a file failure, the cache is rebuilt from the logs so that its flags
                        // match what the file holds.
                        GetFullSnapshotList();
                        return ReturnResult.Failure;
                    }
                }
                else
                {
                    // With nothing cached, the request is logged and still reported as Success.
                    LOG("Cannot load any results");
                }
                return ReturnResult.Success;
            }
            catch (Exception e)
            {
                // An exception is reported as Failure without rebuilding the cache, unlike a
                // failed file update.
                LOG("Exception in Delete Snapshot: " + e.Message + ", " + e.StackTrace);
                return ReturnResult.Failure;
            }
        }

        /// <summary>
        /// Clears the deleted flag in the cache from the oldest entry forward. It skips entries
        /// already maintained, since maintained data can no longer be restored, and stops at the
        /// first entry that is not deleted.
        /// </summary>
        public ReturnResult UnDeleteSnapshots(string ModuleName)
        {
            try
            {
                Exception e;
                // When the file update fails, the cache is rebuilt from the logs and Failure is
                // returned. When the module has no cache entry, the file update alone decides the
                // result.
                if (XMLResultsCollectionFile.UnDeleteAll(ModuleName, out e) == ReturnResult.Success)
                {
                    if (GlobalResultsCache.ContainsKey(ModuleName))
                    {
                        if (GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                        {
                            foreach (XMLResults xResults in GlobalResultsCache[ModuleName].ResultsList)
                            {
                                if (xResults.Maintained == true)
                                {
                                    continue;
                                }
                                if (xResults.Deleted == false)
                                {
                                    break;
                                }
                                xResults.Deleted = false;
                            }
                        }
                    }
                    return ReturnResult.Success;
                }
                else
                {
                    LOG("Error in UnDeleteSnapshot: " + e.Message + ", " + e.StackTrace);
                    GetFullSnapshotList();
                    return ReturnResult.Failure;
                }
            }
            catch (Exception e)
            {
                LOG("Exception in UnDelete Snapshot: " + e.Message + ", " + e.StackTrace);
                return ReturnResult.Failure;
            }
        }

        // Sets the maintained flage for all snapshots prior to and including the datetime supplied
        private ReturnResult MarkMaintainedSnapshots(string ModuleName, DateTime SnapshotTime)
        {
            try
            {
                LOG("Received Mark Maintained Snapshots request for " + ModuleName + " for timestamp " + SnapshotTime.ToString());
                Exception e;

                // We need to notify model that all snapshots up to the last success CANNOT be undeleted by a UnDelete Snapshots request, so amend the delete from boundary
                // to EXCLUDE the last success (normally included in thie delete from operation)
                DateTime LastSuccess = System.DateTime.MaxValue;
                int i;
                if(GlobalResultsCache.ContainsKey(ModuleName)&&GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                {
                    for (i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                    {
                        if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == OperationResults.Success)
                        {
                            LastSuccess = GlobalResultsCache[ModuleName].ResultsList[i].SnapshotTime;
                            break;
                        }
                    }
                }
                // MaxValue remains only when nothing is cached or no cached entry succeeded; in
                // that case nothing is marked and Success is returned.
                if (LastSuccess == System.DateTime.MaxValue)
                {
                    return ReturnResult.Success;
                }
                
                // Update the master log
                if (XMLResultsCollectionFile.MarkMaintainedFromTimeStamp(SnapshotTime, LastSuccess, ModuleName, out e) == ReturnResult.Success)
                {
                    LOG("Mark maintained snapshots succeeded");
                    // Mark snapshots in the cache as maintained, if required
                    if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                    {
                        int sz = 0;
                        lock (UpdateResultsCacheLock)
                        {
                            // Flags cached entries at or before SnapshotTime that are not yet
                            // maintained, oldest first, counting them in sz; the walk stops at the
                            // first later entry.
                            foreach (XMLResults xResults in GlobalResultsCache[ModuleName].ResultsList)
                            {
                                if (xResults.SnapshotTime.CompareTo(SnapshotTime) > 0)
                                {
                                    break;
                                }
                                if (xResults.Maintained == false)
                                {
                                    if (xMaster.LogTraces > 0)
                                    {
                                        LOG("Marking " + xResults.SnapshotTime.ToString() + " as maintained");
                                    }
                                    xResults.Maintained = true;
                                    ++sz;
                                }
                            }
                        }
                        // Takes the number of newly maintained entries off GlobalSnapshotCount, so
                        // 12 with sz 3 becomes 9.
                        UpdateSnapshotCount(ModuleName, 0, -sz);
                    }
                    return ReturnResult.Success;
                }
                else
                {
                    LOG("Error in MaintainSnapshots: " + e.Message + ", " + e.StackTrace);
                    GetFullSnapshotList();
                    return ReturnResult.Failure;
                }
            }
            catch (Exception e)
            {
                // An exception is logged and returned as Failure, and the cache is left as it was.
                LOG("Exception in Mark Maintained Snapshots: " + e.Message + ", " + e.StackTrace);
                return ReturnResult.Failure;
            }
        }

        // Deletes snapshots according to size, count and time settings
        private ReturnResult TrimSnapshots(string ModuleName)
        {
            try
            {
                LOG("Received Trim Snapshots request for " + ModuleName);
                // Refreshes the cache first so that the age and size checks below see the latest
                // entries.
                UpdateSnapshotList(ModuleName);
                List<XMLModule> ModList = GetModuleList();
                foreach (XMLModule xMod in ModList)
                {
                    if (xMod.ModuleName == ModuleName)
                    {
                        if(xMod.Details.TrimSnapshotsCount <= 0 && xMod.Details.TrimSnapshotsTime <=0 && xMod.Details.TrimSnapshotsSize <= 0)
                        {
                            // Nothing to do
                            return ReturnResult.Success;
                        }
                        LOG("Module has positive setting");
                        DateTime Start = DateTime.MinValue;
                        
                        // Check for the most recent successful snapshot
                        if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                        {
                            // If we are trimming by age, get the datetime required to be deleted up to. This is quicker to do once ahead of time.
                            if (xMod.Details.TrimSnapshotsTime > 0)
                            {
                                LOG("Trimming Snapshots by AGE");
                                // The age limit is measured from the newest successful snapshot,
                                // not from the current clock. With no success, Start stays
                                // MinValue and age trimming is skipped.
                                for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                                {
                                    if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == OperationResults.Success)
                                    {
                                        Start = GlobalResultsCache[ModuleName].ResultsList[i].SnapshotTime;
                                        LOG("Calculated date and time to subtract as " + Start.ToString());
                                        break;
                                    }
                                }
                                if (Start != DateTime.MinValue)
                                {
                                    // Subtract the number of days required from the actual date and time of the most recent snapshot
                                    DateTime DeleteBefore = Start.Subtract(TimeSpan.FromDays(xMod.Details.TrimSnapshotsTime));
                                    LOG("Calculated Delete Before date as " + DeleteBefore.ToString());
                                    // Example: a newest success at noon with TrimSnapshotsTime 30
                                    // gives a DeleteBefore of noon thirty days earlier.
                                    // DeleteSnapshot flags entries up to that time, and a failure
                                    // there ends trimming before the size check.
                                    if (DeleteSnapshot(ModuleName, DeleteBefore)==ReturnResult.Failure)
                                    {
                                        return ReturnResult.Failure;
                                    }
                                }
                            }
                            // If we are maintaining by count, just enough snapshots to satisfy the requirements. Currently inactive.
                            if (xMod.Details.TrimSnapshotsCount != 0)
                            {
                                // Any non-zero count, negative values included, only produces this
                                // log line.
                                LOG("Trimming Snapshots by COUNT");
                            }
                            // If we are trimming by size, calculate the maximum size amd keep deleting snapshots until this is met
                            if (xMod.Details.TrimSnapshotsSize > 0)
                            {
                                LOG("Trimming Snapshots by SIZE");
                                // Firstly check if maintenance is already pending - don't take any other action until it's dealt with
                                bool FoundMaintenancePending = false;
                                // Scans oldest first. Entries already deleted and maintained are
                                // skipped; the first deleted-but-unmaintained entry means
                                // maintenance is pending; and the scan stops at the first entry
                                // not deleted. Only the leading run of deleted entries is
                                // therefore examined.
                                foreach (XMLResults xResults in GlobalResultsCache[ModuleName].ResultsList)
                                {
                                    if (xResults.Maintained == false && xResults.Deleted == true)
                                    {
                                        FoundMaintenancePending = true;
                                        break;
                                    }
                                    else if (xResults.Deleted == false)
                                    {
                                        break;
                                    }
                                }
                                
                                if (!FoundMaintenancePending)
                                {
                                    // TotalSize is the SizeOfHistory of the newest successful
                                    // snapshot alone, or 0 if there is none, in which case nothing
                                    // is trimmed.
                                    long TotalSize = 0;
                                    // Look for the total size of the most recent successful snapshot
                                    for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                                    {
                                        if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == OperationResults.Success)
                                        {
                                            TotalSize += GlobalResultsCache[ModuleName].ResultsList[i].SizeOfHistory;
                                            break;
                                        }
                                    }
                                    // Calculate the allowed space in Bytes
                                    long AllowedSpace = xMod.Details.TrimSnapshotsSize;
                                    // The setting is multiplied by 1024 * 1024 after being widened
                                    // to long, so large settings do not overflow int; for example,
                                    // 500 gives 524,288,000.
                                    AllowedSpace *= 1024 * 1024;
                                    LOG("TotalSize = " + TotalSize.ToString() + ", AllowedSpace = " + AllowedSpace.ToString());
                                    if (TotalSize > AllowedSpace)
                                    {
                                        // Example: a TotalSize of 600,000,000 with an AllowedSpace
                                        // of 524,288,000 leaves a ToDelete of 75,712,000. Each
                                        // MarkOldestForMaintenance call subtracts the size it
                                        // returns, until the excess is covered or the call returns
                                        // -1.
                                        long ToDelete = TotalSize-AllowedSpace;
                                        while (ToDelete > 0)
                                        {
                                            LOG("Exceeded Size = " + ToDelete.ToString());
                                            long size = MarkOldestForMaintenance(ModuleName);
                                            if (size == -1)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                ToDelete -= size;
                                            }
                                        }
                                        LOG("Exited loop");
                                        // Set whenever the limit was exceeded, even if the loop
                                        // stopped on -1 before covering the excess; a completed
                                        // maintenance run clears it.
                                        MaintenanceUrgent = true;
                                    }
                                }
                                else
                                {
                                    LOG("Found Maintenance Pending");
                                }
                            }
                        }
                    }
                }
                // Also returned when the module name is not in the module list, with nothing done.
                return ReturnResult.Success;
            }
            catch (Exception e)
            {
                // Exceptions, including any from the cache refresh, are logged and reported as
                // Failure.
                LOG("Exception in TrimSnapshots: " + e.Message + ", " + e.StackTrace);
                return ReturnResult.Failure;
            }
        }
    }
}
