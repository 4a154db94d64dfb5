/*
 * Shows a wait box while a file is restored and listens to both restore-finished events through
 * one handler. That handler hands the work to OpenRestoredFile on the form's thread.
 * OpenRestoredFile judges success only by whether the file now exists at the given path. It then
 * opens the file with its program and closes, or reports the problem and leaves Close to the user.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Shown, not modal, while a backed-up file is restored to a temporary path for opening. When
    /// the system controller reports the restore finished it opens the file there with its
    /// program and closes; a file that did not arrive is reported instead.
    /// </summary>
    public class frmWhRestoreBeforeOpeningDialogBox : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ProgressBar prgWait;
        private Panel pnlBottom;
        private Button btnClose;
        private string filePath;

        public frmWhRestoreBeforeOpeningDialogBox(string FilePath)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            filePath = FilePath;
            lblMessage.Text = "Restoring " + WhCopyUtilities.PathGetFileName(FilePath) + " to a temporary folder. It opens when the restore has finished.";
            Fenriro.SystemController.SystemController.Instance.FinishedRestore += new ModuleEventHandler(Instance_FinishedRestore);
            // Both events share one handler, so a restore that had errors still opens the file if
            // it arrived. The module name is ignored, so a finished restore of any module triggers
            // the handler.
            Fenriro.SystemController.SystemController.Instance.FinishedRestoreWithErrors += new ModuleEventHandler(Instance_FinishedRestore);
        }

        /// <summary>
        /// Raised on the controller's thread, so the work is passed to the form's thread.
        /// </summary>
        private void Instance_FinishedRestore(object sender, string ModuleName)
        {
            // BeginInvoke needs a live window handle, so nothing is queued before the handle
            // exists or after the form is disposed.
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new MethodInvoker(OpenRestoredFile));
            }
        }

        private void OpenRestoredFile()
        {
            // The marquee stops moving so that the bar no longer suggests work in progress.
            prgWait.Style = ProgressBarStyle.Blocks;
            if (File.Exists(filePath))
            {
                try
                {
                    // Process.Start on a file path opens the file with the program associated with
                    // its type. If no association exists it throws, and the catch reports that.
                    Process.Start(filePath);
                    Close();
                    return;
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("frmWhRestoreBeforeOpeningDialogBox - Cannot open " + filePath);
                    UILogProvider.WriteToLog(ex.Message);
                    lblMessage.Text = "The file was restored to " + filePath + ", but it could not be opened.";
                    return;
                }
            }
            // Reached when the file is missing after the event, whatever the event reported.
            lblMessage.Text = "The file could not be restored to " + filePath + ".";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Fenriro.SystemController.SystemController.Instance.FinishedRestore -= new ModuleEventHandler(Instance_FinishedRestore);
                Fenriro.SystemController.SystemController.Instance.FinishedRestoreWithErrors -= new ModuleEventHandler(Instance_FinishedRestore);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblMessage = new Label();
            prgWait = new ProgressBar();
            pnlBottom = new Panel();
            btnClose = new Button();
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
            // prgWait
            // 
            prgWait.Location = new Point(12, 68);
            prgWait.MarqueeAnimationSpeed = 50;
            prgWait.Name = "prgWait";
            prgWait.Size = new Size(456, 16);
            prgWait.Style = ProgressBarStyle.Marquee;
            prgWait.TabIndex = 1;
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
            btnClose.Location = new Point(383, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(85, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += new EventHandler(delegate(object sender, EventArgs e) { Close(); });
            // 
            // frmWhRestoreBeforeOpeningDialogBox
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnClose;
            ClientSize = new Size(480, 136);
            Controls.Add(lblMessage);
            Controls.Add(prgWait);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhRestoreBeforeOpeningDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Opening backed-up file";
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
