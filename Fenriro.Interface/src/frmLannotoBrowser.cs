/*
 * Main browser window: after designer setup, its title becomes the brand's product name plus "
 * Browser".
 */
using System.Windows.Forms;

namespace Fenriro.Interface
{
    public partial class frmLannotoBrowser : Form
    {
        public frmLannotoBrowser()
        {
            InitializeComponent();
            this.Text = Fenriro.Common.ProductBrandManager.ProductName + " Browser";                
        }        
    }
}
