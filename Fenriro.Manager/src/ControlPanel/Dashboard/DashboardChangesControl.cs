using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;

namespace Fenriro.Manager.ControlPanel.Dashboard
{
    /// <summary>
    /// The dashboard's "Changed Files Since Last Backup" tab: the changes the engine has seen in
    /// each folder of the plan and not yet backed up, newest first.
    /// </summary>
    public class DashboardChangesControl : UserControl
    {
        /// <summary>
        /// Changes asked for per folder; the Pending Changes page shows them all.
        /// </summary>
        private const int ChangesPerModule = 100;

        private IContainer components = null;
        private ListView lstChanges;
        private ColumnHeader colChange;
        private ColumnHeader colFolder;
        private ColumnHeader colTime;

        public DashboardChangesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Poll is true when the dashboard refreshes itself rather than on the user's request; the
        /// list loads the same either way.
        /// </summary>
        public void LoadDetails(bool Poll)
        {
            List<XMLLogEntry> changes = new List<XMLLogEntry>();
            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                XMLLog log = new XMLLog();
                int total;
                SystemController.SystemController.Instance.GetUniqueNewChanges(module.ModuleName, ChangesPerModule, out total, ref log);
                foreach (XMLLogEntry entry in log.LogEntries)
                {
                    entry.ModuleName = module.ModuleName;
                    changes.Add(entry);
                }
            }
            changes.Sort(delegate(XMLLogEntry a, XMLLogEntry b) { return b.DateTime.CompareTo(a.DateTime); });

            lstChanges.BeginUpdate();
            lstChanges.Items.Clear();
            foreach (XMLLogEntry change in changes)
            {
                // "C:\docs\a.txt" is shown as "Changed a.txt", a folder "C:\docs\new\" as "Created new".
                string name = WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(change.FileName));
                ListViewItem item = lstChanges.Items.Add(change.ChangeType + " " + name);
                item.ToolTipText = change.FileName;
                item.SubItems.Add(change.ModuleName);
                item.SubItems.Add(change.DateTime == DateTime.MinValue ? "" : change.DateTime.ToShortDateString() + " " + change.DateTime.ToShortTimeString());
            }
            lstChanges.EndUpdate();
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
            lstChanges = new ListView();
            colChange = new ColumnHeader();
            colFolder = new ColumnHeader();
            colTime = new ColumnHeader();
            SuspendLayout();
            // 
            // lstChanges
            // 
            lstChanges.BackColor = Color.White;
            lstChanges.BorderStyle = BorderStyle.None;
            lstChanges.Columns.AddRange(new ColumnHeader[] { colChange, colFolder, colTime });
            lstChanges.Dock = DockStyle.Fill;
            lstChanges.FullRowSelect = true;
            lstChanges.Name = "lstChanges";
            lstChanges.ShowItemToolTips = true;
            lstChanges.TabIndex = 0;
            lstChanges.View = View.Details;
            // 
            // colChange
            // 
            colChange.Text = "Change";
            colChange.Width = 330;
            // 
            // colFolder
            // 
            colFolder.Text = "Backup folder";
            colFolder.Width = 130;
            // 
            // colTime
            // 
            colTime.Text = "When";
            colTime.Width = 130;
            // 
            // DashboardChangesControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lstChanges);
            Name = "DashboardChangesControl";
            Size = new Size(613, 314);
            ResumeLayout(false);
        }
    }
}
