/*
 * Gathers the recent backups of every folder from the system controller into one list, sorts it
 * newest first and shows one row per backup with its time, folder, result, change count and error
 * count. LoadDetails rebuilds the whole list on each call. Each row keeps its XMLResults in Tag,
 * and the double-click handler passes that object to frmChangedFilesForBackup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;

namespace Fenriro.Manager.ControlPanel.Dashboard
{
    /// <summary>
    /// The dashboard's "Latest Backups" tab: the last backups of every folder in the plan, newest
    /// first. A double click opens the files that backup changed.
    /// </summary>
    public class DashboardHistoryControl : UserControl
    {
        /// <summary>
        /// Successful backups asked for per folder; failed ones in between come with them.
        /// </summary>
        private const int BackupsPerModule = 10;

        private IContainer components = null;
        private ListView lstHistory;
        private ColumnHeader colTime;
        private ColumnHeader colFolder;
        private ColumnHeader colResult;
        private ColumnHeader colChanges;
        private ColumnHeader colErrors;

        public DashboardHistoryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Poll is true when the dashboard refreshes itself rather than on the user's request; the
        /// list loads the same either way.
        /// </summary>
        public void LoadDetails(bool Poll)
        {
            // Results from all folders are gathered before sorting, so rows of different folders
            // are interleaved by time rather than grouped by folder.
            List<XMLResults> backups = new List<XMLResults>();
            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                XMLResultsCollection results;
                // GetSnapshotList returns its results through the out parameter, and that folder's
                // whole ResultsList is appended.
                SystemController.SystemController.Instance.GetSnapshotList(out results, module.ModuleName, BackupsPerModule);
                backups.AddRange(results.ResultsList);
            }
            // Comparing b to a gives descending order: a 10:00 backup comes before a 09:00 one.
            // List.Sort is not stable, so backups with equal times may appear in either order.
            backups.Sort(delegate(XMLResults a, XMLResults b) { return b.SnapshotTime.CompareTo(a.SnapshotTime); });

            // BeginUpdate and EndUpdate stop the list from repainting once per added row during
            // the rebuild.
            lstHistory.BeginUpdate();
            lstHistory.Items.Clear();
            foreach (XMLResults backup in backups)
            {
                ListViewItem item = lstHistory.Items.Add(backup.SnapshotTime.ToLongDateString() + " " + backup.SnapshotTime.ToShortTimeString());
                // The double-click handler reads this Tag back to find which backup the row stands
                // for.
                item.Tag = backup;
                item.SubItems.Add(backup.ModuleName);
                // Any result other than SUCCESS shows as Failed in red, whatever its error count.
                // Only a successful backup with errors shows as warnings in orange. Sub-items must
                // be added in the column order time, folder, result, changes, errors.
                if (backup.SnapshotResult != Definitions.OperationResults.SUCCESS)
                {
                    item.SubItems.Add("Failed");
                    item.ForeColor = Color.Red;
                }
                else if (backup.TotalErrors > 0)
                {
                    item.SubItems.Add("Completed with warnings");
                    item.ForeColor = Color.DarkOrange;
                }
                else
                {
                    item.SubItems.Add("Completed");
                }
                item.SubItems.Add(backup.TotalChanges.ToString());
                item.SubItems.Add(backup.TotalErrors.ToString());
            }
            lstHistory.EndUpdate();
        }

        private void lstHistory_DoubleClick(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one item is selected. The check covers a double click
            // that leaves nothing selected.
            if (lstHistory.SelectedItems.Count == 1)
            {
                frmChangedFilesForBackup form = new frmChangedFilesForBackup((XMLResults)lstHistory.SelectedItems[0].Tag);
                // Show with the owning form opens the window modeless, and it stays above the
                // control panel.
                form.Show(this.FindForm());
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
            lstHistory = new ListView();
            colTime = new ColumnHeader();
            colFolder = new ColumnHeader();
            colResult = new ColumnHeader();
            colChanges = new ColumnHeader();
            colErrors = new ColumnHeader();
            SuspendLayout();
            // 
            // lstHistory
            // 
            lstHistory.BackColor = Color.White;
            lstHistory.BorderStyle = BorderStyle.None;
            lstHistory.Columns.AddRange(new ColumnHeader[] { colTime, colFolder, colResult, colChanges, colErrors });
            lstHistory.Dock = DockStyle.Fill;
            lstHistory.FullRowSelect = true;
            lstHistory.MultiSelect = false;
            lstHistory.Name = "lstHistory";
            lstHistory.TabIndex = 0;
            lstHistory.View = View.Details;
            lstHistory.DoubleClick += new EventHandler(lstHistory_DoubleClick);
            // 
            // colTime
            // 
            colTime.Text = "Backup";
            colTime.Width = 200;
            // 
            // colFolder
            // 
            colFolder.Text = "Backup folder";
            colFolder.Width = 130;
            // 
            // colResult
            // 
            colResult.Text = "Result";
            colResult.Width = 140;
            // 
            // colChanges
            // 
            colChanges.Text = "Changes";
            colChanges.Width = 65;
            // 
            // colErrors
            // 
            colErrors.Text = "Errors";
            colErrors.Width = 55;
            // 
            // DashboardHistoryControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lstHistory);
            Name = "DashboardHistoryControl";
            Size = new Size(613, 314);
            ResumeLayout(false);
        }
    }
}
