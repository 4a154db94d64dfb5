/*
 * These tests cover snapshot deletion and undelete with maintenance, purging a folder from the
 * backup, refusing a purge path that climbs out of it, the top-of-drive profile path, and the
 * debug script file interface. They run against the controller state that JobFixture sets up. Each
 * test builds its own module with AddModule, which writes two files, adds and starts the module,
 * waits for it to appear in the fixture's Enabled set and takes one backup. Until polls every 250
 * ms and calls SC.PollStatus between checks. BackupNow and Change order the backups so that each
 * one sees a changed file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;
using Xunit;
using static Fenriro.Tests.JobFixture;

namespace Fenriro.Tests
{
    /// <summary>
    /// Classes in one xUnit collection never run in parallel, so these tests do not overlap with
    /// any other class marked "Master path".
    /// </summary>
    [Collection("Master path")]
    public class SnapshotJobTests : IClassFixture<JobFixture>
    {
        private readonly JobFixture fixture;

        public SnapshotJobTests(JobFixture fixture)
        {
            this.fixture = fixture;
            // Every test fails here, before doing anything, if the shared fixture did not
            // initialise successfully.
            Assert.Equal(Definitions.ReturnResult.SUCCESS, fixture.Result);
        }

        private static void Until(Func<bool> done, int seconds, Func<string> seen = null)
        {
            // At most seconds * 4 polls of 250 ms each, so a limit of 30 allows 120 polls, about
            // 30 seconds plus the time the polls take.
            for (int i = 0; i < seconds * 4 && !done(); i++)
            {
                Thread.Sleep(250);
                SC.PollStatus();
            }
            // The condition is checked once more for the assertion, and seen is called only to
            // build the failure message.
            Assert.True(done(), seen?.Invoke());
        }

        /// <summary>A module of one folder (a.txt, sub/b.txt), started and backed up once, as JobTests does.</summary>
        private string AddModule(string name)
        {
            // This creates Root/name/sub in one call, and Parent yields Root/name as the module's
            // source folder.
            string source = Directory.CreateDirectory(Path.Combine(fixture.Root, name, "sub")).Parent.FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "first " + name);
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second " + name);
            XMLModule module = new XMLModule();
            module.ModuleName = name;
            module.IncludeList.Add(new XMLInclude { Path = WhCopyUtilities.AddFinalSlashToPath(source) });
            module.Frequency = Definitions.Frequencies.MANUAL;
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.AddModule(ref module, true, out message));
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartModule(new List<string> { name }, out message));
            // The set is read under a lock on the set itself, the same object the fixture holds.
            Until(() => { lock (fixture.Enabled) return fixture.Enabled.Contains(name); }, 30);
            // This first backup makes the snapshot count 1, so later BackupNow calls in a test
            // pass 2, then 3.
            BackupNow(name, 1);
            return source;
        }

        private static void BackupNow(string name, int count)
        {
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartSnapshot(name, true, out message));
            // Count is the total number of snapshots expected after this backup, not an increment;
            // the wait also requires that no module is still busy.
            Until(() => Snapshots(name).Count == count && !SC.IsAnyModuleBusy(), 60);
        }

        private string ModuleFolder(string name)
        {
            // The backup tree has the root destination folder, then a folder named from the
            // process name and ID joined by "_", then the module name.
            return Path.Combine(fixture.Backup, ProductBrandManager.ROOT_DEST, SC.GetProcessName() + "_" + SC.GetProcessID(), name);
        }

        /// <summary>The module's folder in its Latest or History folder: at its path after the root.</summary>
        private string InBackup(string name, string dir)
        {
            // Path.Combine drops everything before a rooted argument, so the leading slash is
            // trimmed; a root of /tmp/x gives tmp/x/Delete under History or Latest.
            return Path.Combine(ModuleFolder(name), dir, Path.Combine(fixture.Root, name).TrimStart('/'));
        }

        /// <summary>The engine takes a file within 2 s of its backed-up copy as unchanged.</summary>
        private static void Change(string file, string text)
        {
            // Waiting 2.5 s puts the new write past the 2 s window, so the engine sees the file as
            // changed.
            Thread.Sleep(2500);
            File.WriteAllText(file, text);
        }

        [Fact]
        public void DeletedSnapshotsAreUndoneOrTheirVersionsGoThroughTheTrashAtMaintenance()
        {
            string source = AddModule("Delete");
            Change(Path.Combine(source, "a.txt"), "second");
            BackupNow("Delete", 2);
            Change(Path.Combine(source, "a.txt"), "third");
            BackupNow("Delete", 3);
            List<XMLResults> taken = Snapshots("Delete");
            string history = InBackup("Delete", "History");
            // After three backups, History holds one versioned copy of a.txt for each of the two
            // earlier contents.
            Assert.Equal(2, Directory.GetFiles(history, "a.txt-*.alt").Length);

            // The browser's timeline menu: delete the oldest, then undo; then delete the newest,
            // which the code moves back to the one before it (the latest snapshot stays).
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.DeleteSnapshot("Delete", taken[0].SnapshotTime));
            // The flags follow snapshot order, oldest first, as in taken.
            Assert.Equal(new[] { true, false, false }, Snapshots("Delete").Select(r => r.Deleted));
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.UnDeleteSnapshots("Delete"));
            Assert.All(Snapshots("Delete"), r => Assert.False(r.Deleted));
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.DeleteSnapshot("Delete", taken[2].SnapshotTime));
            Assert.Equal(new[] { true, true, false }, Snapshots("Delete").Select(r => r.Deleted));

            SC.StartMaintenance(false);
            Until(() => !SC.MaintenanceActive(), 60);

            // Maintenance removes both deleted snapshots' versions and leaves no Trash folder
            // behind.
            Assert.Empty(Directory.GetFiles(history, "a.txt-*.alt"));
            Assert.False(Directory.Exists(Path.Combine(ModuleFolder("Delete"), "Trash")));
            Assert.Equal(new[] { true, true, false }, Snapshots("Delete").Select(r => r.Maintained));
            // Latest still holds the content of the one snapshot that was not deleted.
            Assert.Equal("third", File.ReadAllText(Path.Combine(InBackup("Delete", "Latest"), "a.txt")));
            // Maintained snapshots are not undeleted.
            SC.UnDeleteSnapshots("Delete");
            Assert.Equal(new[] { true, true, false }, Snapshots("Delete").Select(r => r.Deleted));
        }

        [Fact]
        public void PurgeRemovesAFolderFromTheBackupWithAllItsVersions()
        {
            string source = AddModule("Purge");
            Change(Path.Combine(source, "a.txt"), "second");
            BackupNow("Purge", 2);
            XMLModule module = SC.GetModuleList().Single(m => m.ModuleName == "Purge");
            int finished = 0;
            // The event may be raised on another thread, so the count uses Interlocked rather than
            // ++.
            EventHandler counted = delegate { Interlocked.Increment(ref finished); };
            SC.FinishedPurge += counted;
            try
            {
                MessageEventArgs message;
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.RemoveFileOrFolderCompletely(module, module.IncludeList[0].Path, false, false, out message));
                Until(() => finished == 1, 30);
            }
            finally
            {
                // Unsubscribing in finally keeps the handler off the controller's event even when
                // the wait fails.
                SC.FinishedPurge -= counted;
            }

            // A missing versioning data file of the parent folder is reported, nothing else.
            Assert.DoesNotContain(SC.GetPurgeErrors(), e => !e.StartsWith("Error while updating versioning data"));
            Assert.False(File.Exists(Path.Combine(InBackup("Purge", "Latest"), "a.txt")));
            // The History folder may be gone entirely; an empty array stands in so that case
            // passes too.
            Assert.Empty(Directory.Exists(InBackup("Purge", "History")) ? Directory.GetFiles(InBackup("Purge", "History"), "*", SearchOption.AllDirectories) : new string[0]);
            // Purging works only on the backup; the source file keeps its last content.
            Assert.Equal("second", File.ReadAllText(Path.Combine(source, "a.txt")));
        }

        [Fact]
        public void APurgePathLeavingTheBackupIsRefused()
        {
            AddModule("Refused");
            XMLModule module = SC.GetModuleList().Single(m => m.ModuleName == "Refused");
            MessageEventArgs message;

            // Appending ".." to the include path makes a path that leaves the module's folder; the
            // call must fail with error 9800 and leave the backup intact.
            Assert.Equal(Definitions.ReturnResult.FAILURE, SC.RemoveFileOrFolderCompletely(module, module.IncludeList[0].Path + "..", false, false, out message));
            Assert.Equal(9800, message.ErrorNumber);
            Assert.True(File.Exists(Path.Combine(InBackup("Refused", "Latest"), "a.txt")));
        }

        /// <summary>
        /// A profile at the top of the drive, as the setup wizard makes it: its folder is listed
        /// (maintenance, trash and the folders review list it), also on the mount point "/".
        /// </summary>
        [Fact]
        public void AProfileFolderAtTheTopOfTheDriveIsNotTakenForANetworkPath()
        {
            // With an empty drive argument, the expected path is the fixture drive's DeviceID,
            // then the root destination folder, then "tester_1".
            string profile = SC.GetGlobalDestinationPath("", "1", "tester", "");

            Assert.Equal(Path.Combine(fixture.Drive.DeviceID, ProductBrandManager.ROOT_DEST, "tester_1"), Path.GetFullPath(profile));
        }

        /// <summary>
        /// The debug script as the manager runs it once DEBUGINSTRUCTIONS is in the master folder:
        /// the poll timer (a Windows Forms timer, so a thread of its own pumps its messages) reads
        /// DEBUGSCRIPT.dat and the controller's events write DEBUGSCRIPT_RESPONSE.dat.
        /// </summary>
        [Fact]
        public void DebugScriptStartsABackupAndARestoreAndTheResponseFileSaysSo()
        {
            string source = AddModule("Script");
            // The first snapshot's time is kept to restore its version of a.txt later.
            DateTime first = Snapshots("Script").Single().SnapshotTime;
            Change(Path.Combine(source, "a.txt"), "changed");
            // Backslashes in the master path are turned into forward slashes before the folder is
            // created.
            string folder = Directory.CreateDirectory(Path.Combine(XMLMasterFile.GetMasterPath().Replace('\\', '/'), "DEBUGINSTRUCTIONS")).FullName;
            string script = Path.Combine(folder, "DEBUGSCRIPT.dat");
            string response = Path.Combine(folder, "DEBUGSCRIPT_RESPONSE.dat");
            // Before the response file exists, this yields no lines instead of throwing.
            Func<string[]> lines = () => File.Exists(response) ? File.ReadAllLines(response) : new string[0];
            bool started = false, stop = false;
            // The thread has its message queue before the timer starts, as the manager's UI thread has.
            Thread manager = new Thread(() => { Application.DoEvents(); started = Fenriro.Manager.Debugger.DebugController.Start(); while (!stop) { Application.DoEvents(); Thread.Sleep(100); } });
            manager.Start();
            try
            {
                // The second line differs from the first only by a trailing separator.
                File.WriteAllLines(script, new[] { "STARTBAK|Script", "STARTBAK|Script|" });
                // On timeout, the message shows whether the controller started, whether the script
                // still exists, the response lines and the module status.
                Until(() => lines().Any(l => l.StartsWith("FINISHEDBAK|Script|")) && !SC.IsAnyModuleBusy(), 60, () => started + " " + File.Exists(script) + " " + string.Join(";", lines()) + " " + SC.GetModuleStatus("Script"));
                Assert.True(started);
                Assert.Equal(2, Snapshots("Script").Count);

                string include = SC.GetModuleList().Single(m => m.ModuleName == "Script").IncludeList[0].Path;
                string target = Path.Combine(fixture.Root, "scripted.txt");
                // The first restore line labels the snapshot in the yyyy-MM-dd HH-mm-ss form and
                // the second uses the round-trip "o" form, each with its own target.
                File.WriteAllLines(script, new[] {
                    "STARTRESTORE|Script|" + first.ToString("yyyy-MM-dd HH-mm-ss") + "|" + include + "a.txt|" + target,
                    "STARTRESTORE|Script|" + first.ToString("o") + "|" + include + "a.txt|" + target + "2" });
                Until(() => lines().Count(l => l.StartsWith("FINISHEDRESTORE|Script|")) >= 2 && File.Exists(target), 60, () => string.Join(";", lines()) + " " + SC.GetModuleStatus("Script"));

                // One line a finished run; the malformed time label is refused at once; the short line is skipped.
                Assert.Equal(new[] { "FINISHEDBAK|Script|0", "FINISHEDRESTORE|Script|0", "FINISHEDRESTORE|Script|1" },
                    lines().Select(l => l.Split('|')).Select(p => p[0] + "|" + p[1] + "|" + p[3]).OrderBy(l => l));
                Assert.Equal("first Script", File.ReadAllText(target));
                Assert.False(File.Exists(target + "2"));
                // Once read, the script file is gone from the folder.
                Assert.False(File.Exists(script));
            }
            finally
            {
                stop = true;
                // Join waits for the pumping thread, so it does not outlive the test.
                manager.Join();
            }
        }
    }
}
