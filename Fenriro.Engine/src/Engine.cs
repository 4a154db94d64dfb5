/*
 * Runs a backup scheduler driven by two Windows Forms timers. A 2-second tick serves restore
 * requests, backup requests, pending renames and mirroring to a redundant drive. A 1-minute tick
 * builds JobList from module schedules and runs ProcessJobList for snapshots, or, every fifth
 * minute, ProcessCheckJobList for change checks. JobList holds indexes into ModuleManagerList, and
 * FillStatus builds xStatus.StatusList in that same order, so the two lists must stay aligned.
 * Remote XMLMaster pushes are deferred while a job list runs and replayed by CheckCachedXMLMaster.
 * Start must run first, since it creates the lists, locks and remoting channels.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ServiceProcess;

using Fenriro.Common;
using static Fenriro.Common.Definitions;
using Fenriro.Remoting;
using Fenriro.Common.Properties;
using Fenriro.Delta;

namespace Fenriro.Engine
{
    class Engine
    {
        /// <summary>
        /// Carries one request to the shadow copy service across a thread boundary. The caller
        /// fills Action and Parameters, starts RemotingThreadSRV with the object, waits at most
        /// five seconds, then reads Result. Result stays null when the call threw or the thread was
        /// aborted, and every caller in this class treats null as failure. Depending on the action,
        /// callers cast Result to ServiceResult, ServiceState, int or List&lt;string&gt;, so a new
        /// action needs a cast that matches what the service returns for it.
        /// </summary>
        private class RemotingSrvSession
        {
            public RemotingAction Action;
            public object[] Parameters;
            public object Result;

            public RemotingSrvSession(RemotingAction _Action, object[] _Parameters)
            {
                Action = _Action;
                Parameters = _Parameters;
                Result = null;
            }

            /// <summary>
            /// Placeholder with KillApp and an empty parameter array. RemotingThreadSRV creates one
            /// so that rss holds an object before the cast of the passed parameter replaces it.
            /// </summary>
            public RemotingSrvSession()
            {
                Action = RemotingAction.KillApp;
                Parameters = new object[0];
                Result = null;
            }
        }

        /// <summary>
        /// Bundles the three logging arguments into one value so SendErrorFromHandler can hand them
        /// to a ParameterizedThreadStart, which takes a single object. The struct is boxed on the
        /// way in and unboxed again in SendErrorFromHandlerThread.
        /// </summary>
        private struct ErrorParams
        {
            public int ErrorCode;
            public int ModuleNumber;
            public string ExtraInfo;

            public ErrorParams(int _ErrorCode, int _ModuleNumber, string _ExtraInfo)
            {
                ErrorCode = _ErrorCode;
                ModuleNumber = _ModuleNumber;
                ExtraInfo = _ExtraInfo;
            }
        }

        /// <summary>
        /// Timestamps used by the status push thread. LastWSTATUSError holds back pushes for ten
        /// seconds after a failed push. LastWSTATUSStart is set while a push runs and goes back to
        /// the default DateTime when it ends. LastWSTATUSSuccess records the end of the last push
        /// that returned normally.
        /// </summary>
        private DateTime LastWSTATUSError = new DateTime();
        private DateTime LastWSTATUSSuccess = new DateTime();
        private DateTime LastWSTATUSStart = new DateTime();
        /// <summary>
        /// Background thread running WSTATUSThreadMethod; WriteStatusNow starts a new one whenever
        /// this field is null or its thread is no longer alive.
        /// </summary>
        private Thread WSTATUSThread;
        /// <summary>
        /// Request flag that the push thread polls every 100 ms. Several requests set between two
        /// polls collapse into one push of the newest xStatus.
        /// </summary>
        private bool WSTATUSNow = false;

        /// <summary>
        /// Current configuration, as last cloned from a remote push. Rename handling and the master
        /// merge in ProcessJobList index xMaster.ModuleList with the same n they use for
        /// ModuleManagerList, so the code relies on both lists holding the same modules in the same
        /// order.
        /// </summary>
        internal XMLMaster xMaster;
        /// <summary>
        /// Status object pushed to the interface. FillStatus assigns a new object on every call
        /// instead of editing this one, and it adds one StatusList entry per ModuleManager in list
        /// order. That is why code elsewhere can write xStatus.StatusList[x] for job index x.
        /// </summary>
        internal XMLStatus xStatus;
        /// <summary>
        /// One manager per configured module. Indexes into this list are stored in JobList, passed
        /// as ModuleNumber to WriteToLog and used with xStatus.StatusList. CheckRemovals therefore
        /// shifts every later index when it removes a manager.
        /// </summary>
        internal List<ModuleManager> ModuleManagerList;
        /// <summary>
        /// Client proxy to the interface's remoting server on FreePorts.Port2. It carries status
        /// pushes and master pushes back to the interface.
        /// </summary>
        private RemotingObjectProvider prov;
        /// <summary>
        /// Client proxy to the shadow copy service, created again by ServiceThread on each
        /// reconnect. Until the first connection it is null, and the exception that raises in
        /// RemotingThreadSRV ends as a null Result.
        /// </summary>
        private RemotingObjectProviderSRV provSrv;
        /// <summary>
        /// RemotingErrorLock is held by ReplyToPushXMLMaster while it reconciles modules, and by
        /// each error-reporting thread, so errors raised during a push are logged after the push
        /// ends. WriteStatusLock keeps status pushes and incoming master pushes from running at the
        /// same time. WriteToLogLock serialises writes to ErrorLog.
        /// </summary>
        private object RemotingErrorLock;
        private object WriteStatusLock;
        private object WriteToLogLock;
        /// <summary>
        /// FreePorts holds the engine's own port pair, read once at startup. FreePortsSrv holds the
        /// service's pair and is read again by ServiceThread each time the service connection is
        /// down.
        /// </summary>
        private XMLRemotingPort FreePorts;
        private XMLRemotingPort FreePortsSrv;
        /// <summary>
        /// Set to true only by ServiceThread, after a PushObject ping returns 207. Shadow copies
        /// are requested only while it is true, and ProcessJobList reports 4104 or 4105 when it is
        /// false.
        /// </summary>
        private bool ServiceRunning;
        /// <summary>
        /// True when the service's port file could not be read although the service itself runs.
        /// ProcessJobList turns that case into error 4105, with a hint naming the service folder.
        /// </summary>
        private bool ServiceFolderPermissionProblem;
        /// <summary>
        /// Raised by the Ignore_Destination_Is_Missing remote action. While it is true,
        /// ProcessJobList skips its missing-destination checks and widens JobList to every module.
        /// It is cleared by the next ProcessJobList that reaches the data merge with jobs left.
        /// </summary>
        private bool IgnoreDestNotExisting;
        /// <summary>
        /// DoDriveMirrorCommand and AbortMirroring are set by remote actions. SmallTimer_Tick reads
        /// the first to start a mirror. The copy routines poll the second, partly through ref
        /// parameters, to stop one. The mirror block's finally resets both.
        /// </summary>
        private bool DoDriveMirrorCommand;
        /// <summary>
        /// Keeps the scheduled mirror from starting again on each 2-second tick that falls inside
        /// the scheduled minute. It is cleared on the first tick outside that minute.
        /// </summary>
        private bool MirrorScheduleAlreadyAttempted;
        /// <summary>
        /// Mirror progress from 0 to 100 and the current file text. The sync routines write them,
        /// some through ref parameters, and FillStatus copies them into each status.
        /// </summary>
        private int MirrorProgress;
        private string MirrorFile;
        /// <summary>
        /// Time of the first failed scheduled mirror attempt. While it is set, SmallTimer_Tick
        /// retries once a minute until rFrequencyRetry minutes have passed from it.
        /// DateTime.MinValue means no retry window is open.
        /// </summary>
        private DateTime FoundMirrorDisc;
        private bool AbortMirroring;
        /// <summary>
        /// PendingXMLMaster marks that a remote push was deferred. ModulesToRestart collects the
        /// names of modules that asked for RestartModule in deferred pushes, so that the restart is
        /// applied again when CheckCachedXMLMaster reloads the master file.
        /// </summary>
        private bool PendingXMLMaster;
        private List<string> ModulesToRestart;
        private Thread ServiceMonitorThread;

        /// <summary>
        /// Thread fields reused by every remote call. Each call stores a new thread here, starts
        /// it, joins it for up to five seconds and aborts it if it still runs, so only the latest
        /// thread is reachable through the field.
        /// </summary>
        private Thread RemotingThreadObjectSRV;
        private Thread RemotingThreadObject;
        /// <summary>
        /// Indexes into ModuleManagerList of the modules handled in the current pass. GetJobList
        /// and SmallTimer_Tick rebuild it, ProcessJobList trims it, and each pass clears it at the
        /// end. ReplyToPushXMLMaster treats a non-empty list as a pass in progress.
        /// </summary>
        internal List<int> JobList;
        /// <summary>
        /// Set by ReplyToPushXMLMaster for actions that change the destination, and by
        /// KillAllActivity. The per-job loops in both process methods stop when they see it and
        /// reset TookCheckYet on every module, so each module is checked again.
        /// </summary>
        private bool BreakJoblist;

        /// <summary>
        /// Destination drive as last resolved by XMLFileUtilities. It is passed by ref so those
        /// helpers can replace it. A null value or an empty DeviceID is treated as no known
        /// destination.
        /// </summary>
        private LogicalDrive DestDrive;
        /// <summary>
        /// Drive cache used by IsThisNetworkDrive. CheckAllNetworkDrivesThread replaces the whole
        /// list instead of editing it.
        /// </summary>
        private List<LogicalDrive> AllLogicalDrives;
        private object CheckNetworkDrivesThreadLock;
        /// <summary>
        /// Both are Windows Forms timers, so their Tick handlers run on the thread that pumps
        /// messages. One tick does not overlap another unless that thread pumps messages inside a
        /// handler.
        /// </summary>
        private System.Windows.Forms.Timer WormTimer;
        private System.Windows.Forms.Timer SmallTimer;
        /// <summary>
        /// GlobalStatus is the engine-wide state pushed in each status: Ready, the shadow copy
        /// stages or mirroring. GlobalError holds the last code from 1000 to 1999 passed to
        /// WriteToLog and returns to 0 on the next log call with any other code. LastGlobalError
        /// records when it was set.
        /// </summary>
        private GlobalStatus GlobalStatus;
        private int GlobalError;
        private DateTime LastGlobalError;
        /// <summary>
        /// Engine start time. GetJobList returns an empty list until five minutes after it.
        /// </summary>
        private DateTime StartTime;
        private DateTime LastCheckFullSize;
        private WhLogFile ErrorLog;
        /// <summary>
        /// Re-entry guard for SmallTimer_Tick, set at entry and cleared in its finally.
        /// </summary>
        private bool InsideSmallTimer;
        /// <summary>
        /// True while ReplyToPushXMLMaster applies a push. Each timer handler that sees it waits 2
        /// seconds once and then goes on.
        /// </summary>
        private bool InsideReplyToXMLMaster;

        #region WSTATUSThread

        /// <summary>
        /// Body of the status push thread. It loops for the life of the process, checks WSTATUSNow
        /// every 100 ms, and pushes the current xStatus through prov under WriteStatusLock, so a
        /// push cannot overlap RemotingObjectProvider_PushXMLMasterEventHandler. Exceptions from
        /// the push are logged and stop further pushes for ten seconds, but they never end the
        /// loop.
        /// </summary>
        private void WSTATUSThreadMethod()
        {
            while (true)
            {
                if (WSTATUSNow == true)
                {
                    // Cleared before the push, so a request that arrives during the push is
                    // pushed next, with the status it asked for.
                    WSTATUSNow = false;
                    try
                    {
                        // Worked case: a push fails at 12:00:00. A request seen at 12:00:07 finds
                        // only 7 s elapsed, not more than 10 s, so it is skipped and traced.
                        // WSTATUSNow was already cleared, so that request is not retried. A
                        // request at 12:00:11 is pushed.
                        if (DateTime.Now.Subtract(LastWSTATUSError).CompareTo(TimeSpan.FromSeconds(10)) > 0) //don't poll if the err flag is set for the last 10 seconds
                        {
                            lock (WriteStatusLock)
                            {
                                LastWSTATUSStart = DateTime.Now;
                                // xStatus is read when the push starts, so the push sends whatever
                                // object FillStatus assigned most recently, which can be newer
                                // than the one current when the request was made.
                                prov.PushXMLStatus(xStatus);
                                LastWSTATUSSuccess = DateTime.Now;
                            }
                        }
                        else
                        {
                            TRACE("Skipping Poll due to recent exception");
                        }
                    }
                    catch (Exception err)
                    {
                        this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, -1, "*** STATUS THREAD FAILED ***", err);
                        LastWSTATUSError = DateTime.Now;
                    }
                    finally
                    {
                        // Reset in finally, so LastWSTATUSStart holds the default value whenever
                        // no push is running, whether the push succeeded, threw or was skipped.
                        LastWSTATUSStart = new DateTime();
                    }
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Asks for a status push. A live push thread only needs the flag. When no thread was
        /// started yet, or the old one has ended, the old thread object is aborted, with any
        /// exception traced. A new background thread then starts with the flag already set,
        /// followed by a 500 ms pause that gives the first push time to begin. Any failure in here
        /// is logged, never thrown.
        /// </summary>
        private void WriteStatusNow()
        {
            try
            {
                if (WSTATUSThread != null && WSTATUSThread.IsAlive == true)
                {
                    WSTATUSNow = true;
                    return;
                }

                if (WSTATUSThread != null)
                {
                    TRACE("POLL THREAD: = " + WSTATUSThread.ThreadState);

                    try
                    {
                        WSTATUSThread.Abort();
                    }
                    catch (Exception xer)
                    {
                        TRACE("EXCEPTION: " + xer.Message);
                    }
                }

                TRACE("Starting new poll thread now");
                WSTATUSThread = new Thread(new ThreadStart(WSTATUSThreadMethod));
                // The flag is set before Start, so the new thread's first loop pass pushes at
                // once.
                WSTATUSNow = true;
                WSTATUSThread.IsBackground = true;
                WSTATUSThread.Start();

                Thread.Sleep(500);
            }
            catch (Exception err)
            {
                this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, -1, "*** STATUS FAILED ***", err);
            }
        }

        /// <summary>
        /// Handler for StatusChangedEvent of every ModuleManager; ReplyToPushXMLMaster attaches it.
        /// The first manager whose name matches the event supplies the index n used for logging.
        /// When DoWriteStatus is set, the status is rebuilt and pushed. An event whose module name
        /// matches no manager is ignored and returns without the 400 ms pause.
        /// </summary>
        private void WhService_StatusChanged(object sender, OnStatusChangedEventArgs EventArgs)
        {
            int n;

            for (n = 0; n < this.ModuleManagerList.Count; n++)
            {
                if (ModuleManagerList[n].InternalModule.ModuleName == EventArgs.ModuleName)
                {
                    WriteToLog(EventArgs.Verbosity, EventArgs.MethodName, n, EventArgs.MessageNo, EventArgs.ExtraInfo, EventArgs.Ex);

                    if (EventArgs.DoWriteStatus == true)
                    {
                        // Message numbers 4201 to 4209 probe the destination again. A true result
                        // from GetAttachedDrive is the outcome this class treats as the
                        // destination being unavailable; ProcessJobList abandons its list on it.
                        // In that case the module's error is replaced by 4046 before the status
                        // goes out as an error.
                        if (EventArgs.MessageNo > 4200 && EventArgs.MessageNo < 4210)
                        {
                            if (XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, false) == true)
                            {
                                this.ModuleManagerList[n].ModuleErrorNo = 4046;
                            }

                            WriteStatus("Signal Status: " + ModuleManagerList[n].InternalModule.ModuleName + " (ERROR MESSAGE)");
                        }
                        else
                        {
                            // Classification by number: 2000 to 4999 and 6000 upward are sent as
                            // errors, while anything below 2000 and 5000 to 5999 send the module's
                            // current status. For example 4100 gives an error, while 5100 and 516
                            // give the status. Numbers 4201 to 4209 never reach this test.
                            if (EventArgs.MessageNo >= 2000 &&
                                (EventArgs.MessageNo < 5000 || EventArgs.MessageNo > 5999))
                            {
                                WriteStatus("Signal Status: " + ModuleManagerList[n].InternalModule.ModuleName + " (ERROR MESSAGE)");
                            }
                            else
                            {
                                WriteStatus("Signal Status: " + ModuleManagerList[n].InternalModule.ModuleName + " (" + ModuleManagerList[n].ModuleStatus + ")");
                            }
                        }
                    }

                    Thread.Sleep(400);
                    return;
                }
            }

            return;
        }

        #endregion

        #region TRACE

        /// <summary>
        /// Central log writer used by almost every method. It appends the exception message and
        /// stack trace, appends codes above 999 in parentheses, adds the method name and, for
        /// ModuleNumber above -1, the module name, then writes one line under WriteToLogLock. It
        /// also keeps GlobalError: codes 1000 to 1999 set it and push a status, and any other code
        /// clears it. Every exception is swallowed, so logging never stops the caller.
        /// </summary>
        private void WriteToLog(int Verbosity, string MethodName, int ModuleNumber, int ErrCode, string ExtraInfo, Exception Ex)
        {
            bool SetGlobalError = false;

            try
            {
                if (ExtraInfo == null)
                    ExtraInfo = "";

                if (Ex != null)
                {
                    ExtraInfo += ": " + Ex.Message;
                    ExtraInfo += " " + Ex.StackTrace;
                }

                if (ErrCode > 999)
                    ExtraInfo += " (" + ErrCode.ToString() + ") ";

                // Worked case: WriteToLog(..., 1110, ...) sets GlobalError to 1110 and stamps
                // LastGlobalError. A following call with code 57 or -1 sets GlobalError back to 0,
                // and FillStatus then keeps showing 1110 until a minute after the stamp.
                if (ErrCode > 999 && ErrCode < 2000)
                {
                    this.GlobalError = ErrCode;
                    SetGlobalError = true;
                    this.LastGlobalError = DateTime.Now;
                }
                else
                    this.GlobalError = 0;

                // ModuleNumber indexes ModuleManagerList at the time of the call, so a caller has
                // to log before it removes a module; CheckRemovals does so. A value of -1 writes
                // only the method name.
                if (ModuleNumber > -1)
                    MethodName += "^ " + this.ModuleManagerList[ModuleNumber].InternalModule.ModuleName + ": ";
                else
                    MethodName += "^ ";

                if (ExtraInfo != "")
                    ExtraInfo = " " + ExtraInfo;

                lock (WriteToLogLock)
                {
                    // Line layout: verbosity, "| ", short date, hh:mm:ss, "~ ", the method name
                    // with "^ ", the text StatusMessages gives for ErrCode, the extra info, then
                    // CRLF. TRACE and FTRACE write the same layout with verbosity 6 and "TRACE^ "
                    // in place of the method name.
                    ErrorLog.FileWrite(Verbosity + "| " + DateTime.Now.ToShortDateString() + " " + (DateTime.Now.Hour).ToString("00") +
                        ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + "~ " + MethodName + StatusMessages.TranslateError(ErrCode) +
                        ExtraInfo + "\r\n",
                        true);
                }

                // The status push comes after the lock is released. Code 57 is the end-of-job-list
                // message that both process methods log last; it waits 200 ms and then pushes a
                // status so the interface sees the finished list.
                if (SetGlobalError == true)
                {
                    WriteStatus("Signal Global Error");
                }
                else if (ErrCode == 57)
                {
                    Thread.Sleep(200);
                    WriteStatus("End of job list");
                }
            }
            catch { }

            return;
        }

        /// <summary>
        /// Writes only when xMaster.LogTraces is above 0. Methods that must log in any case either
        /// use FTRACE or, as IsPatchRequired does, set LogTraces to 1 around the call and restore
        /// it afterwards.
        /// </summary>
        private void TRACE(string LogText)
        {
            if (this.xMaster.LogTraces > 0)
            {
                lock (WriteToLogLock)
                {
                    ErrorLog.FileWrite("6| " + DateTime.Now.ToShortDateString() + " " + (DateTime.Now.Hour).ToString("00") +
                        ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + "~ TRACE^ " + LogText + "\r\n",
                        true);
                }
            }

            return;
        }

        /// <summary>
        /// writes to log without having to set a verbose mode
        /// </summary>
        /// <param name="LogText"></param>
        private void FTRACE(string LogText)
        {
            // Same line as TRACE without the LogTraces test. It is used where a trace has to
            // appear even at the lowest setting, such as drive detection and the final mirror
            // bookkeeping.
            lock (WriteToLogLock)
            {
                ErrorLog.FileWrite("6| " + DateTime.Now.ToShortDateString() + " " + (DateTime.Now.Hour).ToString("00") +
                    ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + "~ TRACE^ " + LogText + "\r\n",
                    true);
            }

            return;
        }

        #endregion

        /// <summary>
        /// Builds a complete status snapshot and assigns it to xStatus in one step at the end, so
        /// readers see either the previous object or the new one, never a half-filled one. Each
        /// module adds one entry, in ModuleManagerList order, with its pending action, counters,
        /// progress, errors and the minutes from GetNextTime, negative codes included.
        /// </summary>
        private void FillStatus()
        {
            XMLStatus LocalStatus = new XMLStatus();
            XMLStatusModule LocalModule;
            int n;
            TimeSpan diff;

            LocalStatus.ProcessID = this.xMaster.ProcessID;
            LocalStatus.GlobalStatus = this.GlobalStatus;

            // A global error that has just been cleared stays in the status for one minute after
            // it was raised, so the interface has a chance to show it. The new status carries 0
            // only once the minute has passed.
            if (this.xStatus.GlobalError != 0 && this.GlobalError == 0)
            {
                // The minute counts from when the error was raised, not from when it was cleared.
                // Raised at 10:00:00 and cleared at 10:00:50, a status built at 10:00:55 still
                // carries the error, and one built at 10:01:01 carries 0.
                diff = DateTime.Now.Subtract(this.LastGlobalError);
                if (diff.CompareTo(new TimeSpan(0, 1, 0)) > 0)
                    LocalStatus.GlobalError = this.GlobalError;
                else
                    LocalStatus.GlobalError = this.xStatus.GlobalError;
            }
            else
                LocalStatus.GlobalError = this.GlobalError;

            LocalStatus.MirrorProgress = this.MirrorProgress;
            LocalStatus.MirrorFile = this.MirrorFile;

            // StatusJoblist names the modules of the pass now running. It is empty between passes,
            // because both process methods clear JobList at the end.
            foreach (int x in this.JobList)
            {
                LocalStatus.StatusJoblist.Add(this.ModuleManagerList[x].InternalModule.ModuleName);
            }

            n = 0;
            foreach (ModuleManager module in this.ModuleManagerList)
            {
                LocalModule = new XMLStatusModule();
                LocalModule.Status = module.ModuleStatus;

                // Only one pending state is reported: a backup request wins over a restore
                // request, which wins over a postponed retry.
                if (module.DoBackupNow == true)
                    LocalModule.PendingStatus = PendingStatus.Backup_Pending;
                else
                {
                    if (module.DoRestoreNow == true)
                        LocalModule.PendingStatus = PendingStatus.Restore_Pending;
                    else
                    {
                        if (module.PostponedData.TryAgain == true)
                            LocalModule.PendingStatus = PendingStatus.Postponed;
                        else
                            LocalModule.PendingStatus = PendingStatus.None;
                    }
                }

                LocalModule.ModuleName = module.InternalModule.ModuleName;
                LocalModule.ChangeCount = module.ChangeCount;

                // CheckPending stays true until the module has taken its first change check. It is
                // always true for a module whose source is on a network drive, since such modules
                // are checked again on each pass.
                LocalModule.CheckPending = !module.TookCheckYet;

                if (module.IsSourceNetworkDrive == true)
                {
                    LocalModule.CheckPending = true;
                }

                LocalModule.PreviousSnapshotTime = module.PreviousSnapshotTime;
                // Array.CopyTo copies the module's progress values into the status array from
                // index 0. The status array must be at least as long, or CopyTo throws and
                // FillStatus ends without replacing xStatus.
                module.Progress.CopyTo(LocalModule.Progress, 0);

                // n counts along with this loop, so it is the module's index for GetNextTime.
                LocalModule.RemainingMinutes = this.GetNextTime(n);

                LocalModule.WritingFile = module.WritingFile;
                LocalModule.ErrNo = module.ModuleErrorNo;
                LocalModule.ErrorTime = module.LastModuleError;
                LocalModule.ErrorStringPrivate = module.LastExceptionDetails;
                LocalModule.ErrorStringPublic = module.LastExtraInfo;

                LocalModule.LastSnapshotWasSuccess = module.LastSnapshotWasSuccess;
                LocalModule.LastSnapshotInList = module.LastSnapshotInList;

                LocalStatus.StatusList.Add(LocalModule);
                n++;
            }

            xStatus = LocalStatus;
            return;
        }

        /// <summary>
        /// Rebuilds the status and requests a push. The push itself happens later on the status
        /// thread, so WriteStatus returns before the interface receives anything, apart from the
        /// 500 ms wait when WriteStatusNow has to start the thread.
        /// </summary>
        private void WriteStatus(string Sender)
        {
            FillStatus();
            WriteStatusNow();
            return;
        }

        /// <summary>
        /// Adds a rule for the account named "Users" that denies read-and-execute on this
        /// directory. InheritanceFlags.None and PropagationFlags.None keep the rule on the
        /// directory itself, so files and subfolders are not covered by it. In the canonical order
        /// Windows applies, deny entries are evaluated before allow entries.
        /// </summary>
        private void SetPermissions(string ProcessDir)
        {
            DirectoryInfo di = new DirectoryInfo(ProcessDir);
            DirectorySecurity ds = di.GetAccessControl();
            SecurityIdentifier usersSid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            FileSystemAccessRule rule = new FileSystemAccessRule("Users", FileSystemRights.ReadAndExecute, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Deny);
            ds.AddAccessRule(rule);
            di.SetAccessControl(ds);
        }

        #region GetNextTime

        /// <summary>
        /// Calculates the minutes until the next scheduled backup. This is the last backup date
        /// plus the module frequency. If this has already passed, the date/time of the last
        /// check is used.
        /// </summary>
        /// <returns>Minutes until the next backup. If less than 0, execute shortly</returns>
        private int GetNextTime(int JobNumber)
        {

            // Result codes read by GetUrgency and shown as RemainingMinutes. -1: the module's
            // watcher is off, the twice-daily hours are equal, or the frequency is not handled.
            // -4: automatic runs are disallowed. -3: a postponed retry is pending. -2: On_Change.
            // Otherwise the minutes until the next run, rounded up. The checks run in that order,
            // so a disallowed module reports -4 even when it is postponed.
            Frequencies freq = ModuleManagerList[JobNumber].InternalModule.Frequency;
            DateTime h1 = ModuleManagerList[JobNumber].InternalModule.Hour1;
            DateTime h2 = ModuleManagerList[JobNumber].InternalModule.Hour2;
            DateTime starthour = DateTime.MinValue;
            DateTime endhour = DateTime.MinValue;

            if (ModuleManagerList[JobNumber].WormWatcherStatus() == false)
                return (-1);

            ScheduleSettings ss;

            if (GetScheduleSettings(ModuleManagerList[JobNumber].InternalModule.ModuleName, out ss) == true)
            {
                if (ss.AllowAuto == false)
                    return (-4);
            }

            DateTime now = DateTime.Now;

            // Inherit uses the master's default frequency and hours. The inherited frequency then
            // fills in starthour and endhour below as a module-level one does.
            if (freq == Frequencies.Inherit)
            {
                freq = xMaster.DefaultFrequency;
                h1 = xMaster.DefaultHour1;
                h2 = xMaster.DefaultHour2;
            }
            if (freq == Frequencies.Daily_Step_2)
            {
                starthour = h1;
            }
            else if (freq == Frequencies.Twice_Daily)
            {
                // DateTime.Compare compares the full values, date included, so which of Hour1 and
                // Hour2 becomes starthour also depends on the dates they carry. Only the hour and
                // minute of each are used afterwards.
                int starthourc = DateTime.Compare(h1, h2);

                if (starthourc == 0) //equal
                    return (-1);
                
                if (starthourc > 0)
                {
                    starthour = h2;
                    endhour = h1;
                    
                }
                else
                {
                    starthour = h1;
                    endhour = h2;
                   
                }
            }

            if (ModuleManagerList[JobNumber].PostponedData.TryAgain == true)
            {
                return (-3);
            }
            
            DateTime n;
            TimeSpan ts1 = TimeSpan.Zero;
            DateTime check;
            switch (freq)
            {
                // Minutes to the next half hour: 10:17 gives 13 and 10:45 gives 15, while exactly
                // 10:30 gives 30 rather than 0.
                case Frequencies.Every_30_Mins:
                    if (now.Minute < 30)
                        return 30 - now.Minute;
                    else
                        return 60 - now.Minute;

                // Minutes to the next full hour: 10:17 gives 43 and 10:00 gives 60.
                case Frequencies.Every_Hour:
                    return 60 - now.Minute;

                case Frequencies.Every_X_Mins:
                case Frequencies.Fuzzy_Every_X_Mins:

                    // The next run is the last automatic snapshot plus the interval. If that has
                    // passed, it is now, and a blacklisted period moves it to the end of the
                    // blacklist.
                    check = ModuleManagerList[JobNumber].PreviousAutoSnapshotTime.AddMinutes(ModuleManagerList[JobNumber].InternalModule.FrequencyHoursOrMinutes);

                    // Worked case with an interval of 45: a last automatic snapshot at 10:00 gives
                    // 10:45. At 10:20:30 the result is Ceiling(24.5) = 25. At 10:50 the target has
                    // passed and becomes now, which gives 0 unless a blacklist moves it.
                    if (now > check)
                        check = now;

                    TimeSpan ts2 = TimeSpan.Zero;
                    if (WhCopyUtilities.IsModuleBlacklisted(ModuleManagerList[JobNumber].InternalModule, check, ref ts2))
                    {
                        return ((int)Math.Ceiling(check.Add(ts2).Subtract(now).TotalMinutes));
                    }
                    else
                    {
                        ts2 = check.Subtract(now);
                        return ((int)Math.Ceiling(ts2.TotalMinutes));
                    }
                
                case Frequencies.Every_X_Hours:
                case Frequencies.Fuzzy_Every_X_Hours:

                    // The next run is rounded up to a full hour. Worked case with X = 2: a last
                    // automatic snapshot at 09:20 gives 11:20, rounded to 12:00, so at 10:05 the
                    // result is 115. Once that hour has passed, the next full hour after now is
                    // used: at 13:10 that is 14:00, giving 50. A blacklist shift is rounded up to
                    // a full hour again.
                    n = ModuleManagerList[JobNumber].PreviousAutoSnapshotTime.AddHours(ModuleManagerList[JobNumber].InternalModule.FrequencyHoursOrMinutes);
                    if (n.Minute != 0)
                        n = n.AddMinutes(60 - n.Minute);

                    if (now > n)
                    {
                        n = now;
                        if (now.Minute != 0)
                            n = now.AddMinutes(60 - now.Minute);
                    }

                    if (WhCopyUtilities.IsModuleBlacklisted(ModuleManagerList[JobNumber].InternalModule, n, ref ts1))
                    {
                        n = n.Add(ts1);
                        if (n.Minute != 0)
                            n = n.AddMinutes(60 - n.Minute);
                    }

                    ts1 = n.Subtract(now);
                    return ((int)Math.Ceiling(ts1.TotalMinutes));

                // Targets even hours. At 10:15 the even branch gives 105, which lands on 12:00; at
                // 11:15 the odd branch gives 45, also 12:00. GetJobList starts this frequency at
                // even hours on the hour, so the two agree.
                case Frequencies.Every_4_hours:
                    if (now.Hour % 2 == 0)
                        return 120 - now.Minute;
                    else
                        return 60 - now.Minute;

                // Targets odd hours. At 10:15 the result is 45, landing on 11:00; at 11:15 it is
                // 105, landing on 13:00. GetJobList starts this frequency only at odd hours on the
                // hour.
                case Frequencies.Every_2_hours:
                   
                    if (now.Hour % 2 != 0)
                        return 120 - now.Minute;
                    else
                        return 60 - now.Minute;

                // Worked case with starthour 08:30 and endhour 18:00. At 07:10 the first test
                // gives 60 - 10 + 30 = 80, landing on 08:30. At 12:20 the middle test gives 360 -
                // 20 = 340, landing on 18:00. At 19:40 the second test gives 300 + 480 - 40 + 30 =
                // 770, which is 08:30 the next day. The equal-hour tests cover minutes inside the
                // start and end hours; for example 08:45 gives 555.
                case Frequencies.Twice_Daily:

                    DateTime When1 = starthour;

                    if (now.Hour < When1.Hour)
                        return ((When1.Hour - now.Hour) * 60) - now.Minute + (When1.Minute);

                    if (now.Hour > endhour.Hour)
                        return ((24 - now.Hour) * 60) + (When1.Hour * 60) - now.Minute + (When1.Minute);

                    if (now.Hour > When1.Hour && now.Hour < endhour.Hour)
                        return ((endhour.Hour - now.Hour) * 60) - now.Minute + (endhour.Minute);

                    if (now.Hour == When1.Hour && now.Minute < When1.Minute)
                        return When1.Minute - now.Minute;

                    if (now.Hour == When1.Hour && now.Minute >= When1.Minute)
                        return ((endhour.Hour - now.Hour) * 60) - now.Minute + (endhour.Minute);

                    if (now.Hour == endhour.Hour && now.Minute < endhour.Minute)
                        return endhour.Minute - now.Minute;

                    if (now.Hour == endhour.Hour && now.Minute >= endhour.Minute)
                        return ((24 - now.Hour) * 60) + (When1.Hour * 60) - now.Minute + (When1.Minute);

                    break;

                // A single daily run at starthour. Worked case with 07:30: at 05:10 the result is
                // 120 - 10 + 30 = 140. At 07:45 it is 1020 + 420 - 45 + 30 = 1425, which is 07:30
                // the next day. Exactly 07:30 also counts as passed and gives 1440.
                case Frequencies.Daily_Step_2:

                    When1 = starthour;

                    if (now.Hour < When1.Hour)
                        return ((When1.Hour - now.Hour) * 60) - now.Minute + (When1.Minute);

                    if (now.Hour == When1.Hour && now.Minute < When1.Minute)
                        return When1.Minute - now.Minute;

                    if (now.Hour == When1.Hour && now.Minute >= When1.Minute)
                        return ((24 - now.Hour) * 60) + (When1.Hour * 60) - now.Minute + (When1.Minute);

                    if (now.Hour > When1.Hour)
                        return ((24 - now.Hour) * 60) + (When1.Hour * 60) - now.Minute + (When1.Minute);

                    break;          

                // On_Change has no clock time; -2 sends GetUrgency to its change-count test
                // instead.
                case Frequencies.On_Change:
                    return -2;

                default:
                    return -1;
            }

            return -1;
        }

        
        /// <summary>
        /// Returns true if the module should be backed up sooner rather than later.
        /// Used in conjunction with checking if there is any idle time.
        /// </summary>
        private bool GetUrgency(int JobNumber)
        {
            // Decides whether a check pass should look at this module now. A module is never
            // urgent within five minutes after its last snapshot finished. Negative codes from
            // GetNextTime decide directly. Otherwise, the nearer the next scheduled run, the
            // shorter the idle time required.
            DateTime n = DateTime.Now;

            // CompareTo returns -1 or 0 when now is at or before finished + 5 min, and both are
            // below 1. With a snapshot finished at 10:00, the method returns false at 10:04 and
            // goes on at 10:06.
            if (n.CompareTo(this.ModuleManagerList[JobNumber].Urgency_LastSnapshotFinished.AddMinutes(5)) < 1)
                return (false);

            int y = GetNextTime(JobNumber);

            // For On_Change, the change count is compared with the year field of this module's
            // Hour1. The module is not urgent only when the count is below that value and a check
            // has already been taken.
            if (y == -2)
            {
                if (this.ModuleManagerList[JobNumber].ChangeCount < this.ModuleManagerList[JobNumber].InternalModule.Hour1.Year && this.ModuleManagerList[JobNumber].TookCheckYet == true)
                    return false;
                else
                    return true;
            }

            if (y == -3)
                return true; //postponed

            if (y == -5)
                return true; //Security Policy Change

            // The remaining codes below 1, namely -1, -4 and 0, are not urgent.
            if (y < 1)
                return false;

            // Idle thresholds by distance to the next run: more than 30 minutes needs idle time
            // above 120000, 16 to 30 minutes needs above 60000, 6 to 15 minutes needs above 3000,
            // and 1 to 5 minutes is urgent at once. Worked case: a next run in 20 minutes with
            // idle time 70000 gives true, and with 50000 gives false.
            if (y > 30)
            {
                if (Fenriro.Common.IdleTime.GetIdleTime() > 120000)
                    return true;
            }
            else if (y > 15)
            {
                if (Fenriro.Common.IdleTime.GetIdleTime() > 60000)
                    return true;
            }
            else if (y > 5)
            {
                if (Fenriro.Common.IdleTime.GetIdleTime() > 3000)
                    return true;
            }
            else if (y > 0)
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Fills the job list with the modules due for a snapshot or a check
        /// </summary>
        /// <returns>True if the job list could not be built</returns>
        private bool GetJobList(bool Snapshot, DateTime _DateTime)
        {
            // Returns true only when an exception was caught; an empty list after a normal run
            // returns false. Callers then read the result from JobList.
            try
            {
                // JobList is cleared before anything else, so even the early return below leaves
                // an empty list rather than the one from the previous pass.
                JobList.Clear();

                // No jobs are listed during the first five minutes after Start. Started at
                // 09:00:00, a tick at 09:04:59 returns an empty list and one at 09:05:01 is
                // evaluated; CompareTo below 1 also covers the exact boundary.
                DateTime TimeToStart = StartTime.AddMinutes(5);

                if (_DateTime.CompareTo(TimeToStart) < 1)
                    return false;

                if (Snapshot == true)
                {
                    for (int x = 0; x < ModuleManagerList.Count; x++)
                    {
                        if (this.ModuleManagerList[x].WormWatcherStatus() == false)
                        {
                            this.WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, x, 5, null, null);
                            continue;
                        }

                        if (this.ModuleManagerList[x].ModuleStatus == Status.Security_Policy_Change)
                        {
                            this.WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, x, 54, null, null);
                            continue;
                        }

                        // This block only logs why a module may or may not be listed. It never
                        // changes the list, and any exception in it, such as from an empty
                        // IncludeList, is swallowed.
                        if (xMaster.LogTraces > 0)
                        {
                            try
                            {
                                if (ModuleManagerList[x].ChangeCount == 0 && !ModuleManagerList[x].FirstTime())
                                {
                                    if (this.ModuleManagerList[x].TookCheckYet == false)
                                        this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 1, null, null);
                                    else
                                        this.WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, x, 2, null, null);
                                }
                                else if (ModuleManagerList[x].ChangeCount > 0 && !ModuleManagerList[x].FirstTime())
                                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 3, "(" + ModuleManagerList[x].ChangeCount + " changes pending)", null);
                                else if (ModuleManagerList[x].ChangeCount == 0 && ModuleManagerList[x].FirstTime())
                                {
                                    if (this.DestDrive == null ||
                                        this.DestDrive.DeviceID == null ||
                                        this.DestDrive.DeviceID == "")
                                    {
                                        this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 4, null, null);
                                    }
                                    else
                                    {
                                        if (ModuleManagerList[x].InternalModule.IncludeList[0].LatestDestPath != "")
                                        {
                                            // The drive root, for example "E:\" or the mount
                                            // point "/mnt/backup". Any failure is absorbed by the
                                            // catch below.
                                            if (Directory.Exists(Hardware.GetDriveRoot(ModuleManagerList[x].InternalModule.IncludeList[0].LatestDestPath)))
                                            {
                                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 6, null, null);
                                            }
                                            else
                                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 7, null, null);
                                        }
                                    }
                                }
                                else if (this.DestDrive == null ||
                                        this.DestDrive.DeviceID == null ||
                                        this.DestDrive.DeviceID == "")
                                {
                                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 8, null, null);
                                }
                                else
                                {
                                    if (ModuleManagerList[x].InternalModule.IncludeList[0].LatestDestPath != "")
                                    {
                                        if (Directory.Exists(Hardware.GetDriveRoot(ModuleManagerList[x].InternalModule.IncludeList[0].LatestDestPath)))
                                        {
                                            this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 9, null, null);
                                        }
                                        else
                                            this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 10, null, null);
                                    }
                                }
                            }
                            catch { }
                        }

                        // Inherit resolves to the master's default frequency and hours here in the
                        // same way GetNextTime resolves it, so both agree on the schedule.
                        Frequencies frequency = ModuleManagerList[x].InternalModule.Frequency;
                        DateTime Hour1 = ModuleManagerList[x].InternalModule.Hour1;
                        DateTime Hour2 = ModuleManagerList[x].InternalModule.Hour2;

                        if (ModuleManagerList[x].InternalModule.Frequency == Frequencies.Inherit)
                        {
                            frequency = xMaster.DefaultFrequency;
                            Hour1 = xMaster.DefaultHour1;
                            Hour2 = xMaster.DefaultHour2;
                        }

                        switch (frequency)
                        {
                            case Frequencies.Never:
                                continue;

                            case Frequencies.Every_30_Mins:
                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 11, null, null);
                                JobList.Add(x);
                                break;

                            // Ticks come once a minute, so requiring minute 0 starts an hourly
                            // module once per hour.
                            case Frequencies.Every_Hour:
                                if (_DateTime.Minute != 0)
                                    continue;

                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 12, null, null);
                                JobList.Add(x);
                                break;

                            // Only the tick whose hour and minute both equal Hour1's adds the
                            // module.
                            case Frequencies.Daily_Step_2:
                                if (Hour1.Hour != _DateTime.Hour || Hour1.Minute != _DateTime.Minute)
                                    continue;

                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 16, null, null);
                                JobList.Add(x);
                                break;

                            // Elapsed time is measured from DateTime.Now, not from _DateTime, and
                            // compared with the interval in minutes. Worked case with 15: last
                            // automatic snapshot at 10:00:00; a tick at 10:15:02 finds 15:02
                            // elapsed and adds the module, while one at 10:14:59 does not.
                            case Frequencies.Every_X_Mins:
                            case Frequencies.Fuzzy_Every_X_Mins:
                                TimeSpan x1 = DateTime.Now.Subtract(ModuleManagerList[x].PreviousAutoSnapshotTime);
                                TimeSpan x2 = TimeSpan.FromMinutes(ModuleManagerList[x].InternalModule.FrequencyHoursOrMinutes);

                                if (x1.CompareTo(x2) >= 0)
                                {
                                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 20, null, null);
                                    JobList.Add(x);
                                }

                                break;

                            // Tested only at minute 0. Worked case with X = 3: last automatic
                            // snapshot at 09:00:40. At 12:00:10 only 2:59:30 has passed, so the
                            // module waits until 13:00.
                            case Frequencies.Every_X_Hours:
                            case Frequencies.Fuzzy_Every_X_Hours:
                                if (_DateTime.Minute == 0)
                                {
                                    x1 = DateTime.Now.Subtract(ModuleManagerList[x].PreviousAutoSnapshotTime);
                                    x2 = TimeSpan.FromHours(ModuleManagerList[x].InternalModule.FrequencyHoursOrMinutes);
                                    //if now > (BackupHour + (X * H)) then go for it!
                                    if (x1.CompareTo(x2) >= 0)
                                    {
                                        this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 20, null, null);
                                        JobList.Add(x);
                                    }
                                }

                                break;

                            // Every_2_hours starts at odd hours and Every_4_hours at even hours,
                            // both only at minute 0, which is how GetNextTime counts them.
                            case Frequencies.Every_2_hours:

                                if (_DateTime.Minute != 0 || _DateTime.Hour % 2 == 0)
                                    continue;

                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 13, null, null);
                                JobList.Add(x);
                                break;

                            case Frequencies.Every_4_hours:

                                if (_DateTime.Minute != 0 || _DateTime.Hour % 2 != 0)
                                    continue;

                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 14, null, null);
                                JobList.Add(x);
                                break;

                            case Frequencies.Twice_Daily:

                                if ((Hour1.Hour == _DateTime.Hour && 
                                    Hour1.Minute == _DateTime.Minute) ||
                                    (Hour2.Hour == _DateTime.Hour && Hour2.Minute == _DateTime.Minute))
                                {
                                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 15, null, null);
                                    JobList.Add(x);
                                }
                                    break;

                            // Starts once the change count exceeds FuzzyCount. With FuzzyCount 10,
                            // ten changes are not enough and eleven are.
                            case Frequencies.On_Change:

                                if (this.ModuleManagerList[x].ChangeCount <= this.ModuleManagerList[x].InternalModule.Details.FuzzyCount)
                                    continue;

                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 17, null, null);
                                JobList.Add(x);

                                break;

                            default:
                                continue;
                        }
                    }

                    // Postponed modules are revisited only when at least one module is already
                    // due. A postponed module whose retry period has passed is added. One that is
                    // due but still inside its period is removed, so retries stay spaced even when
                    // the schedule fires.
                    if (JobList.Count > 0)
                    {
                        // special case: check for postponed job in the joblist; let's remove it (the job, not the postponed one...)
                        
                        for (int x = 0; x < ModuleManagerList.Count; x++)
                        {
                            if (this.ModuleManagerList[x].PostponedData.TryAgain == true)
                            {
                                TRACE("Found module: " + ModuleManagerList[x].InternalModule.ModuleName + " as postponed");

                                // The retry period is five minutes, or the module's own interval
                                // when it runs every X minutes with X below 5. Worked case with X
                                // = 3: last attempt at 10:00:00; a tick at 10:02:30 removes the
                                // module and one at 10:03:10 adds it. The module's own Frequency
                                // is tested here, so Inherit is not resolved.
                                TimeSpan period = TimeSpan.FromMinutes(5);

                                if (ModuleManagerList[x].InternalModule.Frequency == Frequencies.Every_X_Mins ||
                                    ModuleManagerList[x].InternalModule.Frequency == Frequencies.Fuzzy_Every_X_Mins)
                                {
                                    if (ModuleManagerList[x].InternalModule.FrequencyHoursOrMinutes < 5)
                                        period = TimeSpan.FromMinutes(ModuleManagerList[x].InternalModule.FrequencyHoursOrMinutes);
                                }

                                TimeSpan elapsed = _DateTime.Subtract(ModuleManagerList[x].PostponedData.LastAttempt);

                                TRACE("Elapsed time = " + elapsed.ToString());

                                if (elapsed.CompareTo(period) >= 0)
                                {
                                    if (!JobList.Contains(x))
                                    {
                                        TRACE("Adding postponed module " + x.ToString() + " to joblist");
                                        JobList.Add(x);
                                    }
                                }
                                else
                                {
                                    if (JobList.Contains(x))
                                        JobList.Remove(x);
                                }
                            }
                        }

                        // no snapshots during blacklisted periods
                        List<int> nbl = new List<int>();

                        // Blacklisted modules are gathered first and removed afterwards, because
                        // removing from JobList while enumerating it would throw
                        // InvalidOperationException. Their postponement is cancelled as they are
                        // dropped.
                        foreach (int j in this.JobList)
                        {
                            TimeSpan x = TimeSpan.Zero;

                            if (WhCopyUtilities.IsModuleBlacklisted(ModuleManagerList[j].InternalModule, _DateTime, ref x))
                            {
                                TRACE("Removing Blacklisted Module: " + ModuleManagerList[j].InternalModule.ModuleName);
                                ModuleManagerList[j].PostponeCancel();
                                nbl.Add(j);
                            }
                        }

                        foreach (int j in nbl)
                        {
                            JobList.Remove(j);
                        }
                    }

                }// end if snapshot
                else
                {
                    // Check mode lists every active module that has not yet taken its first change
                    // check. Modules whose watcher is off, whose status is Security_Policy_Change
                    // or whose source is on a network drive are skipped with a log line.
                    for (int x = 0; x < ModuleManagerList.Count; x++)
                    {
                        if (this.ModuleManagerList[x].WormWatcherStatus() == false)
                        {
                            this.WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, x, 19, null, null);
                            continue;
                        }

                        if (this.ModuleManagerList[x].ModuleStatus == Status.Security_Policy_Change)
                        {
                            this.WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, x, 54, null, null);
                            continue;
                        }

                        if (this.ModuleManagerList[x].IsSourceNetworkDrive == true)
                        {
                            this.WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, x, 59, null, null);
                            continue;
                        }

                        if (ModuleManagerList[x].TookCheckYet == false)
                        {
                            WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 53, null, null);
                            JobList.Add(x);
                            continue;
                        }
                        else
                        {
                            WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, x, 22, null, null);
                            continue;
                        }
                    }
                }

                return false;
            }
            catch (Exception err)
            {
                WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1008, null, err);
                return true;
            }
        }

        /// <summary>
        /// Assumes the destination drive is attached
        /// </summary>
        private void ProcessCheckJobList()
        {
            // Runs the change check for the modules in JobList. It stops without checking when the
            // destination is unavailable or cannot be written. Otherwise it loads saved file
            // counts, checks each urgent module and saves the counts again. Whatever happens, its
            // finally clears JobList and replays any deferred master push.
            BreakJoblist = false;
            bool FAT = false;

            TRACE("Process Check Joblist");

            try
            {                              
                List<int> checkJobList = new List<int>(); // COPY the joblist, cause joblist would change...

                foreach (int x in this.JobList)
                {
                    checkJobList.Add(x);
                }

                // A true result means the destination is unavailable here. Pending flags are
                // cleared for the listed modules so they are not left waiting, and the finally
                // block still runs.
                if (XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, true) == true)
                {
                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 1107, null, null);

                    foreach (int x in checkJobList)
                    {
                        xStatus.StatusList[x].PendingStatus = PendingStatus.None;

                        this.ModuleManagerList[x].DoBackupNow = false;
                        this.ModuleManagerList[x].DoRestoreNow = false;
                    }

                    return;
                }

                // An empty FileSystem string means the drive details are missing. Every later FAT
                // test calls StartsWith on it, so leaving here also keeps those calls on a
                // non-null value.
                if (DestDrive == null || DestDrive.FileSystem == null || DestDrive.FileSystem == "")
                {
                    this.WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name + "2", -1, 1107, null, null);
                    return;
                }

                ScheduleSettings ss;

                // A write probe on the first module's destination folder. It also sets FAT, which
                // later decides IsBackupDeviceFAT for drives that are neither FAT nor NAS. A
                // failed probe or any exception ends the check silently, with the finally still
                // running.
                try
                {
                    string tLatestDestPath = ModuleManagerList[0].InternalModule.IncludeList[0].LatestDestPath;

                    if (tLatestDestPath == "")
                        tLatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                            ModuleManagerList[0].InternalModule.ModuleName,
                            ModuleManagerList[0].InternalModule.IncludeList[0],
                            ref this.DestDrive,
                            ModuleManagerList[0].InternalModule.SpecialFolder);

                    tLatestDestPath = WhCopyUtilities.PathGetDirectoryName(tLatestDestPath);

                    Exception globalWriteAccessRetEx = new Exception();

                    if (WhCopyUtilities.CanWriteToPath(tLatestDestPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out FAT, out globalWriteAccessRetEx, false) == false)
                    {
                        return;
                    }
                }
                catch
                {
                    return;
                }

                // Load file counts
                XMLFileCountsCollection xml_fcoll = new XMLFileCountsCollection();
                // Each listed module gets a fresh counts record named after it, then the saved
                // record with the same name replaces it. The saved object itself is assigned, so
                // counts the module updates during the check land directly in xml_fcoll, which is
                // written back below.
                try
                {
                    if (XMLFileCountsFile.GetDocument(out xml_fcoll) == ReturnResult.Error)
                        xml_fcoll = new XMLFileCountsCollection();

                    foreach (int j in checkJobList)
                    {
                        ModuleManagerList[j].ModuleFileCounts = new XMLFileCounts();
                        ModuleManagerList[j].ModuleFileCounts.ModuleName = ModuleManagerList[j].InternalModule.ModuleName;

                        foreach (XMLFileCounts xml_fc in xml_fcoll.Collection)
                        {
                            if (xml_fc.ModuleName == ModuleManagerList[j].InternalModule.ModuleName)
                            {
                                ModuleManagerList[j].ModuleFileCounts = xml_fc;
                                break;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    TRACE("Exception in saving FileCounts: " + exc.Message + ", " + exc.StackTrace);
                }

                foreach (int n in checkJobList)
                {
                    // BreakJoblist can be set by a master push or by shutdown while this loop
                    // runs. Every module's TookCheckYet is reset so that all of them are checked
                    // again next time.
                    if (this.BreakJoblist == true)
                    {
                         foreach (ModuleManager mm in this.ModuleManagerList)
                        {
                            mm.TookCheckYet = false;
                         }
                        break;
                    }

                            // A module is skipped when its schedule settings deny either automatic
                            // or manual runs. A module with no settings entry is checked as if
                            // allowed.
                            if (GetScheduleSettings(ModuleManagerList[n].InternalModule.ModuleName, out ss) == true)
                            {
                                if (!ss.AllowAuto || !ss.AllowManual)
                                {
                                    TRACE("Module: " + ModuleManagerList[n].InternalModule.ModuleName + 
                                        " cannot be checked for changes because permission is denied.");
                                    continue;
                                }
                                else
                                {
                                    TRACE("Module: " + ModuleManagerList[n].InternalModule.ModuleName + ": Permissions OK");
                                }
                            }
                            else
                            {
                                TRACE("Module: " + ModuleManagerList[n].InternalModule.ModuleName + ": Cannot get permissions");
                            }

                                bool urgent;

                                // GetUrgency decides per module whether the check runs now. A
                                // module that is not urgent is only logged and waits for a later
                                // pass.
                                urgent = GetUrgency(n);

                                if (urgent == false)
                                {
                                    WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, n, 23, null, null);
                                }
                                else
                                {
                                    // FAT file systems and NAS devices are always treated as FAT;
                                    // otherwise the result of the write probe above decides.
                                    if (DestDrive.FileSystem.StartsWith("FAT") || this.xMaster.DeviceIsNAS == true)
                                    {
                                        ModuleManagerList[n].IsBackupDeviceFAT = true;
                                    }
                                    else
                                    {
                                        ModuleManagerList[n].IsBackupDeviceFAT = FAT;
                                    }
                                    TRACE("Setting Backup Device is FAT = " + ModuleManagerList[n].IsBackupDeviceFAT.ToString());

                                    // Destination paths are resolved only where they are still
                                    // empty. They are set on the live include objects, so they
                                    // persist for later passes.
                                    foreach (XMLInclude xi in this.ModuleManagerList[n].InternalModule.IncludeList)
                                    {
                                        if (xi.LatestDestPath == "")
                                        {
                                            TRACE("Latest Dest Path is empty");

                                            xi.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                                this.ModuleManagerList[n].InternalModule.ModuleName,
                                                xi,
                                                ref this.DestDrive,
                                                this.ModuleManagerList[n].InternalModule.SpecialFolder);
                                        }
                                        else
                                        {
                                            TRACE("Latest Dest Path = " + xi.LatestDestPath);
                                        }
                                    }

                                    ModuleManagerList[n].UNCBackupPath = xMaster.UNCBackupPath;

                                    // A module that has never completed a snapshot has nothing to
                                    // compare with, so its change trees are cleared instead of
                                    // running CheckForChanges.
                                    if (ModuleManagerList[n].FirstTime() == false)
                                    {
                                        TRACE("Not first time");
                                        ModuleManagerList[n].CheckForChanges();
                                    }
                                    else
                                    {
                                        TRACE("First time backup");
                                        if (ModuleManagerList[n].TreeViewChanges != null)
                                            ModuleManagerList[n].TreeViewChanges.Clear();

                                        if (ModuleManagerList[n].TreeViewOperations != null)
                                            ModuleManagerList[n].TreeViewOperations.Clear();

                                        WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, n, 24, null, null);
                                    }
                                }
                            
                    } // for each job

                    try
                    {
                        // JobList still holds the pass here, since it is cleared only in the
                        // finally block, so this save runs whenever the pass had jobs.
                        if (JobList.Count > 0)
                        {
                            bool foundFC;

                            foreach (int j in checkJobList)
                            {
                                foundFC = false;

                                foreach (XMLFileCounts xml_fc in xml_fcoll.Collection)
                                {
                                    if (ModuleManagerList[j].InternalModule.ModuleName == xml_fc.ModuleName)
                                    {
                                        foundFC = true;
                                        xml_fc.WordCount = ModuleManagerList[j].ModuleFileCounts.WordCount;
                                        xml_fc.ExcelCount = ModuleManagerList[j].ModuleFileCounts.ExcelCount;
                                        xml_fc.PowerPointCount = ModuleManagerList[j].ModuleFileCounts.PowerPointCount;
                                        xml_fc.MusicCount = ModuleManagerList[j].ModuleFileCounts.MusicCount;
                                        xml_fc.PictureCount = ModuleManagerList[j].ModuleFileCounts.PictureCount;
                                        xml_fc.AllFilesCount = ModuleManagerList[j].FileCount;
                                        break;
                                    }
                                }
                                if (foundFC == false)
                                {
                                    xml_fcoll.Collection.Add(ModuleManagerList[j].ModuleFileCounts);
                                }
                            }

                            // Counts whose module name no longer exists in ModuleManagerList are
                            // gathered by index before any removal, so removing entries does not
                            // disturb the scan over the collection.
                            List<int> lto = new List<int>();

                            // remove counts for modules which do not exist in master anymore...
                            for (int i = 0; i < xml_fcoll.Collection.Count; i++)
                            {
                                bool found = false;

                                foreach (ModuleManager mmg in this.ModuleManagerList)
                                {
                                    if (mmg.InternalModule.ModuleName == xml_fcoll.Collection[i].ModuleName)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (found == false)
                                    lto.Add(i);
                            }

                            foreach (int lt in lto)
                            {
                                xml_fcoll.Collection.RemoveAt(lt);
                                break;
                            }

						    XMLFileCountsFile.SetDocument(xml_fcoll);
                        }
                    }
                    catch (Exception exc)
                    {
                        TRACE("Exception in saving FileCounts: " + exc.Message + ", " + exc.StackTrace);
                    }


            } // end try
            catch (Exception err)
            {
                WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1006, null, err);
            }
            finally
            {
                //NOTE: we discard modules with changes when we load a new joblist
                //      this is because changes must ALL happen together; no changes
                //      happen between pushes of the joblist...
                JobList.Clear();

                // The replay has to follow JobList.Clear, because ReplyToPushXMLMaster defers a
                // restart again whenever JobList is not empty.
                CheckCachedXMLMaster();

                // Code 57 makes WriteToLog push an end-of-job-list status after 200 ms.
                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 57, null, null);
            }

            return;
        }

        #region "MoveVSSLog"
        /// <summary>
        /// Moves the shadow copy error log from the root of drive C: into the master folder. A copy
        /// already in the master folder is first renamed into the archive folder with a
        /// "-YYYY-MM-DD hh-mm-ss.dat" suffix, but only when the archive folder exists. If the move
        /// throws, the file is copied instead. Any other failure is only traced.
        /// </summary>
        private void MoveVSSLog()
        {
            try
            {
                string SourceFile = @"C:\" + FileNames.Default.VSS_ERRORLOG;
                string DestFile = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) + FileNames.Default.VSS_ERRORLOG;

                if (File.Exists(SourceFile))
                {
                    if (File.Exists(DestFile) && Directory.Exists(WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) + FileNames.Default.ARCHIVE_DIR))
                    {
                        File.Move(DestFile, WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) + FileNames.Default.ARCHIVE_DIR + "\\" + FileNames.Default.VSS_ERRORLOG + "-" +
                                                                                                                  System.DateTime.Now.Year.ToString("0000") + "-" +
                                                                                                                  System.DateTime.Now.Month.ToString("00") + "-" +
                                                                                                                  System.DateTime.Now.Day.ToString("00") + " " +
                                                                                                                  System.DateTime.Now.Hour.ToString("00") + "-" +
                                                                                                                  System.DateTime.Now.Minute.ToString("00") + "-" +
                                                                                                                  System.DateTime.Now.Second.ToString("00") + ".dat");
                    }

                    try
                    {
                        WhCopyUtilities.FileSafeMove(SourceFile, DestFile);
                    }
                    catch
                    {
                        WhCopyUtilities.FileSafeCopy(SourceFile, DestFile, "");
                    }
                }
            }
            catch (Exception Exc)
            {
                TRACE("EXCEPTION: " + Exc.Message + ", " + Exc.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Assumes the destination drive is attached      
        /// </summary>
        private void ProcessJobList(DateTime SnapshotTime)
        {
            // WormTimer_Tick passes its tick time. SmallTimer_Tick and the idle path in
            // WormTimer_Tick pass DateTime.MinValue and so get the current time.
            if (SnapshotTime == DateTime.MinValue)
                SnapshotTime = DateTime.Now; //no data: practically "now"

            // FAT receives the result of the write probes below and decides IsBackupDeviceFAT for
            // drives that are neither FAT nor NAS.
            bool FAT = false;

            BreakJoblist = false;

            bool blError = false;

            // START SHADOW COPY //
            OperatingSystem os = System.Environment.OSVersion;
            bool is64Bit = false;

            // IntPtr.Size is 8 in a 64-bit process, so this tests the process, not the operating
            // system.
            if (IntPtr.Size == 8)
                is64Bit = true;

            bool NoShadowCopyPossibleOnOS = false;

            // Shadow copy is ruled out when the OS major version is below 5, for version 5.0, and
            // for 5.1 in a 64-bit process. Version 5.2 and later, and every version from 6 up,
            // allow it.
            if (os.Version.Major < 6)
            {
                if (os.Version.Major == 5)
                {
                    if (os.Version.Minor < 1)
                    {
                        NoShadowCopyPossibleOnOS = true;
                    }
                    else if (os.Version.Minor == 1)
                    {
                        if (is64Bit)
                            NoShadowCopyPossibleOnOS = true;
                    }
                    else if (os.Version.Minor > 1)
                    {
                    }
                }
                else
                {
                    NoShadowCopyPossibleOnOS = true;
                }
            }

            List<int> vssmodules = new List<int>();
            int shadowCopyResult = -1;
            // END SHADOW COPY //

            try
            {
                List<int> modulesWithoutScheduleSettings = new List<int>();
                bool forceVC = false;

                // Permission filter. && binds tighter than ||, so the test reads (!AllowAuto &&
                // !DoBackupNow) || !AllowManual. A requested backup passes when automatic runs are
                // off, but nothing passes when manual runs are off. Modules without a settings
                // entry are kept.
                foreach (int m in this.JobList)
                {
                    ScheduleSettings ss;

                    if (GetScheduleSettings(ModuleManagerList[m].InternalModule.ModuleName, out ss) == true)
                    {
                        if (!ss.AllowAuto && !this.ModuleManagerList[m].DoBackupNow || !ss.AllowManual)
                        {
                            TRACE("Module: " + ModuleManagerList[m].InternalModule.ModuleName + " cannot be backed up because permission is denied.");
                            modulesWithoutScheduleSettings.Add(m);
                            continue;
                        }
                        else
                        {
                            TRACE("Module: " + ModuleManagerList[m].InternalModule.ModuleName + ": Permissions OK");
                        }
                    }
                    else
                    {
                        TRACE("Cannot Get Schedule Settings for " + ModuleManagerList[m].InternalModule.ModuleName);
                    }
                }

                // Denied modules were collected first, since JobList cannot change while the
                // foreach above enumerates it.
                foreach (int m in modulesWithoutScheduleSettings)
                {
                    this.JobList.Remove(m);
                    xStatus.StatusList[m].PendingStatus = PendingStatus.None;
                    this.ModuleManagerList[m].DoBackupNow = false;
                    this.ModuleManagerList[m].DoRestoreNow = false;
                }

                modulesWithoutScheduleSettings.Clear();

                // Destination unavailable: the pass is abandoned with code 1007 and the pending
                // flags are cleared. The finally block still clears JobList and replays any
                // deferred push.
                if (XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, true) == true)
                {
                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 1007, null, null);

                    foreach (int x in this.JobList)
                    {
                        xStatus.StatusList[x].PendingStatus = PendingStatus.None;

                        this.ModuleManagerList[x].DoBackupNow = false;
                        this.ModuleManagerList[x].DoRestoreNow = false;
                    }
                    return;
                }

                // Check if the device is writable -------

                if (JobList.Count > 0)
                {
                    try
                    {
                        bool MissingDest = false;

                        bool AllNew = false;

                        // Destination checks. A module with no snapshot yet, whose destination
                        // folder exists but has no snapshot entry, sets AllNew (1122). A module
                        // with earlier snapshots whose destination folder is gone sets MissingDest
                        // (1119). Either aborts the whole pass, and the scan stops at the first
                        // hit, so list order decides which one is reported.
                        if (IgnoreDestNotExisting == false)
                        {
                            foreach (int mm in this.JobList)
                            {
                                string tLatestDestPath = ModuleManagerList[mm].InternalModule.IncludeList[0].LatestDestPath;

                                if (tLatestDestPath == "")
                                    tLatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                        ModuleManagerList[mm].InternalModule.ModuleName,
                                        ModuleManagerList[mm].InternalModule.IncludeList[0],
                                        ref this.DestDrive,
                                        ModuleManagerList[mm].InternalModule.SpecialFolder);

                                tLatestDestPath = WhCopyUtilities.PathGetDirectoryName(tLatestDestPath);

                                if (ModuleManagerList[mm].FirstTime() == true && Directory.Exists(tLatestDestPath))
                                {
                                    if (ModuleManagerList[mm].FoundOneSnapshotEntry == true)
                                        continue;

                                    AllNew = true;
                                    break;
                                }
                                else if (ModuleManagerList[mm].FirstTime() == false && !Directory.Exists(tLatestDestPath))
                                {
                                    MissingDest = true;
                                    break;
                                }
                            }

                            if (AllNew == true)
                            {
                                WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1122, null, null);

                                foreach (int x in this.JobList)
                                {
                                    xStatus.StatusList[x].PendingStatus = PendingStatus.None;

                                    this.ModuleManagerList[x].DoBackupNow = false;
                                    this.ModuleManagerList[x].DoRestoreNow = false;
                                }
                                return;
                            }

                            if (MissingDest == true)
                            {
                                WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1119, null, null);

                                foreach (int x in this.JobList)
                                {
                                    xStatus.StatusList[x].PendingStatus = PendingStatus.None;

                                    this.ModuleManagerList[x].DoBackupNow = false;
                                    this.ModuleManagerList[x].DoRestoreNow = false;
                                }
                                return;
                            }
                        }
                        else
                        {
                            // With IgnoreDestNotExisting set, the checks are skipped and JobList
                            // is rebuilt with every module index from 0 to Count - 1, so every
                            // module is snapshotted in this pass.
                            JobList.Clear();

                            int tmp = 0;
                            foreach (ModuleManager mmm in ModuleManagerList)
                            {
                                JobList.Add(tmp);
                                tmp++;
                            }
                        }

                        // AllOld is set when any listed module has no snapshot yet. In that case
                        // the common data folder is created and probed; otherwise each module's
                        // own destination folder is probed.
                        bool AllOld = false;

                        foreach (int mm in this.JobList)
                        {
                            if (ModuleManagerList[mm].FirstTime() == true)
                            {
                                AllOld = true;
                                break;
                            }
                        }

                        if (AllOld == true)
                        {
                                string tLatestDestPath = ModuleManagerList[0].InternalModule.IncludeList[0].LatestDestPath;

                                if (tLatestDestPath == "")
                                    tLatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                        ModuleManagerList[0].InternalModule.ModuleName,
                                        ModuleManagerList[0].InternalModule.IncludeList[0],
                                        ref this.DestDrive,
                                        ModuleManagerList[0].InternalModule.SpecialFolder);
                
                            // DATA FILE THING
                            int count = 15;
                            string datafolder;

                            // Without a UNC backup path, the data folder is the first two segments
                            // of the first module's destination path: E:\Backups\PC_7\Docs gives
                            // E:\Backups. A path with fewer than two segments throws, and the
                            // catch below reports that as 1117. With a UNC path, the folder is
                            // that path plus the optional destination folder and ROOT_DEST.
                            if (this.xMaster.UNCBackupPath == "")
                            {
                                char[] sep = {'\\'};
                                string[] pa = tLatestDestPath.Split(sep);
                                datafolder = pa[0] + "\\" + pa[1];
                            }
                            else
                            {
                                datafolder = WhCopyUtilities.AddFinalSlashToPath(this.xMaster.UNCBackupPath) +
                                    (this.xMaster.DestinationFolder != "" ? this.xMaster.DestinationFolder + "\\" : "") + ProductBrandManager.ROOT_DEST + "\\";
                            }
                        
                            // Up to 16 attempts, 500 ms apart and about eight seconds in all, to
                            // create the folder and write a probe file. The first successful probe
                            // breaks out. An exception inside an attempt only counts as a failed
                            // attempt.
                            do
                            {
                                try
                                {
                                    if (Directory.Exists(datafolder) == false)
                                        Directory.CreateDirectory(datafolder);
            
                                    Exception globalWriteAccessRetEx = new Exception();

                                    if (WhCopyUtilities.CanWriteToPath(datafolder, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out FAT, out globalWriteAccessRetEx, false) == true)
                                        break;
                                }
                                catch { }

                                Thread.Sleep(500);
                            }
                            while (count-- > 0);

                            // A counter left below 1 is treated as failure: code 1115 is logged
                            // with the path, the pending flags are cleared and the pass ends.
                            if (count < 1)
                            {
                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name + "(2)", -1, 1115, tLatestDestPath, null );

                                foreach (int x in this.JobList)
                                {
                                    xStatus.StatusList[x].PendingStatus = PendingStatus.None;

                                    this.ModuleManagerList[x].DoBackupNow = false;
                                    this.ModuleManagerList[x].DoRestoreNow = false;
                                }
                                return;
                            }
                        }
                        else
                        {
                            // Each listed module's destination folder is probed in turn. The first
                            // failure logs 1116 with its path and ends the pass.
                            bool writeProblem = false;

                            foreach (int mm in this.JobList)
                            {
                                string tLatestDestPath = ModuleManagerList[mm].InternalModule.IncludeList[0].LatestDestPath;

                                if (tLatestDestPath == "")
                                    tLatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                        ModuleManagerList[mm].InternalModule.ModuleName,
                                        ModuleManagerList[mm].InternalModule.IncludeList[0],
                                        ref this.DestDrive,
                                        ModuleManagerList[mm].InternalModule.SpecialFolder);

                                tLatestDestPath = WhCopyUtilities.PathGetDirectoryName(tLatestDestPath);

                                Exception globalWriteAccessRetEx = new Exception();

                                if (WhCopyUtilities.CanWriteToPath(tLatestDestPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out FAT, out globalWriteAccessRetEx, false) == false)
                                {
                                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 1116, tLatestDestPath, null );
                                    writeProblem = true;
                                    break;
                                }
                            }

                            if (writeProblem == true)
                            {
                                foreach (int x in this.JobList)
                                {
                                    xStatus.StatusList[x].PendingStatus = PendingStatus.None;

                                    this.ModuleManagerList[x].DoBackupNow = false;
                                    this.ModuleManagerList[x].DoRestoreNow = false;
                                }
                                return;
                            }
                        }
                    }
                    catch
                    {
                        // Any exception in these checks, including one from the path helpers and
                        // probes, ends the pass with code 1117 after the pending flags are
                        // cleared.
                        this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 1117, null, null );

                        foreach (int x in this.JobList)
                        {
                            xStatus.StatusList[x].PendingStatus = PendingStatus.None;

                            this.ModuleManagerList[x].DoBackupNow = false;
                            this.ModuleManagerList[x].DoRestoreNow = false;
                        }
                        return;
                    }
                }

                // END CHECK ------------------

                List<int> postponedModules = new List<int>();
                List<int> noPush = new List<int>();

                // A module whose recorded snapshot is newer than SnapshotTime already has a
                // snapshot for this time. It gets status code 4045 and is removed through noPush
                // after the loop.
                foreach (int n in this.JobList)
                {
                    if (this.ModuleManagerList[n].PreviousSnapshotTime.CompareTo(SnapshotTime) > 0)
                    {
                        ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Unchanged, 4045, null);
                        noPush.Add(n);
                    }
                }

                foreach (int m in noPush)
                {
                    this.JobList.Remove(m);
                    xStatus.StatusList[m].PendingStatus = PendingStatus.None;
                    this.ModuleManagerList[m].DoBackupNow = false;
                    this.ModuleManagerList[m].DoRestoreNow = false;
                }

                noPush.Clear();

                foreach (int n in this.JobList)
                {

                    // A pending rename copies the module's new include and exclude paths into
                    // xMaster at the same index and clears their destination paths so they are
                    // recomputed. The master is then pushed to the interface on a thread given
                    // five seconds. The module stays in the list and goes on to the checks below.
                    if (this.ModuleManagerList[n].PendingRename != -1)
                    {
                        this.TRACE("Module Pending Rename: " + this.ModuleManagerList[n].InternalModule.ModuleName);

                        try
                        {  
                            for (int m = 0; m < xMaster.ModuleList[n].IncludeList.Count; m++)
                            {
                                xMaster.ModuleList[n].IncludeList[m].Path = ModuleManagerList[n].InternalModule.IncludeList[m].Path;
                                xMaster.ModuleList[n].IncludeList[m].LatestDestPath = "";
                            }

                            for (int m = 0; m < xMaster.ModuleList[n].ExcludeList.Count; m++)
                            {
                                xMaster.ModuleList[n].ExcludeList[m].Path = ModuleManagerList[n].InternalModule.ExcludeList[m].Path;
                            }
                        }
                        catch { }

                        RemotingThreadObject = new Thread(new ParameterizedThreadStart(RemotingThreadMaster));
                        RemotingThreadObject.Start(xMaster);
                        Thread.Sleep(100);

                        try
                        {
                            RemotingThreadObject.Join(5000);

                            if (RemotingThreadObject.IsAlive)
                                RemotingThreadObject.Abort();
                        }
                        catch { }

                        ModuleManagerList[n].PendingRename = -1;
                    }
                    else if (this.ModuleManagerList[n].InternalModule.IncludeList.Count < 1)
                    {
                        // A module without include folders cannot be copied. Its flags are cleared
                        // and code 2009 is recorded before it is dropped.
                        xStatus.StatusList[n].PendingStatus = PendingStatus.None;
                        this.ModuleManagerList[n].DoBackupNow = false;
                        this.ModuleManagerList[n].DoRestoreNow = false;
                        this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Unchanged, 2009, null); // improper paths
                        noPush.Add(n);
                    }
                    else
                    {
                        List<XMLInclude> tOldInclude = new List<XMLInclude>();
                        XMLInclude xInclude;

                        // IsBackupDeviceFAT is forced for FAT file systems and NAS devices;
                        // otherwise the last write probe decides.
                        if (DestDrive.FileSystem.StartsWith("FAT") || this.xMaster.DeviceIsNAS == true)
                        {
                            ModuleManagerList[n].IsBackupDeviceFAT = true;
                        }
                        else
                        {
                            ModuleManagerList[n].IsBackupDeviceFAT = FAT;
                        }
                        TRACE("Setting Backup Device is FAT = " + ModuleManagerList[n].IsBackupDeviceFAT.ToString());

                        // tOldInclude keeps copies of the include paths for the missing-folder
                        // test below. Empty destination paths are filled in on the live include
                        // objects.
                        foreach (XMLInclude xi in this.ModuleManagerList[n].InternalModule.IncludeList)
                        {
                            xInclude = new XMLInclude();

                            xInclude.Path = xi.Path;
                            xInclude.LatestDestPath = xi.LatestDestPath;
                            tOldInclude.Add(xInclude);

                            if (xi.LatestDestPath == "")
                            {
                                TRACE("Latest Dest Path is empty");

                                xi.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                    this.ModuleManagerList[n].InternalModule.ModuleName,
                                    xi,
                                    ref this.DestDrive,
                                    this.ModuleManagerList[n].InternalModule.SpecialFolder);
                            }
                        }

                        ModuleManagerList[n].UNCBackupPath = xMaster.UNCBackupPath;

                        // MERGE--------------------------
                        List<string> tmpFMORef = new List<string>();

                        // The missing-folder list is copied and then rebuilt, so a folder that was
                        // missing before and is found now shows up when the two lists are compared
                        // after the merge.
                        foreach (string tmp in ModuleManagerList[n].FoundFolderMissing)
                        {
                            tmpFMORef.Add(tmp);
                        }

                        ModuleManagerList[n].FoundFolderMissing.Clear();

                        List<string> logDrives = new List<string>();
                        List<string> badDrives = new List<string>();

                        foreach (XMLInclude xi in tOldInclude)
                        {
                            LogicalDrive driveInfo = new LogicalDrive();

                            // Drives are classified once per first character of the include path,
                            // which is the drive letter for a path such as C:\Data. For a UNC path
                            // it is the backslash, so all UNC includes share one entry. logDrives
                            // collects drives whose folders are treated as missing; badDrives
                            // holds those left to the plain Directory.Exists test.
                            if (logDrives.Contains(xi.Path.Substring(0, 1)) == false && badDrives.Contains(xi.Path.Substring(0, 1)) == false)
                            {
                                if (Hardware.GetSingleLogicalDrive(ref driveInfo, Hardware.GetDriveRoot(xi.Path)) == true)
                                {
                                    // fail due to drive not ready, assume still ok
                                    logDrives.Add(xi.Path.Substring(0, 1));
                                }
                                else
                                {
                                    if (driveInfo.FileSystem == null || driveInfo.FileSystem == "" || driveInfo.FileSystem.IndexOf("csc", StringComparison.OrdinalIgnoreCase) > -1)
                                    {
                                        // Null File System: assume we can't see it because it is not connected
                                        // csc in filesystem: assume network drives are off-line, but are still technically network shares...
                                        logDrives.Add(xi.Path.Substring(0, 1));
                                    }
                                    else
                                    {
                                        // DANGER Something wrong with path
                                        badDrives.Add(xi.Path.Substring(0, 1));
                                    }
                                }                        
                            }

                            // A folder counts as missing when it does not exist or its drive is in
                            // logDrives. A special-folder module is postponed for any missing
                            // folder. Any other module is postponed and dropped only when none of
                            // its include folders exists, and then the loop ends for that module.
                            if (Directory.Exists(xi.Path) == false || logDrives.Contains(xi.Path.Substring(0,1)) == true)
                            {
                                ModuleManagerList[n].FoundFolderMissing.Add(xi.Path);

                                if (ModuleManagerList[n].InternalModule.SpecialFolder == true)
                                {
                                    ModuleManagerList[n].Postpone(false, false, true, SnapshotTime);
                                    noPush.Add(n);
                                    postponedModules.Add(n);
                                }
                                else
                                {            
                                    bool OneExists = false;

                                    foreach (XMLInclude xo in ModuleManagerList[n].InternalModule.IncludeList)
                                    {
                                        if (Directory.Exists(xo.Path) == true)
                                        {
                                            OneExists = true;
                                            break;
                                        }
                                    }

                                    if (OneExists == false)
                                    {
                                        noPush.Add(n);
                                        ModuleManagerList[n].Postpone(false, false, true, SnapshotTime);
                                        postponedModules.Add(n);
                                        break;
                                    }
                                }
                            }
                        }

                        // MERGE--------------------------

                        foreach (string tmar in tmpFMORef)
                        {
                            // If any folder missing before is no longer missing, the module is
                            // restarted once so that it picks the folder up again.
                            if (ModuleManagerList[n].FoundFolderMissing.Contains(tmar) == false)
                            {
                                TRACE("FOLDER MISSING HAS BEEN FOUND: Module " + ModuleManagerList[n].InternalModule.ModuleName);
                                ModuleManagerList[n].Activate(ModuleActions.RestartModule);
                                break;
                            }
                        }


                    }
                }

                // Every module gathered in noPush is removed from JobList and its pending flags
                // are cleared. A module added twice is removed once, and the second Remove has no
                // effect.
                foreach (int m in noPush)
                {
                    this.JobList.Remove(m);
                    xStatus.StatusList[m].PendingStatus = PendingStatus.None;
                    this.ModuleManagerList[m].DoBackupNow = false;
                    this.ModuleManagerList[m].DoRestoreNow = false;
                }

                noPush.Clear();

                // checkJobList is walked by the change-check loop. JobListCopy keeps every module
                // that reached this stage, so file counts are saved later even for those dropped
                // below.
                List<int> checkJobList = new List<int>(); // COPY the joblist, cause joblist would change...
                List<int> JobListCopy = new List<int>(); // COPY the joblist, cause joblist would change...

                foreach (int x in this.JobList)
                {
                    checkJobList.Add(x);
                    JobListCopy.Add(x);
                }

                // Load file counts
                XMLFileCountsCollection xml_fcoll = new XMLFileCountsCollection();
                // Same count loading as in ProcessCheckJobList: saved records are attached by
                // module name, so updates made during the check and the snapshot land in
                // xml_fcoll.
                try
                {
                    if (XMLFileCountsFile.GetDocument(out xml_fcoll) == ReturnResult.Error)
                        xml_fcoll = new XMLFileCountsCollection();

                    foreach (int j in checkJobList)
                    {
                        ModuleManagerList[j].ModuleFileCounts = new XMLFileCounts();
                        ModuleManagerList[j].ModuleFileCounts.ModuleName = ModuleManagerList[j].InternalModule.ModuleName;

                        foreach (XMLFileCounts xml_fc in xml_fcoll.Collection)
                        {
                            if (xml_fc.ModuleName == ModuleManagerList[j].InternalModule.ModuleName)
                            {
                                ModuleManagerList[j].ModuleFileCounts = xml_fc;
                                break;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    TRACE("Exception in saving FileCounts: " + exc.Message + ", " + exc.StackTrace);
                }

                // Check for changes ---
                foreach (int n in checkJobList)
                {
                    if (this.BreakJoblist == true)
                    {
                        foreach (ModuleManager mm in this.ModuleManagerList)
                        {
                            mm.TookCheckYet = false;
                        }
                        break;
                    }

                    // A module with multiple folder renames is given code 4095 and marked
                    // unchecked, which removes it from this pass further down.
                    if (this.ModuleManagerList[n].CheckRenames() == ReturnResult.Error)
                    {
                        TRACE("Found multiple folder renames: " + ModuleManagerList[n].InternalModule.ModuleName);
                        ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Unchanged, 4095, null);
                        ModuleManagerList[n].TookCheckYet = false;
                    }

                    // Modules with a network source have TookCheckYet reset here, so they are
                    // checked again on every pass.
                    if (this.ModuleManagerList[n].IsSourceNetworkDrive == true)
                    {
                        TRACE("Found module " + ModuleManagerList[n].InternalModule.ModuleName + 
                            " has a source network drive. Performing check again.");
                        ModuleManagerList[n].TookCheckYet = false;
                    }

                    // Modules with no snapshot yet skip this block and stay in the list, so their
                    // first snapshot runs without a change check.
                    if (ModuleManagerList[n].FirstTime() == false)
                    {
                        TRACE("Not first time");

                        if (ModuleManagerList[n].TookCheckYet == false)
                        {
                            TRACE("Took check yet = false");
                            ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, "(Changes Pending = " +
                                ModuleManagerList[n].ChangeCount + ")", Status.Unchanged, 516, null);
                            ModuleManagerList[n].CheckForChanges();
                        }
                        else
                        {
                            TRACE("Took check yet = true");
                        }

                        // Nothing to copy: no changes, no backup request, no postponed retry and
                        // no pending tree operations. Such a module is dropped. For a network
                        // source, PreviousAutoSnapshotTime is set to now, so an Every_X schedule
                        // waits a full interval before that source is scanned again.
                        if (ModuleManagerList[n].ChangeCount == 0 && 
                            ModuleManagerList[n].DoBackupNow == false && 
                            ModuleManagerList[n].PostponedData.TryAgain == false)
                        {
                            if (ModuleManagerList[n].TreeViewOperations == null ||
                                ModuleManagerList[n].TreeViewOperations.Count == 0)
                            {
                                // don't keep scanning source (network drives)!!!
                                if (ModuleManagerList[n].IsSourceNetworkDrive)
                                {
                                    ModuleManagerList[n].PreviousAutoSnapshotTime = DateTime.Now;
                                }

                                noPush.Add(n);
                            }
                        }

                        // A module whose check did not complete is also dropped; it is checked
                        // again on a later pass.
                        if (ModuleManagerList[n].TookCheckYet == false)
                        {
                            TRACE("Removing job");
                            noPush.Add(n);
                            continue;
                        }
                    }
                } // for each job

                // --------------------

                foreach (int m in noPush)
                {
                    this.JobList.Remove(m);
                    xStatus.StatusList[m].PendingStatus = PendingStatus.None;
                    this.ModuleManagerList[m].DoBackupNow = false;
                    this.ModuleManagerList[m].DoRestoreNow = false;
                }

                noPush.Clear();

                // Each missing folder of a module still in the list is reported with code 2008 and
                // the folder path.
                foreach (int x in this.JobList)
                {
                    foreach (string y in this.ModuleManagerList[x].FoundFolderMissing)
                    {
                        this.ModuleManagerList[x].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, y, Status.Unchanged, 2008, null);
                    }
                }

                // Postponed modules are reported with their first include path: code 2008 for the
                // module named "Main Module" and 2014 for every other module.
                foreach (int x in postponedModules)
                {
                    if (this.ModuleManagerList[x].InternalModule.ModuleName == "Main Module")
                        this.ModuleManagerList[x].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, this.ModuleManagerList[x].InternalModule.IncludeList[0].Path, Status.Unchanged, 2008, null);
                    else
                        this.ModuleManagerList[x].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, this.ModuleManagerList[x].InternalModule.IncludeList[0].Path, Status.Unchanged, 2014, null);
                }


                // START VSS //
                foreach (int n in this.JobList)
                {
                    if (this.BreakJoblist == true)
                    {
                         foreach (ModuleManager mm in this.ModuleManagerList)
                        {
                            mm.TookCheckYet = false;
                         }
                        break;
                    }

                    // VSSPath is rebuilt on each pass. Modules without shadow copy get one empty
                    // entry per include folder, so VSSPath lines up with IncludeList by index.
                    // Shadow copy modules are filled after the shadow copy has been created.
                    this.ModuleManagerList[n].VSSPath.Clear();

                    if (ModuleManagerList[n].InternalModule.ShadowCopy == true)
                    {
                        forceVC = true;
                        TRACE("Adding Job " + n.ToString() + " to shadow copy");
                        vssmodules.Add(n);
                    }
                    else
                    {
                        for (int d = 0; d < ModuleManagerList[n].InternalModule.IncludeList.Count; d++ )
                            ModuleManagerList[n].VSSPath.Add("");
                    }
                }

                // END VSS //

                foreach (int m in this.JobList)
                {
                    this.ModuleManagerList[m].ClosedFileName =
                            XMLMasterFile.GetMasterPath()
                            + "\\" + this.ModuleManagerList[m].InternalModule.ModuleName + "_closed.dat";

                    this.TRACE("Rotating log file for " + this.ModuleManagerList[m].InternalModule.ModuleName);

                    // Re-add the skipped file list
                    ModuleManagerList[m].ReaddSkippedFiles();


                    // A false result here lets the module go on; a true result drops it with its
                    // pending flags cleared.
                    bool RotateLogFileResult = this.ModuleManagerList[m].RotateLogFile();

                    if (RotateLogFileResult == false)
                    {
                        continue;
                    }
                    else
                    {
                        this.TRACE("Rotate log file failed");

                        this.ModuleManagerList[m].DoBackupNow = false;
                        this.ModuleManagerList[m].DoRestoreNow = false;
                        xStatus.StatusList[m].PendingStatus = PendingStatus.None;
                        noPush.Add(m);
                    }
                }

                foreach (int m in noPush)
                {
                    this.JobList.Remove(m);
                    xStatus.StatusList[m].PendingStatus = PendingStatus.None;
                    this.ModuleManagerList[m].DoBackupNow = false;
                    this.ModuleManagerList[m].DoRestoreNow = false;
                }

                noPush.Clear();

                // START VSS //

                List<string> vssdrives = new List<string>();


                // Shadow copy runs only when at least one remaining module asked for it. The
                // distinct roots of those modules' include folders form the drive list. The
                // request goes out only when the OS allows it, the list holds at most three drives
                // and the service connection is up.
                if (forceVC == true)
                {
                    this.TRACE("Shadow copy = true");
                    // VSS_Stage1_Setup is one of the two states the finally block checks, so a
                    // shadow copy left behind by an early exit is still cancelled.
                    this.GlobalStatus = GlobalStatus.VSS_Stage1_Setup;
                    WriteStatus("Start VSS");

                    WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, -1, 25, null, null );

                    // Find drives to VSS

                    foreach (int v in vssmodules)
                    {
                        foreach (XMLInclude xi in this.ModuleManagerList[v].InternalModule.IncludeList)
                        {
                            // Drive roots, for example "C:\" or the mount point "/", are compared
                            // as they are: mount points are case-sensitive. At most three
                            // distinct drives can be shadowed in one request.
                            if (!vssdrives.Contains(Hardware.GetDriveRoot(xi.Path)))
                            {
                                this.TRACE("Found Drive " + Hardware.GetDriveRoot(xi.Path));
                                this.TRACE("Adding Drive " + Hardware.GetDriveRoot(xi.Path));
                                vssdrives.Add(Hardware.GetDriveRoot(xi.Path));
                            }
                        }
                    }

                    if (!NoShadowCopyPossibleOnOS && vssdrives.Count < 4 && this.ServiceRunning)
                    {
                        // The service request always takes three drive arguments, so the list is
                        // padded with empty strings; one drive becomes that drive followed by two
                        // empty entries.
                        while (vssdrives.Count < 1)
                        {
                            vssdrives.Add("");
                        }

                        while (vssdrives.Count < 2)
                        {
                            vssdrives.Add("");
                        }

                        while (vssdrives.Count < 3)
                        {
                            vssdrives.Add("");
                        }

                        this.TRACE("Starting Shadow Copy Now!");

                        // Parameters: a profile key made of the process name and ID, the three
                        // drives, and the path of the error log the service writes. The same key
                        // is used for every later state, result, paths and cancel request.
                        RemotingSrvSession tempSession = new RemotingSrvSession(RemotingAction.ActivateShadowCopy, new object[] {
                            xMaster.ProcessName + xMaster.ProcessID,
                            vssdrives[0],
                            vssdrives[1],
                            vssdrives[2],
                            XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.VSS_ERRORLOG });

                        // Each service call runs on its own thread, so a hung remoting call cannot
                        // hold this pass for more than the 5-second join. After an abort, Result
                        // is null and the outcome is read as failure.
                        RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                        RemotingThreadObjectSRV.Start(tempSession);
                        Thread.Sleep(100);

                        try
                        {
                            RemotingThreadObjectSRV.Join(5000);

                            if (RemotingThreadObjectSRV.IsAlive)
                                RemotingThreadObjectSRV.Abort();
                        }
                        catch { }

                        // No reply counts as ServiceResult.Error.
                        ServiceResult vssstart = ServiceResult.Error; 

                        if (tempSession.Result != null)
                            vssstart = (ServiceResult)tempSession.Result;

                        Dictionary<string, string> dixxx = new Dictionary<string, string>();

                        // When a profile with this key is already active, it is cancelled, the
                        // code waits five seconds and sends the same activation once more. The
                        // second reply replaces vssstart.
                        if (vssstart == ServiceResult.ProfileActive) // Profile active, force reset...
                        {
                            this.TRACE("Profile found already active... attempting to reset");

                            tempSession = new RemotingSrvSession(RemotingAction.CancelShadowCopy, new object[] {
                                xMaster.ProcessName + xMaster.ProcessID });

                            RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                            RemotingThreadObjectSRV.Start(tempSession);
                            Thread.Sleep(100);

                            try
                            {
                                RemotingThreadObjectSRV.Join(5000);

                                if (RemotingThreadObjectSRV.IsAlive)
                                    RemotingThreadObjectSRV.Abort();
                            }
                            catch { }

                            // RENEW SESSION...
                            Thread.Sleep(5000); // give it some time to reset...

                            // AND CONTINUE
                            tempSession = new RemotingSrvSession(RemotingAction.ActivateShadowCopy, new object[] {
                            xMaster.ProcessName + xMaster.ProcessID,
                            vssdrives[0],
                            vssdrives[1],
                            vssdrives[2],
                            XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.VSS_ERRORLOG });

                            RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                            RemotingThreadObjectSRV.Start(tempSession);
                            Thread.Sleep(100);

                            try
                            {
                                RemotingThreadObjectSRV.Join(5000);

                                if (RemotingThreadObjectSRV.IsAlive)
                                    RemotingThreadObjectSRV.Abort();
                            }
                            catch { }

                            vssstart = ServiceResult.Error;

                            if (tempSession.Result != null)
                                vssstart = (ServiceResult)tempSession.Result;

                        } //Profile already active
                        else if (vssstart == ServiceResult.Success)
                        {
                            this.TRACE("Triggered Shadow Copy... waiting for completion");
                        }
                        else
                        {
                            this.TRACE("Cannot trigger Shadow Copy");
                        }

                        if (vssstart == ServiceResult.Success)
                        {
                            // ctr bounds the polling: after the first state request come up to 81
                            // further polls 3 seconds apart, roughly four minutes or more, before
                            // the request is cancelled. A null reply to the first request sets ctr
                            // to 0, so the wait and the result handling below are skipped.
                            int ctr = 80;

                            tempSession = new RemotingSrvSession(RemotingAction.GetShadowCopyState, new object[] {
                                xMaster.ProcessName + xMaster.ProcessID });

                            RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                            RemotingThreadObjectSRV.Start(tempSession);
                            Thread.Sleep(100);

                            try
                            {
                                RemotingThreadObjectSRV.Join(5000);

                                if (RemotingThreadObjectSRV.IsAlive)
                                    RemotingThreadObjectSRV.Abort();
                            }
                            catch { }

                            ServiceState result = ServiceState.Profile_Error;

                            if (tempSession.Result != null)
                                result = (ServiceState)tempSession.Result;
                            else
                                ctr = 0;

                            // Setting_Up and Age_Of_Exploration keep the wait going. Any other
                            // state, or a null reply read as Profile_Error, ends it.
                            while (result == ServiceState.Setting_Up || result == ServiceState.Age_Of_Exploration)
                            {

                                Thread.Sleep(3000);

                                tempSession = new RemotingSrvSession(RemotingAction.GetShadowCopyState, new object[] {
                                    xMaster.ProcessName + xMaster.ProcessID });

                                RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                RemotingThreadObjectSRV.Start(tempSession);
                                Thread.Sleep(100);

                                try
                                {
                                    RemotingThreadObjectSRV.Join(5000);

                                    if (RemotingThreadObjectSRV.IsAlive)
                                        RemotingThreadObjectSRV.Abort();
                                }
                                catch { }

                                result = ServiceState.Profile_Error;

                                if (tempSession.Result != null)
                                    result = (ServiceState)tempSession.Result;

                                if (ctr-- < 1)
                                {
                                    this.TRACE("Shadow Copy timed out.. cancelling request");

                                    tempSession = new RemotingSrvSession(RemotingAction.CancelShadowCopy, new object[] {
                                        xMaster.ProcessName + xMaster.ProcessID });

                                    RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                    RemotingThreadObjectSRV.Start(tempSession);
                                    Thread.Sleep(100);

                                    try
                                    {
                                        RemotingThreadObjectSRV.Join(5000);

                                        if (RemotingThreadObjectSRV.IsAlive)
                                            RemotingThreadObjectSRV.Abort();
                                    }
                                    catch { }

                                    break; //TIMEOUT!
                                }
                            }
                        
                            // A timeout leaves ctr at -1, so only a wait that ended on its own
                            // reaches this block.
                            if (ctr > 0) // VSS has complete fully
                            {
                                if (result == ServiceState.Ready) // all ok!
                                {
                                    this.TRACE("Shadow Copy Success");
                                    tempSession = new RemotingSrvSession(RemotingAction.GetShadowCopyResult, new object[] {
                                        xMaster.ProcessName + xMaster.ProcessID });

                                    RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                    RemotingThreadObjectSRV.Start(tempSession);
                                    Thread.Sleep(100);

                                    try
                                    {
                                        RemotingThreadObjectSRV.Join(5000);

                                        if (RemotingThreadObjectSRV.IsAlive)
                                            RemotingThreadObjectSRV.Abort();
                                    }
                                    catch { }

                                    if (tempSession.Result != null)
                                        shadowCopyResult = (int)tempSession.Result;

                                    // Result 0 means success. The paths reply is a flat list of
                                    // pairs, drive then shadow path, read into dixxx for up to
                                    // three drives. Any other result cancels the profile.
                                    if (shadowCopyResult == 0)
                                    {
                                        List<string> tResults = new List<string>();

                                        tempSession = new RemotingSrvSession(RemotingAction.GetShadowCopyPaths, new object[] {
                                            xMaster.ProcessName + xMaster.ProcessID });

                                        RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                        RemotingThreadObjectSRV.Start(tempSession);
                                        Thread.Sleep(100);

                                        try
                                        {
                                            RemotingThreadObjectSRV.Join(5000);

                                            if (RemotingThreadObjectSRV.IsAlive)
                                                RemotingThreadObjectSRV.Abort();
                                        }
                                        catch { }

                                        if (tempSession.Result != null)
                                            tResults = (List<string>)tempSession.Result;

                                        // Counts are tested as more than 0, 2 and 4, and each Add
                                        // also reads the element after the key. A drive key that
                                        // occurs twice makes Dictionary.Add throw, and the outer
                                        // catch logs that as 1009.
                                        if (tResults.Count > 0)
                                            dixxx.Add(tResults[0], tResults[1]);
                                        if (tResults.Count > 2)
                                            dixxx.Add(tResults[2], tResults[3]);
                                        if (tResults.Count > 4)
                                            dixxx.Add(tResults[4], tResults[5]);

                                    }
                                    else
                                    {
                                        tempSession = new RemotingSrvSession(RemotingAction.CancelShadowCopy, new object[] {
                                            xMaster.ProcessName + xMaster.ProcessID });

                                        RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                        RemotingThreadObjectSRV.Start(tempSession);
                                        Thread.Sleep(100);

                                        try
                                        {
                                            RemotingThreadObjectSRV.Join(5000);

                                            if (RemotingThreadObjectSRV.IsAlive)
                                                RemotingThreadObjectSRV.Abort();
                                        }
                                        catch { }
                                    }
                                } // all ok
                                else if (result == ServiceState.Profile_Error)
                                {
                                    this.TRACE("Shadow Copy Failed");

                                    tempSession = new RemotingSrvSession(RemotingAction.GetShadowCopyResult, new object[] {
                                        xMaster.ProcessName + xMaster.ProcessID });

                                    RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                    RemotingThreadObjectSRV.Start(tempSession);
                                    Thread.Sleep(100);

                                    try
                                    {
                                        RemotingThreadObjectSRV.Join(5000);

                                        if (RemotingThreadObjectSRV.IsAlive)
                                            RemotingThreadObjectSRV.Abort();
                                    }
                                    catch { }

                                    if (tempSession.Result != null)
                                        shadowCopyResult = (int)tempSession.Result;

                                    // A failed profile that reports result 0 is changed to -1 so
                                    // it cannot be read as success below.
                                    if (shadowCopyResult == 0)
                                    {
                                        shadowCopyResult = -1;
                                    }

                                    this.TRACE("Shadow Copy Result: " + shadowCopyResult.ToString());
                                
                                    tempSession = new RemotingSrvSession(RemotingAction.CancelShadowCopy, new object[] {
                                        xMaster.ProcessName + xMaster.ProcessID });

                                    RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                    RemotingThreadObjectSRV.Start(tempSession);
                                    Thread.Sleep(100);

                                    try
                                    {
                                        RemotingThreadObjectSRV.Join(5000);

                                        if (RemotingThreadObjectSRV.IsAlive)
                                            RemotingThreadObjectSRV.Abort();
                                    }
                                    catch { }

                                } // failed badly
                                else
                                {
                                    this.TRACE("Shadow Copy Status: " + result);

                                    tempSession = new RemotingSrvSession(RemotingAction.CancelShadowCopy, new object[] {
                                        xMaster.ProcessName + xMaster.ProcessID });

                                    RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                                    RemotingThreadObjectSRV.Start(tempSession);
                                    Thread.Sleep(100);

                                    try
                                    {
                                        RemotingThreadObjectSRV.Join(5000);

                                        if (RemotingThreadObjectSRV.IsAlive)
                                            RemotingThreadObjectSRV.Abort();
                                    }
                                    catch { }
            
                                    this.TRACE("Cancelled VSS request");
                                }
                            }
                        } //VSS start succeeded

                        TRACE("Snapshot result = " + shadowCopyResult.ToString());

                        // On success, each include of a shadow copy module gets the shadow path of
                        // its drive from dixxx, in IncludeList order. A drive that was sent but is
                        // missing from the reply makes the indexer throw KeyNotFoundException,
                        // which the outer catch logs as 1009.
                        if (shadowCopyResult == 0) //success
                        {
                            this.GlobalStatus = GlobalStatus.VSS_Active;
                            WriteStatus("VSS Active");

                            // put VSS in only where they should be...
                            foreach (int v in vssmodules)
                            {
                                this.TRACE("Checking Job " + v.ToString());
                                if (this.BreakJoblist == true)
                                {
                                     foreach (ModuleManager mm in this.ModuleManagerList)
                                    {
                                        mm.TookCheckYet = false;
                                     }
                                    break;
                                }

                                foreach (XMLInclude xi in this.ModuleManagerList[v].InternalModule.IncludeList)
                                {
                                    TRACE("Checking against " + xi.Path);
                                    if (vssdrives.Contains(Hardware.GetDriveRoot(xi.Path)))
                                    {
                                        int pos = vssdrives.IndexOf(Hardware.GetDriveRoot(xi.Path));
                                        TRACE("Position in Drives to Shadow = " + pos.ToString());
                                        this.ModuleManagerList[v].VSSPath.Add(dixxx[Hardware.GetDriveRoot(xi.Path)]);
                                    }
                                    else
                                    {
                                        this.TRACE("Adding empty string to VSSPath for " + ModuleManagerList[v].InternalModule.ModuleName);
                                        this.ModuleManagerList[v].VSSPath.Add("");
                                    }
                                }

                                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, v, 26, null, null );
                            }
                        }
                        else
                        {
                            // Any result other than 0 turns shadow copy off for this pass and
                            // returns the global state to Ready. Modules that asked for shadow
                            // copy are handled by the error code worked out below.
                            forceVC = false;
                            this.GlobalStatus = GlobalStatus.Ready;
                            WriteStatus("VSS Failed");
                        }
                    }
                    else
                    {
                        forceVC = false;
                        this.GlobalStatus = GlobalStatus.Ready;
                        WriteStatus("VSS Failed");
                    }


                }

                // END VSS //

                int errorModule = 0;
                string errorDrives = "";

                // Error code for shadow copy modules: 4100 when the OS rules it out, 4101 for more
                // than three drives, and 4105 or 4104 when the service is down, 4105 when its
                // folder could not be read. Otherwise the service result decides: 780, 892 and
                // 1020 give 4102 naming the first, second or third drive, and any other value
                // gives 4103 with the number. Only modules that asked for shadow copy use the
                // code.
                if (shadowCopyResult != 0)
                {
                    if (NoShadowCopyPossibleOnOS)
                    {
                        errorModule = 4100;
                    }
                    else if (vssdrives.Count > 3)
                    {
                        errorModule = 4101;
                    }
                    else if ((ServiceRunning == false))
                    {
                        if (ServiceFolderPermissionProblem)
                        {
                            errorModule = 4105;
                            errorDrives = "Check permissions on the folder: " + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + ProductBrandManager.SERVICE_DIR;
                        }
                        else
                        {
                            errorModule = 4104;
                        }
                        
                    }
                    else
                    {
                        switch (shadowCopyResult)
                        {
                            case 0: break; //succeeded!
                            case 780: errorModule = 4102; errorDrives = "Drive " + vssdrives[0]; break;
                            case 892: errorModule = 4102; errorDrives = "Drive " + vssdrives[1]; break;
                            case 1020: errorModule = 4102; errorDrives = "Drive " + vssdrives[2]; break;
                            default: errorModule = 4103; errorDrives = "VSS Error: " + shadowCopyResult.ToString(); break;
                        }
                    }
                }

                // The snapshot loop walks a copy of JobList as it stands after all filtering.
                checkJobList = new List<int>();

                foreach (int x in this.JobList)
                {
                    checkJobList.Add(x);
                }

                    foreach (int n in checkJobList)
                    {
                        if (this.BreakJoblist == true)
                        {
                             foreach (ModuleManager mm in this.ModuleManagerList)
                            {
                                mm.TookCheckYet = false;
                             }
                            break;
                        }

                        if (ModuleManagerList[n].InternalModule.ShadowCopy == false)
                        {
                            ModuleManagerList[n].VSSResult = VSSResult.NotSelected;
                        }
                        else if (shadowCopyResult != 0)
                        {
                            // A module that asked for shadow copy and did not get it continues on
                            // live paths when ContinueWithSnapshotFail is set, after a warning
                            // with the error code and an all-empty VSSPath. Otherwise it is
                            // postponed and reported with errorModule + 50, so 4102 becomes 4152.
                            // A 4103 failure passes the module's first-time and backup-request
                            // flags into the postponement.
                            ModuleManagerList[n].VSSResult = VSSResult.Failure;

                            if (ModuleManagerList[n].InternalModule.Details.ContinueWithSnapshotFail)
                            {
                                ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, errorDrives, Status.Unchanged, errorModule, null);
                                ModuleManagerList[n].VSSPath.Clear();
                                for (int j = 0; j < ModuleManagerList[n].InternalModule.IncludeList.Count; j++)
                                {
                                    ModuleManagerList[n].VSSPath.Add("");
                                }
                            }
                            else
                            {
                                // blError is not reset inside the loop, so once one module is
                                // postponed here, no later module in this pass reaches
                                // TakeSnapshot either.
                                blError = true;

                                if (errorModule == 4103)
                                {
                                    ModuleManagerList[n].Postpone(ModuleManagerList[n].FirstTime(), ModuleManagerList[n].DoBackupNow, false, SnapshotTime);
                                }
                                else
                                {
                                    ModuleManagerList[n].Postpone(false, false, true, SnapshotTime); // unhandled problem
                                }

                                ModuleManagerList[n].DoBackupNow = false;
                                ModuleManagerList[n].DoRestoreNow = false;
                                xStatus.StatusList[n].PendingStatus = PendingStatus.None;
                                ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, errorDrives, Status.Unchanged, errorModule + 50, null);
                            }
                        }
                        else
                        {
                            ModuleManagerList[n].VSSResult = VSSResult.Success;
                        }

                        if (blError == false)
                        {
                            // Free space is parsed from the drive record; 0, or -1 for an
                            // unparsable value, skips the snapshot. The drive is then refreshed,
                            // and the snapshot is taken only when GetAttachedDrive returns false,
                            // the attached case, using the free value read before the refresh.
                            long free = 0;
                            try
                            {
                                free = Int64.Parse(DestDrive.FreeSpace);
                                TRACE("FreeSpace = " + free.ToString());
                            }
                            catch
                            {
                                free = -1; // ERROR
                            }

                            if (free != 0 && free != -1)
                            {
                                if (XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, true) == false)
                                {
                                    ModuleManagerList[n].TakeSnapshot(SnapshotTime, free);
                                }
                            }
                        }

                        // Removing a module that is not a shadow copy module has no effect. The
                        // shadow copy is released right after the last shadow copy module in the
                        // list has been handled, followed by a 2-second pause, state Ready and
                        // code 29.
                        vssmodules.Remove(n);

                        if (forceVC == true && vssmodules.Count == 0)
                        {
                            RemotingSrvSession tempSession = new RemotingSrvSession(RemotingAction.CancelShadowCopy, new object[] {
                                            xMaster.ProcessName + xMaster.ProcessID });

                            RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                            RemotingThreadObjectSRV.Start(tempSession);
                            Thread.Sleep(100);

                            try
                            {
                                RemotingThreadObjectSRV.Join(5000);

                                if (RemotingThreadObjectSRV.IsAlive)
                                    RemotingThreadObjectSRV.Abort();
                            }
                            catch { }

                            System.Threading.Thread.Sleep(2000);

                            GlobalStatus = GlobalStatus.Ready;

                            this.WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, -1, 29, null, null );

                        }
                    } // for each JobList item

                // Save file counts
                if (JobListCopy.Count > 0)
                {
                    // Counts are saved for JobListCopy, so modules dropped during the checks also
                    // write back their updated numbers.
                    try
                    {
                        bool foundFC;

                        foreach (int j in JobListCopy)
                        {
                            foundFC = false;

                            foreach (XMLFileCounts xml_fc in xml_fcoll.Collection)
                            {
                                if (ModuleManagerList[j].InternalModule.ModuleName == xml_fc.ModuleName)
                                {
                                    foundFC = true;
                                    xml_fc.WordCount = ModuleManagerList[j].ModuleFileCounts.WordCount;
                                    xml_fc.ExcelCount = ModuleManagerList[j].ModuleFileCounts.ExcelCount;
                                    xml_fc.PowerPointCount = ModuleManagerList[j].ModuleFileCounts.PowerPointCount;
                                    xml_fc.MusicCount = ModuleManagerList[j].ModuleFileCounts.MusicCount;
                                    xml_fc.PictureCount = ModuleManagerList[j].ModuleFileCounts.PictureCount;
                                    xml_fc.AllFilesCount = ModuleManagerList[j].FileCount;
                                    break;
                                }
                            }
                            if (foundFC == false)
                            {
                                xml_fcoll.Collection.Add(ModuleManagerList[j].ModuleFileCounts);
                            }
                        }

                        List<int> lto = new List<int>();

                        // remove counts for modules which do not exist in master anymore...
                        for (int i = 0; i < xml_fcoll.Collection.Count; i++)
                        {
                            bool found = false;

                            foreach (ModuleManager mmg in this.ModuleManagerList)
                            {
                                if (mmg.InternalModule.ModuleName == xml_fcoll.Collection[i].ModuleName)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (found == false)
                                lto.Add(i);
                        }

                        foreach (int lt in lto)
                        {
                            xml_fcoll.Collection.RemoveAt(lt);
                            break;
                        }

                        XMLFileCountsFile.SetDocument(xml_fcoll);
                    }
                    catch (Exception exc)
                    {
                        TRACE("Exception in saving FileCounts: " + exc.Message + ", " + exc.StackTrace);
                    }
                }

                // merge xml data files
                if (JobList.Count > 0)
                {
                    // Copies the engine's data folder and licence file next to the backups and
                    // writes a merged master there. Paths derive from the first module's first
                    // include: the upper destination path loses its last segment, so E:\Root\PC_7
                    // becomes E:\Root, and then the subfolder from ProductBrandManager and
                    // DATA_DIR are added.
                    try
                    {
                        TRACE("Copying snapshot data");

                        //copy the snapshot data file
                        string dataFolder = XMLFileUtilities.GetUpperDestPath(ModuleManagerList[0].InternalModule.IncludeList[0], ModuleManagerList[0].InternalModule.SpecialFolder);

                        dataFolder = dataFolder.Substring(0, dataFolder.LastIndexOf("\\"));

                        dataFolder = dataFolder
                            + "\\" + ProductBrandManager.FENRIRO_SUBDIR
                            + "\\" + FileNames.Default.DATA_DIR;


                        WhCopyUtilities.CopySnapshotDataDirectory(
                            XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR,
                            dataFolder
                        );

                        if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.LICENSE_DIR + "\\" + FileNames.Default.LICENSE_FILE) == true)
                        {
                            dataFolder = XMLFileUtilities.GetUpperDestPath(ModuleManagerList[0].InternalModule.IncludeList[0], ModuleManagerList[0].InternalModule.SpecialFolder);

                            dataFolder = dataFolder.Substring(0, dataFolder.LastIndexOf("\\"));

                            dataFolder = dataFolder
                                + "\\" + ProductBrandManager.FENRIRO_SUBDIR
                                + "\\" + FileNames.Default.LICENSE_DIR;

                            if (Directory.Exists(dataFolder) == false)
                                Directory.CreateDirectory(dataFolder);

                            dataFolder = dataFolder + "\\" + FileNames.Default.LICENSE_FILE;

                            File.Copy(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.LICENSE_DIR + "\\" + FileNames.Default.LICENSE_FILE,
                                dataFolder, true);
                        }

                        TRACE("Copying master file");

                        // Copy the master file....
                        XMLMaster newMaster = new XMLMaster();
                        XMLMaster oldMaster = new XMLMaster();

                        // The master already stored at the destination is loaded into newMaster,
                        // and the running one is cloned into oldMaster. Every module not
                        // snapshotted successfully in this pass takes its include and exclude
                        // lists from the stored copy, so the stored master keeps describing what
                        // the destination holds for it. The loop pairs oldMaster.ModuleList[x]
                        // with ModuleManagerList[x] by index.
                        XMLMasterFile.GetCachedMasterFile(WhCopyUtilities.AddFinalSlashToPath(XMLFileUtilities.GetUpperDestPath(ModuleManagerList[0].InternalModule.IncludeList[0],
                            ModuleManagerList[0].InternalModule.SpecialFolder)), ref newMaster);

                        XMLMaster.Clone(ref xMaster, ref oldMaster);

                        for (int x = 0; x < oldMaster.ModuleList.Count; x++)
                        {
                            if (JobList.Contains(x) == false ||
                                               ModuleManagerList[x].LastSnapshotWasSuccess == false)
                            {
                                foreach (XMLModule newModule in newMaster.ModuleList)
                                {
                                    if (newModule.ModuleName == oldMaster.ModuleList[x].ModuleName)
                                    {
                                        oldMaster.ModuleList[x].IncludeList.Clear();
                                        oldMaster.ModuleList[x].ExcludeList.Clear();

                                        foreach (XMLInclude xi in newModule.IncludeList)
                                        {
                                            oldMaster.ModuleList[x].IncludeList.Add(xi);
                                        }

                                        foreach (XMLExclude xe in newModule.ExcludeList)
                                        {
                                            oldMaster.ModuleList[x].ExcludeList.Add(xe);
                                        }
                                    }
                                }
                            }
                        }

                        XMLMasterFile.SetCachedDocument(ref oldMaster,
                            XMLFileUtilities.GetUpperDestPath(ModuleManagerList[0].InternalModule.IncludeList[0],
                            ModuleManagerList[0].InternalModule.SpecialFolder));

                        // When every module was in this pass, the data folder directly under the
                        // parent path, without the subfolder, is deleted. Errors from the delete
                        // are ignored.
                        if (JobList.Count == ModuleManagerList.Count)
                        {
                            // we can now delete the data folder
                            dataFolder = XMLFileUtilities.GetUpperDestPath(ModuleManagerList[0].InternalModule.IncludeList[0],
                                ModuleManagerList[0].InternalModule.SpecialFolder);

                            dataFolder = dataFolder.Substring(0, dataFolder.LastIndexOf("\\"));

                            dataFolder = dataFolder
                                + "\\" + FileNames.Default.DATA_DIR;

                            if (Directory.Exists(dataFolder))
                            {
                                try
                                {
                                    WhCopyUtilities.Win32DeleteDirectory(dataFolder);
                                }
                                catch { }
                            }
                        }
                    }
                    catch (Exception errr)
                    {
                        TRACE("EXCEPTION WHILE COPYING SNAPSHOT DATA :" + errr.Message + ", " + errr.StackTrace);
                    }

                    // IgnoreDestNotExisting lasts for one pass that reaches this point.
                    IgnoreDestNotExisting = false;
                }

            }
            catch (Exception err)
            {
                this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1009, null, err);
            }
            finally
            {
                try
                {
                    // Cleanup that runs on every exit from the pass, the early returns above
                    // included. Pending flags of the modules still listed are cleared, and a
                    // shadow copy left in setup or active state is cancelled, followed by a
                    // 2-second pause and code 30.
                    foreach (int n in this.JobList)
                    {
                        xStatus.StatusList[n].PendingStatus = PendingStatus.None;

                        this.ModuleManagerList[n].DoBackupNow = false;
                        this.ModuleManagerList[n].DoRestoreNow = false;
                    }

                    if (this.GlobalStatus == GlobalStatus.VSS_Stage1_Setup ||
                        this.GlobalStatus == GlobalStatus.VSS_Active)
                    {
                        RemotingSrvSession tempSession = new RemotingSrvSession(RemotingAction.CancelShadowCopy, new object[] {
                                            xMaster.ProcessName + xMaster.ProcessID });

                        RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                        RemotingThreadObjectSRV.Start(tempSession);
                        Thread.Sleep(100);

                        try
                        {
                            RemotingThreadObjectSRV.Join(5000);

                            if (RemotingThreadObjectSRV.IsAlive)
                                RemotingThreadObjectSRV.Abort();
                        }
                        catch { }

                        System.Threading.Thread.Sleep(2000);

                        GlobalStatus = GlobalStatus.Ready;

                        this.WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, -1, 30, null, null );
                    }

                    // Refreshes DestDrive so the next pass starts with current drive details; the
                    // result is not needed here.
                    XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, true);
                }
                catch (Exception err)
                {
                    this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name + "2", -1, 1009, null, err);
                }

                // The global state returns to Ready and JobList is emptied before the deferred
                // push is replayed, for the same reason as in ProcessCheckJobList.
                GlobalStatus = GlobalStatus.Ready;

                JobList.Clear();
                Thread.Sleep(10);
                CheckCachedXMLMaster();

                this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 57, null, null );
            }

            return;
        }


        /// <summary>
        /// Start remoting; load settings...
        /// </summary>
        public void Start()
        {
            // Both timers are enabled here, before the lists and locks below exist. Windows Forms
            // timers deliver Tick through the message loop, so no tick runs before Start returns
            // to a loop that pumps messages. SmallTimer ticks every 2 seconds, WormTimer every
            // minute.
            SmallTimer = new System.Windows.Forms.Timer();
            SmallTimer.Enabled = false;
            SmallTimer.Interval = 2000;
            SmallTimer.Tick += new EventHandler(this.SmallTimer_Tick);
            SmallTimer.Enabled = true;

            WormTimer = new System.Windows.Forms.Timer();
            WormTimer.Enabled = false;
            WormTimer.Interval = 60000;
            WormTimer.Tick += new EventHandler(this.WormTimer_Tick);
            WormTimer.Enabled = true;

            this.ModuleManagerList = new List<ModuleManager>();

            this.AllLogicalDrives = new List<LogicalDrive>();
            this.CheckNetworkDrivesThreadLock = new object();
            this.RemotingErrorLock = new object();
            this.WriteStatusLock = new object();
            this.WriteToLogLock = new object();
     
            this.JobList = new List<int>();
            this.GlobalStatus = GlobalStatus.Ready;
            this.GlobalError = 0;
            this.LastGlobalError = DateTime.MinValue;
            this.StartTime = DateTime.Now;
            this.LastCheckFullSize = DateTime.MinValue;

            this.InsideSmallTimer = false;
            this.InsideReplyToXMLMaster = false;

            this.ServiceRunning = false;
            this.ServiceFolderPermissionProblem = false;
            this.IgnoreDestNotExisting = false;
            this.DoDriveMirrorCommand = false;
            this.MirrorScheduleAlreadyAttempted = false;
            this.FoundMirrorDisc = DateTime.MinValue;
            this.MirrorFile = "";
            this.MirrorProgress = 0;
            this.AbortMirroring = false;
            this.PendingXMLMaster = false;
            this.ModulesToRestart = new List<string>();

            this.FreePortsSrv = new XMLRemotingPort();

            this.xMaster = new XMLMaster();
            this.xStatus = new XMLStatus();

            // Error Log
            this.ErrorLog = new WhLogFile();
            // DeleteOldLogs archives the previous log files and opens ErrorLog for writing in its
            // finally block, which has to happen before the first log line below.
            this.ErrorLog.FileName = XMLMasterFile.GetMasterPath() + "\\" + ProductBrandManager.ERROR_LOG;
            this.DeleteOldLogs();

            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Engine is starting up...", null);
            // The drive cache is filled on this thread at startup; later refreshes go through
            // CheckAllNetworkDrives on a background thread.
            CheckAllNetworkDrivesThread();

            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Loading xml ports file...", null);

            int stAttempts;
            stAttempts = 24; // try for two mins...

            // The ports file is read until it succeeds. stAttempts-- < 0 becomes true on the 26th
            // failure, after about 130 seconds of 5-second waits, and the process exits.
            while (XMLRemotingPortFile.GetDocument(ref this.FreePorts) == ReturnResult.Error)
            {
                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Failed to get free port info. Waiting...", null);
                Thread.Sleep(5000);

                if (stAttempts-- < 0)
                {
                    WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Timed out. Exiting...", null);
                    this.KillAllActivity();

                    System.Environment.Exit(0);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    return;
                }
            }

            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Xml ports file loaded...", null);
            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Obtained Ports: " + this.FreePorts.Port1.ToString() + " and " + this.FreePorts.Port2.ToString(), null);

            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Starting remoting server...", null);

            try
            {
                // The interface reaches this process over Port1 with master pushes, status polls
                // and actions. The provider on Port2 carries status and master pushes back. The
                // three event handlers are attached after the server is registered, and any
                // failure here exits the process.
                Guid TempID = Guid.NewGuid();
                RemotingClient.RegisterRemoting(TempID.ToString());
                RemotingServer.RegisterRemotingObjects(this.FreePorts.Port1, true, 60000, TempID.ToString());
                RemotingObjectProvider.PushXMLMasterEvent +=
                    new RemotingObjectProvider.OnPushXMLMaster(RemotingObjectProvider_PushXMLMasterEventHandler);
                RemotingObjectProvider.GetXMLStatusEvent +=
                    new RemotingObjectProvider.OnGetXMLStatus(RemotingObjectProvider_GetXMLStatusEventHandler);
                RemotingObjectProvider.PushActionEvent +=
                    new RemotingObjectProvider.OnPushAction(RemotingObjectProvider_PushActionEventHandler);
                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Starting remoting client...", null);
                prov = RemotingClient.GetRemotingObjectProvider(this.FreePorts.Port2.ToString());
                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Remoting initialised", null);
            }
            catch (Exception err)
            {
                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Cannot initialise remoting: " + err.Message + " " + err.StackTrace, null);
                this.KillAllActivity();

                System.Environment.Exit(0);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }

            // Delete Remoting File
            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Deleting remoting file...", null);

            string TempRemotingFile =
                XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR;
            TempRemotingFile = WhCopyUtilities.AddFinalSlashToPath(TempRemotingFile) + "RemotingPort.xml";

            // Deletes RemotingPort.xml, waiting 500 ms after each attempt, for up to 21 attempts.
            // A file deleted on the first attempt leaves Attempts at 19; only running out of
            // attempts leaves it below 1. An exception from File.Delete is not caught here and
            // leaves Start.
            int Attempts = 20;
            while (File.Exists(TempRemotingFile))
            {
                File.Delete(TempRemotingFile);
                System.Threading.Thread.Sleep(500);

                if (Attempts-- < 1)
                    break;
            }

            if (Attempts < 1)
            {
                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Cannot delete remoting file", null);
            }

            // start the service watcher

            ServiceMonitorThread = new Thread(new ThreadStart(this.ServiceThread));
            // The service watcher runs for the life of the process, and both timers start it again
            // whenever it is found not alive.
            ServiceMonitorThread.IsBackground = true;
            ServiceMonitorThread.Start();

            Thread.Sleep(300);

            Assembly a = Assembly.GetExecutingAssembly();
            a.GetName();

            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Engine startup completed", null);
        }

        /// <summary>
        /// Returns the first schedule entry whose ModuleName equals the name exactly, case
        /// included. When none matches it returns false with a default ScheduleSettings, and
        /// callers treat that as no restriction.
        /// </summary>
        private bool GetScheduleSettings(string ModuleName, out ScheduleSettings Settings)
        {
            Settings = new ScheduleSettings();

            foreach (ScheduleSettings ss in xMaster.ScheduleList)
            {
                if (ss.ModuleName == ModuleName)
                {
                    Settings = ss;
                    return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Runs one service call on a worker thread and stores the reply in the session's Result.
        /// When the caller aborts the thread after its 5-second wait, the catch also runs and sets
        /// Result to null, which callers read as failure.
        /// </summary>
        private void RemotingThreadSRV(Object Params)
        {
            RemotingSrvSession rss = new RemotingSrvSession();

            try
            {
                rss = Params as RemotingSrvSession;
                rss.Result = provSrv.PushAction(rss.Action, rss.Parameters);
            }
            catch (Exception err)
            {
                rss.Result = null;
                TRACE("EXCEPTION IN REMOTING THREAD (1): " + err.Message + ", " + err.StackTrace);
            }
        }


        /// <summary>
        /// Pushes a master to the interface on a worker thread. Failures are only traced, and the
        /// caller learns nothing of the outcome.
        /// </summary>
        private void RemotingThreadMaster(Object XmlMaster)
        {
            XMLMaster xmm = XmlMaster as XMLMaster;

            try
            {
                prov.PushXMLMaster(xmm);
            }
            catch (Exception err)
            {
                TRACE("EXCEPTION IN REMOTING THREAD (2): " + err.Message + ", " + err.StackTrace);
            }
        }


        /// <summary>
        /// Returns true when the service is running, or reaches Running within five seconds of
        /// Start. WaitForStatus throws a TimeoutException when the time runs out; the catch turns
        /// that into false, as it does for any other exception.
        /// </summary>
        private bool EnsureRunningService()
        {
            try
            {
                ServiceController sc = new ServiceController(ProductBrandManager.ServiceName);

                if (sc.Status == ServiceControllerStatus.Running)
                {
                    // already running
                    return true;
                }
                else
                {
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5));
                    
                    if (sc.Status == ServiceControllerStatus.Running)
                    {
                        // start succeeded
                        return true;
                    }
                    else
                    {
                        // cannot start
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Service watcher, looping every 30 seconds. While connected it pings the service and
        /// expects 207; any other reply, or none, marks it disconnected. While disconnected it
        /// reads the service port file again, makes sure the service runs, resets and registers the
        /// service remoting channels again under a new GUID, and pings once.
        /// </summary>
        private void ServiceThread()
        {
            while (true)
            {
                try
                {
                    int tResult = 207; // ServiceResult.ProcessIDValid;

                    if (this.ServiceRunning == true)
                    {
                        RemotingSrvSession rss = new RemotingSrvSession(RemotingAction.PushObject, null);

                        RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                        RemotingThreadObjectSRV.Start(rss);
                        Thread.Sleep(100);

                        RemotingThreadObjectSRV.Join(5000);

                        if (RemotingThreadObjectSRV.IsAlive)
                        {
                            try
                            {
                                RemotingThreadObjectSRV.Abort();
                            }
                            catch { }
                        }

                        // Any reply other than 207, or none, marks the service as down, and the
                        // next round then takes the reconnect path.
                        if (rss.Result != null)
                        {
                            if ((int)rss.Result == tResult)
                            {
                                this.ServiceRunning = true; // all ok
                                this.ServiceFolderPermissionProblem = false;
                            }
                            else
                                this.ServiceRunning = false; // reinit
                        }
                        else
                        {
                            this.ServiceRunning = false;
                        }
                    }
                    else
                    {
                        //Wait for remoting object to be obtained
                        this.TRACE("Service Thread: Loading xml ports file for service...");

                        bool gotXmlFP = false;
                        bool timedOut = false;

                        // Up to 26 failed reads of the service port file, five seconds apart and
                        // about 130 seconds in all, before this round gives up.
                        int stAttempts = 24; // try for two mins...

                        while (XMLRemotingPortFile.GetDocumentForService(ref this.FreePortsSrv) == ReturnResult.Error)
                        {
                            this.TRACE("Service Thread: Failed to get free port info. Waiting...");
                            System.Threading.Thread.Sleep(5000);

                            if (stAttempts-- < 0)
                            {
                                this.TRACE("Service Thread: Timed out. No Service Available...");
                                timedOut = true;
                                break;
                            }
                        }

                        if (timedOut == false)
                        {
                            this.TRACE("Service Thread: Xml ports file loaded...");
                            gotXmlFP = true;
                            this.ServiceFolderPermissionProblem = false;

                        }

                        // Only a readable port file together with a running service leads to a
                        // connection attempt.
                        if (gotXmlFP == true && this.EnsureRunningService() == true)
                        {
                            this.TRACE("Service Thread: Obtained Service Ports: " + this.FreePortsSrv.Port1.ToString() + " and " + this.FreePortsSrv.Port2.ToString());

                            // Both channels are reset before registering again. The service client
                            // is created on Port1 of the service pair, and the local server on the
                            // port returned by SinglePort.
                            Guid TempID = Guid.NewGuid();
                            RemotingClientSRV.ResetChannel();
                            RemotingServerSRV.ResetChannel();
                            RemotingClientSRV.RegisterRemoting(TempID.ToString());
                            RemotingServerSRV.RegisterRemotingObjects(XMLRemotingPortFile.SinglePort(), true, 20000, TempID.ToString());
                            RemotingObjectProviderSRV.PushActionEvent +=
                                new RemotingObjectProviderSRV.OnPushAction(RemotingObjectProviderSRV_PushActionEvent);
                            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "Starting remoting service client...", null);
                            provSrv = RemotingClientSRV.GetRemotingObjectProvider(this.FreePortsSrv.Port1.ToString());

                            // Work out if service is running...
                            RemotingSrvSession rss = new RemotingSrvSession(RemotingAction.PushObject, null);

                            RemotingThreadObjectSRV = new Thread(new ParameterizedThreadStart(RemotingThreadSRV));
                            RemotingThreadObjectSRV.Start(rss);
                            Thread.Sleep(100);

                            RemotingThreadObjectSRV.Join(5000);

                            if (RemotingThreadObjectSRV.IsAlive)
                            {
                                try
                                {
                                    RemotingThreadObjectSRV.Abort();
                                }
                                catch { }
                            }

                            if (rss.Result != null)
                            {
                                if ((int)rss.Result == tResult)
                                {
                                    this.ServiceRunning = true; // all ok
                                    this.ServiceFolderPermissionProblem = false;
                                }
                                else
                                    this.ServiceRunning = false; // reinit
                            }
                            else
                            {
                                this.ServiceRunning = false;
                            }
                        }
                        else
                        {
                            // No connection. When the port file could not be read although the
                            // service runs, the problem is taken to be folder access and is
                            // reported later as 4105.
                            this.ServiceRunning = false;

                            // is the service running?

                            if (gotXmlFP == false)
                            {
                                if (this.EnsureRunningService() == true)
                                {
                                    this.ServiceFolderPermissionProblem = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    this.ServiceRunning = false;
                    this.TRACE("Service Thread: EXCEPTION IN SERVICE THREAD: " + err.Message + ", " + err.StackTrace);
                }

                // 30 seconds between rounds, on top of the waits inside a round.
                System.Threading.Thread.Sleep(30000);
            }
        }

        /// <summary>
        /// Answers every action the service pushes to this process with Success, without acting on
        /// it.
        /// </summary>
        private object RemotingObjectProviderSRV_PushActionEvent(RemotingAction Action, object[] Parameters)
        {
            return ReturnResult.Success;
        }


        /// <summary>
        /// A status poll from the interface rebuilds the status and requests a push; the status
        /// arrives later through the push thread.
        /// </summary>
        private void RemotingObjectProvider_GetXMLStatusEventHandler()
        {
            this.WriteStatus("POLL");
        }

        /// <summary>
        /// Remoting Event Call When Action Push
        /// </summary>
        /// <param name="Action"></param>
        /// <param name="Parameters"></param>
        /// <returns></returns>
        private ReturnResult RemotingObjectProvider_PushActionEventHandler(RemotingAction Action, object[] Parameters)
        {
            // KillApp stops all activity and ends the process in the finally block. That block
            // runs before control leaves this method, so the process ends before Success reaches
            // the caller.
            if (Action == RemotingAction.KillApp)
            {
                try
                {
                    this.WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, -1, 52, null, null );
                    this.KillAllActivity();
                    return ReturnResult.Success;
                }
                finally
                {
                    System.Environment.Exit(0);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            else if (Action == RemotingAction.Ignore_Destination_Is_Missing)
            {
                // FoundOneSnapshotSuccess is reset on every module so earlier results are not
                // carried into the next pass, which now skips the destination checks.
                this.IgnoreDestNotExisting = true;

                // reset module failures if they were already encountered for main module
                foreach (ModuleManager m in this.ModuleManagerList)
                {
                    m.FoundOneSnapshotSuccess = false;
                }

                return ReturnResult.Success;
            }
            else if (Action == RemotingAction.StartMirroring)
            {         
                // Mirror start and stop only set flags here; SmallTimer_Tick acts on them at its
                // next tick.
                this.DoDriveMirrorCommand = true;
                return ReturnResult.Success;
            }
            else if (Action == RemotingAction.StopMirroring)
            {
                this.AbortMirroring = true;
                return ReturnResult.Success;
            }

            // Any other action is answered with Error.
            return ReturnResult.Error;
        }

        /// <summary>
        /// Remoting Event Call When XMLMaster Push
        /// </summary>
        private SortedList<string, int> RemotingObjectProvider_PushXMLMasterEventHandler(XMLMaster PassMaster)
        {
            // Master pushes are applied under WriteStatusLock, so a push from the status thread
            // cannot run at the same time. Any exception returns null to the remote caller.
            try
            {
                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "*** Attempting to take WriteStatusLock ***", null);

                lock (WriteStatusLock)
                {
                    return ReplyToPushXMLMaster(PassMaster);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Logging from a separate background thread lets ReplyToPushXMLMaster report errors while
        /// it holds RemotingErrorLock. The new thread waits for that lock, so its log line is
        /// written after the push has finished.
        /// </summary>
        private void SendErrorFromHandler(ErrorParams ErrorPar)
        {
            Thread ErrorThread = new Thread(new ParameterizedThreadStart(this.SendErrorFromHandlerThread));
            ErrorThread.IsBackground = true;
            ErrorThread.Start(ErrorPar);
        }


        private void SendErrorFromHandlerThread(Object _ErrorCode)
        {
            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "*** Attempting to take RemotingErrorLock ***", null);
            ErrorParams ErrorPar;

            lock (RemotingErrorLock)
            {
                ErrorPar = (ErrorParams)_ErrorCode;

                WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, ErrorPar.ModuleNumber, ErrorPar.ErrorCode, ErrorPar.ExtraInfo, null);
            }

            WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "*** Released RemotingErrorLock ***", null);
        }

        /// <summary>
        /// If we receive a push from the user when we are in the joblist,
        /// the push is cached and done shortly after the joblist has been
        /// completed.
        /// 
        /// It just makes sure the user has loaded the module.
        /// </summary>
        private void CheckCachedXMLMaster()
        {
            // Replays a deferred push. The master is read from the master file, not taken from the
            // pushed object, and modules named in ModulesToRestart get RestartModule again.
            // GetDocument returning false is its success case here. The flag and the name list are
            // cleared whether the replay ran or failed.
            if (PendingXMLMaster == true)
            {
                XMLMaster xm = new XMLMaster();
                Exception ex;
                DateTime dt;

                if (XMLMasterFile.GetDocument(ref xm, false, out dt, out ex) == false)
                {
                    foreach (XMLModule xmod in xm.ModuleList)
                    {
                        if (this.ModulesToRestart.Contains(xmod.ModuleName))
                            xmod.Action = ModuleActions.RestartModule;
                    }

                    ReplyToPushXMLMaster(xm);
                }
                else
                    TRACE("EXCEPTION WHEN GETTING CACHED XML MASTER: " + ex.Message + ", " + ex.StackTrace);

                PendingXMLMaster = false;
                ModulesToRestart.Clear();
            }
        }

        /// <summary>
        /// Activates a module to allow changes to be detected and copies made
        /// </summary>
        private SortedList<string, int> ReplyToPushXMLMaster(XMLMaster PassMaster)
        {
            // Applies a pushed master and returns one entry per module name: 1 for accepted, 0 for
            // failed. The local SortedList named xStatus hides the field of the same name, which
            // is why the field is written as this.xStatus below. SortedList.Add throws
            // ArgumentException for a module name that is already present.
            SortedList<string, int> xStatus = new SortedList<string, int>();


            // check whether we need to restart due to joblist
            bool SpecialHandlingNeeded = false;
            bool ModuleRestartNeeded = false;

            foreach (XMLModule xm in PassMaster.ModuleList)
            {
                if (xm.Action == ModuleActions.RestartModule)
                {
                    ModuleRestartNeeded = true;
                    break;
                }
            }

            // A push that adds or removes a module shifts the indexes a running job list holds,
            // so it waits for the job list as a restart does.
            if (this.JobList.Count > 0 && (PassMaster.ModuleList.Count != this.ModuleManagerList.Count ||
                this.ModuleManagerList.Exists(mm => !PassMaster.ModuleList.Exists(xm => xm.ModuleName == mm.InternalModule.ModuleName))))
                ModuleRestartNeeded = true;

            // A restart is deferred while a job list runs, or while any module is busy. A deferred
            // push answers 1 for every module without applying anything, sets PendingXMLMaster and
            // records which modules asked for a restart.
            if (ModuleRestartNeeded == true)
            {
                if (this.JobList.Count > 0)
                {
                    SpecialHandlingNeeded = true;
                }
                else
                {
                    // Any module that is not Ready, expecting new files or deactivated counts as
                    // busy, which defers the restart.
                    foreach (XMLStatusModule xs in this.xStatus.StatusList)
                    {
                        if (xs.Status != Status.Ready &&
                            xs.Status != Status.Expecting_new_files && xs.Status != Status.UNINITIALISED)
                        {
                            SpecialHandlingNeeded = true;
                            break;
                        }
                    }
                }

                if (SpecialHandlingNeeded == true)
                {
                    PendingXMLMaster = true;
                    
                    foreach (XMLModule xm in PassMaster.ModuleList)
                    {
                        if (xm.Action == ModuleActions.RestartModule &&
                            !this.ModulesToRestart.Contains(xm.ModuleName))
                        {
                            this.ModulesToRestart.Add(xm.ModuleName);
                        }

                        // This Add runs outside the try below, so a repeated module name here
                        // leaves the method and the event handler returns null.
                        xStatus.Add(xm.ModuleName, 1);
                    }

                    return xStatus;
                }
            }

            // no special handling
            try
            {
                // Both timers pause 2 seconds when they see this flag. The finally resets it on
                // every exit.
                this.InsideReplyToXMLMaster = true;

                this.WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "******** Reply to Push XML Master ********", null);

                // The pushed master replaces xMaster before any module is updated, so the drive
                // test below already uses the new destination settings.
                XMLMaster.Clone(ref PassMaster, ref this.xMaster);

                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "*** Attempting to take RemotingErrorLock ***", null);
            lock (RemotingErrorLock)
            {
                // Check for drive change
                    if (this.DestDrive != null && this.DestDrive.DeviceID != null && this.DestDrive.DeviceID != "")
                    {
                  
                        // Destination change test. The drive is kept when a UNC path is
                        // configured, when the master has no device ID, or when the serial number
                        // matches and the stored UNC path is empty or equal ignoring case.
                        // Otherwise the drive is looked up from the cache. A true result means it
                        // is not attached: error 1111 is reported, every module is answered with 1
                        // and the modules are left as they were.
                        if (!((this.xMaster.UNCBackupPath != null && this.xMaster.UNCBackupPath != "")
                            || (this.DestDrive.VolumeSerialNumber == this.xMaster.DeviceID
                                && (this.xMaster.DeviceUNC == null || this.xMaster.DeviceUNC == "" || string.Compare(Hardware.Pathing.GetUNCPath(this.DestDrive), this.xMaster.DeviceUNC, true) == 0))
                            || this.xMaster.DeviceID == null || this.xMaster.DeviceID == ""))
                        {
                            this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 39, null, null);

                            if (XMLFileUtilities.GetAttachedDriveFromCache(ref this.xMaster, ref this.DestDrive,
                                ref this.AllLogicalDrives) == true)
                            {
                                SendErrorFromHandler(new ErrorParams(1111, -1, ""));
                                foreach (XMLModule xmod in this.xMaster.ModuleList)
                                {
                                    xStatus.Add(xmod.ModuleName, 1);
                                }

                                return xStatus;
                            }
                        }
                    }
                    else
                    {
                        // No destination known yet: the method tries to resolve it now. The result
                        // is only logged, 51 when no drive is found and 41 when one is.
                        WriteToLog((int)Verbosity.Is_Low, MethodBase.GetCurrentMethod().Name, -1, 40, null, null);

                        if (XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, false) == false)
                        {
                            WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 51, null, null);
                        }
                        else
                        {
                            WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 41, null, null);
                        }
                    }

                // Existing managers are matched by name. A match copies the new module settings in
                // and recomputes every destination path, or clears them when no destination is
                // known. For any action other than NoEffect it also recomputes whether a source is
                // on a network drive. A manager with no match is marked for deletion.
                for (int n = 0; n < this.ModuleManagerList.Count; n++)
                {
                    bool FoundThis = false;

                    foreach (XMLModule xm in this.xMaster.ModuleList)
                    {
                            if (xm.ModuleName == this.ModuleManagerList[n].InternalModule.ModuleName)
                            {
                                FoundThis = true;
                                XMLModule.CopyModules(xm, ref this.ModuleManagerList[n].InternalModule);

                                if (this.DestDrive != null && this.DestDrive.DeviceID != null && this.DestDrive.DeviceID != "")
                                {
                                    if (DestDrive.FileSystem.StartsWith("FAT") || this.xMaster.DeviceIsNAS == true)
                                    {
                                        ModuleManagerList[n].IsBackupDeviceFAT = true;
                                    }
                                    else
                                    {
                                        ModuleManagerList[n].IsBackupDeviceFAT = false;
                                    }
                                    TRACE("Setting Backup Device is FAT = " + ModuleManagerList[n].IsBackupDeviceFAT.ToString());
                                    // Destination paths are recomputed for every include here, not
                                    // only the empty ones, since this push may have changed the
                                    // destination settings.
                                    foreach (XMLInclude xi in this.ModuleManagerList[n].InternalModule.IncludeList)
                                    {
                                        xi.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                            this.ModuleManagerList[n].InternalModule.ModuleName,
                                            xi,
                                            ref this.DestDrive,
                                            this.ModuleManagerList[n].InternalModule.SpecialFolder);
                                    }
                                }
                                else
                                {
                                    foreach (XMLInclude xi in this.ModuleManagerList[n].InternalModule.IncludeList)
                                    {
                                        xi.LatestDestPath = "";
                                    }
                                }

                                ModuleManagerList[n].UNCBackupPath = xMaster.UNCBackupPath;


                                if (xm.Action != ModuleActions.NoEffect)
                                {
                                    List<XMLInclude> tOldInclude = new List<XMLInclude>();
                                    XMLInclude xInclude;
                                    foreach (XMLInclude xi in this.ModuleManagerList[n].InternalModule.IncludeList)
                                    {
                                        xInclude = new XMLInclude();

                                        xInclude.Path = xi.Path;
                                        xInclude.LatestDestPath = xi.LatestDestPath;
                                        tOldInclude.Add(xInclude);
                                    }

                                    ModuleManagerList[n].IsSourceNetworkDrive = false;

                                    // The loop stops at the first include whose drive letter is a
                                    // network drive; otherwise the flag holds the result for the
                                    // last include.
                                    foreach (XMLInclude xdrive in tOldInclude)
                                    {
                                        ModuleManagerList[n].IsSourceNetworkDrive = IsThisNetworkDrive(xdrive.Path.Substring(0, 1));
                                        TRACE("Setting Source Device is Network Drive for " + ModuleManagerList[n].InternalModule.ModuleName + " = "
                                            + ModuleManagerList[n].IsSourceNetworkDrive.ToString());
                                        if (ModuleManagerList[n].IsSourceNetworkDrive == true)
                                            break;
                                    }
                                }

                                this.WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, n, 42, "(" + xm.Action + ")", null);

                                // Destination folder changes and FAT setting changes are turned
                                // into their detail-changed counterparts, and BreakJoblist stops a
                                // running pass so its modules are checked again.
                                if (xm.Action == ModuleActions.GlobalMasterChangeDestFolder)
                                {
                                    xm.Action = ModuleActions.DetailChangedExcludeKeep;
                                    this.ModuleManagerList[n].InternalModule.Action = ModuleActions.DetailChangedExcludeKeep;
                                    this.BreakJoblist = true;
                                }

                                if (xm.Action == ModuleActions.GlobalMasterFATSOOn)
                                {
                                    xm.Action = ModuleActions.DetailChanged;
                                    this.ModuleManagerList[n].InternalModule.Action = ModuleActions.DetailChanged;
                                    this.BreakJoblist = true;
                                }

                                // check includes

                                if (this.ModuleManagerList[n].InternalModule.IncludeList.Count < 1)
                                {
                                    // A module without includes is answered with 0 and reported as
                                    // 1113; the break leaves the name loop for this manager.
                                    xStatus.Add(this.ModuleManagerList[n].InternalModule.ModuleName, 0);
                                    SendErrorFromHandler(new ErrorParams(1113, n, "(" + xm.Action + ")"));
                                    break;
                                }
                                else
                                {
                                    WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, xm.ModuleName + " received action: " + xm.Action, null);

                                    // Activate returning false answers 0, and only a plain
                                    // Activate action also raises error 1112.
                                    if (this.ModuleManagerList[n].Activate(xm.Action) == true)
                                    {
                                        xStatus.Add(this.ModuleManagerList[n].InternalModule.ModuleName, 1);
                                        break;
                                    }
                                    else
                                    {
                                        xStatus.Add(this.ModuleManagerList[n].InternalModule.ModuleName, 0);
                                        if (xm.Action == ModuleActions.Activate)
                                        {
                                            SendErrorFromHandler(new ErrorParams(1112, n, "(" + xm.Action + ")"));
                                        }
                                        break;
                                    }
                                }
                            }
                    } // for each XMLMaster xm in PassMaster

                    // check if module was not sent - remove if so

                    if (FoundThis == false)
                    {
                        // Marked managers are removed after this loop by calling CheckRemovals
                        // until it reports nothing left, since each call removes one manager and
                        // shifts the indexes.
                        this.ModuleManagerList[n].MarkForDeletion = true;
                    }

                } // for each ModuleManager

                // remove the modules
                do
                {
                    
                }
                while(CheckRemovals() == true);


                // check for added modules

                for (int x = 0; x < this.xMaster.ModuleList.Count; x++)
                {
                    // Modules present in the master but missing from ModuleManagerList are
                    // created, appended at the end, given network, FAT and destination settings,
                    // wired to WhService_StatusChanged and activated. Being appended, a new
                    // manager's index can differ from its position in xMaster.ModuleList.
                    bool WeHaveThis = false;
                    
                    foreach (ModuleManager mm in this.ModuleManagerList)
                    {
                        if (mm.InternalModule.ModuleName == this.xMaster.ModuleList[x].ModuleName)
                        {
                            WeHaveThis = true;
                            break;
                        }
                    }

                    if (WeHaveThis == false)
                    {
                        XMLModule xmod = new XMLModule();
                        XMLModule.CopyModules(this.xMaster.ModuleList[x], ref xmod);

                        // The copy gives the new manager a module object separate from the one
                        // held in xMaster.
                        this.ModuleManagerList.Add(new ModuleManager(xmod, this.xMaster.LogTraces));

                        List<XMLInclude> tOldInclude = new List<XMLInclude>();
                        XMLInclude xInclude;
                        foreach (XMLInclude xi in this.ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.IncludeList)
                        {
                            xInclude = new XMLInclude();

                            xInclude.Path = xi.Path;
                            xInclude.LatestDestPath = xi.LatestDestPath;
                            tOldInclude.Add(xInclude);
                        }

                        ModuleManagerList[this.ModuleManagerList.Count - 1].IsSourceNetworkDrive = false;

                        foreach (XMLInclude xdrive in tOldInclude)
                        {
                            ModuleManagerList[this.ModuleManagerList.Count - 1].IsSourceNetworkDrive = IsThisNetworkDrive(xdrive.Path.Substring(0, 1));
                            TRACE("Setting Source Device is Network Drive for " + ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.ModuleName + " = "
                                + ModuleManagerList[this.ModuleManagerList.Count - 1].IsSourceNetworkDrive.ToString());
                            if (ModuleManagerList[this.ModuleManagerList.Count - 1].IsSourceNetworkDrive == true)
                                break;
                        }


                        if (this.DestDrive != null && this.DestDrive.DeviceID != null && this.DestDrive.DeviceID != "")
                        {
                            if (DestDrive.FileSystem.StartsWith("FAT") || this.xMaster.DeviceIsNAS == true)
                            {
                                ModuleManagerList[this.ModuleManagerList.Count - 1].IsBackupDeviceFAT = true;
                            }
                            else
                            {
                                ModuleManagerList[this.ModuleManagerList.Count - 1].IsBackupDeviceFAT = false;
                            }
                            TRACE("Setting Backup Device is FAT = " + ModuleManagerList[this.ModuleManagerList.Count - 1].IsBackupDeviceFAT.ToString());
                            foreach (XMLInclude xi in this.ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.IncludeList)
                            {
                                xi.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                    this.ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.ModuleName,
                                    xi,
                                    ref this.DestDrive,
                                    this.ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.SpecialFolder);
                            }
                        }
                        else
                        {
                            foreach (XMLInclude xi in this.ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.IncludeList)
                            {
                                xi.LatestDestPath = "";
                            }
                        }

                        ModuleManagerList[this.ModuleManagerList.Count - 1].UNCBackupPath = xMaster.UNCBackupPath;

                        this.WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, this.ModuleManagerList.Count - 1, 43, null, null);
                        // This subscription routes the module's status changes into the log and
                        // the status push.
                        this.ModuleManagerList[this.ModuleManagerList.Count - 1].StatusChangedEvent +=
                            new OnStatusChanged(this.WhService_StatusChanged);

                        WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, xMaster.ModuleList[x].ModuleName + " received action: " + xMaster.ModuleList[x].Action, null);

                        if (this.ModuleManagerList[this.ModuleManagerList.Count - 1].Activate(this.xMaster.ModuleList[x].Action) == true)
                        {
                            xStatus.Add(this.ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.ModuleName, 1);
                        }
                        else
                        {
                            xStatus.Add(this.ModuleManagerList[this.ModuleManagerList.Count - 1].InternalModule.ModuleName, 0);
                            if (this.xMaster.ModuleList[x].Action == ModuleActions.Activate)
                            {
                                SendErrorFromHandler(new ErrorParams(1112, this.ModuleManagerList.Count - 1, "(" + xMaster.ModuleList[x].Action + ")"));
                            }
                        }
                    }
                }

                WriteToLog((int)Verbosity.Is_Is_Verbose, MethodBase.GetCurrentMethod().Name, -1, -1, "*** Released RemotingErrorLock ***", null);
            }// RemotingErrorLock
            }
            catch (Exception err)
            {
                TRACE("EXCEPTION: " + err.Message + ", " + err.StackTrace);
            }
            finally
            {
                // Reset on every exit, the early return after error 1111 included.
                this.InsideReplyToXMLMaster = false;
            }

            return xStatus;
        }

        /// <summary>
        /// Checks if the drive is a network drive.
        /// Adds drives not yet known to the drive list
        /// </summary>
        /// <param name="DriveLetter"></param>
        /// <returns></returns>
        private bool IsThisNetworkDrive(string DriveLetter)
        {
            // Returns whether a drive letter belongs to a network drive. The cache is searched
            // first with StartsWith, which is case-sensitive, so "d" does not match "D:". An
            // unknown drive is queried; GetSingleLogicalDrive returning false is the success case
            // here, and the drive is then added to the cache. A failed query counts as not a
            // network drive.
            foreach (LogicalDrive ld in AllLogicalDrives)
            {
                if (ld.DeviceID.StartsWith(DriveLetter))
                {
                    if (ld.DriveTypeID == DriveTypes.NetworkDrive)
                    {
                        FTRACE("FOUND NETWORK SOURCE DRIVE: " + DriveLetter);
                        return true;
                    }
                    else
                    {
                        return false; // not network drive; already recorded
                    }
                }                        
            }

            FTRACE("CANNOT FIND DRIVE IN LIST: " + DriveLetter);

            LogicalDrive tmpD = new LogicalDrive();

            if (Hardware.GetSingleLogicalDrive(ref tmpD, DriveLetter) == false)
            {
                AllLogicalDrives.Add(tmpD);

                if (tmpD.DriveTypeID == DriveTypes.NetworkDrive)
                {
                    FTRACE("FOUND NETWORK SOURCE DRIVE: " + DriveLetter);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                FTRACE("CANNOT GET SINGLE LOGICAL DRIVE: " + DriveLetter);
                return false;
            }
        }


        /// <summary>
        /// Builds a new drive list and swaps it in under the lock, so code still holding the old
        /// list keeps an unchanged copy. Exceptions are traced through FTRACE, without the
        /// LogTraces test.
        /// </summary>
        private void CheckAllNetworkDrivesThread()
        {
                try
                {
                    lock (this.CheckNetworkDrivesThreadLock)
                    {
                        List<LogicalDrive> csList = new List<LogicalDrive>();
                        Hardware.GetLogicalDrivesNoTimeout(ref csList);
                        this.AllLogicalDrives = csList;
                    }
                }
                catch (Exception err)
                {
                    FTRACE("Exception in CheckallNetworkDrivesThread: " + err.Message + ", " + err.StackTrace);
                }

                TRACE("Finished checking all drives");
        }

        /// <summary>
        /// Runs the same refresh on a background thread, so WormTimer_Tick does not wait for the
        /// drive enumeration.
        /// </summary>
        private void CheckAllNetworkDrives()
        {
            TRACE("Checking all drives");
            Thread t = new Thread(new ThreadStart(CheckAllNetworkDrivesThread));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Returns the percentage of free space on the backup drive
        /// </summary>
        /// <returns>Percentage 0 to 100</returns>
        private int GetPercentFree()
        {
            // Percentage rounded up: 500 free of 1000 gives 50, and 3 free of 1000 gives
            // Ceiling(0.3) = 1. Only a free value of 0 gives 0, which triggers the low-space
            // warning in WormTimer_Tick. A missing drive, an empty or zero size and any parse
            // error all give 100.
            try
            {
                if (this.DestDrive != null && DestDrive.Size != "0" && DestDrive.Size != null && DestDrive.Size != "")
                {
                    int retVal = (int)Math.Ceiling(((Double.Parse(this.DestDrive.FreeSpace)
                        / Double.Parse(this.DestDrive.Size) * 100)));
                    return retVal;
                }
                else
                    return 100;
            }
            catch
            {
                return 100;
            }
        }



        /// <summary>
        /// Stops a running pass, discards every module, waits about four seconds in total around
        /// the final log line and closes the error log. It runs before the process exits, so every
        /// failure is ignored.
        /// </summary>
        private void KillAllActivity()
        {
            try
            {
                this.BreakJoblist = true;

                if (this.ModuleManagerList != null)
                {
                    foreach (ModuleManager m in this.ModuleManagerList)
                    {
                        m.Discard(false);
                    }
                }

                this.BreakJoblist = true;

                Thread.Sleep(2000);

                WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, -1, 55, null, null);

                Thread.Sleep(2000);

                this.ErrorLog.FileClose();
            }
            catch { }
        }


        /// <summary>
        /// Archives old logs in order to not overwrite them
        /// and removes other files from the master folder.
        /// </summary>
        private void DeleteOldLogs()
        {
            // Runs once at start. Log-type files in the master folder are copied into the archive
            // folder as <name>-<time>.dat and then deleted. Master files, .dat files and a list of
            // known files are kept, and everything else is deleted. When the archive already holds
            // more than 100 files, they are moved into a new timestamped subfolder and every other
            // subfolder is deleted, so only the newest batch remains.
            try
            {
                DirectoryInfo di = new DirectoryInfo(XMLMasterFile.GetMasterPath());

                FileInfo[] fi = di.GetFiles();
               
                foreach (FileInfo f in fi)
                {
                    // Files whose names start with the master file name, and its .bin counterpart,
                    // are always kept.
                    if (f.Name.StartsWith(XMLMasterFile.GetMasterFileName()) || f.Name ==
                        XMLMasterFile.GetMasterFileName().Replace(".xml", ".bin"))
                        continue;

                    if (f.Name == ProductBrandManager.ERROR_LOG ||
                        f.Name == FileNames.Default.SYSCONTLOG + ".old" ||
                        f.Name == FileNames.Default.SERVICE_LOG ||
                        f.Name == FileNames.Default.UILOG_FILE + ".old" ||
                        f.Name.EndsWith(FileNames.Default.MODULE_ERRORLOG) ||
                        f.Name == FileNames.Default.VSS_ERRORLOG)
                    {
                        if (!Directory.Exists(XMLMasterFile.GetMasterPath() + "\\" +
                            FileNames.Default.ARCHIVE_DIR))
                        {
                            Directory.CreateDirectory(XMLMasterFile.GetMasterPath() + "\\" +
                                FileNames.Default.ARCHIVE_DIR);
                        }
                        else
                        {
                            DirectoryInfo di1 = new DirectoryInfo(XMLMasterFile.GetMasterPath() + "\\" +
                            FileNames.Default.ARCHIVE_DIR);
                            FileInfo[] fi2 = di1.GetFiles();

                            if (fi2.Length > 100)
                            {
                                // DateTime.ToString() uses the current culture; '/' and ':' are
                                // replaced so the result can serve as a folder name.
                                string destinationPath = DateTime.Now.ToString();
                                destinationPath = destinationPath.Replace('/', '-');
                                destinationPath = destinationPath.Replace(':', '-');
                                destinationPath = XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.ARCHIVE_DIR + "\\" + destinationPath;

                                Directory.CreateDirectory(destinationPath);

                                foreach (FileInfo f1 in fi2)
                                {
                                    f1.MoveTo(destinationPath + "\\" + f1.Name);
                                }

                                DirectoryInfo di2 = new DirectoryInfo(XMLMasterFile.GetMasterPath() + "\\" +
                                    FileNames.Default.ARCHIVE_DIR);
                                DirectoryInfo[] fi3 = di2.GetDirectories();

                                List<string> whereLess = new List<string>();
                                foreach (DirectoryInfo d1 in fi3)
                                {
                                    if (d1.FullName == destinationPath) continue;
                                    whereLess.Add(d1.FullName);
                                }

                                foreach (string s1 in whereLess)
                                {
                                    Directory.Delete(s1, true);
                                }
                            }
                        }

                        string dest = DateTime.Now.ToString();
                        dest = dest.Replace('/', '-');
                        dest = dest.Replace(':', '-');

                        dest = dest + ".dat";

                        if (!Directory.Exists(XMLMasterFile.GetMasterPath() + "\\" +
                                FileNames.Default.ARCHIVE_DIR))
                        {
                            Directory.CreateDirectory(XMLMasterFile.GetMasterPath() + "\\" +
                                FileNames.Default.ARCHIVE_DIR);
                        }

                        dest = XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.ARCHIVE_DIR
                            + "\\" + f.Name + "-" + dest;

                        // Copy first, then delete: a file that is locked stays in place while its
                        // archive copy is still made, and the failed delete is ignored.
                        File.Copy(f.FullName, dest, true);

                        try
                        {
                            File.Delete(f.FullName);
                        }
                        catch
                        {
                        }
                        
                        continue;
                    }
                    else
                    {
                        bool keepIt = false;

                        if (f.Name.EndsWith(".dat"))
                            keepIt = true;

                        if (f.Name == "DefaultExcludes.txt" ||
                            f.Name.StartsWith("DebugTraces", StringComparison.OrdinalIgnoreCase) ||
                            f.Name == "PushObject.xml" ||
                            f.Name == FileNames.Default.SYSCONTLOG ||
                            f.Name == FileNames.Default.SERVICE_LOG ||
                            f.Name == FileNames.Default.UILOG_FILE ||
                            f.Name == FileNames.Default.VSS_ERRORLOG ||
                            f.Name.Equals("altscrn.dat", StringComparison.OrdinalIgnoreCase) ||
                            f.Name.Equals("altdlsrc.dat", StringComparison.OrdinalIgnoreCase) ||
                            f.Name.Equals(FileNames.Default.FILECOUNTS, StringComparison.OrdinalIgnoreCase))
                        {
                            keepIt = true;
                        }

                        if (!keepIt)
                        {
                            File.Delete(f.FullName);
                        }
                    }   
                }
            }
            catch (Exception err)
            {
                this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1002, null, err);
            }
            finally
            {
                // ErrorLog is opened here on every outcome, shared for reading so other programs
                // can read it while the engine writes.
                this.ErrorLog.FileOpen(true, FileAccess.Write, FileShare.Read);
            }
        }

        /// <summary>
        /// Removes the first manager marked for deletion and returns true, or returns false when
        /// none is marked. It removes one per call because removal shifts the indexes. The log line
        /// is written before removal, so ModuleNumber n still names the right module.
        /// </summary>
        private bool CheckRemovals()
        {
            for (int n = 0; n < this.ModuleManagerList.Count; n++)
            {
                if (this.ModuleManagerList[n].MarkForDeletion == true)
                {
                    this.ModuleManagerList[n].Activate(ModuleActions.Delete);
                    this.ModuleManagerList[n].Discard(true);
                    this.WriteToLog((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, n, 45, null, null);
                    this.ModuleManagerList.Remove(this.ModuleManagerList[n]);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Carries out the sync plan. Keys ending in a backslash are whole folders copied by
        /// Win32RawCopyDirectorySync, which updates Processed and progress itself; other keys are
        /// single files. A folder failure or an abort ends the run with Error, while a failed file
        /// is recorded and skipped.
        /// </summary>
        private ReturnResult SyncProcessInstructions(SortedDictionary<string, string> SyncInstructions, List<string> Errors, long TotalSize)
        {
            try
            {
                long Processed = 0;

                foreach (KeyValuePair<string, string> sInst in SyncInstructions)
                {
                    if (this.AbortMirroring == true)
                    {
                        Errors.Add(DateTime.Now.ToString() + ":  Synchronization stopped by user");
                        return ReturnResult.Error;
                    }

                    if (sInst.Key.EndsWith("\\") == true)
                    {
                        if (WhCopyUtilities.Win32RawCopyDirectorySync(sInst.Key, sInst.Value, ref Processed, ref this.MirrorProgress,
                            ref this.MirrorFile, ref this.AbortMirroring, TotalSize, Errors) == ReturnResult.Error)
                        {
                            return ReturnResult.Error;
                        }
                    }
                    else
                    {
                        try
                        {
                            Processed += WhCopyUtilities.Win32GetFileSize(sInst.Key);
                            this.MirrorFile = sInst.Key;
                            WhCopyUtilities.FileSafeCopy(sInst.Key, sInst.Value, "");

                            // Progress is bytes processed over the planned total: 50 MB done of
                            // 200 MB gives 25.
                            this.MirrorProgress = (int)System.Math.Round((double)(((double)Processed / (double)TotalSize) * 100), 0);
                        }
                        catch (Exception err)
                        {
                            Errors.Add(DateTime.Now.ToString() + ":  Cannot sync file: " + sInst.Key + ": " + err.Message);
                        }
                    }
                }

                return ReturnResult.Success;
            }
            catch (Exception xerr)
            {
                Errors.Add(DateTime.Now.ToString() + ":  Error while syncing changes: " + xerr.Message);
                return ReturnResult.Error;
            }
        }

        /// <summary>
        /// Recursive scan that fills SyncInstructions with source-to-mirror copies and deletes
        /// mirror entries that no longer exist in the source. FileCount is the total counted
        /// beforehand and is used only for progress; TotalSize accumulates the bytes to copy. The
        /// abort flag is tested before each file and folder step.
        /// </summary>
        private ReturnResult SyncRedundantDriveScanChanges(string Source, string Destination, ref long FileCount, ref long ProcessedFiles, 
            ref long TotalSize, SortedDictionary<string, string> SyncInstructions, bool FATDrive, List<string> Errors)
        {
            if (this.AbortMirroring == true)
            {
                Errors.Add(DateTime.Now.ToString() + ":  Synchronization stopped by user");
                return ReturnResult.Error;
            }

            try
            {
                Source = WhCopyUtilities.AddFinalSlashToPath(Source);

                Destination = WhCopyUtilities.AddFinalSlashToPath(Destination);

                bool InDestinationFolder;
                List<string> SubFolders;
                List<string> SubFiles;
                List<string> DestinationSubFolders;
                List<string> DestinationSubFiles;
                string MirroredFile;
                DateTime sTime;
                DateTime dTime;
                long sSize, dSize;
                bool forceUpdate;
                double sSeconds;
                bool isDST;
                double numIntervals;
                int iIntervals = 1;
                double pSecs;

                // A source folder that does not exist has nothing to mirror and counts as success.
                if (WhCopyUtilities.DirectoryExists(Source) == false)
                {
                    return ReturnResult.Success;
                }

                InDestinationFolder = false;

                SubFolders = WhCopyUtilities.Win32GetDirectories(Source);
                SubFiles = WhCopyUtilities.Win32GetFilePattern(Source, "*");

                DestinationSubFolders = null;
                DestinationSubFiles = null;

                if (WhCopyUtilities.DirectoryExists(Destination) == true)
                {
                    InDestinationFolder = true;
                    DestinationSubFolders = WhCopyUtilities.Win32GetDirectories(Destination);
                    DestinationSubFiles = WhCopyUtilities.Win32GetFilePattern(Destination, "*");
                }

                if (InDestinationFolder == true)
                {
                    // Mirror folder exists: compare file by file. Missing mirror files are queued,
                    // and existing ones are compared by time and size below. Matched names are
                    // taken out of DestinationSubFiles, so only files absent from the source
                    // remain there for deletion.
                    foreach (string f in SubFiles)
                    {
                        if (this.AbortMirroring == true)
                        {
                            Errors.Add(DateTime.Now.ToString() + ":  Synchronization stopped by user");
                        return ReturnResult.Error;
                        }

                        ProcessedFiles++;
                        this.MirrorProgress = (int)System.Math.Round((double)(((double)ProcessedFiles / (double)FileCount) * 100), 0);

                        MirroredFile = Destination + WhCopyUtilities.PathGetFileName(f);

                        if (WhCopyUtilities.FileExists(MirroredFile) == false)
                        {
                            TotalSize += WhCopyUtilities.Win32GetFileSize(f);
                            SyncInstructions.Add(f, MirroredFile);
                        }
                        else
                        {
                            sSize = 0;
                            dSize = 0;
                            sTime = WhCopyUtilities.GetFileLastModTimeWrapper(f);
                            dTime = WhCopyUtilities.GetFileLastModTimeWrapper(MirroredFile);

                            // Times are cut to whole seconds, and differences of up to 2 seconds
                            // count as equal.
                            sTime = new DateTime(sTime.Year, sTime.Month, sTime.Day, sTime.Hour, sTime.Minute, sTime.Second);
                            dTime = new DateTime(dTime.Year, dTime.Month, dTime.Day, dTime.Hour, dTime.Minute, dTime.Second);

                            forceUpdate = false;

                            sSeconds = System.Math.Abs(sTime.Subtract(dTime).TotalSeconds);

                            if (sSeconds > 2)
                            {                                
                                // Above 90100 seconds a copy is forced. Below that, a difference
                                // within 2 seconds of a whole number of half hours is judged by
                                // size alone: 3601 s is 2 intervals with 1 s left, so the sizes
                                // decide. 2700 s rounds to 2 intervals, since Math.Round rounds
                                // 1.5 to even, leaving -900 s, so the file is copied.
                                if (sSeconds > 90100)
                                {
                                    forceUpdate = true;
                                }
                                else
                                {
                                    isDST = false;

                                    numIntervals = ((double)sSeconds / (double)1800);
                                    iIntervals = (int) Math.Round(numIntervals, 0);

                                    pSecs = sSeconds - ((double)iIntervals * (double)1800);

                                    if (System.Math.Abs(pSecs) <= 2)
                                        isDST = true;

                                    if (isDST == true)
                                    {
                                        sSize = WhCopyUtilities.Win32GetFileSize(f);
                                        dSize = WhCopyUtilities.Win32GetFileSize(MirroredFile);

                                        if (sSize != dSize)
                                            forceUpdate = true;
                                    }
                                    else
                                    {
                                        forceUpdate = true;
                                    }
                                }
                            }

                            if (forceUpdate == true)
                            {
                                // sSize is read only on the size path; otherwise the size is read
                                // here.
                                if (sSize != 0)
                                {
                                    TotalSize += sSize;
                                }
                                else
                                {
                                    TotalSize += WhCopyUtilities.Win32GetFileSize(f);
                                }
                                SyncInstructions.Add(f, MirroredFile);
                            }

                            // Linear search for the mirror file's full path; the match is removed
                            // after the search ends, not during it.
                            bool hasTheDestinationBeenChecked = false;
                            int WhereisIt = 0;

                            foreach (string d in DestinationSubFiles)
                            {
                                if (MirroredFile == d)
                                {
                                    hasTheDestinationBeenChecked = true;
                                    break;
                                }

                                WhereisIt++;
                            }

                            if (hasTheDestinationBeenChecked == true)
                                DestinationSubFiles.RemoveAt(WhereisIt);

                        } // else FileExists
                    } //foreach file

                }
                else
                {
                    // Mirror folder missing: the whole source folder is queued as one folder copy,
                    // unless an already queued key appears inside Source, ignoring case, as when
                    // C:\A\ is queued and C:\A\B\ is being scanned. Its files are still counted
                    // and sized for progress.
                    bool haveWeOptimised = false;

                    foreach (KeyValuePair<string, string> sInst in SyncInstructions)
                    {
                        if (Source.IndexOf(sInst.Key, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            haveWeOptimised = true;
                            break;
                        }
                    }

                    if (haveWeOptimised == false)
                    {
                        SyncInstructions.Add(Source, Destination);
                    }

                    foreach (string f in SubFiles)
                    {
                        if (this.AbortMirroring == true)
                        {
                            Errors.Add(DateTime.Now.ToString() + ":  Synchronization stopped by user");
                            return ReturnResult.Error;
                        }

                        ProcessedFiles++;
                        this.MirrorProgress = (int)System.Math.Round((double)(((double)ProcessedFiles / (double)FileCount) * 100), 0);

                        TotalSize += WhCopyUtilities.Win32GetFileSize(f);
                    }
                } // !InDestinationFolder


                // Subfolders are scanned recursively against the matching mirror subfolder; the
                // first Error returned stops the whole scan.
                foreach (string f in SubFolders)
                {
                    if (f != "." && f != ".." && SyncRedundantDriveScanChanges(f, Destination + WhCopyUtilities.PathGetFileName(f),
                        ref FileCount, ref ProcessedFiles, ref TotalSize, SyncInstructions, FATDrive, Errors) == ReturnResult.Error)
                    {
                        return ReturnResult.Error;
                    }
                }

                // Extra mirror folders and files, those whose name has no source counterpart, are
                // deleted. Failed folder deletes and file delete exceptions are recorded without
                // stopping the scan.
                if (InDestinationFolder == true)
                {
                    foreach (string f in DestinationSubFolders)
                    {
                        if (this.AbortMirroring == true)
                        {
                            Errors.Add(DateTime.Now.ToString() + ":  Synchronization stopped by user");
                            return ReturnResult.Error;
                        }

                        if (WhCopyUtilities.DirectoryExists(Source + WhCopyUtilities.PathGetFileName(f)) == false)
                        {
                            if (WhCopyUtilities.Win32DeleteDirectory(f) == ReturnResult.Error)
                            {
                                Errors.Add(DateTime.Now.ToString() + ":  Cannot delete directory: " + f);
                            }
                        }
                    }


                    foreach (string f in DestinationSubFiles)
                    {
                        if (this.AbortMirroring == true)
                        {
                            Errors.Add(DateTime.Now.ToString() + ":  Synchronization stopped by user");
                            return ReturnResult.Error;
                        }

                        if (WhCopyUtilities.FileExists(Source + WhCopyUtilities.PathGetFileName(f)) == false)
                        {
                            try
                            {
                                WhCopyUtilities.FileDelete(f);
                            }
                            catch (Exception exs)
                            {
                                Errors.Add(DateTime.Now.ToString() + ":  Cannot delete file: " + f + ": " + exs.Message);
                            }
                        }
                    }
                }

                return ReturnResult.Success;
            }
            catch (Exception err)
            {
                Errors.Add(DateTime.Now.ToString() + ":  Error while scanning for changes: " + err.Message);
                return ReturnResult.Error;
            }
        }

        /// <summary>
        /// Check for patch document. If not found, presume patch
        /// is required to move backup into correct folders.
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <returns></returns>
        public bool IsPatchRequired(string SourcePath)
        {
            // Patch002.dat under the data patches folder marks the patch as done; its absence, or
            // any error, means the patch is still required. The trace is forced by raising
            // LogTraces to 1 and restoring it afterwards.
            try
            {
                string PatchFile;

                PatchFile = SourcePath + ProductBrandManager.FENRIRO_SUBDIR + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.PATCHES_DIR + "\\Patch002.dat";

                if (WhCopyUtilities.FileExists(PatchFile) == true) //Patch Complete
                    return (false);
            }
            catch (Exception err)
            {
                int tLevel = this.xMaster.LogTraces;

                this.xMaster.LogTraces = 1;

                TRACE("Cannot Check IsPatchRequired.  EXCEPTION: " + err.Message + " STACK TRACE: " + err.StackTrace);
                
                this.xMaster.LogTraces = tLevel;
            }

            return (true);
        }

        /// <summary>
        /// Creates the patches folder if needed and an empty Patch002.dat. The StreamWriter is
        /// disposed at once, so only the empty file remains.
        /// </summary>
        public ReturnResult RegisterPatchComplete(string SourcePath)
        {
            try
            {
                string PatchDir;
                string PatchFile;

                PatchDir = SourcePath + ProductBrandManager.FENRIRO_SUBDIR  + "\\" + FileNames.Default.DATA_DIR + "\\" + FileNames.Default.PATCHES_DIR;
                PatchFile = PatchDir + "\\Patch002.dat";

                if (WhCopyUtilities.DirectoryExists(PatchDir) == false)
                {
                    WhCopyUtilities.CreateDirectories(PatchDir);
                }

                if (WhCopyUtilities.FileExists(PatchFile) == false)
                {
                    StreamWriter sw = File.CreateText(PatchFile);
                    sw.Dispose();
                    sw.Close();
                    sw = null;
                }
            }
            catch (Exception xerr)
            {
                int tLevel = this.xMaster.LogTraces;

                this.xMaster.LogTraces = 1;

                TRACE("Cannot RegisterPatchComplete.  EXCEPTION: " + xerr.Message + " STACK TRACE: " + xerr.StackTrace);

                this.xMaster.LogTraces = tLevel;

                return ReturnResult.Error;
            }

            return ReturnResult.Success;
        }

        /// <summary>
        /// Runs only when a redundant destination folder is configured. If the mirror folder exists
        /// under the main destination folder name, it is moved under the redundant folder name. The
        /// patch is then registered as complete, even when there was nothing to move.
        /// </summary>
        private void ApplySyncPatch(string NewProcessName, string SourcePath)
        {
            if (xMaster.rDestinationFolder != "")
            {      
                try
                {
                    string DirA;

                    DirA = WhCopyUtilities.AddFinalSlashToPath(xMaster.rUNCPath) +
                    (this.xMaster.DestinationFolder != "" ? this.xMaster.DestinationFolder + "\\" : "")
                        + ProductBrandManager.ROOT_DEST + "\\" + NewProcessName + "_" + xMaster.ProcessID + "\\";

                    if (System.IO.Directory.Exists(DirA))
                    {
                        string sourceDir;
                        string destDir;

                        sourceDir = WhCopyUtilities.AddFinalSlashToPath(xMaster.rUNCPath) +
                        (this.xMaster.DestinationFolder != "" ? this.xMaster.DestinationFolder + "\\" : "")
                            + ProductBrandManager.ROOT_DEST + "\\" + NewProcessName + "_" + xMaster.ProcessID + "\\";

                        destDir = WhCopyUtilities.AddFinalSlashToPath(xMaster.rUNCPath) + xMaster.rDestinationFolder + "\\" + ProductBrandManager.ROOT_DEST + "\\"
                            + NewProcessName + "_" + xMaster.ProcessID + "\\";

                        // Directory.Move fails when its target exists, so the parent chain is
                        // created and the leaf folder removed again before the move.
                        if (sourceDir != destDir)
                        {
                            WhCopyUtilities.CreateDirectories(destDir);
                            System.IO.Directory.Delete(destDir);
                            System.IO.Directory.Move(sourceDir, destDir);
                        }
                    }

                    RegisterPatchComplete(SourcePath);
                }
                catch (Exception perr)
                {
                    int tLevel = this.xMaster.LogTraces;

                    this.xMaster.LogTraces = 1;

                    TRACE("Exception in Applying Sync Patch: " + perr.Message + ", " + perr.StackTrace);

                    this.xMaster.LogTraces = tLevel;
                }
            }
        }

        /// <summary>
        /// Mirrors the backup folder to the redundant drive or UNC share. It derives source and
        /// mirror paths, checks that the mirror can be written, scans and copies, then stores in
        /// the mirror a master that names the mirror as its own destination. The finally block
        /// records errors, the last successful sync and a summary entry on every outcome.
        /// </summary>
        private void SyncRedundantDrive(LogicalDrive RedundantDestDrive)
        {
            string SourcePath = "";
            string DestPath = "";
            List<string> Errors = new List<string>();
            bool FoundError = false;
            // This local StartTime hides the field of the same name; the sync duration is measured
            // from it.
            DateTime StartTime = DateTime.Now;
            
            try
            {
                // Work this out            
                string tLatestDestPath = ModuleManagerList[0].InternalModule.IncludeList[0].LatestDestPath;

                if (tLatestDestPath == "")
                    tLatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                        ModuleManagerList[0].InternalModule.ModuleName,
                        ModuleManagerList[0].InternalModule.IncludeList[0],
                        ref this.DestDrive,
                        ModuleManagerList[0].InternalModule.SpecialFolder);

                // The source is the first module's destination path without its last three
                // segments. E:\Root\PC_7\Docs\Set splits into five parts, the loop takes the first
                // two, and the result is E:\Root\.
                char[] sep = { '\\' };
                string[] pa = tLatestDestPath.Split(sep);
                for (int dd = 0; dd < pa.Length - 3; dd++)
                {
                    SourcePath = SourcePath + pa[dd] + "\\";
                }

                // Make path for destination...
                string ProcessName;

                // The process name loses everything up to its first backslash and is cut to six
                // characters, so WORKGRP\MACHINE01 becomes MACHIN. With the process ID appended,
                // it names the mirror folder.
                if (xMaster.ProcessName.IndexOf('\\') > -1)
                    ProcessName = xMaster.ProcessName.Substring(xMaster.ProcessName.IndexOf('\\') + 1);
                else
                    ProcessName = xMaster.ProcessName;

                if (ProcessName.Length > 6)
                    ProcessName = ProcessName.Substring(0, 6);
                
                // Without a redundant UNC path, the mirror is built from the redundant drive's
                // device ID, the optional redundant folder, ROOT_DEST and then name_ID.
                if (xMaster.rUNCPath == "")
                {
                    DestPath = RedundantDestDrive.DeviceID
                        + "\\" + (xMaster.rDestinationFolder != "" ? xMaster.rDestinationFolder + "\\" : "") + ProductBrandManager.ROOT_DEST +
                        "\\" + ProcessName + "_" + xMaster.ProcessID + "\\";
                }
                else
                {
                    // For a UNC mirror, a required patch first moves an existing mirror folder
                    // before the path is used.
                    if (IsPatchRequired(SourcePath) == true)
                    {
                        ApplySyncPatch(ProcessName, SourcePath);
                    }

                    DestPath =
                    WhCopyUtilities.AddFinalSlashToPath(xMaster.rUNCPath) +
                    (xMaster.rDestinationFolder != "" ? xMaster.rDestinationFolder + "\\" : "") + ProductBrandManager.ROOT_DEST +
                        "\\" + ProcessName + "_" + xMaster.ProcessID + "\\";
                }

                bool isFAT = false;
                bool isExFAT = false;

                Exception x = new Exception();

                // This probe on the source is run for its FAT output; its return value is not
                // tested.
                WhCopyUtilities.CanWriteToPath(SourcePath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out isFAT, out x, false);

                if (WhCopyUtilities.CheckDirectory(DestPath) == false)
                {
                    Errors.Add(DateTime.Now.ToString() + ":  Cannot write to redundant drive! Please check your permissions.");
                    TRACE("Cannot write to redundant drive! Please check your permissions.");
                    FoundError = true;
                    return;
                }

                x = new Exception();

                if (WhCopyUtilities.CanWriteToPath(DestPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out isExFAT, out x, false) == false)
                {
                    Errors.Add(DateTime.Now.ToString() + ":  Cannot write to redundant drive! Please check your permissions.");
                    TRACE("Cannot write to redundant drive! Please check your permissions.");
                    FoundError = true;
                    return;
                }

                // FAT and NAS sources set isFAT, and a mirror drive whose file system is exactly
                // "FAT" sets isExFAT. Either one is passed to the scan as FATDrive.
                if (DestDrive.FileSystem.StartsWith("FAT") || this.xMaster.DeviceIsNAS == true)
                {
                    isFAT = true;
                }

                if (RedundantDestDrive.FileSystem == "FAT")
                    isExFAT = true;

                this.MirrorFile = "Scanning all files...";
                long FileCount = 0;

                // Counting first gives the scan a total for its file-count progress, while
                // MirrorFile shows the current phase to the interface.
                WhCopyUtilities.Win32GetFileCountWithMessage(SourcePath, ref FileCount, ref this.MirrorFile, ref this.AbortMirroring);

                this.MirrorFile = "Building list of files to synchronize...";
                long TotalSize = 0;


                this.MirrorProgress = 0;
                SortedDictionary<string, string> SyncInstructions = new SortedDictionary<string, string>();
                long ProcessedFiles = 0;

                // The scan builds the plan and its total size, and SyncProcessInstructions then
                // carries it out with progress measured in bytes. Either one returning Error ends
                // the sync with FoundError set.
                if (SyncRedundantDriveScanChanges(SourcePath, DestPath, ref FileCount, ref ProcessedFiles, ref TotalSize,
                    SyncInstructions, ((isFAT == true) || (isExFAT == true)), Errors) == ReturnResult.Error)
                {
                    FoundError = true;
                    return;
                }

                this.MirrorProgress = 0;
                this.MirrorFile = "Synchronizing drives...";

                if (SyncProcessInstructions(SyncInstructions, Errors, TotalSize) == ReturnResult.Error)
                {
                    FoundError = true;
                    return;
                }

                // The mirror's master is a clone with the redundant device, UNC path and folder
                // moved into the main fields and the redundant fields cleared. SetCachedDocument
                // returning true is its failure case, which is only traced.
                XMLMaster newXmlm = new XMLMaster();

                XMLMaster.Clone(ref this.xMaster, ref newXmlm);

                newXmlm.DeviceID = newXmlm.rDeviceID;
                newXmlm.DeviceName = newXmlm.rDeviceName;
                newXmlm.DeviceUNC = newXmlm.rDeviceUNC;
                newXmlm.UNCBackupPath = newXmlm.rUNCPath;
                newXmlm.DestinationFolder = newXmlm.rDestinationFolder;
                newXmlm.rDestinationFolder = "";
                newXmlm.rDeviceID = "";
                newXmlm.rDeviceName = "";
                newXmlm.rDeviceUNC = "";
                newXmlm.rUNCPath = "";

                if (XMLMasterFile.SetCachedDocument(ref newXmlm, DestPath + ProductBrandManager.FENRIRO_SUBDIR) == true)
                    TRACE("Exception in SetCachedDocument");

                TRACE("Completed");
            }
            catch (Exception err)
            {
                TRACE("Error while syncing redundant drive: " + err.Message + ", " + err.StackTrace);

                Errors.Add(DateTime.Now.ToString() + ":  Error while synchronizing to redundant drive: " + err.Message);
                FoundError = true;
                return;
            }
            finally
            {
                // Each return in the try still reaches this block. Errors go to MIRROR_ERRORS, and
                // the first ten are also raised as code 4058 on the first module. A clean run
                // deletes the old error file and writes the time and mirror path to MIRROR_LAST.
                try
                {                   

                    string ErrorFile = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) +
                        FileNames.Default.MIRROR_DATA + "\\" + FileNames.Default.MIRROR_ERRORS;

                    if (Errors.Count > 0)
                    {
                        WhLogFile we = new WhLogFile();

                        try
                        {
                            we.FileName = ErrorFile;
                            we.FileOpen(true, FileAccess.ReadWrite, FileShare.Read);

                            foreach (string ss in Errors)
                            {
                                we.FileWrite(ss + "\r\n", true);
                            }

                            we.FileClose();
                            we = null;

                            // cnt > 10 breaks on the eleventh message, so ten are reported.
                            int cnt = 0;

                            foreach (string s in Errors)
                            {
                                cnt++;
                                if (cnt > 10)
                                    break;

                                ModuleManagerList[0].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Unchanged, 4058, new Exception(s));
                            }
                        }
                        catch (Exception err)
                        {
                            TRACE("Exception when writing Errors File for Sync to Mirror: "
                                + err.Message + ", " + err.StackTrace);
                        }
                        finally
                        {
                            if (we != null)
                                we.FileClose();
                        }
                    }
                    else
                    {
                        if (!FoundError && File.Exists(ErrorFile))
                        {
                            File.Delete(ErrorFile);
                        }
                    }

                    if (!FoundError)
                    {
                        try
                        {
                            string LastSyncFolder = WhCopyUtilities.AddFinalSlashToPath(XMLMasterFile.GetMasterPath()) +
                            FileNames.Default.MIRROR_DATA + "\\" + FileNames.Default.MIRROR_LAST;

                            WhLogFile tf = new WhLogFile();
                            tf.FileName = LastSyncFolder;

                            if (!System.IO.Directory.Exists(Path.GetDirectoryName(LastSyncFolder)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(LastSyncFolder));
                            }

                            if (!System.IO.Directory.Exists(Path.GetDirectoryName(LastSyncFolder)))
                            {
                                TRACE("Cannot create directory: " + Path.GetDirectoryName(LastSyncFolder));
                            }

                            tf.FileOpen(true, FileAccess.ReadWrite, FileShare.Read);

                            // Line format: YYYY-MM-DD hh-mm-ss>mirror path.
                            tf.FileWrite(DateTime.Now.Year.ToString("0000") + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Day.ToString("00") + " " +
                                    (DateTime.Now.Hour).ToString("00") + "-" +
                                    DateTime.Now.Minute.ToString("00") + "-" + DateTime.Now.Second.ToString("00") + ">"
                                    + DestPath,
                                false);

                            tf.FileClose();
                        }
                        catch (Exception err)
                        {
                            TRACE("Exception when writing Success File for Sync to Mirror: "
                                + err.Message + ", " + err.StackTrace);
                        }
                    }
                }
                catch (Exception err1)
                {
                    TRACE("Exception when finalising Sync to Mirror: "
                        + err1.Message + ", " + err1.StackTrace);
                }
                finally
                {
                    TRACE("SYNC COMPLETED");
                }

                // Appends one result to the sync history. The oldest entry is removed only when
                // there are more than 25, so the list settles at 26 entries.
                try
                {
                    XMLSyncSecondResults xsr = new XMLSyncSecondResults();
                    xsr.SyncTime = DateTime.Now;
                    xsr.SyncResult = FoundError == true ? OperationResults.Failure : OperationResults.Success;
                    xsr.SyncDuration = DateTime.Now.Subtract(StartTime);
                    xsr.ErrorCount = Errors.Count;

                    XMLSyncCollection xsq = new XMLSyncCollection();
                    XMLSyncLog.GetDocument(ref xsq);

                    if (xsq.ResultsList.Count > 25)
                        xsq.ResultsList.RemoveAt(0);

                    xsq.ResultsList.Add(xsr);

                    XMLSyncLog.SetDocument(ref xsq);


                }
                catch (Exception err)
                {
                    FTRACE("Exception when finalising Sync to Mirror (writing XML files): "
                        + err.Message + ", " + err.StackTrace);
                }

            }
        }

        #region SmallTimer


        /// <summary>
        /// Two-second tick. In order, it revives the service watcher about every ten seconds,
        /// handles pending renames, runs at most one requested restore and runs requested backups
        /// through ProcessJobList. It then starts a mirror when one is asked for, scheduled or
        /// inside a retry window. The guard flag keeps a tick from running while another is still
        /// in progress.
        /// </summary>
        private void SmallTimer_Tick(Object sender, EventArgs e)
        {
            string RestoreMessage = null;

            if (this.InsideSmallTimer == true)
                return;

            this.InsideSmallTimer = true;

            try
            {
                // The second is rounded down to an even number, so ticks at seconds 10 or 11, 20
                // or 21 and so on pass the % 10 test. With a 2-second interval that is about every
                // ten seconds.
                int lastDigit = DateTime.Now.Second;
                
                if (lastDigit % 2 != 0)
                    lastDigit--;

                if ((lastDigit % 10) == 0)
                {
                    if (this.ServiceMonitorThread == null || this.ServiceMonitorThread.IsAlive == false)
                    {
                        this.ServiceMonitorThread = new Thread(new ThreadStart(this.ServiceThread));
                        this.ServiceMonitorThread.IsBackground = true;
                        this.ServiceMonitorThread.Start();
                    }
                }

                if (this.InsideReplyToXMLMaster)
                {
                    // ok, remoting is in progress, but let's wait a little just to be sure... 
                    Thread.Sleep(2000);
                }

                // JobList is rebuilt from backup requests on each tick.
                this.JobList.Clear();

                #region RenameMessages

                // Pending renames are pushed to the interface as in ProcessJobList: paths are
                // copied into xMaster at the same index, a push thread is joined for five seconds,
                // and PendingRename is reset.
                for (int n = 0; n < this.ModuleManagerList.Count; n++)
                {
                    if (this.ModuleManagerList[n].PendingRename > -1)
                    {
                        try
                        {
                            for (int m = 0; m < xMaster.ModuleList[n].IncludeList.Count; m++)
                            {
                                xMaster.ModuleList[n].IncludeList[m].Path = ModuleManagerList[n].InternalModule.IncludeList[m].Path;
                                xMaster.ModuleList[n].IncludeList[m].LatestDestPath = "";
                            }

                            for (int m = 0; m < xMaster.ModuleList[n].ExcludeList.Count; m++)
                            {
                                xMaster.ModuleList[n].ExcludeList[m].Path = ModuleManagerList[n].InternalModule.ExcludeList[m].Path;
                            }
                        }
                        catch { }

                        RemotingThreadObject = new Thread(new ParameterizedThreadStart(RemotingThreadMaster));
                        RemotingThreadObject.Start(xMaster);
                        Thread.Sleep(100);

                        RemotingThreadObject.Join(5000);

                        if (RemotingThreadObject.IsAlive)
                        {
                            try
                            {
                                RemotingThreadObject.Abort();
                            }
                            catch { }
                        }

                        this.ModuleManagerList[n].PendingRename = -1;
                    }
                }
                #endregion

                #region Custom

                for (int n = 0; n < this.ModuleManagerList.Count; n++)
                {
                    if (this.ModuleManagerList[n].ModuleStatus == Status.Security_Policy_Change) continue;

                    // A restore request denied by the schedule settings is not cleared, so it
                    // comes up again on every tick. An allowed request is cleared first, so it
                    // runs once even if it fails.
                    if (this.ModuleManagerList[n].DoRestoreNow == true)
                    {
                        ScheduleSettings ss;

                        if (GetScheduleSettings(ModuleManagerList[n].InternalModule.ModuleName, out ss) == true)
                        {
                            if (ss.AllowRestore == false)
                            {
                                TRACE("Module: " + ModuleManagerList[n].InternalModule.ModuleName + " cannot be restored because permission is denied.");
                                continue;
                            }
                        }

                        this.ModuleManagerList[n].DoRestoreNow = false;

                        // Destination unavailable: this return leaves the whole tick, and the
                        // finally block still resets the guard flag.
                        if (XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, true) == true)
                        {
                            return;
                        }
                        else
                        {
                            if (DestDrive.FileSystem.StartsWith("FAT") || this.xMaster.DeviceIsNAS == true)
                            {
                                ModuleManagerList[n].IsBackupDeviceFAT = true;
                            }
                            else
                            {
                                ModuleManagerList[n].IsBackupDeviceFAT = false;
                            }
                            TRACE("Setting Backup Device is FAT = " + ModuleManagerList[n].IsBackupDeviceFAT.ToString());

                            foreach (XMLInclude xi in this.ModuleManagerList[n].InternalModule.IncludeList)
                            {
                                if (xi.LatestDestPath == "")
                                {
                                    xi.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref this.xMaster,
                                        this.ModuleManagerList[n].InternalModule.ModuleName,
                                        xi,
                                        ref this.DestDrive,
                                        this.ModuleManagerList[n].InternalModule.SpecialFolder);
                                }
                            }

                            ModuleManagerList[n].UNCBackupPath = xMaster.UNCBackupPath;

                            this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, "", Status.Restore, 520, null);

                            // The restore runs on the timer thread. Progress, current file and
                            // abort flag are passed by ref into the module's own fields, so
                            // FillStatus reads live values and an abort request can reach the
                            // restore.
                            switch (WhCopyUtilities.RestoreBatchCommand(
                                this.ModuleManagerList[n].InternalModule.RestoreParameterList,
                                ref this.ModuleManagerList[n].AbortRestore,
                                ref this.ModuleManagerList[n].Progress[0],
                                ref this.ModuleManagerList[n].Progress[1],
                                ref this.ModuleManagerList[n].WritingFile, ref RestoreMessage))
                            {
                                case RestoreResult.Success:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Important, MethodBase.GetCurrentMethod().Name, "", Status.Ready, 521, null);
                                    break;

                                case RestoreResult.LogIsOpen:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4021, new Exception(RestoreMessage));
                                    break;

                                case RestoreResult.Version:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4022, new Exception(RestoreMessage));
                                    break;

                                case RestoreResult.ProfileName:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4023, new Exception(RestoreMessage));
                                    break;

                                case RestoreResult.FileRead:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4024, new Exception(RestoreMessage));
                                    break;

                                // A cancelled restore resets AbortRestore so the next restore is
                                // not cancelled at once.
                                case RestoreResult.Cancelled:
                                    this.ModuleManagerList[n].AbortRestore = false;
                                    System.Threading.Thread.Sleep(100);
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4025, new Exception(RestoreMessage));
                                    break;

                                case RestoreResult.MergeError:
                                case RestoreResult.MergeFailure:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4026, new Exception(RestoreMessage));
                                    break;

                                case RestoreResult.Failure:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4027, new Exception(RestoreMessage));
                                    break;

                                case RestoreResult.NoRestore:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4028, new Exception(RestoreMessage));
                                    break;

                                case RestoreResult.ExitCode:
                                default:
                                    this.ModuleManagerList[n].UpdateStatus((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, null, Status.Ready, 4020, new Exception(RestoreMessage));
                                    break;
                            }

                            // After any outcome the module's error number, progress and current
                            // file are reset, and the loop stops: one restore per tick.
                            Thread.Sleep(200);
                            this.ModuleManagerList[n].ModuleErrorNo = 0;
                            this.ModuleManagerList[n].Progress[0] = 0;
                            this.ModuleManagerList[n].Progress[1] = 0;
                            this.ModuleManagerList[n].WritingFile = "";
                            break;
                        }
                    }
                }
                #endregion

                #region JobList
                // Requested backups: every module with an active watcher, not in
                // Security_Policy_Change and with DoBackupNow set, goes into one pass.
                for (int n = 0; n < this.ModuleManagerList.Count; n++)
                {
                    if (this.ModuleManagerList[n].WormWatcherStatus() == true &&
                    this.ModuleManagerList[n].ModuleStatus != Status.Security_Policy_Change &&
                        ModuleManagerList[n].DoBackupNow == true)
                    {
                        this.JobList.Add(n);
                    }
                }

                if (JobList.Count > 0)
                {
                    foreach (int x in JobList)
                    {
                        this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 47, null, null);
                    }

                    this.ProcessJobList(DateTime.MinValue);
                }

                #endregion


                #region REDUNDANT DRIVE COPY
                bool forceRedundantDriveCopy = false;
                bool Patch = false;

                // Mirroring counts as configured when either a redundant device ID or a redundant
                // UNC path is set.
                if ((xMaster.rDeviceID != null && xMaster.rDeviceID != "") ||
                    (xMaster.rUNCPath != null && xMaster.rUNCPath != ""))
                {
                    if (this.DoDriveMirrorCommand)
                    {
                        forceRedundantDriveCopy = true;
                        TRACE("Manual Drive Mirror Command Detected");
                    }
                    else
                    {
                        // Scheduled run: the first tick inside rFrequencyHour:rFrequencyMinute
                        // starts the mirror and marks the attempt as scheduled through Patch, so a
                        // failure opens the retry window.
                        if (DateTime.Now.Hour == this.xMaster.rFrequencyHour &&
                            DateTime.Now.Minute == this.xMaster.rFrequencyMinute)
                        {
                            TRACE("Sync schedule match");

                            if (!this.MirrorScheduleAlreadyAttempted)
                            {
                                TRACE("Setting sync action");
                                forceRedundantDriveCopy = true;
                                Patch = true; // scheduled sync: retry later if the drives are not ready
                                this.FoundMirrorDisc = DateTime.MinValue;
                                this.MirrorScheduleAlreadyAttempted = true;
                            }
                            else
                            {
                                TRACE("Sync action already set!");
                            }
                        }
                        else
                        {
                            this.MirrorScheduleAlreadyAttempted = false;

                            // Retry window: after a failed scheduled attempt, one attempt per
                            // minute, on the tick whose rounded second is 30, until
                            // rFrequencyRetry minutes after the failure. Example with 60: a
                            // failure at 02:00 gives attempts at about 02:01:30, 02:02:30 and so
                            // on until 03:00.
                            if (this.FoundMirrorDisc != DateTime.MinValue)
                            {
                                TRACE("FoundMirrorDisc found at: " + this.FoundMirrorDisc);
                                if (DateTime.Now.CompareTo(this.FoundMirrorDisc.AddMinutes(this.xMaster.rFrequencyRetry)) > 0)
                                {
                                    TRACE("Sync Retry Time Elapsed - not attempting sync");
                                    this.FoundMirrorDisc = DateTime.MinValue;
                                }
                                else
                                {
                                    if (lastDigit == 30) //retry after 30s to stagger
                                    {
                                        TRACE("Sync Retry Time NOT Elapsed - attempting sync");
                                        forceRedundantDriveCopy = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (forceRedundantDriveCopy == true)
                {
                    try
                    {
                        TRACE("Attempting Mirror to Redundant Drive");

                        LogicalDrive tempDD = null;

                        // GetRedundantDrive and GetAttachedDrive both return true when their drive
                        // is not available. A scheduled attempt that fails here stamps
                        // FoundMirrorDisc only when no window is open yet.
                        if (XMLFileUtilities.GetRedundantDrive(ref this.xMaster, out tempDD) == true)
                        {
                            // drive is not there or no drive is selected to mirror to
                            TRACE("Redundant drive not present");

                            if (Patch == true && this.FoundMirrorDisc == DateTime.MinValue)
                            {
                                this.FoundMirrorDisc = DateTime.Now;
                            }
                        }
                        else if (XMLFileUtilities.GetAttachedDrive(ref this.xMaster, ref this.DestDrive, true) == true)
                        {
                            TRACE("Backup drive not present");

                            if (Patch == true && this.FoundMirrorDisc == DateTime.MinValue)
                            {
                                this.FoundMirrorDisc = DateTime.Now;
                            }
                        }
                        else
                        {
                            // FoundMirrorDisc is cleared once both drives are present, before the
                            // maintenance test. A retry that then finds the maintenance lock
                            // therefore ends the retry window, since Patch is false on retries.
                            this.FoundMirrorDisc = DateTime.MinValue; //success

                            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.MAINT_LOCK))
                            {
                                TRACE("Found Maintenance active >>>>>");

                                if (Patch == true && this.FoundMirrorDisc == DateTime.MinValue)
                                {
                                    this.FoundMirrorDisc = DateTime.Now;
                                }
                            }
                            else
                            {
                                // Mirroring_Now is pushed before the sync and set back to Ready in
                                // the finally below.
                                TRACE("Doing redundant sync >>>>>");
                                this.GlobalStatus = GlobalStatus.Mirroring_Now;
                                WriteStatus("Doing Mirror");
                                SyncRedundantDrive(tempDD);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        TRACE("Exception in Redundant Drive Sync Check: " + err.Message + ", " + err.StackTrace);
                    }
                    finally
                    {
                        this.DoDriveMirrorCommand = false;
                        this.AbortMirroring = false;
                        this.MirrorProgress = 0;
                        this.MirrorFile = "";

                        if (this.GlobalStatus == GlobalStatus.Mirroring_Now)
                        {
                            this.GlobalStatus = GlobalStatus.Ready;
                            this.WriteStatus("Mirroring ended");
                        }
                    }
                }

                #endregion
            }
            catch (Exception err)
            {
                this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1008, null, err);
            }
            finally
            {
                // Cleanup when JobList still holds entries: pending flags are cleared on every
                // module, not only the listed ones, and code 57 reports the end of the list.
                // ProcessJobList empties JobList in its own finally, so the list is normally empty
                // here.
                if (JobList.Count > 0)
                {
                    foreach (ModuleManager mm in ModuleManagerList)
                    {
                        mm.DoBackupNow = false;
                        mm.DoRestoreNow = false;
                        foreach (XMLStatusModule xs in xStatus.StatusList)
                        {
                            if (xs.ModuleName == mm.InternalModule.ModuleName)
                            {
                                xs.PendingStatus = PendingStatus.None;
                            }
                        }
                    }
                    JobList.Clear();

                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, -1, 57, null, null);
                }
                this.InsideSmallTimer = false;
            }
        }

        #endregion

        #region WormTimer


        /// <summary>
        /// One-minute tick. It skips during shutdown and while a restore into the master is in
        /// progress, revives the service watcher, then runs a snapshot pass for due modules.
        /// Without a snapshot pass, every fifth minute runs a change check, other minutes may
        /// snapshot idle On_Security_Policy modules, and minutes 24 and 54 can refresh the drive
        /// cache.
        /// </summary>
        private void WormTimer_Tick(Object sender, EventArgs e)
        {
            try
            {
                // The tick time is taken once and passed to GetJobList and ProcessJobList, so
                // every minute test in this tick agrees even if the work runs into the next
                // minute.
                DateTime currentTime = DateTime.Now;

                // no checks whilst we are shutting down the engine

                if (Environment.HasShutdownStarted == true)
                    return;

                if (this.ServiceMonitorThread == null || this.ServiceMonitorThread.IsAlive == false)
                {
                    this.ServiceMonitorThread = new Thread(new ThreadStart(this.ServiceThread));
                    this.ServiceMonitorThread.IsBackground = true;
                    this.ServiceMonitorThread.Start();
                }

                // restore operation in progress for master -> lower

                if (this.xMaster.TemporaryFileForRestore == true)
                    return;

                // AWAIT remoting operation completion
                if (this.InsideReplyToXMLMaster)
                {
                    // ok, remoting is in progress, but let's wait a little just to be sure... 
                    Thread.Sleep(2000);
                }

                bool AlarmConflict = false;

                // A true result from GetJobList means an exception, and the tick stops.
                if (GetJobList(true, currentTime) == true)
                    return;

                // GetPercentFree below 1 means no free space at all. It is logged as global error
                // 1110 while the pass still runs.
                if (JobList.Count > 0)
                {
                    // snapshot modules
                    if (this.GetPercentFree() < 1)
                    {
                        this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1110, null, null);
                    }

                    // AlarmConflict keeps a snapshot tick from also running a check pass or the
                    // idle path.
                    AlarmConflict = true;

                    this.ProcessJobList(currentTime);
                }
                
                if (currentTime.Minute % 5 == 0 && AlarmConflict == false)
                {
                    // check modules only, unless there's no new snapshot due
                    if (GetJobList(false, currentTime) == true)
                        return;

                    // On every fifth minute without a snapshot pass, modules that have not had
                    // their first change check are checked.
                    if (JobList.Count > 0)
                    {
                        this.ProcessCheckJobList();
                    }
                }
                #region No Snapshot List -> Backup New Changes
                else if (GlobalStatus == GlobalStatus.Ready && AlarmConflict == false)
                {
                    // Idle snapshot for On_Security_Policy modules: idle time above 900000 and a
                    // last snapshot finished more than two hours ago. This branch takes every
                    // other minute while the global state is Ready, so the drive refresh at
                    // minutes 24 and 54 below runs only when the state is not Ready or a snapshot
                    // ran this tick.
                    this.JobList.Clear();
                    for (int x = 0; x < this.ModuleManagerList.Count; x++)
                    {
                        if (ModuleManagerList[x].InternalModule.Frequency == Frequencies.On_Security_Policy)
                        {
                            if (Fenriro.Common.IdleTime.GetIdleTime() > 900000)
                            {
                                if (DateTime.Now.CompareTo(ModuleManagerList[x].Urgency_LastSnapshotFinished.AddHours(2)) > 0)
                                {
                                    this.WriteToLog((int)Verbosity.Is_Normal, MethodBase.GetCurrentMethod().Name, x, 50, null, null);
                                    this.JobList.Add(x);
                                }
                            }
                        }
                    }

                    if (JobList.Count > 0)
                        this.ProcessJobList(DateTime.MinValue);
                }
                #endregion
                #region AUTO-REFRESH DRIVES
                else if ((currentTime.Minute == 24) || (currentTime.Minute == 54))
                {
                    this.CheckAllNetworkDrives();
                }
                #endregion
            }
            catch (Exception excep)
            {
                this.WriteToLog((int)Verbosity.Is_Standard, MethodBase.GetCurrentMethod().Name, -1, 1008, null, excep);
            }
        }

        #endregion
    }
}
