using System;
using System.Windows.Forms;

namespace Fenriro.Manager.SetupWizard
{
	/// <summary>
	/// One screen of the setup wizard. The wizard calls DisplayControl each time the screen is
	/// shown, and GetNextScreen when Next is pressed; a screen writes its choices into
	/// BackupModel.BackupPlan in SaveInput. lblMessage is the hint line at the foot of the screen.
	/// </summary>
	public class BaseSetupWizardScreen : UserControl
	{
		protected System.Windows.Forms.Label lblMessage;

		private frmSetupWizard wizard;

		public BaseSetupWizardScreen(frmSetupWizard Wizard)
		{
			wizard = Wizard;
			InitializeComponent();
		}

		protected frmSetupWizard Wizard
		{
			get { return wizard; }
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblMessage.ForeColor = System.Drawing.Color.DimGray;
			this.lblMessage.Location = new System.Drawing.Point(3, 410);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(445, 13);
			this.lblMessage.TabIndex = 0;
			// 
			// BaseSetupWizardScreen
			// 
			this.Controls.Add(this.lblMessage);
			this.Name = "BaseSetupWizardScreen";
			this.Size = new System.Drawing.Size(784, 434);
			this.ResumeLayout(false);
		}

		public virtual void DisplayControl()
		{
		}

		public virtual void SaveInput()
		{
		}

		/// <summary>
		/// The screen that follows this one, or null when this is the last screen and the wizard
		/// is to finish. A screen whose input is not complete tells the user why and returns
		/// itself, so the wizard stays where it is.
		/// </summary>
		public virtual BaseSetupWizardScreen GetNextScreen()
		{
			return null;
		}
	}
}
