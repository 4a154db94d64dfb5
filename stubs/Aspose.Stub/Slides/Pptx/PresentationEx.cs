// Stand-in for Aspose.Slides.Pptx.PresentationEx (Aspose.Slides.dll), the reader of .pptx and
// .ppsx files: one slide a ppt/slides/slideN.xml part, all of the size in ppt/presentation.xml
// (sldSz, in EMU: 12700 a point), else 720 x 540 points.
using Fenriro.Stubs.Aspose;

namespace Aspose.Slides.Pptx
{
    public class PresentationEx
    {
        private SlideExCollection slides;

        public PresentationEx(string FileName)
        {
            PackageReader.CheckExists(FileName);
            int count = PackageReader.CountParts(FileName, @"^ppt/slides/slide\d+\.xml$");
            double[] size = PackageReader.ReadNumbers(FileName, "ppt/presentation.xml", @"<p:sldSz\s+cx=""(\d+)""\s+cy=""(\d+)""");
            slides = new SlideExCollection(count > 0 ? count : 1,
                size != null ? size[0] / 12700 : 720, size != null ? size[1] / 12700 : 540);
        }

        public SlideExCollection Slides
        {
            get { return slides; }
        }
    }
}
