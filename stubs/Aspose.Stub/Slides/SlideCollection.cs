// Stand-in for the slide collection of Aspose.Slides.Presentation (Aspose.Slides.dll).
namespace Aspose.Slides
{
    public class SlideCollection
    {
        private readonly int count;

        internal SlideCollection(int Count)
        {
            count = Count;
        }

        public int Count
        {
            get { return count; }
        }
    }
}
