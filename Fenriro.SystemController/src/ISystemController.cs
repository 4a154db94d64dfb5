/*
 * Declares the contract through which this assembly's callers drive the engine: starting and
 * discarding it, counting restarts, running module commands, choosing drives, querying status and
 * raising many notification events. Most commands return a Definitions.ReturnResult and also hand
 * back a MessageEventArgs through an out parameter, so one call gives both the outcome and its
 * details. Queries and commands name their module with a string. Events are grouped by delegate:
 * module events pass only a name, progress events pass counts, and drive events pass a letter.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using Fenriro.Common;

namespace Fenriro.SystemController
{
    /// <summary>
    /// The interface is internal, so only types in this assembly can reference or implement it; its
    /// members are implicitly public to them.
    /// </summary>
    internal interface ISystemController
    {
        void SystemControllerDiscard(bool EngineHasDied);

        bool IsEngineInitialised();

        /// <summary>
        /// ReturnMessage is out, so every implementation must assign it on every return path,
        /// including success.
        /// </summary>
        Definitions.ReturnResult SystemControllerInitialise(bool StartProcess,
                                                   string ManagerVersion,
                                                   out MessageEventArgs ReturnMessage);

        /// <summary>
        /// Callers can read and write this count together with ProcessLastRestartTimeStamp.
        /// MaxRestartAttempts and ResetRestartCounterSeconds are get-only limits that callers can
        /// compare them against.
        /// </summary>
        int ProcessRestartCount
        {
            get;
            set;
        }

        /// <summary>
        /// The timestamp is nullable, so it can hold no time at all. Callers must check HasValue
        /// before reading Value.
        /// </summary>
        DateTime? ProcessLastRestartTimeStamp
        {
            get;
            set;
        }

        int MaxRestartAttempts
        {
            get;
        }

        int ResetRestartCounterSeconds
        {
            get;
        }

        Definitions.ReturnResult AbortModule(string ModuleName,
                                        bool AbortJobList,
                                        out MessageEventArgs ReturnMessage);

        Definitions.ReturnResult AbortPreparation(string ModuleName,
                                         bool AbortJobList,
                                         out MessageEventArgs ReturnMessage);

        /// <summary>
        /// XMLModule is passed by ref, so an implementation may replace the caller's instance, and
        /// the caller's variable may point at a different object after the call.
        /// </summary>
        Definitions.ReturnResult AddModule(ref XMLModule XMLModule,
                             bool SubmitBatch,
                             out MessageEventArgs ReturnMessage);

        Definitions.ReturnResult CancelPending(string ModuleName,
                                 out MessageEventArgs ReturnMessage);

        Definitions.ReturnResult RevertSnapshot(string ModuleName,
                                                    out MessageEventArgs ReturnMessage);

        Definitions.ReturnResult CleanLogFile(string ModuleName,
                                                    bool LeaveRunning,
                                                    out MessageEventArgs ReturnMessage);

        Definitions.ReturnResult ModifyHardwareDetails(string ProcessID, string ProcessName,
                                            string CustomRootPath,
                                            bool DeviceIsUSB,
                                            bool DeviceIsNAS,
                                            string UNCBackupPath,
                                            LogicalDrive LogicalDrive,
                                            int ReservedSpace,
                                            out MessageEventArgs ReturnMessage);

        /// <summary>
        /// Uses the same ref pattern as AddModule, so the caller's module reference may change
        /// after the call.
        /// </summary>
        Definitions.ReturnResult ModifyModuleDetails(ref XMLModule XMLModule,
                                            bool SubmitBatch,
                                             out MessageEventArgs ReturnMessage);

        Definitions.ReturnResult UpdatePermissions(ScheduleSettings Permissions,
                                         out MessageEventArgs ReturnMessage);

        List<ScheduleSettings> GetSchedulePermissions();

        Definitions.ReturnResult RemoveModule(string ModuleName,
                                        bool SubmitBatch,
                        out     MessageEventArgs ReturnMessage);

        Definitions.ReturnResult RenameModule(string OldName,
                                    string NewName,
                                    out MessageEventArgs ReturnMessage);

        long GetRestoreFileSize(XMLRestoreParameters xRestoreParams);

        /// <summary>
        /// Unlike the other commands, ReturnMessage here is ref rather than out. The caller must
        /// assign a MessageEventArgs before calling, and the implementation may keep it or replace
        /// it.
        /// </summary>
        Definitions.ReturnResult RestoreModule(string ModuleName, List<XMLRestoreParameters> xRestoreParameterList, ref MessageEventArgs ReturnMessage);

        Definitions.ReturnResult AbortRestore(string ModuleName,
                        out MessageEventArgs ReturnMessage);

        /// <summary>
        /// Takes a list of names, so one call covers several modules. The single out message can
        /// still report each of them, because MessageEventArgs holds a list of ModuleErrorStruct.
        /// </summary>
        Definitions.ReturnResult StartModule(List<string> ModuleNames,
                        out MessageEventArgs ReturnMessage);

        Definitions.ReturnResult StartSnapshot(string ModuleName,
                                    bool SubmitBatch,
                        out     MessageEventArgs ReturnMessage);

        Definitions.ReturnResult StopModule(string ModuleName, out MessageEventArgs ReturnMessage);

        List<Definitions.ModuleButtons> AllowedButtons(string ModuleName);

        /// <summary>
        /// Reason is out, so implementations must set it even when they return true.
        /// </summary>
        bool CheckModuleLogic(string Operation, string ModuleName, out int Reason);

        void CancelBatch();

        /// <summary>
        /// DriveList is passed by ref, so an implementation may replace the caller's list rather
        /// than only filling it.
        /// </summary>
        Definitions.ReturnResult RefreshLogicalDrives(ref List<LogicalDrive> DriveList);

        Definitions.ReturnResult RefreshLogicalDrivesNoTimeout(ref List<LogicalDrive> DriveList);

        bool IsChosenDriveUSB();

        void ListLogicalDrives(ref List<LogicalDrive> DriveList);

        /// <summary>
        /// The drive comes back through a ref parameter, so the caller must supply an assigned
        /// LogicalDrive variable. The message comes back through out.
        /// </summary>
        Definitions.ReturnResult GetChosenDrive(ref LogicalDrive LogicalDrive, out MessageEventArgs ReturnMessage);

        bool IsChosenDriveConnected(out MessageEventArgs ReturnMessage);

        bool IsFirstRun();

        string ChosenDriveName();

        int ChosenDriveSpace();

        /// <summary>
        /// Both generated values come back only as out parameters; the method returns nothing.
        /// </summary>
        void GenerateNewUserData(out string ProcessID, out string ProcessName);

        string GetProcessID();

        string GetProcessName();

        string GetGlobalDestinationPath(string UNCPath, string ProcessID, string ProcessName, string DestinationFolder);

        void PollStatus();

        List<XMLModule> GetModuleList();

        List<string> GetModuleNames();

        bool IsCheckPending(string ModuleName);

        Definitions.GlobalStatus GetGlobalStatus();

        Definitions.PendingStatus GetModulePendingStatus(string ModuleName);

        Fenriro.Common.Definitions.Status GetModuleStatus(string ModuleName);

        int GetModuleError(string ModuleName);

        int GetModuleRemainingMinutes(string ModuleName);

        int GetNumberOfChanges(string ModuleName);

        /// <summary>
        /// The collection is returned through an out parameter that is placed first, ahead of the
        /// module name and Count.
        /// </summary>
        void GetSnapshotList(out XMLResultsCollection xCollection, string ModuleName, int Count);

        int GetSnapshotCount(string ModuleName);

        /// <summary>
        /// The signature identifies a snapshot only by its module name and its DateTime.
        /// </summary>
        Definitions.ReturnResult DeleteSnapshot(string ModuleName, DateTime SnapshotTime);

        Definitions.ReturnResult UnDeleteSnapshots(string ModuleName);

        bool ModuleRecentSnapshot(string ModuleName);

        DateTime GetLastSnapshotTime(string ModuleName);

        int GetNumberOfMessages(string ModuleName);

        /// <summary>
        /// The messages are keyed by DateTime in a SortedList, so they come back in time order, and
        /// one list cannot hold two entries with the same time.
        /// </summary>
        SortedList<DateTime, string> GetErrorMessages(string ModuleName);

        List<int> GetNotifications(string ModuleName);

        /// <summary>
        /// The caller supplies the log by ref and receives TotalChanges separately through out,
        /// apart from the MaximumAmount limit it passes in.
        /// </summary>
        Definitions.ReturnResult GetNewChanges(string ModuleName, int MaximumAmount, out int TotalChanges, ref XMLLog ChangesLog);

        /// <summary>
        /// Works like GetNewChanges, but returns no result and also takes the earlier results
        /// collection by ref.
        /// </summary>
        void GetOldChanges(ref XMLResultsCollection OldResultsList, string ModuleName, int MaximumAmount, out int TotalChanges, ref XMLLog ChangesLog);

        /// <summary>
        /// Drive events pass DriveEventArgs, which carries the drive letter. The Chosen pair is
        /// declared separately from the general connect and disconnect pair.
        /// </summary>
        event DriveEventHandler DriveConnected;

        event DriveEventHandler DriveDisconnected;

        event DriveEventHandler ChosenDriveConnected;

        event DriveEventHandler ChosenDriveDisconnected;

        event MessageEventHandler MessageEvent;

        event MessageEventHandler GlobalMessageEvent;

        /// <summary>
        /// These events use ModuleEventHandler, which passes the module name as a plain string
        /// instead of an EventArgs object.
        /// </summary>
        event ModuleEventHandler StartedFirstSnapshot;

        event ModuleEventHandler StartedSnapshot;

        event ModuleEventHandler SnapshotFinished;

        event ModuleEventHandler SnapshotFinishedWithErrors;

        event ModuleEventHandler CalculatingSize;

        event ModuleEventHandler ModuleDisabled;

        event ModuleEventHandler ModuleEnabled;

        event ModuleEventHandler ChangeCheckFinished;

        event ModuleEventHandler ChangeCheckStarted;

        event ModuleEventHandler ProcessingList;

        event ModuleEventHandler StartedTreeviewUpdate;

        event ModuleEventHandler StartedHistory;

        event ModuleEventHandler StartedRollback;

        event ModuleEventHandler StartedRevert;

        event ModuleEventHandler FinishedRevert;

        event ModuleEventHandler StartedRestore;

        event ModuleEventHandler FinishedRestore;

        event ModuleEventHandler FinishedRestoreWithErrors;

        event ModuleEventHandler SnapshotPostponed;

        event ModuleEventHandler SnapshotQueued;

        event ModuleEventHandler RestoreQueued;

        event ModuleEventHandler QueuedCancelled;

        event ModuleEventHandler PostponedCancelled;

        /// <summary>
        /// These events pass NewTimeEventArgs, whose NextTime and ModuleName are both int values.
        /// </summary>
        event NewTimeEventHandler NewNextSnapshotTime;

        event NewTimeEventHandler TopLevelFolderRenamed;

        /// <summary>
        /// These events pass ProgressEventArgs, which carries Progress and Total counts plus the
        /// module name and the file being written.
        /// </summary>
        event ProgressEventHandler SnapshotProgressChanged;

        event ProgressEventHandler TreeViewProgressChanged;

        event ProgressEventHandler ChangeCheckProgressChanged;

        event ProgressEventHandler RestoreProgressChanged;

        event ProgressEventHandler MirrorProgressChanged;

        /// <summary>
        /// These events use the standard EventHandler, so they carry no data beyond the sender.
        /// </summary>
        event System.EventHandler HideConfigPanelRequest;

        event System.EventHandler ShowConfigPanelRequest;

        event System.EventHandler RefreshModuleStatus;

        event System.EventHandler StartBusy;

        event System.EventHandler EndBusy;

        event System.EventHandler VSSActive;

        event System.EventHandler VSSStarted;

        event System.EventHandler VSSStopped;

        event System.EventHandler DoingMirror;

        event System.EventHandler FinishedMirror;

        event System.EventHandler DoingMaintenance;

        event System.EventHandler FinishedMaintenance;

        event System.EventHandler FinishedPurge;
    }
}
