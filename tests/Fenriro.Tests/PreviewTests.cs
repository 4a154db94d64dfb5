/*
 * Checks the preview providers and the dialog box against known inputs. A text file must render
 * onto a fixed 475×600 white page. Picture sizing must keep the aspect ratio inside a bounding
 * box. A hand-built .docx must report its page count and page size, and a missing file must fall
 * back to a small image. Each test writes its files into a per-instance temp folder, which xUnit
 * creates through the constructor and removes through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.FilePreviewLib;
using Fenriro.SystemController;
using Fenriro.UICommon;
using Xunit;

namespace Fenriro.Tests
{
    public class PreviewTests : IDisposable
    {
        /// <summary>
        /// The folder name includes a fresh GUID, so test instances running in parallel never share
        /// files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fenriro-preview-" + Guid.NewGuid().ToString("N"));

        public PreviewTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TextFileIsDrawnOnAWhitePage()
        {
            string path = Path.Combine(dir, "notes.txt");
            // Forty lines of wide glyphs are enough to reach the top-left text area that the last
            // assertion samples.
            File.WriteAllText(path, string.Join(Environment.NewLine, Enumerable.Repeat("MMMMMMMMMMMMMMMMMMMM", 40)));

            using (Bitmap preview = FilePreviewProvider.TextPreviewProvider.GetFilePreview(path))
            {
                Assert.Equal(new Size(475, 600), preview.Size);
                // Pixel (470, 595) sits near the bottom-right corner, where the expected page
                // still shows white background.
                Assert.Equal(Color.White.ToArgb(), preview.GetPixel(470, 595).ToArgb());
                // Some pixel between x=20 and x=119 on row 25 must differ from white, which shows
                // that text was drawn near the top-left.
                Assert.Contains(Enumerable.Range(20, 100), x => preview.GetPixel(x, 25).ToArgb() != Color.White.ToArgb());
            }
        }

        [Fact]
        public void PictureTooWideAndTooHighKeepsItsShape()
        {
            string path = Path.Combine(dir, "wide.png");
            using (Bitmap picture = new Bitmap(2000, 1000))
            {
                picture.Save(path, ImageFormat.Png);
            }

            using (Image picture = Image.FromFile(path))
            using (Bitmap preview = new Bitmap(picture, FilePreviewProvider.GetNewSize(picture.Width, picture.Height, 1500, 600)))
            {
                // Fitting 2000×1000 into 1500×600: scaling by width gives 1500×750, which is too
                // tall, so scaling by height (0.6) gives 1200×600 and keeps the 2:1 shape.
                Assert.Equal(new Size(1200, 600), preview.Size);
            }
            // The transposed case: 1000×2000 into 600×1500 scales by width (0.6) to 600×1200,
            // which fits under 1500.
            Assert.Equal(new Size(600, 1200), FilePreviewProvider.GetNewSize(1000, 2000, 600, 1500));
        }

        [Fact]
        public void WordDocumentGivesItsLastPageWhenAskedPastTheEnd()
        {
            string path = Path.Combine(dir, "letter.docx");
            // The package holds only the two parts the provider is expected to read: the page
            // count in app.xml and the section's page size in document.xml.
            using (ZipArchive package = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                using (StreamWriter part = new StreamWriter(package.CreateEntry("docProps/app.xml").Open()))
                    part.Write("<Properties><Pages>3</Pages></Properties>");
                using (StreamWriter part = new StreamWriter(package.CreateEntry("word/document.xml").Open()))
                    part.Write("<w:document><w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/></w:sectPr></w:document>");
            }
            int pages;

            // Page 7 is requested from a three-page document, and the expected result is a bitmap
            // of the page size together with pages set to 3.
            using (Bitmap page = FilePreviewProvider.AsposeWordsPreviewProvider.GetFilePreview(path, 7, out pages, 400, 600))
            {
                Assert.Equal(3, pages);
                // The page size is given in twips: 11906 / 1440 × 96 ≈ 794 and 16838 / 1440 × 96 ≈
                // 1123 pixels at 96 dpi. That page is then fitted into 400×600.
                Assert.Equal(FilePreviewProvider.GetNewSize(794, 1123, 400, 600), page.Size);
            }
            // For a file that does not exist, the provider is expected to report one page and
            // return a 16×16 image rather than throw.
            Bitmap missing = FilePreviewProvider.AsposeWordsPreviewProvider.GetFilePreview(Path.Combine(dir, "gone.docx"), 0, out pages, 400, 600);
            Assert.Equal(1, pages);
            Assert.Equal(new Size(16, 16), missing.Size);
        }

        [Fact]
        public void DialogBoxShowsEachModuleErrorAndAddsLaterMessages()
        {
            // One module carries error 9403 and the other is built without an error code. Only the
            // first is expected to show up in the message text.
            List<ModuleErrorStruct> errors = new List<ModuleErrorStruct> { new ModuleErrorStruct("Documents", 9403), new ModuleErrorStruct("Music") };
            MessageEventArgs first = new MessageEventArgs(9402, errors, "", "disk full", Definitions.MessageSeverity.ERROR);
            MessageEventArgs second = new MessageEventArgs(9403, new ModuleErrorStruct("Pictures", 0), "", "", Definitions.MessageSeverity.ERROR);

            using (frmWhDialogBox box = new frmWhDialogBox(first, true, false, true))
            {
                box.AddMessage(second, false, false, true);
                Control[] title = box.Controls.Find("lblTitle", true);
                Control[] text = box.Controls.Find("txtMessage", true);

                // The title comes from the first message's code only, even after a second message
                // has been added.
                Assert.Equal(StatusMessages.TranslateError(9402), title[0].Text);
                // Expected layout: the module line, the bracketed detail, the restart notice, then
                // a blank line before the text of the added message.
                Assert.Equal("Documents: " + StatusMessages.TranslateError(9403) + Environment.NewLine + "[disk full]" + Environment.NewLine
                    + "The backup engine will be restarted." + Environment.NewLine + Environment.NewLine + StatusMessages.TranslateError(9403), text[0].Text);
            }
        }
    }
}
