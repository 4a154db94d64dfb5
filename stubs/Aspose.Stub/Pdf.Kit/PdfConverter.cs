// Stand-in for Aspose.Pdf.Kit.PdfConverter (Aspose.Pdf.Kit.dll): gives one blank PNG image a
// page. Pages are the "/Type /Page" objects of the file, their size the first /MediaBox in
// points at 96 dpi (Letter when none can be read, as in a compressed object stream).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Fenriro.Stubs.Aspose;

namespace Aspose.Pdf.Kit
{
    public class PdfConverter
    {
        private string fileName;
        private int pages = 0;
        private int nextPage = 0;
        private Size pageSize = new Size(816, 1056);

        public void BindPdf(string FileName)
        {
            PackageReader.CheckExists(FileName);
            fileName = FileName;
        }

        public void DoConvert()
        {
            string text = Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(fileName));
            pages = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
            Match box = Regex.Match(text, @"/MediaBox\s*\[\s*(-?[\d.]+)\s+(-?[\d.]+)\s+(-?[\d.]+)\s+(-?[\d.]+)\s*\]");
            if (box.Success)
            {
                CultureInfo invariant = CultureInfo.InvariantCulture;
                double width = double.Parse(box.Groups[3].Value, invariant) - double.Parse(box.Groups[1].Value, invariant);
                double height = double.Parse(box.Groups[4].Value, invariant) - double.Parse(box.Groups[2].Value, invariant);
                pageSize = new Size((int)Math.Round(width * 96 / 72), (int)Math.Round(height * 96 / 72));
            }
        }

        public bool HasNextImage()
        {
            return nextPage < pages;
        }

        public void GetNextImage(Stream OutputStream)
        {
            using (Bitmap page = PackageReader.BlankPage(pageSize.Width, pageSize.Height))
            {
                page.Save(OutputStream, ImageFormat.Png);
            }
            // Left at the image's start: the preview reads the stream straight after this call.
            OutputStream.Position = 0;
            nextPage++;
        }

        public void Close()
        {
            fileName = null;
        }
    }
}
