/*
 * Renders one worksheet of a spreadsheet file into a preview bitmap through Aspose.Cells, scaled
 * to fit a maximum size. GetInstance builds one shared instance lazily, tries the license once and
 * records the result in the static activated flag. GetFilePreview checks that flag before loading
 * anything. When licensing is missing or rendering throws, it returns the NoFilePreview resource.
 * Otherwise the sheet image is shrunk with FilePreviewProvider.GetNewSize.
 */
using System;
using System.Drawing;
using Fenriro.UICommon;

namespace Fenriro.FilePreviewLib
{
    public class AsposeCellsPreviewProvider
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

        //- Costructors
        private AsposeCellsPreviewProvider() 
        {
        }

        //-
        static AsposeCellsPreviewProvider instance = null;
        /// <summary>
        /// Only the first call constructs the instance and attempts the license. Later calls return
        /// the same object without retrying, so a failed license leaves Activated false for the
        /// rest of the process.
        /// </summary>
        internal static AsposeCellsPreviewProvider GetInstance()
        {
            if (instance == null)
            {
                instance = new AsposeCellsPreviewProvider();
                try
                {
                    //- Activate Aspose license
                    //-+
                    Aspose.Cells.License license = new Aspose.Cells.License();
                    license.SetLicense("Aspose.Total.lic");
                    //-+
                    activated = true;
                }
                catch (Exception ex)
                {
                    //- Log error, cannot acctivate
                    activated = false;
                    //-
                    UILogProvider.WriteToLog("Cannot License Aspose.Cells");
                    UILogProvider.WriteToLog(ex.Message);
                }
            }
            return instance;
        }

        //- GetFilePreview
        public Bitmap GetFilePreview(string FilePath, int PageNumber, out int NumberOfPages,
            int MaxWidth, int MaxHeight)
        {

            // Assigned before any return, so callers get a count on every path; the unlicensed and
            // failing paths report 1.
            NumberOfPages = 1;

            //- Check activated
            if (!AsposeCellsPreviewProvider.Activated)
            {
                UILogProvider.WriteToLog("Cannot create Aspose.Cells preview - has not been licensed");
                //-
                return Properties.Resources.NoFilePreview;
            }

            //- Check Page Number
            if (PageNumber < 0) PageNumber = 0;

            try
            {
                //- Load Excel File
                Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook();
                workbook.Open(FilePath);
                NumberOfPages = workbook.Worksheets.Count;
                if (NumberOfPages <= 0) NumberOfPages = 1;
                // Worksheets are the pages here, and PageNumber is zero-based and clamped into
                // range: with 3 sheets, a request for 7 becomes 2, the last sheet. A workbook
                // reporting no sheets is treated as one page.
                if (PageNumber > NumberOfPages - 1) PageNumber = NumberOfPages - 1;
                //- Get requested sheet
                Aspose.Cells.Worksheet sheet = workbook.Worksheets[PageNumber];
                //- Create Sheet Image
                Bitmap img = sheet.SheetToImage();
                //- Create new resized Bitmap
                Bitmap bmp2 = new Bitmap(img, FilePreviewProvider.GetNewSize(img.Width,
                    img.Height, MaxWidth, MaxHeight));
                //- Cleanup
                img.Dispose();
                // Only the scaled copy is kept. The full-size sheet image is disposed, the
                // workbook reference dropped and a collection forced so their memory is released
                // straight away.
                img = null;
                workbook = null;
                GC.Collect();
                //- return resized Bitmap
                return bmp2;
            }
            catch (Exception ex)
            {
                //- Log the exception
                UILogProvider.WriteToLog("Cannot create Aspose.Cells preview");
                UILogProvider.WriteToLog(ex.Message);
            }
            // Reached only after the exception above has been logged.
            return Properties.Resources.NoFilePreview;
        }

        /// <summary>
        /// Does nothing; each preview call releases its own workbook, and the instance holds no
        /// other state.
        /// </summary>
        public void Close()
        {
        }
    }
}
