// Stand-in for Aspose.Words.Document (Aspose.Words.dll): pages are not laid out, so a .docx
// counts the pages Word stored in docProps/app.xml (else one), each of the size in its first
// w:pgSz (twips: 20 a point); any other document is one Letter page.
using System;
using System.Drawing;
using Aspose.Words.Rendering;
using Fenriro.Stubs.Aspose;

namespace Aspose.Words
{
    public class Document
    {
        private readonly int pageCount = 1;
        private readonly SizeF pageSize = new SizeF(612, 792);

        public Document(string FileName)
        {
            PackageReader.CheckExists(FileName);
            double[] pages = PackageReader.ReadNumbers(FileName, "docProps/app.xml", @"<Pages>(\d+)</Pages>");
            if (pages != null && pages[0] > 0) pageCount = (int)pages[0];
            double[] size = PackageReader.ReadNumbers(FileName, "word/document.xml", @"<w:pgSz\s+w:w=""(\d+)""\s+w:h=""(\d+)""");
            if (size != null) pageSize = new SizeF((float)(size[0] / 20), (float)(size[1] / 20));
        }

        public int PageCount
        {
            get { return pageCount; }
        }

        public PageInfo GetPageInfo(int PageIndex)
        {
            if (PageIndex < 0 || PageIndex >= pageCount) throw new ArgumentOutOfRangeException("PageIndex");
            return new PageInfo(pageSize);
        }

        /// <summary>
        /// Draws the blank page, white, at (X, Y) at Scale for the Graphics' resolution, and
        /// returns its size in points times Scale.
        /// </summary>
        public SizeF RenderToScale(int PageIndex, Graphics Graphics, float X, float Y, float Scale)
        {
            SizeF size = new SizeF(pageSize.Width * Scale, pageSize.Height * Scale);
            Graphics.FillRectangle(Brushes.White, X, Y, size.Width * Graphics.DpiX / 72, size.Height * Graphics.DpiY / 72);
            return size;
        }
    }
}
