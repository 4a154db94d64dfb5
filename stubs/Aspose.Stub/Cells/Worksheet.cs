// Stand-in for Aspose.Cells.Worksheet (Aspose.Cells.dll): a sheet's image is a blank Letter page
// at 96 dpi (816 x 1056), as the cells are not drawn.
using System.Drawing;
using Fenriro.Stubs.Aspose;

namespace Aspose.Cells
{
    public class Worksheet
    {
        public Bitmap SheetToImage()
        {
            return PackageReader.BlankPage(816, 1056);
        }
    }
}
