using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.SetupWizard
{
	/// <summary>
	/// The first-run setup wizard. It shows one screen at a time: what to back up (the whole
	/// profile, or folders chosen by hand), then the backup drive. On OK the plan the screens
	/// filled in is given to the system controller; the manager starts the first backups once
	/// ShowDialog returns OK.
	/// </summary>
	public class frmSetupWizard : Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Panel pnlScreen;
		private System.Windows.Forms.Panel pnlButtons;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnCancel;

		private SetupWizardBackupSource setupWizardBackupSource;
		private SetupWizardBackupSourceOptionsControl setupWizardBackupSourceOptionsControl;
		private SetupWizardBackupDestinationOptionsControl setupWizardBackupDestinationOptionsControl;
		private BaseSetupWizardScreen currentScreen = null;
		private Stack<BaseSetupWizardScreen> previousScreens = new Stack<BaseSetupWizardScreen>();
		private bool reusingXMLMaster = false;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The screens that are not shown are not among the form's controls, so they are
				// disposed here.
				setupWizardBackupSource.Dispose();
				setupWizardBackupSourceOptionsControl.Dispose();
				setupWizardBackupDestinationOptionsControl.Dispose();
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.pnlTop = new System.Windows.Forms.Panel();
			this.lblTitle = new System.Windows.Forms.Label();
			this.pnlScreen = new System.Windows.Forms.Panel();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlTop.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.White;
			this.pnlTop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pnlTop.Controls.Add(this.lblTitle);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(784, 60);
			this.pnlTop.TabIndex = 0;
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.BackColor = System.Drawing.Color.Transparent;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
			this.lblTitle.ForeColor = System.Drawing.Color.Black;
			this.lblTitle.Location = new System.Drawing.Point(12, 20);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(0, 22);
			this.lblTitle.TabIndex = 0;
			// 
			// pnlScreen
			// 
			this.pnlScreen.BackColor = System.Drawing.Color.White;
			this.pnlScreen.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlScreen.Location = new System.Drawing.Point(0, 60);
			this.pnlScreen.Name = "pnlScreen";
			this.pnlScreen.Size = new System.Drawing.Size(784, 434);
			this.pnlScreen.TabIndex = 1;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnBack);
			this.pnlButtons.Controls.Add(this.btnNext);
			this.pnlButtons.Controls.Add(this.btnCancel);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 494);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(784, 48);
			this.pnlButtons.TabIndex = 2;
			// 
			// btnBack
			// 
			this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBack.Enabled = false;
			this.btnBack.Location = new System.Drawing.Point(526, 12);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(80, 25);
			this.btnBack.TabIndex = 0;
			this.btnBack.Text = "< Back";
			this.btnBack.UseVisualStyleBackColor = true;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNext.Location = new System.Drawing.Point(610, 12);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(80, 25);
			this.btnNext.TabIndex = 1;
			this.btnNext.Text = "Next >";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(694, 12);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 25);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// frmSetupWizard
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(784, 542);
			this.Controls.Add(this.pnlScreen);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.pnlTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSetupWizard";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSetupWizard_FormClosing);
			this.pnlTop.ResumeLayout(false);
			this.pnlTop.PerformLayout();
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		public frmSetupWizard()
		{
			InitializeComponent();
			this.Icon = ProductBrandManager.ProductIcon;
			this.pnlTop.BackgroundImage = ProductBrandManager.Banner;
			this.Text = ProductBrandManager.ProductName + " Setup Wizard";

			// Each run starts from an empty plan.
			BackupModel.BackupPlan = new BackupModel();

			setupWizardBackupSource = new SetupWizardBackupSource(this);
			setupWizardBackupSourceOptionsControl = new SetupWizardBackupSourceOptionsControl(this);
			setupWizardBackupDestinationOptionsControl = new SetupWizardBackupDestinationOptionsControl(this);

			DisplayControl(setupWizardBackupSource);
		}

		/// <summary>
		/// True when the wizard took back a profile from an earlier installation instead of making
		/// a new plan. None of the present screens does that, so it stays false.
		/// </summary>
		public bool ReusingXMLMaster
		{
			get { return reusingXMLMaster; }
		}

		public SetupWizardBackupSource SetupWizardBackupSource
		{
			get { return setupWizardBackupSource; }
		}

		public SetupWizardBackupSourceOptionsControl SetupWizardBackupSourceOptionsControl
		{
			get { return setupWizardBackupSourceOptionsControl; }
		}

		public SetupWizardBackupDestinationOptionsControl SetupWizardBackupDestinationOptionsControl
		{
			get { return setupWizardBackupDestinationOptionsControl; }
		}

		/// <summary>
		/// Puts Screen in place of the current screen. The backup drive screen is the last, so
		/// Next reads OK there.
		/// </summary>
		private void DisplayControl(BaseSetupWizardScreen Screen)
		{
			pnlScreen.Controls.Clear();
			Screen.Dock = DockStyle.Fill;
			pnlScreen.Controls.Add(Screen);
			currentScreen = Screen;

			btnBack.Enabled = previousScreens.Count > 0;
			if (Screen == setupWizardBackupDestinationOptionsControl)
			{
				lblTitle.Text = "Where would you like to back up your files to?";
				btnNext.Text = "OK";
			}
			else
			{
				lblTitle.Text = "What would you like to back up?";
				btnNext.Text = "Next >";
			}

			Screen.DisplayControl();
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			BaseSetupWizardScreen nextScreen = currentScreen.GetNextScreen();

			// The screen refused its input and has said why.
			if (nextScreen == currentScreen)
			{
				return;
			}

			if (nextScreen == null)
			{
				if (SaveBackupPlan())
				{
					this.DialogResult = DialogResult.OK;
				}
				return;
			}

			previousScreens.Push(currentScreen);
			DisplayControl(nextScreen);
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			DisplayControl(previousScreens.Pop());
		}

		/// <summary>
		/// Gives the plan to the system controller: first the drive, with a new user folder on it,
		/// then the plan's modules in one batch (the drive cannot be changed while additions are
		/// pending). The modules are left stopped; the manager starts them. Returns false, with
		/// the message shown, when a step fails, so the wizard stays open.
		/// </summary>
		private bool SaveBackupPlan()
		{
			MessageEventArgs message = null;
			LogicalDrive drive = BackupModel.BackupPlan.Drive;
			string processID;
			string processName;

			try
			{
				Fenriro.SystemController.SystemController.Instance.GenerateNewUserData(out processID, out processName);
			}
			catch (Exception ex)
			{
				UILogProvider.WriteToLog("frmSetupWizard - SaveBackupPlan - Cannot read the user account name: " + ex.Message);
				processID = "";
				processName = "";
			}
			if (processName == null || processName == "")
			{
				MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE1"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			if (Directory.Exists(Fenriro.SystemController.SystemController.Instance.BuildNewDestinationPath(drive.DeviceID, "", processID, processName, "")))
			{
				MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE2"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_ERRORMESSAGE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			if (Fenriro.SystemController.SystemController.Instance.ModifyHardwareDetails(processID, processName, "", drive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK, drive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE, "", drive, 0, out message) == Definitions.ReturnResult.FAILURE)
			{
				frmWhDialogBox f = new frmWhDialogBox(message);
				f.ShowDialog(this);
				f.Dispose();
				return false;
			}

			for (int i = 0; i < BackupModel.BackupPlan.Modules.Count; i++)
			{
				XMLModule module = BackupModel.BackupPlan.Modules[i];
				// The batch is submitted with the last module.
				if (Fenriro.SystemController.SystemController.Instance.AddModule(ref module, i == BackupModel.BackupPlan.Modules.Count - 1, out message) == Definitions.ReturnResult.FAILURE)
				{
					frmWhDialogBox f = new frmWhDialogBox(message);
					f.ShowDialog(this);
					f.Dispose();
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Leaving before the first setup is done leaves the computer unprotected, so the user is
		/// asked to confirm.
		/// </summary>
		private void frmSetupWizard_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.DialogResult != DialogResult.OK && Fenriro.SystemController.SystemController.Instance.IsFirstRun())
			{
				if (MessageBox.Show(this, StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE5_MESSAGE"), StatusMessages.GetMessageString("SETUPWIZARDBACKUPSOURCEOPTIONS_MESSAGE5_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
				{
					e.Cancel = true;
				}
			}
		}
	}
}
