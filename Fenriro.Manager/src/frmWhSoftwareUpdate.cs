/*
 * Shows a branded dialog announcing a new version, with Update Now and Later buttons and two
 * checkboxes that govern future checks. Callers set RequiredUpdate and UpdateAvailable, and each
 * of these reruns SetMode to relabel the Later button and mode text and to enable or disable
 * Update Now. VersionAvailable and LocationPath fill in the message and location lines. Either
 * button saves the CheckForUpdates preference. When both boxes are ticked, it also moves
 * LastCheckForUpdates six days ahead before closing with OK or Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;

namespace Fenriro.Manager
{
    public class frmWhSoftwareUpdate : Form
    {
        private IContainer components;
        private Label lblMessage;
        private Button btnUpdateLater;
        private Button btnUpdate;
        private Label lblLocation;
        private Panel pnlBottom;
        private Panel pnlTop2;
        private Label lblSubject;
        private PictureBox pictureBox2;
        private Label lblMode;
        private CheckBox chkCheckForUpdates;
        private CheckBox chkWait;
        /// <summary>
        /// Both flags start false, and SetMode runs only from the setters, so until one is assigned
        /// the labels keep their designer text and Update Now stays enabled.
        /// </summary>
        private bool requiredUpdate;
        private bool updateAvailable;

        public bool RequiredUpdate
        {
            get => requiredUpdate;
            set
            {
                requiredUpdate = value;
                SetMode();
            }
        }

        public bool UpdateAvailable
        {
            get => updateAvailable;
            set
            {
                updateAvailable = value;
                SetMode();
            }
        }

        /// <summary>
        /// Write-only; a null value throws at value.Length.
        /// </summary>
        public string VersionAvailable
        {
            set
            {
                string text = "";
                // Values longer than 20 characters are cut to their first 15, so a 25-character
                // version shows 15; 20 or fewer are shown whole.
                if (value.Length > 20)
                    text = value.Substring(0, 15);
                else
                    text = value;

                // The token is gone after the first replacement, so setting this again leaves the
                // message unchanged.
                lblMessage.Text = lblMessage.Text.Replace("[%Version%]", text);
            }
        }

        public string LocationPath
        {
            get => lblLocation.Text;
            set => lblLocation.Text = value;
        }

        public frmWhSoftwareUpdate()
        {
            InitializeComponent();

            // Brand images replace the placeholder banner and logo that InitializeComponent
            // loaded.
            pnlTop2.BackgroundImage = ProductBrandManager.Banner;
            pictureBox2.Image = ProductBrandManager.ProductLogo_DarkBackground;
            // Runs after InitializeComponent because that is where the texts holding the
            // placeholders are assigned.
            Text = Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);
            lblMessage.Text = lblMessage.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);
            // Overrides the icon that InitializeComponent read from the form's resources.
            Icon = Fenriro.Common.ProductBrandManager.ProductIcon;
        }

        /// <summary>
        /// Called from both property setters, so it runs again whenever either flag changes.
        /// </summary>
        private void SetMode()
        {
            if (requiredUpdate)
            {
                // Only relabels; the button still closes with Cancel, so callers get the same
                // result for Exit as for Update Later.
                btnUpdateLater.Text = "Exit";
                lblMode.Text = "Required Update";
                lblMode.ForeColor = Color.Red;
            }
            else
            {
                btnUpdateLater.Text = "Update Later";
                lblMode.Text = "Standard Update";
                lblMode.ForeColor = Color.SteelBlue;
            }

            // Enabled state follows updateAvailable on every call, so switching it back to true
            // restores the button but not a location text already overwritten below.
            if (updateAvailable)
            {
                btnUpdate.Enabled = true;
                lblLocation.ForeColor = Color.SteelBlue;
            }
            else
            {
                // Overwrites the location text, so a LocationPath set before this is lost and one
                // set after it replaces the notice.
                btnUpdate.Enabled = false;
                lblLocation.Text = "Update Location Unavailable";
                lblLocation.ForeColor = Color.Red;
            }
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Saves only when the preference actually changed.
            if (Settings.Default.CheckForUpdates != chkCheckForUpdates.Checked)
            {
                Settings.Default.CheckForUpdates = chkCheckForUpdates.Checked;
                // Saved at once, so a change to the preference persists even if the stamp below is
                // skipped.
                Settings.Default.Save();
            }

            // chkWait keeps its check mark while disabled, so both boxes are tested.
            if (chkCheckForUpdates.Checked && chkWait.Checked)
            {
                // Stores the current time plus six days, e.g. a click at noon on the 1st stores
                // noon on the 7th.
                Settings.Default.LastCheckForUpdates = DateTime.Now.AddDays(6.0);
                Settings.Default.Save();
            }

            // Shown before the result is set, so the dialog stays open until this message box is
            // dismissed.
            MessageBox.Show(this, "Simply download the update and run the installer by pressing [Next] until the installation is complete.", "You will now be directed to the software update download page", MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
            // Under ShowDialog, assigning DialogResult ends the dialog; Close also ends a form
            // opened with Show.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Repeats the settings logic of btnUpdate_Click, so the preference and the six-day stamp
        /// are saved whichever button closes the form; a change to one handler belongs in the other
        /// too.
        /// </summary>
        private void btnUpdateLater_Click(object sender, EventArgs e)
        {
            if (Settings.Default.CheckForUpdates != chkCheckForUpdates.Checked)
            {
                Settings.Default.CheckForUpdates = chkCheckForUpdates.Checked;
                Settings.Default.Save();
            }

            // With chkCheckForUpdates cleared, no stamp is written and the earlier
            // LastCheckForUpdates stays.
            if (chkCheckForUpdates.Checked && chkWait.Checked)
            {
                Settings.Default.LastCheckForUpdates = DateTime.Now.AddDays(6.0);
                Settings.Default.Save();
            }

            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Disabling only greys chkWait out; its Checked state is left as it was.
        /// </summary>
        private void chkCheckForUpdates_CheckedChanged(object sender, EventArgs e)
        {
            // Runs only on a change, and both boxes start checked, so chkWait begins enabled
            // without a call here.
            chkWait.Enabled = chkCheckForUpdates.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton and CancelButton map Enter and Esc to clicks on Update Now and Later, and
        /// the control box is hidden, so the usual ways out run through those two click handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmWhSoftwareUpdate));
            lblMessage = new Label();
            btnUpdateLater = new Button();
            btnUpdate = new Button();
            lblLocation = new Label();
            pnlBottom = new Panel();
            pnlTop2 = new Panel();
            lblSubject = new Label();
            pictureBox2 = new PictureBox();
            lblMode = new Label();
            chkCheckForUpdates = new CheckBox();
            chkWait = new CheckBox();
            pnlBottom.SuspendLayout();
            pnlTop2.SuspendLayout();
            ((ISupportInitialize)pictureBox2).BeginInit();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.AutoSize = true;
            lblMessage.Font = new Font("Arial", 10f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblMessage.ForeColor = Color.Black;
            lblMessage.Location = new Point(12, 77);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(471, 16);
            lblMessage.TabIndex = 1;
            lblMessage.Text = "Version [%Version%] of [%Product Name%] is now available for download.";
            // 
            // btnUpdateLater
            // 
            btnUpdateLater.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnUpdateLater.DialogResult = DialogResult.Cancel;
            btnUpdateLater.Location = new Point(512, 7);
            btnUpdateLater.Name = "btnUpdateLater";
            btnUpdateLater.Size = new Size(115, 23);
            btnUpdateLater.TabIndex = 4;
            btnUpdateLater.Text = "Update Later";
            btnUpdateLater.UseVisualStyleBackColor = true;
            btnUpdateLater.Click += btnUpdateLater_Click;
            // 
            // btnUpdate
            // 
            btnUpdate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnUpdate.DialogResult = DialogResult.OK;
            btnUpdate.Location = new Point(391, 7);
            btnUpdate.Name = "btnUpdate";
            btnUpdate.Size = new Size(115, 23);
            btnUpdate.TabIndex = 5;
            btnUpdate.Text = "Update Now";
            btnUpdate.UseVisualStyleBackColor = true;
            btnUpdate.Click += btnUpdate_Click;
            // 
            // lblLocation
            // 
            lblLocation.AutoEllipsis = true;
            lblLocation.AutoSize = true;
            lblLocation.ForeColor = Color.SteelBlue;
            lblLocation.Location = new Point(12, 103);
            lblLocation.Name = "lblLocation";
            lblLocation.Size = new Size(92, 13);
            lblLocation.TabIndex = 8;
            lblLocation.Text = "[Update Location]";
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(lblMode);
            pnlBottom.Controls.Add(btnUpdate);
            pnlBottom.Controls.Add(btnUpdateLater);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 209);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(648, 40);
            pnlBottom.TabIndex = 9;
            // 
            // pnlTop2
            // 
            pnlTop2.BackgroundImage = (Image)resources.GetObject("pnlTop2.BackgroundImage");
            pnlTop2.BackgroundImageLayout = ImageLayout.Stretch;
            pnlTop2.BorderStyle = BorderStyle.FixedSingle;
            pnlTop2.Controls.Add(lblSubject);
            pnlTop2.Controls.Add(pictureBox2);
            pnlTop2.Dock = DockStyle.Top;
            pnlTop2.Location = new Point(0, 0);
            pnlTop2.Name = "pnlTop2";
            pnlTop2.Size = new Size(648, 58);
            pnlTop2.TabIndex = 24;
            // 
            // lblSubject
            // 
            lblSubject.AutoSize = true;
            lblSubject.BackColor = Color.Transparent;
            lblSubject.Font = new Font("Tahoma", 10f);
            lblSubject.ForeColor = Color.DimGray;
            lblSubject.ImeMode = ImeMode.NoControl;
            lblSubject.Location = new Point(11, 19);
            lblSubject.Name = "lblSubject";
            lblSubject.Size = new Size(0, 17);
            lblSubject.TabIndex = 3;
            // 
            // pictureBox2
            // 
            pictureBox2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox2.BackColor = Color.Transparent;
            pictureBox2.Image = Resources.ProductLogoPlaceHolder_DarkBackground;
            pictureBox2.ImeMode = ImeMode.NoControl;
            pictureBox2.Location = new Point(389, 3);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(254, 44);
            pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox2.TabIndex = 4;
            pictureBox2.TabStop = false;
            // 
            // lblMode
            // 
            lblMode.AutoSize = true;
            lblMode.BackColor = Color.Transparent;
            lblMode.ForeColor = Color.SteelBlue;
            lblMode.Location = new Point(12, 12);
            lblMode.Name = "lblMode";
            lblMode.Size = new Size(88, 13);
            lblMode.TabIndex = 7;
            lblMode.Text = "Standard Update";
            // 
            // chkCheckForUpdates
            // 
            chkCheckForUpdates.AutoSize = true;
            chkCheckForUpdates.BackColor = Color.Transparent;
            chkCheckForUpdates.Checked = true;
            chkCheckForUpdates.CheckState = CheckState.Checked;
            chkCheckForUpdates.Location = new Point(15, 150);
            chkCheckForUpdates.Name = "chkCheckForUpdates";
            chkCheckForUpdates.Size = new Size(186, 17);
            chkCheckForUpdates.TabIndex = 25;
            chkCheckForUpdates.Text = "Check for future software updates";
            chkCheckForUpdates.UseVisualStyleBackColor = false;
            chkCheckForUpdates.CheckedChanged += chkCheckForUpdates_CheckedChanged;
            // 
            // chkWait
            // 
            chkWait.AutoSize = true;
            chkWait.BackColor = Color.Transparent;
            chkWait.Checked = true;
            chkWait.CheckState = CheckState.Checked;
            chkWait.Location = new Point(15, 173);
            chkWait.Name = "chkWait";
            chkWait.Size = new Size(236, 17);
            chkWait.TabIndex = 26;
            chkWait.Text = "Wait 7 days until checking again for updates";
            chkWait.UseVisualStyleBackColor = false;
            // 
            // frmWhSoftwareUpdate
            // 
            AcceptButton = btnUpdate;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnUpdateLater;
            ClientSize = new Size(648, 249);
            ControlBox = false;
            Controls.Add(chkWait);
            Controls.Add(chkCheckForUpdates);
            Controls.Add(pnlTop2);
            Controls.Add(pnlBottom);
            Controls.Add(lblLocation);
            Controls.Add(lblMessage);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWhSoftwareUpdate";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "New version of [%Product Name%] available";
            TopMost = true;
            pnlBottom.ResumeLayout(false);
            pnlBottom.PerformLayout();
            pnlTop2.ResumeLayout(false);
            pnlTop2.PerformLayout();
            ((ISupportInitialize)pictureBox2).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
