// Stand-in for Aspose.Slides.Pptx.SlideEx (Aspose.Slides.dll): a thumbnail is a blank image of
// the slide's size in points times the scale.
using System.Drawing;
using Fenriro.Stubs.Aspose;

namespace Aspose.Slides.Pptx
{
    public class SlideEx
    {
        private readonly double width;
        private readonly double height;

        internal SlideEx(double Width, double Height)
        {
            width = Width;
            height = Height;
        }

        public Bitmap GetThumbnail(float ScaleX, float ScaleY)
        {
            return PackageReader.BlankPage((int)(width * ScaleX), (int)(height * ScaleY));
        }
    }
}
