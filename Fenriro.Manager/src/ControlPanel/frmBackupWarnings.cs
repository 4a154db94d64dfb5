/*
 * Lists the errors saved with each backup it is given. For each XMLResults it reads an XMLErrors
 * document through XMLErrorsFile.GetDocument by folder name and snapshot time, then adds one row
 * per error with its path, description, folder and backup time. The list is built once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// The files the last backups could not back up, opened from the dashboard's warning banner:
    /// one row per error kept with each backup, with the file and the reason.
    /// </summary>
    public class frmBackupWarnings : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ListView lstWarnings;
        private ColumnHeader colFile;
        private ColumnHeader colReason;
        private ColumnHeader colFolder;
        private ColumnHeader colTime;
        private Panel pnlBottom;
        private Button btnClose;

        public frmBackupWarnings(List<XMLResults> Backups)
        {
            InitializeComponent();

            this.Icon = ProductBrandManager.ProductIcon;
            this.Text = ProductBrandManager.ProductName + " - Files not backed up";

            foreach (XMLResults backup in Backups)
            {
                XMLErrors errors = new XMLErrors();
                // A backup whose errors document cannot be read is skipped without a message, so
                // the list may be partial or empty.
                if (XMLErrorsFile.GetDocument(ref errors, backup.ModuleName, backup.SnapshotTime) != Definitions.ReturnResult.SUCCESS)
                {
                    continue;
                }

                foreach (XMLError error in errors.SnapshotErrors)
                {
                    // Sub-items follow the column order file, reason, folder, time.
                    ListViewItem item = lstWarnings.Items.Add(error.Path);
                    item.SubItems.Add(error.Description);
                    item.SubItems.Add(backup.ModuleName);
                    item.SubItems.Add(backup.SnapshotTime.ToShortDateString() + " " + backup.SnapshotTime.ToShortTimeString());
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // btnClose is also the form's CancelButton, so Escape closes the window the same way.
            Close();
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
            lstWarnings = new ListView();
            colFile = new ColumnHeader();
            colReason = new ColumnHeader();
            colFolder = new ColumnHeader();
            colTime = new ColumnHeader();
            pnlBottom = new Panel();
            btnClose = new Button();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Dock = DockStyle.Top;
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Name = "lblMessage";
            lblMessage.Padding = new Padding(8, 8, 8, 0);
            lblMessage.Size = new Size(640, 44);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "These files could not be backed up during the last backup. They will be tried again at the next backup.";
            // 
            // lstWarnings
            // 
            lstWarnings.Columns.AddRange(new ColumnHeader[] { colFile, colReason, colFolder, colTime });
            lstWarnings.Dock = DockStyle.Fill;
            lstWarnings.FullRowSelect = true;
            lstWarnings.Name = "lstWarnings";
            lstWarnings.TabIndex = 1;
            lstWarnings.View = View.Details;
            // 
            // colFile
            // 
            colFile.Text = "File";
            colFile.Width = 260;
            // 
            // colReason
            // 
            colReason.Text = "Reason";
            colReason.Width = 200;
            // 
            // colFolder
            // 
            colFolder.Text = "Backup folder";
            colFolder.Width = 90;
            // 
            // colTime
            // 
            colTime.Text = "Backup";
            colTime.Width = 110;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(680, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(592, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(80, 25);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.Click += new EventHandler(btnClose_Click);
            // 
            // frmBackupWarnings
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(680, 400);
            Controls.Add(lstWarnings);
            Controls.Add(pnlBottom);
            Controls.Add(lblMessage);
            Name = "frmBackupWarnings";
            StartPosition = FormStartPosition.CenterParent;
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
