/*
 * Runs the engine side of the system controller: launching and handshaking with the engine
 * process, watching it on a timer, polling its status and pushing configuration and actions to it
 * over remoting. SystemControllerInitialise opens the log, registers remoting, starts or assumes
 * the engine, loads and filters the master configuration into xMaster and NewMaster, pushes
 * NewMaster with retries and engine restarts, then starts EngineCheckTimer. NewMaster is the
 * working copy and xMaster the last accepted copy; XMLMasterSendReceive writes NewMaster to disk
 * and pushes it, then either copies it into xMaster or rolls it back. Status polls and master
 * pushes share RemotingLock, and each remote call runs on its own thread so a stalled engine can
 * only block the caller for a bounded time.
 */
namespace Fenriro.SystemController
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading;
    using System.Diagnostics;
    using System.IO;
    using System.Timers;
    using System.Windows.Forms;
    using Fenriro.Common;
    using Fenriro.Remoting;
    using Fenriro.Common.Properties;
    using static Fenriro.Common.Definitions;

    public partial class SystemController : ISystemController
    {
        #region Interface Functions

        /// <summary>
        /// Returns Success only after the engine has accepted the configuration; otherwise Failed
        /// with a fatal numbered ReturnMessage. On Success, ReturnMessage may still carry the 8001
        /// fallback warning, so callers should check it even when the result is Success.
        /// StartProcess is stored from PassStartProcess; when it is false the engine is assumed to
        /// be running already and is never launched or killed here.
        /// </summary>
        public ReturnResult SystemControllerInitialise(bool PassStartProcess, String ManagerVersion, out MessageEventArgs ReturnMessage)
        {
            // The log is opened before anything else so that every later LOG call has a file; a
            // failure here ends initialisation with message 9990 before any remoting is touched.
            SysContLogFile = new WhLogFile();
            try
            {
                // The previous run's log is kept as a single ".old" copy; each start replaces that
                // copy and begins a fresh log.
                if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.SYSCONTLOG))
                {
                    WhCopyUtilities.FileSafeMove(XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.SYSCONTLOG,
                        XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.SYSCONTLOG + ".old");
                }
                SysContLogFile.FileName = XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.SYSCONTLOG;
                // FileShare.Read lets other processes read the log while this controller holds it
                // open for writing.
                SysContLogFile.FileOpen(true, FileAccess.Write, FileShare.Read);
            }
            catch
            {
                // This catch covers only the log rotation and open above; later failures have
                // their own message numbers.
                ReturnMessage = new MessageEventArgs(9990, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                return ReturnResult.Failed;
            }

            // Both channels are reset before ports are chosen, so a repeated initialisation in the
            // same process does not register remoting twice.
            RemotingClient.ResetChannel();
            RemotingServer.ResetChannel();
            XMLRemotingPort xRemotingPort = new XMLRemotingPort();
            // InitialisePorts fills xRemotingPort; Port2 is used for this side's server objects
            // and Port1 for the client provider that talks to the engine.
            if (InitialisePorts(ref xRemotingPort) == ReturnResult.Failed)
            {
                ReturnMessage = new MessageEventArgs(8006, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                return ReturnResult.Failed;
            }
            LOG("Registering remoting...");
            // The same GUID string identifies both the client and the server registration, and it
            // is reused unchanged if the engine is restarted during the send and receive retries.
            Guid guid = Guid.NewGuid();
            Fenriro.Remoting.RemotingClient.RegisterRemoting(guid.ToString());
            Fenriro.Remoting.RemotingServer.RegisterRemotingObjects(xRemotingPort.Port2, true, 10000, guid.ToString());
            // These subscriptions are made once per initialisation; the engine restart path below
            // re-registers remoting but does not add the handlers again.
            Fenriro.Remoting.RemotingObjectProvider.PushXMLStatusEvent += new RemotingObjectProvider.OnPushXMLStatus(RemotingObjectProvider_PushXMLStatusEvent);
            Fenriro.Remoting.RemotingObjectProvider.PushXMLMasterEvent += new RemotingObjectProvider.OnPushXMLMaster(RemotingObjectProvider_PushXMLMasterEvent);
            LOG("Remoting registered");

            // StartProcess is read later by the timer, the discard path and XMLMasterSendReceive,
            // so it must be set before the engine check timer is started.
            StartProcess = PassStartProcess;
            ReturnMessage = null;

            try
            {
                if (StartProcess)
                {
                    LOG("Starting process");
                    WhProcessApp = new ProcessApp();
                    // A true return from StartProcess is treated as a launch failure (8004), so
                    // the success case is false.
                    if (WhProcessApp.StartProcess()) //Launch process
                    {
                        ReturnMessage = new MessageEventArgs(8004, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                        return ReturnResult.Failed;
                    }
                    // The fixed two-second pause gives the new process time to appear before
                    // IsProcessRunning is checked below.
                    System.Threading.Thread.Sleep(2000);
                    LOG("Process started");
                }
                else
                {
                    LOG("Debug mode... assuming process started independently");
                }
                // In debug mode the check passes without a process object; with StartProcess the
                // launched process must still be alive, otherwise the else branch reports 8002.
                if (!StartProcess || (WhProcessApp != null && WhProcessApp.IsProcessRunning()))
                {
                    // The engine's readiness is taken from RemotingPort.xml in the data folder:
                    // the loop below waits while that file still exists.
                    string PortsFile = XMLMasterFile.GetMasterPath() + "\\" + FileNames.Default.DATA_DIR;
                    PortsFile = WhCopyUtilities.AddFinalSlashToPath(PortsFile) + "RemotingPort.xml";

                    //wait for engine to start

                    int x1 = 600;
                    LOG("Waiting for engine response...");
                    // With x1 starting at 600 and a 500 ms sleep per pass, the wait lasts at most
                    // 600 passes, about 300 seconds. It ends early when the file disappears or
                    // when a launched engine stops running.
                    while (System.IO.File.Exists(PortsFile))
                    {
                        // The post-decrement leaves x1 at -1 on a full timeout, so the check after
                        // the loop sees a value below 1.
                        if (x1-- < 1)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(500);
                        // Setting x1 to 0 makes a dead engine look like a timeout to the check
                        // after the loop, which then fails with 8008.
                        if (StartProcess && !WhProcessApp.IsProcessRunning())
                        {
                            x1 = 0;
                            LOG("Engine not running");
                            break;
                        }
                    }
                    // x1 below 1 means either the wait ran out or the engine died; only a dead
                    // launched engine is fatal, while a still-running engine or debug mode
                    // continues.
                    if (x1 < 1)
                    {
                        if (StartProcess && !WhProcessApp.IsProcessRunning())
                        {
                            LOG("Timed out. ");
                            ReturnMessage = new MessageEventArgs(8008, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                            return ReturnResult.Failed;
                        }
                        else
                        {
                            LOG("Timed out. Continuing anyway...");
                        }
                    }

                    LOG("Loading master configuration...");
                    bool TemporaryRestore = false;
                    DateTime ActualDate = DateTime.MinValue;
                    // XMLGetMasterFile returns true on failure. TemporaryRestore and ActualDate
                    // report whether an older saved configuration was loaded in its place, and
                    // from when.
                    if (XMLGetMasterFile(ref xMaster, out TemporaryRestore, out ActualDate))
                    {
                        LOG("Failed to load master configuration...");
                        // A load failure is fatal only when the master file exists; when no master
                        // file exists, initialisation continues with whatever xMaster already
                        // holds.
                        if (File.Exists(XMLMasterFile.GetMasterFile()))
                        {
                            // The launched engine is killed before returning so that a failed
                            // initialisation leaves no orphaned process.
                            if (StartProcess && WhProcessApp != null && WhProcessApp.IsProcessRunning())
                            {
                                WhProcessApp.KillProcess();
                                System.Threading.Thread.Sleep(2000);
                            }
                            ReturnMessage = new MessageEventArgs(8000, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                            return ReturnResult.Failed;
                        }
                    }
                    // The fallback is reported as a warning (8001) carrying the restored date, and
                    // initialisation carries on.
                    if (TemporaryRestore)
                    {
                        LOG("FALLBACK TO " + ActualDate.ToString());
                        ReturnMessage = new MessageEventArgs(8001, new ModuleErrorStruct("", 0), "", ActualDate.ToString(), MessageSeverity.Warning);
                    }
                    LOG("Loaded XML master file");

                    //filter out non-persistent schedules and schedules without a module
                    List<ScheduleSettings> m_RemoveThese = new List<ScheduleSettings>();
                    // Schedules are collected first and removed in a second loop so that
                    // ScheduleList is not changed while it is being enumerated. A schedule is
                    // dropped when it is not persistent or when no module in ModuleList has the
                    // same ModuleName.
                    foreach (ScheduleSettings s in xMaster.ScheduleList)
                    {
                        if (!s.Persistent)
                        {
                            m_RemoveThese.Add(s);
                        }
                        // Matching is by exact, case-sensitive string equality of ModuleName.
                        bool m_HasSource = false;
                        foreach (XMLModule a in xMaster.ModuleList)
                        {
                            if (a.ModuleName == s.ModuleName)
                            {
                                m_HasSource = true;
                                break;
                            }
                        }
                        if (!m_HasSource)
                        {
                            m_RemoveThese.Add(s);
                        }
                    }
                    foreach (ScheduleSettings s in m_RemoveThese)
                    {
                        xMaster.ScheduleList.Remove(s);
                    }
                    // For any remaining schedule that disallows either automatic or manual runs,
                    // its three per-module data files in the master folder are deleted if present.
                    foreach (ScheduleSettings s in xMaster.ScheduleList)
                    {
                        if (s.AllowAuto == false || s.AllowManual == false)
                        {
                            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + s.ModuleName + ".dat"))
                            {
                                File.Delete(XMLMasterFile.GetMasterPath() + "\\" + s.ModuleName + ".dat");
                            }
                            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + s.ModuleName + ".dat.old"))
                            {
                                File.Delete(XMLMasterFile.GetMasterPath() + "\\" + s.ModuleName + ".dat.old");
                            }
                            if (File.Exists(XMLMasterFile.GetMasterPath() + "\\" + s.ModuleName + "_closed.dat"))
                            {
                                File.Delete(XMLMasterFile.GetMasterPath() + "\\" + s.ModuleName + "_closed.dat");
                            }
                        }
                    }

                    // Clone copies its first argument into its second, as its use in
                    // XMLMasterSendReceive shows, so NewMaster starts as a copy of the filtered
                    // xMaster.
                    XMLMaster.Clone(ref xMaster, ref NewMaster);
                    GetFullSnapshotList();

                    // A configuration marked TemporaryFileForRestore is discarded entirely: both
                    // copies are replaced by empty XMLMaster objects, after the snapshot list has
                    // already been read.
                    if (NewMaster.TemporaryFileForRestore == true)
                    {
                        LOG("Found temporary file for restore: resetting configuration");
                        NewMaster = new XMLMaster();
                        xMaster = new XMLMaster();
                    }

                    LOG("Setting actions...");
                    // Every case and the default assign Initialise, so after this loop every
                    // module's action is Initialise whatever it was before; the log line records
                    // each one.
                    foreach (XMLModule a in NewMaster.ModuleList)
                    {
                        ModuleActions action = a.Action;
                        switch (action)
                        {
                            case ModuleActions.Backup:
                            case ModuleActions.SimulateBackup:
                            case ModuleActions.BackupAndCatchUp:
                            case ModuleActions.Database:
                            case ModuleActions.BackgroundCalcSize:
                            case ModuleActions.ShowSchedule:
                            case ModuleActions.BackgroundCalcSpaceRequired:
                            case ModuleActions.CleanSnapshots:
                            case ModuleActions.TrimSingleSnapshot:
                            case ModuleActions.StripExcludedFolders:
                            case ModuleActions.CheckForMerge:
                            case ModuleActions.CheckForOverflow:
                            case ModuleActions.CreateSingleSnapshot:
                                a.Action = ModuleActions.Initialise; break;
                            default: a.Action = ModuleActions.Initialise; break;
                        }
                        LOG("Action set: " + a.ModuleName + ": " + a.Action.ToString());
                        
                    }
                    // Both copies carry the manager version so it survives the NewMaster to
                    // xMaster copy made after a successful push.
                    xMaster.ManagerVersion = ManagerVersion;
                    NewMaster.ManagerVersion = ManagerVersion;

                    //add final slash
                    foreach (XMLModule a in NewMaster.ModuleList)
                    {
                        // Exclusion paths are normalised to end with a slash before the first
                        // push, so the engine receives them in one form.
                        foreach (XMLExclude m1 in a.ExcludeList)
                        {
                            m1.Path = WhCopyUtilities.AddFinalSlashToPath(m1.Path);
                        }
                    }

                    //start remoting client
                    LOG("Registering remoting client");
                    // prov is the remote object used by the status poll thread, the master push
                    // thread and the action threads, so it must be set before any of them run.
                    prov = RemotingClient.GetRemotingObjectProvider(xRemotingPort.Port1.ToString());

                    //Send/Receive the XML master and check the result
                    SortedList<string, int> m_Result = new SortedList<string, int>();
                    try
                    {
                        LOG("Attempting XML master send and receive...");
                        String Ex1 = "";
                        int NumberOfTries = 0;
                        // XMLMasterSendReceive returns 0 on success, 1 on an exception and 2 when
                        // the engine is not running, the file write failed or the push timed out;
                        // any non-zero result triggers a retry.
                        while (XMLMasterSendReceive(Timeouts.LongForSlowDequeue, out m_Result, out Ex1) != 0)
                        {
                            // NumberOfTries is compared before it is incremented, so failures with
                            // counts 0 to 4 retry and the sixth failed send ends initialisation
                            // with 8005 and the last exception text.
                            if (NumberOfTries++ > 4)
                            {
                                if (StartProcess && WhProcessApp != null && WhProcessApp.IsProcessRunning()) //kill failed process
                                {
                                    WhProcessApp.KillProcess();
                                    System.Threading.Thread.Sleep(2000);
                                }
                                ReturnMessage = new MessageEventArgs(8005, new ModuleErrorStruct("", 0), Ex1, "", MessageSeverity.Fatal);
                                return ReturnResult.Failed;
                            }
                            LOG("Failed to send and receive. Trying again...");

                            // With a launched engine, each retry kills it, picks new ports,
                            // rebuilds remoting and relaunches; in debug mode the controller just
                            // waits five seconds and tries again.
                            if (StartProcess) //attempt to restart engine
                            {
                                LOG("Restarting engine...");
                                if (WhProcessApp != null)
                                {
                                    WhProcessApp.KillProcess();
                                }
                                System.Threading.Thread.Sleep(2000);
                                // New ports go into a separate object z; prov is re-created on
                                // z.Port1, while xRemotingPort keeps the original ports.
                                XMLRemotingPort z = new XMLRemotingPort();
                                if (InitialisePorts(ref z) == ReturnResult.Failed)
                                {
                                    if (WhProcessApp != null && WhProcessApp.IsProcessRunning())
                                    {
                                        WhProcessApp.KillProcess();
                                        System.Threading.Thread.Sleep(2000);
                                    }
                                    ReturnMessage = new MessageEventArgs(8006, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                                    return ReturnResult.Failed;
                                }

                                LOG("Restarting Remoting...");
                                // Channels are reset before re-registering so the registrations on
                                // the old ports do not stay alive alongside the new ones.
                                RemotingClient.ResetChannel();
                                Fenriro.Remoting.RemotingServer.ResetChannel();
                                LOG("Registering remoting...");
                                Fenriro.Remoting.RemotingClient.RegisterRemoting(guid.ToString());
                                Fenriro.Remoting.RemotingServer.RegisterRemotingObjects(z.Port2, true, 10000, guid.ToString());
                                prov = RemotingClient.GetRemotingObjectProvider(z.Port1.ToString());
                                LOG("Remoting registered");

                                //Start Process
                                WhProcessApp = new ProcessApp();
                                // As at the first launch, a true return means the relaunch failed,
                                // reported here as 8007.
                                if (WhProcessApp.StartProcess()) //Launch process
                                {
                                    ReturnMessage = new MessageEventArgs(8007, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                                    return ReturnResult.Failed;
                                }
                                LOG("Engine restarted");

                                LOG("Waiting for engine to start...");
                                System.Threading.Thread.Sleep(2000);

                                //wait for engine to start
                                int x2 = 600;
                                LOG("Waiting for engine response...");
                                // Same readiness wait as the first launch: up to 600 passes of 500
                                // ms while RemotingPort.xml exists, cut short if the relaunched
                                // engine stops.
                                while (System.IO.File.Exists(PortsFile))
                                {
                                    if (x2-- < 1)
                                    {
                                        break;
                                    }
                                    System.Threading.Thread.Sleep(500);
                                    if (StartProcess && !WhProcessApp.IsProcessRunning())
                                    {
                                        x2 = 0;
                                        LOG("Engine not running");
                                        break;
                                    }
                                }
                                // Only a relaunched engine that has died is fatal (8008); a
                                // timeout with the engine still running lets the retry go ahead.
                                if (x2 < 1)
                                {
                                    if (StartProcess && !WhProcessApp.IsProcessRunning())
                                    {
                                        LOG("Timed out. ");
                                        ReturnMessage = new MessageEventArgs(8008, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                                        return ReturnResult.Failed;
                                    }
                                    else
                                    {
                                        LOG("Timed out. Continuing anyway...");
                                    }
                                }

                            }
                            else
                            {
                                System.Threading.Thread.Sleep(5000);
                            }
                            LOG("Attempting XML master send and receive again...");
                            // Actions are set back to Initialise before each retry because the
                            // next push must again ask every module to initialise; as above, every
                            // branch yields Initialise.
                            foreach (XMLModule a in NewMaster.ModuleList)
                            {
                                ModuleActions action = a.Action;
                                switch (action)
                                {
                                    case ModuleActions.Backup:
                                    case ModuleActions.SimulateBackup:
                                    case ModuleActions.BackupAndCatchUp:
                                    case ModuleActions.Database:
                                    case ModuleActions.BackgroundCalcSize:
                                    case ModuleActions.ShowSchedule:
                                    case ModuleActions.BackgroundCalcSpaceRequired:
                                    case ModuleActions.CleanSnapshots:
                                    case ModuleActions.TrimSingleSnapshot:
                                    case ModuleActions.StripExcludedFolders:
                                    case ModuleActions.CheckForMerge:
                                    case ModuleActions.CheckForOverflow:
                                    case ModuleActions.CreateSingleSnapshot:
                                        a.Action = ModuleActions.Initialise; break;
                                    default: a.Action = ModuleActions.Initialise; break;
                                }
                                LOG("Action set: " + a.ModuleName + ": " + a.Action.ToString());

                            }
                        }
                        LOG("XML send receive succeeded");
                    }
                    catch(Exception e)
                    {
                        LOG("Exception encountered!");
                        throw e;
                    }
                    finally
                    {
                        LOG("Initialisation succeeded");
                        // This finally runs on every exit from the try, including the Failed
                        // returns inside the retry loop, so every module's action in NewMaster is
                        // NoAction when the method leaves.
                        foreach (XMLModule a in NewMaster.ModuleList)
                        {
                            a.Action = ModuleActions.NoAction;
                        }
                    }

                    // The check timer fires every 15 seconds on a thread-pool thread; its handler
                    // only acts in the last quarter of each minute.
                    EngineCheckTimer = new System.Timers.Timer(15000);
                    EngineCheckTimer.Elapsed += new ElapsedEventHandler(EngineCheckTimer_Elapsed);
                    EngineCheckTimer.Enabled = true;
                    EngineCheckTimer.Start();
                    return ReturnResult.Success;
                }
                else
                {
                    if (StartProcess && WhProcessApp != null && WhProcessApp.IsProcessRunning())//kill failed process
                    {
                        WhProcessApp.KillProcess();
                        System.Threading.Thread.Sleep(2000);
                    }
                    LOG("Cannot start process!");
                    ReturnMessage = new MessageEventArgs(8002, new ModuleErrorStruct("", 0), "", "", MessageSeverity.Fatal);
                    return ReturnResult.Failed;
                }
            }
            catch (Exception e)
            {
                if (StartProcess && WhProcessApp != null && WhProcessApp.IsProcessRunning())//kill failed process
                {
                    WhProcessApp.KillProcess();
                    System.Threading.Thread.Sleep(2000);
                }
                LOG("Exception encountered! " + e.Message + " " + e.StackTrace);
                ReturnMessage = new MessageEventArgs(8003, new ModuleErrorStruct("", 0), e.Message + " " + e.StackTrace, "", MessageSeverity.Fatal);
                return ReturnResult.Failed;
            }
        }

        /// <summary>
        /// Runs the engine watchdog and the idle-time maintenance scheduler. It either raises event
        /// 9999 so the owner can restart a dead engine, or decides under MaintenanceTestLock
        /// whether maintenance should start now.
        /// </summary>
        private void EngineCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // With a 15-second interval and a 45 to 59 second window, about one tick per
                // minute does any work.
                if (DateTime.Now.Second >= 45)
                {
                    if (WindowsShuttingDown)
                    {
                        // The shutdown flag expires 10 minutes after LastWindowsShuttingDown, so a
                        // shutdown that never happened stops suppressing the restart check.
                        if (DateTime.Now.Subtract(LastWindowsShuttingDown).CompareTo(TimeSpan.FromMinutes(10)) > 0)
                        {
                            WindowsShuttingDown = false;
                        }
                    }
                    // A restart is requested only for a launched engine that is down and when no
                    // restart request, system shutdown, program close or recent Windows shutdown
                    // is pending.
                    if (!IsEngineInitialised() && StartProcess && !ReceivedRestartMe && !Environment.HasShutdownStarted && !ProgramClosing && !WindowsShuttingDown)
                    {
                        LOG("ENGINE FOUND DOWN!! Sending event to restart...");

                        // 100 sleeps of 50 ms give a five-second grace period, checked every 50 ms
                        // so that a close or shutdown starting in that time cancels the request.
                        for (int a = 100; a > 0; a--)
                        {
                            System.Threading.Thread.Sleep(50);
                            if(ProgramClosing || WindowsShuttingDown)
                            {
                                break;
                            }
                        }
                        if (!ProgramClosing && !WindowsShuttingDown)
                        {
                            // Code 9999 with System_Event severity is the restart request; the
                            // handler is copied to a local first so a concurrent unsubscribe
                            // cannot leave a null between the check and the call.
                            MessageEventArgs ev = new MessageEventArgs(9999, new ModuleErrorStruct("", 9999), "", "", MessageSeverity.System_Event);
                            MessageEventHandler handler = messageEvent;
                            if (handler != null)
                            {
                                handler(this, ev);
                            }
                        }
                    }
                    else
                    {
                        // The maintenance decision is made inside the lock, but the trimming and
                        // the start itself run after the lock is released.
                        DriveFireEventIfStale();
                        bool StartMaintenanceNow = false;
                        lock (MaintenanceTestLock)
                        {
                            // Urgent maintenance lowers the idle threshold tenfold, from 300000 to
                            // 30000 in the units returned by GetIdleTime.
                            uint IdleThreshold = 300000;
                            if (MaintenanceUrgent)
                            {
                                IdleThreshold = 30000;
                            }
                            MessageEventArgs DriveMessage;
                            // All three must hold: the machine has been idle past the threshold,
                            // maintenance is not already active, and the chosen drive is
                            // connected; the drive message is not used.
                            if (IdleTime.GetIdleTime() > IdleThreshold && !MaintenanceActive() && IsChosenDriveConnected(out DriveMessage))
                            {
                                // Only minutes 2 to 54 of the hour qualify, keeping maintenance
                                // away from the turn of the hour.
                                if (DateTime.Now.Minute < 55 && DateTime.Now.Minute > 1)
                                {
                                    TimeSpan SinceSuccess = DateTime.Now.Subtract(LastMaintenanceSuccess);
                                    TimeSpan SinceAttempt = DateTime.Now.Subtract(LastMaintenanceAttempt);
                                    // Maintenance runs at most once per successful day and is
                                    // attempted at most once an hour, and only when no module is
                                    // busy.
                                    if (SinceSuccess.CompareTo(TimeSpan.FromDays(1)) > 0 && SinceAttempt.CompareTo(TimeSpan.FromMinutes(60)) > 0 && !IsAnyModuleBusy())
                                    {
                                        // The attempt time is recorded before the mirror check, so
                                        // a run skipped for the mirror window still waits another
                                        // hour before it is tried again.
                                        LastMaintenanceAttempt = DateTime.Now;
                                        bool TooCloseToMirror = false;
                                        // The mirror window is checked only when rDeviceID is
                                        // non-empty.
                                        if (xMaster.rDeviceID != "")
                                        {
                                            string MirrorDrive;
                                            int MirrorHour;
                                            int MirrorMinute;
                                            int MirrorDuration;
                                            GetMirrorDetails(out MirrorDrive, out MirrorHour, out MirrorMinute, out MirrorDuration);
                                            // Builds today's mirror start and end from the
                                            // configured hour, minute and duration in minutes.
                                            DateTime MirrorStart = DateTime.Now.Date;
                                            MirrorStart = MirrorStart.AddHours(MirrorHour);
                                            MirrorStart = MirrorStart.AddMinutes(MirrorMinute);
                                            DateTime MirrorEnd = MirrorStart.AddMinutes(MirrorDuration);
                                            // Blocks from 15 minutes after the mirror start until
                                            // its end. Example: a mirror at 02:00 for 60 minutes
                                            // blocks at 02:20 (02:05 is after 02:00 and 02:20 is
                                            // not past 03:00), but not at 02:10 (01:55 is not
                                            // after 02:00).
                                            if (DateTime.Now.Subtract(TimeSpan.FromMinutes(15)).CompareTo(MirrorStart) > 0 && DateTime.Now.CompareTo(MirrorEnd) <= 0)
                                            {
                                                TooCloseToMirror = true;
                                            }
                                        }
                                        if (TooCloseToMirror)
                                        {
                                            LOG("Too close to mirror drive time");
                                        }
                                        else
                                        {
                                            StartMaintenanceNow = true;
                                        }
                                    }
                                }
                            }
                        }
                        if (StartMaintenanceNow)
                        {
                            // For non-urgent maintenance each module's snapshots are trimmed and
                            // then the total size is trimmed first; busy state is checked again
                            // because the lock has been released.
                            if (!MaintenanceUrgent && !IsAnyModuleBusy())
                            {
                                foreach (string ModuleName in GetModuleNames())
                                {
                                    TrimSnapshots(ModuleName);
                                }
                                TrimSize();
                            }
                            // The argument is the inverse of MaintenanceUrgent, so urgent runs
                            // start without the non-urgent preparation above.
                            StartMaintenance(!MaintenanceUrgent);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and swallowed so a failing tick does not stop later ticks.
                LOG("Exception in Engine Timer: " + ex.Message + ", " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns Failed when nobody is subscribed to MessageEvent.
        /// </summary>
        private ReturnResult SendMessage(MessageEventArgs EventArgs)
        {
            //Fire Event
            MessageEventHandler handler = messageEvent;
            // The handler is copied to a local first so a concurrent unsubscribe cannot cause a
            // null call between the check and the invocation.
            if (handler != null)
            {
                handler(this, EventArgs);
                return ReturnResult.Success;
            }
            else
            {
                return ReturnResult.Failed;
            }
        }

        /// <summary>
        /// Shuts down the engine link and closes the log. When EngineHasDied is true it then
        /// reports each module's unfinished work through the matching completion event and clears
        /// xStatus.
        /// </summary>
        public void SystemControllerDiscard(bool EngineHasDied)
        {
            //clean up first, check events later (else shadow stuff will take ages)

            LOG("DISCARDING SYSTEM CONTROLLER");
            try
            {
                // A launched engine is stopped with a kill action, a wait, a second kill action if
                // it has not exited, and a forced process kill; in debug mode only the kill action
                // is sent.
                if (StartProcess)
                {
                    if (EngineCheckTimer != null)
                    { 
                        EngineCheckTimer.Stop();
                    }
                    if (WhProcessApp != null)
                    {
                        //try to gracefully kill
                        if (!Environment.HasShutdownStarted && !WindowsShuttingDown)
                        {
                            LOG("Trying to gracefully kill engine");
                            XMLStatusKill();
                            // During system or Windows shutdown this sequence is skipped and the
                            // process is left as it is.
                            if (!WhProcessApp.WaitForExitAfterShutdownSignal())
                            {
                                XMLStatusKill();
                            }
                            // The process is killed even after a clean exit, so the engine is gone
                            // when discard returns.
                            WhProcessApp.KillProcess();
                        }
                        else
                        {
                            LOG("Windows shutdown - engine not killed gracefully");
                        }
                    }
                }
                else
                {
                    XMLStatusKill();
                }

                LOG("---- END ----");
                // The log is closed here, so LOG calls after this point, such as those from the
                // finally block's events, cannot reach the file.
                if (SysContLogFile != null)
                {
                    SysContLogFile.FileClose();
                }

            }
            catch
            {
            }
            finally
            {
                // Runs even if the cleanup above threw, since that catch is empty.
                if (EngineHasDied)
                {
                    bool x1 = false;
                    foreach (XMLStatusModule a in xStatus.StatusList)
                    {
                        // The range test relies on the numeric order of Status: every value from
                        // Backup_in_queue to BackgroundProcess_error is reported as a snapshot
                        // that finished with errors.
                        if ((int)a.Status >= (int)Status.Backup_in_queue && (int)a.Status <= (int)Status.BackgroundProcess_error)
                        {
                            if (snapshotFinishedWithErrors != null)
                            {
                                snapshotFinishedWithErrors(this, a.ModuleName);
                            }
                            x1 = true;
                        }
                        else if (a.Status == Status.Database_waiting)
                        {
                            if (changeCheckFinished != null)
                            {
                                changeCheckFinished(this, a.ModuleName);
                            }
                            x1 = true;
                        }
                        else if (a.Status == Status.Database_connecting)
                        {
                            if (finishedRestoreWithErrors != null)
                            {
                                finishedRestoreWithErrors(this, a.ModuleName);
                            }
                            x1 = true;
                        }
                        else if (a.Status == Status.Database_ready || a.Status == Status.Database_starting)
                        {
                            if (finishedRevert != null)
                            {
                                finishedRevert(this, a.ModuleName);
                            }
                            x1 = true;
                        }
                    }
                    // EndBusy is raised once, and only if at least one module was reported.
                    if (x1 && endBusy != null)
                    {
                        endBusy(this, new EventArgs());
                    }
                    // The status is replaced with an empty one so the same modules are not
                    // reported again.
                    xStatus = new Fenriro.Common.XMLStatus();
                }
            }
        }

        /// <summary>
        /// With a launched process object the answer comes from that process; otherwise any running
        /// process with the engine executable name, or with a second fixed name, counts as
        /// initialised.
        /// </summary>
        public bool IsEngineInitialised()
        {
            if(WhProcessApp != null)
            {
                return WhProcessApp.IsProcessRunning();
            }
            else
            {
                Process[] procs = Process.GetProcessesByName(ProductBrandManager.EngineExecutableName);
                if (procs.Length > 0 || Process.GetProcessesByName("TorviNix.Engine.vshost").Length > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Asks the poll thread for a status update and waits up to six 100 ms sleeps, about 600
        /// ms, for LastPollSuccess to change. It returns as soon as it changes, or silently when it
        /// does not.
        /// </summary>
        public void PollStatus()
        {
            if (xMaster.LogTraces > 0) 
            {
                LOG("POLL: " + MethodBase.GetCurrentMethod().Name + ": " + Thread.CurrentThread.Name); 
            }
            DateTime PreviousPollSuccess = LastPollSuccess;
            XMLStatusPoll();
            // c1 is tested before it is decremented, so with c1 at 5 the loop body runs six times.
            int c1 = 5;
            do
            {
                Thread.Sleep(100);
                if (PreviousPollSuccess != LastPollSuccess)
                {
                    break;
                }
            }
            while (c1-- > 0);
        }
        #endregion

        #region Private Functions - xml status thread

        /// <summary>
        /// Runs forever on a background thread, doing one remote status fetch each time PollNow is
        /// set and checking the flag every 100 ms.
        /// </summary>
        private void XMLStatusPollThread()
        {
            while (true)
            {
                if (PollNow)
                {
                    try
                    {
                        // After a failed poll, polling is skipped for 30 seconds so a broken
                        // connection is not retried on every request.
                        if(System.DateTime.Now.Subtract(LastPollError).CompareTo(TimeSpan.FromSeconds(30)) > 0)
                        {
                            // RemotingLock keeps a status fetch from overlapping a master push
                            // from XMLMasterSendReceiveThread.
                            lock (RemotingLock)
                            {
                                LastPollStart = System.DateTime.Now;

                                //get status
                                prov.GetXMLStatus();

                                // LastPollSuccess is updated only after the fetch returns, and
                                // PollStatus waits on exactly this change.
                                LastPollSuccess = System.DateTime.Now;
                            }
                        }
                        else
                        {
                            if (xMaster.LogTraces > 0)
                            {
                                LOG("Skipping Poll due to recent exception");
                            }
                        }
                    }
                    catch (Exception e) 
                    {
                        if (xMaster.LogTraces > 0) 
                        { 
                            LOG("EXCEPTION: " + e.Message + ": " + e.StackTrace); 
                        }
                        // Recording the error time starts the 30-second skip window checked above.
                        LastPollError = System.DateTime.Now;
                    }
                    finally
                    {
                        // The flag is cleared whether the poll ran, was skipped or failed, so each
                        // request causes at most one fetch; LastPollStart at MinValue marks that
                        // no poll is running.
                        PollNow = false;
                        LastPollStart = System.DateTime.MinValue;
                    }
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Gets the current state from the engine launched by the GUI. 
        /// If this fails then the GUI has lost connection to the 
        /// engine process.
        /// </summary>
        private void XMLStatusPoll()
        {
            try
            {
                // A live poll thread only needs the flag set; this call does not wait for the
                // poll.
                if (StatusPollThread != null && StatusPollThread.IsAlive)
                {
                    PollNow = true; 
                    return;
                }
                // A thread object that is no longer alive is aborted, with any exception ignored,
                // before it is replaced by a new thread.
                if (StatusPollThread != null)
                {
                    if (xMaster.LogTraces > 0)
                    {
                        LOG("POLL THREAD: = " + StatusPollThread.ThreadState.ToString());
                    }
                    try
                    {
                        StatusPollThread.Abort();
                    }
                    catch (Exception ex)
                    {
                        if (xMaster.LogTraces > 0)
                        {
                            LOG("EXCEPTION: " + ex.Message);
                        }
                    }
                }

                if (xMaster.LogTraces > 0) { LOG("Starting new poll thread now"); }
                // PollNow is set before the thread starts, so its first pass performs a poll.
                StatusPollThread = new Thread(XMLStatusPollThread);
                PollNow = true;
                StatusPollThread.IsBackground = true;
                StatusPollThread.Start();
                // The 500 ms pause gives the new thread time to start its first poll before this
                // method returns.
                System.Threading.Thread.Sleep(500);
                return;
            }
            catch (Exception e)
            {
                if (xMaster.LogTraces > 0) 
                { 
                    LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace); 
                }
                return;
            }
        }

        /// <summary>
        /// Runs one master push on its own thread so the caller can time it out. The engine's
        /// result is stored on the passed XMLSendReceiveClass, which the caller reads after Join.
        /// </summary>
        private void XMLMasterSendReceiveThread(object Param)
        {
            XMLSendReceiveClass m_XMLSendReceiveClass;
            // The same lock as the poll thread, so a push waits for any fetch in progress and the
            // two never share prov at once.
            lock (RemotingLock)
            {
                m_XMLSendReceiveClass = Param as XMLSendReceiveClass;

                //returns HasActedUponMasterFile
                m_XMLSendReceiveClass.PassResult = prov.PushXMLMaster(m_XMLSendReceiveClass.xMaster);
            }
        }

        /// <summary>
        /// Saves the current Configuration State to the EngineMaster.XML file.
        /// Changes are ONLY visible to the service of the GUI once this
        /// has happened.
        /// </summary>
        /// <param name="PassedTimeout">
        /// Run this function until timeout. Guarantees that call will resolve.
        /// 0 ... infinite
        /// 500 ... actual expected time, really fast
        /// 1000... 
        /// 2000... 
        /// 5000... fairly safe for slow normal circumstances
        /// 20000... slow because of massive database startup load
        /// 600000 ... 10 minutes guaranteed
        /// </param>
        /// <returns>
        /// 0 - Success
        /// 1 - Exception occurred (Message showing)
        /// 2 - Engine not running or failed to write XML master
        /// </returns>
        private int XMLMasterSendReceive(Timeouts PassedTimeout, out SortedList<string, int> PassResult, out String Exception)
        {
            // Returns 2 if the push timed out and was aborted; xMaster then keeps its previous
            // contents.
            Exception = "";
            PassResult = new SortedList<string, int>();
            

            // Shared with the push thread: the caller reads PassResult from it after the thread
            // has finished.
            XMLSendReceiveClass m_XMLSendReceiveClass;

            try
            {
                LOG("Getting lock: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + System.Threading.Thread.CurrentThread.Name);
                // SubmitLock serialises whole submissions, so two callers cannot interleave the
                // write, push and copy steps below.
                lock (SubmitLock)
                {
                    // With a launched engine that is no longer running, nothing is written or
                    // pushed and 2 is returned.
                    if (StartProcess)
                    {
                        if (!WhProcessApp.IsProcessRunning()) //->
                        {
                            return 2;
                        }
                    }

                    //Attempt to write NewMaster to MasterPath
                    LOG("Writing XML Master");
                    // XMLSetMasterFile returns true on failure; NewMaster is then reset from
                    // xMaster, dropping the unsaved changes.
                    if (XMLSetMasterFile(ref NewMaster))
                    {
                        XMLMaster.Clone(ref xMaster, ref NewMaster);
                        return 2;
                    }

                    LOG("Pushing new XML Master");
                    m_XMLSendReceiveClass = new XMLSendReceiveClass();
                    m_XMLSendReceiveClass.xMaster = NewMaster;

                    // The thread is kept in MasterPushThread so that a push which runs past the
                    // timeout can be aborted.
                    MasterPushThread = new Thread(XMLMasterSendReceiveThread);
                    MasterPushThread.Start(m_XMLSendReceiveClass);
                    System.Threading.Thread.Sleep(100);
                    // The Timeouts value is used as the Join timeout in milliseconds, after a
                    // fixed 100 ms pause.
                    MasterPushThread.Join((int)PassedTimeout);

                    // A push still running after the timeout is aborted and counted as failed,
                    // without copying NewMaster into xMaster.
                    if (MasterPushThread.IsAlive)
                    {
                        try
                        {
                            MasterPushThread.Abort();
                        }
                        catch
                        {
                        }
                        return 2;
                    }
                    // PassResult stays an empty list when the engine returned null.
                    if (m_XMLSendReceiveClass.PassResult != null)
                    {
                        PassResult = m_XMLSendReceiveClass.PassResult;
                    }

                    // Only here, after a completed push, does the new configuration become the
                    // accepted xMaster.
                    XMLMaster.Clone(ref NewMaster, ref xMaster);
                    LOG("Released lock: " + System.Reflection.MethodBase.GetCurrentMethod().Name +  ": " +  System.Threading.Thread.CurrentThread.Name);
                    return 0;
                    
                }
            }
            catch (Exception e)
            {
                LOG("EXCEPTION: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + e.Message + ": " + e.StackTrace);
                // On an exception NewMaster is rolled back to xMaster and rewritten to disk, so
                // the file matches the last accepted configuration.
                XMLMaster.Clone(ref xMaster, ref NewMaster);
                XMLSetMasterFile(ref NewMaster);
                Exception = e.Message + " " + e.StackTrace;
                return 1;
            }
            finally
            {
                // Every exit, including the early returns of 2, triggers a status poll so the
                // status reflects the result of the submission.
                if (xMaster.LogTraces > 0) { LOG("POLL: New Submission: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + Thread.CurrentThread.Name); }
                XMLStatusPoll();
            }
        }

        /// <summary>
        /// Sends the kill action up to six times, 200 ms apart, stopping at the first Success;
        /// exceptions end the attempts silently.
        /// </summary>
        private void XMLStatusKillThread()
        {
            try
            {
                // x1 is tested before it is decremented, so 5 yields six attempts.
                int x1 = 5;
                do
                {
                    LOG("Pushing XML Status Kill");
                    if (prov.PushAction(RemotingAction.Kill, null) == ReturnResult.Success)
                    {
                        return;
                    }
                    System.Threading.Thread.Sleep(200);
                }
                while (x1-- > 0);
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Runs the kill attempts on a separate thread and waits 100 ms plus up to 3000 ms, so a
        /// stalled remote call blocks discard for at most about 3.1 seconds before the thread is
        /// aborted.
        /// </summary>
        private void XMLStatusKill()
        {
            Thread m_thread = new Thread(XMLStatusKillThread);
            m_thread.Start();
            System.Threading.Thread.Sleep(100);
            m_thread.Join(3000);
            if (m_thread.IsAlive)
            {
                try
                {
                    m_thread.Abort();
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Private Functions - Push Action To Engine
        /// <summary>
        /// Same six attempts at 200 ms intervals as the kill thread, for any RemotingAction passed
        /// in boxed as an object; unlike the kill thread it logs an exception before giving up.
        /// </summary>
        private void SendActionToEngineThreadMethod(object Action)
        {
            try
            {
                // Tested before decrement, so the action is pushed at most six times.
                int x1 = 5;
                do
                {
                    LOG("Pushing Action to Engine: " + ((RemotingAction)Action).ToString());
                    if (prov.PushAction((RemotingAction)Action, null) == ReturnResult.Success)
                    {
                        return;
                    }
                    System.Threading.Thread.Sleep(200);
                }
                while (x1-- > 0);
            }
            catch (Exception e)
            {
                LOG("Error Pushing Action to Engine: " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Blocks the caller for at most about 3.1 seconds (a 100 ms pause plus a 3000 ms join) and
        /// returns no result; an action whose pushes are still running is aborted and gets no
        /// further attempts.
        /// </summary>
        public void SendActionToEngine(RemotingAction Action)
        {
            // A new thread is created per call, so concurrent callers each push their action
            // independently.
            Thread m_thread = new Thread(SendActionToEngineThreadMethod);
            m_thread.Start(Action);
            System.Threading.Thread.Sleep(100);
            m_thread.Join(3000);
            if (m_thread.IsAlive)
            {
                try
                {
                    m_thread.Abort();
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}
