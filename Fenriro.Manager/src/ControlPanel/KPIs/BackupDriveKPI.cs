/*
 * Paints the chosen backup drive's name and a used/free pie in OnPaint from four fields: name,
 * connected flag, size and free space. LoadChart refreshes these fields. The system controller's
 * drive-connected, drive-disconnected and snapshot-finished events are marshalled to the UI thread
 * and call LoadChart(true). LoadChart also folds away the first panel of ParentSplitContainer
 * while no drive name is set. The handlers are attached in the constructor to the controller
 * singleton, so UnregisterSystemControllerEventHandlers must be called before the control is
 * discarded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;

namespace Fenriro.Manager.ControlPanel.KPIs
{
    /// <summary>
    /// The dashboard's chart of the backup drive: its name, and a pie of its used and free space.
    /// It draws itself again when the drive comes or goes and after each backup.
    /// </summary>
    public class BackupDriveKPI : UserControl
    {
        private delegate void LoadChartDelegate(bool Reload);

        private IContainer components = null;
        private Font titleFont;

        private SplitContainer parentSplitContainer = null;

        /// <summary>
        /// The split container whose first panel holds this chart; the panel is folded away while
        /// no backup drive is chosen.
        /// </summary>
        public SplitContainer ParentSplitContainer
        {
            get { return parentSplitContainer; }
            set { parentSplitContainer = value; }
        }

        private string driveName = "";
        private bool connected = false;
        private long size = 0;
        private long freeSpace = 0;

        public BackupDriveKPI()
        {
            InitializeComponent();
            RegisterSystemControllerEventHandlers();
        }

        private void RegisterSystemControllerEventHandlers()
        {
            // Connecting and disconnecting the drive share one handler, because both only reload
            // the chart.
            SystemController.SystemController.Instance.ChosenDriveConnected += new DriveEventHandler(Instance_DriveChanged);
            SystemController.SystemController.Instance.ChosenDriveDisconnected += new DriveEventHandler(Instance_DriveChanged);
            SystemController.SystemController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_SnapshotFinished);
        }

        public void UnregisterSystemControllerEventHandlers()
        {
            // Removing with a new delegate works because delegates with the same target and method
            // compare equal.
            SystemController.SystemController.Instance.ChosenDriveConnected -= new DriveEventHandler(Instance_DriveChanged);
            SystemController.SystemController.Instance.ChosenDriveDisconnected -= new DriveEventHandler(Instance_DriveChanged);
            SystemController.SystemController.Instance.SnapshotFinished -= new ModuleEventHandler(Instance_SnapshotFinished);
        }

        private void Instance_DriveChanged(object sender, DriveEventArgs e)
        {
            LoadChart_ThreadSafe();
        }

        private void Instance_SnapshotFinished(object sender, string ModuleName)
        {
            LoadChart_ThreadSafe();
        }

        /// <summary>
        /// The system controller raises its events off the UI thread.
        /// </summary>
        private void LoadChart_ThreadSafe()
        {
            // BeginInvoke needs a window handle. Events that arrive before the handle exists are
            // dropped, and the chart keeps what it last loaded.
            if (IsHandleCreated)
            {
                // BeginInvoke does not wait, so the controller's thread is not held up while the
                // chart repaints.
                BeginInvoke(new LoadChartDelegate(LoadChart), new object[] { true });
            }
        }

        /// <summary>
        /// Reload reads the drive from the system controller again; otherwise the chart is only
        /// drawn again.
        /// </summary>
        public void LoadChart(bool Reload)
        {
            if (Reload)
            {
                LogicalDrive drive = new LogicalDrive();
                MessageEventArgs message;
                // The drive counts as connected only when GetChosenDrive returns SUCCESS. The name
                // is read either way, so a chosen drive that is unplugged still shows its name.
                connected = SystemController.SystemController.Instance.GetChosenDrive(ref drive, out message) == Definitions.ReturnResult.SUCCESS;
                driveName = SystemController.SystemController.Instance.ChosenDriveName();
                // The sizes are reset before parsing, so a drive that is not connected paints as
                // not connected. TryParse also leaves 0 for text it cannot read, which again
                // paints as not connected.
                size = 0;
                freeSpace = 0;
                if (connected)
                {
                    long.TryParse(drive.Size, out size);
                    long.TryParse(drive.FreeSpace, out freeSpace);
                }
            }

            if (parentSplitContainer != null)
            {
                // An empty or null name means no drive is chosen, and the panel holding this chart
                // collapses. The chart is still invalidated afterwards.
                parentSplitContainer.Panel1Collapsed = (driveName == null || driveName == "");
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.DrawString("Backup Drive", titleFont, Brushes.DimGray, 8, 6);
            g.DrawString(driveName, Font, Brushes.Black, 8, 28);
            // The size check also keeps the division by size further down from dividing by zero.
            if (!connected || size <= 0)
            {
                g.DrawString("Your Backup Drive is not connected.", Font, Brushes.Red, 8, 48);
                return;
            }

            // The pie starts at y 50 and the free-space line sits below it, hence the 96 px taken
            // from the height. For the default 245 by 201 size the diameter is Math.Min(225, 105)
            // = 105.
            int diameter = Math.Min(Width - 20, Height - 96);
            if (diameter <= 0)
            {
                return;
            }
            Rectangle pie = new Rectangle((Width - diameter) / 2, 50, diameter, diameter);
            // For a 500 GB drive with 125 GB free the used part is 270 degrees, from the top.
            float used = 360f * (size - freeSpace) / size;
            // -90 degrees puts the start at twelve o'clock, and GDI+ sweeps clockwise. The free
            // part starts where the used part ends.
            g.FillPie(Brushes.SteelBlue, pie, -90f, used);
            g.FillPie(Brushes.LightGray, pie, -90f + used, 360f - used);
            g.DrawString(FormatSize(freeSpace) + " free of " + FormatSize(size), Font, Brushes.DimGray, 8, pie.Bottom + 8);
        }

        private static string FormatSize(long Bytes)
        {
            // 1073741824 is 2 to the 30th, so 536870912000 bytes prints as "500.0 GB".
            return (Bytes / 1073741824.0).ToString("0.0") + " GB";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // titleFont is created in InitializeComponent and is not held by components, so it
                // is disposed here.
                titleFont.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            titleFont = new Font("Tahoma", 9.75f, FontStyle.Bold);
            SuspendLayout();
            // 
            // BackupDriveKPI
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            DoubleBuffered = true;
            Name = "BackupDriveKPI";
            ResizeRedraw = true;
            Size = new Size(245, 201);
            ResumeLayout(false);
        }
    }
}
