/*
 * Walks the sorted change list of one module and turns each created, changed, renamed or deleted
 * entry into work on the backup's latest and history trees, or, when simulating, into consistency
 * trace entries. Superseded versions are first parked beside their latest copy under timestamped
 * names and gathered in a list that MoveFilesToHistory drains at set points: before a true
 * directory rename, after directory deletions, and once after the loop. The method reads and
 * writes instance state such as SortedChangeList, VSSPath, Progress, AbortSnapshot, WritingFile
 * and xConsistency. Metadata changes and size totals go back to the caller through reference
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Security.Principal;
using System.IO;
using System.Diagnostics;
using Fenriro.Common;
using Fenriro.Delta;
using System.Windows.Forms;
using Delta_CSD = Fenriro.Delta;

namespace Fenriro.Engine
{
    public partial class ModuleManager
    {
        /// <summary>
        /// Applies every entry of SortedChangeList to the backup copy, one entry at a time. Created
        /// and changed files go into the latest tree, superseded versions get a timestamped name,
        /// directories are renamed or deleted, and sizes are tallied in _SizeResult. When Simulate
        /// is true nothing on disk is touched; the expected actions are recorded in xConsistency
        /// instead. It returns GenericError on abort, on a failed directory operation, or when
        /// moving files into history fails. Errors on a single entry are only recorded in
        /// ModuleErrors, and the loop carries on.
        /// </summary>
        private Definitions.ReturnResult ProcessList(ref XMLErrors ModuleErrors, ref SortedDictionary<String, Definitions.MetaDataEntry> MetaDataChanges, ref SizeResult _SizeResult, DateTime CurrentSnapshotTime, Boolean Simulate)
        {
            try
            {
                // JustAdded holds paths that already sit in the latest tree under timestamped
                // names and still have to move into history. MoveFilesToHistory drains it, and it
                // is replaced with a fresh list before and during a true rename. Each drain
                // therefore only sees the files gathered since the previous replacement.
                List<String> JustAdded = new List<String>();
                // Stays empty until the first true directory rename. While it is empty, every
                // "inside the renamed directory" guard below lets the entry through, so history is
                // kept for every entry handled before any rename.
                String LastDirectoryRenamed = "";
                // Filled by CheckDirectoryCreations with the contents of newly created
                // directories. Those entries are not processed during this pass. They are only
                // merged into SortedChangeList once the loop has finished.
                SortedDictionary<String, ListEntry> EntriesToAdd = new SortedDictionary<String, ListEntry>();
                // Both roots come from the first include only. Every include is assumed to share
                // the same destination root.
                String PurePathToLatest = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + @"\" + Fenriro.Common.Properties.FileNames.Default.LATEST_DIR;
                // The history root is the same upper path with the history directory name in place
                // of the latest one. An empty IncludeList makes the first-element lookups throw,
                // and the outer catch then ends the run.
                String PurePathToHistory = XMLFileUtilities.GetUpperDestPath(InternalModule.IncludeList[0], InternalModule.SpecialFolder) + @"\" + Fenriro.Common.Properties.FileNames.Default.HISTORY_DIR;
                // Remembers the drive letter whose file system was probed last. Because it starts
                // empty, a probe runs for the first entry that has a destination.
                String LastDir = "";
                // Keeps its value across entries on the same drive. It is passed to every copy
                // call and to CheckDirectoryCreations, alongside IsBackupDeviceFAT for the backup
                // side.
                Boolean TargetFilesystemIsFat = false;
                // Most log calls are guarded by Simulate, so a dry run writes little to the log.
                // Some, such as the two destination paths logged for each entry, are written in
                // both modes.
                if (Simulate == false)
                {
                    LOG(Verb.Low, "PurePathToLatest: " + PurePathToLatest);
                    LOG(Verb.Low, "PurePathToHistory: " + PurePathToHistory);
                }
                if (Simulate == true)
                {
                    // Both modes report through UpdateStatus, using this method's name obtained by
                    // reflection. Only the status value and the code differ between them.
                    UpdateStatus(2, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleSimulationInProgress, 512);
                }
                else
                {
                    UpdateStatus(2, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 523);
                }
                // Declared outside the loop and shared by all entries. It is set to true just
                // before each move inside the backup and back to false right after. An exception
                // thrown by such a move therefore leaves it true when the catch blocks run.
                Boolean FileIsOpenForReading = false;
                // SortedChangeList is an instance field keyed by source path, and directory keys
                // end in a backslash. Sorted order puts a directory key such as "C:\A\" ahead of
                // keys below it such as "C:\A\b.txt". A renamed directory is therefore handled
                // before the entries inside it are reached.
                foreach (KeyValuePair<String, ListEntry> pair in SortedChangeList)
                {
                    if (Simulate == false)
                    {
                        LOG(Verb.Low, "Processing: " + pair.Key + ", " + pair.Value.Type + ", " + pair.Value.Size + ", " + pair.Value.OldName);
                    }
                    // An abort requested during the run ends processing at once, before entries
                    // added later are merged and before files are moved to history.
                    if (AbortSnapshot == true)
                    {
                        return Definitions.ReturnResult.GenericError;
                    }
                    // CurrentLatestDest starts out equal to the include's latest root. It only
                    // becomes a full path in the Renamed case, where it names the directory's old
                    // location inside latest.
                    String NewLatestDest = "";
                    String CurrentLatestDest = "";
                    String NewHistoryDest = "";
                    // If no include matches, IncludeNo ends equal to IncludeList.Count. The entry
                    // is then skipped, so VSSPath is never indexed with that value.
                    Int32 IncludeNo = 0;
                    // The first include whose path appears anywhere in the key wins. IncludeNo
                    // then indexes VSSPath, and entries that match no include are skipped.
                    foreach (XMLInclude i in InternalModule.IncludeList) 
                    {
                        // String.Contains is an ordinal, case-sensitive substring test. When one
                        // include's path is contained in another's, list order decides which
                        // include takes the entry.
                        if (pair.Key.Contains(i.Path) == true)
                        {
                            NewLatestDest = i.LatestDestPath;
                            CurrentLatestDest = NewLatestDest;
                            break;
                        }
                        IncludeNo++;
                    }
                    if (NewLatestDest != "")
                    {
                        // The part of the key up to and including its first '\' or '/' is removed.
                        // The rest is added below the include's latest path. For example,
                        // "C:\Docs\a.txt" becomes "<latest>\Docs\a.txt".
                        NewLatestDest = WhCopyUtilities.AddFinalSlashToPath(NewLatestDest) + pair.Key.Substring(pair.Key.IndexOfAny(new[] { '\\', '/' }) + 1);
                        // The history path mirrors the latest path, with the latest root replaced
                        // by the history root.
                        NewHistoryDest = NewLatestDest.Replace(PurePathToLatest, PurePathToHistory);
                        LOG(Verb.Low, "NewLatestDest: " + NewLatestDest);
                        LOG(Verb.Low, "NewHistoryDest: " + NewHistoryDest);

                        // WritingFile is an instance field, not a local. It holds the source path
                        // of the entry in progress, and the size checks, copies and catch blocks
                        // below all read it.
                        WritingFile = pair.Key;
                        // Takes the first character of the source key, which is the drive letter,
                        // as in "C" from "C:\Docs\a.txt".
                        String Drive = WritingFile.Substring(0, 1);
                        // The file system is only checked again when the drive letter changes. If
                        // the check fails, the drive is treated as not FAT.
                        if (Drive != LastDir)
                        {
                            try
                            {
                                // File system detection
                                TargetFilesystemIsFat = false;
                                LogicalDrive LogicalDriveEntry = new LogicalDrive();
                                // The drive is passed as the letter plus a colon, for example
                                // "C:". If FileSystem comes back null, StartsWith throws and the
                                // catch below leaves the flag false.
                                Hardware.GetSingleLogicalDrive(ref LogicalDriveEntry, Drive + ":");
                                // LastDir is set only after the probe returns. A probe that throws
                                // leaves it unchanged, so the same drive is probed again on its
                                // next entry.
                                LastDir = Drive;
                                // Any file system name beginning with "FAT" counts, so both FAT
                                // and FAT32 set the flag. The comparison is case-sensitive.
                                if (LogicalDriveEntry.FileSystem.StartsWith("FAT") == true)
                                {
                                    TargetFilesystemIsFat = true;
                                }
                            }
                            catch
                            {
                                TargetFilesystemIsFat = false;
                            }
                        }

                        try
                        {
                            // The type is matched as an exact, case-sensitive string. An entry
                            // whose type is none of the four handled values falls through the
                            // switch and changes nothing.
                            switch (pair.Value.Type)
                            {
                                // Only directory renames do real work here. The case picks one of
                                // three outcomes. It creates the new directory when the old one is
                                // absent from latest, does nothing when the names differ at most
                                // in letter case, and otherwise moves the old directory to its new
                                // name.
                                case "Renamed":
                                    {
                                        // Builds the directory's old location in latest from
                                        // OldName. Both paths have their trailing slash removed so
                                        // they can be compared.
                                        CurrentLatestDest = WhCopyUtilities.AddFinalSlashToPath(CurrentLatestDest) + pair.Value.OldName.Substring(pair.Value.OldName.IndexOfAny(new[] { '\\', '/' }) + 1);
                                        CurrentLatestDest = WhCopyUtilities.RemoveFinalSlashFromPath(CurrentLatestDest);
                                        NewLatestDest = WhCopyUtilities.RemoveFinalSlashFromPath(NewLatestDest);
                                        // If the old directory is not in latest, there is nothing
                                        // to rename, so the new directory is created from the
                                        // source and its contents are queued by
                                        // CheckDirectoryCreations.
                                        if ((WhCopyUtilities.DirectoryExists(CurrentLatestDest) == false) && (CurrentLatestDest != NewLatestDest))
                                        {
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "Rename - Directory creation");
                                            }
                                            // The new name must still exist as a directory at the
                                            // source. If it has gone, nothing is created or
                                            // traced, and the break below ends the entry.
                                            if (WhCopyUtilities.DirectoryExists(pair.Key) == true)
                                            {
                                                if (Simulate == false)
                                                {
                                                    if (Simulate == false)
                                                    {
                                                        LOG(Verb.Low, "Creating directory: " + NewLatestDest);
                                                    }
                                                    WhCopyUtilities.CreateDirectories(NewLatestDest);
                                                    // Removing before adding means the last action on a
                                                    // path within this run is the one recorded. The key
                                                    // gets a trailing slash for the lookup, the removal
                                                    // and the addition alike, so all three use the same
                                                    // form.
                                                    if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest)) == true)
                                                    {
                                                        MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest));
                                                    }
                                                    MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest), Definitions.MetaDataEntry.DirectoryCreation);
                                                }
                                                else
                                                {
                                                    // In simulation the creation is traced only when the
                                                    // new directory does not lie under the last renamed
                                                    // one. A real run creates it in either case.
                                                    if ((LastDirectoryRenamed == "") || (WhCopyUtilities.AddFinalSlashToPath(NewLatestDest).IndexOf(WhCopyUtilities.AddFinalSlashToPath(LastDirectoryRenamed), StringComparison.OrdinalIgnoreCase) < 0))
                                                    {
                                                        xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyDirectoryCreation, NewLatestDest, "", new List<String>(), PreviousSnapshotTime));
                                                    }
                                                }
                                                // Runs in both modes and receives the source key,
                                                // the new latest path, the include's shadow path and
                                                // the FAT flag. _SizeResult, MetaDataChanges,
                                                // SortedChangeList and EntriesToAdd are passed by
                                                // reference, so whatever it records there counts
                                                // toward this run.
                                                CheckDirectoryCreations(true, ref SortedChangeList, ref MetaDataChanges, pair.Key, ref EntriesToAdd, ref _SizeResult, NewLatestDest, ref ModuleErrors, Simulate, VSSPath[IncludeNo], TargetFilesystemIsFat, CurrentSnapshotTime);
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Entries to add later: " + EntriesToAdd.Count.ToString());
                                                }
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                }
                                            }
                                            // Leaving the switch here means an absent old
                                            // directory never reaches the move code, and
                                            // LastDirectoryRenamed keeps its previous value.
                                            break;
                                        }
                                        else if (String.Compare(CurrentLatestDest, NewLatestDest, true) == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // Reaching here means the old directory exists in
                                            // latest and the two names differ by more than letter
                                            // case, so a real move is needed.
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "True Rename of a directory");
                                            }
                                            // Files gathered by earlier entries are moved into
                                            // history before the rename. JustAdded is then
                                            // replaced, so the delete routines below start from an
                                            // empty list and only their own files are drained
                                            // afterwards.
                                            if ((Simulate == false) && (JustAdded.Count > 0))
                                            {
                                                if (MoveFilesToHistory(JustAdded, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == Definitions.ReturnResult.GenericError)
                                                {
                                                    // The loop keeps overwriting this variable, so it
                                                    // ends up holding the last fatal error in
                                                    // ModuleErrors, or null when none is fatal. The same
                                                    // pattern recurs wherever MoveFilesToHistory fails.
                                                    Exception FirstModuleError = null;
                                                    foreach (XMLError e in ModuleErrors.SnapshotErrors)
                                                    {
                                                        if (e.IsFatal == true)
                                                        {
                                                            FirstModuleError = new Exception(e.Path + ", " + e.ErrorCode + ", " + e.Description + ", " + e.ExceptionDetail);
                                                        }
                                                    }
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4065, FirstModuleError);
                                                    return Definitions.ReturnResult.GenericError;
                                                }
                                            }
                                            JustAdded = new List<String>();
                                            // Only the first directory of a nested rename keeps
                                            // history. Subdirectories under LastDirectoryRenamed
                                            // were moved together with it.
                                            if ((LastDirectoryRenamed == "") || (WhCopyUtilities.AddFinalSlashToPath(NewLatestDest).IndexOf(WhCopyUtilities.AddFinalSlashToPath(LastDirectoryRenamed), StringComparison.OrdinalIgnoreCase) < 0))
                                            {
                                                if (Simulate == false)
                                                {
                                                    // If the target name already exists in latest, it is
                                                    // first cleared into history. That keeps the move
                                                    // below from colliding with it.
                                                    if (WhCopyUtilities.DirectoryExists(NewLatestDest) == true)
                                                    {
                                                        LOG(Verb.Low, "NEW NAME ALREADY EXISTS!!: " + NewLatestDest);
                                                        // The delete routine reports back through reference
                                                        // arguments: this flag, the list of exception
                                                        // messages, JustAdded with what it set aside, and
                                                        // _SizeResult.
                                                        Boolean _ExceptionsFoundNewLatest = false;
                                                        List<String> NewLatestExceptions = new List<String>();                                                        
                                                        // Arguments are positional. The twelfth is false
                                                        // here and true in the call for the old directory
                                                        // below. The log-level argument maps LogLevel 0 to 1
                                                        // and every other value to 0, and AbortSnapshot is
                                                        // shared by reference.
                                                        if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(NewLatestDest,
                                                                                                                new List<String>(),
                                                                                                                true,
                                                                                                                InternalModule,
                                                                                                                ModuleErrors,
                                                                                                                NewLatestExceptions,
                                                                                                                ref AbortSnapshot,
                                                                                                                CurrentSnapshotTime,
                                                                                                                PreviousSnapshotTime,
                                                                                                                ref JustAdded,
                                                                                                                ref _SizeResult,
                                                                                                                false,
                                                                                                                ref xConsistency,
                                                                                                                false,
                                                                                                                true,
                                                                                                                ref ModuleManagerLogFile,
                                                                                                                ref LogTraceLock,
                                                                                                                (LogLevel == 0) ? 1 : 0,
                                                                                                                ref _ExceptionsFoundNewLatest) == Definitions.ReturnResult.GenericError)
                                                        {
                                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4080);

                                                            // A failed delete of the existing target ends the
                                                            // run at once. JustAdded is not drained, so anything
                                                            // already set aside stays under its timestamped name
                                                            // in latest.
                                                            return Definitions.ReturnResult.GenericError;
                                                        }
                                                        else
                                                        {
                                                            if (_ExceptionsFoundNewLatest == true)
                                                            {
                                                                // NoLoop is incremented before the test, so messages
                                                                // one to ten are reported and the eleventh triggers
                                                                // the break.
                                                                int NoLoop = 0;
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4067);
                                                                // At most 10 exception messages are reported for
                                                                // each call, to limit status output. Extra messages
                                                                // are dropped. This cap recurs below.
                                                                foreach (String exc in NewLatestExceptions)
                                                                {
                                                                    NoLoop++;
                                                                    if (NoLoop > 10)
                                                                    {
                                                                        break;
                                                                    }
                                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4071, new Exception(exc));
                                                                }
                                                                // Exceptions reported by the delete routine count as
                                                                // fatal for the whole run, even though the call
                                                                // itself succeeded.
                                                                return Definitions.ReturnResult.GenericError;
                                                            }
                                                            else
                                                            {
                                                                // With no exceptions flagged, any messages still in
                                                                // the list are reported under another status code
                                                                // and processing carries on.
                                                                int NoLoop = 0;
                                                                foreach (String exc in NewLatestExceptions)
                                                                {
                                                                    NoLoop++;
                                                                    if (NoLoop > 10)
                                                                    {
                                                                        break;
                                                                    }
                                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4049, new Exception(exc));
                                                                }
                                                                if (Simulate == false)
                                                                {
                                                                    // What the delete routine set aside for the existing
                                                                    // target goes to history now, before the old
                                                                    // directory is processed. The two sets of files are
                                                                    // therefore drained separately.
                                                                    if (MoveFilesToHistory(JustAdded, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == Definitions.ReturnResult.GenericError)
                                                                    {
                                                                        Exception FirstModuleError = null;
                                                                        foreach (XMLError e in ModuleErrors.SnapshotErrors)
                                                                        {
                                                                            if (e.IsFatal == true)
                                                                            {
                                                                                FirstModuleError = new Exception(e.Path + ", " + e.ErrorCode + ", " + e.Description + ", " + e.ExceptionDetail);
                                                                            }
                                                                        }
                                                                        // A drain failure here ends the run before the old
                                                                        // directory is touched, so latest still holds it
                                                                        // under its old name.
                                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4060, FirstModuleError);
                                                                        return Definitions.ReturnResult.GenericError;
                                                                    }
                                                                }
                                                                                                                                
                                                            }
                                                           
                                                        }
                                                    }
                                                    LOG(Verb.Low, "Delete Directory with Exceptions: " + CurrentLatestDest);
                                                    Boolean _ExceptionsFound = false;
                                                    // Replaced again, so JustAdded holds only what the
                                                    // old directory's processing sets aside. Those files
                                                    // are drained by the call that follows the
                                                    // simulation branch.
                                                    JustAdded = new List<String>();
                                                    List<String> NewLatestExceptions2 = new List<String>();
                                                    // The old directory is processed with the twelfth
                                                    // argument set to true, where the other calls pass
                                                    // false. Files it lists in JustAdded are moved into
                                                    // history below, before the directory is renamed.
                                                    if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(CurrentLatestDest,
                                                                                                            new List<String>(),
                                                                                                            true,
                                                                                                            InternalModule,
                                                                                                            ModuleErrors,
                                                                                                            NewLatestExceptions2,
                                                                                                            ref AbortSnapshot,
                                                                                                            CurrentSnapshotTime,
                                                                                                            PreviousSnapshotTime,
                                                                                                            ref JustAdded,
                                                                                                            ref _SizeResult,
                                                                                                            true,
                                                                                                            ref xConsistency,
                                                                                                            false,
                                                                                                            true,
                                                                                                            ref ModuleManagerLogFile,
                                                                                                            ref LogTraceLock,
                                                                                                            (LogLevel == 0) ? 1 : 0,
                                                                                                            ref _ExceptionsFound) == Definitions.ReturnResult.GenericError)
                                                    {
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4081);

                                                        // A failed pass over the old directory ends the run
                                                        // before any move, so the directory stays under its
                                                        // old name in latest.
                                                        return Definitions.ReturnResult.GenericError;
                                                    } 
                                                    else
                                                    {
                                                        // As for the target directory, flagged exceptions
                                                        // end the run after at most ten messages. Unflagged
                                                        // messages are reported and the rename continues.
                                                        if (_ExceptionsFound == true)
                                                        {
                                                            int NoLoop = 0;
                                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4068);
                                                            foreach (String exc in NewLatestExceptions2)
                                                            {
                                                                NoLoop++;
                                                                if (NoLoop > 10)
                                                                {
                                                                    break;
                                                                }
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4072, new Exception(exc));
                                                            }
                                                            return Definitions.ReturnResult.GenericError;
                                                        }
                                                        else
                                                        {
                                                            int NoLoop = 0;
                                                            foreach (String exc in NewLatestExceptions2)
                                                            {
                                                                NoLoop++;
                                                                if (NoLoop > 10)
                                                                {
                                                                    break;
                                                                }
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4049, new Exception(exc));
                                                            }
                                                            // This is logged after the old directory's pass, so
                                                            // it shows the size totals including whatever the
                                                            // routine moved between latest and history.
                                                            LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());                                                            
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    // In simulation the only trace recorded here is a
                                                    // deletion of the new name, and only when that
                                                    // directory already exists in latest. The old
                                                    // directory's processing is not traced.
                                                    if (WhCopyUtilities.DirectoryExists(NewLatestDest))
                                                    {
                                                        xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyDirectoryDeletion, NewLatestDest, "", new List<String>(), PreviousSnapshotTime));
                                                    }
                                                }
                                                if (Simulate == false)
                                                {
                                                    // This drain passes false as the fourth argument,
                                                    // where the other MoveFilesToHistory calls pass
                                                    // true.
                                                    if (MoveFilesToHistory(JustAdded, PurePathToLatest, PurePathToHistory, false, ModuleErrors) == Definitions.ReturnResult.GenericError)
                                                    {
                                                        Exception FirstModuleError = null;
                                                        foreach (XMLError e in ModuleErrors.SnapshotErrors)
                                                        {
                                                            if (e.IsFatal == true)
                                                            {
                                                                FirstModuleError = new Exception(e.Path + ", " + e.ErrorCode + ", " + e.Description + ", " + e.ExceptionDetail);
                                                            }
                                                        }
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4061, FirstModuleError);
                                                        return Definitions.ReturnResult.GenericError;
                                                    }                                                    
                                                }
                                            }                                           
                                            else
                                            {
                                                // A directory nested under the last rename skips the
                                                // history steps above but still falls through to the
                                                // physical rename below.
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Not adding to history because folder is within renamed folder: " + LastDirectoryRenamed);
                                                }
                                            }
                                            // The move itself runs for every true rename, nested
                                            // or not, and only in a real run. Simulation only
                                            // records a trace entry in the else branch.
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "Now renaming folder...");
                                                // Anything left under the new name is removed
                                                // without history before the move, because MoveTo
                                                // fails when the target already exists.
                                                if (WhCopyUtilities.DirectoryExists(NewLatestDest) == true)
                                                {
                                                    LOG(Verb.Low, "Folder with new name already found... deleting");
                                                    WhCopyUtilities.Win32DeleteDirectory(NewLatestDest);
                                                }


                                                try
                                                {
                                                    // Long or UNC paths go through the Win32 move with
                                                    // UNC-converted names. Other paths use
                                                    // DirectoryInfo.MoveTo.
                                                    if ((WhCopyUtilities.IsPathTooLong(CurrentLatestDest) == true) || (WhCopyUtilities.IsPathUNC(CurrentLatestDest) == true))
                                                    {
                                                        LOG(Verb.Low, "Renaming directory (long filename)");
                                                        WhCopyUtilities.MoveFile(WhCopyUtilities.ConvertToUNC(CurrentLatestDest), WhCopyUtilities.ConvertToUNC(NewLatestDest));
                                                    }
                                                    else
                                                    {
                                                        LOG(Verb.Low, "Renaming directory");
                                                        DirectoryInfo DI_Directory = new DirectoryInfo(CurrentLatestDest);
                                                        // MoveTo throws an IOException when the destination
                                                        // exists or the source is missing. Any such
                                                        // exception lands in the catch below, which records
                                                        // error 523 against the new name and ends the run.
                                                        DI_Directory.MoveTo(NewLatestDest);
                                                    }


                                                    Boolean _Exceptions = false;
                                                    List<String> Exceptions = new List<String>();
                                                    // After the move, the directory's metadata is
                                                    // restarted at its new name. Exceptions from that
                                                    // step end the run.
                                                    if (WhCopyUtilities.Win32StartMetaData(NewLatestDest,
                                                                                           InternalModule,
                                                                                           ModuleErrors,
                                                                                           Exceptions,
                                                                                           CurrentSnapshotTime,
                                                                                           ref ModuleManagerLogFile,
                                                                                           ref LogTraceLock,
                                                                                           (LogLevel == 0) ? 1 : 0,
                                                                                           ref _Exceptions,
                                                                                           true) == Definitions.ReturnResult.GenericError)
                                                    {
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4079);

                                                        // A failed metadata restart ends the run after the
                                                        // directory has already moved, so latest holds it
                                                        // under the new name without a metadata entry from
                                                        // this pass.
                                                        return Definitions.ReturnResult.GenericError;
                                                    }
                                                    else
                                                    {
                                                        // Flagged exceptions from the metadata restart end
                                                        // the run after their messages. Unflagged ones are
                                                        // only reported, and the rename is then recorded in
                                                        // MetaDataChanges.
                                                        if (_Exceptions == true)
                                                        {
                                                            int NoLoop = 0;
                                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4075);

                                                            foreach (String exc in Exceptions)
                                                            {
                                                                NoLoop++;
                                                                if (NoLoop > 10)
                                                                {
                                                                    break;
                                                                }
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4076, new Exception(exc));
                                                            }
                                                            return Definitions.ReturnResult.GenericError;
                                                        }
                                                        else
                                                        {
                                                            int NoLoop = 0;
                                                            foreach (String exc in Exceptions)
                                                            {
                                                                NoLoop++;
                                                                if (NoLoop > 10)
                                                                {
                                                                    break;
                                                                }
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4049, new Exception(exc));
                                                            }
                                                        }

                                                    }
                                                    

                                                    
                                                }
                                                catch (Exception e)
                                                {
                                                    LOG(Verb.High, "Error 523: Cannot rename " + CurrentLatestDest + " to " + NewLatestDest + ": " + e.Message);
                                                    // The error is recorded against the new name, with
                                                    // the exception message as its detail. It is marked
                                                    // fatal with the first argument false, which differs
                                                    // from the per-entry catches.
                                                    ModuleErrors.AddSS(false, NewLatestDest, "", 523, "", e.Message, true);
                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4082, e);
                                                    return Definitions.ReturnResult.GenericError;
                                                }
                                                // The renamed directory is recorded as a creation
                                                // under its new, slash-suffixed name. No entry is
                                                // written here for the old name.
                                                if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest)) == true)
                                                {
                                                    MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest));
                                                }
                                                MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest), Definitions.MetaDataEntry.DirectoryCreation);
                                                LOG(Verb.Low, "Renamed");

                                            }
                                            else
                                            {
                                                // The traced rename lists the new name first and the
                                                // old name second. It is skipped for directories
                                                // nested under the last renamed one.
                                                if ((LastDirectoryRenamed == "") || (WhCopyUtilities.AddFinalSlashToPath(NewLatestDest).IndexOf(WhCopyUtilities.AddFinalSlashToPath(LastDirectoryRenamed), StringComparison.OrdinalIgnoreCase) < 0))
                                                {
                                                    xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyDirectoryRename, NewLatestDest, CurrentLatestDest, new List<String>(), PreviousSnapshotTime));
                                                }
                                            }

                                            // Later entries are compared against this path to tell
                                            // whether they lie inside the renamed directory. Only
                                            // the most recent rename is remembered.
                                            LastDirectoryRenamed = NewLatestDest;
                                        }
                                    }
                                    break;
                                // Created and Changed share one path. Whether a copy already
                                // exists in latest, not the entry type, decides between an update
                                // and a first copy.
                                case "Created":
                                case "Changed":
                                    {
                                        // A trailing backslash marks a directory entry. One that
                                        // already exists needs nothing, so the branch at 477 skips
                                        // it.
                                        if ((NewLatestDest.EndsWith("\\")) && (WhCopyUtilities.DirectoryExists(NewLatestDest.Substring(0, NewLatestDest.Length - 1)) == false))
                                        {
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "1c. Creation of a directory");
                                            }
                                            // The source must still be a directory. If it has
                                            // gone, nothing is created or traced, and the break
                                            // below still ends the entry.
                                            if (WhCopyUtilities.DirectoryExists(pair.Key) == true)
                                            {
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Creating directory: " + NewLatestDest);
                                                    WhCopyUtilities.CreateDirectories(NewLatestDest);
                                                    // Here the key is NewLatestDest as built, which
                                                    // already ends in a backslash, so it matches the
                                                    // slash-suffixed form used for directory keys
                                                    // elsewhere.
                                                    if (MetaDataChanges.ContainsKey(NewLatestDest) == true)
                                                    {
                                                        MetaDataChanges.Remove(NewLatestDest);
                                                    }
                                                    MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.DirectoryCreation);
                                                }
                                                else
                                                {
                                                    // Unlike the rename path, this trace is not limited
                                                    // by the LastDirectoryRenamed guard.
                                                    xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyDirectoryCreation, NewLatestDest, "", new List<String>(), PreviousSnapshotTime));
                                                }
                                                // Queues the contents of the new directory into
                                                // EntriesToAdd. These cannot be added to
                                                // SortedChangeList while it is being enumerated.
                                                CheckDirectoryCreations(true, ref SortedChangeList, ref MetaDataChanges, pair.Key, ref EntriesToAdd, ref _SizeResult, NewLatestDest, ref ModuleErrors, Simulate, VSSPath[IncludeNo], TargetFilesystemIsFat, CurrentSnapshotTime);
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Entries to add later: " + EntriesToAdd.Count.ToString());
                                                }
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                }
                                            }
                                            break;
                                        }
                                        if (NewLatestDest.EndsWith("\\") == true)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // Both are set per entry. The delta branches set
                                            // SizeNetAlreadyComputed, and InitialProgress lets
                                            // them roll Progress back when a session fails after
                                            // advancing it.
                                            Boolean SizeNetAlreadyComputed = false;
                                            Int64 InitialProgress = Progress[0];

                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "This is a file");
                                            }
                                            // An existing latest copy makes this an update, even
                                            // for an entry of type Created.
                                            if (WhCopyUtilities.FileExists(NewLatestDest) == true)
                                            {
                                                LOG(Verb.Low, "2. This is an update of a file");
                                                // This is the size of the copy now in latest, which
                                                // feeds the history tally. pair.Value.Size is the
                                                // source size recorded in the change list and feeds
                                                // the latest tally.
                                                Int64 FileSize = WhCopyUtilities.Win32GetFileSize(NewLatestDest);
                                                // Win32GetFileSize returns -1 when the size cannot
                                                // be read. The entry is then skipped entirely with
                                                // continue, and nothing is moved or counted.
                                                if (FileSize == -1)
                                                {
                                                    if (Simulate == false)
                                                    {
                                                        LOG(Verb.Low, "Filesize -1, continuing...");
                                                    }
                                                    continue;
                                                }

                                                // TimeA is the source's modification time and TimeB
                                                // that of the latest copy, both read through the
                                                // same wrapper.
                                                DateTime TimeA = WhCopyUtilities.GetFileLastModTimeWrapper(WritingFile);
                                                DateTime TimeB = WhCopyUtilities.GetFileLastModTimeWrapper(NewLatestDest);
                                                Int64 FileSizeWritingFile = 0;
                                                Int64 FileSizeNewFile = 0;

                                                // Drops the sub-second part of both times, so that
                                                // differences in fractional precision do not count
                                                // toward the offset.
                                                TimeA = new DateTime(TimeA.Year, TimeA.Month, TimeA.Day, TimeA.Hour, TimeA.Minute, TimeA.Second);
                                                TimeB = new DateTime(TimeB.Year, TimeB.Month, TimeB.Day, TimeB.Hour, TimeB.Minute, TimeB.Second);

                                                Boolean ShouldNotifyOfChangedFAT = false;
                                                // Math.Abs makes the test symmetric, so a latest
                                                // copy newer than its source is judged just like an
                                                // older one. For example, whole-second times
                                                // 10:00:03 and 10:00:00 give an offset of 3, which
                                                // goes on to the checks below.
                                                double OffsetInSeconds = Math.Abs(TimeA.Subtract(TimeB).TotalSeconds);

                                                // Timestamps that differ by 2 seconds or less count
                                                // as equal. Anything larger is checked further
                                                // before the file is treated as changed.
                                                if (OffsetInSeconds > 2)
                                                {
                                                    //2 second rule if FAT on either source or destination....
                                                    if (OffsetInSeconds > 90100)
                                                    {
                                                        LOG(Verb.Low, "Changed on FAT file detected (1): " + TargetFilesystemIsFat.ToString() + ", " + IsBackupDeviceFAT.ToString() + ", " + WritingFile + ", " + NewLatestDest + ", " + TimeA.ToString() + ", " + TimeB.ToString());
                                                        ShouldNotifyOfChangedFAT = true;
                                                    }
                                                    else
                                                    {
                                                        Boolean ItsDiv = false;
                                                        // Tests whether the difference is close to a whole
                                                        // multiple of 1800 seconds, allowing 2 seconds
                                                        // either way. For example, 3601 s gives Div 2.0006,
                                                        // DivInt 2 and Rem 1, so it matches. 2700 s gives
                                                        // Div 1.5, which Math.Round rounds to 2 (round half
                                                        // to even), so Rem is -900 and it does not match.
                                                        double Div = (double)OffsetInSeconds / 1800d;
                                                        // The offset is at most 90100 here, so the quotient
                                                        // stays below 51 and the cast to int cannot
                                                        // overflow.
                                                        int DivInt = (int)Math.Round(Div, 0);
                                                        // Rem is signed. An offset of 1799 s gives DivInt 1
                                                        // and Rem -1, which matches. An offset of 3 s gives
                                                        // DivInt 0 and Rem 3, which does not match and so
                                                        // marks the file as changed.
                                                        double Rem = OffsetInSeconds - (DivInt * 1800);
                                                        if (Math.Abs(Rem) <= 2)
                                                        {
                                                            ItsDiv = true;
                                                        }
                                                        // For a near-multiple offset, only a size difference
                                                        // marks the file as changed. When the sizes are
                                                        // equal, the entry is skipped as unchanged.
                                                        if (ItsDiv == true)
                                                        {

                                                            // Both sizes are read only for a near-multiple
                                                            // offset. If both reads return -1, the sizes compare
                                                            // equal and the entry counts as unchanged.
                                                            FileSizeWritingFile = WhCopyUtilities.Win32GetFileSize(WritingFile);
                                                            FileSizeNewFile = WhCopyUtilities.Win32GetFileSize(NewLatestDest);
                                                            if (FileSizeWritingFile != FileSizeNewFile)
                                                            {
                                                                LOG(Verb.Low, "Changed on FAT file detected (2): " + TargetFilesystemIsFat.ToString() + ", " + IsBackupDeviceFAT.ToString() + ", " + WritingFile + ", " + NewLatestDest + ", " + TimeA.ToString() + ", " + TimeB.ToString() + ", " + FileSizeWritingFile.ToString() + ", " + FileSizeNewFile.ToString());
                                                                ShouldNotifyOfChangedFAT = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            LOG(Verb.Low, "Changed on FAT file detected (3): " + TargetFilesystemIsFat.ToString() + ", " + IsBackupDeviceFAT.ToString() + ", " + WritingFile + ", " + NewLatestDest + ", " + TimeA.ToString() + ", " + TimeB.ToString());
                                                            ShouldNotifyOfChangedFAT = true;
                                                        }
                                                    }
                                                }
                                                // With no detected change the entry is skipped. That
                                                // covers the whole entry, so Progress is not
                                                // advanced and no metadata entry is written.
                                                if (ShouldNotifyOfChangedFAT == false)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (Simulate == false)
                                                    {
                                                        LOG(Verb.Low, "Filesize: " + FileSize.ToString());
                                                    }

                                                    // OldFileOri keeps the plain latest name, so a
                                                    // failed copy or delta can move the parked version
                                                    // back under it.
                                                    String OldFileOri = NewLatestDest;
                                                    // The parked name is built with
                                                    // PreviousSnapshotTime, not CurrentSnapshotTime, and
                                                    // the "alt" suffix. The same scheme names deleted
                                                    // files further down.
                                                    String OldFileNew = WhCopyUtilities.AddTimeStamp(NewLatestDest, "alt", PreviousSnapshotTime);
                                                    if (Simulate == false)
                                                    {
                                                        LOG(Verb.Low, "OldFileWithTimestamp: " + OldFileNew);
                                                    }

                                                    // This guard appears throughout the method. It
                                                    // detects whether the path lies inside the directory
                                                    // renamed most recently in this pass. Both sides get
                                                    // a trailing slash, so "D\Ab" does not match a
                                                    // rename of "D\A". The test is a case-insensitive
                                                    // substring match, not a prefix match. Paths inside
                                                    // a renamed directory were already handled by that
                                                    // rename, so they skip history.
                                                    if ((LastDirectoryRenamed == "") || (WhCopyUtilities.AddFinalSlashToPath(NewLatestDest).IndexOf(WhCopyUtilities.AddFinalSlashToPath(LastDirectoryRenamed), StringComparison.OrdinalIgnoreCase) < 0))
                                                    {
                                                        if (Simulate == false)
                                                        {
                                                            LOG(Verb.Low, "2a. Adding to history");
                                                            LOG(Verb.Low, "Reverse Delta: " + InternalModule.Details.ReverseDelta + ", " + pair.Value.Size);
                                                            // Reverse delta applies only when ReverseDelta is
                                                            // not -1 and the new size exceeds ReverseDelta
                                                            // megabytes. For example, ReverseDelta 10 gives a
                                                            // threshold of 10485760 bytes. Both the latest name
                                                            // and the timestamped history name must also be
                                                            // short enough.
                                                            if ((InternalModule.Details.ReverseDelta != -1) && (pair.Value.Size > (InternalModule.Details.ReverseDelta * 1024 * 1024)) && (WhCopyUtilities.IsFileNameTooLongForReverseDelta(NewLatestDest) == false) && (WhCopyUtilities.IsFileNameTooLongForReverseDelta(OldFileNew) == false))
                                                            {
                                                                LOG(Verb.Low, "Doing reverse delta");
                                                                String Path = WhCopyUtilities.PathGetDirectoryName(NewLatestDest);
                                                                // The old copy's size is read before it is moved,
                                                                // because afterwards NewLatestDest no longer names a
                                                                // file.
                                                                Int64 OldestFileSize = WhCopyUtilities.Win32GetFileSize(NewLatestDest);
                                                                String SignatureFile;
                                                                String SignatureFilePath;

                                                                // Without a signature from an earlier run, the old
                                                                // latest copy is moved aside whole. A fresh
                                                                // signature and copy are then made, so the next
                                                                // change can be stored as a delta.
                                                                if (GetAvailableSignature(WhCopyUtilities.PathGetFileName(NewLatestDest), WhCopyUtilities.PathGetDirectoryName(NewLatestDest), out SignatureFile, out SignatureFilePath) == false)
                                                                {
                                                                    LOG(Verb.Low, "No available signature");
                                                                    // FileIsOpenForReading decides which path the catch
                                                                    // blocks below report. While it is true, the failure
                                                                    // is attributed to the destination in the backup,
                                                                    // not to the source.
                                                                    FileIsOpenForReading = true;                                                                  
                                                                    WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDest, OldFileNew);
                                                                    FileIsOpenForReading = false;                                                                   

                                                                    String SourceUsed = WritingFile;
                                                                    if (VSSPath[IncludeNo] != "")
                                                                    {
                                                                        // With a shadow copy, the source is read from the
                                                                        // snapshot path instead of the live file.
                                                                        // The drive root such as "C:\" or "/" is removed,
                                                                        // so "C:\Data\a.txt" becomes "<VSSPath>\Data\a.txt".
                                                                        SourceUsed = WhCopyUtilities.AddFinalSlashToPath(VSSPath[IncludeNo]) + WritingFile.Substring(Hardware.GetDriveRoot(WritingFile).Length);
                                                                    }
                                                                    LOG(Verb.Low, "New source = " + SourceUsed);
                                                                    // The block size comes from the module details. This
                                                                    // session is given an empty old-file path, as is the
                                                                    // fallback session further down.
                                                                    ReverseDeltaOptions RDO = new ReverseDeltaOptions(InternalModule.Details.ReverseDeltaBlockSize);
                                                                    // The session gets the chosen source, whether that
                                                                    // source is a shadow copy, and the live path
                                                                    // WritingFile. The log stream is null when no module
                                                                    // log file is open, and LogLevel 0 maps to 1,
                                                                    // anything else to 0.
                                                                    Delta_CSD.Session RDSession = new Delta_CSD.Session(SourceUsed, "", NewLatestDest, (VSSPath[IncludeNo] != ""), WritingFile, (ModuleManagerLogFile == null) ? null : ModuleManagerLogFile.FStream, ref LogTraceLock, RDO, (LogLevel == 0) ? 1 : 0);
                                                                    // If signature generation fails, Progress is
                                                                    // restored to its value before this file. The old
                                                                    // copy is moved back under its latest name so the
                                                                    // backup keeps its previous state. Only the first
                                                                    // message in ErrorList is recorded, and none is
                                                                    // recorded if the snapshot was aborted.
                                                                    if (RDSession.GenerateNewFileSignatureCopy(true, ref AbortSnapshot, ref Progress[0]) == Delta_CSD.Result.ChecksummingError)
                                                                    {
                                                                        Progress[0] = InitialProgress;

                                                                        LOG(Verb.High, WritingFile + " - Error 40: Reverse Delta Error.");
                                                                        if (AbortSnapshot == false)
                                                                        {
                                                                            if (RDSession.ErrorList.Count == 0)
                                                                            {
                                                                                LOG(Verb.High, WritingFile + " - Reverse Delta Error 524.");
                                                                                // With an empty ErrorList the failure is still
                                                                                // recorded, under its own code and with no detail
                                                                                // text, so a failed session always leaves a record
                                                                                // unless the snapshot was aborted.
                                                                                ModuleErrors.AddSS(true, WritingFile, WritingFile, 524, "", "", false);
                                                                            }
                                                                            else
                                                                            {
                                                                                foreach (String Item in RDSession.ErrorList)
                                                                                {
                                                                                    LOG(Verb.High, WritingFile + " - Reverse Delta Error 525: " + Item);
                                                                                    ModuleErrors.AddSS(true, WritingFile, WritingFile, 525, "", Item, false);
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        LOG(Verb.High, "Reinstating: " + OldFileNew + " to " + OldFileOri);
                                                                        // The reinstated file is not added to JustAdded, so
                                                                        // this entry sends nothing to history and leaves the
                                                                        // size tallies unchanged.
                                                                        WhCopyUtilities.FileSafeMove(OldFileNew, OldFileOri);
                                                                    }
                                                                    else
                                                                    {
                                                                        // On success the old full copy's size moves from the
                                                                        // latest tally to the history tally. The new
                                                                        // signature and the destination file are then added
                                                                        // to latest. SizeNetAlreadyComputed stops the
                                                                        // generic Progress update at the end, because the
                                                                        // delta session already advanced Progress.
                                                                        SizeNetAlreadyComputed = true;
                                                                        _SizeResult.ChangeInLatest -= OldestFileSize;
                                                                        _SizeResult.DeltaInHistory += OldestFileSize;
                                                                        LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                        // For example, a 100-byte old copy replaced by a
                                                                        // 120-byte copy with an 8-byte signature raises
                                                                        // ChangeInLatest by 28 and DeltaInHistory by 100.
                                                                        _SizeResult.ChangeInLatest += RDSession.GetSignatureFileSize() + RDSession.GetDestinationFileSize();
                                                                        LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                        LOG(Verb.Low, "Adding " + OldFileNew + " to history");
                                                                        // Only the old full copy is queued here, since no
                                                                        // signature existed to park.
                                                                        JustAdded.Add(OldFileNew);                                                                        
                                                                    }                                                                
                                                                }
                                                                else
                                                                {
                                                                    LOG(Verb.Low, "Found signature file. Moving " + NewLatestDest + " to " + OldFileNew);

                                                                    FileIsOpenForReading = true;
                                                                    // The data file is parked first and its signature
                                                                    // second. The failure paths that follow a parsed
                                                                    // signature move both of them back.
                                                                    WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDest, OldFileNew);
                                                                    FileIsOpenForReading = false;                                                                

                                                                    // The signature's extension is stripped before the
                                                                    // timestamp is added. The history copy is then named
                                                                    // with the "csdsig" suffix and the previous snapshot
                                                                    // time, so it pairs with the "alt" copy of the same
                                                                    // file.
                                                                    String NewSigFileName = WhCopyUtilities.AddTimeStamp(SignatureFile.Substring(0, SignatureFile.LastIndexOf('.')), "csdsig", PreviousSnapshotTime);
                                                                    LOG(Verb.Low, "Moving " + SignatureFile + " to " + NewSigFileName);

                                                                    FileIsOpenForReading = true;                                                                
                                                                    WhCopyUtilities.FileSafeMoveCheckPerm(SignatureFile, NewSigFileName);
                                                                    FileIsOpenForReading = false;

                                                                    LOG(Verb.Low, "Moved " + SignatureFile + " to " + NewSigFileName);

                                                                    // The size is read after the move, from the new
                                                                    // name, because SignatureFile no longer exists at
                                                                    // that point.
                                                                    Int64 OldSignatureFileSize = new FileInfo(NewSigFileName).Length;
                                                                    LOG(Verb.Low, "OldSignatureFileSize = " + OldSignatureFileSize.ToString());

                                                                    String SourceUsed = WritingFile;
                                                                    if (VSSPath[IncludeNo] != "")
                                                                    {
                                                                        SourceUsed = WhCopyUtilities.AddFinalSlashToPath(VSSPath[IncludeNo]) + WritingFile.Substring(Hardware.GetDriveRoot(WritingFile).Length);
                                                                    }
                                                                    LOG(Verb.Low, "New source = " + SourceUsed);
                                                                    ReverseDeltaOptions RDO = new ReverseDeltaOptions(InternalModule.Details.ReverseDeltaBlockSize);
                                                                    // Unlike the sessions without a usable signature,
                                                                    // this one is given the parked old copy's path.
                                                                    Delta_CSD.Session RDSession = new Delta_CSD.Session(SourceUsed, OldFileNew, NewLatestDest, (VSSPath[IncludeNo] != ""), WritingFile, (ModuleManagerLogFile == null) ? null : ModuleManagerLogFile.FStream, ref LogTraceLock, RDO, (LogLevel == 0) ? 1 : 0);
                                                                    // If the old signature cannot be read, the method
                                                                    // falls back to the same full signature and copy
                                                                    // used when no signature exists. Both the old file
                                                                    // and the old signature then go to history.
                                                                    if (Delta_CSD.SignatureFile.GetDocument(out RDSession.SessionSignatureOld, NewSigFileName) == Delta_CSD.Result.ChecksummingError)
                                                                    {
                                                                        LOG(Verb.Low, "Cannot get signature. Doing new signature/copy");
                                                                        RDO = new ReverseDeltaOptions(InternalModule.Details.ReverseDeltaBlockSize);
                                                                        Delta_CSD.Session RDSession2 = new Delta_CSD.Session(SourceUsed, "", NewLatestDest, (VSSPath[IncludeNo] != ""), WritingFile, (ModuleManagerLogFile == null) ? null : ModuleManagerLogFile.FStream, ref LogTraceLock, RDO, (LogLevel == 0) ? 1 : 0);
                                                                        // The fallback writes a fresh signature and full
                                                                        // copy. On success both parked files, the old copy
                                                                        // and the old signature, are queued for history.
                                                                        if (RDSession2.GenerateNewFileSignatureCopy(true, ref AbortSnapshot, ref Progress[0]) == Delta_CSD.Result.ChecksummingError)
                                                                        {
                                                                            Progress[0] = InitialProgress;

                                                                            if (AbortSnapshot == false)
                                                                            {
                                                                                if (RDSession2.ErrorList.Count == 0)
                                                                                {
                                                                                    LOG(Verb.High, WritingFile + " - Reverse Delta Error 526.");
                                                                                    ModuleErrors.AddSS(true, WritingFile, WritingFile, 526, "", "", false);
                                                                                }
                                                                                else
                                                                                {
                                                                                    foreach (String Item in RDSession2.ErrorList)
                                                                                    {
                                                                                        LOG(Verb.High, WritingFile + " - Reverse Delta Error 527: " + Item);
                                                                                        ModuleErrors.AddSS(true, WritingFile, WritingFile, 527, "", Item, false);
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }
                                                                            LOG(Verb.High, "Reinstating: " + OldFileNew + " to " + OldFileOri);
                                                                            WhCopyUtilities.FileSafeMove(OldFileNew, OldFileOri);

                                                                        }
                                                                        else
                                                                        {
                                                                            SizeNetAlreadyComputed = true;
                                                                            _SizeResult.ChangeInLatest -= OldestFileSize;
                                                                            _SizeResult.ChangeInLatest -= OldSignatureFileSize;
                                                                            LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                            _SizeResult.DeltaInHistory += OldestFileSize;
                                                                            // For example, a 100-byte old copy with a 6-byte old
                                                                            // signature takes 106 off latest and adds 106 to
                                                                            // history. The new pair's sizes are then added to
                                                                            // latest.
                                                                            _SizeResult.DeltaInHistory += OldSignatureFileSize;
                                                                            _SizeResult.ChangeInLatest += RDSession2.GetSignatureFileSize() + RDSession2.GetDestinationFileSize();
                                                                            LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                            LOG(Verb.Low, "Adding " + OldFileNew + " to history");
                                                                            LOG(Verb.Low, "Adding " + NewSigFileName + " to history");
                                                                            JustAdded.Add(OldFileNew);
                                                                            JustAdded.Add(NewSigFileName);
                                                                        }

                                                                    }
                                                                    else
                                                                    {
                                                                        // The parsed signature is pointed at its parked
                                                                        // name, since the file was moved there just above.
                                                                        RDSession.SessionSignatureOld.FileName = NewSigFileName;
                                                                        Boolean BadSignatureFile = false;
                                                                        int test = RDSession.SessionSignatureOld.Protocol;
                                                                        // Only protocol 1 signatures are used for a delta.
                                                                        // Any other value forces a fresh full copy, just as
                                                                        // a sequence at or above ReverseDeltaResetCount
                                                                        // does. A reset count of -1 turns the sequence limit
                                                                        // off.
                                                                        if (RDSession.SessionSignatureOld.Protocol != 1)
                                                                        {
                                                                            BadSignatureFile = true;
                                                                        }
                                                                        // For example, with a reset count of 5, sequence 5
                                                                        // or higher forces a fresh copy and signature, while
                                                                        // sequence 4 with protocol 1 attempts a delta.
                                                                        if (((InternalModule.Details.ReverseDeltaResetCount != -1) && (RDSession.SessionSignatureOld.Sequence >= (InternalModule.Details.ReverseDeltaResetCount))) || (BadSignatureFile == true))
                                                                        {
                                                                            LOG(Verb.Low, "Sequence number too large! Count = " + InternalModule.Details.ReverseDeltaResetCount.ToString() + ", " + RDSession.SessionSignatureOld.Sequence.ToString()); //restart the RD process from NOW
                                                                            // The same session, which already holds the old
                                                                            // signature, writes the fresh full copy and
                                                                            // signature.
                                                                            if (RDSession.GenerateNewFileSignatureCopy(true, ref AbortSnapshot, ref Progress[0]) == Delta_CSD.Result.ChecksummingError)
                                                                            {
                                                                                Progress[0] = InitialProgress;

                                                                                if (AbortSnapshot == false)
                                                                                {
                                                                                    if (RDSession.ErrorList.Count == 0)
                                                                                    {
                                                                                        LOG(Verb.High, WritingFile + " - Reverse Delta Error 528.");
                                                                                        ModuleErrors.AddSS(true, WritingFile, WritingFile, 528, "", "", false);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        foreach (String Item in RDSession.ErrorList)
                                                                                        {
                                                                                            LOG(Verb.High, WritingFile + " - Reverse Delta Error 529: " + Item);
                                                                                            ModuleErrors.AddSS(true, WritingFile, WritingFile, 529, "", Item, false);
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                LOG(Verb.High, "Reinstating: " + OldFileNew + " to " + OldFileOri);
                                                                                // On failure, both the data file and its signature
                                                                                // are moved back, so latest again holds a matching
                                                                                // file and signature pair.
                                                                                WhCopyUtilities.FileSafeMove(OldFileNew, OldFileOri);
                                                                                LOG(Verb.Low, "Reinstating: " + NewSigFileName + " to " + SignatureFile);
                                                                                WhCopyUtilities.FileSafeMove(NewSigFileName, SignatureFile);
                                                                            }
                                                                            else
                                                                            {
                                                                                SizeNetAlreadyComputed = true;
                                                                                _SizeResult.ChangeInLatest -= OldestFileSize;
                                                                                _SizeResult.ChangeInLatest -= OldSignatureFileSize;
                                                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                                _SizeResult.DeltaInHistory += OldestFileSize;
                                                                                _SizeResult.DeltaInHistory += OldSignatureFileSize;
                                                                                _SizeResult.ChangeInLatest += RDSession.GetSignatureFileSize() + RDSession.GetDestinationFileSize();
                                                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                                // Both parked files are queued without checking that
                                                                                // they still exist. In the delta branch below, each
                                                                                // is queued only if it is still found.
                                                                                JustAdded.Add(OldFileNew);
                                                                                JustAdded.Add(NewSigFileName);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            LOG(Verb.Low, "Sequence number OK. Attempt RD");
                                                                            // A delta is attempted only with a protocol 1
                                                                            // signature whose sequence is below the reset count,
                                                                            // or when the reset is turned off.
                                                                            if (RDSession.GenerateReverseDelta(ref AbortSnapshot, ref Progress[0]) == Delta_CSD.Result.ChecksummingError)
                                                                            {
                                                                                Progress[0] = InitialProgress;

                                                                                if (AbortSnapshot == false)
                                                                                {
                                                                                    if (RDSession.ErrorList.Count == 0)
                                                                                    {
                                                                                        LOG(Verb.High, WritingFile + " - Reverse Delta Error 530.");
                                                                                        ModuleErrors.AddSS(true, WritingFile, WritingFile, 530, "", "", false);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        foreach (String Item in RDSession.ErrorList)
                                                                                        {
                                                                                            LOG(Verb.High, WritingFile + " - Reverse Delta Error 531: " + Item);
                                                                                            ModuleErrors.AddSS(true, WritingFile, WritingFile, 531, "", Item, false);
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                LOG(Verb.High, "Reinstating: " + OldFileNew + " to " + OldFileOri);
                                                                                WhCopyUtilities.FileSafeMove(OldFileNew, OldFileOri);
                                                                                LOG(Verb.High, "Reinstating: " + NewSigFileName + " to " + SignatureFile);
                                                                                WhCopyUtilities.FileSafeMove(NewSigFileName, SignatureFile);
                                                                            }
                                                                            else
                                                                            {
                                                                                SizeNetAlreadyComputed = true;
                                                                                LOG(Verb.Low, "RD Success");
                                                                                // Latest loses the old copy and old signature and
                                                                                // gains the new pair. History is credited below from
                                                                                // what the session actually left on disk.
                                                                                _SizeResult.ChangeInLatest -= OldestFileSize;
                                                                                _SizeResult.ChangeInLatest -= OldSignatureFileSize;
                                                                                LOG(Verb.Low, "Size pre result = " + _SizeResult.ChangeInLatest.ToString());
                                                                                _SizeResult.ChangeInLatest += RDSession.GetSignatureFileSize() + RDSession.GetDestinationFileSize();
                                                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString());
                                                                                // A successful delta session produces either a delta
                                                                                // file or leaves the full old copy. Only the files
                                                                                // that actually exist are queued for history and
                                                                                // counted.
                                                                                if (WhCopyUtilities.FileExists(RDSession.GetDeltaFileName()) == true)
                                                                                {
                                                                                    LOG(Verb.Low, "Delta size pre result = " + _SizeResult.DeltaInHistory.ToString());
                                                                                    LOG(Verb.Low, "Adding " + RDSession.GetDeltaFileName() + " to history");
                                                                                    JustAdded.Add(RDSession.GetDeltaFileName());
                                                                                    // History grows by the delta data file's size, not
                                                                                    // by the old copy's size, so a small change adds
                                                                                    // little to history.
                                                                                    _SizeResult.DeltaInHistory += RDSession.GetDeltaDataFileSize();
                                                                                    LOG(Verb.Low, "Delta size result = " + _SizeResult.DeltaInHistory.ToString());
                                                                                }
                                                                                else
                                                                                {
                                                                                    LOG(Verb.Low, "Delta filename does not exist");
                                                                                    LOG(Verb.Low, "Delta pre size result = " + _SizeResult.DeltaInHistory.ToString());
                                                                                    // Without a delta file, whichever parked files still
                                                                                    // exist are queued and counted at the sizes read
                                                                                    // before they were moved.
                                                                                    if (WhCopyUtilities.FileExists(OldFileNew))
                                                                                    {
                                                                                        JustAdded.Add(OldFileNew);
                                                                                        _SizeResult.DeltaInHistory += OldestFileSize;
                                                                                    }
                                                                                    if (WhCopyUtilities.FileExists(NewSigFileName))
                                                                                    {
                                                                                        JustAdded.Add(NewSigFileName);
                                                                                        _SizeResult.DeltaInHistory += OldSignatureFileSize;
                                                                                    }
                                                                                    LOG(Verb.Low, "Delta size result = " + _SizeResult.DeltaInHistory.ToString());
                                                                                }

                                                                            }
                                                                            
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else //NO RD!
                                                            {
                                                                LOG(Verb.Low, "No RD. Simple file copy");
                                                                LOG(Verb.Low, "Moving " + NewLatestDest + " to " + OldFileNew);

                                                                FileIsOpenForReading = true;                                                            
                                                                // The previous version keeps its timestamped "alt"
                                                                // name next to the latest copy. It is queued in
                                                                // JustAdded, and those files are moved into the
                                                                // history tree at the end.
                                                                WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDest, OldFileNew);
                                                                FileIsOpenForReading = false;
                                                                LOG(Verb.Low, "Copying " + WritingFile + " to " + NewLatestDest + ", " + VSSPath[IncludeNo]);
                                                                // The copy routine receives the live source, the
                                                                // include's shadow path, ModuleErrors by reference,
                                                                // and both FAT flags.
                                                                if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDest, ref ModuleErrors, VSSPath[IncludeNo], IsBackupDeviceFAT, TargetFilesystemIsFat) == Definitions.ReturnResult.GenericError)
                                                                {
                                                                    LOG(Verb.High, WritingFile + " - Error 79: ProcessListCopyFile failed. Reinstating " + OldFileNew + " to " + OldFileOri);
                                                                    // If the copy fails, the old version is moved back
                                                                    // under its original name, so latest never loses its
                                                                    // file.
                                                                    WhCopyUtilities.FileSafeMove(OldFileNew, OldFileOri);
                                                                }
                                                                else
                                                                {
                                                                    LOG(Verb.Low, "File copied. Updating history size");
                                                                    // Net accounting for a plain update is minus the old
                                                                    // size, plus the new size, with the old size added
                                                                    // to history. A leftover signature has no use after
                                                                    // a full copy, so it is also moved to history and
                                                                    // its size moved between the tallies.
                                                                    _SizeResult.ChangeInLatest -= FileSize;
                                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                    // The parked old version is queued only after the
                                                                    // copy succeeds. On failure it has already been
                                                                    // moved back, so nothing reaches history.
                                                                    JustAdded.Add(OldFileNew);
                                                                    // The leftover signature is the latest path plus
                                                                    // ".csdsig". Its history name is built from that
                                                                    // path with the extension cut off at the last dot,
                                                                    // then timestamped with the csdsig suffix.
                                                                    if (WhCopyUtilities.FileExists(NewLatestDest + ".csdsig") == true)
                                                                    {
                                                                        LOG(Verb.Low, "Found sig file: " + NewLatestDest + ".csdsig");
                                                                        String SigFile = NewLatestDest + ".csdsig";
                                                                        Int64 SigFileSize = WhCopyUtilities.Win32GetFileSize(SigFile);
                                                                        LOG(Verb.Low, "Sig file size = " + SigFileSize.ToString());
                                                                        _SizeResult.DeltaInHistory += SigFileSize;
                                                                        _SizeResult.ChangeInLatest -= SigFileSize;
                                                                        LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());

                                                                        String NewSigFileName = WhCopyUtilities.AddTimeStamp(SigFile.Substring(0, SigFile.LastIndexOf('.')), "csdsig", PreviousSnapshotTime);
                                                                        LOG(Verb.Low, "Moving " + SigFile + " to " + NewSigFileName);

                                                                        FileIsOpenForReading = true;                                                                    
                                                                        WhCopyUtilities.FileSafeMoveCheckPerm(SigFile, NewSigFileName);
                                                                        FileIsOpenForReading = false;
                                                                        JustAdded.Add(NewSigFileName);

                                                                    }
                                                                    // For example, a 100-byte old copy replaced by a
                                                                    // 150-byte source, with a 10-byte leftover
                                                                    // signature, changes latest by -100 - 10 + 150 = +40
                                                                    // and history by +110.
                                                                    _SizeResult.DeltaInHistory += FileSize;
                                                                    _SizeResult.ChangeInLatest += pair.Value.Size;
                                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                }
                                                            }
                                                            // This runs after every branch above, so the key is
                                                            // also written when a copy or delta failed and the
                                                            // old version was moved back.
                                                            if (MetaDataChanges.ContainsKey(NewLatestDest) == true)
                                                            {
                                                                MetaDataChanges.Remove(NewLatestDest);
                                                            }
                                                            // The key for file metadata has no trailing slash.
                                                            // Directory keys elsewhere always get one, so a file
                                                            // and a folder of the same name stay separate. Add
                                                            // throws on a duplicate key, which is why any
                                                            // existing key is removed first. This pattern
                                                            // repeats throughout.
                                                            MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.DirectoryCreation);
                                                        }
                                                        else
                                                        {
                                                            // In simulation this repeats the reverse-delta test
                                                            // from the real path, so the trace records the same
                                                            // kind of action the real run would take.
                                                            if ((InternalModule.Details.ReverseDelta != -1) && (pair.Value.Size > (InternalModule.Details.ReverseDelta * 1024 * 1024)) && (WhCopyUtilities.IsFileNameTooLongForReverseDelta(NewLatestDest) == false) && (WhCopyUtilities.IsFileNameTooLongForReverseDelta(OldFileNew) == false))                                                        
                                                            {
                                                                // The large-file case is traced as a cache entry and
                                                                // the plain case as a file deletion, both naming the
                                                                // parked path OldFileNew.
                                                                xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyCache, OldFileNew, "", new List<String>(), PreviousSnapshotTime));
                                                            }
                                                            else
                                                            {
                                                                xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyFileDeletion, OldFileNew, "", new List<String>(), PreviousSnapshotTime));
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (Simulate == false)
                                                        {
                                                            LOG(Verb.Low, "2b. File is within renamed folder: " + WritingFile + ", " + NewLatestDest);
                                                            // Inside a renamed directory the old version is not
                                                            // kept in history. The new file is copied over the
                                                            // existing one.
                                                            if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDest, ref ModuleErrors, VSSPath[IncludeNo], IsBackupDeviceFAT, TargetFilesystemIsFat) == Definitions.ReturnResult.ReturnOK)
                                                            {
                                                                // Only the new size is added to latest here, as no
                                                                // parked version exists for this file.
                                                                _SizeResult.ChangeInLatest += pair.Value.Size;
                                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                                if (MetaDataChanges.ContainsKey(NewLatestDest) == true)
                                                                {
                                                                    MetaDataChanges.Remove(NewLatestDest);
                                                                }
                                                                MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.DirectoryCreation);
                                                            }
                                                            else
                                                            {
                                                                // No error record is added here, because
                                                                // ModuleErrors goes to the copy routine by
                                                                // reference. The metadata key is not written for a
                                                                // failed copy inside a renamed directory.
                                                                LOG(Verb.High, WritingFile + " - Error 80: ProcessListCopyFile failed.");
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // No latest copy exists, so the file is copied
                                                // whole. Reverse delta is not attempted for a first
                                                // copy, and the setting is only logged.
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "3. This is the creation of a file");
                                                }

                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Reverse Delta: " + InternalModule.Details.ReverseDelta + ", " + pair.Value.Size);

                                                    LOG(Verb.Low, "3b. Simple file creation");                                                                          
                                                    LOG(Verb.Low, "Copying: " + WritingFile + " to " + NewLatestDest);                                                    
                                                    if (WhCopyUtilities.ProcessListCopyFile(WritingFile, NewLatestDest, ref ModuleErrors, VSSPath[IncludeNo], IsBackupDeviceFAT, TargetFilesystemIsFat) == Definitions.ReturnResult.ReturnOK)
                                                    {
                                                        // The source size recorded in the change list is
                                                        // added, not a size read from the new copy.
                                                        _SizeResult.ChangeInLatest += pair.Value.Size;
                                                    }
                                                    else
                                                    {
                                                        LOG(Verb.High, WritingFile + " - Error 81: ProcessListCopyFile failed.");
                                                    }
                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                    if (MetaDataChanges.ContainsKey(NewLatestDest) == true)
                                                    {
                                                        MetaDataChanges.Remove(NewLatestDest);
                                                    }
                                                    // Unlike the update inside a renamed directory, the
                                                    // key here is written whether or not the copy
                                                    // succeeded.
                                                    MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.DirectoryCreation);
                                                }
                                                else
                                                {
                                                    // The simulated creation is traced only when the
                                                    // file's parent directory already exists in latest.
                                                    if (WhCopyUtilities.DirectoryExists(WhCopyUtilities.PathGetDirectoryName(NewLatestDest)))
                                                    {
                                                        xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyDirectoryCreation, NewLatestDest, "", new List<String>(), PreviousSnapshotTime));
                                                    }
                                                }
                                            }

                                            // Progress advances by the entry size only when no
                                            // delta session has already updated it.
                                            if ((Simulate == false) && (SizeNetAlreadyComputed == false))
                                            {
                                                // The continue statements above jump past this, so
                                                // entries skipped for an unreadable size or for no
                                                // detected change never advance Progress.
                                                Progress[0] += pair.Value.Size;
                                            }
                                        }
                                    }
                                    break;
                                case "Deleted":
                                    {
                                        // For deletion, NewLatestDest is checked first as a file,
                                        // then as a directory, and otherwise as a renamed
                                        // directory that has since been deleted.
                                        if (WhCopyUtilities.FileExists(NewLatestDest) == true)
                                        {                                            
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "4b. This is the deletion of a file");
                                            }
                                            // Reading the size first lets a file of unreadable
                                            // size be skipped before any tally or move.
                                            Int64 FileSize = WhCopyUtilities.Win32GetFileSize(NewLatestDest);
                                            if (FileSize == -1)
                                            {
                                                continue;
                                            }
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "Filesize = " + FileSize.ToString());
                                                // The deleted file's size and any signature's size
                                                // come off the latest tally before the move. A sig
                                                // size of -1 skips the rest of this entry.
                                                _SizeResult.ChangeInLatest -= FileSize;
                                                LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                if (WhCopyUtilities.FileExists(NewLatestDest + ".csdsig") == true)
                                                {
                                                    LOG(Verb.Low, "Found signature file");
                                                    Int64 SigFileSize = WhCopyUtilities.Win32GetFileSize(NewLatestDest + ".csdsig");
                                                    if (SigFileSize == -1)
                                                    {
                                                        LOG(Verb.Low, "File size = -1. Continuing...");
                                                        continue;
                                                    }
                                                    _SizeResult.ChangeInLatest -= SigFileSize;
                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                }
                                            }
                                            // The guard decides between parking the file for
                                            // history and deleting it outright.
                                            if ((LastDirectoryRenamed == "") || (WhCopyUtilities.AddFinalSlashToPath(NewLatestDest).IndexOf(WhCopyUtilities.AddFinalSlashToPath(LastDirectoryRenamed), StringComparison.OrdinalIgnoreCase) < 0))
                                            {
                                                String OriginalFileWithoutTimestamp = "";

                                                // When the deleted file already carries a timestamp,
                                                // the metadata entry is written for its name without
                                                // the timestamp. Nothing is written if a file under
                                                // that plain name still exists at the source.
                                                if (WhCopyUtilities.ReturnTimeStamp(NewLatestDest) != DateTime.MinValue)
                                                {
                                                    OriginalFileWithoutTimestamp = WhCopyUtilities.RemoveTimeStamp(NewLatestDest);
                                                }

                                                // Both history names come from the same latest path
                                                // and PreviousSnapshotTime and differ only in
                                                // suffix, so the signature's name is built from the
                                                // data file's path, not from the .csdsig path.
                                                String NewName = WhCopyUtilities.AddTimeStamp(NewLatestDest, "alt", PreviousSnapshotTime);
                                                String NewNameSig = WhCopyUtilities.AddTimeStamp(NewLatestDest, "csdsig", PreviousSnapshotTime);
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "NewName: " + NewName);
                                                }
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "NewNameSig: " + NewNameSig);
                                                }

                                                if (Simulate == false)
                                                {
                                                    // The data file's size moves to history here. The
                                                    // signature's size is added only after its own move,
                                                    // and only if its size can be read.
                                                    _SizeResult.DeltaInHistory += FileSize;
                                                    LOG(Verb.Low, "Size result = " + _SizeResult.ChangeInLatest.ToString() + ", " + _SizeResult.DeltaInHistory.ToString());
                                                    LOG(Verb.Low, "Moving " + NewLatestDest + " to " + NewName);

                                                    FileIsOpenForReading = true;                                                    
                                                    WhCopyUtilities.FileSafeMoveCheckPerm(NewLatestDest, NewName);
                                                    FileIsOpenForReading = false;
                                                    JustAdded.Add(NewName);
                                                    if (WhCopyUtilities.FileExists(NewLatestDest + ".csdsig") == true)
                                                    {
                                                        LOG(Verb.Low, "Found signature: " + NewLatestDest + ".csdsig, moving to " + NewNameSig);

                                                        FileIsOpenForReading = true;                                                        
                                                        String LatestSig = NewLatestDest + ".csdsig";
                                                        WhCopyUtilities.FileSafeMoveCheckPerm(LatestSig, NewNameSig);
                                                        FileIsOpenForReading = false;
                                                        JustAdded.Add(NewNameSig);
                                                        // The signature size is read after the move, from
                                                        // its history name. A size of -1 skips the rest of
                                                        // this entry, but the moves already done remain.
                                                        Int64 FileSizeNewName = WhCopyUtilities.Win32GetFileSize(NewNameSig);
                                                        if (FileSizeNewName == -1)
                                                        {
                                                            LOG(Verb.Low, "Filesize = -1. Continuing...");
                                                            continue;
                                                        }
                                                        _SizeResult.DeltaInHistory += FileSizeNewName;
                                                        LOG(Verb.Low, "Found signature: " + NewLatestDest + ".csdsig, moving to " + NewNameSig);
                                                    }
                                                    if (OriginalFileWithoutTimestamp != "")
                                                    {
                                                        String WritingFileNameIsNotTimestamped = "";
                                                        // WritingFileNameIsNotTimestamped stays empty when
                                                        // the source name carries no timestamp, and an empty
                                                        // value lets the deletion be recorded.
                                                        if (WhCopyUtilities.ReturnTimeStamp(WritingFile) != DateTime.MinValue)
                                                        {
                                                            WritingFileNameIsNotTimestamped = WhCopyUtilities.RemoveTimeStamp(WritingFile);
                                                        }
                                                        if ((WritingFileNameIsNotTimestamped == "") || (WhCopyUtilities.FileExists(WritingFileNameIsNotTimestamped) == false))  //file does not exist in latest. Only set a file metadata entry if it's not a timestamped file existing in history!
                                                        {
                                                            if (MetaDataChanges.ContainsKey(OriginalFileWithoutTimestamp) == true)
                                                            {
                                                                MetaDataChanges.Remove(OriginalFileWithoutTimestamp);
                                                            }
                                                            MetaDataChanges.Add(OriginalFileWithoutTimestamp, Definitions.MetaDataEntry.FileDeletion);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (MetaDataChanges.ContainsKey(NewLatestDest) == true)
                                                        {
                                                            MetaDataChanges.Remove(NewLatestDest);
                                                        }
                                                        MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.FileDeletion);
                                                    }
                                                }
                                                else
                                                {
                                                    // Simulation only traces the move to NewName. No
                                                    // tally, move or metadata key is touched, since the
                                                    // size changes above are also limited to a real run.
                                                    xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyFileDeletionRename, NewName, "", new List<String>(), PreviousSnapshotTime));
                                                }                                                
                                            }
                                            else
                                            {
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "File is within renamed folder " + LastDirectoryRenamed + ". Deleting.");
                                                    // Inside a renamed directory, the deletion removes
                                                    // the file outright and keeps no history version.
                                                    WhCopyUtilities.FileDelete(NewLatestDest);
                                                    if (MetaDataChanges.ContainsKey(NewLatestDest) == true)
                                                    {
                                                        MetaDataChanges.Remove(NewLatestDest);
                                                    }
                                                    MetaDataChanges.Add(NewLatestDest, Definitions.MetaDataEntry.FileDeletion);                                         
                                                }
                                            }
                                        }
                                        else if (WhCopyUtilities.DirectoryExists(NewLatestDest) == true)
                                        {
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "4c. This is the deletion of a directory");
                                            }
                                            if ((LastDirectoryRenamed == "") || (WhCopyUtilities.AddFinalSlashToPath(NewLatestDest).IndexOf(WhCopyUtilities.AddFinalSlashToPath(LastDirectoryRenamed), StringComparison.OrdinalIgnoreCase) < 0))
                                            {
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Not within renamed folder");
                                                    // This list receives what the delete routine sets
                                                    // aside, and only those files go to history after
                                                    // it. JustAdded is left untouched.
                                                    List<string> list = new List<string>();
                                                    LOG(Verb.Low, "Deleting directory with exceptions: " + NewLatestDest);
                                                    Boolean _ExceptionsFound = false;
                                                    List<String> _Exceptions = new List<String>();
                                                    if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(NewLatestDest,
                                                                                                            new List<String>(),
                                                                                                            true,
                                                                                                            InternalModule,
                                                                                                            ModuleErrors,
                                                                                                            _Exceptions,
                                                                                                            ref AbortSnapshot,
                                                                                                            CurrentSnapshotTime,
                                                                                                            PreviousSnapshotTime,
                                                                                                            ref list,
                                                                                                            ref _SizeResult,
                                                                                                            false,
                                                                                                            ref xConsistency,
                                                                                                            false,
                                                                                                            true,
                                                                                                            ref ModuleManagerLogFile,
                                                                                                            ref LogTraceLock,
                                                                                                            (LogLevel == 0) ? 1 : 0,
                                                                                                            ref _ExceptionsFound) == Definitions.ReturnResult.GenericError)
                                                    {
                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4083);

                                                        return Definitions.ReturnResult.GenericError;
                                                    }
                                                    else
                                                    {
                                                        // As in the rename path, flagged exceptions end the
                                                        // run after at most ten messages. Unflagged messages
                                                        // are reported and the set-aside files are then
                                                        // drained.
                                                        if (_ExceptionsFound == true)
                                                        {
                                                            int NoLoop = 0;
                                                            UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4069);
                                                            foreach (String exc in _Exceptions)
                                                            {
                                                                NoLoop++;
                                                                if (NoLoop > 10)
                                                                {
                                                                    break;
                                                                }
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4073, new Exception(exc));
                                                            }
                                                            return Definitions.ReturnResult.GenericError;
                                                        }
                                                        else
                                                        {
                                                            int NoLoop = 0;
                                                            foreach (String exc in _Exceptions)
                                                            {
                                                                NoLoop++;
                                                                if (NoLoop > 10)
                                                                {
                                                                    break;
                                                                }
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4049, new Exception(exc));
                                                            }

                                                            if (MoveFilesToHistory(list, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == Definitions.ReturnResult.GenericError)
                                                            {
                                                                Exception FirstModuleError = null;
                                                                foreach (XMLError e in ModuleErrors.SnapshotErrors)
                                                                {
                                                                    if (e.IsFatal == true)
                                                                    {
                                                                        FirstModuleError = new Exception(e.Path + ", " + e.ErrorCode + ", " + e.Description + ", " + e.ExceptionDetail);
                                                                    }
                                                                }
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4062, FirstModuleError);
                                                                return Definitions.ReturnResult.GenericError;
                                                            }                                                            
                                                        }
                                                        
                                                    }                                                    
                                                }
                                                else
                                                {
                                                    // Simulation traces the whole directory as one
                                                    // deletion.
                                                    xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyDirectoryDeletion, NewLatestDest, "", new List<String>(), PreviousSnapshotTime));
                                                }
                                            }
                                            else
                                            {
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Directory is part of a renamed folder... deleting");
                                                    // Inside a renamed directory the tree is removed
                                                    // without history. Its key gets a trailing slash but
                                                    // is recorded as FileDeletion.
                                                    WhCopyUtilities.Win32DeleteDirectory(NewLatestDest);
                                                    if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest)) == true)
                                                    {
                                                        MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest));
                                                    }
                                                    MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(NewLatestDest), Definitions.MetaDataEntry.FileDeletion);
                                                }
                                            }
                                        }
                                        else /* did not exist in LATEST */
                                        {
                                            if (Simulate == false)
                                            {
                                                LOG(Verb.Low, "Directory " + NewLatestDest + " does not exist. Could be a renamed folder which was deleted");
                                            }
                                            ListEntry LE;
                                            // The entry under the same key with a trailing slash
                                            // carries the rename. Its OldName gives the directory
                                            // name that may still exist in latest, and that
                                            // directory is removed.
                                            if ((SortedChangeList.TryGetValue(pair.Key + "\\", out LE)) && (LE.Type == "Renamed"))
                                            {
                                                // Only the last name part of OldName is kept. It is
                                                // joined to the parent of NewLatestDest, so the old
                                                // directory is looked for beside the new one.
                                                String OldestDirectoryName = WhCopyUtilities.AddFinalSlashToPath(WhCopyUtilities.PathGetDirectoryName(NewLatestDest)) + WhCopyUtilities.PathGetFileName(LE.OldName);
                                                if (Simulate == false)
                                                {
                                                    LOG(Verb.Low, "Old Directory Name = " + OldestDirectoryName);
                                                }
                                                // The guard tests the old name, because that is the
                                                // directory acted on.
                                                if ((LastDirectoryRenamed == "") || (WhCopyUtilities.AddFinalSlashToPath(OldestDirectoryName).IndexOf(WhCopyUtilities.AddFinalSlashToPath(LastDirectoryRenamed), StringComparison.OrdinalIgnoreCase) < 0))
                                                {
                                                    // If the old directory is not in latest either,
                                                    // nothing is done for this entry.
                                                    if (WhCopyUtilities.DirectoryExists(OldestDirectoryName) == true)
                                                    {
                                                        if (Simulate == false)
                                                        {
                                                            LOG(Verb.Low, "Old directory name exists");
                                                            List<string> list = new List<string>();
                                                            LOG(Verb.Low, "Deleting with exceptions: " + OldestDirectoryName);
                                                            Boolean _ExceptionsFound = false;
                                                            List<String> _Exceptions = new List<String>();
                                                            if (WhCopyUtilities.Win32DeleteDirectoryWithExceptions(OldestDirectoryName,
                                                                                                                    new List<String>(),
                                                                                                                    true,
                                                                                                                    InternalModule,
                                                                                                                    ModuleErrors,
                                                                                                                    _Exceptions,
                                                                                                                    ref AbortSnapshot,
                                                                                                                    CurrentSnapshotTime,
                                                                                                                    PreviousSnapshotTime,
                                                                                                                    ref list,
                                                                                                                    ref _SizeResult,
                                                                                                                    false,
                                                                                                                    ref xConsistency,
                                                                                                                    false,
                                                                                                                    true,
                                                                                                                    ref ModuleManagerLogFile,
                                                                                                                    ref LogTraceLock,
                                                                                                                    (LogLevel == 0) ? 1 : 0,
                                                                                                                    ref _ExceptionsFound) == Definitions.ReturnResult.GenericError)
                                                            {
                                                                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4084);

                                                                return Definitions.ReturnResult.GenericError;
                                                            }
                                                            else
                                                            {
                                                                if (_ExceptionsFound == true)
                                                                {
                                                                    int NoLoop = 0;
                                                                    UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4070);
                                                                    foreach (String exc in _Exceptions)
                                                                    {
                                                                        NoLoop++;
                                                                        if (NoLoop > 10)
                                                                        {
                                                                            break;
                                                                        }
                                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4074, new Exception(exc));
                                                                    }
                                                                    return Definitions.ReturnResult.GenericError;
                                                                }
                                                                else
                                                                {
                                                                    int NoLoop = 0;
                                                                    foreach (String exc in _Exceptions)
                                                                    {
                                                                        NoLoop++;
                                                                        if (NoLoop > 10)
                                                                        {
                                                                            break;
                                                                        }
                                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4049, new Exception(exc));
                                                                    }

                                                                    // Only files set aside for the old directory are
                                                                    // drained here, with the fourth argument true.
                                                                    if (MoveFilesToHistory(list, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == Definitions.ReturnResult.GenericError)
                                                                    {
                                                                        Exception FirstModuleError = null;
                                                                        foreach (XMLError e in ModuleErrors.SnapshotErrors)
                                                                        {
                                                                            if (e.IsFatal == true)
                                                                            {
                                                                                FirstModuleError = new Exception(e.Path + ", " + e.ErrorCode + ", " + e.Description + ", " + e.ExceptionDetail);
                                                                            }
                                                                        }
                                                                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4063, FirstModuleError);
                                                                        return Definitions.ReturnResult.GenericError;
                                                                    }                                                                    
                                                                }
                                                                
                                                            }
                                                        }
                                                        else
                                                        {
                                                            xConsistency.ConsEntries.Add(new XMLConsistencyEntry(Definitions.ConsistencyTrace.ConsistencyDirectoryDeletion, OldestDirectoryName, "", new List<String>(), PreviousSnapshotTime));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (Simulate == false)
                                                    {
                                                        LOG(Verb.Low, "Directory is part of a renamed folder... deleting");
                                                        // The old directory is removed without history, and
                                                        // its slash-suffixed key is recorded as
                                                        // FileDeletion, the same as for other nested
                                                        // directories.
                                                        WhCopyUtilities.Win32DeleteDirectory(OldestDirectoryName);
                                                        if (MetaDataChanges.ContainsKey(WhCopyUtilities.AddFinalSlashToPath(OldestDirectoryName)) == true)
                                                        {
                                                            MetaDataChanges.Remove(WhCopyUtilities.AddFinalSlashToPath(OldestDirectoryName));
                                                        }
                                                        MetaDataChanges.Add(WhCopyUtilities.AddFinalSlashToPath(OldestDirectoryName), Definitions.MetaDataEntry.FileDeletion);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no rename entry under the slash-suffixed key,
                                                // nothing is done beyond this log line.
                                                LOG(Verb.Low, "Could not get value");
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (PathTooLongException)
                        {
                            LOG(Verb.High, pair.Key + " - Error 534: Path Too Long: " + NewLatestDest);
                            // While FileIsOpenForReading is true, the error is recorded against
                            // the backup path and marked with false. Otherwise it is recorded
                            // against the source key. This catch does not reset TookCheckYet,
                            // unlike the two below.
                            ModuleErrors.AddSS(FileIsOpenForReading == false ? true : false, FileIsOpenForReading == true ? NewLatestDest : pair.Key, WritingFile, 534, "", "", false);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            LOG(Verb.High, "Error 535: Access Denied Exception: " + pair.Key + ", " + pair.Value.Type + ", " + pair.Value.OldName + ", " + pair.Value.Size.ToString() + ", NEWLATESTDEST: " + NewLatestDest);
                            LOG(Verb.High, ex.Message + ", " + ex.StackTrace);
                            // TookCheckYet is an instance field, and this catch and the next both
                            // clear it before recording the error.
                            TookCheckYet = false;
                            ModuleErrors.AddSS(FileIsOpenForReading == false ? true : false, FileIsOpenForReading == true ? NewLatestDest : pair.Key, WritingFile, 535, "", ex.Message, false);
                        }
                        catch (Exception ex)
                        {
                            LOG(Verb.High, "Error 536: " + pair.Key + ", " + pair.Value.Type + ", " + pair.Value.OldName + ", " + pair.Value.Size.ToString() + ", NEWLATESTDEST: " + NewLatestDest);
                            LOG(Verb.High, ex.Message + ", " + ex.StackTrace);
                            TookCheckYet = false;
                            ModuleErrors.AddSS(FileIsOpenForReading == false ? true : false, FileIsOpenForReading == true ? NewLatestDest : pair.Key, WritingFile, 536, "", ex.Message, false);
                        }
                    }
                }

                LOG(Verb.Low, "Adding entries to add");
                // Entries are added to the change list only after the loop, because adding during
                // the foreach would invalidate the enumerator. Duplicate keys make Add throw, and
                // those entries are skipped without notice.
                foreach (KeyValuePair<String, ListEntry> add in EntriesToAdd)
                {
                    try
                    {
                        // A key that is already present keeps its existing entry, and the new
                        // value is dropped.
                        SortedChangeList.Add(add.Key, add.Value);
                    }
                    catch
                    {

                    }
                }
                
                // In simulation nothing was parked, so the final drain and its status report are
                // skipped.
                if (Simulate == false)
                {
                    UpdateStatus(2, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleFinalisation, 514);
                    
                    // Every file collected in JustAdded is moved from the latest tree into the
                    // history tree. A failure reports the last fatal error found in ModuleErrors.
                    if (MoveFilesToHistory(JustAdded, PurePathToLatest, PurePathToHistory, true, ModuleErrors) == Definitions.ReturnResult.GenericError)
                    {
                        Exception FirstModuleError = null;
                        foreach (XMLError e in ModuleErrors.SnapshotErrors)
                        {
                            if (e.IsFatal == true)
                            {
                                FirstModuleError = new Exception(e.Path + ", " + e.ErrorCode + ", " + e.Description + ", " + e.ExceptionDetail);
                            }
                        }
                        UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4065, FirstModuleError);
                        return Definitions.ReturnResult.GenericError;
                    }
                    
                }
                return Definitions.ReturnResult.ReturnOK;
            }
            catch(Exception ex)
            {
                // Any exception that escapes the per-entry handlers ends the whole run with an
                // error.
                LOG(Verb.High, "EXCEPTION: Error 63: " + ex.Message + ", " + ex.StackTrace);
                // The exception is passed to UpdateStatus along with its code, so the report
                // carries the original message and stack trace.
                UpdateStatus(1, System.Reflection.MethodBase.GetCurrentMethod().Name, null, Definitions.Status.ModuleCopyInProgress, 4004, ex);

                return Definitions.ReturnResult.GenericError;
            }

        }
    }
}
