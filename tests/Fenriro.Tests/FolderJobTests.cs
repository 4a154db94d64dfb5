/*
 * Drives the manager's control panel pages on real WinForms controls: the folder tree, the
 * exclusion review dialog, the pending-changes list, the dashboard history and the changed-files
 * form. It then starts backups through the shared controller and checks what reaches the module's
 * Latest folder and the saved include and exclude lists. Every test uses the one JobFixture
 * profile, so modules and folders added by one test are still there in the next. Modal dialogs are
 * answered by timers that are armed before the click that opens them. Until pumps messages so that
 * those timer ticks, and the controller's status polling, happen on the test thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.ControlPanel;
using Fenriro.SystemController;
using Xunit;
using static Fenriro.Tests.JobFixture;

namespace Fenriro.Tests
{
    /// <summary>
    /// Folders and exclusions chosen in the control panel, and the change lists, through the
    /// manager's own pages and the real engine.
    /// </summary>
    [Collection("Master path")]
    public class FolderJobTests : IClassFixture<JobFixture>
    {
        private readonly JobFixture fixture;

        public FolderJobTests(JobFixture fixture)
        {
            this.fixture = fixture;
            // Every test in the class fails here if the shared controller did not initialise,
            // rather than at some later step.
            Assert.Equal(Definitions.ReturnResult.SUCCESS, fixture.Result);
        }

        private static void Until(Func<bool> done, int seconds)
        {
            // Polls four times a second, so 60 seconds allows 240 checks. The final assert
            // evaluates the condition once more, so a timeout fails the test and a condition that
            // became true during the last sleep still passes.
            for (int i = 0; i < seconds * 4 && !done(); i++)
            {
                Thread.Sleep(250);
                // The dialogs' answers come by this thread's timers.
                Application.DoEvents();
                SC.PollStatus();
            }
            Assert.True(done());
        }

        private static T Find<T>(Control Parent, string Name) where T : Control
        {
            // Searches all descendants and takes the first match. A missing name throws on the
            // empty array, and a control of another type throws on the cast.
            return (T)Parent.Controls.Find(Name, true)[0];
        }

        /// <summary>A click as the mouse gives it, on a control with no PerformClick.</summary>
        private static void Click(Control Control)
        {
            // OnClick is protected, so it is reached by reflection and raises the Click event for
            // whatever handlers the page attached.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Control, new object[] { EventArgs.Empty });
        }

        /// <summary>Ticks or unticks a folder in the panel's tree, as the user does.</summary>
        private static void Tick(AddRemoveFolderPanel Panel, string Folder, bool Check)
        {
            // ExpandTreeViewPath is expected to leave the requested folder selected, and the
            // assert checks that before anything is ticked.
            Panel.ExpandTreeViewPath(Folder);
            TreeNode node = Find<TreeView>(Panel, "tvFolders").SelectedNode;
            // Node tags hold the folder with a final separator and '/' separators, so the folder
            // is converted the same way before comparing.
            Assert.Equal(WhCopyUtilities.AddFinalSlashToPath(Folder).Replace('\\', '/'), (string)node.Tag);
            // Setting Checked raises the tree's check events as a user tick would.
            node.Checked = Check;
        }

        /// <summary>Answers the next dialog the program opens that Match takes, from inside its modal loop.</summary>
        private static void WhenShown(Func<Form, bool> Match, Action<Form> Answer)
        {
            // The timer is a WinForms timer, so its Tick runs on this thread's message loop. That
            // loop includes the modal loop of a dialog opened after the timer starts.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && Match(f));
                if (form != null)
                {
                    // The timer is disposed before Answer runs, so a match is answered once even
                    // if answering pumps messages and another tick comes due.
                    timer.Dispose();
                    Answer(form);
                }
            };
            timer.Start();
        }

        private void BackupNow(string Name)
        {
            // Counts are taken relative to the current snapshot count, because earlier tests on
            // the shared profile may already have backed this module up.
            Until(() => !SC.IsAnyModuleBusy(), 60);
            int count = Snapshots(Name).Count;
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartSnapshot(Name, true, out message));
            // Snapshots counts only successful results, so a failed backup never reaches count + 1
            // and the wait times out.
            Until(() => Snapshots(Name).Count == count + 1 && !SC.IsAnyModuleBusy(), 60);
        }

        private string Latest(string Name)
        {
            // The path is built as backup folder, ROOT_DEST, process name and ID, module name,
            // then Latest. Files appends the absolute source folder straight after it, so
            // "/r/First" becomes ".../Latest/r/First".
            return Path.Combine(fixture.Backup, ProductBrandManager.ROOT_DEST, SC.GetProcessName() + "_" + SC.GetProcessID(), Name, "Latest");
        }

        /// <summary>The files of Folder in the module's Latest, below Folder, sorted.</summary>
        private string[] Files(string Name, string Folder)
        {
            string latest = Latest(Name) + Folder;
            // Each path is made relative by cutting Latest and its separator, and sorted
            // ordinally. A folder absent from Latest gives an empty array, so a removed folder can
            // be asserted empty.
            return Directory.Exists(latest) ? Directory.GetFiles(latest, "*", SearchOption.AllDirectories).Select(f => f.Substring(latest.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
        }

        private string NewFolder(string Name)
        {
            // Each folder gets a.txt, b.tmp and sub/c.txt, and each file's text names the folder.
            // The .tmp file and the subfolder are what the exclusion steps leave out.
            string folder = Directory.CreateDirectory(Path.Combine(fixture.Root, Name)).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a of " + Name);
            File.WriteAllText(Path.Combine(folder, "b.tmp"), "b of " + Name);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "c of " + Name);
            return folder;
        }

        /// <summary>Save, once no backup runs (else the page first tells that the change waits for it).</summary>
        private static void Save(AddRemoveFolderPanel Panel)
        {
            Until(() => !SC.IsAnyModuleBusy(), 60);
            // The Save button is a composite control, and its icon PictureBox is the part whose
            // click the page handles.
            Click(Find<PictureBox>(Find<Control>(Panel, "btnSave"), "pbIcon"));
        }

        private static void DoubleClick(ListView List)
        {
            // OnDoubleClick is protected as well, and is what the history list reacts to in order
            // to open a backup's details.
            typeof(ListView).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(List, new object[] { EventArgs.Empty });
        }

        private static bool IsMessageBox(Form Form)
        {
            // The message box is recognised by its runtime type name alone.
            return Form.GetType().Name == "MessageBoxForm";
        }

        private static void Answer(Form Box, string Button)
        {
            // Mnemonic ampersands are stripped, so "&Yes" matches "Yes". First throws if no button
            // has that text.
            Click(Box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == Button));
        }

        [Fact]
        public void FoldersAndExclusionsSavedInTheAddRemovePageAreFollowedByTheNextBackup()
        {
            string first = NewFolder("First");
            string kept = NewFolder("Kept");
            // Elsewhere is never created and is not in any include list. It only serves as the
            // folder of a filter the page should drop.
            string elsewhere = Path.Combine(fixture.Root, "Elsewhere");
            using (Form form = new Form())
            {
                AddRemoveFolderPanel panel = new AddRemoveFolderPanel();
                form.Controls.Add(panel);
                form.Show();
                panel.SetupFileSystemBrowser();
                Tick(panel, first, true);
                Save(panel);
                BackupNow("Main Module");
                // Before any exclusion, the first backup takes all three files, including the
                // subfolder.
                Assert.Equal(new string[] { "a.txt", "b.tmp", "sub/c.txt" }, Files("Main Module", first));

                // Another folder, without its subfolder and without its *.tmp files; a filter for
                // a folder outside the plan is not kept.
                Tick(panel, kept, true);
                // Unticking the subfolder under a ticked folder is how the tree records a folder
                // exclusion.
                Tick(panel, Path.Combine(kept, "sub"), false);
                // The handler is armed before the label click below, which opens the review dialog
                // modally. Inside that dialog the handler adds a recursive *.tmp filter for kept
                // and one for elsewhere, then confirms.
                WhenShown(f => f is frmExclusionReview, delegate(Form review)
                {
                    foreach (string folder in new string[] { kept, elsewhere })
                    {
                        Find<TextBox>(review, "txtFileFilter").Text = "*.tmp";
                        Find<TextBox>(review, "txtFolder").Text = folder;
                        Find<CheckBox>(review, "chkRecursive").Checked = true;
                        Click(Find<Button>(review, "btnAdd"));
                    }
                    Click(Find<Button>(review, "btnOK"));
                });
                Click(Find<Label>(panel, "lblExclusions"));
                Save(panel);
                BackupNow("Main Module");
                // Only the filter for the folder outside the plan has to be gone. The one for kept
                // is checked through the backed-up files.
                Assert.DoesNotContain(SC.GetModuleList().Single(m => m.ModuleName == "Main Module").ExcludeList, e => e.Path.StartsWith(elsewhere));
                // The result is only a.txt: sub/c.txt is left out by the untick and b.tmp by the
                // *.tmp filter.
                Assert.Equal(new string[] { "a.txt" }, Files("Main Module", kept));

                // The first folder taken out.
                Tick(panel, first, false);
                Save(panel);
            }
            // The file in the removed folder is changed after the panel is closed, so a backup
            // that still included the folder would have something new to copy.
            File.WriteAllText(Path.Combine(first, "a.txt"), "changed");
            BackupNow("Main Module");
            // The saved include list holds kept alone, stored with a final '/'.
            Assert.Equal(new string[] { kept + "/" }, SC.GetModuleList().Single(m => m.ModuleName == "Main Module").IncludeList.Select(i => i.Path));
            // The removed folder's files are gone from Latest after the next backup, not merely
            // left unchanged.
            Assert.Empty(Files("Main Module", first));
            Assert.Equal(new string[] { "a.txt" }, Files("Main Module", kept));
        }

        [Fact]
        public void AFolderHoldingTheBackupFolderIsRefusedAndNothingIsSaved()
        {
            using (Form form = new Form())
            {
                AddRemoveFolderPanel panel = new AddRemoveFolderPanel();
                form.Controls.Add(panel);
                form.Show();
                panel.SetupFileSystemBrowser();
                // The include paths of every module are recorded, so the check after the refusal
                // covers the whole profile.
                List<string> before = SC.GetModuleList().SelectMany(m => m.IncludeList).Select(i => i.Path).ToList();
                // The fixture's root holds the backup folder (Root/Backup), which is what the save
                // has to refuse.
                Tick(panel, fixture.Root, true);
                string shown = null;
                // The box's title is captured and the box is closed without picking a button.
                WhenShown(IsMessageBox, delegate(Form box) { shown = box.Text; box.Close(); });
                Save(panel);
                Assert.Equal("The selected folder cannot be backed up.", shown);
                // The include paths are identical and in the same order, meaning the refused save
                // wrote nothing.
                Assert.Equal(before, SC.GetModuleList().SelectMany(m => m.IncludeList).Select(i => i.Path).ToList());
            }
        }

        /// <summary>
        /// A module of one folder as the Add / Remove page saves it (final '/'), started as the
        /// manager starts it and backed up once; then a file changed, one made, one that cannot be
        /// backed up (a name Windows refuses) and a new folder.
        /// </summary>
        private string AddModuleAndChanges(string Name)
        {
            string source = NewFolder(Name);
            XMLModule module = new XMLModule();
            module.ModuleName = Name;
            // The path is written by hand with the final '/' the page adds, rather than through
            // AddFinalSlashToPath.
            module.IncludeList.Add(new XMLInclude { Path = source + "/" });
            module.Frequency = Definitions.Frequencies.MANUAL;
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.AddModule(ref module, true, out message));
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartModule(new List<string> { Name }, out message));
            // Enabled is filled by the fixture's ModuleEnabled handler under a lock on the list,
            // and is read here under the same lock.
            Until(() => { lock (fixture.Enabled) return fixture.Enabled.Contains(Name); }, 30);
            // After this first backup, every change below is new to the module.
            BackupNow(Name);

            // The engine takes a file whose time is within 2 s of its backed-up copy as unchanged.
            Thread.Sleep(2500);
            // The '?' in the name makes this file skipped at backup. It is kept in the folder so
            // the skipped-files list has an entry.
            File.WriteAllText(Path.Combine(source, "what?.txt"), "skipped");
            File.WriteAllText(Path.Combine(source, "notes.txt"), "new");
            File.WriteAllText(Path.Combine(source, "a.txt"), "changed");
            // The new folder, moved in whole, holds a file that cannot be backed up before a subfolder.
            string made = Directory.CreateDirectory(Path.Combine(fixture.Root, Name + "-newdir")).FullName;
            File.WriteAllText(Path.Combine(made, "odd?.txt"), "skipped");
            Directory.CreateDirectory(Path.Combine(made, "in"));
            File.WriteAllText(Path.Combine(made, "in", "c.txt"), "kept");
            // Moving the finished folder makes it appear in the source all at once, with its
            // contents already in place.
            Directory.Move(made, Path.Combine(source, "newdir"));
            return source;
        }

        /// <summary>The changed files of the module's last backup, opened from the dashboard's history.</summary>
        private static frmChangedFilesForBackup OpenLastBackup(Form Form, string Name)
        {
            // A bare history control is added to the given form and filled by LoadDetails, without
            // the rest of the dashboard.
            Fenriro.Manager.ControlPanel.Dashboard.DashboardHistoryControl history = new Fenriro.Manager.ControlPanel.Dashboard.DashboardHistoryControl();
            Form.Controls.Add(history);
            history.LoadDetails(false);
            ListView list = Find<ListView>(history, "lstHistory");
            // The row is matched on its second column, the module name, and the first such row is
            // selected.
            list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == Name).Selected = true;
            DoubleClick(list);
            // Single fails if the double click opened no details form, or if an earlier one is
            // still open.
            return Application.OpenForms.OfType<frmChangedFilesForBackup>().Single();
        }

        private static void Select(ListView List, string Ending)
        {
            foreach (ListViewItem item in List.Items)
            {
                // Every other row is deselected, so exactly the rows whose full path ends with
                // Ending are selected. Folder rows end in '\'.
                item.Selected = item.Tag.ToString().EndsWith(Ending);
            }
        }

        [Fact]
        public void ChangesAreListedAndAFileExcludedFromTheChangedFilesOfABackupIsLeftOutOfTheNext()
        {
            string source = AddModuleAndChanges("Changes");
            using (Form form = new Form())
            {
                Fenriro.Manager.ControlPanel.ChangesControl.ChangesControl changes = new Fenriro.Manager.ControlPanel.ChangesControl.ChangesControl();
                form.Controls.Add(changes);
                form.Show();
                ListView list = Find<ListView>(changes, "lstChanges");
                // The list is reloaded on each poll until the three pending changes appear: a.txt,
                // notes.txt and the new folder as one row. The skipped what?.txt is not among
                // them.
                Until(delegate { changes.Reload(); return list.Items.Count == 3; }, 30);
                // Tags hold full paths, and cutting the source and its separator leaves names
                // relative to it. The moved-in folder is shown with a final '\'.
                Assert.Equal(new string[] { "a.txt", "newdir\\", "notes.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Tag.ToString().Substring(source.Length + 1)).OrderBy(t => t));
            }
            // The dashboard, open while the backup runs, lists it when it finishes.
            using (frmControlPanel panel = new frmControlPanel())
            {
                panel.Show();
                BackupNow("Changes");
                ListView history = Find<ListView>(panel, "lstHistory");
                // The history's top row carries its XMLResults in the Tag. The wait ends when that
                // row shows the backup just taken.
                Until(() => ((XMLResults)history.Items[0].Tag).SnapshotTime == Snapshots("Changes").Last().SnapshotTime, 10);
                // The panel's own controls are disposed before the using block disposes the form.
                panel.DisposeControls();
            }
            string latest = Latest("Changes") + source;
            Assert.True(Directory.Exists(latest + "/newdir"));
            // The nested file was copied even though odd?.txt, which cannot be backed up, sits in
            // the same new folder.
            Assert.Equal("kept", File.ReadAllText(latest + "/newdir/in/c.txt"));

            using (Form form = new Form())
            {
                form.Show();
                using (frmChangedFilesForBackup changed = OpenLastBackup(form, "Changes"))
                {
                    ListView rows = Find<ListView>(changed, "lstChanges");
                    // a.txt, notes.txt, newdir and the file in its subfolder.
                    Assert.Equal(4, rows.Items.Count);
                    // The third column holds the row's status, and every listed change reports
                    // success.
                    Assert.All(rows.Items.Cast<ListViewItem>(), i => Assert.Equal("Backup Successful", i.SubItems[2].Text));
                    // The skipped files of that backup, as a failed row's double click opens them.
                    using (frmSkippedFilesForBackup skipped = new frmSkippedFilesForBackup(Snapshots("Changes").Last()))
                    {
                        // The skipped entry is the full source path with a '/' separator.
                        Assert.Contains(Find<ListView>(skipped, "lstFiles").Items.Cast<ListViewItem>(), i => i.Text == source + "/what?.txt");
                    }

                    Select(rows, "notes.txt");
                    WhenShown(IsMessageBox, box => Answer(box, "Yes"));
                    // The exclusion needs the Yes in the confirmation box that this click opens.
                    rows.ContextMenuStrip.Items["btnExcludeFile"].PerformClick();
                }
            }
            // Both files change again, so the next backup has a reason to take notes.txt if it
            // were still included.
            File.WriteAllText(Path.Combine(source, "notes.txt"), "newer");
            File.WriteAllText(Path.Combine(source, "a.txt"), "changed again");
            BackupNow("Changes");

            // Excluding one row from the changed files saves a non-recursive filter on the bare
            // file name.
            Assert.Contains(SC.GetModuleList().Single(m => m.ModuleName == "Changes").ExcludeList, e => e.FileFilter == "notes.txt" && !e.Recursive);
            Assert.Equal("changed again", File.ReadAllText(latest + "/a.txt"));
            // Passes when notes.txt is absent from Latest or still holds an older text. It fails
            // only if the "newer" text was backed up.
            Assert.False(File.Exists(latest + "/notes.txt") && File.ReadAllText(latest + "/notes.txt") == "newer");
        }

        [Fact]
        public void AFolderOfTheChangedFilesCannotBeExcludedAndAFileIsOnlyExcludedOnYes()
        {
            AddModuleAndChanges("Mistake");
            // AddModuleAndChanges backed up before making its changes. This second backup is the
            // one whose changed files are opened.
            BackupNow("Mistake");
            using (Form form = new Form())
            {
                form.Show();
                using (frmChangedFilesForBackup changed = OpenLastBackup(form, "Mistake"))
                {
                    ListView rows = Find<ListView>(changed, "lstChanges");
                    Select(rows, "newdir\\");
                    rows.ContextMenuStrip.Show(rows, System.Drawing.Point.Empty);
                    // With the folder row selected the menu stays closed, so a folder's exclusion
                    // cannot be reached from here.
                    Assert.False(rows.ContextMenuStrip.Visible);

                    Select(rows, "notes.txt");
                    rows.ContextMenuStrip.Show(rows, System.Drawing.Point.Empty);
                    // With a file row selected the same menu does open.
                    Assert.True(rows.ContextMenuStrip.Visible);
                    WhenShown(IsMessageBox, box => Answer(box, "No"));
                    rows.ContextMenuStrip.Items["btnExcludeFile"].PerformClick();
                }
            }
            // Answering No leaves the module with no exclusions at all.
            Assert.Empty(SC.GetModuleList().Single(m => m.ModuleName == "Mistake").ExcludeList);
        }
    }
}
