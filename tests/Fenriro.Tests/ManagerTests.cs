/*
 * Runs the manager the way a user would, in two checks. A second launch while another instance
 * holds the launcher lock must leave Launcher.dat behind and exit with code 0. The license dialog
 * must reject a malformed key without verifying or saving it. Both tests are in the "Master path"
 * collection, so xUnit runs them one after another with the other tests of that collection, never
 * in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager;
using Xunit;

namespace Fenriro.Tests
{
    [Collection("Master path")]
    public class ManagerTests
    {
        private static string LauncherPath
        {
            // Backslashes become the platform separator, so the same path resolves on Windows and
            // on Mono.
            get { return Path.Combine(XMLMasterFile.GetMasterPath(), "Launcher").Replace('\\', Path.DirectorySeparatorChar); }
        }

        [Fact]
        public void SecondStartSignalsTheRunningManagerAndExits()
        {
            Directory.CreateDirectory(LauncherPath);
            // Any Launcher.dat left by an earlier run is removed first, so the final assertion can
            // pass only if this launch wrote the file.
            File.Delete(Path.Combine(LauncherPath, "Launcher.dat"));
            // This process stands for the running manager: it holds the lock the manager's Main takes.
            using (FileStream running = new FileStream(Path.Combine(LauncherPath, "Launcher.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                // Locks byte 0 only. FileShare.ReadWrite lets the child process open the same
                // file, but its lock on that range cannot be granted while this stream holds it.
                running.Lock(0, 1);

                ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fenriro.Manager.exe"));
                start.UseShellExecute = false;
                using (Process second = Process.Start(start))
                {
                    // A 60-second limit keeps a hung child from blocking the test run; exit code 0
                    // marks the early exit as a normal one.
                    Assert.True(second.WaitForExit(60000), "the second manager did not exit");
                    Assert.Equal(0, second.ExitCode);
                }
            }

            // Runs after the using block has released the lock and the child has already exited,
            // so the file must have been written by that launch.
            Assert.True(File.Exists(Path.Combine(LauncherPath, "Launcher.dat")));
        }

        [Fact]
        public void LicenseKeyFormRefusesAnInvalidKeyAndSavesNothing()
        {
            string licenseFile = XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_FILE;
            using (frmLicenseKey form = new frmLicenseKey(true, false))
            {
                // The form is shown first because PerformClick raises Click only on a button that
                // can be selected.
                form.Show();
                form.Controls.Find("txtLicenseKey", true)[0].Text = Convert.ToBase64String(new byte[128]) + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("KEY|2099-01-01||||"));
                ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick();

                Assert.True(form.Visible);
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                Assert.Contains("invalid", form.Controls.Find("lblError", true)[0].Text);
            }
            // Neither the static verified flag nor a license file on disk may change after a
            // refused key.
            Assert.False(Licensing.Verified);
            Assert.False(File.Exists(licenseFile));
        }
    }
}
