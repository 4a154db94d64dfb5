/*
 * Fixed dialog that asks whether to run maintenance now. Run maintenance now calls
 * StartMaintenance on the SystemController instance with the flag kept from construction, then
 * closes with OK. Not now is the cancel button, so it and Escape close with Cancel without
 * starting anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;

namespace Fenriro.Manager
{
    /// <summary>
    /// Offers maintenance when the backup drive has too little free space (4042, 4051):
    /// maintenance removes the oldest versions of files from the backup drive to make room.
    /// </summary>
    public class frmManualMaintenance : Form
    {
        private IContainer components = null;
        private PictureBox picIcon;
        private Label lblMessage;
        private Panel pnlBottom;
        private Button btnMaintenance;
        private Button btnLater;
        /// <summary>
        /// Set once in the constructor and read only by btnMaintenance_Click.
        /// </summary>
        private bool stopIfNotIdle;

        /// <summary>
        /// StopIfNotIdle is handed to the engine link's StartMaintenance: maintenance then stops
        /// as soon as a backup or restore wants to run.
        /// </summary>
        public frmManualMaintenance(bool StopIfNotIdle)
        {
            InitializeComponent();
            stopIfNotIdle = StopIfNotIdle;
            Icon = ProductBrandManager.ProductIcon;
            Text = "Your backup drive is running out of space";
            lblMessage.Text = "There is not enough free space on your backup drive for your backup. " + ProductBrandManager.ProductName
                + " can run maintenance now, which removes the oldest versions of your files from the backup drive to make room.";
        }

        private void btnMaintenance_Click(object sender, EventArgs e)
        {
            // Maintenance is started before DialogResult is set, so if StartMaintenance throws,
            // the lines that report OK and close the dialog do not run.
            SystemController.SystemController.Instance.StartMaintenance(stopIfNotIdle);
            DialogResult = DialogResult.OK;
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
            picIcon = new PictureBox();
            lblMessage = new Label();
            pnlBottom = new Panel();
            btnMaintenance = new Button();
            btnLater = new Button();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)picIcon).BeginInit();
            SuspendLayout();
            // 
            // picIcon
            // 
            picIcon.Image = Resources.DriveAlert32;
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
            lblMessage.Size = new Size(412, 70);
            lblMessage.TabIndex = 1;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnMaintenance);
            pnlBottom.Controls.Add(btnLater);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 94);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 2;
            // 
            // btnMaintenance
            // 
            btnMaintenance.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnMaintenance.Location = new Point(232, 8);
            btnMaintenance.Name = "btnMaintenance";
            btnMaintenance.Size = new Size(145, 23);
            btnMaintenance.TabIndex = 0;
            btnMaintenance.Text = "Run maintenance now";
            btnMaintenance.UseVisualStyleBackColor = true;
            btnMaintenance.Click += btnMaintenance_Click;
            // 
            // btnLater
            // 
            btnLater.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnLater.DialogResult = DialogResult.Cancel;
            btnLater.Location = new Point(383, 8);
            btnLater.Name = "btnLater";
            btnLater.Size = new Size(85, 23);
            btnLater.TabIndex = 1;
            btnLater.Text = "Not now";
            btnLater.UseVisualStyleBackColor = true;
            // 
            // frmManualMaintenance
            // 
            AcceptButton = btnMaintenance;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnLater;
            ClientSize = new Size(480, 134);
            Controls.Add(lblMessage);
            Controls.Add(picIcon);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmManualMaintenance";
            StartPosition = FormStartPosition.CenterParent;
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
