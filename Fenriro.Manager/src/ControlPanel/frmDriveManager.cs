/*
 * Shows the current backup drive and the mirror drive, and lets the user change the first and set,
 * remove, sync or stop the second. LoadDrives rebuilds both labels, the button states and the
 * mirror list from the SystemController singleton. It runs at construction and again after every
 * successful change, so the form always shows the controller's state and keeps none of its own.
 * Changing the backup drive is handed to frmDriveSelector, while setting and removing the mirror
 * both go through ModifyMirror.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// The backup drive and the mirror drive, which gets a copy of the backups. The backup drive
    /// is changed through frmDriveSelector; the mirror is set or removed here, keeping its custom
    /// folder and sync times, and synced now or stopped. RefreshRequired tells the caller, after
    /// the dialog, that a drive was changed.
    /// </summary>
    public class frmDriveManager : Form
    {
        private IContainer components = null;
        private Label lblDriveTitle;
        private Label lblDrive;
        private Button btnChangeDrive;
        private Label lblMirrorTitle;
        private Label lblMirror;
        private ComboBox cboMirrorDrives;
        private Button btnSetMirror;
        private Button btnRemoveMirror;
        private Button btnSyncMirror;
        private Button btnStopMirror;
        private Button btnClose;

        /// <summary>
        /// Set only after a change succeeds and never cleared while the form lives, so one change
        /// anywhere in the session makes RefreshRequired true.
        /// </summary>
        private bool refreshRequired;

        /// <summary>
        /// The drives of cboMirrorDrives, in its order.
        /// </summary>
        private List<LogicalDrive> mirrorDrives = new List<LogicalDrive>();

        public bool RefreshRequired
        {
            get { return refreshRequired; }
        }

        public frmDriveManager()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;

            // Loaded before the form is first shown, so it opens already filled.
            LoadDrives();
        }

        private void LoadDrives()
        {
            string drive = Fenriro.SystemController.SystemController.Instance.ChosenDriveName();
            lblDrive.Text = String.IsNullOrEmpty(drive) ? "(none)" : drive;

            string mirror = Fenriro.SystemController.SystemController.Instance.GetRedundantDriveDescription();
            lblMirror.Text = String.IsNullOrEmpty(mirror) ? "(none)" : mirror;
            // Remove, sync and stop only apply to an existing mirror, so they are enabled just
            // when the controller returns a non-empty mirror description.
            btnRemoveMirror.Enabled = btnSyncMirror.Enabled = btnStopMirror.Enabled = !String.IsNullOrEmpty(mirror);

            List<LogicalDrive> drives = new List<LogicalDrive>();
            // On failure only a log line is written, and whatever drives the call returned are
            // still listed.
            if (Fenriro.SystemController.SystemController.Instance.RefreshLogicalDrives(ref drives) == Definitions.ReturnResult.FAILURE)
            {
                UILogProvider.WriteToLog("frmDriveManager - LoadDrives - Drive list is incomplete and cannot be refreshed.");
            }

            cboMirrorDrives.Items.Clear();
            // Both lists are cleared and filled together, so a combo index is also an index into
            // mirrorDrives for btnSetMirror_Click.
            mirrorDrives.Clear();
            foreach (LogicalDrive logicalDrive in drives)
            {
                // Only local, removable and network drives are offered, and every other drive type
                // is skipped.
                if (logicalDrive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK || logicalDrive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK || logicalDrive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE)
                {
                    cboMirrorDrives.Items.Add(logicalDrive.DeviceID + " " + logicalDrive.VolumeName);
                    mirrorDrives.Add(logicalDrive);
                }
            }
        }

        private void btnChangeDrive_Click(object sender, EventArgs e)
        {
            frmDriveSelector selector = new frmDriveSelector();
            if (selector.ShowDialog(this) == DialogResult.OK)
            {
                // Set before reloading, so the caller refreshes even if the user closes without
                // doing anything else.
                refreshRequired = true;
                LoadDrives();
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is released here.
            selector.Dispose();
        }

        /// <summary>
        /// The mirror must be another drive than the backup drive.
        /// </summary>
        private void btnSetMirror_Click(object sender, EventArgs e)
        {
            // With nothing selected, for example when the list is empty, the click does nothing.
            if (cboMirrorDrives.SelectedIndex < 0)
            {
                return;
            }

            LogicalDrive drive = mirrorDrives[cboMirrorDrives.SelectedIndex];
            LogicalDrive chosenDrive = new LogicalDrive();
            MessageEventArgs message;
            // Drives are compared by volume serial number. If the backup drive cannot be read, the
            // check is skipped and the selected drive is accepted.
            if (Fenriro.SystemController.SystemController.Instance.GetChosenDrive(ref chosenDrive, out message) != Definitions.ReturnResult.FAILURE && chosenDrive.VolumeSerialNumber == drive.VolumeSerialNumber)
            {
                MessageBox.Show(this, "Please choose another drive than your backup drive for the mirror.", "This is your backup drive", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            ModifyMirror(drive);
        }

        private void btnRemoveMirror_Click(object sender, EventArgs e)
        {
            ModifyMirror(null);
        }

        /// <summary>
        /// No drive clears the mirror.
        /// </summary>
        private void ModifyMirror(LogicalDrive Drive)
        {
            string customRoot;
            int frequencyHour;
            int frequencyMinute;
            int frequencyRetry;
            // The current custom folder and sync times are read and passed back unchanged, so only
            // the drive differs in the new redundancy details.
            Fenriro.SystemController.SystemController.Instance.GetMirrorDetails(out customRoot, out frequencyHour, out frequencyMinute, out frequencyRetry);

            MessageEventArgs message;
            // On failure the controller's message is shown and nothing is reloaded, so the labels
            // keep the previous mirror.
            if (Fenriro.SystemController.SystemController.Instance.ModifyRedundancyDetails(customRoot, Drive, "", frequencyHour, frequencyMinute, frequencyRetry, out message) == Definitions.ReturnResult.FAILURE)
            {
                frmWhDialogBox f = new frmWhDialogBox(message);
                f.ShowDialog(this);
                f.Dispose();
                return;
            }

            refreshRequired = true;
            LoadDrives();
        }

        /// <summary>
        /// The engine copies the backup to the mirror drive now, as it does at the sync time.
        /// </summary>
        private void btnSyncMirror_Click(object sender, EventArgs e)
        {
            MessageEventArgs message;
            // Only a failure is reported; a started sync gives no feedback here.
            if (Fenriro.SystemController.SystemController.Instance.SyncToMirrorDrive(out message) == Definitions.ReturnResult.FAILURE)
            {
                frmWhDialogBox f = new frmWhDialogBox(message);
                f.ShowDialog(this);
                f.Dispose();
            }
        }

        private void btnStopMirror_Click(object sender, EventArgs e)
        {
            MessageEventArgs message;
            // Nothing is shown for the outcome of the stop request.
            Fenriro.SystemController.SystemController.Instance.AbortSyncToMirrorDrive(out message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnClose returns OK and is both AcceptButton and CancelButton, so Enter, Escape and
        /// Close all end with OK. Whether anything changed is told by RefreshRequired, not by the
        /// dialog result.
        /// </summary>
        private void InitializeComponent()
        {
            lblDriveTitle = new Label();
            lblDrive = new Label();
            btnChangeDrive = new Button();
            lblMirrorTitle = new Label();
            lblMirror = new Label();
            cboMirrorDrives = new ComboBox();
            btnSetMirror = new Button();
            btnRemoveMirror = new Button();
            btnSyncMirror = new Button();
            btnStopMirror = new Button();
            btnClose = new Button();
            SuspendLayout();
            // 
            // lblDriveTitle
            // 
            lblDriveTitle.AutoSize = true;
            lblDriveTitle.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            lblDriveTitle.Location = new Point(12, 12);
            lblDriveTitle.Name = "lblDriveTitle";
            lblDriveTitle.Size = new Size(90, 14);
            lblDriveTitle.TabIndex = 0;
            lblDriveTitle.Text = "Backup drive";
            // 
            // lblDrive
            // 
            lblDrive.Font = new Font("Tahoma", 9f);
            lblDrive.Location = new Point(12, 34);
            lblDrive.Name = "lblDrive";
            lblDrive.Size = new Size(340, 18);
            lblDrive.TabIndex = 1;
            // 
            // btnChangeDrive
            // 
            btnChangeDrive.Location = new Point(363, 30);
            btnChangeDrive.Name = "btnChangeDrive";
            btnChangeDrive.Size = new Size(105, 23);
            btnChangeDrive.TabIndex = 2;
            btnChangeDrive.Text = "Change...";
            btnChangeDrive.UseVisualStyleBackColor = true;
            btnChangeDrive.Click += new EventHandler(btnChangeDrive_Click);
            // 
            // lblMirrorTitle
            // 
            lblMirrorTitle.AutoSize = true;
            lblMirrorTitle.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            lblMirrorTitle.Location = new Point(12, 72);
            lblMirrorTitle.Name = "lblMirrorTitle";
            lblMirrorTitle.Size = new Size(90, 14);
            lblMirrorTitle.TabIndex = 3;
            lblMirrorTitle.Text = "Mirror drive";
            // 
            // lblMirror
            // 
            lblMirror.Font = new Font("Tahoma", 9f);
            lblMirror.Location = new Point(12, 94);
            lblMirror.Name = "lblMirror";
            lblMirror.Size = new Size(340, 18);
            lblMirror.TabIndex = 4;
            // 
            // btnRemoveMirror
            // 
            btnRemoveMirror.Location = new Point(363, 90);
            btnRemoveMirror.Name = "btnRemoveMirror";
            btnRemoveMirror.Size = new Size(105, 23);
            btnRemoveMirror.TabIndex = 5;
            btnRemoveMirror.Text = "Remove mirror";
            btnRemoveMirror.UseVisualStyleBackColor = true;
            btnRemoveMirror.Click += new EventHandler(btnRemoveMirror_Click);
            // 
            // cboMirrorDrives
            // 
            cboMirrorDrives.DropDownStyle = ComboBoxStyle.DropDownList;
            cboMirrorDrives.Location = new Point(12, 122);
            cboMirrorDrives.Name = "cboMirrorDrives";
            cboMirrorDrives.Size = new Size(340, 21);
            cboMirrorDrives.TabIndex = 6;
            // 
            // btnSetMirror
            // 
            btnSetMirror.Location = new Point(363, 121);
            btnSetMirror.Name = "btnSetMirror";
            btnSetMirror.Size = new Size(105, 23);
            btnSetMirror.TabIndex = 7;
            btnSetMirror.Text = "Use as mirror";
            btnSetMirror.UseVisualStyleBackColor = true;
            btnSetMirror.Click += new EventHandler(btnSetMirror_Click);
            // 
            // btnSyncMirror
            // 
            btnSyncMirror.Location = new Point(12, 168);
            btnSyncMirror.Name = "btnSyncMirror";
            btnSyncMirror.Size = new Size(105, 23);
            btnSyncMirror.TabIndex = 8;
            btnSyncMirror.Text = "Sync now";
            btnSyncMirror.UseVisualStyleBackColor = true;
            btnSyncMirror.Click += new EventHandler(btnSyncMirror_Click);
            // 
            // btnStopMirror
            // 
            btnStopMirror.Location = new Point(123, 168);
            btnStopMirror.Name = "btnStopMirror";
            btnStopMirror.Size = new Size(105, 23);
            btnStopMirror.TabIndex = 9;
            btnStopMirror.Text = "Stop sync";
            btnStopMirror.UseVisualStyleBackColor = true;
            btnStopMirror.Click += new EventHandler(btnStopMirror_Click);
            // 
            // btnClose
            // 
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Location = new Point(383, 168);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(85, 23);
            btnClose.TabIndex = 10;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // frmDriveManager
            // 
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnClose;
            ClientSize = new Size(480, 203);
            Controls.Add(lblDriveTitle);
            Controls.Add(lblDrive);
            Controls.Add(btnChangeDrive);
            Controls.Add(lblMirrorTitle);
            Controls.Add(lblMirror);
            Controls.Add(btnRemoveMirror);
            Controls.Add(cboMirrorDrives);
            Controls.Add(btnSetMirror);
            Controls.Add(btnSyncMirror);
            Controls.Add(btnStopMirror);
            Controls.Add(btnClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmDriveManager";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Backup drives";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
