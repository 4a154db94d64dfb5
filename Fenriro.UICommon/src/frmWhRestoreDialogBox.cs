/*
 * Collects where a restore goes and which options apply, either for items picked in a browser or
 * for one file or folder. Both constructors fill originalPath and itemName. The DestinationPath
 * getter later combines those with the radio choice and the typed folder. The caller reads the
 * properties after the dialog closes with OK. Switching the radio buttons and typing in the folder
 * box both run one handler, which keeps the box, Browse and OK enabled in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.UICommon.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Asks where a restore goes and how. For one item DestinationPath is the item's new full
    /// path (its original path, or the chosen folder plus its name); for several items it is the
    /// folder they go into (their original parent folder, or the chosen folder), and the caller
    /// adds each item's name.
    /// </summary>
    public class frmWhRestoreDialogBox : Form
    {
        private IContainer components = null;
        private Label lblWhat;
        private RadioButton rdoOriginal;
        private RadioButton rdoOther;
        private TextBox txtDestination;
        private Button btnBrowse;
        private CheckBox chkOverwrite;
        private CheckBox chkCleanRestore;
        private CheckBox chkEmail;
        private Panel pnlBottom;
        private Button btnOK;
        private Button btnCancel;
        private FolderBrowserDialog dlgFolder;
        /// <summary>
        /// What "original location" returns: the item's own path for one item, or the first item's
        /// parent folder for several.
        /// </summary>
        private string originalPath = "";
        // The name added to a chosen folder; empty when several items are restored.
        private string itemName = "";

        public string DestinationPath
        {
            get
            {
                if (rdoOriginal.Checked)
                {
                    return originalPath;
                }
                // With several items itemName stays empty, so the folder is returned as typed and
                // the caller appends each name. With one item, the chosen folder gets a final
                // slash and the item's name, e.g. folder D:\Restore and item Docs.
                return (itemName == "") ? txtDestination.Text : WhCopyUtilities.AddFinalSlashToPath(txtDestination.Text) + itemName;
            }
        }

        public bool CleanRestore
        {
            get { return chkCleanRestore.Checked; }
        }

        public bool Overwrite
        {
            get { return chkOverwrite.Checked; }
        }

        public bool SendFilesByEmail
        {
            get { return chkEmail.Checked; }
        }

        /// <summary>
        /// For the items chosen in the browser. Clean restore is offered only when a folder is
        /// among them.
        /// </summary>
        public frmWhRestoreDialogBox(List<XMLRestoreParameters> RestoreParameters)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            // Clean restore is enabled as soon as any one item is a folder; a list of files only
            // leaves it disabled.
            bool hasFolder = false;
            foreach (XMLRestoreParameters restoreParameters in RestoreParameters)
            {
                if (!restoreParameters.IsFile) hasFolder = true;
            }
            chkCleanRestore.Enabled = hasFolder;
            if (RestoreParameters.Count == 1)
            {
                SetItem(RestoreParameters[0].RestorePath, "");
            }
            else
            {
                // Only the first item's path sets the parent folder, so all items are taken to
                // share it. The final slash is removed first, so a folder path ending in a slash
                // yields its parent rather than itself.
                originalPath = WhCopyUtilities.PathGetDirectoryName(WhCopyUtilities.RemoveFinalSlashFromPath(RestoreParameters[0].RestorePath));
                lblWhat.Text = "Restore " + RestoreParameters.Count.ToString() + " items from " + originalPath;
            }
        }

        /// <summary>
        /// For one file or folder; FileName is empty for a folder.
        /// </summary>
        public frmWhRestoreDialogBox(string SourcePath, string RestorePath, string FileName)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            // An empty FileName marks a folder, the only case where clean restore is offered.
            chkCleanRestore.Enabled = (FileName == "");
            SetItem(RestorePath, FileName);
        }

        private void SetItem(string RestorePath, string FileName)
        {
            originalPath = RestorePath;
            // Removing the final slash lets a folder path give its own name instead of an empty
            // one.
            itemName = WhCopyUtilities.PathGetFileName(WhCopyUtilities.RemoveFinalSlashFromPath(RestorePath));
            // A file is labelled by its name, a folder by its full restore path.
            lblWhat.Text = "Restore " + ((FileName != "") ? FileName : RestorePath);
        }

        private void rdoOther_CheckedChanged(object sender, EventArgs e)
        {
            txtDestination.Enabled = rdoOther.Checked;
            btnBrowse.Enabled = rdoOther.Checked;
            // OK starts enabled because rdoOriginal is checked at start. It is disabled only while
            // "other" is chosen and the box is empty. TextChanged is wired here too, so typing a
            // folder re-enables it.
            btnOK.Enabled = rdoOriginal.Checked || txtDestination.Text != "";
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            if (dlgFolder.ShowDialog(this) == DialogResult.OK)
            {
                // A cancelled folder dialog leaves the typed destination unchanged.
                txtDestination.Text = dlgFolder.SelectedPath;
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
            lblWhat = new Label();
            rdoOriginal = new RadioButton();
            rdoOther = new RadioButton();
            txtDestination = new TextBox();
            btnBrowse = new Button();
            chkOverwrite = new CheckBox();
            chkCleanRestore = new CheckBox();
            chkEmail = new CheckBox();
            pnlBottom = new Panel();
            btnOK = new Button();
            btnCancel = new Button();
            dlgFolder = new FolderBrowserDialog();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblWhat
            // 
            lblWhat.AutoEllipsis = true;
            lblWhat.Font = new Font("Tahoma", 9f, FontStyle.Bold);
            lblWhat.Location = new Point(12, 12);
            lblWhat.Name = "lblWhat";
            lblWhat.Size = new Size(456, 18);
            lblWhat.TabIndex = 0;
            // 
            // rdoOriginal
            // 
            rdoOriginal.AutoSize = true;
            rdoOriginal.Checked = true;
            rdoOriginal.Location = new Point(15, 40);
            rdoOriginal.Name = "rdoOriginal";
            rdoOriginal.Size = new Size(200, 17);
            rdoOriginal.TabIndex = 1;
            rdoOriginal.TabStop = true;
            rdoOriginal.Text = "Restore to the original location";
            rdoOriginal.UseVisualStyleBackColor = true;
            // 
            // rdoOther
            // 
            rdoOther.AutoSize = true;
            rdoOther.Location = new Point(15, 63);
            rdoOther.Name = "rdoOther";
            rdoOther.Size = new Size(200, 17);
            rdoOther.TabIndex = 2;
            rdoOther.Text = "Restore into this folder:";
            rdoOther.UseVisualStyleBackColor = true;
            rdoOther.CheckedChanged += new EventHandler(rdoOther_CheckedChanged);
            // 
            // txtDestination
            // 
            txtDestination.Enabled = false;
            txtDestination.Location = new Point(33, 86);
            txtDestination.Name = "txtDestination";
            txtDestination.Size = new Size(344, 20);
            txtDestination.TabIndex = 3;
            txtDestination.TextChanged += new EventHandler(rdoOther_CheckedChanged);
            // 
            // btnBrowse
            // 
            btnBrowse.Enabled = false;
            btnBrowse.Location = new Point(383, 84);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(85, 23);
            btnBrowse.TabIndex = 4;
            btnBrowse.Text = "Browse...";
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);
            // 
            // chkOverwrite
            // 
            chkOverwrite.AutoSize = true;
            chkOverwrite.Location = new Point(15, 120);
            chkOverwrite.Name = "chkOverwrite";
            chkOverwrite.Size = new Size(250, 17);
            chkOverwrite.TabIndex = 5;
            chkOverwrite.Text = "Overwrite files that are already there";
            chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // chkCleanRestore
            // 
            chkCleanRestore.AutoSize = true;
            chkCleanRestore.Location = new Point(15, 143);
            chkCleanRestore.Name = "chkCleanRestore";
            chkCleanRestore.Size = new Size(250, 17);
            chkCleanRestore.TabIndex = 6;
            chkCleanRestore.Text = "Clean restore (remove files the backup does not hold)";
            chkCleanRestore.UseVisualStyleBackColor = true;
            // 
            // chkEmail
            // 
            chkEmail.AutoSize = true;
            chkEmail.Location = new Point(15, 166);
            chkEmail.Name = "chkEmail";
            chkEmail.Size = new Size(250, 17);
            chkEmail.TabIndex = 7;
            chkEmail.Text = "Also send the restored files by email";
            chkEmail.UseVisualStyleBackColor = true;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Controls.Add(btnCancel);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 196);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 8;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(292, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "Restore";
            btnOK.UseVisualStyleBackColor = true;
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
            // frmWhRestoreDialogBox
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(480, 236);
            Controls.Add(lblWhat);
            Controls.Add(rdoOriginal);
            Controls.Add(rdoOther);
            Controls.Add(txtDestination);
            Controls.Add(btnBrowse);
            Controls.Add(chkOverwrite);
            Controls.Add(chkCleanRestore);
            Controls.Add(chkEmail);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhRestoreDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Restore";
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
