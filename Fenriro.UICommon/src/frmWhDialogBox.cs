/*
 * Builds one read-only text from MessageEventArgs. The constructor puts the translated error
 * number in the title and the GetDetailText lines in the box. The longer constructor adds
 * GetActionText, and AddMessage appends later messages, each with its own title line. Every piece
 * begins with a line break, so the first is trimmed at the start and later ones join the existing
 * text directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Shows a message from the system controller or the engine: the text of its error number as
    /// the title, then each module with the text of its error code, then the extra information.
    /// Messages that arrive while the box is open are added below with AddMessage.
    /// </summary>
    public class frmWhDialogBox : Form
    {
        private IContainer components = null;
        private Panel pnlTop;
        private Label lblTitle;
        private PictureBox picIcon;
        private TextBox txtMessage;
        private Panel pnlBottom;
        private Button btnOK;

        public frmWhDialogBox(MessageEventArgs Message)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            Text = ProductBrandManager.ProductName;
            lblTitle.Text = StatusMessages.TranslateError(Message.ErrorNumber);
            // TrimStart removes the line break that opens the first detail line.
            txtMessage.Text = GetDetailText(Message).TrimStart();
        }

        /// <summary>
        /// For engine messages: Restart says the manager restarts the engine once the box closes,
        /// DoNotCallHome that no error report is sent for it. Email is not shown.
        /// </summary>
        public frmWhDialogBox(MessageEventArgs Message, bool Restart, bool Email, bool DoNotCallHome)
            : this(Message)
        {
            // Trimmed again because with no detail lines the text is empty, and the action text
            // would then open with a line break.
            txtMessage.Text = (txtMessage.Text + GetActionText(Restart, DoNotCallHome)).TrimStart();
        }

        public void AddMessage(MessageEventArgs Message, bool Restart, bool Email, bool DoNotCallHome)
        {
            // Unlike the first message, this title goes into the text box. The blank line
            // separates it from the earlier message, and its details follow on lines of their own.
            txtMessage.Text += Environment.NewLine + Environment.NewLine + StatusMessages.TranslateError(Message.ErrorNumber)
                + GetDetailText(Message) + GetActionText(Restart, DoNotCallHome);
        }

        /// <summary>
        /// One line a module error with a code ("Module: text"), then the extra information in
        /// brackets; each line starts with a line break.
        /// </summary>
        private static string GetDetailText(MessageEventArgs Message)
        {
            string text = "";
            foreach (ModuleErrorStruct moduleError in Message.ModuleErrors)
            {
                // Modules with code 0 add nothing. For a module named Reader with a non-zero code,
                // the line reads "Reader: " followed by the translated code; a missing name leaves
                // just the text.
                if (moduleError.ErrorCode != 0)
                {
                    text += Environment.NewLine + (String.IsNullOrEmpty(moduleError.ModuleName) ? "" : moduleError.ModuleName + ": ") + StatusMessages.TranslateError(moduleError.ErrorCode);
                }
            }
            if (!String.IsNullOrEmpty(Message.ExtraInfo))
            {
                text += Environment.NewLine + "[" + Message.ExtraInfo + "]";
            }
            return text;
        }

        private static string GetActionText(bool Restart, bool DoNotCallHome)
        {
            string text = "";
            if (Restart)
            {
                text += Environment.NewLine + "The backup engine will be restarted.";
            }
            // The report line needs both conditions: the message must allow a report, and the
            // SendErrorUsageReports setting must be on.
            if (!DoNotCallHome && UICommonSystemController.SendErrorUsageReports)
            {
                text += Environment.NewLine + "An error report will be sent.";
            }
            return text;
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
            pnlTop = new Panel();
            lblTitle = new Label();
            picIcon = new PictureBox();
            txtMessage = new TextBox();
            pnlBottom = new Panel();
            btnOK = new Button();
            pnlTop.SuspendLayout();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)picIcon).BeginInit();
            SuspendLayout();
            // 
            // pnlTop
            // 
            pnlTop.BackColor = Color.White;
            pnlTop.Controls.Add(lblTitle);
            pnlTop.Controls.Add(picIcon);
            pnlTop.Dock = DockStyle.Top;
            pnlTop.Location = new Point(0, 0);
            pnlTop.Name = "pnlTop";
            pnlTop.Size = new Size(480, 64);
            pnlTop.TabIndex = 0;
            // 
            // lblTitle
            // 
            lblTitle.AutoEllipsis = true;
            lblTitle.Font = new Font("Tahoma", 10f, FontStyle.Bold);
            lblTitle.ForeColor = Color.DimGray;
            lblTitle.Location = new Point(68, 8);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(400, 48);
            lblTitle.TabIndex = 1;
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // picIcon
            // 
            picIcon.Image = Resources.Alert48;
            picIcon.Location = new Point(8, 8);
            picIcon.Name = "picIcon";
            picIcon.Size = new Size(48, 48);
            picIcon.SizeMode = PictureBoxSizeMode.Zoom;
            picIcon.TabIndex = 0;
            picIcon.TabStop = false;
            // 
            // txtMessage
            // 
            txtMessage.BackColor = Color.WhiteSmoke;
            txtMessage.BorderStyle = BorderStyle.None;
            txtMessage.Location = new Point(12, 76);
            txtMessage.Multiline = true;
            txtMessage.Name = "txtMessage";
            txtMessage.ReadOnly = true;
            txtMessage.ScrollBars = ScrollBars.Vertical;
            txtMessage.Size = new Size(456, 132);
            txtMessage.TabIndex = 2;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 220);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 3;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(385, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            // 
            // frmWhDialogBox
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnOK;
            ClientSize = new Size(480, 260);
            Controls.Add(txtMessage);
            Controls.Add(pnlTop);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhDialogBox";
            StartPosition = FormStartPosition.CenterParent;
            pnlTop.ResumeLayout(false);
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
