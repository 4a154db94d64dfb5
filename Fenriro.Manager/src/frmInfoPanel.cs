using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;

namespace Fenriro.Manager
{
    /// <summary>
    /// Told when the engine link could not start because its log file could not be opened
    /// (message 9990); the manager closes once it is closed.
    /// </summary>
    public class frmInfoPanel : Form
    {
        private IContainer components = null;
        private PictureBox picIcon;
        private Label lblMessage;
        private Panel pnlBottom;
        private Button btnOK;

        public frmInfoPanel()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            Text = ProductBrandManager.ProductName;
            lblMessage.Text = ProductBrandManager.ProductName + " cannot start because it cannot open its log files in " + XMLMasterFile.GetMasterPath()
                + ". " + ProductBrandManager.ProductName + " may already be running for this user. " + ProductBrandManager.ProductName + " will now close.";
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
            btnOK = new Button();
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
            lblMessage.Size = new Size(412, 90);
            lblMessage.TabIndex = 1;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 114);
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
            // frmInfoPanel
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnOK;
            ClientSize = new Size(480, 154);
            Controls.Add(lblMessage);
            Controls.Add(picIcon);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmInfoPanel";
            StartPosition = FormStartPosition.CenterScreen;
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
