/*
 * Integration tests that drive the real backup engine and its service through the single
 * SystemController instance, the way the setup wizard and manager do. JobFixture starts the
 * service with mono-service unless a live lock shows one already running. It points XDG_DATA_HOME
 * at a fresh master folder, writes an empty master document and initialises the controller. It
 * then registers a profile on the drive that holds the temp folder and waits out the first
 * maintenance. JobTests shares one fixture across its tests: each test adds its own module, takes
 * backups and restores, then polls the controller every 250 ms until the expected effect appears.
 * EngineEndJobTests builds a serviceless fixture inside each test and disposes it there. Both
 * classes are in the "Master path" collection, so xUnit runs them one after another; they change
 * process-wide environment variables and share the controller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Fenriro.Common;
using Fenriro.SystemController;
using Xunit;
using static Fenriro.Tests.JobFixture;

namespace Fenriro.Tests
{
    /// <summary>
    /// One profile set up as the setup wizard does, through SystemController and the real engine:
    /// its own master folder, and the backup drive the mount of this machine that holds the temp
    /// folder, with the profile's custom root path a temp folder on it.
    /// </summary>
    public class JobFixture : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format makes each fixture's root unique. Dispose deletes the whole tree,
        /// so the master, sources, backup and mirror folders placed under it all go with it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fenriro-jobs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Root/data, exported as XDG_DATA_HOME. EnginesOn finds this fixture's engines by that
        /// exact value in their environment.
        /// </summary>
        public readonly string Master;
        public readonly LogicalDrive Drive;
        public readonly string Backup;
        /// <summary>
        /// Kept rather than asserted here, so the constructor does not throw; JobTests asserts it
        /// once per test instance.
        /// </summary>
        public readonly Definitions.ReturnResult Result;
        /// <summary>
        /// Filled from the ModuleEnabled event. Readers and the handler lock the list itself, so
        /// additions made while a test is polling are not lost.
        /// </summary>
        public readonly List<string> Enabled = new List<string>();
        /// <summary>
        /// Field initialisers run before the constructor body sets XDG_DATA_HOME, so this holds the
        /// caller's value, which Dispose puts back.
        /// </summary>
        private readonly string savedXdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// The constructor treats the service as ready once RemotingPortSrv.xml appears in this
        /// folder.
        /// </summary>
        private readonly string serviceFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + ProductBrandManager.SERVICE_DIR;
        private readonly bool serviceFolderExisted;
        /// <summary>
        /// The lock file's text is read as the service's process id, both to spot a dead service
        /// and to kill a started one.
        /// </summary>
        private readonly string serviceLock = Path.Combine(Path.GetTempPath(), "TorviNix.Service.exe.lock");
        /// <summary>
        /// Stays null when this fixture started no service, either because one was already running
        /// or because it was built with service false. Dispose only kills and cleans up when it is
        /// set.
        /// </summary>
        private readonly string servicePid;

        public static SystemController.SystemController SC
        {
            // Shorthand that the test classes reach through "using static JobFixture".
            get { return SystemController.SystemController.Instance; }
        }

        /// <summary>The module's successful backups, oldest first.</summary>
        public static List<XMLResults> Snapshots(string name)
        {
            XMLResultsCollection results;
            SC.GetSnapshotList(out results, name, -1);
            // Only SUCCESS results are kept, so the counts that BackupNow waits for ignore failed
            // or other attempts.
            return results.ResultsList.Where(r => r.SnapshotResult == Definitions.OperationResults.SUCCESS).ToList();
        }

        /// <summary>
        /// The parameterless form is the one xUnit uses for IClassFixture, and it always asks for
        /// the service.
        /// </summary>
        public JobFixture() : this(true)
        {
        }

        /// <summary>
        /// EngineEndJobTests passes false so no service is started. A lock whose process id still
        /// has a /proc entry is left alone; that service is reused, and servicePid stays null.
        /// </summary>
        internal JobFixture(bool service)
        {
            // The service runs first, as the system starts it: mono-service on the program the
            // engine finds beside itself. Its folder is kept only if it was there before.
            serviceFolderExisted = Directory.Exists(serviceFolder);
            // A lock left by a service that was killed keeps mono-service from starting.
            if (File.Exists(serviceLock) && !Directory.Exists("/proc/" + File.ReadAllText(serviceLock).Trim())) File.Delete(serviceLock);
            // Reached only when no live lock exists after the stale one is removed.
            if (service && !File.Exists(serviceLock))
            {
                string program = typeof(TorviNix.Service.Service).Assembly.Location;
                // The program path is quoted so a path containing spaces stays one argument.
                ProcessStartInfo info = new ProcessStartInfo("mono-service", "\"" + program + "\"");
                info.UseShellExecute = false;
                // MONO_PATH points at the program's own folder so its neighbouring assemblies can
                // be resolved.
                info.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(program);
                // Waiting for the launcher to exit does not mean the service is ready. The loop
                // below therefore waits up to 240 × 250 ms = 60 s for both the port file and the
                // lock.
                Process.Start(info).WaitForExit();
                for (int i = 0; i < 240 && !(File.Exists(serviceFolder + "/RemotingPortSrv.xml") && File.Exists(serviceLock)); i++) Thread.Sleep(250);
                // If the lock never appeared within those 60 s, this read throws and the fixture
                // fails to build.
                servicePid = File.ReadAllText(serviceLock).Trim();
            }

            // CreateDirectory also creates Root, since data is its first subfolder.
            Master = Directory.CreateDirectory(Path.Combine(Root, "data")).FullName;
            // Set before the controller initialises so it and any engine it starts use this master
            // folder; the environment is inherited by child processes.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Master);
            Environment.SetEnvironmentVariable("USERPROFILE", Root);
            Environment.SetEnvironmentVariable("temp", Path.GetTempPath());
            // A profile of its own: the controller, one for the process, keeps the last profile
            // it loaded when it finds none.
            XMLMaster empty = new XMLMaster();
            Exception ex;
            // The empty document is written to the master path so the controller finds this
            // profile, not one loaded earlier; the exception is not checked.
            XMLMasterFile.SetDocument(ref empty, out ex);
            MessageEventArgs message;
            Result = SC.SystemControllerInitialise(true, "test", out message);
            // Subscribed after initialisation; each later enable adds the module's name under the
            // list's lock.
            SC.ModuleEnabled += delegate(object sender, string ModuleName) { lock (Enabled) Enabled.Add(ModuleName); };

            List<LogicalDrive> drives = new List<LogicalDrive>();
            SC.RefreshLogicalDrives(ref drives);
            // The drive whose DeviceID equals the mount root of Root. Single throws if zero or
            // several drives match.
            Drive = drives.Single(d => d.DeviceID == Hardware.GetDriveRoot(Root));
            // Not created here; the unplugged-drive test relies on it staying absent when no
            // backup runs.
            Backup = Path.Combine(Root, "Backup");
            string processID, processName;
            // The generated id and name also form the "Name_ID" profile folder used by Latest and
            // the mirror path.
            SC.GenerateNewUserData(out processID, out processName);
            SC.ModifyHardwareDetails(processID, processName, RelativeToDrive(Backup), false, false, "", Drive, 0, out message);
            // The day's maintenance, which the controller starts by itself once the display has
            // been idle for 5 minutes and which pauses every module while it runs, is done first.
            SC.StartMaintenance(false);
            // Waits at most 60 s and asserts nothing, so the fixture goes on even if maintenance
            // is still active.
            for (int i = 0; i < 240 && SC.MaintenanceActive(); i++) Thread.Sleep(250);
        }

        /// <summary>A folder on the drive as a custom root path: relative to the mount point.</summary>
        public string RelativeToDrive(string folder)
        {
            // Strips the mount point with its final separator, counted as '/'. For example,
            // DeviceID "/tmp" gives "/tmp/", length 5, so "/tmp/fenriro-jobs-ab/Backup" becomes
            // "fenriro-jobs-ab/Backup". The folder must start with that mount point.
            return folder.Substring(WhCopyUtilities.AddFinalSlashToPath(Drive.DeviceID).Replace('\\', '/').Length);
        }

        public void Dispose()
        {
            // The controller is discarded before XDG_DATA_HOME is restored and before Root is
            // removed, so the engine stops while its folders still exist.
            SC.SystemControllerDiscard(false);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedXdg);
            if (servicePid != null)
            {
                // Plain kill sends the default termination signal, then up to 40 × 250 ms = 10 s
                // are allowed for the service to remove its lock.
                Process.Start("kill", servicePid).WaitForExit();
                for (int i = 0; i < 40 && File.Exists(serviceLock); i++) Thread.Sleep(250);
            }
            // Only the service started here has its folder removed: another run's service keeps it.
            if (servicePid != null && !serviceFolderExisted && Directory.Exists(serviceFolder)) Directory.Delete(serviceFolder, true);
            // Removed last, once nothing started by this fixture should still be writing into it.
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Shares the collection with EngineEndJobTests so none of these tests overlap on the
    /// environment or the controller.
    /// </summary>
    [Collection("Master path")]
    public class JobTests : IClassFixture<JobFixture>
    {
        private readonly JobFixture fixture;

        /// <summary>
        /// xUnit builds this class once per test, but passes the same fixture each time; the assert
        /// makes every test fail early if initialisation did not succeed.
        /// </summary>
        public JobTests(JobFixture fixture)
        {
            this.fixture = fixture;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, fixture.Result);
        }

        /// <summary>The engine's global states seen while waiting.</summary>
        private readonly List<Definitions.GlobalStatus> globalStatuses = new List<Definitions.GlobalStatus>();

        /// <summary>Waits for the engine's work, polling its status as the manager does.</summary>
        private void Until(Func<bool> done, int seconds)
        {
            // Loops seconds × 4 times at 250 ms each, so 30 gives about 30 s. The condition is
            // checked before each sleep, and the final assert makes a timeout fail the test.
            for (int i = 0; i < seconds * 4 && !done(); i++)
            {
                Thread.Sleep(250);
                SC.PollStatus();
                // Each poll's global status is recorded; the shadow-copy test reads them
                // afterwards.
                globalStatuses.Add(SC.GetGlobalStatus());
            }
            Assert.True(done());
        }

        /// <summary>
        /// A module of one source folder, added as the setup wizard adds it and started as the
        /// manager starts it: once the engine reports it enabled, its first backup is started.
        /// </summary>
        private string AddModule(string name, Action<XMLModule> settings)
        {
            // Waits up to 60 s for any earlier module's work to end before adding the next module.
            Until(() => !SC.IsAnyModuleBusy(), 60);
            string source = Directory.CreateDirectory(Path.Combine(fixture.Root, name)).FullName;
            // Each module gets a.txt and sub/b.txt, with its own name in their text, so tests can
            // tell the copies of different modules apart.
            File.WriteAllText(Path.Combine(source, "a.txt"), "first " + name);
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second " + name);
            XMLModule module = new XMLModule();
            module.ModuleName = name;
            module.IncludeList.Add(new XMLInclude { Path = WhCopyUtilities.AddFinalSlashToPath(source) });
            // Manual frequency means only BackupNow starts backups, unless the settings callback
            // changes it.
            module.Frequency = Definitions.Frequencies.MANUAL;
            // Runs after the defaults are set, so a test can override frequency, shadow copy or
            // the Details limits.
            settings?.Invoke(module);
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.AddModule(ref module, true, out message));
            // The manager starts it once the engine has it (stopped), as after the setup wizard.
            Until(() => SC.GetModuleStatus(name) == Definitions.Status.Disabled, 30);
            Definitions.ReturnResult r = SC.StartModule(new List<string> { name }, out message);
            // On failure the message shows the error number and the module's current status.
            Assert.True(r == Definitions.ReturnResult.SUCCESS, message?.ErrorNumber + " " + SC.GetModuleStatus(name));
            Until(() => { lock (fixture.Enabled) return fixture.Enabled.Contains(name); }, 30);
            // The first backup, so every module starts with exactly one successful snapshot.
            BackupNow(name, 1);
            return source;
        }

        private void BackupNow(string name, int count)
        {
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartSnapshot(name, true, out message));
            // The count is exact: a caller passing 2 expects exactly one earlier successful
            // snapshot. The wait also needs the engine to be idle.
            Until(() => Snapshots(name).Count == count && !SC.IsAnyModuleBusy(), 60);
        }

        /// <summary>The copy of the module's folder in Latest: at its path after the root.</summary>
        private string Latest(string name)
        {
            // Backup/ROOT_DEST/Name_ID/module/Latest, followed by the source's absolute path
            // without its leading '/'. For example, source "/tmp/fenriro-jobs-ab/Now" maps to
            // ".../Now/Latest/tmp/fenriro-jobs-ab/Now"; tests swap "/Latest/" for "/History/" to
            // reach older versions.
            return Path.Combine(fixture.Backup, ProductBrandManager.ROOT_DEST, SC.GetProcessName() + "_" + SC.GetProcessID(), name, "Latest", Path.Combine(fixture.Root, name).TrimStart('/'));
        }

        /// <summary>
        /// Restore parameters as the browser builds them for a file or folder (final '\\') of
        /// the module's include, from Latest or from the snapshot at Time.
        /// </summary>
        private static XMLRestoreParameters RestoreOf(string name, string item, DateTime time, string target)
        {
            // Uses the module's first include. Single throws if no module of that name exists.
            XMLInclude include = SC.GetModuleList().Single(m => m.ModuleName == name).IncludeList[0];
            string storage = "";
            // The flag is true only when a snapshot time is given, with DateTime.MinValue standing
            // for Latest; the call fills storage.
            string source = SC.ConvertPathForRestore(include, name, time != DateTime.MinValue, ref storage);
            XMLRestoreParameters restore = new XMLRestoreParameters();
            restore.SnapshotTime = time;
            // A trailing backslash marks a folder, as in "sub\\".
            restore.IsFile = !item.EndsWith("\\");
            // The item is appended only when the call returned a storage path; otherwise
            // LatestPath stays empty.
            restore.LatestPath = storage + (storage != "" ? item : "");
            restore.SourcePath = source + item;
            restore.RestorePath = target;
            // Overwrite lets an in-place restore replace the changed file.
            restore.OverWrite = true;
            return restore;
        }

        private void Restore(string name, params XMLRestoreParameters[] items)
        {
            MessageEventArgs message = null;
            // Restores wait up to 30 s for the engine to be idle first.
            Until(() => !SC.IsAnyModuleBusy(), 30);
            // Success only means the restore was accepted; tests then wait for its files to
            // appear.
            Definitions.ReturnResult r = SC.RestoreModule(name, items.ToList(), ref message);
            Assert.True(r == Definitions.ReturnResult.SUCCESS, message?.ErrorNumber + " " + SC.GetModuleStatus(name));
        }

        [Fact]
        public void BackupNowWritesASnapshotOfTheModulesFolders()
        {
            AddModule("Now", null);

            Assert.Equal("first Now", File.ReadAllText(Path.Combine(Latest("Now"), "a.txt")));
            Assert.Equal("second Now", File.ReadAllText(Path.Combine(Latest("Now"), "sub", "b.txt")));
            // The module's only successful snapshot is flagged as its first backup.
            Assert.True(Snapshots("Now").Single().FirstBackup);
        }

        [Fact]
        public void RestoreGivesAFileBackInPlaceAndAFolderElsewhereAsBackedUp()
        {
            string source = AddModule("Restore", null);
            string include = WhCopyUtilities.AddFinalSlashToPath(source);
            // The source is changed after its backup so the in-place restore must bring the old
            // text back.
            File.WriteAllText(Path.Combine(source, "a.txt"), "changed");
            string elsewhere = Path.Combine(fixture.Root, "Restored");

            // The file goes back to its own path, include + "a.txt".
            Restore("Restore", RestoreOf("Restore", "a.txt", DateTime.MinValue, include + "a.txt"));
            Until(() => File.ReadAllText(Path.Combine(source, "a.txt")) == "first Restore", 30);
            // The folder's contents land directly in the target, which is why b.txt is expected at
            // its top level, not under sub.
            Restore("Restore", RestoreOf("Restore", "sub\\", DateTime.MinValue, elsewhere));
            Until(() => File.Exists(Path.Combine(elsewhere, "b.txt")), 30);

            // Byte comparisons against Latest show the restored files match what was backed up.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Latest("Restore"), "a.txt")), File.ReadAllBytes(Path.Combine(source, "a.txt")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Latest("Restore"), "sub", "b.txt")), File.ReadAllBytes(Path.Combine(elsewhere, "b.txt")));
        }

        [Fact]
        public void RestoreFromASnapshotThatDoesNotHoldTheFileFails()
        {
            AddModule("Missing", null);
            // The only snapshot's time; none.txt never existed in the source.
            DateTime taken = Snapshots("Missing").Single().SnapshotTime;
            string target = Path.Combine(fixture.Root, "none.txt");

            List<int> errors = new List<int>();
            // Subscribed before the restore so its error is not missed; only this module's codes
            // are collected, under the list's lock.
            SC.MessageEvent += delegate(object sender, MessageEventArgs e) { lock (errors) errors.AddRange(e.ModuleErrors.Where(m => m.ModuleName == "Missing").Select(m => m.ErrorCode)); };
            Restore("Missing", RestoreOf("Missing", "none.txt", taken, target));

            // The engine's answer to a source it cannot find.
            Until(() => { lock (errors) return errors.Contains(4022); }, 30);
            // A failed restore leaves nothing at the target.
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void ALargeFileChangedIsKeptAsAReverseDeltaAndTheOlderSnapshotRestoresItsOldBytes()
        {
            // 3 MiB of random bytes from fixed seed 13, so every run writes the same content.
            byte[] old = new byte[3 * 1024 * 1024];
            new Random(13).NextBytes(old);
            // The folder is made before AddModule, which adds a.txt and sub to it; creating an
            // existing folder does not fail.
            string source = Directory.CreateDirectory(Path.Combine(fixture.Root, "Delta")).FullName;
            File.WriteAllBytes(Path.Combine(source, "big.bin"), old);
            AddModule("Delta", m => { m.Details.ReverseDelta = 1; m.Details.ReverseDeltaResetCount = 30; });
            DateTime first = Snapshots("Delta").Single().SnapshotTime;
            byte[] changed = (byte[])old.Clone();
            // Zeroes 5000 bytes from offset 1,000,000 and leaves the rest of the file equal to the
            // old copy.
            Array.Clear(changed, 1000000, 5000);
            // The engine takes a file whose time is within 2 s of its backed-up copy as unchanged.
            Thread.Sleep(3000);
            File.WriteAllBytes(Path.Combine(source, "big.bin"), changed);

            BackupNow("Delta", 2);

            string history = Latest("Delta").Replace("/Latest/", "/History/");
            // The older version is stored as exactly one .dlt file in History.
            Assert.Single(Directory.GetFiles(history, "big.bin-*.dlt"));
            Assert.Equal(changed, File.ReadAllBytes(Path.Combine(Latest("Delta"), "big.bin")));
            string target = Path.Combine(fixture.Root, "big-old.bin");
            // Restoring to a new path from the first snapshot's time must rebuild the old bytes
            // from the delta.
            Restore("Delta", RestoreOf("Delta", "big.bin", first, target));
            Until(() => File.Exists(target), 30);
            Assert.Equal(old, File.ReadAllBytes(target));
        }

        /// <summary>Sets every module's automatic backups on or off, as the manager's Pause and Resume do.</summary>
        private static void SetAutomaticBackups(bool allow)
        {
            foreach (XMLModule module in SC.GetModuleList())
            {
                // Null when the module has no stored permissions.
                ScheduleSettings current = SC.GetSchedulePermissions().FirstOrDefault(p => p.ModuleName == module.ModuleName);
                ScheduleSettings settings = new ScheduleSettings();
                settings.ModuleName = module.ModuleName;
                settings.AllowAuto = allow;
                // Pausing keeps manual backups and restores as they were, or allows them when
                // nothing is stored; resuming allows everything. For example, allow false with
                // current null gives AllowManual and AllowRestore true.
                settings.AllowManual = allow || current == null || current.AllowManual;
                settings.AllowRestore = allow || current == null || current.AllowRestore;
                settings.Persistent = true;
                MessageEventArgs message;
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.UpdatePermissions(settings, out message));
            }
        }

        [Fact]
        public void PauseStopsAutomaticBackupsButNotBackupNowAndResumeStartsThemAgain()
        {
            // Every 30 minutes, so the engine reports remaining minutes of 0 or more once
            // scheduled.
            AddModule("Pause", m => { m.Frequency = Definitions.Frequencies.EVERY_X_MINUTES; m.FrequencyHoursOrMinutes = 30; });
            Until(() => SC.GetModuleRemainingMinutes("Pause") >= 0, 30);

            SetAutomaticBackups(false);

            Assert.False(SC.GetSchedulePermissions().Single(p => p.ModuleName == "Pause").AllowAuto);
            // While automatic backups are off, the test waits for the engine to report -4 for the
            // module.
            Until(() => SC.GetModuleRemainingMinutes("Pause") == -4, 30);
            // BackupNow still succeeds while paused, giving the second snapshot.
            BackupNow("Pause", 2);

            SetAutomaticBackups(true);

            // With every permission allowed again, the module no longer appears in the list of
            // stored permissions.
            Assert.DoesNotContain(SC.GetSchedulePermissions(), p => p.ModuleName == "Pause");
            Until(() => SC.GetModuleRemainingMinutes("Pause") >= 0, 30);
        }

        [Fact]
        public void ModuleSettingsAreSavedAndTheEngineSchedulesByFrequencyAndNoBackupWindow()
        {
            AddModule("Settings", null);
            XMLModule module = SC.GetModuleList().Single(m => m.ModuleName == "Settings");
            module.Frequency = Definitions.Frequencies.EVERY_X_MINUTES;
            module.FrequencyHoursOrMinutes = 45;
            module.Details.ReverseDelta = 5;
            module.Details.ReverseDeltaResetCount = 30;
            module.Details.TrimSnapshotsTime = 31;
            // Window example: at 10:15 it runs from 09:15 to 12:15. The 45-minute schedule would
            // fall inside it, so the next backup is held to about 120 minutes away.
            DateTime now = DateTime.Now;
            DateTime end = now.AddMinutes(120);
            module.Schedules.Add(new Schedule { StartHour = now.AddHours(-1).Hour, StartMinute = now.Minute, EndHour = end.Hour, EndMinute = end.Minute, ScheduleType = Definitions.ScheduleType.BLACKOUT });
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.ModifyModuleDetails(ref module, true, out message));

            XMLMaster saved = new XMLMaster();
            DateTime fallBack;
            Exception ex;
            // The test expects GetDocument to return false when reading back the saved file.
            Assert.False(XMLMasterFile.GetDocument(ref saved, false, out fallBack, out ex));
            XMLModule stored = saved.ModuleList.Single(m => m.ModuleName == "Settings");
            // The saved module must equal the one sent, including its blackout schedule.
            Assert.True(XMLModule.IsEqual(module, stored));
            // Due in 45 minutes at most, but held back until the window ends.
            Until(() => SC.GetModuleRemainingMinutes("Settings") > 45, 30);
            // 119 to 121 allows for the minute rolling over between setting the window and reading
            // it.
            Assert.InRange(SC.GetModuleRemainingMinutes("Settings"), 119, 121);
        }

        [Fact]
        public void AShadowCopyModuleIsBackedUpFromTheServicesShadowCopy()
        {
            // Shadow copy uses the service that the default fixture started.
            AddModule("Shadow", m => m.ShadowCopy = true);

            // Recorded by Until while AddModule waited for the first backup.
            Assert.Contains(Definitions.GlobalStatus.VSS_ACTIVE, globalStatuses);
            Assert.Equal(0, Snapshots("Shadow").Single().TotalErrors);
            Assert.Equal("second Shadow", File.ReadAllText(Path.Combine(Latest("Shadow"), "sub", "b.txt")));
        }

        [Fact]
        public void MirrorCopiesTheBackupToASecondDriveAndStopsWhenAsked()
        {
            // Enough files for the engine to report the mirror running before it reports it done.
            string many = Directory.CreateDirectory(Path.Combine(fixture.Root, "Mirror", "many")).FullName;
            // One thousand empty files.
            for (int i = 0; i < 1000; i++) File.WriteAllText(Path.Combine(many, i + ".txt"), "");
            AddModule("Mirror", null);
            string mirror = Path.Combine(fixture.Root, "MirrorDrive");
            // The mirror's own schedule is set 12 hours ahead; the syncs in this test are started
            // by hand.
            DateTime later = DateTime.Now.AddHours(12);
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.ModifyRedundancyDetails(fixture.RelativeToDrive(mirror), fixture.Drive, "", later.Hour, later.Minute, 60, out message));
            bool finished = false;
            // The flag is set by the FinishedMirror event and read by the Until below.
            SC.FinishedMirror += delegate { finished = true; };

            string destination;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.SyncToMirrorDrive(out message));
            // The manager shows the mirror's errors when the controller reports it finished.
            Until(() => finished, 60);
            string profile = SC.GetProcessName() + "_" + SC.GetProcessID();
            // The mirror repeats the backup's layout under its own root.
            string mirrored = Path.Combine(mirror, ProductBrandManager.ROOT_DEST, profile, "Mirror", "Latest", Path.Combine(fixture.Root, "Mirror").TrimStart('/'));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Latest("Mirror"), "a.txt")), File.ReadAllBytes(Path.Combine(mirrored, "a.txt")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Latest("Mirror"), "sub", "b.txt")), File.ReadAllBytes(Path.Combine(mirrored, "sub", "b.txt")));
            Assert.Empty(SC.SyncGetErrors());

            // The last successful sync time, kept to show that the aborted sync below does not
            // change it.
            DateTime synced = SC.SyncGetLastSuccess(out destination);
            // Removing a mirrored file gives the next sync something to copy back.
            File.Delete(Path.Combine(mirrored, "a.txt"));
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.SyncToMirrorDrive(out message));
            // Aborted straight after being started.
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.AbortSyncToMirrorDrive(out message));

            // The test expects the abort to show up as sync errors, the last success to stay the
            // same, and a.txt not to be copied back.
            Until(() => SC.SyncGetErrors().Count > 0, 60);
            Assert.Equal(synced, SC.SyncGetLastSuccess(out destination));
            Assert.False(File.Exists(Path.Combine(mirrored, "a.txt")));
        }

        [Fact]
        public void AScheduledBackupTakesTheFileChangedSinceTheLastOne()
        {
            // A one-minute frequency makes the engine run a backup by itself. The finally block
            // stops the module so it does not keep backing up during later tests on the shared
            // fixture.
            string source = AddModule("Scheduled", m => { m.Frequency = Definitions.Frequencies.EVERY_X_MINUTES; m.FrequencyHoursOrMinutes = 1; });
            try
            {
                // The engine takes a file whose time is within 2 s of its backed-up copy as unchanged.
                Thread.Sleep(3000);
                File.WriteAllText(Path.Combine(source, "a.txt"), "changed");
                XMLLog changes = new XMLLog();
                int total = 0;
                // Polls until the change log reports at least one change; changes is filled by the
                // same call.
                Until(() => SC.GetNewChanges("Scheduled", 100, out total, ref changes) == Definitions.ReturnResult.SUCCESS && total > 0, 30);
                Assert.Contains(changes.LogEntries, c => c.FileName.EndsWith("a.txt"));
                // The Backup Settings page saves the module, which the engine then checks afresh.
                XMLModule module = SC.GetModuleList().Single(m => m.ModuleName == "Scheduled");
                // Saved with a new frequency, as the settings page does.
                module.FrequencyHoursOrMinutes = 2;
                MessageEventArgs saved;
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.ModifyModuleDetails(ref module, true, out saved));

                // The engine starts no scheduled backup in its first 5 minutes, then looks each minute.
                Until(() => Snapshots("Scheduled").Count == 2 && !SC.IsAnyModuleBusy(), 7 * 60);

                // The newest snapshot, since Snapshots lists oldest first.
                XMLResults scheduled = Snapshots("Scheduled").Last();
                Assert.Equal(1, scheduled.TotalChanges);
                Assert.Equal("changed", File.ReadAllText(Path.Combine(Latest("Scheduled"), "a.txt")));
                string history = Latest("Scheduled").Replace("/Latest/", "/History/");
                // The replaced version of a.txt is kept in History as a single .alt file.
                Assert.Equal("first Scheduled", File.ReadAllText(Directory.GetFiles(history, "a.txt-*.alt").Single()));
            }
            finally
            {
                MessageEventArgs message;
                // Runs whether or not the asserts passed.
                SC.StopModule("Scheduled", out message);
            }
        }

        [Fact]
        public void MaintenanceClearsTheOldestSnapshotOverTheModulesSizeLimit()
        {
            // 2 MiB of random bytes from seed 7, larger than the 1 MB limit set below.
            byte[] old = new byte[2 * 1024 * 1024];
            new Random(7).NextBytes(old);
            string source = Directory.CreateDirectory(Path.Combine(fixture.Root, "Trim")).FullName;
            File.WriteAllBytes(Path.Combine(source, "big.bin"), old);
            // At most 1 MB of older versions kept.
            AddModule("Trim", m => m.Details.TrimSnapshotsSize = 1);
            // Sleeps past the 2 s window so the rewrite counts as a change.
            Thread.Sleep(3000);
            // Same length, all zeros.
            File.WriteAllBytes(Path.Combine(source, "big.bin"), new byte[old.Length]);
            BackupNow("Trim", 2);
            string history = Latest("Trim").Replace("/Latest/", "/History/");
            // The old 2 MiB version is in History before maintenance.
            Assert.Equal(old, File.ReadAllBytes(Directory.GetFiles(history, "big.bin-*.alt").Single()));
            // Once the engine's job list is done the oldest snapshot is marked for deletion.
            Until(() => Snapshots("Trim").First().Deleted, 30);

            // Maintenance started by hand rather than waiting for the idle trigger.
            SC.StartMaintenance(false);

            Until(() => !SC.MaintenanceActive(), 60);
            // Maintenance removed the older version from History but left Latest's current bytes
            // in place.
            Assert.Empty(Directory.GetFiles(history, "big.bin-*"));
            Assert.Equal(new byte[old.Length], File.ReadAllBytes(Path.Combine(Latest("Trim"), "big.bin")));
            // The oldest snapshot is now flagged as maintained.
            Assert.True(Snapshots("Trim").First().Maintained);
        }

        [Fact]
        public void ANegativeAgeLimitIsOffAndMarksNoSnapshotForDeletion()
        {
            // Age limit -1 and a 1000 MB size limit.
            string source = AddModule("Age", m => { m.Details.TrimSnapshotsTime = -1; m.Details.TrimSnapshotsSize = 1000; });
            // 2.5 s is past the engine's 2 s window, so the write below counts as a change.
            Thread.Sleep(2500);
            File.WriteAllText(Path.Combine(source, "a.txt"), "changed");
            BackupNow("Age", 2);
            // The snapshots are trimmed once the engine's job list is done.
            Thread.Sleep(5000);
            // Neither snapshot is flagged for deletion.
            Assert.All(Snapshots("Age"), r => Assert.False(r.Deleted));
        }
    }

    /// <summary>
    /// The jobs that end with the engine or its drive gone, each on a profile of its own.
    /// </summary>
    [Collection("Master path")]
    public class EngineEndJobTests
    {
        private static void Until(Func<bool> done)
        {
            // Up to 120 × 250 ms = 30 s. Unlike JobTests.Until, it records no global statuses.
            for (int i = 0; i < 120 && !done(); i++)
            {
                Thread.Sleep(250);
                SC.PollStatus();
            }
            Assert.True(done());
        }

        /// <summary>The engine processes of this machine that run on the master folder.</summary>
        private static List<string> EnginesOn(string master)
        {
            List<string> found = new List<string>();
            // Each directory under /proc is scanned; process directories are named by their
            // process id.
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                try
                {
                    // environ is NUL-separated, so the whole "XDG_DATA_HOME=..." entry is matched
                    // rather than a substring.
                    if (File.ReadAllText(process + "/cmdline").Contains(ProductBrandManager.EngineExecutableName + ".exe") && File.ReadAllText(process + "/environ").Split('\0').Contains("XDG_DATA_HOME=" + master))
                    {
                        found.Add(Path.GetFileName(process));
                    }
                }
                catch (IOException)
                {
                }
            }
            return found;
        }

        [Fact]
        public void ExitStopsTheEngineAfterItStopsItsWork()
        {
            // No service is started. Dispose calls SystemControllerDiscard a second time after the
            // test's own call.
            using (JobFixture fixture = new JobFixture(false))
            {
                Assert.Equal(Definitions.ReturnResult.SUCCESS, fixture.Result);
                // Exactly one engine runs on this fixture's master folder.
                Assert.Single(EnginesOn(fixture.Master));

                SC.SystemControllerDiscard(false);

                // Discard returns only after the engine has stopped, so none is left at once.
                Assert.Empty(EnginesOn(fixture.Master));
                string log = Path.Combine(XMLMasterFile.GetMasterPath(), ProductBrandManager.ERROR_LOG);
                // The test expects the error log's last line to carry the KillAllActivity entry.
                Assert.Contains("KillAllActivity^", File.ReadAllLines(log).Last());
            }
        }

        [Fact]
        public void BackupNowWithTheBackupDriveUnpluggedReportsItAndTakesNoSnapshot()
        {
            using (JobFixture fixture = new JobFixture(false))
            {
                // The drive chosen in setup, gone since: no mount of this machine has its serial.
                LogicalDrive unplugged = new LogicalDrive { DeviceID = fixture.Drive.DeviceID, DriveType = fixture.Drive.DriveType, DriveTypeID = Definitions.DriveTypes.REMOVABLE_DISK, FileSystem = fixture.Drive.FileSystem, VolumeName = "USB", VolumeSerialNumber = Guid.NewGuid().ToString("N") };
                MessageEventArgs message;
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.ModifyHardwareDetails(SC.GetProcessID(), SC.GetProcessName(), fixture.RelativeToDrive(fixture.Backup), true, false, "", unplugged, 0, out message));
                string source = Directory.CreateDirectory(Path.Combine(fixture.Root, "Docs")).FullName;
                File.WriteAllText(Path.Combine(source, "a.txt"), "first");
                XMLModule module = new XMLModule();
                module.ModuleName = "Docs";
                module.IncludeList.Add(new XMLInclude { Path = WhCopyUtilities.AddFinalSlashToPath(source) });
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.AddModule(ref module, true, out message));
                Until(() => SC.GetModuleStatus("Docs") == Definitions.Status.Disabled);
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartModule(new List<string> { "Docs" }, out message));
                List<int> errors = new List<int>();
                // GlobalMessageEvent collects every module's error codes.
                SC.GlobalMessageEvent += delegate(object sender, MessageEventArgs e) { lock (errors) errors.AddRange(e.ModuleErrors.Select(m => m.ErrorCode)); };

                // The controller reports the chosen drive as not connected.
                Assert.False(SC.IsChosenDriveConnected(out message));
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartSnapshot("Docs", true, out message));

                // The test waits for error 1007 from the engine.
                Until(() => { lock (errors) return errors.Contains(1007); });
                XMLResultsCollection results;
                SC.GetSnapshotList(out results, "Docs", -1);
                // No snapshot result of any kind is recorded.
                Assert.Empty(results.ResultsList);
                // The backup folder was never created on the drive.
                Assert.False(Directory.Exists(fixture.Backup));
            }
        }
    }
}
