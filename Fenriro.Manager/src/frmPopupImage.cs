/*
 * Picture dialog filled by DisplayMessage, which the caller must invoke before showing it. The
 * message's subject becomes the title, its text is loaded as the picture address, its link is kept
 * in link for the picture's Click handler, and a receipt is sent to the messaging service. Close,
 * Enter and Escape all end the dialog with OK.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.CommArch;
using Fenriro.Manager.Properties;
using Fenriro.UICommon;

namespace Fenriro.Manager
{
    /// <summary>
    /// Shows a picture message from the online message service (destination 3): the picture at
    /// the address in the message's text, under its subject. Clicking the picture opens the
    /// message's link.
    /// </summary>
    public class frmPopupImage : Form
    {
        private IContainer components = null;
        private PictureBox pbImage;
        private Panel pnlBottom;
        private Button btnClose;
        /// <summary>
        /// Empty until DisplayMessage runs, so a click before that does nothing.
        /// </summary>
        private string link = "";

        public frmPopupImage()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
        }

        /// <summary>
        /// Fills the form from the message and tells the service it was shown. The picture loads
        /// in the background. The link is followed only when it starts with AllowedDomainsPrefix;
        /// "U%" in it stands for this install's UniqueID.
        /// </summary>
        public void DisplayMessage(Fenriro.CommArch.LannotoService.MessageObject Message)
        {
            Text = Message.Subject;
            link = Message.Link.Replace("U%", Settings.Default.UniqueID);
            // The hand cursor marks only a link that may be followed; pbImage_Click repeats the
            // same test, so the cursor and the click agree.
            if (link != "" && link.StartsWith(ProductBrandManager.AllowedDomainsPrefix)) pbImage.Cursor = Cursors.Hand;
            // LoadAsync returns at once, so the form can show and the receipt can be sent before
            // the picture arrives or fails to load.
            pbImage.LoadAsync(Message.Text);

            try
            {
                MessagingServiceProvider.SendReceipt(Message.MessageID);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmPopupImage - Cannot send receipt: " + ex.Message);
            }
        }

        private void pbImage_Click(object sender, EventArgs e)
        {
            if (link == "" || !link.StartsWith(ProductBrandManager.AllowedDomainsPrefix)) return;
            try
            {
                Process.Start(link);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Unable to load the link: " + link + " " + ex.Message);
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
            pbImage = new PictureBox();
            pnlBottom = new Panel();
            btnClose = new Button();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)pbImage).BeginInit();
            SuspendLayout();
            // 
            // pbImage
            // 
            pbImage.Dock = DockStyle.Fill;
            pbImage.Location = new Point(0, 0);
            pbImage.Name = "pbImage";
            pbImage.Size = new Size(480, 320);
            pbImage.SizeMode = PictureBoxSizeMode.Zoom;
            pbImage.TabIndex = 0;
            pbImage.TabStop = false;
            pbImage.Click += pbImage_Click;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 320);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 1;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Location = new Point(383, 8);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(85, 23);
            btnClose.TabIndex = 0;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            // 
            // frmPopupImage
            // 
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnClose;
            ClientSize = new Size(480, 360);
            Controls.Add(pbImage);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPopupImage";
            StartPosition = FormStartPosition.CenterScreen;
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)pbImage).EndInit();
            ResumeLayout(false);
        }
    }
}
