/*
 * Lists the drives a backup can go to and moves the backup destination to the one the user picks.
 * LoadDrives fills the list from the SystemController singleton, tags each item with its
 * LogicalDrive and marks the current backup drive; the Refresh link runs it again. btnOK_Click
 * checks the selection, runs frmDriveMigrator when the existing backup path differs from the new
 * one, and only then calls ModifyHardwareDetails. DialogResult becomes OK only when that last call
 * succeeds; any refusal or cancel leaves the dialog open and the drive unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fenriro.Common;
using Fenriro.Manager.Common;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Chooses a new backup drive. The backups made so far are first moved, attached or left
    /// behind in frmDriveMigrator; then the system controller is given the new drive. OK means the
    /// drive was changed.
    /// </summary>
    public class frmDriveSelector : Form
    {
        private IContainer components = null;
        private Label lblInfo;
        private ListView lstDrives;
        private ColumnHeader colDrive;
        private ImageList imgDrives;
        private Label btnRefresh;
        private Button btnOK;
        private Button btnCancel;

        public frmDriveSelector()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            // The label's placeholder token is replaced with the product's short name.
            lblInfo.Text = lblInfo.Text.Replace("[%Product Name%]", ProductBrandManager.ShortProductName);
            // This single image is index 0, which every item added in LoadDrives uses.
            imgDrives.Images.Add(ProductBrandManager.DriveImage);

            LoadDrives();
        }

        /// <summary>
        /// The local, removable and network drives the system controller finds, the one in use
        /// marked.
        /// </summary>
        private void LoadDrives()
        {
            List<LogicalDrive> drives = new List<LogicalDrive>();
            if (Fenriro.SystemController.SystemController.Instance.RefreshLogicalDrives(ref drives) == Definitions.ReturnResult.FAILURE)
            {
                UILogProvider.WriteToLog("frmDriveSelector - LoadDrives - Drive list is incomplete and cannot be refreshed.");
            }

            LogicalDrive chosenDrive = new LogicalDrive();
            MessageEventArgs message;
            // When the current drive cannot be read, no item gets the marker.
            if (Fenriro.SystemController.SystemController.Instance.GetChosenDrive(ref chosenDrive, out message) == Definitions.ReturnResult.FAILURE)
            {
                chosenDrive = null;
            }

            lstDrives.Items.Clear();
            foreach (LogicalDrive drive in drives)
            {
                if (drive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK || drive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK || drive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE)
                {
                    // Free bytes are divided by 1073741824.0 and shown with one decimal, so
                    // 5368709120 shows as 5.0, followed by a message-string suffix.
                    string text = drive.DeviceID + " " + drive.VolumeName + " (" + (Convert.ToInt64(drive.FreeSpace) / 1073741824.0).ToString("0.0") + StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL2") + ")";
                    // Matching uses the volume serial number, not the drive letter.
                    if (chosenDrive != null && drive.VolumeSerialNumber == chosenDrive.VolumeSerialNumber)
                    {
                        text += " - your backup drive now";
                    }
                    ListViewItem item = lstDrives.Items.Add(text, 0);
                    // The Tag carries the drive, so btnOK_Click reads it back without querying
                    // again.
                    item.Tag = drive;
                }
            }
        }

        /// <summary>
        /// True when an included folder holds the backup folder on Drive, or lies inside it.
        /// </summary>
        private bool DriveFolderContainsInclude(LogicalDrive Drive)
        {
            // The drive root and ROOT_DEST are run through PreparePath, as each include path is,
            // so the prefix tests compare paths in the same form.
            string backupFolder = PathTools.PreparePath(WhCopyUtilities.AddFinalSlashToPath(Drive.DeviceID) + ProductBrandManager.ROOT_DEST);
            foreach (XMLModule module in Fenriro.SystemController.SystemController.Instance.GetModuleList())
            {
                foreach (XMLInclude include in module.IncludeList)
                {
                    string path = PathTools.PreparePath(include.Path);
                    // The prefix test runs both ways, so an include inside the backup folder and
                    // one enclosing it, such as the drive root, both count.
                    if (path.StartsWith(backupFolder) || backupFolder.StartsWith(path))
                    {
                        // The first overlap in any module ends the search.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The drive is refused, as in the setup wizard, when it is FAT or the plan includes its
        /// backup folder. The backup folder keeps its name on the new drive, so the migrator can
        /// move the backups there or attach to them.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (lstDrives.SelectedItems.Count == 0)
            {
                MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_SELVALIDATIONERROR_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            LogicalDrive drive = (LogicalDrive)lstDrives.SelectedItems[0].Tag;
            // Any file system whose name begins with "FAT" is refused; a null file system passes.
            if (drive.FileSystem != null && drive.FileSystem.StartsWith("FAT"))
            {
                MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_NTFSVALIDATIONERROR_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (DriveFolderContainsInclude(drive))
            {
                MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_GENVALIDATIONERROR_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Fenriro.SystemController.SystemController controller = Fenriro.SystemController.SystemController.Instance;
            string processID = controller.GetProcessID();
            string processName = controller.GetProcessName();
            string destinationFolder = controller.GetDestinationFolder();

            // Before the first drive there is nothing to carry over.
            if (!String.IsNullOrEmpty(controller.ChosenDriveName()))
            {
                // The source comes from the current path and the destination from the new drive's
                // DeviceID, both with the same process id, name and folder, so they name the same
                // backup folder on each drive.
                string source = controller.GetGlobalDestinationPath(controller.GetUNCPath(), processID, processName, destinationFolder);
                string destination = controller.BuildNewDestinationPath(drive.DeviceID, "", processID, processName, destinationFolder);
                // When the two paths are equal, no migration is needed and the migrator is
                // skipped.
                if (source != destination)
                {
                    frmDriveMigrator migrator = new frmDriveMigrator(source, destination, Convert.ToInt64(drive.FreeSpace));
                    DialogResult result = migrator.ShowDialog(this);
                    migrator.Dispose();
                    // Anything but OK from the migrator stops the whole change and keeps the
                    // current drive.
                    if (result != DialogResult.OK)
                    {
                        return;
                    }
                }
            }

            MessageEventArgs message;
            // The removable and network flags come from the drive type, and the current
            // ChosenDriveSpace value is passed on. On failure the message is shown and the dialog
            // stays open.
            if (controller.ModifyHardwareDetails(processID, processName, destinationFolder, drive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK, drive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE, "", drive, controller.ChosenDriveSpace(), out message) == Definitions.ReturnResult.FAILURE)
            {
                frmWhDialogBox f = new frmWhDialogBox(message);
                f.ShowDialog(this);
                f.Dispose();
                return;
            }

            // An OK result makes frmDriveManager reload and set its refresh flag.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // A reload clears the list, so any selection is lost.
            LoadDrives();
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
        /// btnRefresh is a Label styled as a link. Only btnCancel sets a DialogResult, so the
        /// dialog closes with OK only through btnOK_Click after a successful change.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            lblInfo = new Label();
            lstDrives = new ListView();
            colDrive = new ColumnHeader();
            imgDrives = new ImageList(components);
            btnRefresh = new Label();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblInfo
            // 
            lblInfo.Font = new Font("Tahoma", 9f);
            lblInfo.Location = new Point(12, 12);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(496, 18);
            lblInfo.TabIndex = 0;
            lblInfo.Text = "Choose the drive [%Product Name%] should back up your files to:";
            // 
            // lstDrives
            // 
            lstDrives.Columns.AddRange(new ColumnHeader[] { colDrive });
            lstDrives.Font = new Font("Tahoma", 9f);
            lstDrives.FullRowSelect = true;
            lstDrives.HeaderStyle = ColumnHeaderStyle.None;
            lstDrives.HideSelection = false;
            lstDrives.Location = new Point(12, 36);
            lstDrives.MultiSelect = false;
            lstDrives.Name = "lstDrives";
            lstDrives.Size = new Size(496, 220);
            lstDrives.SmallImageList = imgDrives;
            lstDrives.TabIndex = 1;
            lstDrives.View = View.Details;
            // 
            // colDrive
            // 
            colDrive.Text = "Drive";
            colDrive.Width = 470;
            // 
            // imgDrives
            // 
            imgDrives.ColorDepth = ColorDepth.Depth32Bit;
            imgDrives.ImageSize = new Size(32, 32);
            imgDrives.TransparentColor = Color.Transparent;
            // 
            // btnRefresh
            // 
            btnRefresh.AutoSize = true;
            btnRefresh.Cursor = Cursors.Hand;
            btnRefresh.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Underline);
            btnRefresh.ForeColor = Color.SteelBlue;
            btnRefresh.Location = new Point(12, 268);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new Size(71, 13);
            btnRefresh.TabIndex = 2;
            btnRefresh.Text = "Refresh drives";
            btnRefresh.Click += new EventHandler(btnRefresh_Click);
            // 
            // btnOK
            // 
            btnOK.Location = new Point(332, 264);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 3;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(423, 264);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(85, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmDriveSelector
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(520, 299);
            Controls.Add(lblInfo);
            Controls.Add(lstDrives);
            Controls.Add(btnRefresh);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmDriveSelector";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Choose your backup drive";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
