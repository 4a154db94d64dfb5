using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;

namespace Fenriro.Manager
{
    /// <summary>
    /// Asks whether to restart the backup from scratch when the engine cannot find the backup
    /// folder (1119) or its history file (1122). Yes closes it with OK.
    /// </summary>
    public class frmBackupOverwriteConfirmDialog : Form
    {
        private IContainer components = null;
        private PictureBox picIcon;
        private Label lblMessage;
        private Panel pnlBottom;
        private Button btnYes;
        private Button btnNo;

        public frmBackupOverwriteConfirmDialog(int ErrorCode)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            Text = ProductBrandManager.ProductName + " cannot find your backup";
            lblMessage.Text = StatusMessages.TranslateError(ErrorCode);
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
            picIcon = new PictureBox();
            lblMessage = new Label();
            pnlBottom = new Panel();
            btnYes = new Button();
            btnNo = new Button();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)picIcon).BeginInit();
            SuspendLayout();
            // 
            // picIcon
            // 
            picIcon.Image = Resources.Alert32;
            picIcon.Location = new Point(12, 12);
            picIcon.Name = "picIcon";
            picIcon.Size = new Size(32, 32);
            picIcon.SizeMode = PictureBoxSizeMode.Zoom;
            picIcon.TabIndex = 0;
            picIcon.TabStop = false;
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(56, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(412, 110);
            lblMessage.TabIndex = 1;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnYes);
            pnlBottom.Controls.Add(btnNo);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 134);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnYes
            // 
            btnYes.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnYes.DialogResult = DialogResult.OK;
            btnYes.Location = new Point(292, 8);
            btnYes.Name = "btnYes";
            btnYes.Size = new Size(85, 23);
            btnYes.TabIndex = 0;
            btnYes.Text = "Yes";
            btnYes.UseVisualStyleBackColor = true;
            // 
            // btnNo
            // 
            btnNo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnNo.DialogResult = DialogResult.Cancel;
            btnNo.Location = new Point(383, 8);
            btnNo.Name = "btnNo";
            btnNo.Size = new Size(85, 23);
            btnNo.TabIndex = 1;
            btnNo.Text = "No";
            btnNo.UseVisualStyleBackColor = true;
            // 
            // frmBackupOverwriteConfirmDialog
            // 
            AcceptButton = btnNo;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnNo;
            ClientSize = new Size(480, 174);
            Controls.Add(lblMessage);
            Controls.Add(picIcon);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmBackupOverwriteConfirmDialog";
            StartPosition = FormStartPosition.CenterParent;
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
