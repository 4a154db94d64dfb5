/*
 * Builds a one-folder plan whose backup device is the machine's root mount. The constructor writes
 * the plan and one successful result to the master and results files, then starts the system
 * controller, so the test sees a running engine. The test opens the control panel, walks every
 * menu page and checks that each shows the module or the drive. It then switches to the browser,
 * disposes, and opens a second panel to show browsing works again. Dispose stops the controller,
 * overwrites the master file with an empty plan, and removes the results and the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fenriro.Common;
using LannotoBrowserControl = Fenriro.Interface.LannotoBrowserControl;
using Fenriro.Manager.ControlPanel;
using Xunit;
using MenuItem = Fenriro.Manager.ControlPanel.MenuControls.MenuItem;

namespace Fenriro.Tests
{
    /// <summary>
    /// The control panel of the tray's Manage and Browse, on a plan of one folder backed up once
    /// to this machine's root mount, with the engine started by the system controller.
    /// </summary>
    [Collection("Master path")]
    public class ControlPanelTests : IDisposable
    {
        /// <summary>
        /// Temporary root that holds the source folder and, under "drive", the backup destination.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "fenriro-panel-" + Guid.NewGuid().ToString("N"));
        private readonly XMLMaster master;

        public ControlPanelTests()
        {
            List<LogicalDrive> drives = new List<LogicalDrive>();
            Hardware.GetLogicalDrives(ref drives);
            // Single throws unless exactly one drive reports the device ID "/", so the test needs
            // the root mount to be listed by Hardware.
            LogicalDrive drive = drives.Single(d => d.DeviceID == "/");
            // DestinationFolder drops the leading slash of the temporary path so that it reads as
            // relative to the mount; the device page's title is later compared with this
            // DeviceName.
            master = new XMLMaster { DeviceID = drive.VolumeSerialNumber, DeviceName = "/ " + drive.VolumeName + " (" + drive.DriveType + ")", DestinationFolder = root.TrimStart('/') + "/drive", ProcessName = "test", ProcessID = "1" };
            XMLModule module = new XMLModule { ModuleName = "Docs" };
            module.IncludeList.Add(new XMLInclude { Path = root + "/src" });
            master.ModuleList.Add(module);
            // Written before the controller starts, because the controller reads the master file
            // when it starts.
            Assert.False(XMLMasterFile.SetDocument(ref master, out Exception ex));
            Directory.CreateDirectory(root + "/src");
            // A successful snapshot at nine this morning, so the dashboard history has a row for
            // Docs.
            XMLResults results = new XMLResults { SnapshotTime = DateTime.Today.AddHours(9), SnapshotResult = Definitions.OperationResults.SUCCESS };
            Assert.False(XMLResultsCollectionFile.AddResult(ref results, "Docs", out ex));

            // Started only once the master and results files exist; RefreshLogicalDrives then
            // gives it the drive list read above.
            Assert.Equal(Definitions.ReturnResult.SUCCESS, SystemController.SystemController.Instance.SystemControllerInitialise(true, "test", out SystemController.MessageEventArgs message));
            SystemController.SystemController.Instance.RefreshLogicalDrives(ref drives);
        }

        public void Dispose()
        {
            SystemController.SystemController.Instance.SystemControllerDiscard(false);
            // An empty plan, not none: a later start of the controller in this process keeps the plan it
            // holds when it finds no master file.
            XMLMaster empty = new XMLMaster();
            XMLMasterFile.SetDocument(ref empty, out Exception ex);
            XMLResultsCollectionFile.DeleteAllResultsFiles("Docs");
            Directory.Delete(root, true);
        }

        private static T Find<T>(Control Parent, string Name) where T : Control
        {
            return (T)Parent.Controls.Find(Name, true)[0];
        }

        [Fact]
        public void ManagePagesShowTheFolderAndDriveAndBrowseHostsTheBrowser()
        {
            using (frmControlPanel form = new frmControlPanel())
            {
                form.Show();
                // Fetched once and read again after a page change, since switching pages rewrites
                // its text.
                Label title = (Label)form.Controls["pnlTop"].Controls["lblTitle"];

                // The dashboard opens first, with the folder's backup in its history.
                Assert.Equal(Mode.Manager, form.Mode);
                // In a history row, SubItems[1] holds the module name.
                Assert.Equal("Docs", Find<ListView>(form, "lstHistory").Items[0].SubItems[1].Text);

                Find<MenuItem>(form, "mnuFolders").FireButtonClicked();
                Assert.Equal("Docs", Find<ListView>(form, "lstFolders").Items[0].Text);

                Find<MenuItem>(form, "mnuSettings").FireButtonClicked();
                // Each module gets its own settings control inside pnlModuleSettings, whose
                // lblTitle carries the module name.
                Assert.Equal("Docs", Find<Panel>(form, "pnlModuleSettings").Controls[0].Controls.Find("lblTitle", true)[0].Text);

                Find<MenuItem>(form, "mnuDevice").FireButtonClicked();
                Assert.Equal("Backup Drive: " + master.DeviceName, title.Text);
                // The plan's device is the mounted root drive, so the page reports it connected.
                Assert.Equal("connected", Find<Label>(form, "lblDeviceStatus").Text);

                // These two pages are only opened, to show that switching to them throws nothing.
                Find<MenuItem>(form, "mnuChanges").FireButtonClicked();
                Find<MenuItem>(form, "mnuAddRemove").FireButtonClicked();

                // ToggleBrowser changes Mode, shows a hosted browser control and hides the menu
                // panel.
                form.ToggleBrowser();
                Assert.Equal(Mode.Browser, form.Mode);
                Assert.True(form.Controls.OfType<LannotoBrowserControl>().Single().Visible);
                Assert.False(form.Controls["pnlMenu"].Visible);
                // The controls are released before the using block ends the form.
                form.DisposeControls();
            }

            // Browse again once the first window has closed.
            using (frmControlPanel form = new frmControlPanel())
            {
                form.Show();
                form.ToggleBrowser();
                Assert.False(form.IsDisposed);
                form.DisposeControls();
            }
        }
    }
}
