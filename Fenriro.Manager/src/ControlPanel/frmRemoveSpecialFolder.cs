/*
 * Asks whether to remove a special folder, with the module name and path filled into the message.
 * Remove returns OK and Cancel returns Cancel. Because both AcceptButton and CancelButton are
 * Cancel, Enter and Escape both cancel, and removal needs a click on Remove.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Fenriro.Common;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// Asks before a special folder leaves the plan. OK means remove its module; the caller does
    /// it. The backups already made stay on the backup drive.
    /// </summary>
    public class frmRemoveSpecialFolder : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private Button btnRemove;
        private Button btnCancel;

        public frmRemoveSpecialFolder(string Path, string ModuleName)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;

            // The label's text holds the template: {0} gets the module name and {1} the path.
            lblMessage.Text = String.Format(lblMessage.Text, ModuleName, Path);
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
            btnRemove = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(436, 90);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "Remove the special folder \"{0}\" ({1}) from your Backup Plan?\r\n\r\nIt will no longer be backed up. The backups already made stay on your backup drive, listed under the removed special folders, until you delete them there.";
            // 
            // btnRemove
            // 
            btnRemove.DialogResult = DialogResult.OK;
            btnRemove.Location = new Point(272, 112);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new Size(85, 23);
            btnRemove.TabIndex = 1;
            btnRemove.Text = "Remove";
            btnRemove.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(363, 112);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(85, 23);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmRemoveSpecialFolder
            // 
            AcceptButton = btnCancel;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(460, 147);
            Controls.Add(lblMessage);
            Controls.Add(btnRemove);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmRemoveSpecialFolder";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Remove special folder";
            ResumeLayout(false);
        }
    }
}
