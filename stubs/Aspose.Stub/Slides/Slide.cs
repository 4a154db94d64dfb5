// Stand-in for Aspose.Slides.Slide (Aspose.Slides.dll): a thumbnail is a blank image of the
// slide's size in points times the scale.
using System.Drawing;
using Fenriro.Stubs.Aspose;

namespace Aspose.Slides
{
    public class Slide
    {
        private readonly double width;
        private readonly double height;

        internal Slide(double Width, double Height)
        {
            width = Width;
            height = Height;
        }

        public Image GetThumbnail(float ScaleX, float ScaleY)
        {
            return PackageReader.BlankPage((int)(width * ScaleX), (int)(height * ScaleY));
        }
    }
}
