using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Interface;
using Fenriro.UICommon;
using Fenriro.Manager.ControlPanel;
using Fenriro.SystemController;
using Xunit;
using static Fenriro.Tests.JobFixture;

namespace Fenriro.Tests
{
    /// <summary>
    /// Browse and restore (jobs 10 and 11) on a backup the real engine made, with the browser
    /// opened as the manager opens it.
    /// </summary>
    [Collection("Master path")]
    public class BrowseJobTests : IClassFixture<JobFixture>
    {
        private readonly JobFixture fixture;

        public BrowseJobTests(JobFixture fixture)
        {
            this.fixture = fixture;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, fixture.Result);
        }

        /// <summary>Waits, polling the engine as the manager does and keeping the windows alive.</summary>
        private static void Until(Func<bool> done, int seconds, string what = null)
        {
            for (int i = 0; i < seconds * 20 && !done(); i++)
            {
                Thread.Sleep(50);
                Application.DoEvents();
                if (i % 5 == 0) SC.PollStatus();
            }
            Assert.True(done(), what);
        }

        private static void Pump(double seconds)
        {
            for (DateTime until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(20)) Application.DoEvents();
        }

        /// <summary>
        /// One module of the given folders, each with a text file, a picture, a Word file, a web
        /// page and a subfolder, added as the setup wizard adds them (a final '\' on each) and
        /// backed up once with Backup Now.
        /// </summary>
        private XMLModule Backup(string name, params string[] folders)
        {
            Until(() => !SC.IsAnyModuleBusy(), 60);
            XMLModule module = new XMLModule();
            module.ModuleName = name;
            module.Frequency = Definitions.Frequencies.MANUAL;
            foreach (string folder in folders)
            {
                string source = Directory.CreateDirectory(Path.Combine(fixture.Root, folder)).FullName;
                File.WriteAllText(Path.Combine(source, "notes.txt"), "notes of " + folder);
                using (Bitmap picture = new Bitmap(300, 200)) picture.Save(Path.Combine(source, "pic.png"), ImageFormat.Png);
                using (ZipArchive package = ZipFile.Open(Path.Combine(source, "letter.docx"), ZipArchiveMode.Create))
                using (StreamWriter part = new StreamWriter(package.CreateEntry("docProps/app.xml").Open()))
                    part.Write("<Properties><Pages>2</Pages></Properties>");
                File.WriteAllText(Path.Combine(source, "page.htm"), "<html><body><h1>" + folder + "</h1></body></html>");
                Directory.CreateDirectory(Path.Combine(source, "sub"));
                File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "sub of " + folder);
                module.IncludeList.Add(new XMLInclude { Path = WhCopyUtilities.AddFinalSlashToPath(source) });
            }
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.AddModule(ref module, true, out message));
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartModule(new List<string> { name }, out message));
            Until(() => { lock (fixture.Enabled) return fixture.Enabled.Contains(name); }, 30);
            Until(() => !SC.IsAnyModuleBusy(), 30);
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartSnapshot(name, true, out message));
            Until(() => Snapshots(name).Count == 1 && !SC.IsAnyModuleBusy(), 60);
            return SC.GetModuleList().Single(m => m.ModuleName == name);
        }

        private static string[] Listed()
        {
            return UISystemController.FolderBrowserControl.ListView.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        /// <summary>The browser as the tray's Browse opens it: the control panel in browser mode.</summary>
        private static frmControlPanel OpenBrowser(out LannotoBrowserControl browser)
        {
            frmControlPanel form = new frmControlPanel(true);
            form.Show();
            // The folder menu loads on the browser's start timer, a second after it opens.
            Pump(1.5);
            browser = form.Controls.OfType<LannotoBrowserControl>().Single();
            return form;
        }

        /// <summary>A part of the browser that it draws itself, so no control shows it.</summary>
        private static T Part<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The folders of the browser's folder menu.</summary>
        private static List<TopLevelFolderItem> Folders(LannotoBrowserControl browser)
        {
            return Part<List<TopLevelFolderItem>>(Part<TopLevelFolderMenu>(browser, "topLevelMenuControl"), "topLevelFolders");
        }

        /// <summary>Picks the folder of the menu, as a click on it does, going Home to the menu first.</summary>
        private static void Pick(LannotoBrowserControl browser, XMLInclude folder)
        {
            if (UISystemController.ActiveUIMode == Fenriro.Interface.Mode.FilePreview)
            {
                // As the Home button of the preview does.
                Part<FilePreview>(browser, "filePreviewControl").ExitToHome = true;
                Part<FilePreview>(browser, "filePreviewControl").FadeOut();
            }
            if (UISystemController.ActiveUIMode == Fenriro.Interface.Mode.FolderBrowser)
            {
                ((ToolStrip)UISystemController.FolderBrowserControl.Controls["tsButtons"]).Items["btnHome"].PerformClick();
            }
            Until(() => UISystemController.ActiveUIMode == Fenriro.Interface.Mode.ModuleMenu, 5);
            TopLevelFolderItem item = Folders(browser).Single(f => f.FolderPath == folder.Path);
            browser.ToggleTopLevelFolder(item.Module, item.Include, true, false);
            Until(() => UISystemController.ActiveUIMode == Fenriro.Interface.Mode.FolderBrowser, 5);
        }

        /// <summary>Picks an item of a list and clicks an entry of the list's menu.</summary>
        private static void Click(ListView list, Func<ListViewItem, bool> item, string menu)
        {
            list.SelectedItems.Clear();
            list.Items.Cast<ListViewItem>().Single(item).Selected = true;
            list.ContextMenuStrip.Items[menu].PerformClick();
        }

        /// <summary>Clicks the button of the browser's task box whose label starts with Label.</summary>
        private static void ClickTaskBox(string label)
        {
            Fenriro.Interface.Controls.Button button;
            for (int y = 0; y < 1000; y += 4)
            {
                if (UISystemController.MainTaskBox.HitTest(new Point(80, y), out button, false) && button != null && button.Label.StartsWith(label))
                {
                    UISystemController.MainTaskBox.HitTest(new Point(80, y), out button, true);
                    return;
                }
            }
            Assert.True(false, label);
        }

        /// <summary>The point of the timeline, drawn by the browser itself, where an item that Found takes is.</summary>
        private static Point OnTimeline(Func<SliderItem, bool> Found)
        {
            SliderItem first = UISystemController.SliderControl.SliderItems[0].InstantiatedSliderItem, hit;
            for (Point at = new Point(first.Left + first.Width / 2, 0); at.Y < 1000; at.Y += 4)
            {
                if (UISystemController.SliderControl.HitTest(at, out hit, false, false, at) && hit != null && Found(hit))
                    return at;
            }
            throw new Xunit.Sdk.XunitException("Not on the timeline");
        }

        private static void Click(string item, string menu)
        {
            Click(UISystemController.FolderBrowserControl.ListView, i => i.Text == item, menu);
        }

        /// <summary>
        /// Answers the restore dialog when it opens: overwrite, into Folder, or to the original
        /// place when Folder is null. The delete dialog is answered OK. A message that opens instead is closed and its title kept
        /// in Closed.
        /// </summary>
        private readonly List<string> Closed = new List<string>();

        private void Answer(string Folder)
        {
            // A restore waits for the one before it: the browser refuses one while any is busy.
            Until(() => !SC.IsAnyModuleBusy(), 30);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (box == null) return;
                timer.Dispose();
                if (box is frmWhDeleteDialogBox)
                {
                    ((Button)box.Controls.Find("btnOK", true)[0]).PerformClick();
                    return;
                }
                if (!(box is frmWhRestoreDialogBox))
                {
                    Closed.Add(box.Text);
                    box.Close();
                    return;
                }
                if (Folder != null)
                {
                    ((RadioButton)box.Controls.Find("rdoOther", true)[0]).Checked = true;
                    box.Controls.Find("txtDestination", true)[0].Text = Folder;
                }
                ((CheckBox)box.Controls.Find("chkOverwrite", true)[0]).Checked = true;
                ((Button)box.Controls.Find("btnOK", true)[0]).PerformClick();
            };
            timer.Start();
        }

        /// <summary>Where the engine keeps the newest copy of a source file of the module.</summary>
        private string LatestCopy(string name, string file)
        {
            return Path.Combine(fixture.Backup, ProductBrandManager.ROOT_DEST, SC.GetProcessName() + "_" + SC.GetProcessID(), name, "Latest") + file;
        }

        [Fact]
        public void BrowseShowsTheFoldersTimelineFilesAndPreviews()
        {
            XMLModule module = Backup("Browse", "Docs");
            string source = Path.Combine(fixture.Root, "Docs");
            File.WriteAllText(Path.Combine(source, "new.txt"), "new");
            MessageEventArgs message;
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SC.StartSnapshot("Browse", true, out message));
            Until(() => Snapshots("Browse").Count == 2 && !SC.IsAnyModuleBusy(), 60);
            LannotoBrowserControl browser;
            using (frmControlPanel form = OpenBrowser(out browser))
            {
                Assert.Equal(new[] { "Browse" + module.IncludeList[0].Path }, Folders(browser).Where(f => f.ModuleName == "Browse").Select(f => f.FolderName + f.FolderPath));
                Pick(browser, module.IncludeList[0]);
                Assert.Equal(new[] { "sub", "letter.docx", "new.txt", "notes.txt", "page.htm", "pic.png" }, Listed());

                // The timeline: the backup before the new file, picked, holds the folder as it was.
                List<SliderItemStub> items = UISystemController.SliderControl.SliderItems.Where(s => s.Snapshot != null).ToList();
                Assert.Equal(Snapshots("Browse").Select(r => r.SnapshotTime).OrderByDescending(t => t), items.Select(s => s.Snapshot.SnapshotTime));
                items[1].InstantiatedSliderItem.FireItemSelectedEvent();
                Assert.Equal(ActiveModeType.History, UISystemController.ActiveMode);
                Assert.Equal(new[] { "sub", "letter.docx", "notes.txt", "page.htm", "pic.png" }, Listed());
                items[0].InstantiatedSliderItem.FireItemSelectedEvent();

                // A right-click on the older backup, in its day's group of the timeline, opens
                // the timeline's menu: delete it (and any before it), then undo.
                SliderItem hit;
                Pump(0.5);
                Point at = OnTimeline(i => i.Snapshot == null && i.Mode != ActiveModeType.Current);
                UISystemController.SliderControl.HitTest(at, out hit, true, false, at);
                Pump(0.5);
                at = OnTimeline(i => i.Snapshot != null && i.Snapshot.SnapshotTime == items[1].Snapshot.SnapshotTime);
                UISystemController.SliderControl.HitTest(at, out hit, false, true, at);
                Assert.True(UISystemController.SliderItemContextMenu.Visible);
                Answer(null);
                UISystemController.SliderItemContextMenu.Items["deleteSnapshotMenuItem"].PerformClick();
                Assert.Equal(new[] { true, false }, Snapshots("Browse").Select(r => r.Deleted));
                UISystemController.SliderControl.HitTest(at, out hit, false, true, at);
                UISystemController.SliderItemContextMenu.Items["undoPendingDeleteToolStripMenuItem"].PerformClick();
                Assert.All(Snapshots("Browse"), r => Assert.False(r.Deleted));

                Click("sub", "mnuPreview");
                Assert.Equal(new[] { "b.txt" }, Listed());
                Assert.Equal(module.IncludeList[0].Path + "sub\\", UISystemController.ActiveSourcePath);
                ((ToolStrip)UISystemController.FolderBrowserControl.Controls["tsButtons"]).Items["btnBack"].PerformClick();

                // Previews: the first file opened from the list, the others with Next File.
                FilePreview preview = Part<FilePreview>(browser, "filePreviewControl");
                Click("letter.docx", "mnuPreview");
                foreach (string file in new[] { "letter.docx", "new.txt", "notes.txt", "page.htm", "pic.png" })
                {
                    if (file != "letter.docx")
                    {
                        Fenriro.Interface.Controls.Button next = Part<Fenriro.Interface.Controls.Button>(preview, "btnNext");
                        preview.HitTest(new Point(next.Left + next.Width / 2, next.Top + next.Height / 2), true);
                    }
                    Until(() => preview.PreviewLoaded && preview.FilePath == LatestCopy("Browse", Path.Combine(source, file)), 15, file);
                    // A web page needs a web engine, which Mono lacks here: the preview's own
                    // "no preview" picture comes back after its wait.
                    Assert.True(file == "page.htm" || preview.BitmapImage.Width > 100, file);
                    Assert.Equal(file == "letter.docx" ? 2 : 1, preview.NumberOfPages);
                    // It fades in before the next one.
                    Pump(0.5);
                }
                form.DisposeControls();
            }
        }

        [Fact]
        public void RestoreFromTheBrowserAndTheFoldersReviewGivesBackTheSnapshotsBytes()
        {
            XMLModule module = Backup("Restore", "Kept");
            string source = Path.Combine(fixture.Root, "Kept");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "changed");
            File.Delete(Path.Combine(source, "notes.txt"));
            string elsewhere = Path.Combine(fixture.Root, "Elsewhere");
            LannotoBrowserControl browser;
            using (frmControlPanel form = OpenBrowser(out browser))
            {
                // The browser: a file seen in preview to its place with the Restore button, a
                // folder of the list into another folder with its menu's Restore.
                Pick(browser, module.IncludeList[0]);
                Click("sub", "mnuPreview");
                Click("b.txt", "mnuPreview");
                Pump(1);
                Answer(null);
                ClickTaskBox("Restore");
                Until(() => File.ReadAllText(Path.Combine(source, "sub", "b.txt")) == "sub of Kept", 30);
                Pick(browser, module.IncludeList[0]);
                Answer(elsewhere);
                Click("sub", "mnuRestore");
                Until(() => File.Exists(Path.Combine(elsewhere, "sub", "b.txt")), 30);
                Assert.Equal(File.ReadAllBytes(LatestCopy("Restore", Path.Combine(source, "sub", "b.txt"))), File.ReadAllBytes(Path.Combine(source, "sub", "b.txt")));
                Assert.Equal(File.ReadAllBytes(LatestCopy("Restore", Path.Combine(source, "sub", "b.txt"))), File.ReadAllBytes(Path.Combine(elsewhere, "sub", "b.txt")));

                // The manager's folders review: the whole folder to its place and elsewhere.
                form.ToggleBrowser();
                ((Fenriro.Manager.ControlPanel.MenuControls.MenuItem)form.Controls.Find("mnuFolders", true)[0]).FireButtonClicked();
                ListView folders = (ListView)form.Controls.Find("lstFolders", true)[0];
                Answer(null);
                Click(folders, i => (string)i.Tag == module.IncludeList[0].Path, "restoreFolderToolStripMenuItem");
                Until(() => File.Exists(Path.Combine(source, "notes.txt")), 30);
                Answer(elsewhere);
                Click(folders, i => (string)i.Tag == module.IncludeList[0].Path, "restoreFolderToolStripMenuItem");
                Until(() => File.Exists(Path.Combine(elsewhere, "Kept", "notes.txt")), 30);
                Assert.Equal(File.ReadAllBytes(LatestCopy("Restore", Path.Combine(source, "notes.txt"))), File.ReadAllBytes(Path.Combine(source, "notes.txt")));
                Assert.Equal(File.ReadAllBytes(LatestCopy("Restore", Path.Combine(source, "pic.png"))), File.ReadAllBytes(Path.Combine(elsewhere, "Kept", "pic.png")));
                Assert.Empty(Closed);
                form.DisposeControls();
            }
        }

        [Fact]
        public void TwoFoldersOfOneModuleKeepTheirOwnFiles()
        {
            XMLModule module = Backup("Pair", "One", "Two");
            LannotoBrowserControl browser;
            using (frmControlPanel form = OpenBrowser(out browser))
            {
                FilePreview preview = Part<FilePreview>(browser, "filePreviewControl");
                foreach (string folder in new[] { "One", "Two" })
                {
                    Pick(browser, module.IncludeList.Single(i => i.Path.Contains(folder)));
                    Click("notes.txt", "mnuPreview");
                    Until(() => preview.PreviewLoaded && preview.FilePath == LatestCopy("Pair", Path.Combine(fixture.Root, folder, "notes.txt")), 15);
                    Assert.Equal("notes of " + folder, File.ReadAllText(preview.FilePath));
                    Pump(0.5);
                }
                form.DisposeControls();
            }
        }

        [Fact]
        public void RestoreInTheOnMyPCViewIsTurnedAwayAndNothingIsRestored()
        {
            XMLModule module = Backup("Now", "Live");
            string notes = Path.Combine(fixture.Root, "Live", "notes.txt");
            File.WriteAllText(notes, "changed");
            LannotoBrowserControl browser;
            using (frmControlPanel form = OpenBrowser(out browser))
            {
                Pick(browser, module.IncludeList[0]);
                UISystemController.SliderControl.SliderItems.Single(s => s.Snapshot == null && s.Mode == ActiveModeType.Current).InstantiatedSliderItem.FireItemSelectedEvent();
                Answer(null);
                Click("notes.txt", "mnuRestore");

                Assert.Equal(new[] { "You are currently viewing the 'Right Now' version of this Folder / File." }, Closed);
                Until(() => !SC.IsAnyModuleBusy(), 10);
                Assert.Equal("changed", File.ReadAllText(notes));
                form.DisposeControls();
            }
        }
    }
}
