/*
 * Picture screen with one button, filled by DisplayMessage, whose false result tells the caller
 * not to show it. The button is both the accept and the cancel button and returns OK, so Enter,
 * Escape and the button all end the screen the same way.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.Manager.Properties;
using Fenriro.UICommon;

namespace Fenriro.Manager
{
    /// <summary>
    /// Shows the welcome picture a distributor may place beside the master file (altscrn.dat)
    /// before the setup wizard opens.
    /// </summary>
    public class frmSplashScreen : Form
    {
        private IContainer components = null;
        private PictureBox pbScreen;
        private Panel pnlBottom;
        private Button btnNext;

        public frmSplashScreen()
        {
            InitializeComponent();
            Icon = ProductBrandManager.ProductIcon;
        }

        /// <summary>
        /// Loads the picture in FileName, with Title as the window title and ButtonText on its one
        /// button. Returns false when the file is not a picture that can be loaded; the screen is
        /// then not worth showing.
        /// </summary>
        public bool DisplayMessage(string Title, string FileName, string ButtonText)
        {
            try
            {
                using (Image picture = Image.FromFile(FileName))
                {
                    // Copying into a new Bitmap lets the using block dispose the loaded image,
                    // which releases the file that Image.FromFile keeps open.
                    pbScreen.Image = new Bitmap(picture);
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmSplashScreen - Cannot load " + FileName + ": " + ex.Message);
                return false;
            }
            Text = Title;
            btnNext.Text = ButtonText;
            // The window fits the picture, at least 300 wide, with the bottom panel under it: a
            // 200 by 150 picture gives a 300 by 190 client area with the 40-pixel panel.
            ClientSize = new Size(Math.Max(pbScreen.Image.Width, 300), pbScreen.Image.Height + pnlBottom.Height);
            return true;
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
            pbScreen = new PictureBox();
            pnlBottom = new Panel();
            btnNext = new Button();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)pbScreen).BeginInit();
            SuspendLayout();
            // 
            // pbScreen
            // 
            pbScreen.Dock = DockStyle.Fill;
            pbScreen.Location = new Point(0, 0);
            pbScreen.Name = "pbScreen";
            pbScreen.Size = new Size(480, 320);
            pbScreen.SizeMode = PictureBoxSizeMode.CenterImage;
            pbScreen.TabIndex = 0;
            pbScreen.TabStop = false;
            // 
            // pnlBottom
            // 
            pnlBottom.BackgroundImage = Resources.Dimmed;
            pnlBottom.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBottom.Controls.Add(btnNext);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 320);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(480, 40);
            pnlBottom.TabIndex = 1;
            // 
            // btnNext
            // 
            btnNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnNext.DialogResult = DialogResult.OK;
            btnNext.Location = new Point(383, 8);
            btnNext.Name = "btnNext";
            btnNext.Size = new Size(85, 23);
            btnNext.TabIndex = 0;
            btnNext.Text = "Next";
            btnNext.UseVisualStyleBackColor = true;
            // 
            // frmSplashScreen
            // 
            AcceptButton = btnNext;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            CancelButton = btnNext;
            ClientSize = new Size(480, 360);
            Controls.Add(pbScreen);
            Controls.Add(pnlBottom);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmSplashScreen";
            StartPosition = FormStartPosition.CenterScreen;
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)pbScreen).EndInit();
            ResumeLayout(false);
        }
    }
}
