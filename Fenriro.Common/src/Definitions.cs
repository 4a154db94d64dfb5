namespace Fenriro.Common
{
	public class Definitions
	{
		/// <summary>
		/// The members do not share one unit. The first three are milliseconds (IDLE_INTERVAL =
		/// 900000 ms, or 15 min), MAX_IDLE_INTERVAL is a tick count, and POSTPONE_INTERVAL is in
		/// minutes.
		/// </summary>
		public enum Intervals
		{
			WORM_TICK_INTERVAL = 60 * 1000,									// 1 minute
			SMALLTIMER_TICK_INTERVAL = 2000,
			IDLE_INTERVAL = 15 * 60 * 1000,
			MAX_IDLE_INTERVAL = 2,													// After idling for this ammount of consequetive WORM_TICK_INTERVAL's without activity, Engine will be persistently busy
			POSTPONE_INTERVAL = 5                                   // 5 min.
		}

		public enum MetaDataEntry
		{
			STARTBACKUP,											// 0
			ENDBACKUP,												// 1
			STARTEXISTED,											// 2
			ENDEXISTED,												// 3
			CopiedDate = STARTBACKUP,
			DirectoryCreation = STARTBACKUP,
			Excluded = STARTEXISTED,
			FileDeletion = ENDEXISTED,
		}

		public enum ConsistencyTrace
		{
			ADD,
			RENAME,
			DELETEFILE,
			DELETEDIR,
			CREATE,
			CHANGE,
			REVERSEDELTACHANGE,
			REVERSEDELTACREATE,
			FOMOVE = 8,												// Timestamped file moved back to its name on revert
			FOADD = ADD,
			BackupStarted = ADD,
			FORENAME = RENAME,
			ConsistencyDirectoryRename = RENAME,
			FODELETE = DELETEFILE,
			ConsistencyFileDeletion = DELETEFILE,
			FORMDIR = DELETEDIR,
			ConsistencyDirectoryDeletion = DELETEDIR,
			DeletionStarted = DELETEDIR,
			FOMKDIR = CREATE,
			ConsistencyDirectoryCreation = CREATE,
			FOMODIFY = CHANGE,
			Changed = CHANGE,
			FODELTARENAME = REVERSEDELTACHANGE,
			ConsistencyCache = REVERSEDELTACHANGE,
			ConsistencyFileDeletionRename = FOMOVE,
		}

		public enum Frequencies
		{
			NULL,
			HALF_HOURLY,
			HOURLY,
			BI_HOURLY_ODD,
			BI_HOURLY_EVEN,
			TWICE_DAILY,
			DAILY,
			MANUAL,
			ON_DRIVE,
			FUZZY,
			ON_IDLE,
			EVERY_X_MINUTES,
			EVERY_X_MINUTES_DRIVE,
			EVERY_X_HOURS,
			EVERY_X_HOURS_DRIVE,
			MANUAL_DRIVE,
			DEFAULT,
			Fuzzy_Every_X_Mins = 17,
			Fuzzy_Every_X_Hours = 18,
			EVERY_WEEKS = 19,
			timer_monthly = 20,
			Every_30_Mins = HALF_HOURLY,
			Every_Hour = HOURLY,
			Every_2_hours = BI_HOURLY_ODD,
			Every_4_hours = BI_HOURLY_EVEN,
			Twice_Daily = TWICE_DAILY,
			Daily_Step_2 = DAILY,
			Daily = DAILY,
			EVERY_DAYS_NO_OFFSET = DAILY,
			timer_daily = DAILY,
			Never = MANUAL,
			Unscheduled = MANUAL,
			OnFenriroConnect = ON_DRIVE,
			timer_disk = ON_DRIVE,
			On_Change = FUZZY,
			Continuous = FUZZY,
			On_Security_Policy = ON_IDLE,
			Every_X_Mins = EVERY_X_MINUTES,
			EveryMinute = EVERY_X_MINUTES,
			EVERY_MINUTES_NO_OFFSET = EVERY_X_MINUTES,
			EveryMinuteAndRestart = EVERY_X_MINUTES_DRIVE,
			Every_X_Hours = EVERY_X_HOURS,
			EveryXHoursInBackupWindow = EVERY_X_HOURS,
			EVERY_HOURS_NO_OFFSET = EVERY_X_HOURS,
			EveryXHoursInBackupWindowAndRestart = EVERY_X_HOURS_DRIVE,
			Inherit = DEFAULT,
			FREQUENCY_GROUP_DEFAULT = DEFAULT,
			timer_weekly = EVERY_WEEKS,
		}

		public enum ScheduleType
		{
			BLACKOUT = 0,
			FORCE = 1,
			INHERIT = 2,
			MAINTENANCE = 3,
			FREQUENCY = 4,
			ON_DRIVECONNECT = 5,
			DisableBetweenTimes = BLACKOUT,
		}

		public enum ScheduleDetail
		{
			NONE = 0,
			DoesNotRepeat = NONE,
		}

		public enum DriveTypes
		{
			UNKNOWN,												// 0
			NO_ROOT,												// 1
			REMOVABLE_DISK,											// 2
			LOCAL_DISK,												// 3
			NETWORK_DRIVE,											// 4
			CD_ROM,													// 5
			RAM_DISK,												// 6
			NetworkDrive = NETWORK_DRIVE,
			Network = NETWORK_DRIVE,
			RemoteDisk = NETWORK_DRIVE,
		}

		public enum TreeViewOperations
		{
			DELETE,
			ADD,
			EXCLUDE,
			UNEXCLUDE_FILES = 3,									// Remove the files one exclude filter matches
			Add = ADD,
			INCLUDE = ADD,
			Delete = EXCLUDE,										// Folder removal, which the engine runs as EXCLUDE
			Exclude = UNEXCLUDE_FILES,
		}

		public enum TreeViewChanges
		{
			INCLUDED,
			UNINCLUDED,
			EXCLUDED,
			UNEXCLUDED,
			Added = INCLUDED,
			Include = INCLUDED,
			IncludeAdd = INCLUDED,
			Unincluded = UNINCLUDED,
			Uninclude = UNINCLUDED,
			UnInclude = UNINCLUDED,
			Remove = UNINCLUDED,
			Include_To_Exclude = UNINCLUDED,
			DIRECT_INCLUDE = UNINCLUDED,							// The entry a purge marks is the one shown as Include_To_Exclude
			ExcludeAdded = EXCLUDED,
			Exclude = EXCLUDED,
			ExcludeAdd = EXCLUDED,
			Unexcluded = UNEXCLUDED,
			Unexclude = UNEXCLUDED,
			UnExclude = UNEXCLUDED,
		}

		public enum ModuleActions
		{
			NULL,													// We might not have anything to do if poll returns valid data (e.g. if we can't connect or if we're  servicing a local UI request)
			START,													// Starting ("checking" or "creating a snapshot")
			STOP,													// Stopped normally
			RESTART,												// Restart
			CLEANLOG,												// Clear Log File
			RESTART_FL,                                             // Restart fully
			START_BAK,                                              // Starting from backup version
			CANCEL_PENDING,                                         // Cancel pending instruction
			ABORT_SNAPSHOT,                                         // Abort Snapshot
			ABORT_CHECK,                                            // Abort Consistency Check
			ABORT_SNAPSHOT_JOBLIST,                                 // Abort Snapshot (from joblist)
			ABORT_CHECK_JOBLIST,                                    // Abort Consistency Check (from joblist)
			/// <summary>
			/// The members above are numbered implicitly 0 to 11, so 12 is unused. Inserting a
			/// member above shifts those values, while RESTORE and the members after it stay at 13,
			/// 14 and 15.
			/// </summary>
			RESTORE = 13,
			ABORT_RESTORE, 										    // Abort Restore operation
			REVERT,												    // Restoring exactly (removing excess)
			DO_BACKUP_NOW_MANUAL = 16,								// Back up now
			DEACTIVATE_AFTER_CHECKIN = 17,							// Clear Log File and stay stopped
			ERROR_DEACTIVATE = 18,
			SNAPSHOT_SUCCEEDED = 19,
			VERIFY_CONSISTENCY = 20,
			GlobalMasterChangeDestFolder = 21,
			GlobalMasterFATSOOn = 22,
			RollbackCompleted = 23,
			RollbackFailed = 24,
			AddLock = 25,
			RenameModule = 26,
			RenameLock = 27,
			RemoveModule = 28,
			RemoveLock = 29,
			RetryPending = 30,
			AssignFrequency = 31,
			SimulateBackup = 32,
			BackupAndCatchUp = 33,
			Database = 34,
			BackgroundCalcSize = 35,
			ShowSchedule = 36,
			BackgroundCalcSpaceRequired = 37,
			CleanSnapshots = 38,
			TrimSingleSnapshot = 39,
			StripExcludedFolders = 40,
			CheckForMerge = 41,
			CheckForOverflow = 42,
			CreateSingleSnapshot = 43,
			NoEffect = NULL,
			Nothing = NULL,
			None = NULL,
			NoAction = NULL,
			NOACTIONINDICATED = NULL,
			Idle = NULL,
			Activate = START,
			ACTIVATE_MODULE = START,
			Start = START,
			Initialise = START,										// First push after start-up: the engine starts each module
			DEACTIVATE_MODULE = STOP,
			Stop = STOP,
			Delete = STOP,
			RestartModule = RESTART,
			DetailChanged = RESTART,
			DetailChangedExcludeKeep = RESTART,
			Modify = RESTART,
			ModifyModule = RESTART,
			PAUSE = RESTART,											// The engine restarts the watchers
			DEACTIVATE_AFTER_DELETE = CLEANLOG,
			CleanLeaveRunning = CLEANLOG,
			CleanStop = DEACTIVATE_AFTER_CHECKIN,
			Cancel = CANCEL_PENDING,
			POSTPONE_BACKUP_NOW = CANCEL_PENDING,
			ABORT = ABORT_SNAPSHOT,
			PrepareStop = ABORT_SNAPSHOT,
			AbortedOperation = ABORT_SNAPSHOT,
			CancelPrepare = ABORT_CHECK,
			CancelStop = ABORT_SNAPSHOT_JOBLIST,
			CancelPrepareStop = ABORT_CHECK_JOBLIST,
			DO_RESTORE_NOW_MANUAL = RESTORE,
			FenriroRestore = RESTORE,
			BackupRestore = RESTORE,
			FenriroAbortRestore = ABORT_RESTORE,
			Revert = REVERT,
			StartSnap = DO_BACKUP_NOW_MANUAL,
			Backup = DO_BACKUP_NOW_MANUAL,
			AddModule = GlobalMasterChangeDestFolder,
			AddRemovable = GlobalMasterFATSOOn,
		}

		public enum ModuleButtons
		{
			DISABLE,
			ENABLE,
			STARTSNAPSHOT,
			STOPSNAPSHOT,
			UPDATESETTINGS,
			BROWSE,
			CREATE,
			DELETE,
			STARTRESTORE,
			STOPRESTORE,
			CANCELQUEUE,
			CANCELPOSTPONED,
			ABORTCHECK,
			RENAME,
			REVERT,
			/// <summary>
			/// TOTAL is fixed at 14, the same value REVERT gets implicitly. Adding a button does
			/// not move it.
			/// </summary>
			TOTAL = 14,
			BACKUPButton = 15,
			HELPButton = 16,
			RETRYButton = 17,
			STARTButton = ENABLE,
			STOPButton = DISABLE,
			STARTSNAPSHOTButton = STARTSNAPSHOT,
			ABORTSNAPSHOTButton = STOPSNAPSHOT,
			DETAILSButton = UPDATESETTINGS,
			VIEWBUTTON = BROWSE,
			REMOVEButton = DELETE,
			RESTOREButton = STARTRESTORE,
			ABORTRESTOREButton = STOPRESTORE,
			ABORTBUTTON = CANCELQUEUE,
			ABORTPREPButton = ABORTCHECK,
			REVERTButton = REVERT,
			BTN_BACKUP = BACKUPButton,
		}

		public enum GlobalStatus
		{
			/// <summary>
			/// No member is 0, so default(GlobalStatus) names no status. DOING_VSS starts at 10, so
			/// the members after it are 11, 12 and 13.
			/// </summary>
			IDLE = 1,
			DOING_VSS = 10,
			VSS_ACTIVE,
			DOING_MIRROR,
			DOING_MAINTENANCE,
			Disabled = 14,
			RestoringBackup = 15,
			CriticalError = 16,
			RestorePending = 17,
			Ready = IDLE,
			VSS_Stage1_Setup = DOING_VSS,
			Busy = DOING_VSS,
			VSS_Active = VSS_ACTIVE,
			Mirroring_Now = DOING_MIRROR,
		}

		public enum Status
		{
			NULL,
			IDLE,
			DOING_CHECK,
			STOPPED,
			CALC_SIZE,
			DOING_FIRST,
			DOING_TREE,
			DOING_HISTORY,
			DOING_SNAP,
			DOING_LIST,
			DOING_ROLLBACK,
			DOING_REVERT,
			DOING_RESTORE,
			Disabled = 13,
			BackupPending = 14,
			Removing = 15,
			Pending = 16,
			Awaiting = 17,
			Thawing = 18,
			RestorePending = 19,
			RUN_INIT = 20,
			LOSTCONNECTION = 21,
			Security_Policy_Change = 22,
			ERR = 23,
			Abort = 24,
			Aborting = 25,
			OK = NULL,												// No change: UpdateStatus keeps the status it has
			Unchanged = NULL,
			None = NULL,
			NONE = NULL,
			Active = IDLE,
			Ready = IDLE,
			Expecting_new_files = IDLE,
			Good = IDLE,
			Backup = IDLE,
			sSnapshot_Finish = IDLE,
			Checking = DOING_CHECK,
			Logging = DOING_CHECK,
			Logged = DOING_CHECK,
			AACALCDISKSPACE = DOING_CHECK,
			Database_waiting = DOING_CHECK,
			Off = STOPPED,
			Stopped = STOPPED,
			UNINITIALISED = Disabled,								// A module the engine has deactivated is disabled for the manager
			Busy = CALC_SIZE,
			AASNAPSHOT = CALC_SIZE,									// AASNAPSHOT to AAPAUSETIMEDBACKUP: a snapshot runs
			Backup_in_queue = CALC_SIZE,
			ProcessLogBackup = DOING_FIRST,
			sFirstBackup_Start = DOING_FIRST,
			Creating = DOING_FIRST,
			GeneratingExplorerTree = DOING_TREE,
			sSnapshot_ProcessingTreeViewOperations = DOING_TREE,
			GeneratingHistory = DOING_HISTORY,
			sSnapshot_PatchingHistoryDirectory = DOING_HISTORY,
			ModuleFinalisation = DOING_HISTORY,
			BackingUp = DOING_SNAP,
			sSnapshot_Start = DOING_SNAP,
			ModuleSimulationInProgress = DOING_SNAP,
			ModuleCopyInProgress = DOING_SNAP,
			JobListAttached = DOING_SNAP,
			S_TAKINGSNAPSHOT = DOING_SNAP,
			ProcessingLog = DOING_LIST,
			sSnapshot_PreparingForSnapshot = DOING_LIST,
			AAPAUSETIMEDBACKUP = DOING_LIST,
			BackgroundProcess_error = DOING_LIST,
			S_LOADED = DOING_LIST,
			RollingBack = DOING_ROLLBACK,
			sSnapshot_Failed = DOING_ROLLBACK,
			Database_ready = DOING_ROLLBACK,
			WaitingForElevation = DOING_REVERT,
			REVERTING = DOING_REVERT,
			Database_starting = DOING_REVERT,
			RestoringBackup = DOING_RESTORE,
			Restore = DOING_RESTORE,
			AARESTORENOW = DOING_RESTORE,
			Restoring = DOING_RESTORE,
			Database_connecting = DOING_RESTORE,
			Error = ERR,
			nOperationError = ERR,
		}

		public enum ServiceState
		{
			VSS_ACTIVE,
			PENDING,
			VSS_BUSY,
			FAILED,
			TO_KILL,
			BAD_REQUEST,
			BUSY = VSS_ACTIVE,
			Ready = VSS_ACTIVE,
			READY = PENDING,
			Setting_Up = PENDING,
			IN_USE = VSS_BUSY,
			Age_Of_Exploration = VSS_BUSY,
			AVAILABLE = FAILED,
			Profile_Error = FAILED,
			DELETE = TO_KILL,
			ERROR = BAD_REQUEST,
		}

		/// <summary>
		/// Each member is a single bit so they can be OR-ed together. Without [Flags], ToString()
		/// on a combination prints the number.
		/// </summary>
		public enum MessageHandlerType
		{
			RESTARTME = 0x0001,
			POPUP_ALWAYS = 0x0002,
			POPUP_IF_OPEN = 0x0004,
			POPUP_OR_BALLOON = 0x0008,
			BALLOON = 0x0010,
			CHANGE_ICON_ERROR = 0x0020,
			CHANGE_ICON_NOTIFICATION = 0x0040,
			IGNORE = 0x0080,
			CACHE = 0x0100,
			EMAIL = 0x0200,
			DO_NOT_CALLHOME = 0x0400,
			WARNING_ICON = 0x0800,
			INFO_ICON = 0x1000,
			LOG = 0x2000,
			HISTORY = 0x4000,
			WARNING = 0x8000,
			CALLHOME = 0x10000,
			STOPMODULE = 0x20000,
			REPORTERROR = 0x40000,
			POPUP_WARNING = 0x80000,
			ABORTRELOAD = 0x100000,
			ROLLBACK = 0x200000,
			FLAG_DOMIRRORCOPY = 0x400000,
			AddErrorMarkToExplorer = 0x800000,
			FORM_SHOW_AND_EMAIL = POPUP_ALWAYS,
			FORM_ONLY_IF_MANAGER_SHOW_AND_EMAIL = POPUP_IF_OPEN,
			FORM_ONLY_IF_MANAGER_SHOW_OR_POPUP_AND_EMAIL = POPUP_OR_BALLOON,
			FORM_DONT_SHOW_AND_EMAIL = EMAIL,
			FLAG_DONOTCALLHOME = DO_NOT_CALLHOME,
			FLAG_RESTARTSC = RESTARTME,
			RestartAndPrintMessageRestart = RESTARTME,
			BALLOON_SHOW = BALLOON,
			ICON_INFORMATION = INFO_ICON,
			ICON_WARNING = WARNING_ICON,
			AddToClientCache = CACHE,
		}

		public enum MessageSeverity
		{
			NOTIFICATION,
			WARNING,
			ERROR,
			FATAL,
			SERVICE_APP_ERROR,
			GLOBAL_APP_ERROR,
			System_Event = NOTIFICATION,
			Warning = WARNING,
			Data = WARNING,
			Error = ERROR,
			Serious = ERROR,
			Fatal = FATAL,
			CRITICAL = FATAL,
		}

		/// <summary>
		/// FAILURE is 0, so an unset field or default(ReturnResult) reads as FAILURE. The same
		/// holds for the result enums below.
		/// </summary>
		public enum ReturnResult
		{
			FAILURE,
			SUCCESS,
			Failure = FAILURE,
			FAILED = FAILURE,
			Failed = FAILURE,
			failed = FAILURE,
			Fail = FAILURE,
			FAIL = FAILURE,
			ERROR = FAILURE,
			Error = FAILURE,
			ErrorsOccurred = FAILURE,
			GenericError = FAILURE,
			Exception = FAILURE,
			NOT_OK = FAILURE,
			RESULT_ERROR = FAILURE,
			RES_ERR = FAILURE,
			SC_E_FAIL = FAILURE,
			UNDEFINED_FAIL = FAILURE,
			rrFailOrAbort = FAILURE,
			Success = SUCCESS,
			SUCCEEDED = SUCCESS,
			Succeed = SUCCESS,
			OK = SUCCESS,
			ReturnOK = SUCCESS,
			RESULT_SUCCESS = SUCCESS,
			RES_OK = SUCCESS,
			SC_E_SUCCESS = SUCCESS,
			rrSuccess = SUCCESS,
			ACTION_ACCEPTED = SUCCESS,
			ACTION_SUCCEEDED = SUCCESS,
			REQUEST_COMPLETE_AS_YOU_WOULD_EXPECT = SUCCESS,
		}

		public enum ServiceResult
		{
			FAILURE,
			SUCCESS,
			ALREADY_ACTIVE,
			Error = FAILURE,
			ADD_ERROR = FAILURE,
			DELETE_ERROR = FAILURE,
			Success = SUCCESS,
			ADD_SUCCESS = SUCCESS,
			DELETE_SUCCESS = SUCCESS,
			ProfileActive = ALREADY_ACTIVE,
			ADD_ALREADY_COMPLETE = ALREADY_ACTIVE,
		}

		public enum VSSResult
		{
			FAILURE,
			SUCCESS,
			NONE,
			Failure = FAILURE,
			Failed = FAILURE,
			Success = SUCCESS,
			NotSelected = NONE,
		}

		public enum RestoreResult
		{
			FAILURE,
			SUCCESS,
			CANNOTCREATEDIR,
			CANNOTDELETEDIR,
			CANNOTFINDSOURCE,
			METADATAMISSING,
			METADATACORRUPT,
			REVERSEDELTAERROR,
			CANNOTRESTOREFILE,
			ABORTED,
			EXCEPTION,
			Success = SUCCESS,
			OK = SUCCESS,
			SUCCESSFUL = SUCCESS,
			LogIsOpen = FAILURE,										// 4021
			Version = CANNOTFINDSOURCE,								// 4022
			ProfileName = CANNOTDELETEDIR,							// 4023
			FileRead = CANNOTCREATEDIR,								// 4024
			Cancelled = ABORTED,										// 4025
			MergeError = METADATAMISSING,							// 4026
			MergeFailure = METADATACORRUPT,							// 4026
			Failure = REVERSEDELTAERROR,							// 4027
			NoRestore = CANNOTRESTOREFILE,							// 4028
			ExitCode = EXCEPTION,									// 4020
		}

		public enum Timeouts
		{
			NULL,
			XMLMasterAccessible = 10,
			/// <summary>
			/// 7*10 evaluates to 70.
			/// </summary>
			GetLogicalDrivesTimeout = 7*10,							// If parent (VSService) can't get drives within this time, this is the timeout

			GlobalEmailTimeout = 5000,								// Global email timeout
			SingleEmailTimeout = 30,

			XMLMasterSendReceive = 3000,
			XMLMasterSendReceiveLong = 20000,
			XMLMasterSendReceiveAbortCheck = 15000,
			XMLMasterSendReceiveAbortSnap = 30000,

			REMServiceRemotingTimeout = 5000,
			REMXMLMasterEnginePushBack = 5000,
			REMXMLEnginePushStatus = 3000,
			REMSysControllerPushStatus = 450,
			Normal = XMLMasterSendReceive,
			Fast = XMLMasterSendReceive,
			FastProcessing = XMLMasterSendReceive,
			xmlMaster = XMLMasterSendReceive,
			Relaxed = XMLMasterSendReceiveLong,
			LongForSlowDequeue = XMLMasterSendReceiveLong,
			Extended = XMLMasterSendReceiveAbortSnap,
		}

		public enum FileSystem
		{
			/// <summary>
			/// Enum members may refer to ones declared later, so ENCRYPT_XML and ENCRYPT_FSW both
			/// equal 0 like NULL. With shared values, ToString() on 0 may print any of these names,
			/// so compare by value, not by name.
			/// </summary>
			ENCRYPT_XML = NULL,							// Do not do key XOR
			ENCRYPT_FSW = NULL,
			NULL = 0,
            MAX_PATH = 259,                                         // MAX_PATH is a Windows constant.
			/// <summary>
			/// MAX_PATH and MAX_PATH_NTFS share 259, so either name can come back from ToString().
			/// </summary>
			MAX_PATH_NTFS = 259,
			FSW_SMALL_BUFFER = 8192,								// FileSystemWatcher buffer variables
			/// <summary>
			/// 8192 * 64 = 524288 bytes (512 KB).
			/// </summary>
			FSW_BUFFER = 8192*64,
		}

		public enum OperationResults
		{
			NULL,
			SUCCESS,
			ERROR,
			RESULTS_PURGED = 3,
			Success = SUCCESS,
			SUCCEEDED = SUCCESS,
			OK = SUCCESS,
			Functional = SUCCESS,
			Failure = ERROR,
			FAIL = ERROR,
		}

		/// <summary>
		/// Caps how many changes are held in memory at once.
		/// </summary>
		public const int MaxLoadNumberOfChanges = 1000;				// Maximum number to load into memory
		public const int ResultsPerFile	      = 100;				// Only used in the name so that it remains easy upon updates

		public enum PendingStatus
		{
			NONE,
			WAITING_MANUAL,
			WAITING_RESTORE,
			POSTPONED,
			RollbackRequested = 4,
			InPreparation = 5,
			Thawing = 6,
			None = NONE,
			NOT_PENDING = NONE,
			Undefined = NONE,
			Backup_Pending = WAITING_MANUAL,
			SnapshotRequested = WAITING_MANUAL,
			Awaiting = WAITING_MANUAL,
			Restore_Pending = WAITING_RESTORE,
			Postponed = POSTPONED,
			Postpone = POSTPONED,
		}

		public enum RemotingAction
		{
			KILL,														// Kill the remoting service
			START_VSS,													// Start snapshot
			STOP_VSS,													// Stop snapshot
			QUERY_VSS,													// Called by VSS to see WHAT it needs to do
			GET_DETAILS,												// Get progress (both the engine and the administration app)
			QUERY_ERROR,                                                // Get error results
			POLL,														// Engine polling (passive query no act needed)

			STARTFROMSCRATCH,											// Delete whatever database we got (fresh start)

			MIRROR_DRIVE_NOW,											// Start mirroring a specific (or all) drive(s)
			ABORT_MIRROR_DRIVE,											// Abort a specific (or all) drive(s)

			EMAIL_RESTART_NOTIFICATIONS,								// We changed a setting, restart email notifications
			EMAIL_TEST_NOTIFICATIONS,									// Test the email on the fly

			SC_REGISTER,												// Register for Tray Status Updates
			SC_UNREGISTER,												// Unregister for Tray Status Updates [not implemented as no code needed]
			SC_HEARTBEAT,												// Utility heartbeat to make sure a client still wants to be registered for system events

			MAINTENANCE_START,											// Start database maintenance
			MAINTENANCE_ABORT,											// Abort database maintenance

			DELETE_SNAPSHOT,											// Which snapshot do you want to prune?
			UNDELETE_SNAPSHOT,											// Which snapshot do you want to unprune?

			PUSH_MAPPED_DRIVE,
			LOAD_CREDENTIALS,
			TEST_CREDENTIALS,
			Ignore_Destination_Is_Missing = 22,
			SC_A_REKEYSNAPSHOTDATA = 23,
			StartDirectBackup = 24,
			Kill = KILL,
			KillApp = KILL,
			ACTION_STOP = KILL,
			ActivateShadowCopy = START_VSS,
			ACTION_ADD_PROFILE = START_VSS,
			CancelShadowCopy = STOP_VSS,
			ACTION_KILL_PROFILE = STOP_VSS,
			GetShadowCopyState = QUERY_VSS,
			ACTION_QUERY_STATUS = QUERY_VSS,
			GetShadowCopyPaths = GET_DETAILS,
			ACTION_GET_DETAILS = GET_DETAILS,
			GetShadowCopyResult = QUERY_ERROR,
			ACTION_GET_ERROR = QUERY_ERROR,
			PushObject = POLL,
			ACTION_PING = POLL,
			StartMirroring = MIRROR_DRIVE_NOW,
			SyncRedundancy = MIRROR_DRIVE_NOW,
			StopMirroring = ABORT_MIRROR_DRIVE,
			StopSyncRedundancy = ABORT_MIRROR_DRIVE,
		}

		/// <summary>
		/// Verbosity, StatusTypes and MessageSeverities all fill the verbosity number written at
		/// the start of each engine log line: 1 for errors, 2 for information, higher for detail.
		/// </summary>
		public enum Verbosity
		{
			Is_Important = 1,
			Is_Standard,
			Is_Normal,
			Is_Low,
			Is_Is_Verbose,
		}

		public enum StatusTypes
		{
			Module = 1,
			Progress,
		}

		public static class MessageSeverities
		{
			public const int ERROR = 1;
			public const int WARNING = 2;
		}

		/// <summary>
		/// Message numbers 9200 to 9202, which StatusMessages translates.
		/// </summary>
		public enum ErrorMessageTypes
		{
			ModuleError = 9200,
			ReportGlobalError = 9201,
			ModuleErrorNoMessage = 9202,							// No earlier status of the module to compare with
		}

		public static class CommandMessages
		{
			public const int ModuleNameNotFound = 9019;
		}

		public enum Msgs
		{
			ERR_MDGRACTIVATE_EXCEPTION = 2000,					// Error processing request.
			REVERTINGSNAPSHOT = 518,								// Rolling back snapshot...
			REVERTEDSNAPSHOT = 519,									// Rollback of snapshot ended.
			ERR_REVERTSNAPSHOTAFTERRUN = 4201,					// Error during rollback of snapshot.
		}
	}
}
