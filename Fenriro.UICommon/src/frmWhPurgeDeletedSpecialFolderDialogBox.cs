/*
 * Deletes one backup folder on a background worker while a marquee bar runs. DoWork puts the
 * result of WhCopyUtilities.Win32DeleteDirectory into e.Result. The completion handler runs back
 * on the form's thread and either closes the box with OK or shows the failure and enables Close.
 * Close is the only way out, because the control box is hidden.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.UICommon.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Deletes the backup folder of a special folder that is no longer backed up (one the system
    /// controller lists in GetDeadSpecialFolders), after the caller has asked the user. The work
    /// starts when the box is shown and runs on a worker; the box closes with OK when the folder
    /// is gone and otherwise says so and waits to be closed.
    /// </summary>
    public class frmWhPurgeDeletedSpecialFolderDialogBox : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ProgressBar prgDelete;
        private Panel pnlBottom;
        private Button btnClose;
        private BackgroundWorker bgwDelete;
        private string folderPath;

        public frmWhPurgeDeletedSpecialFolderDialogBox(string FolderPath)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            folderPath = FolderPath;
            lblMessage.Text = "Deleting " + FolderPath + " from the backup drive...";
        }

        private void frmWhPurgeDeletedSpecialFolderDialogBox_Shown(object sender, EventArgs e)
        {
            // Starting here means the box is already on screen when the work begins. Shown is
            // raised only on the first display, so the worker is never started while busy.
            bgwDelete.RunWorkerAsync();
        }

        private void bgwDelete_DoWork(object sender, DoWorkEventArgs e)
        {
            UILogProvider.WriteToLog("Deleting removed special folder: " + folderPath);
            e.Result = WhCopyUtilities.Win32DeleteDirectory(folderPath);
        }

        private void bgwDelete_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception in DoWork arrives in e.Error, and reading Result would then throw, so
            // Error is checked first. Any result other than SUCCESS counts as a partial delete.
            if (e.Error == null && (Definitions.ReturnResult)e.Result == Definitions.ReturnResult.SUCCESS)
            {
                DialogResult = DialogResult.OK;
                return;
            }
            UILogProvider.WriteToLog("Cannot delete removed special folder completely: " + folderPath);
            prgDelete.Visible = false;
            lblMessage.Text = folderPath + " could not be deleted completely; some of it is still on the backup drive.";
            // Close returns Cancel through its DialogResult, so the caller gets OK only when the
            // folder was removed completely.
            btnClose.Enabled = true;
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
            lblMessage = new Label();
            prgDelete = new ProgressBar();
            pnlBottom = new Panel();
            btnClose = new Button();
            bgwDelete = new BackgroundWorker();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(456, 48);
            lblMessage.TabIndex = 0;
            // 
            // prgDelete
            // 
            prgDelete.Location = new Point(12, 68);
            prgDelete.MarqueeAnimationSpeed = 50;
            prgDelete.Name = "prgDelete";
            prgDelete.Size = new Size(456, 16);
            prgDelete.Style = ProgressBarStyle.Marquee;
            prgDelete.TabIndex = 1;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 96);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Enabled = false;
            btnClose.Location = new Point(383, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(85, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // bgwDelete
            // 
            bgwDelete.DoWork += new DoWorkEventHandler(bgwDelete_DoWork);
            bgwDelete.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwDelete_RunWorkerCompleted);
            // 
            // frmWhPurgeDeletedSpecialFolderDialogBox
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(480, 136);
            ControlBox = false;
            Controls.Add(lblMessage);
            Controls.Add(prgDelete);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhPurgeDeletedSpecialFolderDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Delete backup";
            Shown += new EventHandler(frmWhPurgeDeletedSpecialFolderDialogBox_Shown);
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
