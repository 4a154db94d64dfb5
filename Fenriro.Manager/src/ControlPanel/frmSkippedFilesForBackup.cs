using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fenriro.Common;
using Fenriro.UICommon;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Lists the files one backup could not take, from that backup's error file, each with its
    /// reason: the engine's description, or the title of its file warning code when that is empty.
    /// </summary>
    public class frmSkippedFilesForBackup : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ListView lstFiles;
        private ColumnHeader colFile;
        private ColumnHeader colReason;
        private Button btnClose;

        public frmSkippedFilesForBackup(XMLResults Snapshot)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;

            lblMessage.Text = String.Format(lblMessage.Text, Snapshot.SnapshotTime.ToLongDateString() + " " + Snapshot.SnapshotTime.ToShortTimeString());

            XMLErrors errors = new XMLErrors();
            if (XMLErrorsFile.GetDocument(ref errors, Snapshot.ModuleName, Snapshot.SnapshotTime) == Definitions.ReturnResult.Success)
            {
                foreach (XMLError error in errors.SnapshotErrors)
                {
                    // The same errors the changed files list marks: those with a path.
                    if (error.Path != "")
                    {
                        string reason = String.IsNullOrEmpty(error.Description) ? StatusMessages.TranslateFileWarning(error.ErrorCode).ErrorTitle : error.Description;
                        // As there, a source path wins, and an "a|b" path shows its first part.
                        string path = String.IsNullOrEmpty(error.SourcePath) ? error.Path.Split('|')[0] : error.SourcePath;
                        lstFiles.Items.Add(new ListViewItem(new string[] { path, reason }));
                    }
                }
            }
            else
            {
                UILogProvider.WriteToLog("frmSkippedFilesForBackup - No error file for " + Snapshot.ModuleName + " at " + Snapshot.SnapshotTime);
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
            btnClose = new Button();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(596, 18);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "These files were not backed up on {0}:";
            // 
            // lstFiles
            // 
            lstFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lstFiles.Columns.AddRange(new ColumnHeader[] { colFile, colReason });
            lstFiles.FullRowSelect = true;
            lstFiles.Location = new Point(12, 36);
            lstFiles.Name = "lstFiles";
            lstFiles.Size = new Size(596, 260);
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
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Location = new Point(523, 306);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(85, 23);
            btnClose.TabIndex = 2;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += new EventHandler(btnClose_Click);
            // 
            // frmSkippedFilesForBackup
            // 
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnClose;
            ClientSize = new Size(620, 341);
            Controls.Add(lblMessage);
            Controls.Add(lstFiles);
            Controls.Add(btnClose);
            MinimizeBox = false;
            Name = "frmSkippedFilesForBackup";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Files not backed up";
            ResumeLayout(false);
        }

        /// <summary>
        /// The form is opened with Show, so the button closes it itself.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
