/*
 * Renders one page of a Word document into a preview bitmap through Aspose.Words, scaled to fit a
 * maximum size. GetInstance creates one shared instance and tries the license once, storing the
 * result in the static activated flag. GetFilePreview returns the NoFilePreview resource when that
 * flag is false or when loading or rendering throws. Otherwise the page is drawn at full size onto
 * a white 96 DPI bitmap and then shrunk with FilePreviewProvider.GetNewSize.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Fenriro.UICommon;

namespace Fenriro.FilePreviewLib
{
    public class AsposeWordsPreviewProvider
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
        private AsposeWordsPreviewProvider() 
        {
        }

        //- Instance
        static AsposeWordsPreviewProvider instance = null;
        /// <summary>
        /// The license is attempted only when the instance is first created, so Activated reflects
        /// that single attempt.
        /// </summary>
        internal static AsposeWordsPreviewProvider GetInstance()
        {
            if (instance == null)
            {
                instance = new AsposeWordsPreviewProvider();
                try
                {
                    //- Activate Aspose license
                    Aspose.Words.License license = new Aspose.Words.License();
                    license.SetLicense("Aspose.Total.lic");
                    //-+
                    activated = true;
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("Cannot license Aspose.Words");
                    UILogProvider.WriteToLog(ex.Message);
                    //-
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

            //- Check activated
            if (!AsposeWordsPreviewProvider.Activated)
            {
                UILogProvider.WriteToLog("Cannot create Aspose.Words preview - not licensed");
                //-
                return Properties.Resources.NoFilePreview;
            }
            //- Check page number
            if (PageNumber < 0) PageNumber = 0;
            //-            
            try
            {
                //- Load Word file
                Aspose.Words.Document doc = new Aspose.Words.Document(FilePath);
                //- Get page count
                NumberOfPages = doc.PageCount;
                if (NumberOfPages <= 0) NumberOfPages = 1;
                // PageNumber is zero-based and clamped into range: a 5-page document asked for
                // page 12 renders index 4. A document reporting zero pages is treated as one page.
                if (PageNumber > NumberOfPages - 1) PageNumber = NumberOfPages - 1;
                //- Get size in pixels
                Aspose.Words.Rendering.PageInfo page =
                    (Aspose.Words.Rendering.PageInfo)doc.GetPageInfo(PageNumber);
                // Scale 1 at 96 DPI gives the page's natural pixel size; an 8.5 by 11 inch page
                // becomes 816 by 1056 pixels.
                Size size = page.GetSizeInPixels(1f, 96f);
                //- Create empty bmp
                Bitmap bmp = new Bitmap(size.Width, size.Height);
                // The bitmap's resolution is set to the same 96 DPI that was used to compute its
                // pixel size.
                bmp.SetResolution(96, 96);

                // The Graphics is disposed before bmp is copied below. The page is painted from
                // the top-left corner at scale 1 over a white background.
                using (Graphics graph = Graphics.FromImage(bmp))
                {
                    //-
                    graph.Clear(Color.White);
                    //- Render to scale
                    doc.RenderToScale(PageNumber, graph, 0f, 0f, 1f);
                }
                //- Create new Bitmap, fits requested size
                Bitmap bmp2 = new Bitmap(bmp, FilePreviewProvider.GetNewSize(bmp.Width,
                    bmp.Height, MaxWidth, MaxHeight));
                //- Cleanup
                bmp.Dispose();
                // Only the fitted copy survives; the full-size render is disposed, the document
                // dropped and a collection forced.
                bmp = null;
                doc = null;
                GC.Collect();
                //- return resized Bitmap
                return bmp2;
            }
            catch (Exception ex)
            {
                //- Log the exception
                UILogProvider.WriteToLog("Cannot create Aspose.Words preview");
                UILogProvider.WriteToLog(ex.Message);
            }
            // Reached only after the exception above has been logged.
            return Properties.Resources.NoFilePreview;

        }

        /// <summary>
        /// Does nothing; the document is dropped within each preview call.
        /// </summary>
        public void Close()
        {
        }

    }
}
