/*
 * Drives the setup wizard's screens with simulated clicks and checks what the system controller
 * saved, or what the wizard lists. The wizard and the controller share master-path state, so the
 * class joins the "Master path" collection and runs apart from ManagerTests. One test chooses a
 * temp folder by hand, picks the drive that holds it, and expects the module path, the chosen
 * drive and the end of first run to be saved. The other points USERPROFILE at a temp profile and
 * counts the folders offered.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.SetupWizard;
using Fenriro.SystemController;
using Xunit;

namespace Fenriro.Tests
{
    /// <summary>
    /// Runs the setup wizard's screens as a user does on first run, with the engine started by
    /// the system controller: a folder of this machine chosen by hand, and the drive that holds
    /// it.
    /// </summary>
    [Collection("Master path")]
    public class SetupWizardTests : IClassFixture<SystemControllerFixture>
    {
        private static T Find<T>(Control Parent, string Name) where T : Control
        {
            // Searches nested controls and takes the first match. A missing name throws on the
            // index, and a wrong type throws on the cast.
            return (T)Parent.Controls.Find(Name, true)[0];
        }

        [Fact]
        public void OKSavesTheChosenFolderAndDriveToTheSystemController()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fenriro-wizard-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The folder gets one file, so it is not empty when the wizard adds it.
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            SystemController.SystemController controller = SystemController.SystemController.Instance;
            try
            {
                // The test depends on starting from a controller that has not finished first run.
                Assert.True(controller.IsFirstRun());
                string chosen = null;
                using (frmSetupWizard wizard = new frmSetupWizard())
                {
                    wizard.Show();
                    Find<RadioButton>(wizard, "rbManual").Checked = true;
                    Find<Button>(wizard, "btnNext").PerformClick();
                    Find<TextBox>(wizard, "txtFolder").Text = folder;
                    Find<Button>(wizard, "btnAdd").PerformClick();
                    Find<Button>(wizard, "btnNext").PerformClick();

                    // The drive is the listed mount point that holds the folder.
                    ListViewItem drive = null;
                    foreach (ListViewItem item in Find<ListView>(wizard, "lstDrives").Items)
                    {
                        string id = ((LogicalDrive)item.Tag).DeviceID;
                        // Keeps the longest matching DeviceID: with "/" and "/tmp" both listed,
                        // "/tmp/fenriro-wizard-…" picks "/tmp", the nearest mount point.
                        if (folder.StartsWith(id) && (chosen == null || id.Length > chosen.Length))
                        {
                            drive = item;
                            chosen = id;
                        }
                    }
                    drive.Selected = true;
                    Find<Button>(wizard, "btnNext").PerformClick();

                    Assert.Equal(DialogResult.OK, wizard.DialogResult);
                }

                XMLModule module = controller.GetModuleList().Find(m => m.ModuleName == "Main Module");
                // Trailing separators are trimmed before comparing, since the saved include path
                // may end with one.
                Assert.Equal(folder, module.IncludeList[0].Path.TrimEnd('\\', '/'));
                LogicalDrive saved = null;
                MessageEventArgs message;
                Assert.Equal(Definitions.ReturnResult.SUCCESS, controller.GetChosenDrive(ref saved, out message));
                Assert.Equal(chosen, saved.DeviceID);
                // Completing the wizard is expected to clear the first-run state.
                Assert.False(controller.IsFirstRun());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EveryFolderOfTheProfileIsOfferedForTheWholeProfilePlan()
        {
            string profile = Path.Combine(Path.GetTempPath(), "fenriro-profile-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(profile, "Documents"));
            Directory.CreateDirectory(Path.Combine(profile, "Music"));
            string userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
            // The original value is kept and restored in finally, so other tests see the real
            // profile.
            Environment.SetEnvironmentVariable("USERPROFILE", profile);
            try
            {
                using (frmSetupWizard wizard = new frmSetupWizard())
                {
                    // Exactly the two folders created under the fake profile are expected in the
                    // list.
                    Assert.Equal(2, Find<ListView>(wizard, "lstDocumentsAndSettingsFolders").Items.Count);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("USERPROFILE", userProfile);
                Directory.Delete(profile, true);
            }
        }
    }
}
