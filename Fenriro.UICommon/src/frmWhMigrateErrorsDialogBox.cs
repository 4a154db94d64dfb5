/*
 * Shows a fixed-size box that lists the error strings from moving a backup, one per row. Its only
 * button, OK, is both the accept and the cancel button, so Enter and Escape also close it with
 * DialogResult.OK.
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
    /// Lists the errors of moving the backup to another drive.
    /// </summary>
    public class frmWhMigrateErrorsDialogBox : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ListBox lstErrors;
        private Panel pnlBottom;
        private Button btnOK;

        public frmWhMigrateErrorsDialogBox(List<string> Errors)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            Text = "Migration finished with errors";
            // Rows keep the caller's order, duplicates included. An empty list leaves the box
            // blank, and a null list throws when the loop starts.
            foreach (string error in Errors)
            {
                lstErrors.Items.Add(error);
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
            lstErrors = new ListBox();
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
            lblMessage.Size = new Size(536, 32);
            lblMessage.TabIndex = 0;
            lblMessage.Text = "The move of the backup to the new drive reported these errors:";
            // 
            // lstErrors
            // 
            lstErrors.HorizontalScrollbar = true;
            lstErrors.Location = new Point(12, 48);
            lstErrors.Name = "lstErrors";
            lstErrors.Size = new Size(536, 212);
            lstErrors.TabIndex = 1;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 272);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(560, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(463, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // frmWhMigrateErrorsDialogBox
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnOK;
            ClientSize = new Size(560, 312);
            Controls.Add(lstErrors);
            Controls.Add(lblMessage);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhMigrateErrorsDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
