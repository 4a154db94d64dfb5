/*
 * Topmost trial reminder whose title and text are built once in the constructor from the counts
 * passed in; the form keeps no other state. Buy Now tries to open the brand's buy page, logs any
 * failure, raises BuyNowButtonClicked for the owner either way and closes. Close and Escape only
 * close.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;
using Fenriro.UICommon;

namespace Fenriro.Manager
{
    /// <summary>
    /// The trial reminder: how many days are left (or that the trial has expired) and how many
    /// files the trial protects. Buy Now opens the brand's buy page and raises BuyNowButtonClicked.
    /// </summary>
    public class frmNotificationPanel : Form
    {
        private IContainer components = null;
        private Label lblTitle;
        private Label lblMessage;
        private Panel pnlBottom;
        private Button btnBuyNow;
        private Button btnClose;

        /// <summary>
        /// Raised after the buy page is tried, even when opening it failed; the form closes right
        /// after the handlers return.
        /// </summary>
        public event EventHandler BuyNowButtonClicked;

        public frmNotificationPanel(int DaysLeft, bool Expired, long Total, long Word, long PowerPoint, long Excel, long Pictures, long Music)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            Text = ProductBrandManager.ProductName + " Evaluation Version";
            if (Expired)
            {
                lblTitle.Text = "Your " + ProductBrandManager.ProductName + " evaluation has expired";
                lblMessage.Text = "Your backups have been paused. " + ProductBrandManager.ProductName + " has backed up " + Total.ToString() + " files";
            }
            else
            {
                // Singular only for exactly 1: DaysLeft 1 gives "1 day", while 0 or 3 give "0
                // days" or "3 days".
                lblTitle.Text = "You have " + DaysLeft.ToString() + " " + (DaysLeft == 1 ? "day" : "days") + " left to evaluate " + ProductBrandManager.ProductName;
                lblMessage.Text = ProductBrandManager.ProductName + " is protecting " + Total.ToString() + " files";
            }
            // Appended in both branches, so the expired and active texts end with the same
            // breakdown and, after a blank line, the same closing sentence.
            lblMessage.Text += ", among them " + Word.ToString() + " Word documents, " + PowerPoint.ToString() + " PowerPoint presentations, "
                + Excel.ToString() + " Excel workbooks, " + Pictures.ToString() + " pictures and " + Music.ToString() + " music files."
                + Environment.NewLine + Environment.NewLine + "Buy a License Key to keep them protected.";
        }

        private void btnBuyNow_Click(object sender, EventArgs e)
        {
            try
            {
                // A failure here is logged with the address and does not stop the event or the
                // close below.
                Process.Start(ProductBrandManager.BuyNowWebpageWithDaysLeft);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Unable to load the link: " + ProductBrandManager.BuyNowWebpageWithDaysLeft + " " + ex.Message);
            }
            // The null check skips raising when no handler is attached.
            if (BuyNowButtonClicked != null) BuyNowButtonClicked(this, EventArgs.Empty);
            Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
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
            lblTitle = new Label();
            lblMessage = new Label();
            pnlBottom = new Panel();
            btnBuyNow = new Button();
            btnClose = new Button();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Font = new Font("Tahoma", 10f, FontStyle.Bold);
            lblTitle.Location = new Point(12, 12);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(456, 20);
            lblTitle.TabIndex = 0;
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(12, 40);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(456, 90);
            lblMessage.TabIndex = 1;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnBuyNow);
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 140);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnBuyNow
            // 
            btnBuyNow.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnBuyNow.Location = new Point(292, 8);
            btnBuyNow.Name = "btnBuyNow";
            btnBuyNow.Size = new Size(85, 23);
            btnBuyNow.TabIndex = 0;
            btnBuyNow.Text = "Buy Now";
            btnBuyNow.UseVisualStyleBackColor = true;
            btnBuyNow.Click += btnBuyNow_Click;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.Location = new Point(383, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(85, 23);
            btnClose.TabIndex = 1;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // 
            // frmNotificationPanel
            // 
            AcceptButton = btnBuyNow;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnClose;
            ClientSize = new Size(480, 180);
            Controls.Add(lblMessage);
            Controls.Add(lblTitle);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmNotificationPanel";
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
