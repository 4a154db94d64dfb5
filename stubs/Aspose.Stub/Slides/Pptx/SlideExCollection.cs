// Stand-in for the slide collection of Aspose.Slides.Pptx.PresentationEx (Aspose.Slides.dll).
using System;

namespace Aspose.Slides.Pptx
{
    public class SlideExCollection
    {
        private readonly int count;
        private readonly double width;
        private readonly double height;

        internal SlideExCollection(int Count, double Width, double Height)
        {
            count = Count;
            width = Width;
            height = Height;
        }

        public int Count
        {
            get { return count; }
        }

        public SlideEx this[int Index]
        {
            get
            {
                if (Index < 0 || Index >= count) throw new ArgumentOutOfRangeException("Index");
                // Each read builds a new SlideEx from the stored size, unlike Aspose.Slides, which
                // returns the presentation's stored slide.
                return new SlideEx(width, height);
            }
        }
    }
}
