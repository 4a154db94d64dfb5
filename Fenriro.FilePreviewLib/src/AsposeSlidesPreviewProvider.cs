/*
 * Renders one slide of a PowerPoint file into a preview bitmap through Aspose.Slides, scaled to
 * fit a maximum size. GetInstance creates one shared instance and tries the license once,
 * recording the result in the static activated flag that GetFilePreview checks first. The
 * PresentationEx loader handles names ending in .PPTX or .PPSX; the Presentation loader handles
 * anything else. Names ending in .ALT or .DLT lose a fixed-length tail before that test. The
 * caller's page number is zero-based, as with the other providers, and becomes one-based here.
 */
using System;
using System.Drawing;
using Fenriro.UICommon;

namespace Fenriro.FilePreviewLib
{
    public class AsposeSlidesPreviewProvider
    {
        //- Constants
        private const int ASCII = 38;

        //- Licensing        
        private static bool activated = false;

        //- Properties
        public static bool Activated 
        {
            get { return activated; }                        
        }
              
        //- Constructors
        private AsposeSlidesPreviewProvider() 
        {
        }
        //- Instance
        static AsposeSlidesPreviewProvider instance = null;
        /// <summary>
        /// Only the first call constructs the instance and attempts the license; later calls reuse
        /// it, so a licensing failure is not retried.
        /// </summary>
        internal static AsposeSlidesPreviewProvider GetInstance()
        {
            if (instance == null)
            {
                instance = new AsposeSlidesPreviewProvider();
                try
                {
                    Aspose.Slides.License license = new Aspose.Slides.License();
                    license.SetLicense("Aspose.Total.lic");
                    activated = true;
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("Cannot license Aspose.Slides");
                    UILogProvider.WriteToLog(ex.Message);
                    activated = false;
                }
            }
            return instance;
        }
        
        //- GetFilePreview
        public Bitmap GetFilePreview(string FilePath, int PageNumber, out int NumberOfPages,
            int MaxWidth, int MaxHeight)
        {

            NumberOfPages = 1;
            // Callers pass a zero-based page. From here on PageNumber is one-based, matching
            // GetSlideByPosition and the PageNumber - 1 index used for PresentationEx.
            PageNumber++;
            Bitmap bmp = null;

            //- Check activated
            if (!AsposeSlidesPreviewProvider.Activated)
            {
                UILogProvider.WriteToLog("Cannot create Aspose.Slides preview - not licensed");
                //-
                return Properties.Resources.NoFilePreview;
            }

            //- Check page number
            if (PageNumber < 1) PageNumber = 1;
            //-
            try
            {                
                // filePath only decides which loader is used; both loaders are given FilePath as
                // it was passed in.
                string filePath = FilePath;

                try
                {
                    if (FilePath.ToUpper().EndsWith(".ALT")
                        || FilePath.ToUpper().EndsWith(".DLT"))
                    {
                        // Drops the last 24 characters. A name shorter than that throws, the empty
                        // catch swallows it, and filePath keeps the full name.
                        filePath = FilePath.Substring(0, FilePath.Length - 24);
                    }
                }
                catch { }
                //-

                if (filePath.ToUpper().EndsWith(".PPTX") || filePath.ToUpper().EndsWith(".PPSX"))
                {
                    //- Load Power Point File
                    Aspose.Slides.Pptx.PresentationEx presentation =
                        new Aspose.Slides.Pptx.PresentationEx(FilePath);
                    //-
                    NumberOfPages = presentation.Slides.Count;
                    if (NumberOfPages <= 0) NumberOfPages = 1;
                    // Clamped to the last slide. With 4 slides, a request for page 9 becomes 10
                    // after the increment and is clamped to 4, so index 3 is shown.
                    if (PageNumber > NumberOfPages) PageNumber = NumberOfPages;
                    //- Get requested Slide
                    Aspose.Slides.Pptx.SlideEx slide = presentation.Slides[PageNumber - 1];
                    //- Create Slide Image
                    bmp = slide.GetThumbnail(1,1);
        

                    presentation = null;
                }
                else
                {
                    //- Load Power Point File
                    Aspose.Slides.Presentation presentation =
                        new Aspose.Slides.Presentation(FilePath);
                    //-
                    NumberOfPages = presentation.Slides.Count;
                    if (NumberOfPages <= 0) NumberOfPages = 1;
                    if (PageNumber > NumberOfPages) PageNumber = NumberOfPages;
                    //- Get requested Slide
                    Aspose.Slides.Slide slide = presentation.GetSlideByPosition(PageNumber);
                    //- Create Slide Image
                    bmp = (Bitmap)slide.GetThumbnail(1,1);

        

                    presentation = null;
                }

                


                
                //- Create new Bitmap, fits requested size
                Bitmap bmp2 = new Bitmap(bmp, FilePreviewProvider.GetNewSize(bmp.Width,
                    bmp.Height, MaxWidth, MaxHeight));
                //- Cleanup
                bmp.Dispose();
                // Only the fitted copy survives; the full-size thumbnail is disposed and a
                // collection forced to free it straight away.
                bmp = null;
                GC.Collect();
                //- return resized Bitmap
                return bmp2;
            }
            catch (Exception ex)
            {
                //- Log the exception
                UILogProvider.WriteToLog("Cannot create Aspose.Slides preview");
                UILogProvider.WriteToLog(ex.Message);
            }
            // Reached only after the exception above has been logged.
            return Properties.Resources.NoFilePreview;
        }
        
        public void Close()
        {
        }        
    
    }
}
