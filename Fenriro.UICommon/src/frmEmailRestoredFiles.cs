/*
 * Fills a checked list with the keys of the restored-files dictionary, all ticked, and presets the
 * subject. OK stays disabled until the To box holds non-blank text. After OK, the host reads
 * FilesToAttach, Recipients, MessageSubject and MessageBody, which return the controls' values at
 * the time of the call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.UICommon.Properties;

namespace Fenriro.UICommon
{
    /// <summary>
    /// Asks who gets the restored files by email, with which subject and text, and which of the
    /// files (keyed by their restore path, all ticked at first) go with it.
    /// </summary>
    public class frmEmailRestoredFiles : Form
    {
        private IContainer components = null;
        private Label lblFiles;
        private CheckedListBox lstFiles;
        private Label lblRecipients;
        private TextBox txtRecipients;
        private Label lblSubject;
        private TextBox txtSubject;
        private Label lblBody;
        private TextBox txtBody;
        private Panel pnlBottom;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// The restore paths of the ticked files.
        /// </summary>
        public IEnumerable<string> FilesToAttach
        {
            // Builds a new list on each call, in list order. The cast holds because only the
            // string keys were ever added as items.
            get
            {
                List<string> files = new List<string>();
                foreach (object item in lstFiles.CheckedItems)
                {
                    files.Add((string)item);
                }
                return files;
            }
        }

        /// <summary>
        /// The addresses as typed.
        /// </summary>
        public string Recipients
        {
            get { return txtRecipients.Text; }
        }

        public string MessageSubject
        {
            get { return txtSubject.Text; }
        }

        public string MessageBody
        {
            get { return txtBody.Text; }
        }

        public frmEmailRestoredFiles(Dictionary<string, XMLRestoreParameters> RestoredFiles)
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
            // Dictionary keys are unique, so each path appears once.
            foreach (string file in RestoredFiles.Keys)
            {
                lstFiles.Items.Add(file, true);
            }
            txtSubject.Text = "Restored files";
        }

        private void txtRecipients_TextChanged(object sender, EventArgs e)
        {
            // Text made only of spaces trims to empty and keeps OK disabled.
            btnOK.Enabled = txtRecipients.Text.Trim() != "";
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
        /// btnOK starts disabled and closes the form with DialogResult.OK. Escape maps to Cancel
        /// through CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            lblFiles = new Label();
            lstFiles = new CheckedListBox();
            lblRecipients = new Label();
            txtRecipients = new TextBox();
            lblSubject = new Label();
            txtSubject = new TextBox();
            lblBody = new Label();
            txtBody = new TextBox();
            pnlBottom = new Panel();
            btnOK = new Button();
            btnCancel = new Button();
            pnlBottom.SuspendLayout();
            SuspendLayout();
            // 
            // lblFiles
            // 
            lblFiles.Location = new Point(12, 12);
            lblFiles.Name = "lblFiles";
            lblFiles.Size = new Size(456, 16);
            lblFiles.TabIndex = 0;
            lblFiles.Text = "Attach these restored files:";
            // 
            // lstFiles
            // 
            lstFiles.CheckOnClick = true;
            lstFiles.HorizontalScrollbar = true;
            lstFiles.Location = new Point(12, 30);
            lstFiles.Name = "lstFiles";
            lstFiles.Size = new Size(456, 94);
            lstFiles.TabIndex = 1;
            // 
            // lblRecipients
            // 
            lblRecipients.Location = new Point(12, 134);
            lblRecipients.Name = "lblRecipients";
            lblRecipients.Size = new Size(70, 16);
            lblRecipients.TabIndex = 2;
            lblRecipients.Text = "To:";
            // 
            // txtRecipients
            // 
            txtRecipients.Location = new Point(88, 131);
            txtRecipients.Name = "txtRecipients";
            txtRecipients.Size = new Size(380, 20);
            txtRecipients.TabIndex = 3;
            txtRecipients.TextChanged += new EventHandler(txtRecipients_TextChanged);
            // 
            // lblSubject
            // 
            lblSubject.Location = new Point(12, 160);
            lblSubject.Name = "lblSubject";
            lblSubject.Size = new Size(70, 16);
            lblSubject.TabIndex = 4;
            lblSubject.Text = "Subject:";
            // 
            // txtSubject
            // 
            txtSubject.Location = new Point(88, 157);
            txtSubject.Name = "txtSubject";
            txtSubject.Size = new Size(380, 20);
            txtSubject.TabIndex = 5;
            // 
            // lblBody
            // 
            lblBody.Location = new Point(12, 186);
            lblBody.Name = "lblBody";
            lblBody.Size = new Size(70, 16);
            lblBody.TabIndex = 6;
            lblBody.Text = "Message:";
            // 
            // txtBody
            // 
            txtBody.Location = new Point(88, 183);
            txtBody.Multiline = true;
            txtBody.Name = "txtBody";
            txtBody.ScrollBars = ScrollBars.Vertical;
            txtBody.Size = new Size(380, 80);
            txtBody.TabIndex = 7;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnOK);
            pnlBottom.Controls.Add(btnCancel);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 276);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 8;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Enabled = false;
            btnOK.Location = new Point(292, 8);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 23);
            btnOK.TabIndex = 0;
            btnOK.Text = "OK";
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
            // frmEmailRestoredFiles
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnCancel;
            ClientSize = new Size(480, 316);
            Controls.Add(lblFiles);
            Controls.Add(lstFiles);
            Controls.Add(lblRecipients);
            Controls.Add(txtRecipients);
            Controls.Add(lblSubject);
            Controls.Add(txtSubject);
            Controls.Add(lblBody);
            Controls.Add(txtBody);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmEmailRestoredFiles";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Send restored files by email";
            pnlBottom.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
