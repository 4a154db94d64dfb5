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
    /// Takes a licence key. OK keeps the form open until Licensing accepts the key; an accepted
    /// key is saved to the licence file and the form closes with OK. A refused key leaves the
    /// licence file as it was and shows why it was refused.
    /// </summary>
    public class frmLicenseKey : Form
    {
        private IContainer components = null;
        private Label lblMessage;
        private TextBox txtLicenseKey;
        private Label lblError;
        private LinkLabel lnkBuyNow;
        private Panel pnlBottom;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// Exit: opened at start-up because no key verifies and the trial has ended.
        /// OpenedAfterBuyNowClicked: opened from a buy-now prompt or the tray menu, so no buy link
        /// is offered again.
        /// </summary>
        public frmLicenseKey(bool Exit, bool OpenedAfterBuyNowClicked)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            Text = "Enter your " + ProductBrandManager.ProductName + " License Key";
            if (Exit) lblMessage.Text = "Your " + ProductBrandManager.ProductName + " evaluation has ended, and your backups are paused until you enter a License Key. Please enter your License Key below.";
            else lblMessage.Text = "Please enter your " + ProductBrandManager.ProductName + " License Key below.";
            lnkBuyNow.Visible = !OpenedAfterBuyNowClicked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string key = txtLicenseKey.Text.Trim();
            string message = "";
            if (!Licensing.VerifyLicenseKey(key, out message))
            {
                lblError.Text = message;
                return;
            }

            UISystemController.XMLLicenseKey.LicenseKey = key;
            try
            {
                XMLLicenseKey.Serialize(UISystemController.XMLLicenseKey, XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_FILE);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmLicenseKey - Cannot serialize key: " + ex.Message);
                MessageBox.Show(this, "An error occured while saving your license key to disk.  You may be asked to enter it again the next time " + ProductBrandManager.ProductName + " is started.", "Unable to save your license key");
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void lnkBuyNow_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(ProductBrandManager.BuyNowWebpage);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Unable to load the link: " + ProductBrandManager.BuyNowWebpage + " " + ex.Message);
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
            txtLicenseKey = new TextBox();
            lblError = new Label();
            lnkBuyNow = new LinkLabel();
            pnlBottom = new Panel();
            btnOK = new Button();
            btnCancel = new Button();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Font = new Font("Tahoma", 9f);
            lblMessage.Location = new Point(12, 12);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(456, 32);
            lblMessage.TabIndex = 0;
            // 
            // txtLicenseKey
            // 
            txtLicenseKey.Font = new Font("Courier New", 9f);
            txtLicenseKey.Location = new Point(15, 50);
            txtLicenseKey.Multiline = true;
            txtLicenseKey.Name = "txtLicenseKey";
            txtLicenseKey.ScrollBars = ScrollBars.Vertical;
            txtLicenseKey.Size = new Size(450, 80);
            txtLicenseKey.TabIndex = 1;
            // 
            // lblError
            // 
            lblError.ForeColor = Color.Red;
            lblError.Location = new Point(12, 136);
            lblError.Name = "lblError";
            lblError.Size = new Size(456, 30);
            lblError.TabIndex = 2;
            // 
            // lnkBuyNow
            // 
            lnkBuyNow.AutoSize = true;
            lnkBuyNow.Location = new Point(12, 170);
            lnkBuyNow.Name = "lnkBuyNow";
            lnkBuyNow.Size = new Size(123, 13);
            lnkBuyNow.TabIndex = 3;
            lnkBuyNow.TabStop = true;
            lnkBuyNow.Text = "Buy a License Key now...";
            lnkBuyNow.LinkClicked += lnkBuyNow_LinkClicked;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Controls.Add(btnCancel);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 194);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 4;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.Location = new Point(292, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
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
            // frmLicenseKey
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(480, 234);
            Controls.Add(lnkBuyNow);
            Controls.Add(lblError);
            Controls.Add(txtLicenseKey);
            Controls.Add(lblMessage);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmLicenseKey";
            StartPosition = FormStartPosition.CenterScreen;
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
