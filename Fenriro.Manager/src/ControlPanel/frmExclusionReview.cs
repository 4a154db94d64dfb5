/*
 * Shows the plan's exclusions in a list, one row per exclusion, and builds two change lists that
 * the caller reads after the dialog closes. Each row's Tag holds its exclusion object, so removing
 * a row can tell which list it belongs to. An exclusion added here and then removed again cancels
 * out. An exclusion from the plan that is removed is recorded in exclusionsToRemove. OK and Cancel
 * only close the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fenriro.Common;
using Fenriro.Manager.Common;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Lists the plan's exclusions: whole folders and file filters. The user may remove any of
    /// them and add file filters. Nothing is changed here: after OK the caller applies
    /// ExclusionsToAdd and ExclusionsToRemove.
    /// </summary>
    public class frmExclusionReview : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ListView lstExclusions;
        private ColumnHeader colFolder;
        private ColumnHeader colFiles;
        private Button btnRemove;
        private Label lblFileFilter;
        private TextBox txtFileFilter;
        private Label lblFolder;
        private TextBox txtFolder;
        private CheckBox chkRecursive;
        private Button btnAdd;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// Exclusions created by btnAdd_Click during this session. None of them came from the
        /// constructor's list.
        /// </summary>
        private List<XMLExclude> exclusionsToAdd = new List<XMLExclude>();
        /// <summary>
        /// Exclusions from the constructor's list whose rows the user deleted. An exclusion added
        /// in this session never ends up here.
        /// </summary>
        private List<XMLExclude> exclusionsToRemove = new List<XMLExclude>();

        /// <summary>
        /// File exclusions the user added. Each has a FileFilter; Path is "" for everywhere.
        /// </summary>
        public List<XMLExclude> ExclusionsToAdd
        {
            get { return exclusionsToAdd; }
        }

        /// <summary>
        /// The exclusions, from the list given, that the user removed.
        /// </summary>
        public List<XMLExclude> ExclusionsToRemove
        {
            get { return exclusionsToRemove; }
        }

        public frmExclusionReview(List<XMLExclude> Exclusions)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;

            foreach (XMLExclude exclusion in Exclusions)
            {
                AddItem(exclusion);
            }
        }

        private void AddItem(XMLExclude Exclusion)
        {
            // An empty Path means the exclusion applies in every folder.
            string folder = Exclusion.Path == "" ? "(everywhere)" : Exclusion.Path;
            // With Path "/data/x/", FileFilter "*.tmp" and Recursive set, the row reads "*.tmp
            // (and in subfolders)". The subfolder note is left off when Path is "", even if
            // Recursive is set. An empty filter shows the folder as wholly excluded.
            string files = String.IsNullOrEmpty(Exclusion.FileFilter) ? "(the whole folder)" : Exclusion.FileFilter + (Exclusion.Path != "" && Exclusion.Recursive ? " (and in subfolders)" : "");
            ListViewItem item = lstExclusions.Items.Add(new ListViewItem(new string[] { folder, files }));
            // btnRemove_Click uses this Tag to map the row back to the same object it holds in its
            // lists.
            item.Tag = Exclusion;
        }

        /// <summary>
        /// An exclusion added in this dialog is simply taken back; one of the plan's is marked for
        /// removal.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            // The selection is copied to an array first because removing rows changes
            // SelectedItems while the loop would still be walking it.
            ListViewItem[] selected = new ListViewItem[lstExclusions.SelectedItems.Count];
            lstExclusions.SelectedItems.CopyTo(selected, 0);
            foreach (ListViewItem item in selected)
            {
                XMLExclude exclusion = (XMLExclude)item.Tag;
                // List.Remove returns false when the exclusion was not added in this dialog. In
                // that case it came from the plan and is marked for removal instead.
                if (!exclusionsToAdd.Remove(exclusion))
                {
                    exclusionsToRemove.Add(exclusion);
                }
                lstExclusions.Items.Remove(item);
            }
        }

        /// <summary>
        /// Adds a file filter such as "*.tmp", in the folder given or, with none, everywhere.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only filter adds nothing and leaves the folder field as it is.
            if (txtFileFilter.Text.Trim() == "")
            {
                MessageBox.Show(this, "Please enter the name of the files to exclude, for example *.tmp", "No files given", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            XMLExclude exclusion = new XMLExclude();
            exclusion.FileFilter = txtFileFilter.Text.Trim();
            // With this system's separator, as the plan's folders are kept: "/data/x/", not "/data/x\\".
            exclusion.Path = txtFolder.Text.Trim() == "" ? "" : PathTools.PreparePath(txtFolder.Text).Replace('\\', System.IO.Path.DirectorySeparatorChar);
            exclusion.Recursive = chkRecursive.Checked;

            // The new exclusion goes into exclusionsToAdd before its row is made, so the row's Tag
            // and the list entry refer to the same object.
            exclusionsToAdd.Add(exclusion);
            AddItem(exclusion);

            // Only the two text boxes are cleared; the subfolder checkbox keeps its state for the
            // next addition.
            txtFileFilter.Text = "";
            txtFolder.Text = "";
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
            lstExclusions = new ListView();
            colFolder = new ColumnHeader();
            colFiles = new ColumnHeader();
            btnRemove = new Button();
            lblFileFilter = new Label();
            txtFileFilter = new TextBox();
            lblFolder = new Label();
            txtFolder = new TextBox();
            chkRecursive = new CheckBox();
            btnAdd = new Button();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(596, 18);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "These folders and files are left out of your backups:";
            // 
            // lstExclusions
            // 
            lstExclusions.Columns.AddRange(new ColumnHeader[] { colFolder, colFiles });
            lstExclusions.FullRowSelect = true;
            lstExclusions.HideSelection = false;
            lstExclusions.Location = new Point(12, 36);
            lstExclusions.Name = "lstExclusions";
            lstExclusions.Size = new Size(596, 200);
            lstExclusions.TabIndex = 1;
            lstExclusions.View = View.Details;
            // 
            // colFolder
            // 
            colFolder.Text = "Folder";
            colFolder.Width = 380;
            // 
            // colFiles
            // 
            colFiles.Text = "Files";
            colFiles.Width = 200;
            // 
            // btnRemove
            // 
            btnRemove.Location = new Point(523, 242);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new Size(85, 23);
            btnRemove.TabIndex = 2;
            btnRemove.Text = "Remove";
            btnRemove.UseVisualStyleBackColor = true;
            btnRemove.Click += new EventHandler(btnRemove_Click);
            // 
            // lblFileFilter
            // 
            lblFileFilter.AutoSize = true;
            lblFileFilter.Location = new Point(12, 280);
            lblFileFilter.Name = "lblFileFilter";
            lblFileFilter.Size = new Size(106, 13);
            lblFileFilter.TabIndex = 3;
            lblFileFilter.Text = "Exclude files named:";
            // 
            // txtFileFilter
            // 
            txtFileFilter.Location = new Point(160, 277);
            txtFileFilter.Name = "txtFileFilter";
            txtFileFilter.Size = new Size(150, 20);
            txtFileFilter.TabIndex = 4;
            // 
            // lblFolder
            // 
            lblFolder.AutoSize = true;
            lblFolder.Location = new Point(12, 306);
            lblFolder.Name = "lblFolder";
            lblFolder.Size = new Size(140, 13);
            lblFolder.TabIndex = 5;
            lblFolder.Text = "in the folder (empty: everywhere):";
            // 
            // txtFolder
            // 
            txtFolder.Location = new Point(160, 303);
            txtFolder.Name = "txtFolder";
            txtFolder.Size = new Size(357, 20);
            txtFolder.TabIndex = 6;
            // 
            // chkRecursive
            // 
            chkRecursive.AutoSize = true;
            chkRecursive.Location = new Point(160, 329);
            chkRecursive.Name = "chkRecursive";
            chkRecursive.Size = new Size(150, 17);
            chkRecursive.TabIndex = 7;
            chkRecursive.Text = "and in its subfolders";
            chkRecursive.UseVisualStyleBackColor = true;
            // 
            // btnAdd
            // 
            btnAdd.Location = new Point(523, 301);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(85, 23);
            btnAdd.TabIndex = 8;
            btnAdd.Text = "Add";
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += new EventHandler(btnAdd_Click);
            // 
            // btnOK
            // 
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(432, 366);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 9;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(523, 366);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(85, 23);
            btnCancel.TabIndex = 10;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmExclusionReview
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(620, 401);
            Controls.Add(lblMessage);
            Controls.Add(lstExclusions);
            Controls.Add(btnRemove);
            Controls.Add(lblFileFilter);
            Controls.Add(txtFileFilter);
            Controls.Add(lblFolder);
            Controls.Add(txtFolder);
            Controls.Add(chkRecursive);
            Controls.Add(btnAdd);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmExclusionReview";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Review your exclusions";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
