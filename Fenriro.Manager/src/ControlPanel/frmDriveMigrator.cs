/*
 * Lets the user decide what happens to existing backup data when the backup drive changes: migrate
 * it, attach to an existing backup folder on the new drive, or restart from scratch. The
 * constructor disables options that cannot work, such as migration when the old drive is missing
 * or the new one has too little free space, or attaching when the destination folder does not
 * exist. OK either starts a migration through SystemController and begins polling it once a
 * second, verifies the destination's results files before attaching, or asks the engine to start a
 * direct backup. Each timer tick maps the progress code to the visible panel, the status text and
 * the buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Fenriro.Manager.ControlPanel
{
    public partial class frmDriveMigrator : Form
    {
        private string source = "";
        private string destination = "";
        /// <summary>
        /// While true, the Stop button asks SystemController to cancel. The -4 end state sets it to
        /// false, so Stop then only closes the dialog through its DialogResult. Every percentage
        /// tick sets it back to true.
        /// </summary>
        private bool cancelpending = true;
        /// <summary>
        /// Replaced from MigrateGetErrors whenever a tick reports -4, then handed to the error
        /// dialog by lblErrors_Click.
        /// </summary>
        private List<string> errors = new List<string>();
        /// <summary>
        /// Set when the user stops a running migration. The timer uses it to show the aborted panel
        /// instead of the error panel at -4, and to replace the status text while the current file
        /// is still copying.
        /// </summary>
        private bool aborted;

        /// <summary>
        /// Read by the caller after the dialog closes. It is false whenever the constructor forced
        /// the restart option.
        /// </summary>
        public bool MigrateDrive
        {
            get { return rbMigrate.Checked; }
        }

        /// <summary>
        /// FreeSpace is compared with the summed backup size. If any check throws, the exception is
        /// logged and the dialog opens with the designer defaults, with migrate checked and every
        /// option enabled.
        /// </summary>
        public frmDriveMigrator(string Source, string Destination, long FreeSpace)
        {
            InitializeComponent();

            this.pictureBox2.Image = Fenriro.Common.ProductBrandManager.ProductLogo_DarkBackground;
            this.pnlTop2.BackgroundImage = Fenriro.Common.ProductBrandManager.Banner;
            this.Icon = Fenriro.Common.ProductBrandManager.ProductIcon;

            // Replace swaps every occurrence, so both placeholders in the designer text get the
            // folder name.
            lblAttachText.Text = lblAttachText.Text.Replace("[%DestFolder%]", Fenriro.Common.ProductBrandManager.ROOT_DEST);

            source = Source;
            destination = Destination;

            try
            {
                SystemController.MessageEventArgs ea;

                // Migration copies from the old drive, so without it only restart or attach
                // remain. The message args in ea are not used.
                if (!SystemController.SystemController.Instance.IsChosenDriveConnected(out ea))
                {
                    rbDontMigrate.Checked = true;
                    rbMigrate.Enabled = false;
                    this.pbMaintenanceWarning.Visible = true;
                    this.lblMaintenanceWarning.Visible = true;
                    this.lblMaintenanceWarning.Text = "Disabled because the old drive is not connected.";
                }
                else
                {
                    // For each module, the returned snapshot list is reversed, and the first
                    // Functional entry in that order adds its latest plus history size. A module
                    // with no Functional entry adds nothing. Example: module A's entry gives 4 GB
                    // + 6 GB and module B's gives 5 GB, so the total is 15 GB; with 12 GB free,
                    // migration is disabled.
                    long totalBackupSize = 0;

                    foreach (Fenriro.Common.XMLModule module in SystemController.SystemController.Instance.GetModuleList())
                    {
                        Fenriro.Common.XMLResultsCollection results = new Fenriro.Common.XMLResultsCollection();
                        SystemController.SystemController.Instance.GetSnapshotList(out results, module.ModuleName, 1);

                        results.ResultsList.Reverse();

                        if (results.ResultsList.Count > 0)
                        {
                            foreach (Fenriro.Common.XMLResults res in results.ResultsList)
                            {
                                if (res.SnapshotResult == Fenriro.Common.Definitions.OperationResults.Functional)
                                {
                                    totalBackupSize += res.SizeOfLatest + res.SizeOfHistory;
                                    break;
                                }
                            }
                        }
                    }

                    // The comparison is strict, so a total exactly equal to FreeSpace still allows
                    // migration.
                    if (totalBackupSize > FreeSpace)
                    {
                        rbDontMigrate.Checked = true;
                        rbMigrate.Enabled = false;
                        this.pbMaintenanceWarning.Visible = true;
                        this.lblMaintenanceWarning.Visible = true;
                        this.lblMaintenanceWarning.Text = "Disabled because there isn't enough free space on the selected drive.";
                    }
                }

                // This runs whatever the drive and space checks decided. Attach needs the
                // destination to exist already.
                if (!System.IO.Directory.Exists(Destination))
                {
                    this.rbAttach.Enabled = false;
                    this.lblAttachText.Visible = true;
                    this.pbAttachWarning.Visible = true;
                }
            }
            catch (Exception ex)
            {
                Fenriro.UICommon.UILogProvider.WriteToLog("Unable to check drive migrate suitability. " + ex.Message);
            }
        }

        /// <summary>
        /// Compares the results folder under the master path with the one under the destination's
        /// product subfolder, in two passes. First, each xml file in each source subfolder must
        /// have a same-named file (names compared case-insensitively) in the matching destination
        /// subfolder, with an equal hash. Second, each destination xml file must have a same-named
        /// source file; only the names are compared. Only files one level below the results folder
        /// are checked. Any mismatch, or an exception such as a missing subfolder, is logged and
        /// returns false.
        /// </summary>
        private bool VerifySnapshotDataResults(string Destination)
        {
            try
            {
                string sourceDataResultsPath = Fenriro.Common.XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.RESULTS_DIR;
                string destDataResultsPath = Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(Destination) + Fenriro.Common.ProductBrandManager.FENRIRO_SUBDIR + "\\" + Fenriro.Common.Properties.FileNames.Default.DATA_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.RESULTS_DIR;

                //loop through source directories
                foreach (string dir in System.IO.Directory.GetDirectories(sourceDataResultsPath))
                {
                    string roomName = System.IO.Path.GetFileName(dir);

                    //loop through source files
                    foreach (string file in System.IO.Directory.GetFiles(dir, "*.xml"))
                    {
                        bool fileFound = false;
                        string fileToFind = System.IO.Path.GetFileName(file);

                        foreach (string sFile in System.IO.Directory.GetFiles(destDataResultsPath + "\\" + roomName, "*.xml"))
                        {
                            string sFileName = System.IO.Path.GetFileName(sFile);

                            if (fileToFind.Equals(sFileName, StringComparison.OrdinalIgnoreCase))
                            {
                                fileFound = true;

                                string fileToFindHash = Common.HashTools.GetHashOfFile(file);
                                string sFileNameHash = Common.HashTools.GetHashOfFile(sFile);

                                // An empty hash is treated as a failure to hash the file, not as a
                                // match.
                                if (fileToFindHash == string.Empty || sFileNameHash == string.Empty)
                                {
                                    UICommon.UILogProvider.WriteToLog("frmDriveMigrate - Cannot create hash");
                                    return false;
                                }

                                if (fileToFindHash != sFileNameHash)
                                {
                                    UICommon.UILogProvider.WriteToLog("frmDriveMigrate - Hashes do not match");
                                    return false;
                                }

                                // A file has one match at most, so the search stops at the first
                                // one.
                                break;
                            }
                        }

                        if (!fileFound)
                        {
                            UICommon.UILogProvider.WriteToLog("frmDriveMigrate - File in source not found on dest");
                            return false;
                        }
                    }
                }

                //loop through dest directories
                foreach (string dir in System.IO.Directory.GetDirectories(destDataResultsPath))
                {
                    string roomName = System.IO.Path.GetFileName(dir);

                    //loop through dest files
                    foreach (string file in System.IO.Directory.GetFiles(dir, "*.xml"))
                    {
                        bool fileFound = false;
                        string fileToFind = System.IO.Path.GetFileName(file);

                        foreach (string sFile in System.IO.Directory.GetFiles(sourceDataResultsPath + "\\" + roomName, "*.xml"))
                        {
                            string sFileName = System.IO.Path.GetFileName(sFile);

                            if (fileToFind.Equals(sFileName, StringComparison.OrdinalIgnoreCase))
                            {
                                fileFound = true;
                                break;
                            }
                        }

                        if (!fileFound)
                        {
                            UICommon.UILogProvider.WriteToLog("frmDriveMigrate - File in dest not found on source");
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Fenriro.UICommon.UILogProvider.WriteToLog("frmDriveMigrate - VerifySnapshotDataResults - ERROR: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// With migrate chosen, the dialog stays open and switches to the progress view. Finish or
        /// the Stop button later sets its result. Attach closes with OK only after verification
        /// succeeds. Otherwise the restart choice sends StartDirectBackup and closes with OK.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (rbMigrate.Checked)
            {
                // The migration is started before the timer is enabled, so the first poll one
                // second later already has a state to report.
                SystemController.SystemController.Instance.MigrateDrive(source, destination);

                prgProgress.Style = ProgressBarStyle.Marquee;
                lblPercentage.Visible = false;
                lblStatus.Text = "Migrating all backup versions...";

                pnlOptions.Visible = false;
                pnlProgress.Visible = true;
                pnlButtons1.Visible = false;
                pnlButtons2.Visible = true;

                btnFinish.Enabled = false;
                btnStop.Enabled = true;

                tmrProgressCheck.Enabled = true;
            }
            else if (rbAttach.Checked)
            {
                if (VerifySnapshotDataResults(destination))
                {
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }
                else
                {
                    MessageBox.Show(this, "The backup profile on the selected drive does not match the local backup profile.  You can only attach to the same backup folder that you were previously backing up to.", "Backup Profile Folder does not Match", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                SystemController.SystemController.Instance.SendActionToEngine(Fenriro.Common.Definitions.RemotingAction.StartDirectBackup);

                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// MigrateGetProgress returns a percentage or a negative state code: -6 deleting the old
        /// folder, -5 success, -4 ended with errors or aborted, -2 rolling back, -1 counting
        /// versions, -3 leaves the display unchanged. The timer is not disabled by any code here,
        /// so the end states run again every second.
        /// </summary>
        private void tmrProgressCheck_Tick(object sender, EventArgs e)
        {
            TimeSpan ETR;
            int progress = SystemController.SystemController.Instance.MigrateGetProgress(out ETR);

            // Cleared first so the code states do not keep a stale file name or estimate.
            lblFileName.Text = "";
            lblETR.Text = "";

            switch (progress)
            {
                case -6:
                    prgProgress.Style = ProgressBarStyle.Marquee;
                    lblPercentage.Visible = false;
                    lblStatus.Text = "Deleting old backup destination folder...";
                    break;
                case -5:
                    // Success swaps the progress panel for the success panel and leaves Finish as
                    // the only enabled button.
                    pnlProgress.Visible = false;
                    pnlSuccess.Visible = true;

                    btnFinish.Enabled = true;
                    btnStop.Enabled = false;
                    break;
                case -4:
                    // In the end state, Stop becomes a Cancel button that closes the dialog
                    // through DialogResult.Cancel. With cancelpending false, its click handler no
                    // longer calls MigrateCancel.
                    pnlProgress.Visible = false;

                    if (aborted)
                    {
                        pnlAborted.Visible = true;
                        pnlErrors.Visible = false;
                    }
                    else
                    {
                        pnlErrors.Visible = true;
                        pnlAborted.Visible = false;
                    }

                    btnFinish.Enabled = false;
                    btnStop.Enabled = true;
                    btnStop.Text = "Cancel";
                    btnStop.DialogResult = DialogResult.Cancel;
                    cancelpending = false;

                    // Fetched again on each tick in this state, so the label count follows the
                    // latest list.
                    errors = SystemController.SystemController.Instance.MigrateGetErrors();
                    if (errors.Count > 0)
                    {
                        lblErrors.Visible = true;
                        lblErrors.Text = "(" + errors.Count + " error(s)...)";
                    }
                    else
                    {
                        lblErrors.Visible = false;
                    }
                    break;
                case -2:
                    prgProgress.Style = ProgressBarStyle.Marquee;
                    lblPercentage.Visible = false;
                    lblStatus.Text = "Rolling back...";
                    break;
                case -1:
                    prgProgress.Style = ProgressBarStyle.Marquee;
                    lblPercentage.Visible = false;
                    lblStatus.Text = "Calculating the number of versions to migrate...";
                    break;
                case -3:
                    break;
                default:
                    // Any other value is treated as copying progress, which makes Stop a real
                    // cancel again.
                    cancelpending = true;

                    if (progress >= 0 && progress <= 100)
                    {
                        prgProgress.Style = ProgressBarStyle.Continuous;
                        prgProgress.Value = progress;
                        lblPercentage.Visible = true;
                        lblPercentage.Text = progress + "%";
                        lblStatus.Text = "Migrating all backup data and versions...";
                    }
                    else
                    {
                        prgProgress.Style = ProgressBarStyle.Continuous;
                        prgProgress.Value = 0;
                        lblPercentage.Visible = true;
                        lblPercentage.Text = 0 + "%";
                        lblStatus.Text = "Migrating all backup data and versions...";
                    }

                    // The current file path is shortened from the left to fit the progress bar's
                    // width.
                    lblFileName.Text = UICommon.TextTools.GetReverseEllipsis(SystemController.SystemController.Instance.MigrateGetCurrentFile(), prgProgress.Width, lblFileName.Font);

                    // TimeSpan.MinValue means no estimate yet. Hours uses the hours component, so
                    // 25 h 10 m shows as "1h 10m 0s". Over one minute shows minutes and seconds.
                    // Exactly 60 s is not over one minute, so it shows "60s", and 45.6 s rounds to
                    // "46s".
                    if (ETR == TimeSpan.MinValue)
                        lblETR.Text = "Estimated Time Remaining: (Calculating...)";
                    else if (ETR.TotalHours > 1)
                        lblETR.Text = "Estimated Time Remaining: " + ETR.Hours.ToString() + "h " + ETR.Minutes.ToString() + "m " + ETR.Seconds.ToString() + "s";
                    else if (ETR.TotalMinutes > 1)
                        lblETR.Text = "Estimated Time Remaining: " + ETR.Minutes.ToString() + "m " + ETR.Seconds.ToString() + "s";
                    else
                        lblETR.Text = "Estimated Time Remaining: " + Math.Round(ETR.TotalSeconds, 0).ToString() + "s";

                    // After a stop request, copying continues to the end of the current file, so
                    // this text replaces the percentage status and the estimate.
                    if (aborted)
                    {
                        lblStatus.Text = "Will abort after the current file finishes copying...";
                        lblETR.Text = "";
                    }

                    break;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Disabled at once so cancellation is requested once. No code here re-enables it while
        /// percentages arrive; the -4 state enables it again as the Cancel button.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            btnStop.Enabled = false;

            if (cancelpending)
            {
                aborted = true;
                SystemController.SystemController.Instance.MigrateCancel(false);
                MessageBox.Show(this, "Some backup files may have already been copied to the new backup drive.  You may delete these manually from your drive using Windows Explorer.", "Some files were already copied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Shown only after the -5 success state has enabled the button.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        private void frmDriveMigrator_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// The error dialog is shown modally and disposed once it closes.
        /// </summary>
        private void lblErrors_Click(object sender, EventArgs e)
        {
            Fenriro.UICommon.frmWhMigrateErrorsDialogBox f = new Fenriro.UICommon.frmWhMigrateErrorsDialogBox(errors);
            f.ShowDialog(this);
            f.Dispose();
        }
    }
}
