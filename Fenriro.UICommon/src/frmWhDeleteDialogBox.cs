/*
 * Only shows the question and deletes nothing itself, so the caller acts on the DialogResult.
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
    /// Asks whether the chosen snapshot may be deleted; OK means yes.
    /// </summary>
    public class frmWhDeleteDialogBox : Form
    {
        private IContainer components = null;
        private PictureBox picIcon;
        private Label lblMessage;
        private Panel pnlBottom;
        private Button btnOK;
        private Button btnCancel;

        public frmWhDeleteDialogBox()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            // The two line breaks leave a blank line between the question and the warning.
            lblMessage.Text = "Delete this snapshot and every older snapshot of this folder from the backup drive?" + Environment.NewLine
                + Environment.NewLine + "The files kept only in these snapshots can no longer be restored.";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter triggers Delete through AcceptButton and Escape triggers Cancel, so a plain Enter
        /// confirms the deletion.
        /// </summary>
        private void InitializeComponent()
        {
            picIcon = new PictureBox();
            lblMessage = new Label();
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
            lblMessage.Size = new Size(396, 100);
            lblMessage.TabIndex = 1;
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
            pnlBottom.TabIndex = 2;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(292, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "Delete";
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
            // frmWhDeleteDialogBox
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(480, 164);
            Controls.Add(lblMessage);
            Controls.Add(picIcon);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhDeleteDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Delete snapshot";
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
