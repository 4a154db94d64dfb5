using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Fenriro.Common;
using Fenriro.Manager.Common;

namespace Fenriro.Manager.SetupWizard
{
	/// <summary>
	/// The manual choice of what to back up: the user lists the folders, and they all go into one
	/// module with the settings of the automatic profile module.
	/// </summary>
	public class SetupWizardBackupSourceOptionsControl : BaseSetupWizardScreen
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.ListView lstFolders;
		private System.Windows.Forms.ColumnHeader colFolder;
		private System.Windows.Forms.Button btnRemove;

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
			this.lblInfo = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.lstFolders = new System.Windows.Forms.ListView();
			this.colFolder = new System.Windows.Forms.ColumnHeader();
			this.btnRemove = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Text = "Only the folders in this list, and the folders inside them, will be backed up.";
			// 
			// lblInfo
			// 
			this.lblInfo.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInfo.ForeColor = System.Drawing.Color.DimGray;
			this.lblInfo.Location = new System.Drawing.Point(58, 20);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(665, 17);
			this.lblInfo.TabIndex = 0;
			this.lblInfo.Text = "Choose the folders [%Product Name%] should back up.  Type or browse to a folder and press Add:";
			// 
			// txtFolder
			// 
			this.txtFolder.Font = new System.Drawing.Font("Tahoma", 9F);
			this.txtFolder.Location = new System.Drawing.Point(61, 46);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(494, 22);
			this.txtFolder.TabIndex = 1;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(561, 45);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(78, 25);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "Browse...";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(645, 45);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(78, 25);
			this.btnAdd.TabIndex = 3;
			this.btnAdd.Text = "Add";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// lstFolders
			// 
			this.lstFolders.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.lstFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colFolder});
			this.lstFolders.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lstFolders.FullRowSelect = true;
			this.lstFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstFolders.HideSelection = false;
			this.lstFolders.Location = new System.Drawing.Point(61, 80);
			this.lstFolders.Name = "lstFolders";
			this.lstFolders.Size = new System.Drawing.Size(662, 280);
			this.lstFolders.TabIndex = 4;
			this.lstFolders.UseCompatibleStateImageBehavior = false;
			this.lstFolders.View = System.Windows.Forms.View.Details;
			// 
			// colFolder
			// 
			this.colFolder.Text = "Folder";
			this.colFolder.Width = 640;
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemove.Location = new System.Drawing.Point(645, 366);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(78, 25);
			this.btnRemove.TabIndex = 5;
			this.btnRemove.Text = "Remove";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// SetupWizardBackupSourceOptionsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lstFolders);
			this.Controls.Add(this.btnRemove);
			this.Name = "SetupWizardBackupSourceOptionsControl";
			this.Size = new System.Drawing.Size(784, 434);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public SetupWizardBackupSourceOptionsControl(frmSetupWizard Wizard)
			: base(Wizard)
		{
			InitializeComponent();
			this.lblInfo.Text = this.lblInfo.Text.Replace("[%Product Name%]", ProductBrandManager.ShortProductName);
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.SelectedPath = txtFolder.Text;
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				txtFolder.Text = dialog.SelectedPath;
			}
			dialog.Dispose();
		}

		/// <summary>
		/// A folder is listed only when it exists, and only once.
		/// </summary>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			string path = txtFolder.Text.Trim();
			if (path == "" || !Directory.Exists(path))
			{
				return;
			}

			path = new DirectoryInfo(path).FullName;
			foreach (ListViewItem LVI in lstFolders.Items)
			{
				if (LVI.Tag.ToString() == path)
				{
					return;
				}
			}

			var Item = lstFolders.Items.Add(path);
			Item.Tag = path;
			txtFolder.Text = "";
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			while (lstFolders.SelectedItems.Count > 0)
			{
				lstFolders.SelectedItems[0].Remove();
			}
		}

		/// <summary>
		/// Rebuilds the plan from the list: one module holding every listed folder, with the
		/// default excludes of the automatic setup that lie inside each of them.
		/// </summary>
		public override void SaveInput()
		{
			base.SaveInput();

			BackupModel.BackupPlan.Modules.Clear();
			BackupModel.BackupPlan.IncludeList.Clear();
			BackupModel.BackupPlan.ExcludeList.Clear();

			var module = new XMLModule();
			module.ModuleName = StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_DEFAULTMODULENAME");
			module.UseFSWList = false;
			module.Frequency = Definitions.Frequencies.Continuous;
			module.FrequencyHoursOrMinutes = 1;
			module.Details.ReverseDelta = 5;
			module.Details.ReverseDeltaResetCount = 30;
			if (ProductBrandManager.BrandCode == "LORMEREL")
			{
				module.ShadowCopy = true;
				module.Details.ContinueWithSnapshotFail = true;
				module.Details.TrimSnapshotsSize = 500 * 1024;
			}
			else
			{
				module.ShadowCopy = false;
				module.Details.ContinueWithSnapshotFail = false;
			}

			foreach (ListViewItem LVI in lstFolders.Items)
			{
				XMLInclude Include = new XMLInclude();
				Include.Path = PathTools.PreparePath(LVI.Tag.ToString());
				module.IncludeList.Add(Include);
				BackupModel.BackupPlan.IncludeList.Add(Include.Path);
				SetupWizardBackupSource.RegisterDefaultExcludes(module, Include.Path);
			}

			BackupModel.BackupPlan.Modules.Add(module);

			//Set up the Excludes that we should copy over to the server
			SetupWizardBackupSource.SerializeDefaultExcludes();
		}

		public override BaseSetupWizardScreen GetNextScreen()
		{
			if (lstFolders.Items.Count == 0)
			{
				MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_SELVALIDATIONERROR_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return this;
			}

			SaveInput();

			//Force the script to recalculate size
			UISystemController.SizeCalculationRequired = true;

			return Wizard.SetupWizardBackupDestinationOptionsControl;
		}
	}
}
