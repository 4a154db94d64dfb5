/*
 * Reads from the system controller the description of the 2nd backup drive, the time and place of
 * the last successful copy to it, and the list of files that copy could not take. It writes these
 * into a label and a list. LoadDetails rebuilds both on every call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Fenriro.Manager.ControlPanel.Dashboard
{
    /// <summary>
    /// The dashboard's "2nd Backup Drive History" tab: when the backups were last copied to the
    /// 2nd backup drive, and the files that copy could not take.
    /// </summary>
    public class DashboardSyncHistoryControl : UserControl
    {
        private IContainer components = null;
        private Label lblLastCopy;
        private ListView lstErrors;
        private ColumnHeader colError;

        public DashboardSyncHistoryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Poll is true when the dashboard refreshes itself rather than on the user's request; the
        /// tab loads the same either way.
        /// </summary>
        public void LoadDetails(bool Poll)
        {
            // The list is cleared first, so the early return for a missing drive leaves it empty
            // instead of showing stale errors.
            lstErrors.Items.Clear();
            string drive = SystemController.SystemController.Instance.GetRedundantDriveDescription();
            if (drive == null || drive == "")
            {
                lblLastCopy.Text = "No 2nd Backup Drive has been set up.";
                return;
            }

            string destination;
            DateTime lastCopy = SystemController.SystemController.Instance.SyncGetLastSuccess(out destination);
            // DateTime.MinValue is taken to mean no copy has succeeded yet.
            if (lastCopy == DateTime.MinValue)
            {
                lblLastCopy.Text = "Your backups have not been copied to your 2nd Backup Drive (" + drive + ") yet.";
            }
            else
            {
                // The destination reported with the last copy is shown when it is not empty.
                // Otherwise the drive description is shown.
                lblLastCopy.Text = "Your backups were last copied to your 2nd Backup Drive (" + (destination == "" ? drive : destination) + ") on "
                    + lastCopy.ToLongDateString() + " at " + lastCopy.ToShortTimeString() + ".";
            }

            // Errors are listed even when no copy has succeeded yet.
            foreach (string error in SystemController.SystemController.Instance.SyncGetErrors())
            {
                lstErrors.Items.Add(error);
            }
        }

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
            lblLastCopy = new Label();
            lstErrors = new ListView();
            colError = new ColumnHeader();
            SuspendLayout();
            // 
            // lblLastCopy
            // 
            lblLastCopy.Dock = DockStyle.Top;
            lblLastCopy.ForeColor = Color.DimGray;
            lblLastCopy.Name = "lblLastCopy";
            lblLastCopy.Padding = new Padding(6, 6, 6, 0);
            lblLastCopy.Size = new Size(613, 40);
            lblLastCopy.TabIndex = 0;
            // 
            // lstErrors
            // 
            lstErrors.BackColor = Color.White;
            lstErrors.BorderStyle = BorderStyle.None;
            lstErrors.Columns.Add(colError);
            lstErrors.Dock = DockStyle.Fill;
            lstErrors.FullRowSelect = true;
            lstErrors.Name = "lstErrors";
            lstErrors.TabIndex = 1;
            lstErrors.View = View.Details;
            // 
            // colError
            // 
            colError.Text = "Not copied to the 2nd Backup Drive";
            colError.Width = 590;
            // 
            // DashboardSyncHistoryControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lstErrors);
            Controls.Add(lblLastCopy);
            Name = "DashboardSyncHistoryControl";
            Size = new Size(613, 314);
            ResumeLayout(false);
        }
    }
}
