/*
 * Draws a bar chart of TotalChanges for the successful backups of the folder picked in cmbModules.
 * The backups list is the state shared by LoadChart, which fills it, and OnPaint, which draws it.
 * The constructor fills the combo box, whose selection change loads the first chart, and then
 * subscribes to the singleton's SnapshotFinished event. That event reloads the chart on the UI
 * thread through BeginInvoke. UnregisterSystemControllerEventHandlers must be called before the
 * control is discarded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;

namespace Fenriro.Manager.ControlPanel.KPIs
{
    /// <summary>
    /// The dashboard's trend chart: the files changed by each of the last successful backups of
    /// the folder picked in its list, oldest on the left. It draws itself again after each backup.
    /// </summary>
    public class TrendKPI : UserControl
    {
        private delegate void LoadChartDelegate(bool Reload);

        private const int Backups = 10;

        private IContainer components = null;
        private Label lblTitle;
        private ComboBox cmbModules;
        private List<XMLResults> backups = new List<XMLResults>();

        public TrendKPI()
        {
            InitializeComponent();
            // LoadModuleList sets SelectedIndex, and the resulting SelectedIndexChanged calls
            // LoadChart(true), so the constructor makes no LoadChart call of its own.
            LoadModuleList();
            RegisterSystemControllerEventHandlers();
        }

        private void RegisterSystemControllerEventHandlers()
        {
            SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_SnapshotFinished);
        }

        public void UnregisterSystemControllerEventHandlers()
        {
            SystemController.SystemController.Instance.SnapshotFinished -= new ModuleEventHandler(Instance_SnapshotFinished);
        }

        /// <summary>
        /// The system controller raises its events off the UI thread.
        /// </summary>
        private void Instance_SnapshotFinished(object sender, string ModuleName)
        {
            if (IsHandleCreated)
            {
                // BeginInvoke needs a window handle, so events that arrive before the handle
                // exists are dropped.
                BeginInvoke(new LoadChartDelegate(LoadChart), new object[] { true });
            }
        }

        /// <summary>
        /// Fills the list with the folders of the plan; the folder picked before stays picked
        /// while it is still there, else the first is.
        /// </summary>
        public void LoadModuleList()
        {
            // The picked name is read before Clear, because clearing the items also drops the
            // selection.
            string selected = cmbModules.Text;
            cmbModules.Items.Clear();
            foreach (string name in SystemController.SystemController.Instance.GetModuleNames())
            {
                cmbModules.Items.Add(name);
            }

            // IndexOf gives -1 when the old name is gone. The first folder then takes its place.
            // With no folders at all the index stays -1 and nothing is picked.
            int index = cmbModules.Items.IndexOf(selected);
            if (index < 0 && cmbModules.Items.Count > 0)
            {
                index = 0;
            }
            cmbModules.SelectedIndex = index;
        }

        /// <summary>
        /// Reload reads the picked folder's backups from the system controller again; otherwise
        /// the chart is only drawn again.
        /// </summary>
        public void LoadChart(bool Reload)
        {
            if (Reload)
            {
                backups.Clear();
                if (cmbModules.SelectedItem != null)
                {
                    XMLResultsCollection results;
                    // Backups is passed as the count. Only SUCCESS results are kept below, so
                    // failed backups get no bar.
                    SystemController.SystemController.Instance.GetSnapshotList(out results, cmbModules.SelectedItem.ToString(), Backups);
                    foreach (XMLResults result in results.ResultsList)
                    {
                        if (result.SnapshotResult == Definitions.OperationResults.SUCCESS)
                        {
                            backups.Add(result);
                        }
                    }
                }
            }
            Invalidate();
        }

        private void cmbModules_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadChart(true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // The chart sits 10 px below the combo box with 10 px margins at the sides. The 40 px
            // taken from the height leave room for the date labels under the bars.
            Rectangle chart = new Rectangle(10, cmbModules.Bottom + 10, Width - 20, Height - cmbModules.Bottom - 40);
            if (chart.Width <= 0 || chart.Height <= 0)
            {
                return;
            }
            if (backups.Count == 0)
            {
                g.DrawString("No backups yet.", Font, Brushes.DimGray, chart.Left, chart.Top);
                return;
            }

            // most starts at 1, so a run of zero-change backups draws zero-height bars instead of
            // dividing by zero.
            int most = 1;
            foreach (XMLResults backup in backups)
            {
                most = Math.Max(most, backup.TotalChanges);
            }

            // Each backup gets an equal slot; a bar's height is its changes against the most.
            int slot = chart.Width / Backups;
            for (int i = 0; i < backups.Count; i++)
            {
                // The long cast keeps height times changes from overflowing int. For a chart 121
                // px high, 50 changes and a most of 200, the bar is 121 * 50 / 200 = 30 px.
                int height = (int)((long)chart.Height * backups[i].TotalChanges / most);
                // For a chart 351 px wide, slot is 351 / 10 = 35. Bar i then starts 35 * i + 2 px
                // in and is 31 px wide, leaving a 4 px gap between bars.
                Rectangle bar = new Rectangle(chart.Left + i * slot + 2, chart.Bottom - height, slot - 4, height);
                g.FillRectangle(Brushes.SteelBlue, bar);
                g.DrawString(backups[i].TotalChanges.ToString(), Font, Brushes.DimGray, bar.Left, bar.Top - Font.Height);
                // The date under each bar is printed as day/month.
                g.DrawString(backups[i].SnapshotTime.ToString("d/M"), Font, Brushes.DimGray, bar.Left, chart.Bottom + 4);
            }
            // A baseline is drawn along the chart's bottom under all bars.
            g.DrawLine(Pens.DarkGray, chart.Left, chart.Bottom, chart.Right, chart.Bottom);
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
            lblTitle = new Label();
            cmbModules = new ComboBox();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.BackColor = Color.Transparent;
            lblTitle.Font = new Font("Tahoma", 9.75f, FontStyle.Bold);
            lblTitle.ForeColor = Color.DimGray;
            lblTitle.Location = new Point(8, 6);
            lblTitle.Name = "lblTitle";
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Changed files per backup";
            // 
            // cmbModules
            // 
            cmbModules.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cmbModules.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbModules.Location = new Point(220, 4);
            cmbModules.Name = "cmbModules";
            cmbModules.Size = new Size(140, 21);
            cmbModules.TabIndex = 1;
            cmbModules.SelectedIndexChanged += new EventHandler(cmbModules_SelectedIndexChanged);
            // 
            // TrendKPI
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lblTitle);
            Controls.Add(cmbModules);
            DoubleBuffered = true;
            Name = "TrendKPI";
            ResizeRedraw = true;
            Size = new Size(371, 201);
            ResumeLayout(false);
        }
    }
}
