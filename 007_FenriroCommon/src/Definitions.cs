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
			ENDEXISTED												// 3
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
			DEFAULT
		}

		public enum ScheduleType
		{
			BLACKOUT = 0,
			FORCE = 1,
			INHERIT = 2,
			MAINTENANCE = 3,
			FREQUENCY = 4,
			ON_DRIVECONNECT = 5,
		}

		public enum ScheduleDetail
		{
			NONE = 0,
		}

		public enum DriveTypes
		{
			UNKNOWN,												// 0
			NO_ROOT,												// 1
			REMOVABLE_DISK,											// 2
			LOCAL_DISK,												// 3
			NETWORK_DRIVE,											// 4
			CD_ROM,													// 5
			RAM_DISK												// 6
		}

		public enum TreeViewOperations
		{
			DELETE,
			ADD,
			EXCLUDE,
		}

		public enum TreeViewChanges
		{
			INCLUDED,
			UNINCLUDED,
			EXCLUDED,
			UNEXCLUDED,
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
			DOING_MAINTENANCE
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
		}

		public enum ServiceState
		{
			VSS_ACTIVE,
			PENDING,
			VSS_BUSY,
			FAILED,
			TO_KILL,
			BAD_REQUEST,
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
		}

		/// <summary>
		/// FAILURE is 0, so an unset field or default(ReturnResult) reads as FAILURE. The same
		/// holds for the result enums below.
		/// </summary>
		public enum ReturnResult
		{
			FAILURE,
			SUCCESS,
		}

		public enum ServiceResult
		{
			FAILURE,
			SUCCESS,
			ALREADY_ACTIVE,
		}

		public enum VSSResult
		{
			FAILURE,
			SUCCESS,
			NONE,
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
			POSTPONED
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
		}
	}
}
