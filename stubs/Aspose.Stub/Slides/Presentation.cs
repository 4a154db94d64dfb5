// Stand-in for Aspose.Slides.Presentation (Aspose.Slides.dll), the reader of .ppt and .pps
// files: a binary presentation counts as one slide of the default 720 x 540 points.
using System;
using Fenriro.Stubs.Aspose;

namespace Aspose.Slides
{
    public class Presentation
    {
        private SlideCollection slides = new SlideCollection(1);

        public Presentation(string FileName)
        {
            PackageReader.CheckExists(FileName);
        }

        public SlideCollection Slides
        {
            get { return slides; }
        }

        /// <summary>
        /// Position counts from 1.
        /// </summary>
        public Slide GetSlideByPosition(int Position)
        {
            if (Position < 1 || Position > slides.Count) throw new ArgumentOutOfRangeException("Position");
            return new Slide(720, 540);
        }
    }
}
