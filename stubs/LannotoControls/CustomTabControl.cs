// Stand-in for Lannoto.Controls.CustomTabControl, a third-party tab control that draws its tabs in
// a chosen style. Here it is the plain Windows Forms tab control: the style and its colours are
// kept as set, and the tabs are drawn as TabControl draws them.
using System.ComponentModel;
using System.Windows.Forms;

namespace Lannoto.Controls
{
    public class CustomTabControl : TabControl
    {
        private TabStyle displayStyle = TabStyle.Default;
        private TabStyleProvider displayStyleProvider = new TabStyleProvider();

        public TabStyle DisplayStyle
        {
            get { return displayStyle; }
            set { displayStyle = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TabStyleProvider DisplayStyleProvider
        {
            get { return displayStyleProvider; }
        }
    }
}
