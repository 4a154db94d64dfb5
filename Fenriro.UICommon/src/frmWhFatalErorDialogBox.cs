/*
 * Shows a fixed text built around the product name, with Close as its only button. The box does
 * nothing else; it only informs.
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
    /// Told when the backup engine has failed again after its last restarts; the manager exits
    /// once it closes.
    /// </summary>
    public class frmWhFatalErorDialogBox : Form
    {
        private IContainer components = null;
        private PictureBox picIcon;
        private Label lblMessage;
        private Panel pnlBottom;
        private Button btnOK;

        public frmWhFatalErorDialogBox()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            lblMessage.Text = ProductBrandManager.ProductName + " could not keep its backup engine running: it failed again after being"
                + " restarted several times. " + ProductBrandManager.ProductName + " will now close. Please start it again.";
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
        /// AcceptButton and CancelButton both point to Close. So Enter, Escape and the button all
        /// end the dialog with DialogResult.OK, and the caller cannot tell them apart.
        /// </summary>
        private void InitializeComponent()
        {
            picIcon = new PictureBox();
            lblMessage = new Label();
            pnlBottom = new Panel();
            btnOK = new Button();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)picIcon).BeginInit();
            SuspendLayout();
            // 
            // picIcon
            // 
            picIcon.Image = Resources.Alert48;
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
            btnOK.Location = new Point(383, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "Close";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // frmWhFatalErorDialogBox
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnOK;
            ClientSize = new Size(480, 164);
            Controls.Add(lblMessage);
            Controls.Add(picIcon);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhFatalErorDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Backup engine stopped";
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
