/*
 * Wait window with a marquee bar and no control box or taskbar button. The constructor sets its
 * title and text from the product name, and nothing in the form closes it, so the caller must.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;

namespace Fenriro.Manager
{
    /// <summary>
    /// Shown while the manager starts its engine on a computer that has no backup drive chosen
    /// yet; the manager closes it when start-up ends.
    /// </summary>
    public class frmStartupScreen : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private ProgressBar pbBusy;

        public frmStartupScreen()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            Text = ProductBrandManager.ProductName;
            lblMessage.Text = ProductBrandManager.ProductName + " is starting up. Please wait...";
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
            pbBusy = new ProgressBar();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 10f);
            lblMessage.Location = new Point(12, 15);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(376, 20);
            lblMessage.TabIndex = 0;
            // 
            // pbBusy
            // 
            pbBusy.Location = new Point(15, 45);
            pbBusy.MarqueeAnimationSpeed = 50;
            pbBusy.Name = "pbBusy";
            pbBusy.Size = new Size(370, 16);
            pbBusy.Style = ProgressBarStyle.Marquee;
            pbBusy.TabIndex = 1;
            // 
            // frmStartupScreen
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(400, 76);
            ControlBox = false;
            Controls.Add(pbBusy);
            Controls.Add(lblMessage);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmStartupScreen";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }
}
