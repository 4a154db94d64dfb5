/*
 * Runs one backup pass for the module. On the first run it wipes the Latest and History folders
 * and copies every include into Latest. On later runs it first applies pending tree-view include
 * and exclude operations, then processes the change list in a simulated pass followed by a real
 * one, and then updates the history metadata. Consistency traces are written before destructive
 * steps, so a failed pass can be rolled back through RevertSnapshot and
 * HistoryFolderManager.RecoverHistory. Every early return inside the main try still runs the
 * finally block, which records results, postpones a failed run, persists include and exclude
 * changes and resets shared fields such as AbortSnapshot, Progress and TreeViewChanges. The code
 * indexes InternalModule.IncludeList[0] throughout to locate the backup drive and the upper
 * destination folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Fenriro.Common;
using Fenriro.Delta;

using static Fenriro.Common.Definitions;
using Fenriro.Common.Properties;

using Definitions = Fenriro.Common.Definitions;

namespace Fenriro.Engine
{
    /// <summary>
    /// Manages a single data set with include and exclude folders, backing up regularly
    /// </summary>
    public partial class ModuleManager
    {
        /// <summary>
        /// Takes a snapshot
        /// </summary>
        /// <param name="SnapshotTime">Time now</param>
        /// <param name="FreeSpace">Total free space on device</param>
        public void TakeSnapshot(DateTime SnapshotTime, long FreeSpace)
        {
            // FreeSpace is compared against the size the snapshot proposes to write, once before
            // tree-view operations and again after their sizes are added. SnapshotTime stamps the
            // consistency trace, the results, the log entries and every copy or delete call.
            // Success or failure is never returned: it is reported through UpdateStatus, the
            // results file and fields such as LastSnapshotWasSuccess.
            LOG(ModuleManager.Verb.Low, "TakeSnapshot started");

            // StartTime is subtracted from DateTime.Now in each of the three result-filling paths
            // (success, failure and exception) to give SnapshotDuration.
            DateTime StartTime = System.DateTime.Now;

            // These two objects collect results and errors for the whole pass. The final stage
            // writes them with WriteResults on both the success path and the failure path, so
            // every early return still leaves a results record.
            XMLResults xResults = new XMLResults();
            XMLErrors xErrors = new XMLErrors();
            
            // SkippedFiles is replaced on every call. It is refilled near the end from the errors
            // that are marked as skipped files, but only when the snapshot succeeds.
            SkippedFiles = new List<SkippedFile>();
            
            // DoBackupNow is captured here because the innermost finally clears it. The captured
            // value later marks the results as a manual backup on regular runs.
            bool ManualBackup = DoBackupNow;
            
            // A fresh log collects both real change entries and the "TVO: ..." entries added here.
            // TVOCount is kept separately so that TotalChanges can subtract the tree-view entries
            // from the total.
            LogEntries = new XMLLog();
            
            // ConsistencyWritten is set only when WriteConsistency succeeds. It is the only gate
            // for calling RevertSnapshot on failure, so a pass that never saved a trace is not
            // reverted.
            bool ConsistencyWritten = false;

            // SnapshotSuccess becomes true only on the last line of the main try. Any return or
            // exception before that line leaves it false and sends the finally block down the
            // failure path.
            bool SnapshotSuccess = false;
            // FailureProcessesDone records that the failure branch of the second final stage
            // already tried the revert. The innermost finally checks it so it does not repeat the
            // revert.
            bool FailureProcessesDone = false;
            // LatestFoundatEnd is set whenever a user abort is handled. Postpone then receives
            // DateTime.Now as the reference time instead of SnapshotTime.
            bool LatestFoundatEnd = false;

            // TVOCount counts the tree-view log entries inserted into LogEntries. It is reported
            // as TotalTreeViewOperations and subtracted when computing TotalChanges.
            int TVOCount = 0;

            // LatestFoundPatched becomes true only after the results are written, the drive is
            // confirmed present and the consistency traces are deleted. It alone selects the
            // success status and sets LastSnapshotWasSuccess in the innermost finally.
            bool LatestFoundPatched = false;
            // Removable marks that a missing-drive status was already raised. The final drive
            // check reads it to avoid raising status 4052 on top of it.
            bool Removable = false;

            // IsFirstTime selects the first-backup wording in the results, stops the cached master
            // from being updated, and makes the include/exclude document be rebuilt from the full
            // lists.
            bool IsFirstTime = false;

            // sz is passed by ref to the copy, delete and ProcessList calls, which add to its two
            // totals. Its totals reach the results only for a successful regular snapshot; a
            // failed one reports zero.
            SizeResult sz = new SizeResult();
            sz.DeltaInHistory = 0;
            sz.ChangeInLatest = 0;

            try
            {                
                // Any history-consistency trace left by an earlier call is removed first. As a
                // result, HistoryConsistencyExists in the failure path only sees a trace created
                // during this call.
                DeleteHistoryConsistency();

                UpdateStatus((int)Verbosity.Is_Standard,
                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                             null,
                             Definitions.Status.sSnapshot_Start, 509);

                // The thread runs at lowest priority for the whole pass. The first final stage
                // sets it back to Normal, which also happens after any early return.
                Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;

                // FirstTime() selects between a full copy into an emptied backup and an
                // incremental pass over the change list.
                if (FirstTime())
                {
                    LOG(ModuleManager.Verb.High, "Doing First Time Backup");

                    LOG(ModuleManager.Verb.High, "Latest Dest Path = " + InternalModule.IncludeList[0].LatestDestPath);

                    // The drive is checked before anything is deleted. A missing drive returns at
                    // once with Removable set, so the later drive check stays quiet.
                    if (!LatestDriveExists())
                    {
                        Removable = true;
                        // Substring(0, 3) keeps the first three characters of the destination, for
                        // example "E:\" from "E:\Backup\Latest".
                        UpdateStatus((int)Verbosity.Is_Important,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                     Definitions.Status.nOperationError, //nOperationError
                                     4047);

                        return;
                    }

                    IsFirstTime = true;
                    
                    // For a first backup, the Latest folder under the upper destination path is
                    // cleaned against the include list and the whole History folder is deleted.
                    // Any exception during either step raises status 4018 and returns before
                    // anything is copied.
                    try
                    {
                        LOG(ModuleManager.Verb.High, "Cleaning up directories: " + XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR);
                        WhCopyUtilities.DirectoryCleanup(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR, InternalModule.IncludeList);

                        LOG(ModuleManager.Verb.High, "Deleting History");
                        if (WhCopyUtilities.DirectoryExists(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR))
                        {
                            WhCopyUtilities.Win32DeleteDirectory(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR);
                        }
                    }
                    catch (Exception deleteEx)
                    {
                        UpdateStatus((int)Verbosity.Is_Important,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     null,
                                     Definitions.Status.nOperationError, //nOperationError
                                     4018, deleteEx);

                        return;
                    }

                    // The first backup starts a fresh result history: the success flag is reset
                    // and every stored results file for the module is deleted.
                    FoundOneSnapshotSuccess = false;

                    XMLResultsCollectionFile.DeleteAllResultsFiles(InternalModule.ModuleName);

                    // FileCount is rebuilt from scratch by summing the file counts of the include
                    // folders below.
                    FileCount = 0;

                    long TotalFileSize = 0;

                    // Sizing runs over copies of the include entries that carry only Path and
                    // LatestDestPath, so InternalModule.IncludeList itself is not touched here.
                    List<XMLInclude> tempIncludeList = new List<XMLInclude>();
                    foreach (XMLInclude include in InternalModule.IncludeList)
                    {
                        XMLInclude tempInclude = new XMLInclude();
                        tempInclude.LatestDestPath = include.LatestDestPath;
                        tempInclude.Path = include.Path;

                        tempIncludeList.Add(tempInclude);
                    }

                    foreach (XMLInclude include in tempIncludeList)
                    {
                        long fileCount = 0;

                        // Include folders that do not exist add neither bytes nor files. For
                        // example, includes of 2 GB and 1 GB plus one missing folder give a
                        // TotalFileSize of 3 GB.
                        if (System.IO.Directory.Exists(include.Path))
                        {
                            // The module's exclude list is applied, and the empty list means no
                            // extra exception patterns. fileCount is reset to 0 for each include
                            // before being added to FileCount.
                            TotalFileSize += WhCopyUtilities.Win32GetDirectorySizeWithExceptions(include.Path, InternalModule.ExcludeList, new List<string>(), ref fileCount);
                            FileCount += fileCount;
                        }
                    }

                    LOG(ModuleManager.Verb.High, "Filecount = " + FileCount.ToString());
                    xResults.FileCount = FileCount;

                    UpdateStatus((int)Verbosity.Is_Standard,
                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 null,
                                 Definitions.Status.sFirstBackup_Start, 510);

                    // Progress[1] holds the expected total and Progress[0] the running amount.
                    // FirstBackup advances Progress[0] by ref as files are written.
                    Progress[1] = TotalFileSize;
                    Progress[0] = 0;

                    LOG(ModuleManager.Verb.High, "Starting first backup");
                    bool abortedAndMovedFirstTime = false;
                    
                    List<string> ErrorListFirstTime = new List<string>();
                    List<string> IllegalCharacterFilesFirstTime = new List<string>();

                    XMLFileCounts ModuleFileCounts = new XMLFileCounts();

                    ModuleFileCounts = new XMLFileCounts();
                    // The file counts are seeded with the module name and the counted total and
                    // passed by ref to FirstBackup. They are stored into the ModuleFileCounts
                    // field only if no fatal error follows.
                    ModuleFileCounts.ModuleName = InternalModule.ModuleName;
                    ModuleFileCounts.AllFilesCount = FileCount;
                    // FirstBackup copies every include and returns the size of Latest. Fatal and
                    // non-fatal errors go to xErrors, plain messages go to ErrorListFirstTime and
                    // badly named files go to IllegalCharacterFilesFirstTime. The last argument
                    // reports an aborted-and-moved run. LogLevel 0 passes 1 as the logging flag,
                    // and any positive LogLevel passes 0.
                    xResults.SizeOfLatest = WhCopyUtilities.FirstBackup(InternalModule, ref xErrors, ErrorListFirstTime, ref ModuleFileCounts, IllegalCharacterFilesFirstTime, VSSPath, ref AbortSnapshot, ref WritingFile, ref Progress[0], ref ModuleManagerLogFile, ref LogTraceLock, IsBackupDeviceFAT, LogLevel > 0 ? 0 : 1, SnapshotTime, ref abortedAndMovedFirstTime);
                    LOG(ModuleManager.Verb.High, "Size of latest = " + xResults.SizeOfLatest.ToString());

                    // The first fatal error found raises status 4089 with its path, description
                    // and detail, then returns. Further errors are not examined.
                    foreach (XMLError error in xErrors.SnapshotErrors)
                    {
                        if (error.IsFatal == true)
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.nOperationError, //nOperationError
                                         4089,
                                         new Exception(error.Path + ", " + error.Description + ", " + error.ExceptionDetail));
                            return;
                        }
                    }

                    this.ModuleFileCounts = ModuleFileCounts;

                    // An aborted-and-moved first backup always returns, so it always ends as a
                    // failure. The branch only decides whether the cause is reported as a user
                    // abort or as a copy problem.
                    if (abortedAndMovedFirstTime)
                    {
                        // For a user abort, the flag is cleared and LatestFoundatEnd is set so the
                        // retry is scheduled from now. If Discarding is true, only ModuleErrorNo
                        // is recorded and no status is raised.
                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LatestFoundatEnd = true;

                            System.Threading.Thread.Sleep(500);

                            if (!Discarding)
                            {
                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.nOperationError, //nOperationError
                                             4012);
                            }
                            else
                            {
                                ModuleErrorNo = 4012;
                            }
                        }
                        else
                        {
                            // When the abort did not come from the user, a missing drive takes
                            // priority and raises status 4048. Otherwise status 4013 is raised,
                            // followed by the first collected messages.
                            if (!LatestDriveExists())
                            {
                                Removable = true;
                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                             Definitions.Status.nOperationError, //nOperationError
                                             4048);

                                return;
                            }

                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.nOperationError, //nOperationError
                                         4013);

                            // The pre-increment check stops at the eleventh entry, so at most ten
                            // messages are reported. For example, 25 errors give 10 statuses.
                            int tempc = 0;
                            foreach (string errr in ErrorListFirstTime)
                            {
                                if (++tempc > 10)
                                {
                                    break;
                                }

                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.nOperationError, //nOperationError
                                             4054, new Exception(errr));
                            }
                        }

                        return;
                    }

                    // A completed first backup reports at most ten non-fatal messages as status
                    // 4049. These messages do not fail the snapshot.
                    int tempd = 0;
                    foreach (string errr in ErrorListFirstTime)
                    {
                        if (++tempd > 10)
                        {
                            break;
                        }

                        UpdateStatus((int)Verbosity.Is_Important,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     null,
                                     Definitions.Status.nOperationError, //nOperationError
                                     4049, new Exception(errr));
                    }
                    
                    // Here the check is ++tempd < 10, so only entries 1 to 9 raise status 4500.
                    // Every name is still added to IllegalCharacterFiles, and on success each one
                    // becomes an error with code 537.
                    tempd = 0;
                    foreach (string illegal in IllegalCharacterFilesFirstTime)
                    {
                        if (++tempd < 10)
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.nOperationError, //nOperationError
                                         4500, new Exception(illegal));
                        }

                        IllegalCharacterFiles.Add(illegal);
                    }

                    // Tree-view changes are built only when no abort is pending.
                    if (!AbortSnapshot)
                    {
                        BuildTreeviewChanges(true);
                    }

                    LOG(ModuleManager.Verb.High, "Final Operations 1");
                    // TookCheckYet is set before the abort check below. The innermost finally sets
                    // it back to false whenever the snapshot does not end permanent.
                    TookCheckYet = true;

                    // An abort requested during FirstBackup or BuildTreeviewChanges is handled the
                    // same way as above and returns as a failure.
                    if (AbortSnapshot)
                    {
                        AbortSnapshot = false;
                        LatestFoundatEnd = true;

                        System.Threading.Thread.Sleep(500);

                        if (!Discarding)
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.nOperationError, //nOperationError
                                         4012);
                        }
                        else
                        {
                            ModuleErrorNo = 4012;
                        }

                        return;
                    }

                    // Each include is logged as "TVO: ADD". The entries are inserted at index 0,
                    // so the log lists them in reverse order of the include list.
                    foreach (XMLInclude include in InternalModule.IncludeList)
                    {
                        XMLLogEntry xLog = new XMLLogEntry();
                        xLog.ChangeType = "TVO: ADD";
                        xLog.DateTime = System.DateTime.Now;
                        xLog.FileName = include.Path;
                        xLog.FileSize = 0;

                        LOG(ModuleManager.Verb.Low, "Adding TVO Add: " + xLog.ChangeType + ", " + xLog.FileName + ", " + xLog.FileSize.ToString() + ", " + xLog.Renamed);
                        LogEntries.LogEntries.Insert(0, xLog);
                        TVOCount++;
                    }

                    foreach (XMLExclude exclude in InternalModule.ExcludeList)
                    {
                        XMLLogEntry xLog = new XMLLogEntry();

                        // An exclude without a FileFilter is logged as "TVO: DELETE", and one with
                        // a filter is logged as "TVO: EXCLUDE". FileName joins Path and FileFilter
                        // with no separator added, so any separator must already end Path.
                        if (exclude.FileFilter == "")
                        {
                            xLog.ChangeType = "TVO: DELETE";
                        }
                        else
                        {
                            xLog.ChangeType = "TVO: EXCLUDE";
                        }

                        xLog.DateTime = System.DateTime.Now;
                        xLog.FileName = exclude.Path + exclude.FileFilter;
                        xLog.FileSize = 0;

                        LOG(ModuleManager.Verb.Low, "Adding TVO Add: " + xLog.ChangeType + ", " + xLog.FileName + ", " + xLog.FileSize.ToString() + ", " + xLog.Renamed);
                        LogEntries.LogEntries.Insert(0, xLog);
                        TVOCount++;
                    }
                }
                else
                {
                    // A regular snapshot follows. Every step below that fails returns, which
                    // leaves SnapshotSuccess false for the finally block.
                    LOG(ModuleManager.Verb.Low, "Starting regular snapshot...");

                    UpdateStatus((int)Verbosity.Is_Standard,
                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 null,
                                 Definitions.Status.sSnapshot_PreparingForSnapshot, 511);
                                   
                    // InsertIntoList reports the total size the pass proposes to write through its
                    // out parameter. When it fails or aborts, the method returns without raising a
                    // status of its own here.
                    if (InsertIntoList(ref xErrors, out long totalProposedSize) == ReturnResult.rrFailOrAbort)
                    {
                        return;
                    }

                    LOG(ModuleManager.Verb.Low, "Checking total size and free space (" + totalProposedSize.ToString() + "/" + FreeSpace.ToString() + ")");
                    // The proposal must fit strictly within the free space. For example, 5 GB
                    // proposed against 4 GB free raises status 4042, while equal values pass.
                    if (totalProposedSize > FreeSpace)
                    {
                        UpdateStatus((int)Verbosity.Is_Important,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     null,
                                     Definitions.Status.nOperationError, //nOperationError
                                     4042, new Exception(totalProposedSize.ToString() + ", " + FreeSpace.ToString()));
                        return;
                    }

                    // A new consistency trace stamped with SnapshotTime is started. TVO processing
                    // and the deletion calls add entries to it by ref, and WriteConsistency saves
                    // it.
                    xConsistency = new XMLConsistencyTrace();
                    xConsistency.SnapshotTime = SnapshotTime;

                    // Pending tree-view operations are handled in three sweeps over the same list:
                    // logging and sizing, copying new includes, then two deletion passes for
                    // excludes.
                    if (TreeViewOperations != null && TreeViewOperations.Count > 0)
                    {
                        LOG(ModuleManager.Verb.Low, "Processing TVOs");

                        UpdateStatus((int)Verbosity.Is_Standard,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     null,
                                     Definitions.Status.sSnapshot_ProcessingTreeViewOperations, 524);

                        xResults.TreeViewChanged = true;
                        // Progress[1] is reset so it sums only the sizes of INCLUDE folders. It is
                        // replaced by totalProposedSize before ProcessList runs.
                        Progress[1] = 0;

                        // fileCount is shared by every operation in this sweep and passed by ref.
                        // It is added to FileCount once, after the loop.
                        long fileCount = 0;
                        foreach (TreeViewOperation operation in TreeViewOperations)
                        {
                            // The joined pattern string is used only for logging and keeps a
                            // trailing ", ".
                            string exceptionPatternTemp = "";
                            foreach (string s in operation.Exception_Pattern)
                            {
                                exceptionPatternTemp += s + ", ";
                            }

                            LOG(ModuleManager.Verb.Low, "Processing: " + operation.Operation.ToString() + ", " + operation.Path + ", " + operation.LatestDestPath + ", " + exceptionPatternTemp);

                            // Every operation gets a log entry and is counted in TVOCount before
                            // any work is done. The entry stays even if the operation later fails
                            // or is skipped.
                            XMLLogEntry xLog = new XMLLogEntry();
                            xLog.ChangeType = "TVO: " + operation.Operation.ToString();
                            xLog.DateTime = System.DateTime.Now;

                            // For UNEXCLUDE_FILES the first pattern is logged. Path "C:\Data" with
                            // pattern "*.tmp" gives "C:\Data *.tmp", and an empty Path gives just
                            // "*.tmp". At least one pattern is required here.
                            if (operation.Operation == Definitions.TreeViewOperations.UNEXCLUDE_FILES)
                            {
                                if (operation.Path == "")
                                {
                                    xLog.FileName = operation.Exception_Pattern[0];
                                }
                                else
                                {
                                    xLog.FileName = operation.Path + " " + operation.Exception_Pattern[0];
                                }
                            }
                            else
                            {
                                xLog.FileName = operation.Path;
                            }

                            xLog.FileSize = 0;
                            LogEntries.LogEntries.Insert(0, xLog);
                            TVOCount++;

                            if (operation.Operation == Definitions.TreeViewOperations.INCLUDE)
                            {
                                // Only an existing source folder adds to the size and gets a
                                // BackupStarted entry. A missing INCLUDE folder is logged but is
                                // otherwise skipped in this sweep and in the copy sweep.
                                if (Directory.Exists(operation.Path))
                                {
                                    UpdateStatus((int)Verbosity.Is_Standard,
                                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                 null,
                                                 Definitions.Status.sSnapshot_Start, 525);

                                    Progress[1] += WhCopyUtilities.Win32GetDirectorySizeWithExceptions(operation.Path, InternalModule.ExcludeList, operation.Exception_Pattern, ref fileCount);
                                    LOG(ModuleManager.Verb.Low, "Progress[1] = " + Progress[1].ToString());
                                    LOG(ModuleManager.Verb.Low, "Added FileCount = " + fileCount.ToString());

                                    UpdateStatus((int)Verbosity.Is_Standard,
                                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                 null,
                                                 Definitions.Status.sSnapshot_ProcessingTreeViewOperations, 524);

                                    string UncommittedPath = WhCopyUtilities.AddFinalSlashToPath(operation.LatestDestPath);
                                    // The destination mirrors the source without its drive. For
                                    // example, "C:\Users\a" under LatestDestPath
                                    // "E:\Backup\Latest" becomes "E:\Backup\Latest\Users\a".
                                    // Everything up to and including the first '\' or '/' is
                                    // dropped.
                                    UncommittedPath += operation.Path.Substring(operation.Path.IndexOfAny(new[] { '\\', '/' }) + 1);

                                    // Each exception path is mapped the same way, by dropping its
                                    // drive part. For example, "C:\Data\Skip" becomes
                                    // LatestDestPath plus "Data\Skip".
                                    List<string> exceptionsUncommitted = new List<string>();
                                    foreach (string s in operation.Exception_Pattern)
                                    {
                                        string UncommittedPathException = WhCopyUtilities.AddFinalSlashToPath(operation.LatestDestPath); 
                                        UncommittedPathException += s.Substring(s.IndexOfAny(new[] { '\\', '/' }) + 1);

                                        exceptionsUncommitted.Add(UncommittedPathException);
                                    }

                                    // The entry records the new destination folder, its excluded
                                    // sub-paths and PreviousSnapshotTime. WriteConsistency saves
                                    // it before any copy starts.
                                    xConsistency.ConsEntries.Add(new XMLConsistencyEntry(ConsistencyTrace.BackupStarted, UncommittedPath, "", exceptionsUncommitted, PreviousSnapshotTime));
                                }
                            }
                        }

                        LOG(ModuleManager.Verb.Low, "Total Progress[1] = " + Progress[1].ToString());
                        LOG(ModuleManager.Verb.Low, "Total Added FileCount = " + fileCount.ToString());
                        FileCount += fileCount;

                        // The second space check adds the size of the new includes to the earlier
                        // proposal. For example, 3 GB + 2 GB against 4 GB free raises status 4051
                        // and returns before anything is copied.
                        if (Progress[1] + totalProposedSize > FreeSpace)
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.nOperationError, //nOperationError
                                         4051, new Exception(totalProposedSize.ToString() + ", " + Progress[1].ToString() + ", " + FreeSpace.ToString()));
                            return;
                        }

                        // The trace is saved before the first copy. Only a successful save sets
                        // ConsistencyWritten, which later allows RevertSnapshot; a failed save is
                        // logged and the pass continues.
                        if (WriteConsistency())
                        {
                            LOG(ModuleManager.Verb.Low, "Wrote consistency file OK");
                            ConsistencyWritten = true;
                        }
                        else
                        {
                            LOG(ModuleManager.Verb.Low, "Failed to write consistency file");
                        }

                        LOG(ModuleManager.Verb.Low, "Processing additions");
                        // The additions sweep walks the same operations again and acts only on
                        // INCLUDE operations whose source folder still exists.
                        foreach (TreeViewOperation operation in TreeViewOperations)
                        {
                            TreeViewOperations op = operation.Operation;

                            if (op == Definitions.TreeViewOperations.INCLUDE)
                            {
                                string exceptionPatternTemp = "";
                                foreach (string s in operation.Exception_Pattern)
                                {
                                    exceptionPatternTemp += s + ", ";
                                }

                                LOG(ModuleManager.Verb.High, "Processing: " + operation.Operation.ToString() + ", " + operation.Path + ", " + operation.LatestDestPath + ", " + exceptionPatternTemp);

                                if (Directory.Exists(operation.Path))
                                {
                                    // The destination uses the same drive-dropping mapping as the
                                    // consistency entry, adding "\\" only when LatestDestPath
                                    // lacks it.
                                    string DestPathTVO = operation.LatestDestPath + (operation.LatestDestPath.EndsWith("\\") ? "" : "\\");
                                    DestPathTVO += operation.Path.Substring(operation.Path.IndexOfAny(new[] { '\\', '/' }) + 1);
    
                                    LOG(ModuleManager.Verb.High, "Copying " + operation.Path + " recursively with exceptions to " + DestPathTVO);

                                    string VSSPathTVO = "";
                                    // With shadow copies enabled, the VSSPath slot belongs to the
                                    // first include whose Path appears inside operation.Path. If
                                    // none matches, the loop ends on the last index. An empty slot
                                    // leaves VSSPathTVO empty.
                                    if (InternalModule.ShadowCopy)
                                    {
                                        int VSSCount1 = -1;
                                        foreach (XMLInclude include in InternalModule.IncludeList)
                                        {
                                            VSSCount1++;
                                            if (operation.Path.Contains(include.Path))
                                            {
                                                break;
                                            }
                                        }

                                        if (VSSPath[VSSCount1] != "")
                                        {
                                            VSSPathTVO = VSSPath[VSSCount1];
                                        }
                                    }

                                    LOG(ModuleManager.Verb.High, "VSS path = " + VSSPathTVO);

                                    // The reverse-delta options take the block size from the
                                    // module details and are passed into the copy below.
                                    ReverseDeltaOptions rdo = new ReverseDeltaOptions(
                                        InternalModule.Details.ReverseDeltaBlockSize);

                                    // The file system queried is that of the first character of
                                    // operation.Path plus ":", for example "C:" for "C:\Data". Any
                                    // exception leaves the flag false. The result goes in as aTFS,
                                    // separately from IsBackupDeviceFAT.
                                    bool backupDeviceIsFAT = false;
                                    try
                                    {
                                        LogicalDrive destDrive = new LogicalDrive();
                                        Hardware.GetSingleLogicalDrive(ref destDrive, operation.Path.Substring(0, 1) + ":");
                                        if (destDrive.FileSystem.StartsWith("FAT"))
                                        {
                                            backupDeviceIsFAT = true;
                                        }
                                    }
                                    catch
                                    {
                                        backupDeviceIsFAT = false;
                                    }

                                    List<string> ErrorListTVO = new List<string>();
                                    List<string> IllegalCharacterFilesTVO = new List<string>();

                                    bool abortedAndMovedTVO = false;

                                    // The folder is copied with the module excludes and this
                                    // operation's patterns. rrFailOrAbort ends the whole snapshot.
                                    // A success with abortedAndMovedTVO set also ends it. Any
                                    // other success reports the collected messages and moves on to
                                    // the next operation.
                                    if (WhCopyUtilities.Win32CopyDirectoryWithExceptions(
                                        /*src:*/ operation.Path,
                                        /*dest:*/ DestPathTVO,
                                        /*userCalled:*/ true,
                                        /*snapshotTimeParam:*/ SnapshotTime,
                                        /*module:*/ InternalModule,
                                        /*xErrors:*/ xErrors,
                                        /*errorList:*/ ErrorListTVO,
                                        /*xFolderExceptions:*/ InternalModule.ExcludeList,
                                        /*exceptionPattern:*/ operation.Exception_Pattern,
                                        /*IllegalCharacterFiles:*/ IllegalCharacterFilesTVO,
                                        /*VSSPath:*/ VSSPathTVO,
                                        /*AbortSnapshot:*/ ref AbortSnapshot,
                                        /*WritingFile:*/ ref WritingFile,
                                        /*CurrentFileSize:*/ ref Progress[0],
                                        /*totalSizeChange*/ ref sz,
                                        /*reverseDelta:*/ InternalModule.Details.ReverseDelta,
                                        /*logFile*/ ref ModuleManagerLogFile,
                                        /*logTraceLock:*/ ref LogTraceLock,
                                        /*rdo*/ rdo, IsBackupDeviceFAT,
                                        /*aTFS*/ backupDeviceIsFAT,
                                        /*detailed_logging:*/
                                        LogLevel > 0 ? 0 : 1,
                                        /*abortedAndMoved*/ ref abortedAndMovedTVO) == ReturnResult.rrFailOrAbort)
                                    {
                                        // A user abort during the copy is reported as status 4011,
                                        // or only recorded in ModuleErrorNo when Discarding.
                                        if (AbortSnapshot)
                                        {
                                            AbortSnapshot = false;
                                            LatestFoundatEnd = true;

                                            System.Threading.Thread.Sleep(500);

                                            if (!Discarding)
                                            {
                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             null,
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4011);
                                            }
                                            else
                                            {
                                                ModuleErrorNo = 4011;
                                            }
                                        }
                                        else
                                        {
                                            // The drive root, for example "E:\" from
                                            // "E:\Backup\Latest", or the mount point "/mnt/backup".
                                            if (!Directory.Exists(Hardware.GetDriveRoot(InternalModule.IncludeList[0].LatestDestPath)))
                                            {
                                                Removable = true;
                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4048);

                                                return;
                                            }

                                            UpdateStatus((int)Verbosity.Is_Important,
                                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                         null,
                                                         Definitions.Status.nOperationError, //nOperationError
                                                         4015);
                                        }

                                        // Any failed INCLUDE copy returns at once. Later
                                        // operations are not processed, and TreeViewOperations is
                                        // not cleared, so its entries remain for the next run.
                                        return;
                                    }

                                    // An aborted-and-moved copy that still returned success is
                                    // handled like the first-backup case: a user abort gives
                                    // status 4011, and otherwise a drive check is followed by
                                    // status 4053 and up to ten messages (status 4055).
                                    if (abortedAndMovedTVO)
                                    {
                                        if (AbortSnapshot)
                                        {
                                            AbortSnapshot = false;
                                            LatestFoundatEnd = true;

                                            System.Threading.Thread.Sleep(500);

                                            if (!Discarding)
                                            {
                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             null,
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4011);
                                            }
                                            else
                                            {
                                                ModuleErrorNo = 4011;
                                            }
                                        }
                                        else
                                        {
                                            if (!LatestDriveExists())
                                            {
                                                Removable = true;
                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4048);

                                                return;
                                            }

                                            UpdateStatus((int)Verbosity.Is_Important,
                                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                         null,
                                                         Definitions.Status.nOperationError, //nOperationError
                                                         4053);

                                            int tempc = 0;
                                            foreach (string errr in ErrorListTVO)
                                            {
                                                if (++tempc > 10)
                                                {
                                                    break;
                                                }

                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             null,
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4055, new Exception(errr));
                                            }
                                        }

                                        return;
                                    }

                                    // Non-fatal copy messages are capped at ten and reported as
                                    // status 4049. Badly named files follow the same nine-status
                                    // rule as in the first backup.
                                    int tempd = 0;

                                    foreach (string errr in ErrorListTVO)
                                    {
                                        if (++tempd > 10)
                                        {
                                            break;
                                        }

                                        UpdateStatus((int)Verbosity.Is_Important,
                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                     null,
                                                     Definitions.Status.nOperationError, //nOperationError
                                                     4049, new Exception(errr));

                                    }

                                    tempd = 0;
                                    foreach (string illegal in IllegalCharacterFilesTVO)
                                    {
                                        if (++tempd < 10)
                                        {
                                            UpdateStatus((int)Verbosity.Is_Important,
                                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                         null,
                                                         Definitions.Status.nOperationError, //nOperationError
                                                         4500, new Exception(illegal));
                                        }

                                        IllegalCharacterFiles.Add(illegal);
                                    }
                                }
                            }
                        }

                        // FailureCode is 1 for a failed EXCLUDE deletion, 2 for a failed
                        // UNEXCLUDE_FILES deletion and 3 for a real deletion that reported an
                        // abort. It is declared once and never reset, because any non-zero value
                        // returns.
                        int FailureCode = 0;                        
                        LOG(ModuleManager.Verb.Low, "Processing deletions");

                        // These are the Latest and History roots under the upper destination path.
                        // MoveFilesToHistory moves deleted items from the first to the second.
                        string OldFilesPathTVO = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
                        string NewFilesPathTVO = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;

                        LOG(ModuleManager.Verb.Low, "PurePathToLatest: " + OldFilesPathTVO);
                        LOG(ModuleManager.Verb.Low, "PurePathToHistory: " + NewFilesPathTVO);

                        // Pass 0 simulates the deletions so the consistency trace lists what will
                        // go, and saves it. Pass 1 performs the deletions and moves the affected
                        // files to history. A failure in either pass stops processing at that
                        // operation.
                        for (int Pass = 0; Pass < 2; Pass++)
                        {
                            foreach (TreeViewOperation operation in TreeViewOperations)
                            {
                                // files is new for each operation. The deletion calls fill it by
                                // ref, and in pass 1 it is handed to MoveFilesToHistory.
                                List<string> files = new List<string>();

                                switch (operation.Operation)
                                {
                                    case Definitions.TreeViewOperations.EXCLUDE:
                                        string exceptionPatternTemp = "";
                                        foreach (string s in operation.Exception_Pattern)
                                        {
                                            exceptionPatternTemp += s + ", ";
                                        }

                                        LOG(ModuleManager.Verb.High, "Processing: " + operation.Operation.ToString() + ", " + operation.Path + ", " + operation.LatestDestPath + ", " + exceptionPatternTemp);

                                        string DestPathTVO = WhCopyUtilities.AddFinalSlashToPath(operation.LatestDestPath);
                                        DestPathTVO += operation.Path.Substring(
                                                                operation.Path.IndexOfAny(new[] { '\\', '/' }) + 1);

                                        LOG(ModuleManager.Verb.High, "TVO path: " + operation.Path + ", Destination path: " + DestPathTVO);

                                        // In pass 0, only an EXCLUDE with patterns is simulated
                                        // (calcSize false), which adds its entries to
                                        // xConsistency; the trace is saved if the simulation
                                        // succeeds. The local Aborted value is not read
                                        // afterwards.
                                        if (Pass == 0 && operation.Exception_Pattern.Count != 0)
                                        {
                                            LOG(ModuleManager.Verb.High, "Deleting (simulation)");

                                            bool Aborted = false;

                                            if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(DestPathTVO, operation.Exception_Pattern,
                                                    /*userCalled:*/ true,
                                                    /*module:*/ InternalModule,
                                                    /*xErrors:*/ xErrors,
                                                    /*lstErrors:*/ new List<string>(),
                                                    /*Aborted:*/ ref AbortSnapshot,
                                                    /*snapshotTimeParam:*/ SnapshotTime,
                                                    /*previousSnapshotTimeParam:*/ PreviousSnapshotTime,
                                                    /*filesDeletedList:*/ ref files,
                                                    /*totalSizeChange:*/ ref sz,
                                                    /*calcSize:*/ false,
                                                    /*xCons:*/ ref xConsistency,
                                                    /*simulate:*/ true,
                                                    /*FirstTime:*/ false,
                                                  /*logFile*/ ref ModuleManagerLogFile,
                                                    /*logTraceLock:*/ ref LogTraceLock,
                                                /*detailed_logging:*/ LogLevel > 0 ? 0 : 1, ref Aborted) == ReturnResult.rrFailOrAbort)
                                            {
                                                FailureCode = 1;
                                            }
                                            else
                                            {
                                                LOG(ModuleManager.Verb.Low, "Writing consistency");

                                                if (WriteConsistency())
                                                {
                                                    LOG(ModuleManager.Verb.Low, "Wrote consistency file OK");
                                                    ConsistencyWritten = true;
                                                }
                                                else
                                                {
                                                    LOG(ModuleManager.Verb.Low, "Failed to write consistency file");
                                                }
                                            }
                                        }
                                        else if (Pass != 0)
                                        {
                                            LOG(ModuleManager.Verb.High, "Deleting directory with exceptions");

                                            bool AbortedTVO = false;
                                            List<string> ErrorListTVO = new List<string>();

                                            if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(DestPathTVO, operation.Exception_Pattern, true, InternalModule, xErrors,
                                                    /*lstErrors:*/ ErrorListTVO,
                                                    /*Aborted:*/ ref AbortSnapshot,
                                                    /*snapshotTimeParam:*/ SnapshotTime,
                                                    /*previousSnapshotTimeParam:*/ PreviousSnapshotTime,
                                                    /*filesDeletedList:*/ ref files,
                                                    /*totalSizeChange:*/ ref sz,
                                                    /*calcSize:*/ false,
                                                    /*xCons:*/ ref xConsistency,
                                                    /*simulate:*/ false,
                                                    /*FirstTime:*/ false,
                                                    /*logFile*/ ref ModuleManagerLogFile,
                                                    /*logTraceLock:*/ ref LogTraceLock,
                                                /*detailed_logging:*/ LogLevel > 0 ? 0 : 1, ref AbortedTVO) == ReturnResult.rrFailOrAbort)
                                            {
                                                FailureCode = 1;
                                            }
                                            else
                                            {
                                                // A deletion that returned success but reported an
                                                // abort sets FailureCode 3 and reports up to ten
                                                // messages as status 4056. Without an abort, up to
                                                // ten messages are reported as status 4049 and the
                                                // pass continues.
                                                if (AbortedTVO)
                                                {
                                                    FailureCode = 3;
                                                    
                                                    int tempc = 0;
                                                    foreach (string errr in ErrorListTVO)
                                                    {
                                                        if (++tempc > 10)
                                                        {
                                                            break;
                                                        }
                                                        UpdateStatus((int)Verbosity.Is_Important,
                                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                     null,
                                                                     Definitions.Status.nOperationError, //nOperationError
                                                                     4056, new Exception(errr));
                                                    }
                                                }
                                                else
                                                {
                                                    int tempc = 0;
                                                    foreach (string errr in ErrorListTVO)
                                                    {
                                                        if (++tempc > 10)
                                                        {
                                                            break;
                                                        }

                                                        UpdateStatus((int)Verbosity.Is_Important,
                                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                     null,
                                                                     Definitions.Status.nOperationError, //nOperationError
                                                                     4049, new Exception(errr));
                                                    }
                                                }
                                            }
                                        }

                                        // A plain folder exclude has no patterns. Pass 0 records
                                        // one DeletionStarted entry for the whole destination
                                        // folder, and pass 1 adds that folder to files so it moves
                                        // to history as a single item.
                                        if (operation.Exception_Pattern.Count == 0)
                                        {
                                            if (Pass == 0)
                                            {
                                                xConsistency.ConsEntries.Add(
                                                    new XMLConsistencyEntry(ConsistencyTrace.DeletionStarted, DestPathTVO, "",
                                                        new List<string>(), PreviousSnapshotTime));
                                            }
                                            else
                                            {
                                                files.Add(DestPathTVO);
                                            }
                                        }

                                        break;

                                    case Definitions.TreeViewOperations.UNEXCLUDE_FILES:

                                        string exceptionPatternTemp2 = "";

                                        foreach (string s in operation.Exception_Pattern)
                                        {
                                            exceptionPatternTemp2 += s + ", ";
                                        }

                                        LOG(ModuleManager.Verb.High, "Processing: " + operation.Operation.ToString() + ", " + operation.Path + ", " + operation.LatestDestPath + ", " + exceptionPatternTemp2);

                                        string DestPathTVO2 = operation.LatestDestPath + (operation.LatestDestPath.EndsWith("\\") ? "" : "\\");
                                        DestPathTVO2 += operation.Path.Substring(operation.Path.IndexOfAny(new[] { '\\', '/' }) + 1);
                                        LOG(ModuleManager.Verb.High, "TVO path: " + operation.Path + ", Destination path: " + DestPathTVO2);

                                        // FileRecursive comes from the last exclude whose
                                        // FileFilter equals the first pattern and whose Path
                                        // matches operation.Path or is empty. It defaults to false
                                        // when nothing matches.
                                        bool FileRecursive = false;

                                        foreach (XMLExclude exclude in InternalModule.ExcludeList)
                                        {
                                            if (exclude.FileFilter == operation.Exception_Pattern[0])
                                            {
                                                // Both sides are compared with a final slash added,
                                                // so "C:\Data" and "C:\Data\" count as equal. An
                                                // exclude with an empty Path matches any folder.
                                                if (WhCopyUtilities.AddFinalSlashToPath(exclude.Path) == WhCopyUtilities.AddFinalSlashToPath(operation.Path) || exclude.Path == "")
                                                {
                                                    FileRecursive = exclude.Recursive;
                                                }
                                            }
                                        }

                                        // Unlike EXCLUDE, the pattern deletion is simulated in
                                        // pass 0 for every UNEXCLUDE_FILES operation, and the
                                        // trace is saved again when the simulation succeeds.
                                        if (Pass == 0)
                                        {
                                            LOG(ModuleManager.Verb.High, "Deleting (simulation)");
                                           
                                            bool Aborted = false;

                                            if (WhCopyUtilities.Win32DeleteFilePattern(DestPathTVO2, FileRecursive, operation.Exception_Pattern[0],
                                                    /*Aborted:*/ ref AbortSnapshot,
                                                    /*module:*/ InternalModule,
                                                    /*xErrors:*/ xErrors,
                                                    /*lstErrors:*/ new List<string>(),
                                                    /*snapshotTimeParam:*/ SnapshotTime,
                                                    /*previousSnapshotTimeParam:*/ PreviousSnapshotTime,
                                                    /*filesDeletedList:*/ ref files,
                                                    /*totalSizeChange:*/ ref sz,
                                                    /*xCons:*/ ref xConsistency,
                                                    /*simulate:*/ true,
                                                  /*logFile*/ ref ModuleManagerLogFile,
                                                    /*logTraceLock:*/ ref LogTraceLock,
                                                    /*detailed_logging:*/ LogLevel > 0 ? 0 : 1,
                                                    /*aborted:*/ ref Aborted) == ReturnResult.rrFailOrAbort)
                                            {
                                                FailureCode = 2;
                                            }
                                            else
                                            {
                                                if (WriteConsistency())
                                                {
                                                    LOG(ModuleManager.Verb.Low, "Wrote consistency file OK");
                                                    ConsistencyWritten = true;
                                                }
                                                else
                                                {
                                                    LOG(ModuleManager.Verb.Low, "Failed to write consistency file");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            LOG(ModuleManager.Verb.High, "Deleting file pattern");

                                            bool AbortedTVO = false;

                                            List<string> ErrorListTVO = new List<string>();

                                            // The real pattern deletion uses the same destination,
                                            // recursion flag and first pattern as the simulation.
                                            // Removed paths are collected in files for the move to
                                            // history.
                                            if (WhCopyUtilities.Win32DeleteFilePattern(DestPathTVO2, FileRecursive, operation.Exception_Pattern[0],
                                                    /*Aborted*/ref AbortSnapshot,
                                                    /*module:*/ InternalModule,
                                                    /*xErrors:*/ xErrors,
                                                    /*lstErrors:*/ ErrorListTVO,
                                                    /*snapshotTimeParam:*/ SnapshotTime,
                                                    /*previousSnapshotTimeParam:*/ PreviousSnapshotTime,
                                                    /*filesDeletedList:*/ ref files,
                                                    /*totalSizeChange:*/ ref sz,
                                                    /*xCons:*/ ref xConsistency,
                                                    /*simulate:*/ false,
                                                  /*logFile*/ ref ModuleManagerLogFile,
                                                    /*logTraceLock:*/ ref LogTraceLock,
                                                    /*detailed_logging:*/ LogLevel > 0 ? 0 : 1,
                                                    /*aborted:*/ ref AbortedTVO) == ReturnResult.rrFailOrAbort) 
                                            {
                                                FailureCode = 2;
                                            }
                                            else
                                            {
                                                if (AbortedTVO)
                                                {
                                                    FailureCode = 3;

                                                    int tempc = 0;
                                                    foreach (string errr in ErrorListTVO)
                                                    {
                                                        if (++tempc > 10)
                                                        {
                                                            break;
                                                        }

                                                        UpdateStatus((int)Verbosity.Is_Important,
                                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                     null,
                                                                     Definitions.Status.nOperationError, //nOperationError
                                                                     4056, new Exception(errr));
                                                    }

                                                    // This break leaves the switch early. FailureCode 3
                                                    // is then handled by the check below.
                                                    break;
                                                }
                                                else
                                                {
                                                    int tempc = 0;
                                                    foreach (string errr in ErrorListTVO)
                                                    {
                                                        if (++tempc > 10)
                                                        {
                                                            break;
                                                        }

                                                        UpdateStatus((int)Verbosity.Is_Important,
                                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                                     null,
                                                                     Definitions.Status.nOperationError, //nOperationError
                                                                     4049, new Exception(errr));
                                                    }
                                                }
                                            }
                                        }

                                        break;
                                }

                                // The check runs after every operation in both passes. A user
                                // abort gives status 4011 and a missing drive gives status 4048.
                                // Otherwise the code maps to a status: 1 to 4016, 2 to 4017, 3 to
                                // 4019. Every branch returns.
                                if (FailureCode != 0)
                                {
                                    if (AbortSnapshot)
                                    {
                                        AbortSnapshot = false;
                                        LatestFoundatEnd = true;

                                        System.Threading.Thread.Sleep(500);

                                        if (!Discarding)
                                        {
                                            UpdateStatus((int)Verbosity.Is_Important,
                                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                         null,
                                                         Definitions.Status.nOperationError, //nOperationError
                                                         4011);
                                        }
                                        else
                                        {
                                            ModuleErrorNo = 4011;
                                        }
                                    }
                                    else
                                    {
                                        if (!Directory.Exists(Hardware.GetDriveRoot(InternalModule.IncludeList[0].LatestDestPath)))
                                        {
                                            Removable = true;
                                            UpdateStatus((int)Verbosity.Is_Important,
                                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                         "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                                         Definitions.Status.nOperationError, //nOperationError
                                                         4048);

                                            return;
                                        }

                                        switch (FailureCode)
                                        {
                                            case 1:
                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             null,
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4016);

                                                break;
                                            case 2:
                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             null,
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4017);

                                                break;
                                            case 3:
                                                UpdateStatus((int)Verbosity.Is_Important,
                                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                             null,
                                                             Definitions.Status.nOperationError, //nOperationError
                                                             4019);

                                                break;
                                        }
                                    }

                                    return;
                                }
                                else
                                {
                                    // Only pass 1 moves files to history. On failure, the last
                                    // fatal error in xErrors is attached to status 4064, and the
                                    // exception stays null if no error is fatal.
                                    if (Pass != 0 && MoveFilesToHistory(files, OldFilesPathTVO, NewFilesPathTVO, /*userCalled:*/
                                            true, xErrors) == ReturnResult.rrFailOrAbort)
                                    {
                                        Exception ex = null;

                                        foreach (XMLError error in xErrors.SnapshotErrors)
                                        {
                                            if (error.IsFatal)
                                            {
                                                ex = new Exception(error.Path + ", " + error.ErrorCode + ", " + error.Description + ", " + error.ExceptionDetail);
                                            }
                                        }

                                        UpdateStatus((int)Verbosity.Is_Important,
                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                     null,
                                                     Definitions.Status.nOperationError, //nOperationError
                                                     4064, ex);
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // DoNotRunCleanup affects only the current snapshot: when it is set, it is
                    // cleared here.
                    if (DoNotRunCleanup == false)
                    {
                        string LatestPathTempClean = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
                        
                        LOG(ModuleManager.Verb.High, "Cleaning directory: " + LatestPathTempClean);
                    }
                    else
                    {
                        DoNotRunCleanup = false;
                    }

                    // Pending operations are cleared only after every one was processed. Each
                    // earlier return leaves them in place for the next run.
                    if (TreeViewOperations != null)
                    {
                        TreeViewOperations.Clear();
                    }

                    // The progress total now becomes the proposal from InsertIntoList, for the
                    // ProcessList passes that follow.
                    Progress[1] = totalProposedSize;
                    
                    // The map compares keys ordinally and ignores case, so "C:\Data\a.txt" and
                    // "c:\data\A.TXT" share one entry. The same map passes through the simulated
                    // ProcessList, the real ProcessList and UpdateMetaData, in that order.
                    SortedDictionary<string, MetaDataEntry> oMap = new SortedDictionary<string, MetaDataEntry>(StringComparer.OrdinalIgnoreCase);

                    LOG(ModuleManager.Verb.Low, "Process List simulation... ");
                    // The first ProcessList call simulates (last argument true). Any result other
                    // than rrSuccess returns. Only a user abort raises status 4011 here; other
                    // failures return without a status from this method.
                    if (ProcessList(ref xErrors, ref oMap, ref sz, SnapshotTime, true) != ReturnResult.rrSuccess)
                    {
                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LatestFoundatEnd = true;

                            System.Threading.Thread.Sleep(500);

                            if (!Discarding)
                            {
                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.nOperationError, //nOperationError
                                             4011);
                            }
                            else
                            {
                                ModuleErrorNo = 4011;
                            }
                        }

                        return;
                    }

                    // The trace filled by the simulation is saved before the real pass. A failed
                    // save is only logged, and ConsistencyWritten keeps its earlier value.
                    LOG(ModuleManager.Verb.Low, "Writing consistency");
                    if (!WriteConsistency())
                    {
                        LOG(ModuleManager.Verb.Low, "Write consistency failed!");
                    }
                    else
                    {
                        LOG(ModuleManager.Verb.Low, "Wrote consistency file OK");
                        ConsistencyWritten = true;
                    }

                    LOG(ModuleManager.Verb.Low, "Processing List... ");
                    // The real ProcessList pass uses the same map and totals and follows the same
                    // abort handling as the simulation.
                    if (ProcessList(ref xErrors, ref oMap, ref sz, SnapshotTime, false) != ReturnResult.rrSuccess)
                    {
                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LatestFoundatEnd = true;

                            System.Threading.Thread.Sleep(500);

                            if (!Discarding)
                            {
                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.nOperationError, //nOperationError
                                             4011);
                            }
                            else
                            {
                                ModuleErrorNo = 4011;
                            }
                        }

                        return;
                    }

                    // An abort requested while ProcessList still returned success also ends the
                    // pass as a failure.
                    if (AbortSnapshot)
                    {
                        AbortSnapshot = false;
                        LatestFoundatEnd = true;

                        System.Threading.Thread.Sleep(500);

                        if (!Discarding)
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.nOperationError, //nOperationError
                                         4011);
                        }
                        else
                        {
                            ModuleErrorNo = 4011;
                        }

                        return;
                    }

                    UpdateStatus((int)Verbosity.Is_Standard,
                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 null,
                                 Definitions.Status.sSnapshot_PatchingHistoryDirectory, 514);

                    List<string> patchedFiles = new List<string>();
                    // History metadata is updated from the change map. A failure is handled as a
                    // user abort (status 4011), a missing drive (status 4048) or status 4014 with
                    // up to ten entries from patchedFiles.
                    if (HistoryFolderManager.UpdateMetaData(oMap, InternalModule, SnapshotTime, patchedFiles, xErrors, ModuleManagerLogFile.FStream, 
                            LogTraceLock,
                            /*detailed_logging:*/ LogLevel > 0 ? 0 : 1,
                            IsFirstTime) == ReturnResult.rrFailOrAbort)
                    {
                        if (AbortSnapshot)
                        {
                            AbortSnapshot = false;
                            LatestFoundatEnd = true;

                            System.Threading.Thread.Sleep(500);

                            if (!Discarding)
                            {
                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.nOperationError, //nOperationError
                                             4011);
                            }
                            else
                            {
                                ModuleErrorNo = 4011;
                            }
                        }
                        else
                        {
                            if (!LatestDriveExists())
                            {
                                Removable = true;
                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             "Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                             Definitions.Status.nOperationError, //nOperationError
                                             4048);

                                return;
                            }

                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.nOperationError, //nOperationError
                                         4014);

                            int tempc = 0;
                            foreach (string errr in patchedFiles)
                            {
                                if (++tempc > 10)
                                {
                                    break;
                                }

                                UpdateStatus((int)Verbosity.Is_Important,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.nOperationError, //nOperationError
                                             4043, new Exception(errr));
                            }
                        }

                        return;
                    }

                    // After a successful update, up to ten entries from patchedFiles are still
                    // reported as status 4049 without failing the snapshot.
                    int tempe = 0;
                    foreach (string errr in patchedFiles)
                    {
                        if (++tempe > 10)
                        {
                            break;
                        }

                        UpdateStatus((int)Verbosity.Is_Important,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     null,
                                     Definitions.Status.nOperationError, //nOperationError
                                     4049, new Exception(errr));
                    }
                }

                // The root-folder patch runs after both the first-backup and regular branches.
                // Every include is patched even if one fails, and RegisterPatchComplete is called
                // only when all of them succeed.
                if (HistoryFolderManager.IsPatchRequired(InternalModule, ModuleManagerLogFile.FStream, LogTraceLock, 
                    /*detailed_logging:*/ LogLevel > 0 ? 0 : 1, IsFirstTime))
                {
                    List<string> patchedFiles = new List<string>();

                    string LatestPath22 = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.LATEST_DIR;
                    string HistoryPath22 = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + "\\" + FileNames.Default.HISTORY_DIR;

                    bool PatchedSuccessfullyAll = true;
                    foreach (XMLInclude include in InternalModule.IncludeList)
                    {
                        // AbortSnapshot is passed by ref as failedSnapshot, so the patch call can
                        // read or set the shared abort flag.
                        if (HistoryFolderManager.PatchMetaDataForRootFolders(
                                /*progressPath:*/ include.Path,
                                /*latestDestPath:*/ LatestPath22,
                                /*historyDestPath:*/ HistoryPath22,
                                /*xModule:*/ InternalModule,
                                /*snapshotTimeParam:*/ SnapshotTime,
                                /*failedSnapshot:*/ ref AbortSnapshot,
                                /*patchedFiles:*/ patchedFiles,
                                /*logFile*/ ModuleManagerLogFile.FStream,
                                /*logTraceLock:*/ LogTraceLock,
                                /*detailed_logging:*/ LogLevel > 0 ? 0 : 1,
                                /*isFirstTime:*/ IsFirstTime) == ReturnResult.rrFailOrAbort)
                        {
                            PatchedSuccessfullyAll = false;
                        }
                    }

                    // At most ten patch messages are reported as status 4057. Patch failures do
                    // not stop SnapshotSuccess from being set.
                    int temp = 0;

                    foreach (string errr in patchedFiles)
                    {
                        if (++temp > 10)
                        {
                            break;
                        }

                        UpdateStatus((int)Verbosity.Is_Important,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     null,
                                     Definitions.Status.nOperationError, //nOperationError
                                     4057, new Exception(errr));
                    }

                    if (PatchedSuccessfullyAll)
                    {
                        HistoryFolderManager.RegisterPatchComplete(InternalModule, ModuleManagerLogFile.FStream, LogTraceLock, 
                            /*detailed_logging:*/ LogLevel > 0 ? 0 : 1);
                    }
                }

                SnapshotSuccess = true;
            }
            catch (Exception except)
            {
                // Any exception escaping the pass raises status 4005 with the exception.
                // SnapshotSuccess stays false, so the finally block handles it as a failure.
                LOG(ModuleManager.Verb.High, "EXCEPTION: " + except.Message + ", " + except.StackTrace);
                UpdateStatus((int)Verbosity.Is_Important,
                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                             null,
                             Definitions.Status.nOperationError, //nOperationError
                             4005, except);
            }
            finally
            {
                // The first final stage fills the results, postpones a failed run and persists
                // renames and tree-view changes. It has its own catch, so the later stages still
                // run.
                try
                {
                    LOG(ModuleManager.Verb.Low, "Final Operations 2");

                    Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;

                    if (SnapshotSuccess)
                    {
                        LOG(ModuleManager.Verb.Low, "Snapshot success");

                        xResults.SnapshotResult = OperationResults.Success;
                        xResults.ModuleName = InternalModule.ModuleName;

                        xErrors.SnapshotResult = OperationResults.Success;

                        xResults.SnapshotDuration = System.DateTime.Now.Subtract(StartTime);
                        xResults.ErrNo = 0;
                        xResults.FileCount = FileCount;

                        xErrors.ErrNo = 0;
                        xResults.TotalErrors = xErrors.SnapshotErrors.Count;
                        xErrors.SnapshotTime = SnapshotTime;
                        xResults.SnapshotTime = SnapshotTime;
                        xResults.Deleted = false;
                        xResults.Maintained = false;

                        // On a regular success, a manual backup is flagged. Otherwise the original
                        // time is recorded when the run was a retry of a postponed one.
                        if (!IsFirstTime)
                        {
                            if (ManualBackup)
                            {
                                xResults.ManualBackup = true;
                            }
                            else
                            {
                                if (PostponedData.TryAgain)
                                {
                                    xResults.PostponedFrom = PostponedData.OriginalTime;
                                }
                            }

                            xResults.ChangeInLatest = sz.ChangeInLatest;
                            xResults.ChangeInHistory = sz.DeltaInHistory;

                            if (LogEntries != null)
                            {
                                LOG(ModuleManager.Verb.Low, "Setting Logentries");

                                LogEntries.SnapshotTime = SnapshotTime;
                                // The log is persisted. TotalChanges excludes tree-view entries,
                                // for example 12 entries with 3 TVOs give 9.
                                XMLLogFile.SetDocument(ref LogEntries, InternalModule.ModuleName);

                                xResults.TotalChanges = LogEntries.LogEntries.Count - TVOCount;
                                xResults.TotalTreeViewOperations = TVOCount;
                            }
                        }
                        else
                        {
                            xResults.FirstBackup = true;

                            if (LogEntries != null)
                            {
                                LOG(ModuleManager.Verb.Low, "Setting Logentries (first time)");

                                LogEntries.SnapshotTime = SnapshotTime;
                                XMLLogFile.SetDocument(ref LogEntries, InternalModule.ModuleName);

                                xResults.TotalChanges = 0;
                                xResults.TotalTreeViewOperations = TVOCount;
                            }
                        }

                        LOG(ModuleManager.Verb.Low, "Deleting closed log file");
                        // On success the closed log file is deleted. On failure it is reloaded
                        // through LoadOldChanges instead, so its changes are kept for the next
                        // attempt.
                        File.Delete(ClosedFileName);
                    }
                    else
                    {
                        LOG(ModuleManager.Verb.Low, "Backup failed");

                        // Postpone receives whether this was a first backup, a manual run, or a
                        // user abort, plus the reference time: now after an abort, otherwise
                        // SnapshotTime.
                        Postpone(IsFirstTime, ManualBackup, LatestFoundatEnd, LatestFoundatEnd ? DateTime.Now : SnapshotTime);

                        xResults.PostponedFrom = PostponedData.OriginalTime;
                        xResults.SnapshotResult = OperationResults.Failure;
                        xResults.ModuleName = InternalModule.ModuleName;
                        xResults.ErrNo = ModuleErrorNo;

                        xErrors.ErrNo = ModuleErrorNo;
                        xResults.SnapshotDuration = System.DateTime.Now.Subtract(StartTime);
                        xResults.TotalErrors = xErrors.SnapshotErrors.Count;
                        xErrors.SnapshotTime = SnapshotTime;
                        xResults.SnapshotTime = SnapshotTime;
                        xResults.Deleted = false;
                        xResults.Maintained = false;
                        xResults.FileCount = FileCount;

                        if (!IsFirstTime)
                        {
                            if (ManualBackup)
                            {
                                xResults.ManualBackup = true;
                            }

                            // A failed regular snapshot reports zero size change, whatever the
                            // copy and delete calls added to sz.
                            xResults.ChangeInHistory = 0;
                            xResults.ChangeInLatest = 0;
                            
                            xResults.TotalChanges = LogEntries.LogEntries.Count - TVOCount;
                            xResults.TotalTreeViewOperations = TVOCount;
                        }
                        else
                        {
                            xResults.FirstBackup = true;
                            xResults.TotalTreeViewOperations = TVOCount;
                        }

                        List<string> closedFile = new List<string>();
                        closedFile.Add(ClosedFileName);
                        LoadOldChanges(closedFile);
                    }

                    Progress[0] = 0;
                    Progress[1] = 0;

                    WritingFile = "";
                    Urgency_LastSnapshotFinished = System.DateTime.Now;
                 
                    try
                    {
                        // Each top-level rename produces two actions, for example "C:\Old" to
                        // "C:\New" gives IncludeAdd for "C:\New" and Remove for "C:\Old". They are
                        // appended to the stored document, or to a new one if reading fails.
                        if (TopLevelRenames != null && TopLevelRenames.Count > 0)
                        {
                            List<XMLIncludeExcludeWithAction> includeExcludeList = new List<XMLIncludeExcludeWithAction>();

                            foreach (KeyValuePair<string, string> rename in TopLevelRenames)
                            {
                                XMLInclude toInclude = new XMLInclude();
                                XMLInclude fromInclude = new XMLInclude();

                                toInclude.Path = rename.Value;
                                fromInclude.Path = rename.Key;
                                
                                includeExcludeList.Add(new XMLIncludeExcludeWithAction(toInclude, Definitions.TreeViewChanges.IncludeAdd, SnapshotTime));
                                includeExcludeList.Add(new XMLIncludeExcludeWithAction(fromInclude, Definitions.TreeViewChanges.Remove, SnapshotTime));
                            }

                            if (XMLIncludeExcludeFile.GetDocument(out XMLIncludeExcludeCollection xList, InternalModule.ModuleName) == ReturnResult.rrFailOrAbort)
                            {
                                xList = new XMLIncludeExcludeCollection();
                                
                                foreach (XMLIncludeExcludeWithAction incEx in includeExcludeList)
                                {
                                    xList.XIncExcList.Add(incEx);
                                }

                                LOG(ModuleManager.Verb.High, "Setting IncExcCollection document (update) - CHECK");
                                XMLIncludeExcludeFile.SetDocument(ref xList, InternalModule.ModuleName);
                            }
                            else
                            {
                                foreach (XMLIncludeExcludeWithAction incEx in includeExcludeList)
                                {
                                    xList.XIncExcList.Add(incEx);
                                }

                                LOG(ModuleManager.Verb.High, "Setting IncExcCollection document (new) - CHECK");
                                XMLIncludeExcludeFile.SetDocument(ref xList, InternalModule.ModuleName);
                            }
                        }
                    }
                    catch (Exception exEx)
                    {
                        // A failure while persisting renames is only logged. The renames are still
                        // cleared below.
                        LOG(ModuleManager.Verb.High, "Exception when adding TopLevelRenames (Snapshot): " + exEx.Message + ", " + exEx.StackTrace);
                    }

                    if (TopLevelRenames != null)
                    {
                        TopLevelRenames.Clear();
                    }

                    bool ChangesToWrite = false;

                    if (TreeViewChanges != null)
                    {
                        if (TreeViewChanges.Count != 0)
                        {
                            ChangesToWrite = true;
                        }
                    }

                    // A first backup writes a new document built from the full include and exclude
                    // lists, stamped with SnapshotTime. A regular run appends only the pending
                    // TreeViewChanges to the stored document, or to a new one.
                    if (ChangesToWrite || IsFirstTime)
                    {
                        if (IsFirstTime)
                        {
                            XMLIncludeExcludeCollection xList = new XMLIncludeExcludeCollection();

                            foreach (XMLInclude exclude in InternalModule.IncludeList)
                            {
                                XMLIncludeExcludeWithAction incExc1 = new XMLIncludeExcludeWithAction(exclude, Definitions.TreeViewChanges.IncludeAdd, SnapshotTime);
                                xList.XIncExcList.Add(incExc1);
                            }

                            foreach (XMLExclude exclude in InternalModule.ExcludeList)
                            {
                                XMLIncludeExcludeWithAction incExc2 = new XMLIncludeExcludeWithAction(exclude, Definitions.TreeViewChanges.ExcludeAdd, SnapshotTime);
                                xList.XIncExcList.Add(incExc2);
                            }

                            LOG(ModuleManager.Verb.High, "Setting IncExcCollection document (first time)");
                            XMLIncludeExcludeFile.SetDocument(ref xList, InternalModule.ModuleName);
                        }
                        else if (TreeViewChanges != null)
                        {
                            if (XMLIncludeExcludeFile.GetDocument(out XMLIncludeExcludeCollection xList, InternalModule.ModuleName) == ReturnResult.rrFailOrAbort)
                            {
                                xList = new XMLIncludeExcludeCollection();
                                
                                foreach (XMLIncludeExcludeWithAction incEx in TreeViewChanges)
                                {
                                    xList.XIncExcList.Add(incEx);
                                }

                                LOG(ModuleManager.Verb.High, "Setting IncExcCollection document (update)");
                                XMLIncludeExcludeFile.SetDocument(ref xList, InternalModule.ModuleName);
                            }
                            else
                            {
                                foreach (XMLIncludeExcludeWithAction incEx in TreeViewChanges)
                                {
                                    xList.XIncExcList.Add(incEx);
                                }

                                LOG(ModuleManager.Verb.High, "Setting IncExcCollection document (new)");
                                XMLIncludeExcludeFile.SetDocument(ref xList, InternalModule.ModuleName);
                            }
                        }
                    }

                    // Pending tree-view changes are cleared on success and on failure, after they
                    // are persisted.
                    if (TreeViewChanges != null)
                    {
                        TreeViewChanges.Clear();
                    }
                }
                catch (Exception except2)
                {
                    LOG(ModuleManager.Verb.High, "EXCEPTION: " + except2.Message + ", " + except2.StackTrace);
                    UpdateStatus((int)Verbosity.Is_Important,
                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 null,
                                 Definitions.Status.nOperationError, //nOperationError
                                 4041, except2);

                    // If the first final stage throws, the results are marked as failed and
                    // SnapshotSuccess is forced false, so the second stage takes the failure path.
                    xResults.SnapshotResult = OperationResults.Failure;
                    xResults.PostponedFrom = PostponedData.OriginalTime;
                    xResults.SnapshotResult = OperationResults.Failure;
                    xResults.ModuleName = InternalModule.ModuleName;
                    xResults.ErrNo = ModuleErrorNo;

                    xErrors.ErrNo = ModuleErrorNo;
                    xResults.SnapshotDuration = System.DateTime.Now.Subtract(StartTime);
                    xResults.FileCount = FileCount;
                    xResults.TotalErrors = xErrors.SnapshotErrors.Count;
                    xErrors.SnapshotTime = SnapshotTime;
                    xResults.SnapshotTime = SnapshotTime;
                    xResults.Deleted = false;
                    xResults.Maintained = false;

                    SnapshotSuccess = false;
                }

                // The second final stage decides whether the snapshot becomes permanent or is
                // reverted, then clears the per-run lists.
                try
                {
                    LOG(ModuleManager.Verb.Low, "Final Operations 3");

                    // A drive missing at this point fails the snapshot. Status 4052 is raised only
                    // if an earlier missing-drive status was not already raised.
                    if (!LatestDriveExists())
                    {
                        if (!Removable)
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         "- Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                         Definitions.Status.nOperationError, //nOperationError
                                         4052);
                        }

                        SnapshotSuccess = false;
                    }

                    if (SnapshotSuccess)
                    {
                        // Each badly named file becomes a skipped-file error with code 537 before
                        // the results are written.
                        foreach (string dummy in IllegalCharacterFiles)
                        {
                            xErrors.AddSS(true, dummy, dummy, 537, "", "", false);
                        }

                        LOG(ModuleManager.Verb.High, "MAKING SNAPSHOT PERMANENT");
                        // Results are written and copied to the destination before the consistency
                        // traces are deleted. The drive is then checked again; if it is gone, the
                        // last success record is turned into a failure, the traces are kept and
                        // LatestFoundPatched stays false.
                        WriteResults(ref xResults, ref xErrors, IsFirstTime);
                        CopyResultsFileToDest();

                        if (!LatestDriveExists())
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         "-- Drive: " + InternalModule.IncludeList[0].LatestDestPath.Substring(0, 3),
                                         Definitions.Status.nOperationError, //nOperationError
                                         4052);

                            Exception changeResultException = null;
                            if (XMLResultsCollectionFile.ChangeLastSuccessToFailure(InternalModule.ModuleName, ref changeResultException) != false)
                            {
                                LOG(ModuleManager.Verb.High, "Cannot remove last success: " + changeResultException.Message + ", " + changeResultException.StackTrace);
                            }
                        }
                        else
                        {
                            // The consistency traces are deleted only after the results exist and
                            // the drive is present. This is the step that makes the snapshot
                            // permanent.
                            LOG(ModuleManager.Verb.Low, "Deleting Consistency");
                            DeleteConsistency();
                            LOG(ModuleManager.Verb.Low, "Deleted Consistency");

                            DeleteHistoryConsistency();

                            FoundOneSnapshotSuccess = true;
                            LOG(ModuleManager.Verb.High, "MADE SNAPSHOT PERMANENT");

                            // For regular runs, the cached master file is updated: this module's
                            // include and exclude lists are replaced, or the module is appended if
                            // it is not listed. Exceptions here are only logged.
                            if (!IsFirstTime)
                            {
                                //update Cached XMLMaster
                                try
                                {
                                    LOG(ModuleManager.Verb.High, "Updating Cached XMLMaster");

                                    XMLMaster xMasterTemp = new XMLMaster();
                                    
                                    if (XMLMasterFile.GetCachedMasterFile(WhCopyUtilities.AddFinalSlashToPath(XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder)), ref xMasterTemp) == ReturnResult.rrSuccess)
                                    {
                                        LOG(ModuleManager.Verb.High, "Got Cached XMLMaster");

                                        bool found = false;

                                        foreach (XMLModule module in xMasterTemp.ModuleList)
                                        {
                                            if (module.ModuleName == InternalModule.ModuleName)
                                            {
                                                module.IncludeList.Clear();
                                                module.ExcludeList.Clear();

                                                foreach (XMLInclude include in InternalModule.IncludeList)
                                                {
                                                    module.IncludeList.Add(include);
                                                }

                                                foreach (XMLExclude exclude in InternalModule.ExcludeList)
                                                {
                                                    module.ExcludeList.Add(exclude);
                                                }

                                                found = true;
                                                break;
                                            }
                                        }

                                        if (!found)
                                        {
                                            xMasterTemp.ModuleList.Add(InternalModule);
                                        }

                                        XMLMasterFile.SetCachedDocument(ref xMasterTemp, XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder));

                                        LOG(ModuleManager.Verb.High, "Updated Cached XMLMaster");
                                    }
                                    else
                                    {
                                        LOG(ModuleManager.Verb.High, "Did not get Cached XMLMaster");
                                    }
                                }
                                catch (Exception exEx2)
                                {
                                    LOG(ModuleManager.Verb.High, "EXCEPTION While Updating Cached XMLMaster: " + exEx2.Message + ", " + exEx2.StackTrace);
                                }
                            }

                            LatestFoundPatched = true;
                        }

                        // Skipped files that still exist are queued again as Changed events
                        // carrying their current last-write time. A missing file, an empty
                        // SourcePath or any exception skips just that entry.
                        if (xErrors.SnapshotErrors.Count > 0)
                        {
                            LOG(ModuleManager.Verb.Low, "Readding skipped files to log");
                            
                            foreach (XMLError error in xErrors.SnapshotErrors)
                            {
                                try
                                {
                                    if (error.IsSkippedFile)
                                    {
                                        if (error.SourcePath != "" && File.Exists(error.SourcePath))
                                        {
                                            System.IO.FileSystemEventArgs _e = new System.IO.FileSystemEventArgs(WatcherChangeTypes.Changed, WhCopyUtilities.PathGetDirectoryName(error.SourcePath), WhCopyUtilities.PathGetFileName(error.SourcePath));
                                            System.IO.FileInfo fInfo = new System.IO.FileInfo(error.SourcePath);

                                            LOG(ModuleManager.Verb.Low, "Adding skipped file: " + _e.FullPath);
                                            SkippedFiles.Add(new SkippedFile(fInfo.LastWriteTime, _e));
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed snapshot still writes and copies its results. The rollback
                        // steps run only when Discarding is false.
                        LOG(ModuleManager.Verb.Low, "Snapshot failure...");
                       
                        WriteResults(ref xResults, ref xErrors, IsFirstTime);
                        CopyResultsFileToDest();

                        if (!Discarding)
                        {
                            if (!IsFirstTime)
                            {
                                UpdateStatus((int)Verbosity.Is_Standard,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.sSnapshot_Failed,
                                             517);
                            }

                            // RevertSnapshot runs only if a trace was saved. When it succeeds, the
                            // trace is deleted; when it fails, status 4203 is raised and the trace
                            // is kept.
                            if (ConsistencyWritten)
                            {
                                LOG(ModuleManager.Verb.Low, "Wrote consistency... trying revert");
                               
                                if (RevertSnapshot(false))
                                {
                                    LOG(ModuleManager.Verb.Low, "Revert succeeded");

                                    DeleteConsistency();
                                    LOG(ModuleManager.Verb.Low, "Deleted Consistency");
                                }
                                else
                                {
                                    UpdateStatus((int)Verbosity.Is_Standard,
                                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                 null,
                                                 Definitions.Status.nOperationError, //nOperationError
                                                 4203);
                                }
                            }

                            // History recovery runs separately, whenever a history trace exists.
                            // Its trace is deleted only when recovery succeeds; otherwise status
                            // 4204 is raised with the recovery detail.
                            if (HistoryConsistencyExists())
                            {
                                LOG(ModuleManager.Verb.Low, "Only trying history revert");

                                string recoverExceptionDetail = null;
                                if (HistoryFolderManager.RecoverHistory(InternalModule, out recoverExceptionDetail, ModuleManagerLogFile == null ? null : ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1) == ReturnResult.rrFailOrAbort)
                                {
                                    UpdateStatus((int)Verbosity.Is_Standard,
                                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                 null,
                                                 Definitions.Status.nOperationError, //nOperationError
                                                 4204, new Exception(recoverExceptionDetail));
                                }
                                else
                                {
                                    DeleteHistoryConsistency();
                                }
                            }

                            // FailureProcessesDone is set only when the rollback above ran, that
                            // is when not Discarding.
                            FailureProcessesDone = true;
                        }
                    }

                    // The per-run lists are cleared whether the snapshot ended permanent or
                    // failed.
                    FoundOneSnapshotEntry = true;

                    if (LogEntries != null)
                    {
                        LogEntries.LogEntries.Clear();
                    }

                    if (SortedChangeList != null)
                    {
                        SortedChangeList.Clear();
                    }

                    if (xErrors != null)
                    {
                        xErrors.SnapshotErrors.Clear();
                    }
                }
                catch (Exception except3)
                {
                    LOG(ModuleManager.Verb.High, "EXCEPTION: " + except3.Message + ", " + except3.StackTrace);
                    UpdateStatus((int)Verbosity.Is_Important,
                                 System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 null,
                                 Definitions.Status.nOperationError, //nOperationError
                                 4010, except3);
                }
                finally
                {
                    // The innermost finally always runs last. It resets the abort and
                    // manual-backup flags and the illegal-name list, then chooses the final
                    // status.
                    AbortSnapshot = false;
                    DoBackupNow = false;

                    IllegalCharacterFiles.Clear();

                    Thread.Sleep(100);

                    // Only a snapshot that reached the permanent step reports status 5002, sets
                    // LastSnapshotWasSuccess and deletes the recovered files.
                    if (LatestFoundPatched)
                    {
                        LOG(ModuleManager.Verb.Low, "SnapshotSuccess2");

                        LastSnapshotWasSuccess = true;

                        UpdateStatus((int)Verbosity.Is_Standard,
                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                     null,
                                     Definitions.Status.sSnapshot_Finish, 5002);

                        DeleteRecoveredFiles();
                    }
                    else
                    {
                        TookCheckYet = false;
                        
                        // Rollback runs here when the second stage did not do it. Examples: the
                        // drive vanished after the results were written, or the second stage threw
                        // before its failure branch finished. It raises statuses 4206 and 4207
                        // instead of 4203 and 4204.
                        if (!FailureProcessesDone)
                        {
                            if (!Discarding)
                            {
                                LOG(ModuleManager.Verb.Low, "Not reverted yet!!");
                                
                                UpdateStatus((int)Verbosity.Is_Standard,
                                             System.Reflection.MethodBase.GetCurrentMethod().Name,
                                             null,
                                             Definitions.Status.sSnapshot_Failed,
                                             517);

                                if (ConsistencyWritten)
                                {
                                    LOG(ModuleManager.Verb.Low, "Wrote consistency... trying revert (2)");
                                    if (RevertSnapshot(false))
                                    {
                                        LOG(ModuleManager.Verb.Low, "Revert succeeded");

                                        DeleteConsistency();
                                        LOG(ModuleManager.Verb.Low, "Deleted Consistency");
                                    }
                                    else
                                    {
                                        UpdateStatus((int)Verbosity.Is_Standard,
                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                     null,
                                                     Definitions.Status.nOperationError, //nOperationError
                                                     4206);
                                    }
                                }

                                if (HistoryConsistencyExists())
                                {
                                    LOG(ModuleManager.Verb.Low, "Only trying history revert");

                                    string recoverExceptionDetail = null;
                                    if (HistoryFolderManager.RecoverHistory(InternalModule, out recoverExceptionDetail, ModuleManagerLogFile == null ? null : ModuleManagerLogFile.FStream, LogTraceLock, LogLevel > 0 ? 0 : 1) == ReturnResult.rrFailOrAbort)
                                    {
                                        UpdateStatus((int)Verbosity.Is_Standard,
                                                     System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                     null,
                                                     Definitions.Status.nOperationError, //nOperationError
                                                     4207, new Exception(recoverExceptionDetail));
                                    }
                                    else
                                    {
                                        DeleteHistoryConsistency();
                                    }
                                }
                            }
                        }

                        // Every path that did not become permanent clears LastSnapshotWasSuccess.
                        // The final status 5003 is suppressed while Discarding.
                        LastSnapshotWasSuccess = false;

                        if (!Discarding)
                        {
                            UpdateStatus((int)Verbosity.Is_Important,
                                         System.Reflection.MethodBase.GetCurrentMethod().Name,
                                         null,
                                         Definitions.Status.sSnapshot_Finish, 5003);
                        }
                    }
                }
            }
        }
    }
}
