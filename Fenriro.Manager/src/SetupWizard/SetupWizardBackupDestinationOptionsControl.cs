using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Fenriro.Common;
using Fenriro.Manager.Common;
using Fenriro.UICommon;

namespace Fenriro.Manager.SetupWizard
{
	/// <summary>
	/// The choice of backup drive, from the drives the system controller finds. While the screen
	/// is shown the size of the planned folders is worked out in the background, to show how much
	/// of the chosen drive the first backup will take.
	/// </summary>
	public class SetupWizardBackupDestinationOptionsControl : BaseSetupWizardScreen
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.ListView lstDrives;
		private System.Windows.Forms.ColumnHeader colDrive;
		private System.Windows.Forms.ImageList imgDrives;
		private System.Windows.Forms.Label lblSpace;
		private System.Windows.Forms.Label btnRefresh;
		private System.ComponentModel.BackgroundWorker bgwSize;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblInfo = new System.Windows.Forms.Label();
			this.lstDrives = new System.Windows.Forms.ListView();
			this.colDrive = new System.Windows.Forms.ColumnHeader();
			this.imgDrives = new System.Windows.Forms.ImageList(this.components);
			this.lblSpace = new System.Windows.Forms.Label();
			this.btnRefresh = new System.Windows.Forms.Label();
			this.bgwSize = new System.ComponentModel.BackgroundWorker();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Text = "Your backups are kept in a folder of their own on the chosen drive.";
			// 
			// lblInfo
			// 
			this.lblInfo.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInfo.ForeColor = System.Drawing.Color.DimGray;
			this.lblInfo.Location = new System.Drawing.Point(58, 20);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(665, 17);
			this.lblInfo.TabIndex = 0;
			this.lblInfo.Text = "Choose the drive [%Product Name%] should back up your files to:";
			// 
			// lstDrives
			// 
			this.lstDrives.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lstDrives.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colDrive});
			this.lstDrives.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lstDrives.FullRowSelect = true;
			this.lstDrives.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstDrives.HideSelection = false;
			this.lstDrives.Location = new System.Drawing.Point(61, 46);
			this.lstDrives.MultiSelect = false;
			this.lstDrives.Name = "lstDrives";
			this.lstDrives.Size = new System.Drawing.Size(662, 300);
			this.lstDrives.SmallImageList = this.imgDrives;
			this.lstDrives.TabIndex = 1;
			this.lstDrives.UseCompatibleStateImageBehavior = false;
			this.lstDrives.View = System.Windows.Forms.View.Details;
			this.lstDrives.SelectedIndexChanged += new System.EventHandler(this.lstDrives_SelectedIndexChanged);
			// 
			// colDrive
			// 
			this.colDrive.Text = "Drive";
			this.colDrive.Width = 640;
			// 
			// imgDrives
			// 
			this.imgDrives.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imgDrives.ImageSize = new System.Drawing.Size(32, 32);
			this.imgDrives.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lblSpace
			// 
			this.lblSpace.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblSpace.AutoSize = true;
			this.lblSpace.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lblSpace.Location = new System.Drawing.Point(58, 356);
			this.lblSpace.Name = "lblSpace";
			this.lblSpace.Size = new System.Drawing.Size(0, 14);
			this.lblSpace.TabIndex = 2;
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRefresh.AutoSize = true;
			this.btnRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnRefresh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline);
			this.btnRefresh.ForeColor = System.Drawing.Color.SteelBlue;
			this.btnRefresh.Location = new System.Drawing.Point(652, 356);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(71, 13);
			this.btnRefresh.TabIndex = 3;
			this.btnRefresh.Text = "Refresh drives";
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// bgwSize
			// 
			this.bgwSize.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSize_DoWork);
			this.bgwSize.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSize_RunWorkerCompleted);
			// 
			// SetupWizardBackupDestinationOptionsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lstDrives);
			this.Controls.Add(this.lblSpace);
			this.Controls.Add(this.btnRefresh);
			this.Name = "SetupWizardBackupDestinationOptionsControl";
			this.Size = new System.Drawing.Size(784, 434);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public SetupWizardBackupDestinationOptionsControl(frmSetupWizard Wizard)
			: base(Wizard)
		{
			InitializeComponent();
			this.lblInfo.Text = this.lblInfo.Text.Replace("[%Product Name%]", ProductBrandManager.ShortProductName);
			this.imgDrives.Images.Add(ProductBrandManager.DriveImage);
		}

		/// <summary>
		/// The drive list is read again each time the screen is shown. The size of the plan is
		/// worked out again only when a source screen has changed the plan.
		/// </summary>
		public override void DisplayControl()
		{
			base.DisplayControl();

			LoadDrives();

			if (UISystemController.SizeCalculationRequired && !bgwSize.IsBusy)
			{
				bgwSize.RunWorkerAsync(new List<string>[] { new List<string>(BackupModel.BackupPlan.IncludeList), new List<string>(BackupModel.BackupPlan.ExcludeList) });
			}

			UpdateSpaceLabel();
		}

		/// <summary>
		/// Lists the local, removable and network drives that the system controller finds.
		/// </summary>
		private void LoadDrives()
		{
			List<LogicalDrive> drives = new List<LogicalDrive>();
			if (Fenriro.SystemController.SystemController.Instance.RefreshLogicalDrives(ref drives) == Definitions.ReturnResult.FAILURE)
			{
				UILogProvider.WriteToLog("SetupWizardBackupDestinationOptionsControl - LoadDrives - Drive list is incomplete and cannot be refreshed.");
			}

			lstDrives.Items.Clear();
			foreach (LogicalDrive drive in drives)
			{
				if (drive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK || drive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK || drive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE)
				{
					var Item = lstDrives.Items.Add(GetDriveText(drive), 0);
					Item.Tag = drive;
				}
			}
		}

		/// <summary>
		/// For example "E: Backup (12.5 GB Free)", followed by a note when the drive already holds
		/// backups, and by a warning once the plan is known not to fit.
		/// </summary>
		private string GetDriveText(LogicalDrive Drive)
		{
			long freeSpace = Convert.ToInt64(Drive.FreeSpace);
			string text = Drive.DeviceID + " " + Drive.VolumeName + " (" + (freeSpace / 1073741824.0).ToString("0.0") + StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL2") + ")";

			if (Directory.Exists(WhCopyUtilities.AddFinalSlashToPath(Drive.DeviceID) + ProductBrandManager.ROOT_DEST))
			{
				text += StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL1");
			}

			if (!UISystemController.SizeCalculationRequired && UISystemController.BackupSize > freeSpace)
			{
				text += StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL6");
			}

			return text;
		}

		private void UpdateSpaceLabel()
		{
			if (UISystemController.SizeCalculationRequired)
			{
				lblSpace.Text = StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL5");
			}
			else if (lstDrives.SelectedItems.Count == 0)
			{
				lblSpace.Text = "";
			}
			else
			{
				long freeSpace = Convert.ToInt64(((LogicalDrive)lstDrives.SelectedItems[0].Tag).FreeSpace);
				if (UISystemController.BackupSize > freeSpace)
				{
					lblSpace.Text = StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL4");
				}
				else
				{
					// An empty plan on a full drive takes nothing.
					lblSpace.Text = string.Format(StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_LABEL3"), freeSpace == 0 ? 0 : (int)Math.Ceiling(UISystemController.BackupSize * 100.0 / freeSpace));
				}
			}
		}

		private void lstDrives_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSpaceLabel();
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			LoadDrives();
			UpdateSpaceLabel();
		}

		/// <summary>
		/// Runs on a worker thread with copies of the plan's include and exclude lists.
		/// </summary>
		private void bgwSize_DoWork(object sender, DoWorkEventArgs e)
		{
			List<string>[] lists = (List<string>[])e.Argument;
			long size = 0;
			foreach (string include in lists[0])
			{
				size += GetFolderSize(new DirectoryInfo(include), lists[1]);
			}
			e.Result = size;
		}

		/// <summary>
		/// The size of the files in Folder and below. Excluded folders are left out, and so are
		/// links to folders, which can lead back into the tree. A folder that cannot be read
		/// counts for what was read of it.
		/// </summary>
		private long GetFolderSize(DirectoryInfo Folder, List<string> ExcludeList)
		{
			long size = 0;
			if (ExcludeList.Contains(PathTools.PreparePath(Folder.FullName)))
			{
				return 0;
			}

			try
			{
				foreach (FileInfo file in Folder.GetFiles())
				{
					size += file.Length;
				}
				foreach (DirectoryInfo subFolder in Folder.GetDirectories())
				{
					if ((subFolder.Attributes & FileAttributes.ReparsePoint) == 0)
					{
						size += GetFolderSize(subFolder, ExcludeList);
					}
				}
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("SetupWizardBackupDestinationOptionsControl - GetFolderSize - " + Folder.FullName + ": " + ex.Message);
			}
			return size;
		}

		private void bgwSize_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			UISystemController.BackupSize = (long)e.Result;
			UISystemController.SizeCalculationRequired = false;

			foreach (ListViewItem LVI in lstDrives.Items)
			{
				LVI.Text = GetDriveText((LogicalDrive)LVI.Tag);
			}
			UpdateSpaceLabel();
		}

		/// <summary>
		/// True when an included folder holds the backup folder on Drive, or lies inside it.
		/// </summary>
		private bool DriveFolderContainsInclude(LogicalDrive Drive)
		{
			string backupFolder = PathTools.PreparePath(WhCopyUtilities.AddFinalSlashToPath(Drive.DeviceID) + ProductBrandManager.ROOT_DEST);
			foreach (string include in BackupModel.BackupPlan.IncludeList)
			{
				if (include.StartsWith(backupFolder) || backupFolder.StartsWith(include))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This is the last screen, so it returns null once a suitable drive is chosen. FAT
		/// drives cannot keep the versions, and a drive is not suitable when the plan does not
		/// fit on it or includes its backup folder.
		/// </summary>
		public override BaseSetupWizardScreen GetNextScreen()
		{
			if (lstDrives.SelectedItems.Count == 0)
			{
				MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_SELVALIDATIONERROR_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return this;
			}

			LogicalDrive drive = (LogicalDrive)lstDrives.SelectedItems[0].Tag;
			if (drive.FileSystem != null && drive.FileSystem.StartsWith("FAT"))
			{
				MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_NTFSVALIDATIONERROR_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return this;
			}

			if ((!UISystemController.SizeCalculationRequired && UISystemController.BackupSize > Convert.ToInt64(drive.FreeSpace)) || DriveFolderContainsInclude(drive))
			{
				MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPDESTINATIONOPTIONS_GENVALIDATIONERROR_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return this;
			}

			SaveInput();
			return null;
		}

		public override void SaveInput()
		{
			base.SaveInput();

			BackupModel.BackupPlan.Drive = (LogicalDrive)lstDrives.SelectedItems[0].Tag;
		}
	}
}
