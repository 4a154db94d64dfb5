/*
 * Borderless progress form that shows itself by raising Opacity when its progress control leaves
 * idle, and hides again at 0 when it returns to idle. SetupLocation puts it against a parent's
 * bottom-right corner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.UICommon;


namespace Fenriro.Interface
{
    public partial class frmProgressPanel : Form
    {
        public frmProgressPanel()
        {
            InitializeComponent();
            progressPanelControl1.SwitchedFromIdle += new EventHandler(progressPanelControl1_SwitchedFromIdle);
            progressPanelControl1.SwitchedToIdle += new EventHandler(progressPanelControl1_SwitchedToIdle);
        }

        private void progressPanelControl1_SwitchedToIdle(object sender, EventArgs e)
        {
            if( this.Opacity > 0d )
            {
                this.Opacity = 0d;
            }
        }

        private void progressPanelControl1_SwitchedFromIdle(object sender, EventArgs e)
        {
            if(this.Opacity < 100d)
            {
                this.Opacity = 100d;
            }
        }

        public void SetupLocation(Control ParentControl)
        {            
            // Example: parent Bottom 600 and the designer height of 75 give Top 525; parent Right
            // 800 and width 274 give Left 526.
            this.Top = ParentControl.Bottom - this.Size.Height;            
            this.Left = ParentControl.Right - this.Size.Width;
        }
    }
}
