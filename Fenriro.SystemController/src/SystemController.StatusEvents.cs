/*
 * Turns pushed status snapshots into controller events and answers status queries from the cached
 * state. The status handler keeps the previous XMLStatus, stores the new one in xStatus, and
 * compares the two. Changes in global status, joblist length, error numbers, module status and
 * pending status become events, ModuleErrorCache entries, ModuleSnapshotCache timestamps and the
 * ReceivedRestartMe flag. The same handler turns ProgressTimer on while work is running, and each
 * timer tick polls status again. The query and purge methods read and prune those caches. The
 * master-file helpers return true on failure and false on success.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Timers;
using System.Collections.Generic;
using Fenriro.Common;
using static Fenriro.Common.Definitions;
using Fenriro.Remoting;

namespace Fenriro.SystemController
{
    public partial class SystemController : ISystemController
    {
        #region XML
        /// <summary>
        /// Returns true when the master file is not accessible or GetDocument reports an error, and
        /// false when XMLMaster was filled. The out values are assigned first so they have a value
        /// on the early return.
        /// </summary>
        private bool XMLGetMasterFile(ref XMLMaster XMLMaster, out bool FallBack, out DateTime FallBackDT)
        {
            FallBack = false;
            FallBackDT = DateTime.MinValue;

            if (!XMLMasterFile.IsMasterFileAccessible())
                return true;
            
            Exception error;
            // For this one product code, GetDocument gets false as its second argument. FallBackDT
            // is still written, but FallBack stays false, so this branch never reports a fallback.
            if (ProductBrandManager.ProductCode == "ALTAROBACKUPFS")
            {
                if (XMLMasterFile.GetDocument(ref XMLMaster, false, out FallBackDT, out error))
                {
                    // GetDocument returning true means failure, and error is then logged with its
                    // stack trace. The caller only sees the true result.
                    LOG("EXCEPTION WHEN GETTING XML MASTER: " + error.Message + ", " + error.StackTrace);
                    return true;
                }
            }
            else
            {
                if (XMLMasterFile.GetDocument(ref XMLMaster, true, out FallBackDT, out error))
                {
                    LOG("EXCEPTION WHEN GETTING XML MASTER: " + error.Message + ", " + error.StackTrace);
                    return true;
                }

                // Any FallBackDT other than DateTime.MinValue means GetDocument supplied a
                // fallback time. That sets FallBack, so the caller gets both the flag and the
                // time.
                if (FallBackDT != DateTime.MinValue)
                {
                    LOG("**************** FALLBACK ******************");
                    FallBack = true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same convention as XMLGetMasterFile. It returns true when the file is not
        /// accessible or SetDocument reports an error, and false when the write went through.
        /// </summary>
        private bool XMLSetMasterFile (ref XMLMaster XMLMaster)
        {
            if (!XMLMasterFile.IsMasterFileAccessible())
                return true;

            Exception error;
            if (XMLMasterFile.SetDocument(ref XMLMaster, out error))
            {
                LOG("EXCEPTION WHEN SETTING XML MASTER: " + error.Message + ", " + error.StackTrace);
                return true;
            }
            
            return false;
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles a pushed status. It compares the new snapshot against the previous one and
        /// raises an event only for each field that changed. Events are raised only when the
        /// snapshot's ProcessID matches the master's. The progress work in the finally block runs
        /// in every case.
        /// </summary>
        private void RemotingObjectProvider_PushXMLStatusEvent(XMLStatus NewStatus)
        {
            // aux keeps the previous status before xStatus is replaced. Every comparison below
            // reads aux as "before" and xStatus as "after". xStatus is replaced even when the
            // ProcessID check below fails, so the next push is compared against this one.
            XMLStatus aux = new XMLStatus();
            aux = xStatus;
            xStatus = new XMLStatus();
            xStatus = NewStatus;
            
            // Trace logging is gated on LogTraces being positive. The event logs further down run
            // without that check.
            if (xMaster.LogTraces > 0)
                LOG("Push XML Status Event");

            // Declared outside the try so the finally block can still read it after an exception.
            // It collects the names of modules in working states, which drive the progress events
            // and ProgressTimer.
            List<string> ReprogrammedModules = new List<string>();
            try
            {
                // A status from a different process ID raises no events here, but the finally
                // block still reports progress from it.
                if (xStatus.ProcessID == xMaster.ProcessID)
                {
                    // Global events fire only on a transition. Two pushes in a row with
                    // GlobalStatus Busy raise BusyBackup once.
                    if (xStatus.GlobalStatus != aux.GlobalStatus)
                    {
                        switch (xStatus.GlobalStatus)
                        {
                            case GlobalStatus.Disabled:
                                if (this.DisabledMasterSwitch != null)
                                    this.DisabledMasterSwitch(this, new EventArgs());
                                break;
                              
                            case GlobalStatus.Busy:
                                if (this.BusyBackup != null)
                                    this.BusyBackup(this, new EventArgs());
                                break;


                            // The start of a restore raises both RestoreStarted and
                            // onJoblistStarted. The matching pair, RestoreCompleted and
                            // onJoblistEnded, fires on the Ready branch below.
                            case GlobalStatus.RestoringBackup:
                                if (this.RestoreStarted != null)
                                    this.RestoreStarted(this, new EventArgs());

                                if (this.onJoblistStarted != null)
                                    this.onJoblistStarted(this, new EventArgs());
                                break;
  
                            case GlobalStatus.Ready:
                                // Ready after RestoringBackup counts as the end of a restore.
                                // Ready after any other state counts as plain idle, and after
                                // Mirroring_Now also as the end of a mirror.
                                if (aux.GlobalStatus == GlobalStatus.Mirroring_Now && this.finishedMirror != null)
                                    this.finishedMirror(this, new EventArgs());
                                if (aux.GlobalStatus == GlobalStatus.RestoringBackup)
                                {
                                    if (this.RestoreCompleted != null)
                                        this.RestoreCompleted(this, new EventArgs());

                                    if (this.onJoblistEnded != null)
                                        this.onJoblistEnded(this, new EventArgs());
                                }
                                else
                                {
                                    if (this.EnterIdle != null)
                                        this.EnterIdle(this, new EventArgs());
                                }
                                break;

                            default:
                                break;
                        }
                    }

                    // Only the joblist length is compared. A drop to zero counts as the end of the
                    // joblist. Any other change counts as a start, including a decrease: 3 then 2
                    // items still raises onJoblistStarted.
                    if (xStatus.StatusJoblist.Count != aux.StatusJoblist.Count)
                    {
                        if (xStatus.StatusJoblist.Count == 0)
                        {
                            // Snapshots are trimmed for every module, and the total size is
                            // trimmed, before onJoblistEnded is raised.
                            foreach (string ModuleName in GetModuleNames())
                                this.TrimSnapshots(ModuleName);

                            this.TrimSize();  
                            LOG("** EVENT **: Joblist cleared");
                            if (this.onJoblistEnded != null)
                                this.onJoblistEnded(this, new EventArgs());

                            // globalresults becomes true when any module's last snapshot failed.
                            // Global cache entries are purged only when every module succeeded. An
                            // empty StatusList leaves the flag false, so it purges.
                            bool globalresults = false;
                            foreach (XMLStatusModule sm in xStatus.StatusList)
                            {
                                if (!sm.LastSnapshotWasSuccess)
                                {
                                    globalresults = true;
                                    break;
                                }
                            }

                            if (!globalresults)
                            {
                                PurgeGlobalCache();
                            }
                        }
                        else
                        {
                            LOG("** EVENT **: Joblist started");
                            if (this.onJoblistStarted != null)
                                this.onJoblistStarted(this, new EventArgs());
                        }
                    }

                    // Everything inside, including the cache entry and the restart flag, happens
                    // only when ErrorReady has a subscriber. Without one, a new global error is
                    // neither cached nor able to set ReceivedRestartMe.
                    if ( (xStatus.GlobalError != aux.GlobalError) && (xStatus.GlobalError != 0) && (this.ErrorReady != null))
                    {
                        // The message action is a bit set. Global errors are cached with an empty
                        // module name, which is what PurgeGlobalCache selects on later.
                        if ((StatusMessages.GetMessageAction(xStatus.GlobalError) & MessageHandlerType.AddToClientCache) != 0)
                        {
                            ModuleErrorCache.Add(new ModuleErrorEntry("", xStatus.GlobalError, "", DateTime.Now));
                        }
                        
                        // This test needs the action to equal RestartAndPrintMessageRestart
                        // exactly, whereas the cache test above checks only one bit.
                        if (StatusMessages.GetMessageAction(xStatus.GlobalError) == MessageHandlerType.RestartAndPrintMessageRestart)
                        {
                            ReceivedRestartMe = true;
                        }

                        this.ErrorReady(this, new MessageEventArgs((int)ErrorMessageTypes.ReportGlobalError, new ModuleErrorStruct("", xStatus.GlobalError), "", "", MessageSeverity.Warning));
                        // Even with tracing on, error number 1107 is left out of the trace log. It
                        // is still cached and reported through ErrorReady above.
                        if (xMaster.LogTraces > 0 && xStatus.GlobalError != 1107)
                            LOG("** EVENT **: Global Error: " + StatusMessages.TranslateError(xStatus.GlobalError));
                              
                    }

                    // Each current module is compared with the entry of the same name in the
                    // previous snapshot. Modules that appear only in the previous snapshot are not
                    // visited, so a module that vanishes raises nothing.
                    foreach (XMLStatusModule sm in xStatus.StatusList)
                    {

                        // The working states are collected before matching, so modules new to this
                        // snapshot also get progress events in the finally block.
                        // GeneratingHistory, Busy, RollingBack and ProcessingLog are not
                        // collected.
                        switch (sm.Status)
                        {
                            case Status.Checking:
                            case Status.ProcessLogBackup:
                            case Status.GeneratingExplorerTree:
                            case Status.BackingUp:
                            case Status.RestoringBackup:
                            {
                                ReprogrammedModules.Add(sm.ModuleName);
                                break;
                             }    
                        }


                        // matched records whether a previous entry with this name existed.
                        // Unmatched modules fall through to the catch-up block below. The search
                        // is linear, so it costs previous count times current count comparisons.
                        bool matched = false;
                        foreach (XMLStatusModule sm1 in aux.StatusList)
                        {
                           
                            if (sm.ModuleName == sm1.ModuleName)
                            {
                                matched = true;
                                // A new non-zero error number is reported. A change back to zero
                                // only clears the number and raises nothing.
                                if ((sm.ErrNo != sm1.ErrNo) && (sm.ErrNo != 0))
                                {

                                    // Cached only when the action has the AddToClientCache bit.
                                    // The public string goes into the cache, and both strings go
                                    // into the message.
                                    if ((StatusMessages.GetMessageAction(sm.ErrNo) & MessageHandlerType.AddToClientCache) != 0)
                                    {
                                        ModuleErrorCache.Add(new ModuleErrorEntry(sm.ModuleName, sm.ErrNo, sm.ErrorStringPublic, DateTime.Now));
                                    }

                                    // Sent at Error severity, whereas global errors go out as
                                    // warnings through ErrorReady.
                                    this.SendMessage(new MessageEventArgs((int)ErrorMessageTypes.ModuleError, new ModuleErrorStruct(sm.ModuleName, sm.ErrNo), sm.ErrorStringPrivate, sm.ErrorStringPublic, MessageSeverity.Error));

                                    if (StatusMessages.GetMessageAction(sm.ErrNo) == MessageHandlerType.RestartAndPrintMessageRestart)
                                    {
                                        ReceivedRestartMe = true;
                                    }
                                    LOG("** EVENT **: Module Error: " + StatusMessages.TranslateError(sm.ErrNo));

                                }
                                else if ((sm.ErrNo == sm1.ErrNo) && (sm.ErrorTime != sm1.ErrorTime))
                                {

                                    // Reached when the error number is unchanged but ErrorTime
                                    // moved. A repeat of the same failure is cached and reported
                                    // again, with the same steps as a new error number.
                                    if ((StatusMessages.GetMessageAction(sm.ErrNo) & MessageHandlerType.AddToClientCache) != 0)
                                    {
                                        ModuleErrorCache.Add(new ModuleErrorEntry(sm.ModuleName, sm.ErrNo, sm.ErrorStringPublic, DateTime.Now));
                                    }

                                    this.SendMessage(new MessageEventArgs((int)ErrorMessageTypes.ModuleError, new ModuleErrorStruct(sm.ModuleName, sm.ErrNo), sm.ErrorStringPrivate, sm.ErrorStringPublic, MessageSeverity.Error));

                                    if (StatusMessages.GetMessageAction(sm.ErrNo) == MessageHandlerType.RestartAndPrintMessageRestart)
                                    {
                                        ReceivedRestartMe = true;
                                    }
                                    LOG("** EVENT **: Module Error: " + StatusMessages.TranslateError(sm.ErrNo));

                                }
                                
                                // Status transitions are dispatched on the new status. Only the
                                // return to Active also looks at the old status to decide which
                                // operation just finished.
                                if (sm.Status != sm1.Status)
                                {
                                    switch (sm.Status)
                                    {
                                        case Status.Off:
                                            //do nothing
                                            break;

                                        case Status.Disabled:
                                            if (this.moduleDisabled != null)
                                            {
                                                this.moduleDisabled(this,sm.ModuleName);
                                                LOG("** EVENT **: ModuleDisabled");
                                            }
                                            break;
                                                
                                        // Returning to Active ends whatever the module was doing.
                                        // The previous status picks the finishing event, for
                                        // example Checking→Active raises FinishedChangeCheck and
                                        // BackingUp→Active raises FinishedSnapshot.
                                        case Status.Active:
                                            switch (sm1.Status)
                                            {
                                                    case Status.Off:
                                                    //do nothing when requested to be deactivated
                                                       break;

                                                    case Status.Active:
                                                        //do nothing
                                                        break;

                                                    case Status.Disabled:
                                                        if (this.moduleEnabled != null)
                                                        {
                                                            this.moduleEnabled(this, sm.ModuleName);
                                                            LOG("** EVENT **: ModuleEnabled");
                                                        }
                                                        break;

                                                    case Status.Checking:
                                                        if (this.FinishedChangeCheck != null)
                                                        {
                                                            this.FinishedChangeCheck(this, sm.ModuleName);
                                                            LOG("** EVENT **: ChangeCheckFinished");
                                                        }
                                                        break;

                                                    case Status.Busy:
                                                    case Status.ProcessLogBackup:
                                                    case Status.GeneratingExplorerTree:
                                                    case Status.GeneratingHistory:
                                                    case Status.BackingUp:
                                                    case Status.ProcessingLog:
                                                    case Status.RollingBack:
                                                        // Any end of a working state without an error counts
                                                        // as a successful snapshot. This includes ending
                                                        // RollingBack, ProcessingLog or GeneratingHistory.
                                                        // ModuleSnapshotCache then holds the time of the
                                                        // return to Active, which ModuleRecentSnapshot and
                                                        // GetLastSnapshotTime read.
                                                        if (sm.ErrNo == 0)
                                                        {
                                                            // The old entry is removed first because
                                                            // SortedList.Add throws on a key that already
                                                            // exists.
                                                            if (this.ModuleSnapshotCache.ContainsKey(sm.ModuleName))
                                                            {
                                                                this.ModuleSnapshotCache.Remove(sm.ModuleName);
                                                            }
                                                            this.ModuleSnapshotCache.Add(sm.ModuleName, DateTime.Now);
                                                            // The module's error cache is purged only when
                                                            // FinishedSnapshot has a subscriber. Without one,
                                                            // the timestamp is still updated but the old errors
                                                            // stay.
                                                            if (this.FinishedSnapshot != null)
                                                            {
                                                                this.PurgeErrorCache(sm.ModuleName);
                                                                this.FinishedSnapshot(this, sm.ModuleName);
                                                                LOG("** EVENT **: SnapshotFinished");
                                                            }
                                                        }
                                                        else
                                                        {
                                                             // A module that returns to Active with a non-zero
                                                             // ErrNo raises FinishedErrorSnapshot. It leaves
                                                             // ModuleSnapshotCache and the error cache untouched.
                                                             if (this.FinishedErrorSnapshot != null)
                                                             {
                                                                 this.FinishedErrorSnapshot(this, sm.ModuleName);
                                                                 LOG("** EVENT **: SnapshotFinishedWithErrors");
                                                             }
                                                        }
                                                        break;

                                                   // Leaving WaitingForElevation for Active is reported
                                                   // as a finished revert.
                                                   case Status.WaitingForElevation:

                                                        if (this.finishedRevert != null)
                                                        {
                                                           this.finishedRevert(this, sm.ModuleName);
                                                           LOG("** EVENT **: FinishedRevert");
                                                        }
                                                        break;

                                                    case Status.RestoringBackup:
                                                        if ((sm.ErrNo < 4020) || (sm.ErrNo > 4030)) // if not a user cancelled restore to different location
                                                        {
                                                            // For example, ErrNo 0 is below 4020 and takes this
                                                            // path, while 4025 takes the else path. Here
                                                            // onJoblistEnded, the log line and PurgeRestoreCache
                                                            // all depend on finishedRestore having a subscriber.
                                                            if (this.finishedRestore != null)
                                                            {

                                                                this.finishedRestore(this, sm.ModuleName);
                                                                if (this.onJoblistEnded != null)
                                                                {
                                                                    this.onJoblistEnded(this, new EventArgs());
                                                                }

                                                                LOG("** EVENT **: FinishedRestore");
                                                                this.PurgeRestoreCache(sm.ModuleName);
 
                                                            }
                                                        }
                                                        else 
                                                         {
                                                            // onJoblistEnded is raised here too, so subscribers
                                                            // see the joblist end on both the restore success
                                                            // and the restore error path.
                                                            if (this.FinishedRestoreError != null)
                                                            {
                                                                this.FinishedRestoreError(this, sm.ModuleName);
                                                                if (this.onJoblistEnded != null)
                                                                {
                                                                    this.onJoblistEnded(this, new EventArgs());
                                                                }
                                                                LOG("** EVENT **: FinishedRestoreWithErrors");
                                                            }
                                                       }
                                                        break;
                                                
                                                }
                                                // Ends the Active case. The nested switch only
                                                // breaks out of itself.
                                                break;


                                        // From here on, entering a working state raises the
                                        // matching "started" event. Each event fires only on the
                                        // transition, not on every push that repeats the state.
                                        case Status.Checking:
                                            if (this.StartedChangeCheck != null)
                                             {
                                                this.StartedChangeCheck(this, sm.ModuleName);
                                                LOG("** EVENT **: ChangeCheckStarted");
                                                }
                                            break;
                                                
                                        case Status.Busy:
                                            if (this.BusySnapshot != null)
                                            {
                                                this.BusySnapshot(this, sm.ModuleName);
                                                LOG("** EVENT **: ModuleBusy");
                                            }
                                            break;
                                                
                                        case Status.ProcessLogBackup:
                                            if (this.StartedFirst != null)
                                            {
                                                this.StartedFirst(this, sm.ModuleName);
                                                LOG("** EVENT **: StartedFirstSnapshot");
                                            }
                                            break;
                                       
                                        case Status.ProcessingLog:
                                            if (this.StartedProcessingLog != null)
                                            {
                                                this.StartedProcessingLog(this, sm.ModuleName);
                                                LOG("** EVENT **: ProcessingList");
                                            }
                                            break;
                                       
                                       case Status.GeneratingExplorerTree:
                                            if (this.StartedExplorer != null)
                                            {
                                                this.StartedExplorer(this, sm.ModuleName);
                                                LOG("** EVENT **: StartedTreeviewUpdate");
                                            }
                                            break;
                                        
                                       case Status.GeneratingHistory:
                                            if (this.startedHistory != null)
                                            {
                                                this.startedHistory(this, sm.ModuleName);
                                                LOG("** EVENT **: StartedHistory");
                                            }
                                            break;
                                       
                                       case Status.BackingUp:
                                            if (this.startedSnapshot != null)
                                            {
                                                this.startedSnapshot(this, sm.ModuleName);
                                                LOG("** EVENT **: StartedSnapshot");
                                            }
                                            break;
                                        
                                       case Status.RollingBack:
                                            if (this.startedRollback != null)
                                            {
                                                this.startedRollback(this, sm.ModuleName);
                                                LOG("** EVENT **: StartedRollback");
                                            }
                                            break;
                                        
                                       case Status.WaitingForElevation:
                                           if (this.startedRevert != null)
                                           {
                                               this.startedRevert(this, sm.ModuleName);
                                               LOG("** EVENT **: StartedRevert");
                                           }
                                           break;
                                        
                                        // Starting a module restore also raises onJoblistStarted,
                                        // but only when startedRestore has a subscriber.
                                        case Status.RestoringBackup:
                                            if (this.startedRestore != null)
                                            {
                                               this.startedRestore(this, sm.ModuleName);
                                               if (this.onJoblistStarted != null)
                                               {
                                                   this.onJoblistStarted(this, new EventArgs());
                                               }
                                               LOG("** EVENT **: StartedRestore");
                                            }
                                        break;

                                    }
                                }

                                // Pending status changes are handled separately from Status, so a
                                // module can raise both a status event and a queue event in one
                                // push.
                                if (sm.PendingStatus != sm1.PendingStatus)
                                {
                                    switch (sm.PendingStatus)
                                    {
                                        case PendingStatus.SnapshotRequested:
                                            if (this.QueuedSnapshot != null)
                                            {
                                                this.QueuedSnapshot(this, sm.ModuleName);
                                                LOG("** EVENT **: SnapshotQueued");
                                            }
                                            break;

                                        case PendingStatus.RollbackRequested:
                                            if (this.QueuedRollback != null)
                                            {
                                                this.QueuedRollback(this, sm.ModuleName);
                                            }
                                            break;
                                        
                                        case PendingStatus.Postpone:
                                            if (this.QueuedPostponed != null)
                                            {
                                                this.QueuedPostponed(this, sm.ModuleName);
                                            }
                                            break;

                                        // Undefined after SnapshotRequested or RollbackRequested
                                        // means the request was withdrawn, so it is a
                                        // cancellation. Undefined after Postpone or any other
                                        // value means the queue entry simply cleared.
                                        case PendingStatus.Undefined:
                                            if ((sm1.PendingStatus == PendingStatus.SnapshotRequested) || (sm1.PendingStatus == PendingStatus.RollbackRequested))
                                            {
                                                if (this.queuedCancelled != null)
                                                {
                                                     this.queuedCancelled(this, sm.ModuleName);
                                                     LOG("** EVENT **: QueuedCancelled");
                                                }
                                            }
                                            else
                                            {
                                                if (this.QueuedClear != null)
                                                {
                                                     this.QueuedClear(this, sm.ModuleName);
                                                }
                                             }
                                            break;
                                    }
                                }

                            }
                        }
                     
                        //if the module is not in the structure, it is either deactivated and/or we missed some events
                        if (!matched)
                        {

                            // No previous entry exists, so the current state is treated as new.
                            // This error path sends ModuleErrorNoMessage with empty strings. It
                            // neither logs nor sets ReceivedRestartMe.
                            if (sm.ErrNo != 0)
                            {

                                if ((StatusMessages.GetMessageAction(sm.ErrNo) & MessageHandlerType.AddToClientCache) != 0)
                                {
                                    ModuleErrorCache.Add(new ModuleErrorEntry(sm.ModuleName, sm.ErrNo, "", DateTime.Now));
                                }

                                this.SendMessage(new MessageEventArgs((int)ErrorMessageTypes.ModuleErrorNoMessage, new ModuleErrorStruct(sm.ModuleName, sm.ErrNo), "", "", MessageSeverity.Error));
                            }

                            // Only "started" events can be raised here, because no earlier state
                            // is known to have finished. Disabled has no case, so no
                            // moduleDisabled event is raised for a new module.
                            switch (sm.Status)
                            {
                                case Status.Checking:
                                    if (this.StartedChangeCheck != null)
                                        this.StartedChangeCheck(this, sm.ModuleName);
                                    break;
                                        
                                case Status.Busy:
                                    if (this.BusySnapshot != null)
                                        this.BusySnapshot(this, sm.ModuleName);
                                    break;

                                case Status.ProcessLogBackup:
                                    if (this.StartedFirst != null)
                                        this.StartedFirst(this, sm.ModuleName);
                                    break;

                                case Status.ProcessingLog:
                                    if (this.StartedProcessingLog != null)
                                        this.StartedProcessingLog(this, sm.ModuleName);
                                    break;

                                case Status.GeneratingExplorerTree:
                                    if (this.StartedExplorer != null)
                                        this.StartedExplorer(this, sm.ModuleName);
                                    break;
                                        
                                case Status.GeneratingHistory:
                                    if (this.startedHistory != null)
                                        this.startedHistory(this, sm.ModuleName);
                                    break;

                                case Status.WaitingForElevation:
                                    {
                                         if (this.startedRevert != null)
                                            this.startedRevert(this, sm.ModuleName);
                                        break;
                                    }

                                case Status.RestoringBackup:
                                    {
                                        if (this.startedRestore != null)
                                            this.startedRestore(this, sm.ModuleName);
                                        break;
                                    }

                                case Status.RollingBack:
                                    {
                                        if (this.startedRollback != null)
                                            this.startedRollback(this, sm.ModuleName);
                                        break;
                                    }

                                case Status.BackingUp:
                                    {
                                        if (this.startedSnapshot != null)
                                            this.startedSnapshot(this, sm.ModuleName);
                                        break;
                                    }

                                case Status.Off:
                                    //do nothing
                                    break;

                                case Status.Active:
                                    //do nothing
                                    break;
                            }
                    
                           // Undefined has no case because a module seen for the first time has no
                           // request that could have been cancelled.
                           switch (sm.PendingStatus)
                            {
                                case PendingStatus.SnapshotRequested:
                                    if (this.QueuedSnapshot != null)
                                        this.QueuedSnapshot(this, sm.ModuleName);
                                    break;

                                case PendingStatus.RollbackRequested:
                                    if (this.QueuedRollback != null)
                                        this.QueuedRollback(this, sm.ModuleName);
                                    break;

                                case PendingStatus.Postpone:
                                    if (this.QueuedPostponed != null)
                                        this.QueuedPostponed(this, sm.ModuleName);
                                    break;

                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception ends the event dispatch for this push and is only logged. The
                // finally block still reports progress and sets the timer.
                LOG("SC Receive XML Status Error: " + ex.Message + ex.StackTrace);
            }
            finally
            {
                // One progress event is raised for each collected name. The first two Progress
                // elements become the two counts, so Progress must hold at least two values for
                // these modules.
                foreach (string modulename in ReprogrammedModules)
                {
                    for (int i = 0; i < xStatus.StatusList.Count; i++)
                    {
                        if (xStatus.StatusList[i].ModuleName == modulename) 
                        {
                            switch (xStatus.StatusList[i].Status)
                            {
                                case Status.Active:
                                case Status.Disabled:
                                case Status.Off:
                                    break;

                                case Status.BackingUp:
                                case Status.ProcessLogBackup:
                                     if (this.snapshotProgressChanged != null)
                                        this.snapshotProgressChanged(this, new ProgressEventArgs(xStatus.StatusList[i].Progress[0], xStatus.StatusList[i].Progress[1], xStatus.StatusList[i].ModuleName, xStatus.StatusList[i].WritingFile));
                                    
                                     break;

                                case Status.Checking:
                                    if (this.ChangeCheckProgress != null)
                                     this.ChangeCheckProgress(this, new ProgressEventArgs(xStatus.StatusList[i].Progress[0], xStatus.StatusList[i].Progress[1], xStatus.StatusList[i].ModuleName, xStatus.StatusList[i].WritingFile));
                                    break;

                                // Progress for GeneratingExplorerTree goes out through
                                // RevertProgressChanged.
                                case Status.GeneratingExplorerTree:
                                    if (this.RevertProgressChanged != null)
                                       this.RevertProgressChanged(this, new ProgressEventArgs(xStatus.StatusList[i].Progress[0], xStatus.StatusList[i].Progress[1], xStatus.StatusList[i].ModuleName, xStatus.StatusList[i].WritingFile));
                                    break;

                                case Status.RestoringBackup:

                                    if (this.restoreProgressChanged != null)
                                        this.restoreProgressChanged(this, new ProgressEventArgs(xStatus.StatusList[i].Progress[0], xStatus.StatusList[i].Progress[1], xStatus.StatusList[i].ModuleName, xStatus.StatusList[i].WritingFile));
                                    break;



                            }
                        }
                    }
                }

                // The timer runs only while some module is working or a global restore is in
                // progress. For example, a push with one BackingUp module enables it, and a later
                // push with every module Active and GlobalStatus Ready disables it.
                if ((ReprogrammedModules.Count > 0) || (xStatus.GlobalStatus == GlobalStatus.RestoringBackup))
                {
                    this.ProgressTimer.Enabled = true;
                    if ((xStatus.GlobalStatus == GlobalStatus.RestoringBackup) && (this.GlobalRestoreProgressChanged != null))
                    {
                        // Global restore progress is sent with 0 as its first count and
                        // MirrorProgress, cast to long, as its second, alongside MirrorFile.
                        this.GlobalRestoreProgressChanged(this, new ProgressEventArgs(0, (long)xStatus.MirrorProgress, "", xStatus.MirrorFile));
                    }
                }
                else
                {
                    this.ProgressTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// The parameter xMaster hides the field, so this.xMaster is the stored master and xMaster
        /// is the incoming one. Only include and exclude paths are copied, by index, using the
        /// stored list counts. The incoming master must therefore have at least as many modules,
        /// includes and excludes at each position. An empty list is always returned.
        /// </summary>
        private SortedList<string, int> RemotingObjectProvider_PushXMLMasterEvent(XMLMaster xMaster)
        {
            //this is for renaming of the base folder during retargetting - invisible to the user, so
            //this is only called if the source and target have the same root name - e.g. "C:\" and "D:\"

            LOG("Push XML Master Event - Top level folder renamed");
            for (int i = 0; i < this.xMaster.ModuleList.Count; i++)
            {
                //update the include paths only
                for (int j = 0; j < this.xMaster.ModuleList[i].IncludeList.Count; j++)
                {
                    this.xMaster.ModuleList[i].IncludeList[j].Path = xMaster.ModuleList[i].IncludeList[j].Path;
                }

                for (int j = 0; j < this.xMaster.ModuleList[i].ExcludeList.Count; j++)
                {
                    this.xMaster.ModuleList[i].ExcludeList[j].Path = xMaster.ModuleList[i].ExcludeList[j].Path;
                }
            }

            // The incoming master and NewMaster are handed to XMLMaster.Clone. NewMaster is the
            // object CheckHardwareChange compares against the stored master.
            XMLMaster.Clone(ref xMaster, ref NewMaster);
            XMLSetMasterFile(ref this.xMaster); //this needs to be here because the SC needs its own copy of the XML refreshed if it is causing the change and needs to check it
            // ReTargetting is raised only after the stored master has been written back to the
            // file.
            if (ReTargetting != null)
                ReTargetting(this, new NewTimeEventArgs());

            return new SortedList<string, int>();
           
        }


        #endregion


        /// <summary>
        /// Each tick polls status again. ProgressTimer is switched on and off only by the status
        /// handler's finally block, so polling continues only while work is running.
        /// </summary>
        private void ProgressTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            XMLStatusPoll();
        }

       /// <summary>
       /// The timestamp comes from the status handler, which records it when a module returns to
       /// Active without an error. For example, a stamp at 10:00:00 read at 10:01:30 is 90 seconds
       /// old and returns true. Read at 10:02:00 it is exactly two minutes, CompareTo is 0, and the
       /// result is false.
       /// </summary>
       public bool ModuleRecentSnapshot(string ModuleName)
        {
            //returns true if the last successful message received was less than two mins old.
             if (ModuleSnapshotCache.ContainsKey(ModuleName))
            {

                // IndexOfKey finds the key's position in the sorted list, and Values at that
                // position is its timestamp.
                TimeSpan timediff = DateTime.Now.Subtract(ModuleSnapshotCache.Values[ModuleSnapshotCache.IndexOfKey(ModuleName)]);
                if (timediff.CompareTo(TimeSpan.FromMinutes(2)) < 0)
                      return true;
                 return false; 
            }

             return false; 
        }

        /// <summary>
        /// Checks the cached xStatus in three steps and returns on the first hit, logging the
        /// reason when tracing is on. A module in Off counts as busy, because only Active and
        /// Disabled pass the last check.
        /// </summary>
        public bool IsAnyModuleBusy()
        {
            //if ther is anything in the joblist, there is something happening
            if (xStatus.StatusJoblist.Count > 0)
            {
                if (xMaster.LogTraces > 0)
                    LOG("Is Any Module Busy: true: Items in Joblist: " + xStatus.StatusJoblist.Count.ToString());
                return true;
            }

            //Or if the global status is not ready
            if (xStatus.GlobalStatus != GlobalStatus.Ready)
            {
                if (xMaster.LogTraces > 0)
                    LOG("Is Any Module Busy: true: " + xStatus.GlobalStatus.ToString());
                return true;
            }

            //Or if any module is not Active or Disabled
            foreach (XMLStatusModule sm in xStatus.StatusList)
            {
                if ((sm.Status != Status.Active) && (sm.Status != Status.Disabled))
                {
                    if (xMaster.LogTraces > 0)
                        LOG("Is Any Module Busy: true: " + sm.ModuleName);
                    return true;
                }
            }

            if (xMaster.LogTraces > 0)
                LOG("Is Any Module Busy: false");
            return false;
        }

       /// <summary>
       /// Returns the names of modules whose pending status is Postpone, in StatusList order. The
       /// count is logged on every call, whether tracing is on or not.
       /// </summary>
       public List<string> GetPostponedModules()
       {
           List<string> PostponedModules = new List<string>();

           foreach (XMLStatusModule sm in xStatus.StatusList)
           {
               if (sm.PendingStatus == PendingStatus.Postpone)
               {
                   PostponedModules.Add(sm.ModuleName); 
               }
           }
           LOG("Postponed modules: " + PostponedModules.Count.ToString());
           return PostponedModules;
       }

       /// <summary>
       /// Walks ResultsList from its last element toward its first and returns the time of the
       /// first success it meets. It returns DateTime.MinValue when the module has no cache entry
       /// or no successful result.
       /// </summary>
       public DateTime GetLastSuccess(string ModuleName)
       {
           if (GlobalResultsCache.ContainsKey(ModuleName))
           {
               for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
               {
                   if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == OperationResults.Success)
                   {
                       return GlobalResultsCache[ModuleName].ResultsList[i].SnapshotTime;
                   }
               }
           }
           return DateTime.MinValue;
       }

       /// <summary>
       /// Skips the first success found from the end and returns the second. For a list of
       /// Success@1, Fail@2, Success@3, Success@4, the walk passes Success@4, sets FirstTime, and
       /// returns Success@3. With fewer than two successes the result is DateTime.MinValue.
       /// </summary>
       public DateTime GetLastSuccessInHistory(string ModuleName)
       {
           bool FirstTime = false;
           if (GlobalResultsCache.ContainsKey(ModuleName))
           {
               for (int i = GlobalResultsCache[ModuleName].ResultsList.Count - 1; i > -1; i--)
               {
                   if (GlobalResultsCache[ModuleName].ResultsList[i].SnapshotResult == OperationResults.Success)
                   {
                       if (FirstTime == true)
                           return GlobalResultsCache[ModuleName].ResultsList[i].SnapshotTime;

                       FirstTime = true;
                   }
               }
           }
           return DateTime.MinValue;
       }

        /// <summary>
        /// The timestamp the status handler recorded wins. Without one, the module's
        /// PreviousSnapshotTime from the cached status is used. DateTime.MinValue is returned when
        /// the module is in neither.
        /// </summary>
        public DateTime GetLastSnapshotTime(string ModuleName)
        {
            if (ModuleSnapshotCache.ContainsKey(ModuleName))
            {
                return ModuleSnapshotCache.Values[ModuleSnapshotCache.IndexOfKey(ModuleName)];
            }

            foreach (XMLStatusModule sm in xStatus.StatusList)
            {
                if (sm.ModuleName == ModuleName)
                {
                    return sm.PreviousSnapshotTime;
                }
            }

            return DateTime.MinValue;
        }



        /// <summary>
        /// Modules with no entry in GlobalSnapshotCount report zero instead of throwing.
        /// </summary>
        public int GetSnapshotCount(string ModuleName)
        {
			if (GlobalSnapshotCount.ContainsKey(ModuleName))
                return GlobalSnapshotCount[ModuleName];

			return 0;
        }

        /// <summary>
        /// Counts every cached message for the module, whatever its action flags. Global entries
        /// have an empty module name, so they are counted when ModuleName is "".
        /// </summary>
        public int GetNumberOfMessages(string ModuleName)
        {
            int ctr = 0; 
            foreach (ModuleErrorEntry m in ModuleErrorCache)
            {
                if (m.ModuleName == ModuleName)
                    ctr ++;
            }
            return ctr;
        }

        /// <summary>
        /// Counts only the module's messages whose action includes the AddErrorMarkToExplorer bit,
        /// so the result is never more than GetNumberOfMessages.
        /// </summary>
        public int GetNumberOfMessagesWithErrorIcon(string ModuleName)
        {
            int ctr = 0;
            foreach (ModuleErrorEntry m in ModuleErrorCache)
            {
                if ((m.ModuleName == ModuleName) && ((StatusMessages.GetMessageAction(m.ErrorNo) & MessageHandlerType.AddErrorMarkToExplorer) > 0))
                {
                    ctr++;
                }
            }
            return ctr;
        }

        /// <summary>
        /// Messages are keyed and ordered by time. When two entries for the module share a
        /// timestamp, only the first in cache order is kept. ExtraInfo is appended in parentheses
        /// when it is not empty, giving the form "translated text (extra)".
        /// </summary>
        public SortedList<DateTime, string> GetErrorMessages(string ModuleName)
        {
            SortedList<DateTime, string> messages = new SortedList<DateTime,string> ();
            foreach (ModuleErrorEntry m in ModuleErrorCache)
            {
              
                    if ((m.ModuleName == ModuleName) && (!messages.ContainsKey(m.Time)))
                    {
                        messages.Add(m.Time, StatusMessages.TranslateError(m.ErrorNo) + (m.ExtraInfo == "" ? "" : " (" + m.ExtraInfo + ")"));
                    }
            }
            return messages;
        }

        /// <summary>
        /// Removes the module's cached errors unless LeaveEntryInCacheAfterBackup keeps them.
        /// Matches are gathered first and removed afterwards, so the index loop never runs over a
        /// list that is shrinking. It is called when a snapshot finishes without an error.
        /// </summary>
        private void PurgeErrorCache(string ModuleName)
        {
            List<ModuleErrorEntry> toremove = new List<ModuleErrorEntry>();
            for (int i = 0; i < ModuleErrorCache.Count; i ++)
            {
                if ((ModuleErrorCache[i].ModuleName == ModuleName) && (!StatusMessages.LeaveEntryInCacheAfterBackup(ModuleErrorCache[i].ErrorNo)))
                {
                     toremove.Add(ModuleErrorCache[i]);
                }
            }
            foreach (ModuleErrorEntry m in toremove)
            {
                ModuleErrorCache.Remove(m);
            }
        }

        /// <summary>
        /// Removes only the module's cached errors that IsRestoreError selects, after a restore
        /// finishes on the success path. It uses the same gather-then-remove pattern as
        /// PurgeErrorCache.
        /// </summary>
        private void PurgeRestoreCache(string ModuleName)
        {
            List<ModuleErrorEntry> toremove = new List<ModuleErrorEntry>();
            for (int i = 0; i < ModuleErrorCache.Count; i++)
            {
                if ((ModuleErrorCache[i].ModuleName == ModuleName) && (StatusMessages.IsRestoreError(ModuleErrorCache[i].ErrorNo)))
                {
                    toremove.Add(ModuleErrorCache[i]);
                }
            }
            foreach (ModuleErrorEntry m in toremove)
            {
                ModuleErrorCache.Remove(m);
            }
        }

        /// <summary>
        /// Targets entries with an empty module name, which the status handler uses for global
        /// errors. An entry stamped at 10:00 survives a purge at 10:01 and is removed by a purge at
        /// 10:03. One exactly two minutes old is kept, because CompareTo returns 0.
        /// </summary>
        private void PurgeGlobalCache()
        {
            List<ModuleErrorEntry> toremove = new List<ModuleErrorEntry>();
            for (int i = 0; i < ModuleErrorCache.Count; i ++)
            {
                if (ModuleErrorCache[i].ModuleName == "")
                {
                    TimeSpan timediff = DateTime.Now.Subtract(ModuleErrorCache[i].Time);
                    if (timediff.CompareTo(TimeSpan.FromMinutes(2)) > 0) //created longer than 2 mins ago - ie can't result from initial failed connection time.
                    {
                        toremove.Add(ModuleErrorCache[i]);
                    }
                }
            }
            foreach (ModuleErrorEntry m in toremove)
            {
                ModuleErrorCache.Remove(m);
            }
        }

        /// <summary>
        /// True only for Active and Disabled, the two states IsAnyModuleBusy also treats as idle.
        /// </summary>
        private bool State1(Status Status)
        {
            if ((Status == Status.Active) || (Status == Status.Disabled))
                return true;
            return false;
        }

        /// <summary>
        /// Tests the enum's underlying values, so every Status declared between Busy and
        /// ProcessingLog is included. The result depends on the declaration order of Status.
        /// </summary>
        private bool State2(Status Status)
        {
            if ((Status >= Status.Busy) && (Status <= Status.ProcessingLog))
                return true;
            return false;
        }

        /// <summary>
        /// Returns XMLMaster.IsEqual on the stored master and NewMaster, which the master push
        /// handler fills.
        /// </summary>
        private bool CheckHardwareChange()
        {
            return XMLMaster.IsEqual(ref xMaster, ref NewMaster);
        }
        
        /// <summary>
        /// Null results give false. SortedList keys are unique, so the loop stops at the first key
        /// equal to ModuleName and returns true only when its value equals
        /// OverrideChangesResults.Success. A missing module and any other value both give false.
        /// </summary>
        private bool ContainedInResult(string ModuleName, SortedList<string, int> PassResult)
        {
            if (PassResult == null) return false;

            foreach (KeyValuePair<string, int> item in PassResult)
            {
                if (item.Key == ModuleName)
                {
                    if (item.Value == (int)(OverrideChangesResults.Success))
                        return true;
                    break;
                }
            }
            return false;
        } //Results from hardware changes - passed to the SC
    }

}
