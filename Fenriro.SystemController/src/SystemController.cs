/*
 * Acts as a single shared controller object that holds the program's drive, cache, migration,
 * maintenance and polling state, plus the events it raises to listeners. The private constructor
 * builds that state once, on first use of Instance: it hooks the drive detector's arrival, removal
 * and shutdown events and creates its timers disabled. Remoting ports are set up by
 * InitialisePorts, which asks XMLRemotingPortFile for free TCP ports, writes them with
 * SetRemotingPortsFile and reads them back with GetRemotingPortsFile to confirm the file holds
 * them. LOG writes every diagnostic line under one lock, and only once a log file object has been
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Fenriro.Common;
using Fenriro.Remoting;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using ReturnResult = Fenriro.Common.Definitions.ReturnResult;

namespace Fenriro.SystemController
{
    public partial class SystemController : ISystemController
    {
        /// <summary>
        /// Backing field for Instance, left null until the first read of that property.
        /// </summary>
        static SystemController instance = null;

        #region Module return fields

        /// <summary>
        /// Public settable restart bookkeeping; the timestamp is nullable, so null can mean no
        /// restart has been recorded.
        /// </summary>
        public int ProcessRestartCount { get; set; }
        public DateTime? ProcessLastRestartTimeStamp { get; set; }

        /// <summary>
        /// Restart limits: 3 attempts and 120 seconds, readable from outside only through the two
        /// get-only properties below.
        /// </summary>
        private int maxRestartAttempts = 3;
        private int resetRestartCounterSeconds = 120;

        public int MaxRestartAttempts
        {
            get { return maxRestartAttempts; }
        }
        public int ResetRestartCounterSeconds
        {
            get { return resetRestartCounterSeconds; }
        }
        #endregion

        #region fields

        //Special XML Settings Document
        private XMLMaster xMaster;
        /// <summary>
        /// A second XMLMaster, created in the constructor alongside xMaster, so both are non-null
        /// from construction.
        /// </summary>
        private XMLMaster NewMaster;
        private XMLStatus xStatus;
        private RemotingObjectProvider prov;
        private DriveDetector mDetector;
        private List<LogicalDrive> LogicalDrives;
        private LogicalDrive ChosenDrive;
        private LogicalDrive CachedUNCDrive;
        private System.Timers.Timer DriveTimer;
        private DriveDetectorEventArgs DriveArrivedArgs;
        private System.Timers.Timer EngineCheckTimer;
        private WhLogFile SysContLogFile;
        /// <summary>
        /// Lock taken by LOG so that concurrent callers, such as timer threads and worker threads,
        /// write whole lines to the log file one at a time.
        /// </summary>
        object LogFileLock;
        private ProcessApp WhProcessApp;
        private bool StartProcess;
        private bool DoingChanges;
        private bool DoingAdditions;
        private bool DoingRemovals;
        private bool DoingStartSnapshot;
        private bool ModifyModuleDetailsPending;
        private bool ReceivedRestartMe;
        public bool ProgramClosing;
        public bool WindowsShuttingDown;
        /// <summary>
        /// Set to the current time by mDetector_WinShutDown; it stays DateTime.MinValue if that
        /// event never fires.
        /// </summary>
        private DateTime LastWindowsShuttingDown;
        private System.Timers.Timer ProgressTimer;
        private List<ModuleErrorEntry> ModuleErrorCache;
        private SortedList<string, DateTime> ModuleSnapshotCache;
        private Dictionary<string, XMLResultsCollection> GlobalResultsCache;
        private Dictionary<string, int> GlobalSnapshotCount;
        private object SubmitLock;
        private object UpdateResultsCacheLock;
        private object ModifyDrivesLock;
        private object ModuleListLock;
        private object MaintenanceTestLock;
        private Thread MigrateDrivesThread;
        /// <summary>
        /// Starts at -3 in the constructor, while MigrateLastProgress starts at -1, so the two
        /// differ before any migration runs.
        /// </summary>
        private int MigrateProgress;
        private bool MigrateRevert;
        private bool MigrateAbort;
        private long MigrateFileCount;
        private long MigrateCurrentFile;
        private string MigrateFileName;
        private DateTime MigrateStart;
        private DateTime MigrateLastCheck;
        private DateTime MigrateLastTimeLeft;
        private TimeSpan MigrateTimeLeft;
        private int MigrateLastProgress;
        private List<string> MigrateErrors;
        private Thread MaintenanceThread;
        private DateTime LastMaintenanceAttempt;
        private DateTime LastMaintenanceSuccess;
        private bool MaintenanceUrgent;
        private bool AbortMaintenance;
        private BackgroundWorker PurgeDataThread;
        private List<string> PurgeErrors;
        private long PurgeSize;
        private Thread StatusPollThread;
        private Thread MasterPushThread;
        private object RemotingLock;
        private DateTime LastPollError;
        private DateTime LastPollSuccess;
        private DateTime LastPollStart;
        private bool PollNow;

        //events -drive
        public event DriveEventHandler AddingDrive;
        public event DriveEventHandler AddedDrive;
        public event DriveEventHandler RemovingDrive;
        public event DriveEventHandler RemovedDrive;
        public event ModuleModifyListEventHandler NewModuleModifyListReceived;
        public event ModuleListModifiedEventHandler ModuleListModified;
        public event ProgressEventHandler ConnectionProgress;

        //events -xml
        public event MessageEventHandler LogMessage;
        public event MessageEventHandler StatusMessage;
        public event ModuleEventHandler CleaningTemp;
        public event ModuleEventHandler CleaningTempDone;
        public event ModuleEventHandler CleaningDeletedItems;
        public event ModuleEventHandler CleaningDeletedItemsDone;
        public event ModuleEventHandler CleaningErrorLogs;
        public event ModuleEventHandler CleaningErrorLogsDone;
        public event ModuleEventHandler CleaningResultsLogs;
        public event ModuleEventHandler CleaningResultsLogsDone;
        public event ModuleEventHandler CleaningVersions;
        public event ModuleEventHandler CleaningVersionsDone;
        public event ModuleEventHandler CleaningVersionsNotSubmitted;
        public event ModuleEventHandler GatheringSpace;
        public event ModuleEventHandler GatheringSpaceDone;
        public event ModuleEventHandler LoadingModuleList;
        public event ModuleEventHandler LoadingModuleListDone;
        public event ModuleEventHandler ProcessingResults;
        public event ModuleEventHandler ProcessingResultsDone;
        public event ModuleEventHandler SubmittingStorage;
        public event ModuleEventHandler SubmittingStorageDone;
        public event ModuleEventHandler SubmittingOops;
        public event ModuleEventHandler SubmittingOopsDone;
        public event ModuleEventHandler TakingProfile;
        public event ModuleEventHandler TakingProfileDone;
        public event ModuleEventHandler TakingSnapshot;
        public event ModuleEventHandler TakingSnapshotDone;
        public event ModuleEventHandler UpdatingMMDetails;
        public event ModuleEventHandler UpdatingMMDetailsDone;
        public event ModuleEventHandler UpdatingResultsCache;
        public event ModuleEventHandler UpdatingResultsCacheDone;
        public event ModuleEventHandler UpdatingSubmissionCache;
        public event ModuleEventHandler UpdatingSubmissionCacheDone;
        public event ModuleEventHandler ScanningExternalMD;
        public event ModuleEventHandler ScanningExternalMDDone;
        public event ProgressEventHandler ProgressChanged;
        public event NewTimeEventHandler NextTimeChanged;
        public event NewTimeEventHandler TimeSinceLastOperationChanged;
        public event EventHandler EngineChecking;
        public event EventHandler EngineCheckingDone;
        public event EventHandler EngineRestarting;
        public event EventHandler EngineRestartingDone;

        #endregion

        #region Win32 API

        //interop methods for finding files
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Continues a search opened by FindFirstFile on the same handle. It returns false when no
        /// entry remains or on failure; because SetLastError is true, Marshal.GetLastWin32Error can
        /// tell the two apart.
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool FindNextFile(SafeFileHandle hFindFile, out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Ends a search started by FindFirstFile and returns false on failure, with the error code
        /// kept for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool FindClose(SafeFileHandle hFindFile);

        #endregion

        #region constructor

        /// <summary>
        /// Private, so the only way to get a controller is through Instance. Every lock object and
        /// collection is created here, so fields used under lock or enumerated are never null after
        /// construction.
        /// </summary>
        private SystemController()
        {
            xMaster = new XMLMaster();
            NewMaster = new XMLMaster();
            xStatus = new XMLStatus();
            mDetector = new DriveDetector();
            // The detector's callbacks are wired before anything else can use the object, so a
            // drive change or shutdown notice arriving later reaches these handlers.
            mDetector.DeviceArrived += OnDriveArrived;
            mDetector.DeviceRemoved += OnDriveRemoved;
            mDetector.WinShutDown += mDetector_WinShutDown;
            // A 1000 ms interval, created disabled: DriveTimer_Elapsed runs only after Enabled is
            // set to true. System.Timers.Timer raises Elapsed on a thread-pool thread, not the
            // thread that enabled it.
            DriveTimer = new System.Timers.Timer(1000);
            DriveTimer.Enabled = false;
            DriveTimer.Elapsed += new System.Timers.ElapsedEventHandler(DriveTimer_Elapsed);
            LogicalDrives = new List<LogicalDrive>();
            ChosenDrive = new LogicalDrive();
            DoingAdditions = false;
            DoingChanges = false;
            DoingRemovals = false;
            DoingStartSnapshot = false;
            ModifyModuleDetailsPending = false;
            ReceivedRestartMe = false;
            ProgramClosing = false;
            WindowsShuttingDown = false;
            LastWindowsShuttingDown = DateTime.MinValue;
            // A 500 ms progress tick, also disabled until it is started, with its Elapsed event on
            // a pool thread like DriveTimer.
            ProgressTimer = new System.Timers.Timer(500);
            ProgressTimer.Enabled = false;
            ProgressTimer.Elapsed += new System.Timers.ElapsedEventHandler(ProgressTimer_Elapsed);
            SubmitLock = new object();
            ModifyDrivesLock = new object();
            UpdateResultsCacheLock = new object();
            RemotingLock = new object();
            ModuleListLock = new object();
            MaintenanceTestLock = new object();
            LogFileLock = new object();
            MigrateDrivesThread = null;
            // The migration fields start at fixed values: progress -3, empty file name, MinValue
            // times and TimeSpan.MinValue time left.
            MigrateProgress = -3;
            MigrateRevert = false;
            MigrateAbort = false;
            MigrateFileCount = 0;
            MigrateCurrentFile = 0;
            MigrateFileName = "";
            MigrateStart = DateTime.MinValue;
            MigrateLastCheck = DateTime.MinValue;
            MigrateLastTimeLeft = DateTime.MinValue;
            MigrateTimeLeft = TimeSpan.MinValue;
            MigrateLastProgress = -1;
            MigrateErrors = new List<string>();
            MaintenanceThread = null;
            LastMaintenanceSuccess = DateTime.MinValue;
            LastMaintenanceAttempt = DateTime.MinValue;
            ModuleErrorCache = new List<ModuleErrorEntry>();
            ModuleSnapshotCache = new SortedList<string, DateTime>();
            GlobalResultsCache = new Dictionary<string, XMLResultsCollection>();
            GlobalSnapshotCount = new Dictionary<string, int>();
            // The poll timestamps all start at DateTime.MinValue, so any comparison with
            // DateTime.Now sees them as far in the past until a poll sets them.
            LastPollError = DateTime.MinValue;
            LastPollSuccess = DateTime.MinValue;
            LastPollStart = DateTime.MinValue;
            PollNow = false;
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = assembly.GetName();
        }

        /// <summary>
        /// Raised by the drive detector when Windows signals shutdown. It records the fact in the
        /// public flag and its time, and this handler never clears the flag.
        /// </summary>
        void mDetector_WinShutDown(object sender, EventArgs e)
        {
            WindowsShuttingDown = true;
            LastWindowsShuttingDown = DateTime.Now;
            LOG("--- WINDOWS SHUTTING DOWN ---");
        }

        #region ports stuff

        /// <summary>
        /// Writes FreePorts to the remoting port file, retrying on ERROR with a one-second pause.
        /// It returns OK once a write succeeds with tries still at 1 or more.
        /// </summary>
        private ReturnResult SetRemotingPortsFile(ref XMLRemotingPort FreePorts)
        {
            // With 12 tries and the check below, the loop can make up to 13 write attempts and
            // sleep up to 12 seconds before giving up.
            int tries = 12;
            LOG("Setting with new ports: " + FreePorts.Port1.ToString() + " " + FreePorts.Port2.ToString());
            while (XMLRemotingPortFile.SetDocument(ref FreePorts) == ReturnResult.ERROR)
            {
                // Post-decrement: the value is compared before it drops. On the first failure 12 <
                // 1 is false and tries becomes 11. After the 12th failure tries is 0, so the next
                // failure breaks out with tries at -1.
                if (tries-- < 1) { break; }
                // Because tries has already been decremented, 12 - tries counts failures so far: 1
                // after the first, 12 after the twelfth.
                this.LOG("Failed to write document " + (12 - tries).ToString() + " times. Waiting...");
                Thread.Sleep(1000);
            }
            // Once tries is below 1, this reports ERROR for any exit from the loop from then on.
            if (tries < 1)
            {
                LOG("Timeout. Failed to set file");
                return ReturnResult.ERROR;
            }
            else
            {
                LOG("Set file OK!");
            }
            return ReturnResult.OK;
        }
        /// <summary>
        /// Same retry scheme as SetRemotingPortsFile, but it reads the port file into the passed
        /// structure, overwriting its fields when the read succeeds.
        /// </summary>
        private ReturnResult GetRemotingPortsFile(ref XMLRemotingPort FreePorts)
        {
            int tries = 12;
            LOG("Getting file...");
            while (XMLRemotingPortFile.GetDocument(ref FreePorts) == ReturnResult.ERROR)
            {
                if (tries-- < 1) { break; }
                this.LOG("Failed to get document " + (12 - tries).ToString() + " times. Waiting...");
                Thread.Sleep(1000);
            }
            if (tries < 1)
            {
                LOG("Timeout. Failed to get file");
                return ReturnResult.ERROR;
            }
            else
            {
                LOG("Get file OK!");
            }
            return ReturnResult.OK;
        }

        /// <summary>
        /// Returns OK only when the ports read back from the file equal the ones just chosen,
        /// either on the first read or after one rewrite. Any exception is logged with its stack
        /// trace and turned into ERROR, so callers never see it thrown.
        /// </summary>
        private ReturnResult InitialisePorts(ref XMLRemotingPort FreePorts)
        {
            XMLRemotingPort checkPorts = new XMLRemotingPort();
            try
            {
                LOG("Initialising ports...");
                LOG("Getting free ports...");
                // FreeTcpPort fills the caller's structure through its out parameter, so the ports
                // end up in the caller's variable even if a later step returns ERROR.
                XMLRemotingPortFile.FreeTcpPort(out FreePorts);
                FreePorts.Time_Stamp = DateTime.Now;
                LOG("Setting document...");
                //try to record the found ports in the file
                if (SetRemotingPortsFile(ref FreePorts) == ReturnResult.ERROR) { return ReturnResult.ERROR; }
                // A short pause between the write and the read-back.
                Thread.Sleep(100);
                LOG("Re-opening file for re-check");
                if (GetRemotingPortsFile(ref checkPorts) == ReturnResult.OK)
                {
                    // Both ports must match. A mismatch on either one triggers exactly one more
                    // write, a 5-second wait and a final comparison, with no further retries.
                    if (checkPorts.Port1 != FreePorts.Port1 || checkPorts.Port2 != FreePorts.Port2)
                    {

                        LOG("Ports do not match... writing file again");
                        if (SetRemotingPortsFile(ref FreePorts) == ReturnResult.ERROR) { return ReturnResult.ERROR; }
                        LOG("Waiting a few seconds for file to be written to disk");
                        Thread.Sleep(5000);
                        LOG("Trying again...");
                        if (GetRemotingPortsFile(ref checkPorts) == ReturnResult.OK)
                        {
                            LOG("Got file");
                            // The second and last check; a mismatch here returns ERROR even though
                            // the file was written successfully twice.
                            if (checkPorts.Port1 != FreePorts.Port1 || checkPorts.Port2 != FreePorts.Port2)
                            {
                                LOG("Still no match. Returning error");
                                return ReturnResult.ERROR;
                            }
                        }
                        else
                        {
                            LOG("Cannot reopen file for checking");
                            return ReturnResult.ERROR;
                        }
                    }
                }
                else
                {
                    LOG("Cannot reopen file for checking");
                    return ReturnResult.ERROR;
                }
                LOG("Succeeded with ports: " + FreePorts.Port1.ToString() + " " + FreePorts.Port2.ToString());
                return ReturnResult.OK;
            }
            catch (Exception e)
            {
                LOG("Exception in ports method" + e.Message + " " + e.StackTrace);
                return ReturnResult.ERROR;
            }
        }

        #endregion

        #endregion

        #region static things for getting instance

        /// <summary>
        /// Creates the controller on the first get and returns that same object on every later get.
        /// The check-then-create step has no lock around it.
        /// </summary>
        public static SystemController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SystemController();
                }
                return instance;
            }
        }

        #endregion

        #region logfiles

        /// <summary>
        /// Writes one line as the short date, then hour, minute and second padded to two digits,
        /// then the text and CRLF; at 9:05:03 the time part reads "09:05:03: ". Each part reads
        /// DateTime.Now separately.
        /// </summary>
        private void LOG(String Text)
        {
            // The constructor does not assign SysContLogFile, so every LOG call is silently
            // dropped until a log file object is set.
            if (SysContLogFile != null)
            {
                lock (LogFileLock)
                {
                    SysContLogFile.FileWrite(DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + ": " + Text + "\r\n", true);
                }
            }
        }

        #endregion
    }
}
