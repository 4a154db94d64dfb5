/*
 * Runs the manager's drive migrator, log viewer and update check against the real engine of
 * JobFixture. Each test body goes through OnUIThread on a fresh STA thread that has its own
 * synchronization context and a timer that records and closes any message box. Waits on engine
 * work use Pump, which runs window messages and polls controller status. AddModule creates a
 * one-folder module and backs it up once. CurrentSet and SetIn give the destination set for the
 * present settings and for a custom root, so tests can migrate, attach, compare free space, read
 * the log and check for updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager;
using Fenriro.Manager.ControlPanel;
using Fenriro.SystemController;
using Fenriro.UICommon;
using Xunit;
using static Fenriro.Tests.JobFixture;

namespace Fenriro.Tests
{
    /// <summary>
    /// The backup drive (migrator), the log viewer and the update check, as the manager's windows
    /// run them, on the profile of JobFixture with the real engine. The "other drive" is another
    /// folder of the same mount as the custom root path.
    /// </summary>
    [Collection("Master path")]
    public class DriveJobTests : IClassFixture<JobFixture>
    {
        private readonly JobFixture fixture;

        /// <summary>The titles of the message boxes shown while the test ran; each is closed.</summary>
        private readonly List<string> messageBoxes = new List<string>();

        public DriveJobTests(JobFixture fixture)
        {
            this.fixture = fixture;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, fixture.Result);
        }

        /// <summary>
        /// Runs a test on a window thread of its own, as the manager's UI thread, so that no timer
        /// left by another test's windows fires in it; a message box that opens is noted and closed.
        /// </summary>
        private void OnUIThread(Action body)
        {
            Exception failure = null;
            // Window code touches only this thread; an exception from the body is kept and
            // rethrown after Join, so xunit sees it on the test thread.
            Thread thread = new Thread(() =>
            {
                // Set before any control is made, so callbacks posted from window code return to
                // this thread.
                SynchronizationContext.SetSynchronizationContext(new UIThreadContext());
                using (System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    closer.Tick += delegate
                    {
                        // Message boxes are found by the name of their form type; ToList copies
                        // the open forms first, since Close changes that collection.
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            messageBoxes.Add(box.Text);
                            box.Close();
                        }
                    };
                    closer.Start();
                    try { body(); }
                    catch (Exception e) { failure = e; }
                }
            });
            // Windows Forms needs an STA thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // Wrapped rather than thrown again, so the original exception and its stack trace stay
            // as the inner exception.
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        /// <summary>Runs this thread's window messages until done, polling the engine as the manager does.</summary>
        private void Pump(Func<bool> done, int seconds)
        {
            // Up to seconds × 20 passes of 50 ms, with status polled on every fifth pass, about
            // every 250 ms; the final assertion turns a timeout into a failure.
            for (int i = 0; i < seconds * 20 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
                if (i % 5 == 0) SC.PollStatus();
            }
            Assert.True(done());
        }

        private static T Find<T>(Control Parent, string Name) where T : Control
        {
            return (T)Parent.Controls.Find(Name, true)[0];
        }

        /// <summary>A module of one folder, started as the manager starts it, with its first backup.</summary>
        private string AddModule(string name)
        {
            string source = Directory.CreateDirectory(Path.Combine(fixture.Root, name)).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "first " + name);
            XMLModule module = new XMLModule();
            module.ModuleName = name;
            module.IncludeList.Add(new XMLInclude { Path = WhCopyUtilities.AddFinalSlashToPath(source) });
            // Manual frequency, so backups run only when BackupNow asks for one.
            module.Frequency = Definitions.Frequencies.MANUAL;
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.AddModule(ref module, true, out message));
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartModule(new List<string> { name }, out message));
            // Read under a lock on the set itself, since the fixture adds names to it.
            Pump(() => { lock (fixture.Enabled) return fixture.Enabled.Contains(name); }, 30);
            BackupNow(name, 1);
            return source;
        }

        private void BackupNow(string name, int count)
        {
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartSnapshot(name, true, out message));
            // Waits for the snapshot count to reach count and for no module to be busy, so the
            // next step starts after the engine settles.
            Pump(() => Snapshots(name).Count == count && !SC.IsAnyModuleBusy(), 60);
        }

        private static string CurrentSet()
        {
            return SC.GetGlobalDestinationPath(SC.GetUNCPath(), SC.GetProcessID(), SC.GetProcessName(), SC.GetDestinationFolder());
        }

        private string SetIn(string customRoot)
        {
            // The destination set that a custom root on the fixture's drive would give, worked out
            // without being applied.
            return SC.BuildNewDestinationPath(fixture.Drive.DeviceID, "", SC.GetProcessID(), SC.GetProcessName(), customRoot);
        }

        /// <summary>
        /// Posts to the thread that made it, as WindowsFormsSynchronizationContext does on the
        /// manager's one UI thread (Mono keeps a single one for the whole process).
        /// </summary>
        private class UIThreadContext : SynchronizationContext
        {
            /// <summary>
            /// A hidden control whose handle binds BeginInvoke to the thread that created it;
            /// CreateControl makes the handle at once.
            /// </summary>
            private readonly Control control = new Control();

            public UIThreadContext()
            {
                control.CreateControl();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // BeginInvoke queues the callback on the control's thread and returns at once, as
                // Post must.
                control.BeginInvoke(d, new object[] { state });
            }
        }

        [Fact]
        public void MigratingTheBackupsToAnotherFolderCopiesThemAndTheNextBackupIsWrittenThere()
        {
            OnUIThread(() =>
            {
                string source = AddModule("Move");
                // A second folder under the fixture root, made relative to the drive as the
                // controller's paths are.
                string customRoot = fixture.RelativeToDrive(Path.Combine(fixture.Root, "Backup2"));
                string oldSet = CurrentSet(), newSet = SetIn(customRoot);

                // The drive's reported free space is given as the space available for the move.
                using (frmDriveMigrator migrator = new frmDriveMigrator(oldSet, newSet, Convert.ToInt64(fixture.Drive.FreeSpace)))
                {
                    migrator.Show();
                    // OK starts the copy; Finish becomes enabled once migration ends.
                    Find<Button>(migrator, "btnOK").PerformClick();
                    Pump(() => Find<Button>(migrator, "btnFinish").Enabled, 60);
                }
                // The folder lies in Latest at its path after the root.
                string copy = Path.Combine("Move", "Latest", source.TrimStart('/'), "a.txt");
                Assert.Equal("first Move", File.ReadAllText(Path.Combine(newSet, copy)));

                MessageEventArgs message;
                // Points the settings at the new root, so the next backup is written into newSet.
                Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.ModifyHardwareDetails(SC.GetProcessID(), SC.GetProcessName(), customRoot, false, false, "", fixture.Drive, 0, out message));
                Thread.Sleep(3000);
                File.WriteAllText(Path.Combine(source, "a.txt"), "second Move");
                BackupNow("Move", 2);

                Assert.Equal("second Move", File.ReadAllText(Path.Combine(newSet, copy)));
                // The old set keeps the first version, so migration copied the backups rather than
                // moving them.
                Assert.Equal("first Move", File.ReadAllText(Path.Combine(oldSet, copy)));
                Assert.Empty(messageBoxes);
            });
        }

        [Fact]
        public void AttachingToAFolderThatHoldsTheSameBackupsIsAccepted()
        {
            OnUIThread(() =>
            {
                AddModule("Attach");
                string copy = SetIn(fixture.RelativeToDrive(Path.Combine(fixture.Root, "Copy")));
                TimeSpan left;
                // The copy must finish before the migrator opens, so the target already holds the
                // same backups when Attach is chosen.
                SC.MigrateDrive(CurrentSet(), copy);
                Pump(() => SC.MigrateGetProgress(out left) == -5, 60);

                using (frmDriveMigrator migrator = new frmDriveMigrator(CurrentSet(), copy, Convert.ToInt64(fixture.Drive.FreeSpace)))
                {
                    migrator.Show();
                    // Attaching must be accepted without any message box.
                    Find<RadioButton>(migrator, "rbAttach").Checked = true;
                    Find<Button>(migrator, "btnOK").PerformClick();
                    // Stops early if a message box opens, so a refusal fails quickly.
                    Pump(() => migrator.DialogResult == DialogResult.OK || messageBoxes.Count > 0, 10);
                    Assert.Empty(messageBoxes);
                }
            });
        }

        [Fact]
        public void ADriveWithLessFreeSpaceThanTheBackupsOffersOnlyAFreshStart()
        {
            OnUIThread(() =>
            {
                AddModule("Small");

                // A free space of one byte is less than any backup set, so migration is disabled
                // and the fresh start is preselected.
                using (frmDriveMigrator migrator = new frmDriveMigrator(CurrentSet(), SetIn("small"), 1))
                {
                    Assert.False(Find<RadioButton>(migrator, "rbMigrate").Enabled);
                    Assert.True(Find<RadioButton>(migrator, "rbDontMigrate").Checked);
                }
            });
        }

        [Fact]
        public void TheLogViewerListsTheManagersOwnLogNewestFirst()
        {
            OnUIThread(() =>
            {
                UILogProvider.CloseLog();
                UILogProvider.WriteToLog("drive job: first entry");
                UILogProvider.WriteToLog("drive job: second entry");

                // The viewer reads the manager's log file from the master folder.
                using (frmWhLogForm viewer = new frmWhLogForm(Path.Combine(XMLMasterFile.GetMasterPath(), Fenriro.Common.Properties.FileNames.Default.UILOG_FILE), false))
                {
                    viewer.Show();
                    ListView log = Find<ListView>(viewer, "lstLog");
                    List<string> Items() { return log.Items.Cast<ListViewItem>().Select(i => i.Text).ToList(); }
                    Pump(() => Items().Any(t => t.Contains("second entry")), 10);
                    // The later entry is listed above the earlier one.
                    Assert.True(Items().FindIndex(t => t.Contains("second entry")) < Items().FindIndex(t => t.Contains("first entry")));

                    // An entry written while the viewer is open must appear without reopening it.
                    UILogProvider.WriteToLog("drive job: third entry");
                    Pump(() => Items().Any(t => t.Contains("third entry")), 10);
                    // Each read ends short of the buffer; what lies past the last line is no entry.
                    Assert.DoesNotContain(Items(), t => t.Trim('\0', '\r', '\n') == "");
                }
            });
        }

        [Fact]
        public void AnUpdateCheckWithoutNetworkReportsThatItCouldNotCheck()
        {
            OnUIThread(() =>
            {
                // Run where no network is reachable, so the check cannot complete.
                new UpdateManager().CheckForUpdates(true);

                Pump(() => messageBoxes.Count > 0, 30);
                // After the first box, two more seconds are pumped so that any further box is also
                // caught; exactly one, with this title, may appear.
                DateTime end = DateTime.Now.AddSeconds(2);
                Pump(() => DateTime.Now > end, 5);
                Assert.Equal(new[] { "Unable to check for updates" }, messageBoxes);
            });
        }
    }
}
