/*
 * Shows the engine's progress through two paths. The controller's snapshot and restore progress
 * events fill the labels and the bar through BeginInvoke. A one-second timer polls IsAnyModuleBusy
 * and turns the busy state into the two switch events. Only the timer changes the idle flag; the
 * progress handler writes the controls whatever that flag says. Dispose removes the handlers that
 * the constructor added.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.SystemController;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Shows what the engine is doing: the module, the file being written and a progress bar.
    /// Once a second it asks the system controller whether any module is busy and raises
    /// SwitchedFromIdle when work starts and SwitchedToIdle when all is idle again (never while
    /// AlwaysShow is set), so its host can show and hide itself.
    /// </summary>
    public class ProgressPanelControl : UserControl
    {
        public event EventHandler SwitchedFromIdle;
        public event EventHandler SwitchedToIdle;

        private IContainer components;
        private Label lblStatus;
        private Label lblFile;
        private ProgressBar prgProgress;
        private Timer tmrPoll;
        /// <summary>
        /// Starts true, so the first tick that finds a module busy raises SwitchedFromIdle once;
        /// the flag goes back to true only through the second branch below.
        /// </summary>
        private bool idle = true;
        private bool alwaysShow = false;

        public bool AlwaysShow
        {
            get { return alwaysShow; }
            set { alwaysShow = value; }
        }

        public ProgressPanelControl()
        {
            InitializeComponent();
            Fenriro.SystemController.SystemController.Instance.SnapshotProgressChanged += new ProgressEventHandler(Instance_ProgressChanged);
            Fenriro.SystemController.SystemController.Instance.RestoreProgressChanged += new ProgressEventHandler(Instance_ProgressChanged);
        }

        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            // A Windows Forms timer ticks on the UI thread, so this handler can reset the controls
            // directly, without BeginInvoke.
            bool busy = Fenriro.SystemController.SystemController.Instance.IsAnyModuleBusy();
            if (busy && idle)
            {
                idle = false;
                if (SwitchedFromIdle != null)
                {
                    SwitchedFromIdle(this, new EventArgs());
                }
            }
            else if (!busy && !idle && !alwaysShow)
            {
                // When AlwaysShow is set, this branch is skipped and the panel keeps its last
                // text. The switch to idle then happens on the first tick after AlwaysShow is
                // cleared, if nothing is busy by then.
                idle = true;
                lblStatus.Text = "Idle";
                lblFile.Text = "";
                prgProgress.Value = 0;
                if (SwitchedToIdle != null)
                {
                    SwitchedToIdle(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Raised on the controller's threads, so the labels are set through BeginInvoke.
        /// </summary>
        private void Instance_ProgressChanged(object sender, ProgressEventArgs e)
        {
            // BeginInvoke needs a window handle, so updates that arrive before the handle exists
            // or after disposal are dropped.
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            // The bar value is Progress * 100 / Total. For example, Progress 30 of Total 120 gives
            // 25. A Total of 0 shows 0, and results above 100, the bar's default maximum, are
            // capped.
            BeginInvoke(new MethodInvoker(delegate
            {
                lblStatus.Text = e.ModuleName;
                lblFile.Text = TextTools.GetReverseEllipsis(e.WritingFile, lblFile.Width, lblFile.Font);
                // Progress and Total count files; the bar shows their ratio in percent.
                prgProgress.Value = (e.Total > 0) ? (int)Math.Min(100, e.Progress * 100 / e.Total) : 0;
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Fenriro.SystemController.SystemController.Instance.SnapshotProgressChanged -= new ProgressEventHandler(Instance_ProgressChanged);
                Fenriro.SystemController.SystemController.Instance.RestoreProgressChanged -= new ProgressEventHandler(Instance_ProgressChanged);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            lblStatus = new Label();
            lblFile = new Label();
            prgProgress = new ProgressBar();
            tmrPoll = new Timer(components);
            SuspendLayout();
            // 
            // lblStatus
            // 
            lblStatus.AutoEllipsis = true;
            lblStatus.BackColor = Color.Transparent;
            lblStatus.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            lblStatus.Location = new Point(8, 6);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(258, 16);
            lblStatus.TabIndex = 0;
            lblStatus.Text = "Idle";
            // 
            // lblFile
            // 
            lblFile.BackColor = Color.Transparent;
            lblFile.ForeColor = Color.DimGray;
            lblFile.Location = new Point(8, 24);
            lblFile.Name = "lblFile";
            lblFile.Size = new Size(258, 16);
            lblFile.TabIndex = 1;
            // 
            // prgProgress
            // 
            prgProgress.Location = new Point(8, 46);
            prgProgress.Name = "prgProgress";
            prgProgress.Size = new Size(258, 16);
            prgProgress.TabIndex = 2;
            // 
            // tmrPoll
            // 
            tmrPoll.Enabled = true;
            tmrPoll.Interval = 1000;
            tmrPoll.Tick += new EventHandler(tmrPoll_Tick);
            // 
            // ProgressPanelControl
            // 
            Controls.Add(prgProgress);
            Controls.Add(lblFile);
            Controls.Add(lblStatus);
            Name = "ProgressPanelControl";
            Size = new Size(274, 75);
            ResumeLayout(false);
        }
    }
}
