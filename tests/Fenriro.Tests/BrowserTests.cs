using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Interface;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// A backup drive (this machine's root mount, in a temporary destination folder) holding one
    /// module with two snapshots made by the engine's routines: the first backup, then a new file
    /// copied into Latest with its metadata, each recorded in the module's results file. The
    /// system controller is started on it as the manager does.
    /// </summary>
    [Collection("Master path")]
    public class BrowserTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "fenriro-browser-" + Guid.NewGuid().ToString("N"));
        private readonly DateTime t1 = DateTime.Today.AddHours(9);
        private readonly DateTime t2 = DateTime.Today.AddHours(10);

        public BrowserTests(MasterPathFixture fixture)
        {
            List<LogicalDrive> drives = new List<LogicalDrive>();
            Hardware.GetLogicalDrives(ref drives);
            LogicalDrive drive = drives.Single(d => d.DeviceID == "/");
            XMLMaster master = new XMLMaster { DeviceID = drive.VolumeSerialNumber, DeviceName = "/ " + drive.VolumeName + " (" + drive.DriveType + ")", DestinationFolder = root.TrimStart('/') + "/drive", ProcessName = "test", ProcessID = "1" };
            XMLModule module = new XMLModule { ModuleName = "Docs" };
            XMLInclude include = new XMLInclude { Path = root + "/src" };
            include.LatestDestPath = XMLFileUtilities.GetLatestDestPath(ref master, module.ModuleName, include, ref drive, false);
            module.IncludeList.Add(include);
            master.ModuleList.Add(module);
            Assert.False(XMLMasterFile.SetDocument(ref master, out Exception ex));

            Directory.CreateDirectory(include.Path);
            File.WriteAllText(include.Path + "/a.txt", "first");
            XMLErrors errors = new XMLErrors();
            XMLFileCounts counts = new XMLFileCounts();
            WhLogFile log = null;
            object logLock = new object();
            bool abort = false, stopped = false;
            string writing = "";
            long progress = 0;
            WhCopyUtilities.FirstBackup(module, ref errors, new List<string>(), ref counts, new List<string>(), new List<string> { "" }, ref abort, ref writing, ref progress, ref log, ref logLock, false, 0, t1, ref stopped);
            AddResult(t1);

            // As the engine backs up a file created since: copied into Latest, its backup started.
            File.WriteAllText(include.Path + "/b.txt", "second");
            string latest = WhCopyUtilities.AddFinalSlashToPath(include.LatestDestPath) + include.Path + @"\b.txt";
            Assert.Equal(Definitions.ReturnResult.SUCCESS, WhCopyUtilities.ProcessListCopyFile(include.Path + "/b.txt", latest, ref errors, "", false, false));
            SortedDictionary<string, Definitions.MetaDataEntry> changes = new SortedDictionary<string, Definitions.MetaDataEntry>(StringComparer.OrdinalIgnoreCase) { { latest, Definitions.MetaDataEntry.DirectoryCreation } };
            Assert.Equal(Definitions.ReturnResult.SUCCESS, HistoryFolderManager.UpdateMetaData(changes, module, t2, new List<string>(), errors, null, logLock, 0, false));
            AddResult(t2);

            Assert.Equal(Definitions.ReturnResult.SUCCESS, SystemController.SystemController.Instance.SystemControllerInitialise(true, "test", out SystemController.MessageEventArgs message));
            SystemController.SystemController.Instance.RefreshLogicalDrives(ref drives);
        }

        private void AddResult(DateTime time)
        {
            XMLResults results = new XMLResults { SnapshotTime = time, SnapshotResult = Definitions.OperationResults.SUCCESS };
            Assert.False(XMLResultsCollectionFile.AddResult(ref results, "Docs", out Exception ex));
        }

        public void Dispose()
        {
            SystemController.SystemController.Instance.SystemControllerDiscard(false);
            // An empty plan, not none: a later start of the controller in this process keeps the plan it
            // holds when it finds no master file.
            XMLMaster empty = new XMLMaster();
            XMLMasterFile.SetDocument(ref empty, out Exception ex);
            XMLResultsCollectionFile.DeleteAllResultsFiles("Docs");
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private static string[] Listed()
        {
            return UISystemController.FolderBrowserControl.ListView.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void BrowserShowsBothSnapshotsAndTheFilesOfTheSelectedOne()
        {
            using (frmLannotoBrowser form = new frmLannotoBrowser())
            {
                form.Show();
                // The module menu loads on the control's start timer, a second after it opens.
                DateTime until = DateTime.Now.AddSeconds(1.5);
                while (DateTime.Now < until) Application.DoEvents();
                XMLModule module = SystemController.SystemController.Instance.GetModuleList().Single();

                // As picking the folder in the module menu does: the newest snapshot is selected.
                ((LannotoBrowserControl)form.Controls[0]).ToggleTopLevelFolder(module, module.IncludeList[0], true, false);

                List<SliderItemStub> items = UISystemController.SliderControl.SliderItems.Where(s => s.Snapshot != null).ToList();
                Assert.Equal(new[] { t2, t1 }, items.Select(s => s.Snapshot.SnapshotTime));
                Assert.Equal(t2, UISystemController.ActiveSnapshot.SnapshotTime);
                Assert.Equal(new[] { "a.txt", "b.txt" }, Listed());

                // The older snapshot, picked on the timeline, held only the first file.
                items[1].InstantiatedSliderItem.FireItemSelectedEvent();
                Assert.Equal(ActiveModeType.History, UISystemController.ActiveMode);
                Assert.Equal(new[] { "a.txt" }, Listed());
                // As the host does before it disposes the browser: its timers stop.
                ((LannotoBrowserControl)form.Controls[0]).DisposeControls();
            }
        }
    }
}
