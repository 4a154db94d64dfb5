// Stand-in for Aspose.Words.Rendering.PageInfo (Aspose.Words.dll): a page's size in points.
using System;
using System.Drawing;

namespace Aspose.Words.Rendering
{
    public class PageInfo
    {
        private readonly SizeF sizeInPoints;

        internal PageInfo(SizeF SizeInPoints)
        {
            sizeInPoints = SizeInPoints;
        }

        /// <summary>
        /// The page in whole pixels at Scale and Dpi, e.g. Letter (612 x 792 points) at 1 and 96
        /// dpi is 816 x 1056.
        /// </summary>
        public Size GetSizeInPixels(float Scale, float Dpi)
        {
            return new Size((int)Math.Round(sizeInPoints.Width * Scale * Dpi / 72), (int)Math.Round(sizeInPoints.Height * Scale * Dpi / 72));
        }
    }
}
