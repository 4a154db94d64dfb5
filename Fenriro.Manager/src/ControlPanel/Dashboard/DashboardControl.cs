/*
 * Loads the dashboard on request: two KPI charts and four tab-page detail controls, each chosen by
 * its own flag, then shows or hides a warning banner from the count of failed files that the
 * system controller reports. Layout is suspended while all of this loads, so the children lay out
 * once at the end. Reload refreshes only the tab details. Clicking the banner gathers each
 * module's most recent snapshot that has errors and opens a warnings form with them. ModuleError
 * pairs a module name and message with a timestamp and sorts by that timestamp.
 */
using System;
using System.Windows.Forms;
using Fenriro.Manager.ControlPanel.KPIs;
using Fenriro.Common;
using System.Collections.Generic;
using Fenriro.SystemController;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel.Dashboard
{
	/// <summary>
	/// Summary description for DashboardControl.
	/// </summary>
    public partial class DashboardControl : MainControlBase
	{
        public DashboardControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Panel for the BackupDriveKPI to resize
			this.backupDriveKPI1.ParentSplitContainer = splKPIs;
		}


		#region Load Functioanlity
		/// <summary>
		/// Main load method for the dashboard
		/// </summary>
        public void LoadDashboard(bool LoadHistory, bool LoadSyncHistory, bool LoadChanges, bool LoadErrors, bool LoadKPIs, bool Poll)
		{
            // Every container suspended here is resumed at the end of the method. For splKPIs,
            // only its two panels are suspended, not the container itself.
            this.SuspendLayout();

            this.splMain.SuspendLayout();
            this.splMain.Panel1.SuspendLayout();
            this.splMain.Panel2.SuspendLayout();

            this.splKPIs.Panel1.SuspendLayout();
            this.splKPIs.Panel2.SuspendLayout();

            this.tabMain.SuspendLayout();
			
			// The flags are independent. Poll is passed to each details control unchanged, but it
			// does not reach the KPI charts.
			if(LoadHistory)
			{
				this.dashboardHistoryControl1.LoadDetails(Poll);
			}
            if (LoadSyncHistory)
            {
                this.dashboardSyncHistoryControl1.LoadDetails(Poll);
            }
			if(LoadChanges)
			{
                this.dashboardChangesControl1.LoadDetails(Poll);
			}
			if(LoadErrors)
			{
				this.dashboardErrorsControl1.LoadDetails(Poll);
			}
			if(LoadKPIs)
			{
				// The charts always get true, whatever Poll is.
				this.backupDriveKPI1.LoadChart(true);
				this.trendKPI1.LoadChart(true);
			}

            // Check for warnings on error backups
            try
            {
                // If this call throws, the catch below leaves the banner visible or hidden as it
                // was.
                int numErrors = SystemController.SystemController.Instance.GetNumberOfWarnings();
                if (numErrors > 0)
                {
                    pnlWarnings.Visible = true;
                    // For example, 1 gives "Failed to backup 1 file during...", and 3 gives
                    // "Failed to backup 3 files during...".
                    lblWarnings.Text = "Failed to backup " + numErrors + " " + ((numErrors == 1) ? "file" : "files") + " during the last backup (click here for further details...)";
                }
                else
                    pnlWarnings.Visible = false;
            }
            catch { } // Not that important, no need to spin if an error occurs

            // Panels resume before their containers, and the control itself resumes last.
            this.splMain.Panel1.ResumeLayout();
            this.splMain.Panel2.ResumeLayout();
            this.splKPIs.Panel1.ResumeLayout();
            this.splKPIs.Panel2.ResumeLayout();
            this.tabMain.ResumeLayout();
            this.splMain.ResumeLayout();

            this.ResumeLayout();
		}
		#endregion

		#region Public Methods
        public override void Reload()
        {
            base.Reload();
            // KPIs and Poll are both false here, so the charts are not reloaded on a plain reload.
            LoadDashboard(true, true, true, true, false, false);
        }

        public void ReloadTrendKPIModuleList()
        {
            if (trendKPI1 != null)
                trendKPI1.LoadModuleList();
        }

        public override void UnregisterSystemControllerEventHandlers()
        {
            if (backupDriveKPI1 != null)
                backupDriveKPI1.UnregisterSystemControllerEventHandlers();

            if (trendKPI1 != null)
                trendKPI1.UnregisterSystemControllerEventHandlers();
        }
		#endregion

        private void lblWarnings_Click(object sender, EventArgs e)
        {
            // Get the error list
            List<XMLResults> errorList = new List<XMLResults>();
            XMLResultsCollection results;
            // Requests one snapshot per module. The snapshot is kept only if its first result has
            // at least one error.
            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                results = null;
                SystemController.SystemController.Instance.GetSnapshotList(out results, module.ModuleName, 1);

                if (results.ResultsList.Count > 0 && results.ResultsList[0].TotalErrors > 0)
                    errorList.Add(results.ResultsList[0]);
            }

            // The form opens only when some module had errors. It is shown modeless, with this
            // control as its owner.
            if (errorList.Count > 0)
            {
                frmBackupWarnings frm = new frmBackupWarnings(errorList);
                frm.Show(this);
            }
        }



    }

    #region Nested Classes
    public class ModuleError : IComparable<ModuleError>
    {
        #region Public
        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }
        #endregion

        #region Private
        private string moduleName = "";
        private string errorMessage = "";
        private DateTime timeStamp;
        #endregion

        #region Constructors
        public ModuleError(string ModuleName, string ErrorMessage, DateTime TimeStamp)
        {
            moduleName = ModuleName;
            errorMessage = ErrorMessage;
            timeStamp = TimeStamp;
        }
        #endregion

        #region Implementation of IComparable

        /// <summary>
        /// Orders ascending by TimeStamp only. Module name and message are ignored, so two errors
        /// with the same time compare as 0.
        /// </summary>
        public int CompareTo(ModuleError other)
        {
            if (this.TimeStamp > other.TimeStamp)
            {
                return 1;
            }
            else if (this.TimeStamp < other.TimeStamp)
            {
                return -1;
            }

            return 0;
        }
        #endregion
    }
    #endregion
}
