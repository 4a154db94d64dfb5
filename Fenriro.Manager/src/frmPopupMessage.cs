/*
 * Text dialog filled by DisplayMessage before it is shown: the subject in bold, the text in a
 * read-only scrolling box, and a More information link shown only for an allowed address. Showing
 * the message also sends a receipt; a failed receipt is logged and the form still shows. Close,
 * Enter and Escape end it with OK.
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
    /// Shows a message from the online message service (destination 0): its subject, its text and,
    /// when it has one, a link to more information.
    /// </summary>
    public class frmPopupMessage : Form
    {
        private IContainer components = null;
        private Label lblSubject;
        private TextBox txtText;
        private LinkLabel lnkMore;
        private Panel pnlBottom;
        private Button btnClose;
        private string link = "";

        public frmPopupMessage()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
        }

        /// <summary>
        /// Fills the form from the message and tells the service it was shown. The link is offered
        /// only when it starts with AllowedDomainsPrefix; "U%" in it stands for this install's
        /// UniqueID.
        /// </summary>
        public void DisplayMessage(Fenriro.CommArch.LannotoService.MessageObject Message)
        {
            Text = ProductBrandManager.ProductName;
            lblSubject.Text = Message.Subject;
            txtText.Text = Message.Text;
            // Every occurrence of U% is replaced; for example, a link ending in ?id=U% gets the
            // UniqueID in place of U%.
            link = Message.Link.Replace("U%", Settings.Default.UniqueID);
            // lnkMore starts hidden, and this test is the only guard before lnkMore_LinkClicked
            // opens the link.
            lnkMore.Visible = link != "" && link.StartsWith(ProductBrandManager.AllowedDomainsPrefix);

            try
            {
                MessagingServiceProvider.SendReceipt(Message.MessageID);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmPopupMessage - Cannot send receipt: " + ex.Message);
            }
        }

        private void lnkMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // There is no prefix check here: the label can only be clicked while visible, and
                // DisplayMessage makes it visible only for an allowed prefix.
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
            lblSubject = new Label();
            txtText = new TextBox();
            lnkMore = new LinkLabel();
            pnlBottom = new Panel();
            btnClose = new Button();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblSubject
            // 
            lblSubject.Font = new Font("Tahoma", 10f, FontStyle.Bold);
            lblSubject.Location = new Point(12, 12);
            lblSubject.Name = "lblSubject";
            lblSubject.Size = new Size(456, 20);
            lblSubject.TabIndex = 0;
            // 
            // txtText
            // 
            txtText.BackColor = Color.WhiteSmoke;
            txtText.BorderStyle = BorderStyle.None;
            txtText.Font = new Font("Tahoma", 9f);
            txtText.Location = new Point(12, 40);
            txtText.Multiline = true;
            txtText.Name = "txtText";
            txtText.ReadOnly = true;
            txtText.ScrollBars = ScrollBars.Vertical;
            txtText.Size = new Size(456, 120);
            txtText.TabIndex = 1;
            // 
            // lnkMore
            // 
            lnkMore.AutoSize = true;
            lnkMore.Location = new Point(12, 168);
            lnkMore.Name = "lnkMore";
            lnkMore.Size = new Size(95, 13);
            lnkMore.TabIndex = 2;
            lnkMore.TabStop = true;
            lnkMore.Text = "More information...";
            lnkMore.Visible = false;
            lnkMore.LinkClicked += lnkMore_LinkClicked;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 194);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 3;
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
            // frmPopupMessage
            // 
            AcceptButton = btnClose;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnClose;
            ClientSize = new Size(480, 234);
            Controls.Add(lnkMore);
            Controls.Add(txtText);
            Controls.Add(lblSubject);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPopupMessage";
            StartPosition = FormStartPosition.CenterScreen;
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
