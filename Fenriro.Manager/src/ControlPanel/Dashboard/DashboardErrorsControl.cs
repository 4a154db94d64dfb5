/*
 * Gathers every error message the system controller holds for each module, orders them, and
 * rebuilds a details list of message, module name and time.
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
    /// The dashboard's "Errors Since Last Backup" tab: the error messages the engine keeps for
    /// each folder of the plan, newest first.
    /// </summary>
    public class DashboardErrorsControl : UserControl
    {
        private IContainer components = null;
        private ListView lstErrors;
        private ColumnHeader colMessage;
        private ColumnHeader colFolder;
        private ColumnHeader colTime;

        public DashboardErrorsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Poll is true when the dashboard refreshes itself rather than on the user's request; the
        /// list loads the same either way.
        /// </summary>
        public void LoadDetails(bool Poll)
        {
            List<ModuleError> errors = new List<ModuleError>();
            // Each message is keyed by its time stamp. The module name and time are kept with it
            // so rows from different modules can be ordered together.
            foreach (XMLModule module in SystemController.SystemController.Instance.GetModuleList())
            {
                foreach (KeyValuePair<DateTime, string> message in SystemController.SystemController.Instance.GetErrorMessages(module.ModuleName))
                {
                    errors.Add(new ModuleError(module.ModuleName, message.Value, message.Key));
                }
            }
            // The list shows the reverse of ModuleError's own sort order.
            errors.Sort();
            errors.Reverse();

            lstErrors.BeginUpdate();
            // Clearing between BeginUpdate and EndUpdate replaces all rows in one repaint, so
            // repeated loads never stack old errors on new ones.
            lstErrors.Items.Clear();
            foreach (ModuleError error in errors)
            {
                ListViewItem item = lstErrors.Items.Add(error.ErrorMessage);
                item.SubItems.Add(error.ModuleName);
                // Uses the short date and short time of the current culture, so seconds are not
                // shown.
                item.SubItems.Add(error.TimeStamp.ToShortDateString() + " " + error.TimeStamp.ToShortTimeString());
            }
            lstErrors.EndUpdate();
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
            lstErrors = new ListView();
            colMessage = new ColumnHeader();
            colFolder = new ColumnHeader();
            colTime = new ColumnHeader();
            SuspendLayout();
            // 
            // lstErrors
            // 
            lstErrors.BackColor = Color.White;
            lstErrors.BorderStyle = BorderStyle.None;
            lstErrors.Columns.AddRange(new ColumnHeader[] { colMessage, colFolder, colTime });
            lstErrors.Dock = DockStyle.Fill;
            lstErrors.FullRowSelect = true;
            lstErrors.Name = "lstErrors";
            lstErrors.TabIndex = 0;
            lstErrors.View = View.Details;
            // 
            // colMessage
            // 
            colMessage.Text = "Error";
            colMessage.Width = 330;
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
            // DashboardErrorsControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lstErrors);
            Name = "DashboardErrorsControl";
            Size = new Size(613, 314);
            ResumeLayout(false);
        }
    }
}
