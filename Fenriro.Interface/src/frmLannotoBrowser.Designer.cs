namespace Fenriro.Interface
{
    partial class frmLannotoBrowser
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLannotoBrowser));
            this.lannotoBrowserControl1 = new Fenriro.Interface.LannotoBrowserControl();
            this.SuspendLayout();
            // 
            // lannotoBrowserControl1
            // 
            this.lannotoBrowserControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lannotoBrowserControl1.Location = new System.Drawing.Point(0, 0);
            this.lannotoBrowserControl1.Name = "lannotoBrowserControl1";
            this.lannotoBrowserControl1.Size = new System.Drawing.Size(842, 552);
            this.lannotoBrowserControl1.TabIndex = 0;
            // 
            // frmLannotoBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(842, 552);
            this.Controls.Add(this.lannotoBrowserControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmLannotoBrowser";
            this.Text = "Browser";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
        }

        #endregion

        private LannotoBrowserControl lannotoBrowserControl1;
    }
}
