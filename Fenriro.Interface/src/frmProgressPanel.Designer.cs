namespace Fenriro.Interface
{
    partial class frmProgressPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProgressPanel));
            this.progressPanelControl1 = new Fenriro.UICommon.ProgressPanelControl();
            this.SuspendLayout();
            // 
            // progressPanelControl1
            // 
            this.progressPanelControl1.AlwaysShow = false;
            this.progressPanelControl1.BackColor = System.Drawing.Color.Transparent;
            this.progressPanelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.progressPanelControl1.Location = new System.Drawing.Point(0, 0);
            this.progressPanelControl1.Name = "progressPanelControl1";
            this.progressPanelControl1.Size = new System.Drawing.Size(274, 75);
            this.progressPanelControl1.TabIndex = 0;
            // 
            // frmProgressPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(274, 75);
            this.Controls.Add(this.progressPanelControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmProgressPanel";
            this.Opacity = 0D;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "frmProgressPanel";
            this.ResumeLayout(false);
        }

        #endregion

        private Fenriro.UICommon.ProgressPanelControl progressPanelControl1;
    }
}
