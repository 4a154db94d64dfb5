/*
 * Runs as a Windows service that takes volume shadow copies on request for named profiles and
 * reports where each shadowed drive can be read. OnStart does several things in turn: it rotates
 * the log files, picks one of three native shadow-copy wrappers from the OS version and bitness,
 * publishes a pair of free TCP ports in an XML file, registers remoting on those ports and starts
 * a background loop. Remote actions arrive through RemotingObjectProviderSRV_PushActionEvent,
 * which only edits the UserRequests dictionary. The loop does the slow native work outside the
 * lock and then writes its results back. Both sides share UserRequests under ModifyCollectionLock,
 * and a timer and the loop thread each restart the other if it has died.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;



namespace TorviNix.Service
{
	public class Service : ServiceBase
	{
		/// <summary>
		/// Provider object fetched through RemotingClientSRV for the second published port, once
		/// remoting has been registered in OnStart.
		/// </summary>
		private Fenriro.Remoting.RemotingObjectProviderSRV provSRV = null;
		/// <summary>
		/// Service log writer. It is set to null when the log cannot be opened in OnStart, and
		/// again after OnStop, which turns every LOG call into a no-op.
		/// </summary>
		private Fenriro.Common.WhLogFile ServiceLog = new Fenriro.Common.WhLogFile();
		/// <summary>
		/// Full path of the VSS error log inside the service directory. An older copy is archived
		/// in OnStart, and this path is passed to every MakeShadowCopy call.
		/// </summary>
		private String VSSLogFile = "";
		/// <summary>
		/// The two ports written to the remoting ports file: Port1 hosts the remoting objects and
		/// Port2 is used to obtain provSRV. The loop rewrites the file from this value if the file
		/// disappears.
		/// </summary>
		private Fenriro.Common.XMLRemotingPort FreePorts = null;
		/// <summary>
		/// Serializes writes to ServiceLog, because the loop thread, timer callbacks and remoting
		/// calls can all log at the same time.
		/// </summary>
		private object LogTraceLock = new object();
		/// <summary>
		/// Guards UserRequests and the CurrentState of every entry while either the loop or the
		/// remote action handler reads or changes them.
		/// </summary>
		private object ModifyCollectionLock = new object();
		/// <summary>
		/// Return code of the last MakeShadowCopy call. It is reset to -1 before each attempt, and
		/// the loop treats 0 as success.
		/// </summary>
		private int MakeSnapshotResult = 0;
		/// <summary>
		/// Worker running ShadowCopyLoop. It is marked as a background thread and is restarted by
		/// ThreadTimer_Elapsed if it has ended.
		/// </summary>
		private System.Threading.Thread ShadowCopyThread = null;
		/// <summary>
		/// Ten-second watchdog timer that checks ShadowCopyThread. The loop in turn recreates this
		/// timer if it finds it disabled.
		/// </summary>
		private System.Timers.Timer ThreadTimer = null;
		/// <summary>
		/// Per-profile request record. CurrentState moves from READY to IN_USE when the loop picks
		/// the profile, then to BUSY on success or AVAILABLE on failure, and to DELETE when a kill
		/// or stop asks for cleanup. The loop works on a copy of the record and swaps the copy back
		/// into UserRequests.
		/// </summary>
		public class UserDetails {
			public Fenriro.Common.Definitions.ServiceState CurrentState;
			/// <summary>
			/// Maps each requested drive string to the shadow source path reported by the native
			/// library. It is filled only after a successful shadow.
			/// </summary>
			public Dictionary<string, string> Snapshots;
			/// <summary>
			/// Native handles read from the shadow copy wrapper after MakeShadowCopy. They are kept
			/// so that FinalCleanup can later release the same snapshot set.
			/// </summary>
			public IntPtr BackupComponents;
			public IntPtr SnapshotSetId;
			public String[] Drives;
			public String LogFile;
			/// <summary>
			/// Stays -1 until a shadow attempt is made, then holds the MakeShadowCopy result.
			/// Cleanup calls the native FinalCleanup only when this is not -1.
			/// </summary>
			public int Error;
			public UserDetails()
			{
				CurrentState = Fenriro.Common.Definitions.ServiceState.READY;
				Snapshots = new Dictionary<string, string>();
				BackupComponents = new IntPtr();
				SnapshotSetId = new IntPtr();
				LogFile = "";
				Error = -1;
				// Exactly three slots, matching the three drive arguments of MakeShadowCopy and
				// GetSource positions 0 to 2. The slots are null until they are set.
				Drives = new string[3];
			}
		}
		/// <summary>
		/// Pending and live requests, keyed by the profile string sent with ACTION_ADD_PROFILE.
		/// There is one entry per profile, so adding a profile again replaces the old record.
		/// </summary>
		private Dictionary<String, UserDetails> UserRequests = new Dictionary<string, UserDetails>();
		/// <summary>
		/// Set in OnStart from Environment.OSVersion and the executable's directory. Every Shadow_
		/// method reads these flags to choose between the XP, 2003 and 2003_64 wrappers, so those
		/// methods depend on OnStart having run first.
		/// </summary>
		private bool Vista2003 = false;
		private bool ThisIs64Bit = false;

		public Service()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		// mono-service runs this entry point, which hands the service to ServiceBase.Run.
		static void Main()
		{
			ServiceBase.Run(new Service());
		}

		/// <summary>
		/// Dispatches to the wrapper chosen by Vista2003 and ThisIs64Bit. The 64-bit wrapper is
		/// used only when Vista2003 is also true, so version 5.1 always gets the XP wrapper
		/// whatever the bitness. Returns the native result code.
		/// </summary>
		private int Shadow_MakeShadow(String Drive1, String Drive2, String Drive3, String LogPath, ref Guid DefaultProvider)
		{
			if (Vista2003)
			{
				if (ThisIs64Bit)
				{
					return Fenriro.Common.WhShadowCopy_2003_64.MakeShadowCopy(Drive1, Drive2, Drive3, LogPath, ref DefaultProvider);
				}
				else
				{
					return Fenriro.Common.WhShadowCopy_2003.MakeShadowCopy(Drive1, Drive2, Drive3, LogPath, ref DefaultProvider);
				}
			}
			else
			{
				return Fenriro.Common.WhShadowCopy_XP.MakeShadowCopy(Drive1, Drive2, Drive3, LogPath, ref DefaultProvider);
			}
		}

		/// <summary>
		/// Reads the backup-components handle from the same wrapper that handled the preceding
		/// MakeShadowCopy, so the loop calls it straight after Shadow_MakeShadow.
		/// </summary>
		private IntPtr Shadow_GetPointerBackupComponents()
		{
			if (Vista2003)
			{
				if (ThisIs64Bit)
				{
					return Fenriro.Common.WhShadowCopy_2003_64.GetPointerBackupComponents();
				}
				else
				{
					return Fenriro.Common.WhShadowCopy_2003.GetPointerBackupComponents();
				}
			}
			else
			{
				return Fenriro.Common.WhShadowCopy_XP.GetPointerBackupComponents();
			}
		}

		/// <summary>
		/// Reads the snapshot set id after MakeShadowCopy. The loop stores it with the profile for
		/// the later Shadow_FinalCleanup.
		/// </summary>
		private IntPtr Shadow_GetSnapshotSetID()
		{
			if (Vista2003)
			{
				if (ThisIs64Bit)
				{
					return Fenriro.Common.WhShadowCopy_2003_64.GetSnapshotSetId();
				}
				else
				{
					return Fenriro.Common.WhShadowCopy_2003.GetSnapshotSetId();
				}
			}
			else
			{
				return Fenriro.Common.WhShadowCopy_XP.GetSnapshotSetId();
			}
		}

		/// <summary>
		/// Releases the snapshot described by the stored handles. AbnormalAbort and SnapshotCreated
		/// are passed unchanged to the chosen wrapper.
		/// </summary>
		private int Shadow_FinalCleanup(bool AbnormalAbort, bool SnapshotCreated, IntPtr passBackupComponents, IntPtr passSnapshotSetId)
		{
			if (Vista2003)
			{
				if (ThisIs64Bit)
				{
					return Fenriro.Common.WhShadowCopy_2003_64.FinalCleanup(AbnormalAbort, SnapshotCreated, passBackupComponents, passSnapshotSetId);
				}
				else
				{
					return Fenriro.Common.WhShadowCopy_2003.FinalCleanup(AbnormalAbort, SnapshotCreated, passBackupComponents, passSnapshotSetId);
				}
			}
			else
			{
				return Fenriro.Common.WhShadowCopy_XP.FinalCleanup(AbnormalAbort, SnapshotCreated, passBackupComponents, passSnapshotSetId);
			}
		}

		/// <summary>
		/// Returns a pointer to an ANSI path for drive slot Position (0, 1 or 2) of the last
		/// shadow. The caller converts it with Marshal.PtrToStringAnsi.
		/// </summary>
		private IntPtr Shadow_GetSource(int Position)
		{
			if (Vista2003)
			{
				if (ThisIs64Bit)
				{
					return Fenriro.Common.WhShadowCopy_2003_64.GetSource(Position);
				}
				else
				{
					return Fenriro.Common.WhShadowCopy_2003.GetSource(Position);
				}
			}
			else
			{
				return Fenriro.Common.WhShadowCopy_XP.GetSource(Position);
			}
		}

		/// <summary>
		/// Prefixes the text with the short date and a zero-padded 24-hour time (for example,
		/// 9:05:03 becomes 09:05:03), appends CRLF and writes it to the log under LogTraceLock.
		/// Does nothing once ServiceLog is null.
		/// </summary>
		private void LOG(String LogText)
		{

			if (ServiceLog != null)
			{
				LogText = DateTime.Now.ToShortDateString() + " " + DateTime.Now.Hour.ToString("00") + ":" + DateTime.Now.Minute.ToString("00") + ":" + DateTime.Now.Second.ToString("00") + ": " + LogText + "\r\n";
				lock (LogTraceLock)
				{
					ServiceLog.FileWrite(LogText, true);
				}
			}
		}

		/// <summary>
		/// Writes FreePorts to the ports file, retrying every 333 ms while the write returns
		/// RESULT_ERROR. After about 360 retries, roughly two minutes, it logs a timeout and
		/// returns RESULT_ERROR. The logged attempt count is 360 minus the remaining retries, so
		/// the first failure logs 1.
		/// </summary>
		private Fenriro.Common.Definitions.ReturnResult SetRemotingPortsFile(ref Fenriro.Common.XMLRemotingPort FreePorts)
		{
			int Retries = 360;

			LOG("Setting with new ports: " + FreePorts.Port1.ToString() + " " + FreePorts.Port2.ToString());

			while (Fenriro.Common.XMLRemotingPortFile.SetDocumentForService(ref FreePorts) == Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR)
			{
				if (Retries-- < 1)
					break;

				LOG("Failed to write document " + (360 - Retries).ToString() + " times. Waiting...");
				System.Threading.Thread.Sleep(333);
			}

			if (Retries < 1)
			{
				LOG("Timeout. Failed to set file");
				return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
			}

			LOG("Set file OK!");
			return Fenriro.Common.Definitions.ReturnResult.RESULT_SUCCESS;

		}

		/// <summary>
		/// Reads the ports file into FreePorts with the same 333 ms retry loop and roughly
		/// two-minute timeout as SetRemotingPortsFile.
		/// </summary>
		private Fenriro.Common.Definitions.ReturnResult GetRemotingPortsFile(ref Fenriro.Common.XMLRemotingPort FreePorts)
		{
			int Retries = 360;

			LOG("Getting file...");

			while (Fenriro.Common.XMLRemotingPortFile.GetDocumentForService(ref FreePorts) == Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR)
			{
				if (Retries-- < 1)
					break;

				LOG("Failed to get document " + (360 - Retries).ToString() + " times. Waiting...");
				System.Threading.Thread.Sleep(333);
			}

			if (Retries < 1)
			{
				LOG("Timeout. Failed to get file");
				return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
			}

			LOG("Get file OK!");
			return Fenriro.Common.Definitions.ReturnResult.RESULT_SUCCESS;
		}

		/// <summary>
		/// Deletes the ports file in the service directory under common application data, sleeping
		/// 500 ms after each delete and then checking again. If the file still exists after about
		/// 20 passes, it logs, calls Stop and returns RESULT_ERROR.
		/// </summary>
		private Fenriro.Common.Definitions.ReturnResult DeletePortsFile()
		{
			String File = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Fenriro.Common.ProductBrandManager.SERVICE_DIR + "\\RemotingPortSrv.xml";

			int Retries = 20;

			while (System.IO.File.Exists(File))
			{
				System.IO.File.Delete(File);
				System.Threading.Thread.Sleep(500);
				if (Retries-- < 1)
					break;
			}
			if (Retries < 1)
			{
				LOG("Cannot delete remoting file");
				Stop();
				return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
			}
			return Fenriro.Common.Definitions.ReturnResult.RESULT_SUCCESS;
		}

		/// <summary>
		/// Publishes a fresh pair of free TCP ports and confirms that the file on disk holds them.
		/// The old file is removed first; the new ports are written, then read back after 100 ms
		/// into the separate LocalFreePorts, so the comparison is against the stored copy. On a
		/// mismatch it writes once more, waits 5 seconds and reads again, and fails if the ports
		/// still differ. Any exception also returns RESULT_ERROR.
		/// </summary>
		private Fenriro.Common.Definitions.ReturnResult InitialisePorts(ref Fenriro.Common.XMLRemotingPort FreePorts)
		{
			Fenriro.Common.XMLRemotingPort LocalFreePorts = new Fenriro.Common.XMLRemotingPort();

			try
			{
				DeletePortsFile();

				LOG("Initialising ports...");
				Fenriro.Common.XMLRemotingPortFile.FreeTcpPort(out FreePorts);
				FreePorts.Time_Stamp = DateTime.Now;

				LOG("Setting document...");
				if (SetRemotingPortsFile(ref FreePorts) == Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR)
					return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;

				System.Threading.Thread.Sleep(100);

				LOG("Re-opening file for re-check");
				if (GetRemotingPortsFile(ref LocalFreePorts) == Fenriro.Common.Definitions.ReturnResult.RESULT_SUCCESS)
				{
					if ((LocalFreePorts.Port1 != FreePorts.Port1) || (LocalFreePorts.Port2 != FreePorts.Port2))
					{
						LOG("Ports do not match... writing file again");
						if (SetRemotingPortsFile(ref FreePorts) == Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR)
							return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;

						// !!! NOTE we give it time to write to file
						LOG("Waiting a few seconds for file to be written to disk");
						System.Threading.Thread.Sleep(5000);
						LOG("Trying again...");

						if (GetRemotingPortsFile(ref LocalFreePorts) == Fenriro.Common.Definitions.ReturnResult.RESULT_SUCCESS)
						{
							LOG("Got file");
							if ((LocalFreePorts.Port1 != FreePorts.Port1) || (LocalFreePorts.Port2 != FreePorts.Port2))
							{
								LOG("Still no match. Returning error");
								return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
							}
						}
						else
						{
							LOG("Cannot reopen file for checking");
							return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
						}
					}
				}
				else
				{
					LOG("Cannot reopen file for checking");
					return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
				}

				LOG("Succeeded with ports: " + FreePorts.Port1.ToString() + " " + FreePorts.Port2.ToString());
				return Fenriro.Common.Definitions.ReturnResult.RESULT_SUCCESS;
			}
			catch (Exception e)
			{
				LOG("Exception in ports method" + e.Message + " " + e.StackTrace);
				return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
			}
		}

		/// <summary>
		/// The order of steps matters. Logging is set up first so later steps can log, the OS flags
		/// are set before any shadow call can run, the ports file is written before remoting
		/// registration, and the worker thread starts last.
		/// </summary>
		protected override void OnStart(string[] args)
		{


			// Open log file, if it fails then logging will be disabled
			try
			{
				// Log directory under common application data. At this point ServiceLog.FileName
				// holds only the directory; the log file name is appended further down.
				ServiceLog.FileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Fenriro.Common.ProductBrandManager.SERVICE_DIR + "\\";
				String ArchiveDirectory = ServiceLog.FileName + Fenriro.Common.Properties.FileNames.Default.ARCHIVE_DIR;

				if (System.IO.Directory.Exists(ServiceLog.FileName) == false)
				{
					System.IO.Directory.CreateDirectory(ServiceLog.FileName);
				}

				if (System.IO.Directory.Exists(ArchiveDirectory) == false)
				{
					System.IO.Directory.CreateDirectory(ArchiveDirectory);
				}

				VSSLogFile = ServiceLog.FileName + Fenriro.Common.Properties.FileNames.Default.VSS_ERRORLOG;
				if (System.IO.File.Exists(VSSLogFile))
				{
					// The output of DateTime.ToString has '/' and ':' replaced with '-' so it can
					// be used in the archived file name; for example, 10:30:15 becomes 10-30-15.
					String Date = DateTime.Now.ToString();
					Date = Date.Replace('/', '-');
					Date = Date.Replace(':', '-');
					String NewFile = ArchiveDirectory + "\\" + Fenriro.Common.Properties.FileNames.Default.VSS_ERRORLOG + "-" + Date + ".dat";
					System.IO.File.Move(VSSLogFile, NewFile);
				}

				ServiceLog.FileName = ServiceLog.FileName + Fenriro.Common.Properties.FileNames.Default.SERVICE_LOG;
				if (System.IO.File.Exists(ServiceLog.FileName))
				{
					String Date = DateTime.Now.ToString();
					Date = Date.Replace('/', '-');
					Date = Date.Replace(':', '-');
					String NewFile = ArchiveDirectory + "\\" + Fenriro.Common.Properties.FileNames.Default.SERVICE_LOG + "-" + Date + ".dat";
					System.IO.File.Move(ServiceLog.FileName, NewFile);
				}

				String[] Entries = System.IO.Directory.GetFileSystemEntries(ArchiveDirectory);

				// Once the archive holds more than 100 entries, any earlier directory named with
				// "Old" appended is deleted and the whole archive directory is renamed to that
				// name, so only one older generation is kept.
				if (Entries.Length > 100)
				{
					if (System.IO.Directory.Exists(ArchiveDirectory + @"Old"))
						System.IO.Directory.Delete(ArchiveDirectory + @"Old", true);
					if (!System.IO.Directory.Exists(ArchiveDirectory + @"Old"))
						System.IO.Directory.Move(ArchiveDirectory, ArchiveDirectory + @"Old");
				}
				// Opens the log with write access while still letting other processes read it.
				ServiceLog.FileOpen(true, System.IO.FileAccess.Write, System.IO.FileShare.Read);
			}
			catch (Exception)
			{
				// Any failure in the log setup leaves ServiceLog null, which silently disables LOG
				// for the rest of the run.
				ServiceLog = null;
			}


			FreePorts = new Fenriro.Common.XMLRemotingPort();
			System.OperatingSystem osInfo = Environment.OSVersion;

			Vista2003 = false;
			ThisIs64Bit = false;
			// Path of the 64-bit wrapper DLL next to the running executable. If the file exists,
			// ThisIs64Bit is set even in a 32-bit process.
			String check64bit = Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)) + "TorviNix.ShadowCopy_2003_64.dll";

			if ((IntPtr.Size == 8) || (System.IO.File.Exists(check64bit)))
			{
				ThisIs64Bit = true;
			}

            // Version 6 and later, and version 5 with a minor number above 1, set Vista2003.
            // Version 5.1 and below leave it false, so the XP wrapper is used.
            if (osInfo.Version.Major >= 6)
            {
                Vista2003 = true;
            }
			else if (osInfo.Version.Major == 5 && osInfo.Version.Minor >= 1)
			{
				if (osInfo.Version.Minor > 1)
				{
					Vista2003 = true;
				}
			}

			try
			{
				// If the ports file cannot be set up, OnStart returns before remoting is
				// registered and before the worker thread starts, so no requests are accepted. An
				// exception thrown here is only logged, and startup continues.
				if (InitialisePorts(ref FreePorts) != Fenriro.Common.Definitions.ReturnResult.RESULT_SUCCESS)
				{
					LOG("Cannot initialise remoting ports file!");
					return;
				}
			}

			catch (Exception e)
			{
				LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
			}

			// The same fresh GUID string is given to both the client and the server registration.
			// Remoting objects are served on Port1, while provSRV is requested for Port2.
			Guid newGuid = Guid.NewGuid();
			Fenriro.Remoting.RemotingClientSRV.RegisterRemoting(newGuid.ToString());
			Fenriro.Remoting.RemotingServerSRV.RegisterRemotingObjects(FreePorts.Port1, true, 20000, newGuid.ToString());
			// Subscribes this instance's handler to a static event, through which all remote
			// actions arrive.
			Fenriro.Remoting.RemotingObjectProviderSRV.PushActionEvent += new Fenriro.Remoting.RemotingObjectProviderSRV.OnPushAction(RemotingObjectProviderSRV_PushActionEvent);
			provSRV = Fenriro.Remoting.RemotingClientSRV.GetRemotingObjectProvider(FreePorts.Port2.ToString());

			LOG("Starting Thread...");
			ThreadTimer = new System.Timers.Timer(10000);
			ThreadTimer.Elapsed += ThreadTimer_Elapsed;
			ThreadTimer.Enabled = true;
			// The thread is started before its priority is lowered to Lowest.
			ShadowCopyThread = new Thread(ShadowCopyLoop);
			ShadowCopyThread.IsBackground = true;
			ShadowCopyThread.Start();
			ShadowCopyThread.Priority = ThreadPriority.Lowest;

			LOG("SERVICE STARTED");
		}

		/// <summary>
		/// Runs every 10 seconds on a timer callback. When the old ShadowCopyThread has ended, it
		/// replaces it with a new lowest-priority background thread running the same loop.
		/// </summary>
		private void ThreadTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (!ShadowCopyThread.IsAlive)
			{
				LOG("Shadow copy thread found dead... Restarting");
				ShadowCopyThread = new Thread(ShadowCopyLoop);
				ShadowCopyThread.IsBackground = true;
				ShadowCopyThread.Start();
				ShadowCopyThread.Priority = ThreadPriority.Lowest;
			}
		}

		/// <summary>
		/// Worker loop. Each pass picks at most one profile under the lock and copies its fields
		/// into a fresh UserDetails, so the native shadow work runs without holding
		/// ModifyCollectionLock. The pass then writes the outcome back and sleeps 3 seconds.
		/// </summary>
		private void ShadowCopyLoop()
		{
			int LoopCounter = 0;

			while (true)
			{
				String MakeProfile = "", RemoveProfile = "";
				UserDetails ProfileToMake = new UserDetails();
				UserDetails ProfileToRemove = new UserDetails();
				try
				{
					// Mirrors ThreadTimer_Elapsed: the loop recreates the watchdog timer if it has
					// been disabled.
					if (!ThreadTimer.Enabled)
					{
						LOG("Timer found dead... Restarting");
						ThreadTimer = new System.Timers.Timer(10000);
						ThreadTimer.Elapsed += ThreadTimer_Elapsed;
						ThreadTimer.Enabled = true;
					}

					lock (this.ModifyCollectionLock)
					{
						foreach (KeyValuePair<String, UserDetails> Profile in UserRequests)
						{
							LOG("Looping Requests");

							// While any profile is BUSY, the scan stops without picking anything,
							// so only one shadow is live at a time. For example, with A BUSY and B
							// READY, B waits until A has been deleted and removed.
							bool Busy = false;
							foreach (KeyValuePair<String, UserDetails> RunProfile in UserRequests)
							{
								if (RunProfile.Value.CurrentState == Fenriro.Common.Definitions.ServiceState.BUSY)
								{
									LOG("Found " + RunProfile.Key + " active");
									Busy = true;
									break;
								}
							}
							if (Busy)
								break;

							// Dictionary order decides which READY or DELETE profile is handled in
							// this pass, and the first match wins. Marking the live entry IN_USE
							// here makes a later ACTION_ADD_PROFILE report it as already taken.
							if (Profile.Value.CurrentState == Fenriro.Common.Definitions.ServiceState.READY)
							{
								MakeProfile = Profile.Key;
								ProfileToMake.BackupComponents = Profile.Value.BackupComponents;
								ProfileToMake.SnapshotSetId = Profile.Value.SnapshotSetId;
								ProfileToMake.CurrentState = Profile.Value.CurrentState;
								ProfileToMake.Drives[0] = Profile.Value.Drives[0];
								ProfileToMake.Drives[1] = Profile.Value.Drives[1];
								ProfileToMake.Drives[2] = Profile.Value.Drives[2];
								ProfileToMake.LogFile = Profile.Value.LogFile;
								ProfileToMake.Error = Profile.Value.Error;

								// The Snapshots entries are copied one by one, so the copy does
								// not share its dictionary with the live record.
								foreach (KeyValuePair<String, String> Snapshot in Profile.Value.Snapshots)
								{
									ProfileToMake.Snapshots.Add(Snapshot.Key, Snapshot.Value);
								}
								LOG("Found " + Profile.Key + " marked for Shadow Copy");
								Profile.Value.CurrentState = Fenriro.Common.Definitions.ServiceState.IN_USE;
								break;
							}
							else if (Profile.Value.CurrentState == Fenriro.Common.Definitions.ServiceState.DELETE)
							{
								RemoveProfile = Profile.Key;
								ProfileToRemove.BackupComponents = Profile.Value.BackupComponents;
								ProfileToRemove.SnapshotSetId = Profile.Value.SnapshotSetId;
								ProfileToRemove.CurrentState = Profile.Value.CurrentState;
								ProfileToRemove.Drives[0] = Profile.Value.Drives[0];
								ProfileToRemove.Drives[1] = Profile.Value.Drives[1];
								ProfileToRemove.Drives[2] = Profile.Value.Drives[2];
								ProfileToRemove.LogFile = Profile.Value.LogFile;
								ProfileToRemove.Error = Profile.Value.Error;
								foreach (KeyValuePair<String, String> Snapshot in Profile.Value.Snapshots)
								{
									ProfileToRemove.Snapshots.Add(Snapshot.Key, Snapshot.Value);
								}
								LOG("Found " + Profile.Key + " marked for Deletion");
								break;
							}
						}
					}
				}
				catch (Exception e)
				{
					LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
				}
				// At most one of MakeProfile and RemoveProfile is set per pass, because the scan
				// breaks at the first match.
				if (MakeProfile != "")
				{
					try
					{

						MakeSnapshotResult = -1;
						// Provider GUID passed by reference to the chosen wrapper's
						// MakeShadowCopy.
						Guid DefaultProvider = new Guid("{b5946137-7b9f-4925-af80-51abd60b20d5}");

						LOG("Using default MS VSS provider");

						LOG("Attempting Shadow Copy now for " + MakeProfile);

						// Drives are passed in slot order 0 to 2, which is the same Position order
						// used by Shadow_GetSource below.
						MakeSnapshotResult = Shadow_MakeShadow(ProfileToMake.Drives[0], ProfileToMake.Drives[1], ProfileToMake.Drives[2], VSSLogFile, ref DefaultProvider);
						ProfileToMake.BackupComponents = Shadow_GetPointerBackupComponents();
						ProfileToMake.SnapshotSetId = Shadow_GetSnapshotSetID();

						LOG("Shadow Copy Result = " + MakeSnapshotResult.ToString());
						ProfileToMake.Error = MakeSnapshotResult;

						// A non-zero result marks the copy AVAILABLE with Error holding the code,
						// which ACTION_GET_ERROR can then report. The handles read above are still
						// stored with the copy.
						if (MakeSnapshotResult != 0)
						{
							LOG("Shadow Copy Failed. Updating collection.");
							ProfileToMake.CurrentState = Fenriro.Common.Definitions.ServiceState.AVAILABLE;
							lock (this.ModifyCollectionLock)
							{
								UserRequests.Remove(MakeProfile);
								UserRequests.Add(MakeProfile, ProfileToMake);
							}
						}
						else
						{
							// For each non-empty drive slot, the source path is read and cut back
							// to its last backslash if it does not already end in one (for
							// example, A\B\C becomes A\B\), then stored under the drive string. If
							// two slots name the same drive, the second Add throws and the catch
							// below marks the profile AVAILABLE.
							IntPtr pToStringPath;

							if (ProfileToMake.Drives[0] != "")
							{
								pToStringPath = Shadow_GetSource(0);
								String Source = Marshal.PtrToStringAnsi(pToStringPath);
								if (!Source.EndsWith(@"\"))
								{
									Source = Source.Substring(0, Source.LastIndexOf('\\') + 1);
								}
								LOG("Adding Source Path: " + Source + " for Drive " + ProfileToMake.Drives[0]);
								ProfileToMake.Snapshots.Add(ProfileToMake.Drives[0], Source);
							}
							if (ProfileToMake.Drives[1] != "")
							{
								pToStringPath = Shadow_GetSource(1);
								String Source = Marshal.PtrToStringAnsi(pToStringPath);
								if (!Source.EndsWith(@"\"))
								{
									Source = Source.Substring(0, Source.LastIndexOf('\\') + 1);
								}
								LOG("Adding Source Path: " + Source + " for Drive " + ProfileToMake.Drives[1]);
								ProfileToMake.Snapshots.Add(ProfileToMake.Drives[1], Source);
							}
							if (ProfileToMake.Drives[2] != "")
							{
								pToStringPath = Shadow_GetSource(2);
								String Source = Marshal.PtrToStringAnsi(pToStringPath);
								if (!Source.EndsWith(@"\"))
								{
									Source = Source.Substring(0, Source.LastIndexOf('\\') + 1);
								}
								LOG("Adding Source Path: " + Source + " for Drive " + ProfileToMake.Drives[2]);
								ProfileToMake.Snapshots.Add(ProfileToMake.Drives[2], Source);
							}

							LOG("Shadow Copy succeeded");
							// If the entry is still IN_USE, the fresh copy replaces it as BUSY.
							// Otherwise a kill or stop marked it DELETE during the shadow, so the
							// copy goes back as DELETE and a later pass releases the snapshot with
							// the handles just stored.
							lock (this.ModifyCollectionLock)
							{
								LOG("Updating Collection");
								if (UserRequests[MakeProfile].CurrentState == Fenriro.Common.Definitions.ServiceState.IN_USE)
								{
									UserRequests.Remove(MakeProfile);
									ProfileToMake.CurrentState = Fenriro.Common.Definitions.ServiceState.BUSY;
									UserRequests.Add(MakeProfile, ProfileToMake);
								}
								else
								{
									LOG("Engine no longer needs this Shadow");
									UserRequests.Remove(MakeProfile);
									ProfileToMake.CurrentState = Fenriro.Common.Definitions.ServiceState.DELETE;
									UserRequests.Add(MakeProfile, ProfileToMake);
								}
							}
						}
					}
					catch (Exception e)
					{
						// Any exception during shadowing leaves the profile AVAILABLE. For a fresh
						// profile, Error stays -1 if the native call itself threw, since Error is
						// set only after that call returns.
						LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
						lock (this.ModifyCollectionLock)
						{
							UserRequests.Remove(MakeProfile);
							ProfileToMake.CurrentState = Fenriro.Common.Definitions.ServiceState.AVAILABLE;
							UserRequests.Add(MakeProfile, ProfileToMake);
						}
					}
				}
				else if (RemoveProfile != "")
				{
					try
					{
						LOG("Cleaning up " + RemoveProfile);

						// Native cleanup runs only when a shadow was attempted, that is, when
						// Error is not -1. SnapshotCreated is true for a result of 0 or any result
						// above 0x314.
						if (ProfileToRemove.Error != -1)
						{
							bool SnapshotCreated = false;
							if (ProfileToRemove.Error == 0 || ProfileToRemove.Error > 0x314)
							{
								SnapshotCreated = true;
							}

							Shadow_FinalCleanup(false, SnapshotCreated, ProfileToRemove.BackupComponents, ProfileToRemove.SnapshotSetId);
						}

						// The entry is removed only if it is still DELETE, because an
						// ACTION_ADD_PROFILE during cleanup may have replaced it with a fresh
						// READY record under the same key.
						lock (this.ModifyCollectionLock)
						{
							LOG("Removing from queue");
							if (UserRequests[RemoveProfile].CurrentState == Fenriro.Common.Definitions.ServiceState.DELETE)
							{
								UserRequests.Remove(RemoveProfile);
							}
						}
					}
					catch (Exception e)
					{
						LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
						LOG("Removing from queue");
						// On failure, the entry is dropped whatever its state, so a failed cleanup
						// is not attempted again.
						lock (this.ModifyCollectionLock)
						{
							UserRequests.Remove(RemoveProfile);
						}
					}
				}

				// LoopCounter is compared before it is incremented, so this check fires on every
				// eleventh pass, roughly every 33 seconds plus work time. It recreates the ports
				// file from FreePorts if the file has been deleted.
				System.Threading.Thread.Sleep(3000);

				if (LoopCounter++ == 10)
				{
					if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Fenriro.Common.ProductBrandManager.SERVICE_DIR + "\\RemotingPortSrv.xml") == false)
					{
						SetRemotingPortsFile(ref FreePorts);
					}
					LoopCounter = 0;
				}

			}
		}
		/// <summary>
		/// Handles every remote action. The return type depends on the action (ServiceResult,
		/// ServiceState, a List of strings, an int or ReturnResult), so callers must cast according
		/// to the action. Stop, unknown actions and uncaught exceptions return RESULT_ERROR.
		/// </summary>
		private object RemotingObjectProviderSRV_PushActionEvent(Fenriro.Common.Definitions.RemotingAction Action, object[] Parameters)
		{
			try
			{
				// Stop is handled before ModifyCollectionLock is taken, because OnStop waits for
				// the worker loop, which needs that lock, to empty UserRequests.
				if (Action == Fenriro.Common.Definitions.RemotingAction.ACTION_STOP)
				{
					OnStop();
					Stop();
					return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
				}
				// All remaining actions run under the lock, so they never see a profile halfway
				// through the loop's copy-and-swap.
				lock (this.ModifyCollectionLock)
				{
					switch (Action)
					{
						case Fenriro.Common.Definitions.RemotingAction.ACTION_ADD_PROFILE:
							try
							{
								// ADD PROFILE
								if (Parameters.Length != 5)
								{
									LOG("Error: Received " + Parameters.Length.ToString() + " parameters");
									return Fenriro.Common.Definitions.ServiceResult.ADD_ERROR;
								}

								String UserProfile = Parameters[0] as String;
								LOG("User Profile: " + UserProfile);
								String Drive1 = Parameters[1] as String;
								LOG("Drive 1: " + Drive1);
								String Drive2 = Parameters[2] as String;
								LOG("Drive 2: " + Drive2);
								String Drive3 = Parameters[3] as String;
								LOG("Drive 3: " + Drive3);
								String LogFile = Parameters[4] as String;
								LOG("LogFile: " + LogFile);

								// A profile that is BUSY or IN_USE is left untouched and reported
								// as already complete. A profile in any other state, such as
								// AVAILABLE after a failure, is replaced by a fresh READY record
								// with Error -1 and no snapshots.
								if (UserRequests.ContainsKey(UserProfile))
								{
									if (UserRequests[UserProfile].CurrentState == Fenriro.Common.Definitions.ServiceState.BUSY || UserRequests[UserProfile].CurrentState == Fenriro.Common.Definitions.ServiceState.IN_USE)
									{
										return Fenriro.Common.Definitions.ServiceResult.ADD_ALREADY_COMPLETE;
									}
									else
									{
										UserRequests.Remove(UserProfile);
									}
								}
								UserDetails NewUser = new UserDetails();
								NewUser.LogFile = LogFile;
								NewUser.Drives[0] = Drive1;
								NewUser.Drives[1] = Drive2;
								NewUser.Drives[2] = Drive3;
								UserRequests.Add(UserProfile, NewUser);
								return Fenriro.Common.Definitions.ServiceResult.ADD_SUCCESS;
							}
							catch (Exception e)
							{
								LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
								return Fenriro.Common.Definitions.ServiceResult.ADD_ERROR;
							}

						case Fenriro.Common.Definitions.RemotingAction.ACTION_KILL_PROFILE:
							try
							{
								// DELETE PROFILE
								if (Parameters.Length != 1)
								{
									LOG("Error: Received " + Parameters.Length.ToString() + " parameters");
									return Fenriro.Common.Definitions.ServiceResult.DELETE_ERROR;
								}

								String UserProfile = Parameters[0] as String;

								LOG("Received Kill Request for " + UserProfile);

								if (!UserRequests.ContainsKey(UserProfile))
								{
									LOG("Profile does not exist");
									return Fenriro.Common.Definitions.ServiceResult.DELETE_ERROR;
								}

								LOG("Marking for deletion...");
								UserRequests[UserProfile].CurrentState = Fenriro.Common.Definitions.ServiceState.DELETE;
								return Fenriro.Common.Definitions.ServiceResult.DELETE_SUCCESS;
							}
							catch (Exception e)
							{
								LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
								return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
							}
						case Fenriro.Common.Definitions.RemotingAction.ACTION_QUERY_STATUS:
							try
							{
								// QUERY STATUS
								if (Parameters.Length != 1)
								{
									LOG("Error: Received " + Parameters.Length.ToString() + " parameters");
									return Fenriro.Common.Definitions.ServiceState.ERROR;
								}

								String UserProfile = Parameters[0] as String;

								LOG("Received Query for " + UserProfile);

								if (!UserRequests.ContainsKey(UserProfile))
								{
									LOG("Profile does not exist");
									return Fenriro.Common.Definitions.ServiceState.ERROR;
								}

								LOG("Profile status: " + UserRequests[UserProfile].CurrentState.ToString());
								return UserRequests[UserProfile].CurrentState;
							}
							catch (Exception e)
							{
								LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
								return Fenriro.Common.Definitions.ServiceState.ERROR;
							}
						case Fenriro.Common.Definitions.RemotingAction.ACTION_GET_DETAILS:
							try
							{
								// GET INFO
								if (Parameters.Length != 1)
								{
									LOG("Error: Received " + Parameters.Length.ToString() + " parameters");
									return new List<String>();
								}

								String UserProfile = Parameters[0] as String;

								LOG("Received Get Details for " + UserProfile);

								if (!UserRequests.ContainsKey(UserProfile))
								{
									LOG("Profile does not exist");
									return new List<String>();
								}

								LOG("Profile status: " + UserRequests[UserProfile].CurrentState.ToString());

								List<string> ReturnInfo = new List<string>();

								foreach (KeyValuePair<String, String> Snapshot in UserRequests[UserProfile].Snapshots)
								{
									ReturnInfo.Add(Snapshot.Key);
									ReturnInfo.Add(Snapshot.Value);

								}

								return ReturnInfo;
							}
							catch (Exception e)
							{
								LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
								return new List<String>();
							}
						case Fenriro.Common.Definitions.RemotingAction.ACTION_GET_ERROR:
							try
							{
								// GET ERROR
								if (Parameters.Length != 1)
								{
									LOG("Error: Received " + Parameters.Length.ToString() + " parameters");
									return -1;
								}

								String UserProfile = Parameters[0] as String;

								LOG("Received Query Error for " + UserProfile);

								if (!UserRequests.ContainsKey(UserProfile))
								{
									LOG("Profile does not exist");
									return -1;
								}

								LOG("Profile error: " + UserRequests[UserProfile].Error.ToString());


								return UserRequests[UserProfile].Error;
							}
							catch (Exception e)
							{
								LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
								return -1;
							}
						// Answers with the fixed int 0xCF and reads or changes no state.
						case Fenriro.Common.Definitions.RemotingAction.ACTION_PING:
							// PING
							return 0xCF;
						case Fenriro.Common.Definitions.RemotingAction.ACTION_STOP:
							OnStop();
							Stop();
							break;
						default:
							break;
					}
				}
			}
			catch (Exception e)
			{
				LOG("EXCEPTION: " + e.Message + ", " + e.StackTrace);
			}
			return Fenriro.Common.Definitions.ReturnResult.RESULT_ERROR;
		}

		/// <summary>
		/// Marks every profile DELETE, then polls every 100 ms for the worker loop to remove them,
		/// giving up after about 70 polls (roughly 7 seconds). The loop removes at most one profile
		/// per 3-second pass, so the wait covers only a few profiles. The log is closed last and
		/// ServiceLog is set to null, so later LOG calls do nothing.
		/// </summary>
		protected override void OnStop()
		{
			LOG("Received Kill Signal");

			lock (this.ModifyCollectionLock)
			{
				foreach (KeyValuePair<String, UserDetails> Profile in UserRequests)
				{
					LOG("Marking " + Profile.Key + " for deletion");
					Profile.Value.CurrentState = Fenriro.Common.Definitions.ServiceState.DELETE;
				}
			}

			int Retries = 70;
			while (UserRequests.Count > 0)
			{
				LOG("Waiting for " + UserRequests.Count.ToString() + " shadows to die");
				Thread.Sleep(100);
				if (Retries-- < 1)
				{
					LOG("Timed out");
					break;
				}
			}

			LOG("Exiting Now");
			if (ServiceLog != null)
			{
				ServiceLog.FileClose();
			}
			ServiceLog = null;
		}

		/// <summary>
		/// CanShutdown is set in InitializeComponent, so the system calls this at shutdown. It runs
		/// the same cleanup as OnStop before the base handler.
		/// </summary>
		protected override void OnShutdown()
		{
			OnStop();
			base.OnShutdown();
		}


		/// <summary>
		/// When disposing is true, disposes the designer component container if there is one, then
		/// lets ServiceBase release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Called from the constructor. The service name comes from a brand setting, and setting
		/// CanShutdown enables the OnShutdown callback.
		/// </summary>
		private void InitializeComponent()
		{
			this.CanShutdown = true;
			this.ServiceName = Fenriro.Common.ProductBrandManager.ServiceName;
		}

		private System.ComponentModel.IContainer components;
	}
}
