/*
 * Shows, after a restore, one list row per entry of SnapshotErrors, giving the path and a reason.
 * The constructor fills the list right after InitializeComponent builds the controls, so the rows
 * are there before the form is shown. OK is both the accept and the cancel button, so Enter and
 * Esc both close it.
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
    /// Lists the files a restore skipped, each with its reason: the engine's description, or the
    /// title of its file warning code when the description is empty.
    /// </summary>
    public class frmWhRestoreSkippedFilesDialogBox : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ListView lstFiles;
        private ColumnHeader colFile;
        private ColumnHeader colReason;
        private Panel pnlBottom;
        private Button btnOK;

        public frmWhRestoreSkippedFilesDialogBox(XMLErrors Errors)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            foreach (XMLError error in Errors.SnapshotErrors)
            {
                // A null or empty description falls back to the title StatusMessages gives for the
                // error code.
                string reason = String.IsNullOrEmpty(error.Description) ? StatusMessages.TranslateFileWarning(error.ErrorCode).ErrorTitle : error.Description;
                lstFiles.Items.Add(new ListViewItem(new string[] { error.Path, reason }));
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
            lblMessage = new Label();
            lstFiles = new ListView();
            colFile = new ColumnHeader();
            colReason = new ColumnHeader();
            pnlBottom = new Panel();
            btnOK = new Button();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(596, 32);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "The restore has finished, but these files were not restored:";
            // 
            // lstFiles
            // 
            lstFiles.Columns.AddRange(new ColumnHeader[] { colFile, colReason });
            lstFiles.FullRowSelect = true;
            lstFiles.Location = new Point(12, 48);
            lstFiles.Name = "lstFiles";
            lstFiles.Size = new Size(596, 212);
            lstFiles.TabIndex = 1;
            lstFiles.View = View.Details;
            // 
            // colFile
            // 
            colFile.Text = "File";
            colFile.Width = 340;
            // 
            // colReason
            // 
            colReason.Text = "Reason";
            colReason.Width = 250;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 272);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(620, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(523, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // frmWhRestoreSkippedFilesDialogBox
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnOK;
            ClientSize = new Size(620, 312);
            Controls.Add(lstFiles);
            Controls.Add(lblMessage);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhRestoreSkippedFilesDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Some files were not restored";
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
