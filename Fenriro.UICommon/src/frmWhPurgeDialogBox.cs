/*
 * Asks first, then calls RemoveFileOrFolderCompletely and waits for the controller's FinishedPurge
 * event. The purging flag ties the steps together. It is set before the call, which makes
 * FormClosing refuse to close and lets the event handler act. It is cleared when the call fails at
 * once, or when PurgeFinished runs on the form's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Asks whether the backup of a file or folder may be deleted from the backup drive with all
    /// its versions, and does it through the system controller's RemoveFileOrFolderCompletely.
    /// The box stays open until the controller reports FinishedPurge; it returns OK once the
    /// purge has run (its errors, if any, shown first) and Cancel when it was declined or refused.
    /// </summary>
    public class frmWhPurgeDialogBox : Form
    {
        private IContainer components = null;
        private PictureBox picIcon;
        private Label lblMessage;
        private CheckBox chkExclude;
        private ProgressBar prgPurge;
        private Panel pnlBottom;
        private Button btnOK;
        private Button btnCancel;
        private XMLModule module;
        private string path;
        private bool isFile;
        private bool purging = false;

        public frmWhPurgeDialogBox(XMLModule Module, string PathToSource, bool IsFile)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            module = Module;
            path = PathToSource;
            isFile = IsFile;
            lblMessage.Text = "Delete the backup of " + PathToSource + " from the backup drive, with all its versions?"
                + Environment.NewLine + Environment.NewLine + "This cannot be undone.";
            chkExclude.Text = "Do not back up this " + (IsFile ? "file" : "folder") + " from now on";
            // The handler is attached to the controller's static instance and detached again in
            // Dispose.
            Fenriro.SystemController.SystemController.Instance.FinishedPurge += new EventHandler(Instance_FinishedPurge);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            MessageEventArgs message;
            // The flag is set before the call, so a FinishedPurge raised before the call returns
            // is still acted on. PurgeFinished is queued and runs after this handler ends.
            purging = true;
            btnOK.Enabled = false;
            btnCancel.Enabled = false;
            chkExclude.Visible = false;
            prgPurge.Visible = true;
            lblMessage.Text = "Deleting the backup of " + path + "...";
            // FAILED means no purge started, so the box shows the controller's message and closes
            // with Cancel. Any other result leaves the box open until the event arrives.
            if (Fenriro.SystemController.SystemController.Instance.RemoveFileOrFolderCompletely(module, path, isFile, chkExclude.Checked, out message) == Definitions.ReturnResult.FAILED)
            {
                // The flag is cleared before DialogResult is set below, because FormClosing would
                // otherwise cancel the close.
                purging = false;
                frmWhDialogBox dlg = new frmWhDialogBox(message);
                dlg.ShowDialog(this);
                dlg.Dispose();
                DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Raised on the purge worker's completion, which may be another thread.
        /// </summary>
        private void Instance_FinishedPurge(object sender, EventArgs e)
        {
            if (purging && IsHandleCreated && !IsDisposed)
            {
                // BeginInvoke queues PurgeFinished on the form's thread, where controls and
                // DialogResult may be used.
                BeginInvoke(new MethodInvoker(PurgeFinished));
            }
        }

        private void PurgeFinished()
        {
            purging = false;
            // Errors are read only after the event and are joined one per line into a warning. An
            // empty list skips the warning, and OK is returned either way.
            List<string> errors = Fenriro.SystemController.SystemController.Instance.GetPurgeErrors();
            if (errors.Count > 0)
            {
                MessageBox.Show(this, String.Join(Environment.NewLine, errors.ToArray()), "The backup was not deleted completely", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// While a purge runs, every close is refused, including the close box; Cancel is disabled
        /// at that point as well.
        /// </summary>
        private void frmWhPurgeDialogBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The dialog waits for the purge; its result tells the caller to reload.
            e.Cancel = purging;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Fenriro.SystemController.SystemController.Instance.FinishedPurge -= new EventHandler(Instance_FinishedPurge);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            picIcon = new PictureBox();
            lblMessage = new Label();
            chkExclude = new CheckBox();
            prgPurge = new ProgressBar();
            pnlBottom = new Panel();
            btnOK = new Button();
            btnCancel = new Button();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)picIcon).BeginInit();
            SuspendLayout();
            // 
            // picIcon
            // 
            picIcon.Image = Resources.Warning32;
            picIcon.Location = new Point(12, 12);
            picIcon.Name = "picIcon";
            picIcon.Size = new Size(48, 48);
            picIcon.SizeMode = PictureBoxSizeMode.Zoom;
            picIcon.TabIndex = 0;
            picIcon.TabStop = false;
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(72, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(396, 80);
            lblMessage.TabIndex = 1;
            // 
            // chkExclude
            // 
            chkExclude.AutoSize = true;
            chkExclude.Location = new Point(75, 98);
            chkExclude.Name = "chkExclude";
            chkExclude.Size = new Size(250, 17);
            chkExclude.TabIndex = 2;
            chkExclude.UseVisualStyleBackColor = true;
            // 
            // prgPurge
            // 
            prgPurge.Location = new Point(75, 98);
            prgPurge.MarqueeAnimationSpeed = 50;
            prgPurge.Name = "prgPurge";
            prgPurge.Size = new Size(393, 16);
            prgPurge.Style = ProgressBarStyle.Marquee;
            prgPurge.TabIndex = 3;
            prgPurge.Visible = false;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Controls.Add(btnCancel);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 124);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 4;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.Location = new Point(292, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "Delete";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new EventHandler(btnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(383, 8);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(85, 23);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmWhPurgeDialogBox
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(480, 164);
            Controls.Add(lblMessage);
            Controls.Add(picIcon);
            Controls.Add(chkExclude);
            Controls.Add(prgPurge);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhPurgeDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Delete backup";
            FormClosing += new FormClosingEventHandler(frmWhPurgeDialogBox_FormClosing);
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
