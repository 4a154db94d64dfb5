/*
 * Part of the SystemController class that declares its nested data types, its public events and
 * the logic that keeps stored snapshot history within the device's space allowance. Each event is
 * backed by a private delegate field whose add and remove accessors are synchronized, and private
 * alias properties expose some of those fields under other names so that handlers can raise them.
 * TrimSize sums the size of the last OK result of every module in GlobalResultsCache and compares
 * it with xMaster.DeviceSpace. While the total is over the allowance, it calls
 * MarkGlobalOldestForMaintenance, which uses OldestSnapshot to choose the earliest deletable
 * snapshot across all modules, deletes its timestamp through XMLResultsCollectionFile and flags
 * the cached entry Deleted under UpdateResultsCacheLock. TrimSize then sets MaintenanceUrgent so
 * that the flagged entries can be processed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using Fenriro.Common;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Fenriro.SystemController
{
    public partial class SystemController : ISystemController
    {
        #region Variable Declarations
        /// <summary>
        /// Records one error reported by a module: the module's name, its error number, when it
        /// happened and any extra text.
        /// </summary>
        private class ModuleErrorEntry
        {
            public string ModuleName;
            public int ErrorNo;
            public DateTime Time;
            public string ExtraInfo;

            /// <summary>
            /// The parameters come in a different order from the fields (ExtraInfo before Time), so
            /// positional callers must pass the text third and the time last.
            /// </summary>
            public ModuleErrorEntry(string ModuleName, int ErrorNo, string ExtraInfo, DateTime Time)
            {
                this.ModuleName = ModuleName;
                this.ErrorNo = ErrorNo;
                this.Time = Time;
                this.ExtraInfo = ExtraInfo;
            }
        }

        /// <summary>
        /// Pairs a master configuration with a per-key integer result list, for passing both
        /// through a single object.
        /// </summary>
        private class XMLSendReceiveClass
        {
            public XMLMaster xMaster;
            public SortedList<string, int> PassResult;

            public XMLSendReceiveClass()
            {
                // PassResult stays null until a caller fills it in, so readers must check for null
                // first.
                PassResult = null;
            }
        }

        /// <summary>
        /// Links a master configuration to the logical drive it belongs to and the time of its last
        /// backup.
        /// </summary>
        public class RestoreXMLMasterEntry
        {
            public XMLMaster xMaster;
            public LogicalDrive LogicalDrive;
            public DateTime LastBackup;

            /// <summary>
            /// The default entry has empty master and drive objects, and DateTime.MinValue stands
            /// for a drive that has never been backed up.
            /// </summary>
            public RestoreXMLMasterEntry()
            {
                xMaster = new XMLMaster();
                LogicalDrive = new LogicalDrive();
                LastBackup = DateTime.MinValue;
            }

            public RestoreXMLMasterEntry(XMLMaster xMaster, LogicalDrive LogicalDrive, DateTime LastBackup)
            {
                this.xMaster = xMaster;
                this.LogicalDrive = LogicalDrive;
                this.LastBackup = LastBackup;
            }
        }

        /// <summary>
        /// Groups the settings for one purge request: the module, its source, latest and history
        /// paths, whether the source is a single file, whether it is to be excluded from now on,
        /// and the schedule settings saved for it.
        /// </summary>
        private class PurgeParameters
        {
            public XMLModule Module;
            public string PathToSource;
            public string LatestPath;
            public string HistoryPath;
            public bool IsFile;
            public bool ExcludeFromNowOn;
            public List<ScheduleSettings> SavedSettings;
        }

        /// <summary>
        /// Used by MarkGlobalOldestForMaintenance to keep each module's deletion candidate together
        /// with its owning module and the size its deletion is counted as freeing.
        /// </summary>
        private class ResultsData
        {
            public XMLResults xResults;
            public long SizeChange;
            public string ModuleName;
        }

        /// <summary>
        /// Managed mirror of the Win32 WIN32_FIND_DATA structure; sequential layout and Unicode
        /// strings make it match the wide-character native layout field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            /// <summary>
            /// The file size is split into two 32-bit halves; the full size is ((long)nFileSizeHigh
            /// &lt;&lt; 32) | nFileSizeLow.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            /// <summary>
            /// A fixed buffer of 260 characters holds the file name, matching MAX_PATH in the
            /// native structure.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            /// <summary>
            /// The 14-character buffer holds the short 8.3 form of the name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        // Backing delegates of the events below; the handlers also raise them directly.
        private DriveEventHandler driveConnected, driveDisconnected, chosenDriveConnected, chosenDriveDisconnected;
        private MessageEventHandler messageEvent, globalMessageEvent;
        private EventHandler vssStarted, vssActive, vssStopped, doingMirror, finishedMirror, doingMaintenance, finishedMaintenance, finishedPurge, showConfigPanelRequest, hideConfigPanelRequest, endBusy, startBusy, refreshModuleStatus;
        private ModuleEventHandler moduleDisabled, moduleEnabled, snapshotPostponed, snapshotQueued, restoreQueued, postponedCancelled, queuedCancelled, changeCheckStarted, calculatingSize, processingList, startedFirstSnapshot, startedSnapshot, startedRollback, startedRevert, finishedRevert, startedTreeviewUpdate, startedHistory, changeCheckFinished, snapshotFinished, snapshotFinishedWithErrors, startedRestore, finishedRestore, finishedRestoreWithErrors;
        private ProgressEventHandler snapshotProgressChanged, treeViewProgressChanged, changeCheckProgressChanged, restoreProgressChanged, mirrorProgressChanged;
        private NewTimeEventHandler newNextSnapshotTime, topLevelFolderRenamed;
        #endregion
        #region Event Definitions

        /// <summary>
        /// Every add and remove accessor in this region carries MethodImplOptions.Synchronized,
        /// which locks on the controller instance, so subscribing and unsubscribing from different
        /// threads cannot lose a handler through an unsynchronized delegate combine.
        /// </summary>
        public event DriveEventHandler DriveConnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
    
            add { driveConnected += value; }
    
            [MethodImpl(MethodImplOptions.Synchronized)]
    
            remove { driveConnected -= value; }
        }
        public event DriveEventHandler DriveDisconnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { driveDisconnected += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { driveDisconnected -= value; }
        }
        public event DriveEventHandler ChosenDriveConnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { chosenDriveConnected += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { chosenDriveConnected -= value; }
        }
        public event DriveEventHandler ChosenDriveDisconnected
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { chosenDriveDisconnected += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { chosenDriveDisconnected -= value; }
        }

        public event MessageEventHandler MessageEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { messageEvent += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { messageEvent -= value; }
        }
        public event MessageEventHandler GlobalMessageEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { globalMessageEvent += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { globalMessageEvent -= value; }
        }

        public event EventHandler VSSStarted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { vssStarted += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { vssStarted -= value; }
        }
        public event EventHandler VSSActive
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { vssActive += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { vssActive -= value; }
        }
        public event EventHandler VSSStopped
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { vssStopped += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { vssStopped -= value; }
        }
        public event EventHandler DoingMirror
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { doingMirror += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { doingMirror -= value; }
        }
        public event EventHandler FinishedMirror
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { finishedMirror += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { finishedMirror -= value; }
        }
        public event EventHandler DoingMaintenance
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { doingMaintenance += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { doingMaintenance -= value; }
        }
        public event EventHandler FinishedMaintenance
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { finishedMaintenance += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { finishedMaintenance -= value; }
        }
        public event EventHandler FinishedPurge
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { finishedPurge += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { finishedPurge -= value; }
        }


        public event ModuleEventHandler ModuleDisabled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { moduleDisabled += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { moduleDisabled -= value; }
        }
        public event ModuleEventHandler ModuleEnabled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { moduleEnabled += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { moduleEnabled -= value; }
        }


        public event ModuleEventHandler SnapshotPostponed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { snapshotPostponed += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { snapshotPostponed -= value; }
        }
        public event ModuleEventHandler SnapshotQueued
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { snapshotQueued += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { snapshotQueued -= value; }
        }
        public event ModuleEventHandler RestoreQueued
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { restoreQueued += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { restoreQueued -= value; }
        }


        public event ModuleEventHandler PostponedCancelled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { postponedCancelled += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { postponedCancelled -= value; }
        }
        public event ModuleEventHandler QueuedCancelled
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { queuedCancelled += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { queuedCancelled -= value; }
        }

        
        public event ModuleEventHandler ChangeCheckStarted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { changeCheckStarted += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { changeCheckStarted -= value; }
        }
        public event ModuleEventHandler CalculatingSize
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
    
            add { calculatingSize += value; }
    
            [MethodImpl(MethodImplOptions.Synchronized)]
    
            remove { calculatingSize -= value; }
        }
        public event ModuleEventHandler ProcessingList
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { processingList += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { processingList -= value; }
        }
        public event ModuleEventHandler StartedFirstSnapshot
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startedFirstSnapshot += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startedFirstSnapshot -= value; }
        }
        public event ModuleEventHandler StartedSnapshot
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startedSnapshot += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startedSnapshot -= value; }
        }
        public event ModuleEventHandler StartedRollback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startedRollback += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startedRollback -= value; }
        }
        public event ModuleEventHandler StartedRevert
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startedRevert += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startedRevert -= value; }
        }
        public event ModuleEventHandler FinishedRevert
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { finishedRevert += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { finishedRevert -= value; }
        }
        public event ModuleEventHandler StartedTreeviewUpdate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startedTreeviewUpdate += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startedTreeviewUpdate -= value; }
        }
        public event ModuleEventHandler StartedHistory
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startedHistory += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startedHistory -= value; }
        }
        public event ModuleEventHandler ChangeCheckFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { changeCheckFinished += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { changeCheckFinished -= value; }
        }
        public event ModuleEventHandler SnapshotFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { snapshotFinished += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { snapshotFinished -= value; }
        }
        public event ModuleEventHandler SnapshotFinishedWithErrors
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { snapshotFinishedWithErrors += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { snapshotFinishedWithErrors -= value; }
        }
        public event ModuleEventHandler StartedRestore
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startedRestore += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startedRestore -= value; }
        }
        public event ModuleEventHandler FinishedRestore
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { finishedRestore += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { finishedRestore -= value; }
        }
        public event ModuleEventHandler FinishedRestoreWithErrors
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { finishedRestoreWithErrors += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { finishedRestoreWithErrors -= value; }
        }


        public event ProgressEventHandler SnapshotProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { snapshotProgressChanged += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { snapshotProgressChanged -= value; }
        }
        public event ProgressEventHandler TreeViewProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { treeViewProgressChanged += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { treeViewProgressChanged -= value; }
        }
        public event ProgressEventHandler ChangeCheckProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { changeCheckProgressChanged += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { changeCheckProgressChanged -= value; }
        }
        public event ProgressEventHandler RestoreProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { restoreProgressChanged += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { restoreProgressChanged -= value; }
        }
        public event ProgressEventHandler MirrorProgressChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { mirrorProgressChanged += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { mirrorProgressChanged -= value; }
        }


        public event NewTimeEventHandler NewNextSnapshotTime
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { newNextSnapshotTime += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { newNextSnapshotTime -= value; }
        }
        public event NewTimeEventHandler TopLevelFolderRenamed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { topLevelFolderRenamed += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { topLevelFolderRenamed -= value; }
        }


        public event EventHandler ShowConfigPanelRequest
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { showConfigPanelRequest += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { showConfigPanelRequest -= value; }
        }
        public event EventHandler HideConfigPanelRequest
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { hideConfigPanelRequest += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { hideConfigPanelRequest -= value; }
        }
        public event EventHandler EndBusy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { endBusy += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { endBusy -= value; }
        }
        public event EventHandler StartBusy
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { startBusy += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { startBusy -= value; }
        }
        public event EventHandler RefreshModuleStatus
        {
            [MethodImpl(MethodImplOptions.Synchronized)]

            add { refreshModuleStatus += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]

            remove { refreshModuleStatus -= value; }
        }

        // The status and master handlers (SystemController.StatusEvents.cs) raise the events above under
        // these names.
        private ModuleEventHandler StartedFirst { get { return startedFirstSnapshot; } }
        /// <summary>
        /// Each alias returns the backing delegate as it is at that moment, which is null when
        /// nothing is subscribed, so callers have to check for null before invoking it.
        /// </summary>
        private ModuleEventHandler StartedExplorer { get { return startedTreeviewUpdate; } }
        private ModuleEventHandler StartedChangeCheck { get { return changeCheckStarted; } }
        private ModuleEventHandler StartedProcessingLog { get { return processingList; } }
        private ModuleEventHandler QueuedSnapshot { get { return snapshotQueued; } }
        private ModuleEventHandler QueuedPostponed { get { return snapshotPostponed; } }
        private ModuleEventHandler QueuedClear { get { return postponedCancelled; } }
        private ModuleEventHandler FinishedSnapshot { get { return snapshotFinished; } }
        private ModuleEventHandler FinishedErrorSnapshot { get { return snapshotFinishedWithErrors; } }
        private ModuleEventHandler FinishedChangeCheck { get { return changeCheckFinished; } }
        private ModuleEventHandler FinishedRestoreError { get { return finishedRestoreWithErrors; } }
        private ProgressEventHandler ChangeCheckProgress { get { return changeCheckProgressChanged; } }
        /// <summary>
        /// Some aliases lead to events with different public names: invoking RevertProgressChanged
        /// reaches TreeViewProgressChanged subscribers, GlobalRestoreProgressChanged reaches
        /// MirrorProgressChanged, ErrorReady reaches GlobalMessageEvent and ReTargetting reaches
        /// TopLevelFolderRenamed.
        /// </summary>
        private ProgressEventHandler RevertProgressChanged { get { return treeViewProgressChanged; } }
        private ProgressEventHandler GlobalRestoreProgressChanged { get { return mirrorProgressChanged; } }
        private MessageEventHandler ErrorReady { get { return globalMessageEvent; } }
        private EventHandler onJoblistStarted { get { return startBusy; } }
        private EventHandler onJoblistEnded { get { return endBusy; } }
        private NewTimeEventHandler ReTargetting { get { return topLevelFolderRenamed; } }

        // Raised by the status handler for states that no event above stands for.
        public event EventHandler DisabledMasterSwitch;
        /// <summary>
        /// These are field-like events without explicit accessors, so subscribing to them does not
        /// take the instance lock that the events above use.
        /// </summary>
        public event EventHandler BusyBackup;
        public event EventHandler RestoreStarted;
        public event EventHandler RestoreCompleted;
        public event EventHandler EnterIdle;
        public event ModuleEventHandler BusySnapshot;
        public event ModuleEventHandler QueuedRollback;

        #endregion

        /// <summary>
        /// Totals, for each module, the latest and history sizes of its last OK result in the
        /// cache, together with the allowance and the drive's free space.
        /// </summary>
        public void SizeWarning()
        {
            long TotalSize = 0;
            long OldestSize = 0;
            long OldestSizeChange = 0;//Not needed, but still there for debug purposes

            long AllowedSpace = xMaster.DeviceSpace;

            LogicalDrive LD;
            // Nothing is computed when the connected drive cannot be refreshed.
            if (UpdateConnectedDrive(out LD) == Definitions.ReturnResult.NOT_OK)
                return;

            // long.Parse throws if FreeSpace is not a plain integer string.
            long CurrentUsedSpace = long.Parse(LD.FreeSpace);

            foreach (string ModuleName in GetModuleNames())
            {
                if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                {
                    // The scan runs from the end of the list backward and stops at the first OK
                    // entry, so exactly one result per module is counted, and none when the module
                    // has no OK result.
                    for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                    {
                        if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == Definitions.OperationResults.OK)
                        {
                            OldestSize += GlobalResultsCache[ModuleName].ResultsList[i].SizeOfLatest;
                            OldestSizeChange += GlobalResultsCache[ModuleName].ResultsList[i].SizeOfHistory;
                            TotalSize += GlobalResultsCache[ModuleName].ResultsList[i].SizeOfLatest +
                                GlobalResultsCache[ModuleName].ResultsList[i].SizeOfHistory;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the earliest snapshot of a module that is still neither maintained nor deleted,
        /// but only if a second such snapshot follows it; ChangeInHistory is taken from that
        /// following entry. For example, with [E1 deleted, E2 live, E3 live], it returns E2 with
        /// E3's ChangeInHistory.
        /// </summary>
        private XMLResults OldestSnapshot(string ModuleName, out long ChangeInHistory)
        {
            ChangeInHistory = 0;
            if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
            {
                bool FirstFound = false;
                XMLResults Second = null;
                foreach (XMLResults Xml in GlobalResultsCache[ModuleName].ResultsList)
                {
                    // Entries already maintained or already flagged Deleted are skipped, so each
                    // call moves past earlier deletions.
                    if (Xml.Maintained == false && Xml.Deleted == false)
                    {
                        // Reaching a second live entry completes the pair; a following entry whose
                        // results were purged contributes 0 instead of its recorded change.
                        if (FirstFound == true)
                        {
                            if (Xml.SnapshotResult == Definitions.OperationResults.RESULTS_PURGED)
                                ChangeInHistory = 0;
                            else
                                ChangeInHistory = Xml.ChangeInHistory;
                            return Second;
                        }
                        // Despite its name, Second holds the first live entry, which is the one
                        // returned.
                        Second = Xml;
                        FirstFound = true;
                    }
                }
            }
            // A module with no results, or with only one live entry, yields null, so its last
            // remaining snapshot is never offered for deletion.
            return null;
        }
        /// <summary>
        /// Deletes the oldest deletable snapshot of one module. It returns the size that
        /// OldestSnapshot reported, 0 when the delete fails, and -1 when there is no candidate. A
        /// return of 0 therefore covers both a failed delete and a candidate whose following entry
        /// was purged.
        /// </summary>
        private long MarkOldestForMaintenance(string ModuleName)
        {
            SortedList<DateTime, ResultsData> GlobalList = new SortedList<DateTime, ResultsData>();
            long ChangeInHistory;
            XMLResults Xml = OldestSnapshot(ModuleName, out ChangeInHistory);
            if (Xml != null)
            {
                LOG("Deleting: " + ModuleName + ": " + Xml.SnapshotTime.ToString() + ", Size = " + ChangeInHistory);
                Exception Problem;
                // The stored timestamp is removed first; the cache is flagged only after this
                // reports OK, so a failed delete leaves the cached entry live.
                if (XMLResultsCollectionFile.DeleteSingleTimeStamp(Xml.SnapshotTime, ModuleName, out Problem) == Definitions.ReturnResult.OK)
                {
                    // The cache entry is changed under UpdateResultsCacheLock, so that writes from
                    // other cache updates are not interleaved with it.
                    lock (UpdateResultsCacheLock)
                    {
                        if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
                        {
                            foreach (XMLResults xResults in GlobalResultsCache[ModuleName].ResultsList)
                            {
                                if (xResults.SnapshotTime == Xml.SnapshotTime)
                                {
                                    // Deleted without Maintained is the state TrimSize treats as
                                    // pending maintenance; only the first entry with a matching
                                    // SnapshotTime is flagged.
                                    xResults.Deleted = true;
                                    break;
                                }
                            }
                        }
                    }
                    return ChangeInHistory;
                }
                else
                {
                    LOG("EXCEPTION IN DELETE SINGLE TIMESTAMP: " + Problem.Message + ", " + Problem.StackTrace);
                    // After a failed delete the snapshot list is reloaded through
                    // GetFullSnapshotList.
                    GetFullSnapshotList();
                    return 0;
                }
            }
            else
            {
                LOG("OldestModuleResults = null");
                // -1 tells the caller that this module has nothing left that can be deleted.
                return -1;
            }
        }
        /// <summary>
        /// Looks at the deletion candidate of every module and deletes only the one with the
        /// earliest SnapshotTime. It reports the owning module through ModuleName and returns the
        /// size counted as freed, which is the ChangeInHistory of the entry that follows it.
        /// </summary>
        private long MarkGlobalOldestForMaintenance(out string ModuleName)
        {
            // ModuleName stays empty unless a delete succeeds, and TrimSize uses that to end its
            // loop.
            ModuleName = "";
            SortedList<DateTime, ResultsData> GlobalList = new SortedList<DateTime, ResultsData>();

            foreach (string ModName in GetModuleNames())
            {
                long SizeChange;
                XMLResults Xml = OldestSnapshot(ModName, out SizeChange);
                if (Xml != null)
                {
                    ResultsData tData = new ResultsData();
                    tData.xResults = Xml;
                    tData.SizeChange = SizeChange;
                    tData.ModuleName = ModName;
                    // The list is keyed by snapshot time, so Values[0] is the earliest candidate.
                    // When two modules offer the same SnapshotTime, the first one is kept and the
                    // other is considered on a later pass.
                    if (!GlobalList.ContainsKey(Xml.SnapshotTime))
                        GlobalList.Add(Xml.SnapshotTime, tData);
                }
            }
            // When no module has a candidate, 0 is returned and ModuleName stays empty.
            if (GlobalList.Count == 0)
                return 0;
            // For example, if module A offers 10:00 (SizeChange 40) and module B offers 09:00
            // (SizeChange 70), Values[0] is B's 09:00 entry, so it is deleted and 70 is returned
            // with ModuleName set to B.
            XMLResults GlobalOldest = GlobalList.Values[0].xResults;
            {
                {
                    DateTime GlobalOldestTime = GlobalOldest.SnapshotTime;
                    // The logged size is the candidate's own SizeOfHistory, while the value
                    // returned is SizeChange from the entry that follows it, so the two may
                    // differ.
                    LOG("Deleting: " + GlobalOldest.ModuleName + ": " + GlobalOldest.SnapshotTime.ToString() + ", Size = " + GlobalOldest.SizeOfHistory);
                    Exception Problem;
                    // The delete goes to the module stored in ResultsData, not to the ModuleName
                    // field of the XMLResults object.
                    if (XMLResultsCollectionFile.DeleteSingleTimeStamp(GlobalOldest.SnapshotTime, GlobalList.Values[0].ModuleName, out Problem) == Definitions.ReturnResult.OK)
                    {
                        lock (UpdateResultsCacheLock)
                        {
                            if (GlobalResultsCache.ContainsKey(GlobalList.Values[0].ModuleName) && GlobalResultsCache[GlobalList.Values[0].ModuleName].ResultsList.Count > 0)
                            {
                                foreach (XMLResults xResults in GlobalResultsCache[GlobalList.Values[0].ModuleName].ResultsList)
                                {
                                    if (xResults.SnapshotTime == GlobalOldest.SnapshotTime)
                                    {
                                        xResults.Deleted = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // ModuleName is set only on this path, after the file delete and the cache
                        // flag have both succeeded.
                        ModuleName = GlobalList.Values[0].ModuleName;
                        return GlobalList.Values[0].SizeChange;
                    }
                    else
                    {
                        LOG("EXCEPTION IN DELETE SINGLE TIMESTAMP: " + Problem.Message + ", " + Problem.StackTrace);
                        // After a failure the snapshot list is reloaded, and 0 is returned with
                        // ModuleName still empty, which makes TrimSize stop.
                        GetFullSnapshotList();
                        return 0;
                    }
                }
            }
        }
/// <summary>
/// Brings the total size of stored snapshots within xMaster.DeviceSpace by marking the globally
/// oldest snapshots as deleted, one at a time. It returns OK when there is no limit, when marks are
/// still pending maintenance, when the total fits, and after trimming; it returns NOT_OK only if an
/// exception is caught.
/// </summary>
private Definitions.ReturnResult TrimSize()
{
    try
    {
        LOG("Received Trim Size request");
        // A DeviceSpace of 0 means there is no limit, so nothing is checked.
        if (xMaster.DeviceSpace == 0)
            return Definitions.ReturnResult.OK;

        // For each module, only the leading run of deleted entries is examined; finding one that
        // is deleted but not yet maintained means that an earlier trim is still waiting for
        // maintenance.
        bool PendingMaintenanceFound = false;
        foreach (string ModuleName in GetModuleNames())
        {
            if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
            {
                foreach (XMLResults Xml in GlobalResultsCache[ModuleName].ResultsList)
                {
                    // An entry that is deleted but not maintained is exactly the mark left by
                    // MarkGlobalOldestForMaintenance.
                    if (Xml.Maintained == false && Xml.Deleted == true)
                    {
                        PendingMaintenanceFound = true;
                        break;
                    }
                    // The first live entry ends the scan for this module; entries that are both
                    // deleted and maintained are passed over.
                    if (Xml.Deleted == false)
                        break;
                }
            }
            if (PendingMaintenanceFound == true)
                break;
        }

        // While marks are pending, no new trim is made, so the same space is not counted as freed
        // twice.
        if (PendingMaintenanceFound == true)
        {
            LOG("Found pending maintenance");
            return Definitions.ReturnResult.OK;
        }

        long TotalSize = 0;
        // This uses the same measure as SizeWarning: for each module, SizeOfLatest plus
        // SizeOfHistory of its last OK result. For example, A with 300+200 and B with 100+50 give
        // a total of 650.
        foreach (string ModuleName in GetModuleNames())
        {
            if (GlobalResultsCache.ContainsKey(ModuleName) && GlobalResultsCache[ModuleName].ResultsList.Count > 0)
            {
                for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
                {
                    if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == Definitions.OperationResults.OK)
                    {
                        TotalSize += GlobalResultsCache[ModuleName].ResultsList[i].SizeOfLatest +
                            GlobalResultsCache[ModuleName].ResultsList[i].SizeOfHistory;
                        break;
                    }
                }
            }
        }

        // DeviceSpace is multiplied by 1,048,576, so it counts units of 1,048,576 of the result
        // sizes (megabytes when the sizes are bytes); 1 becomes 1,048,576.
        long AllowedSpace = xMaster.DeviceSpace;
        AllowedSpace *= 1024 * 1024;

        LOG("TotalSize = " + TotalSize.ToString() + ", AllowedSpace = " + AllowedSpace.ToString());

        // A total equal to the allowance counts as within the limit.
        if (TotalSize <= AllowedSpace)
            return Definitions.ReturnResult.OK;

        long TotalExceededSpace = TotalSize - AllowedSpace;

        string ModName = "";
        List<string> OldList = new List<string>();
        // Each pass marks one more snapshot and subtracts the size it frees. For example, with an
        // allowance of 1,048,576 and a total of 1,300,000, the excess is 251,424; a pass freeing
        // 200,000 leaves 51,424, and a further pass freeing 70,000 leaves -18,576, which ends the
        // loop.
        while (TotalExceededSpace > 0)
        {
            LOG("Exceeded Size = " + TotalExceededSpace.ToString());
            TotalExceededSpace -= MarkGlobalOldestForMaintenance(out ModName);
            // An empty module name means that no candidate remained or that a delete failed, so
            // trimming stops even though the excess has not been cleared.
            if (ModName == "")
            {
                break;
            }
            int count;
            count = 0;
            foreach (string str in OldList)
            {
                if (str == ModName)
                    count++;
                if (count > 3)
                    break;
            }

            OldList.Add(ModName);
        }
        // This is set whenever the total was over the allowance, even if the loop ended without
        // marking anything.
        MaintenanceUrgent = true;

        return Definitions.ReturnResult.OK;
    }
    catch(Exception Re)
    {
        // Any exception during the scan or the trim is logged with its stack trace and reported as
        // NOT_OK instead of being thrown to the caller.
        LOG("Exception in TrimSize: " + Re.Message + ", " + Re.StackTrace);
        return Definitions.ReturnResult.NOT_OK;
    }
}

    }
}
