/*
 * Produces a preview bitmap of a PDF file through Aspose.Pdf.Kit, scaled to fit a maximum size.
 * GetInstance builds one shared instance and attempts the license once, setting the static
 * activated flag that GetFilePreview checks before converting. Every failure path returns the
 * NoFilePreview resource. Only the first image the converter yields is used, so the requested page
 * number does not select a page.
 */
using System;
using System.Drawing;
using System.IO;
using Fenriro.UICommon;

namespace Fenriro.FilePreviewLib
{
    public class AsposePdfKitPreviewProvider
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
        private AsposePdfKitPreviewProvider() 
        {
        }

        //- Instance
        static AsposePdfKitPreviewProvider instance = null;
        /// <summary>
        /// Lazily creates the single instance; the license is attempted only on that first call, so
        /// after a failure Activated stays false for the life of the process.
        /// </summary>
        internal static AsposePdfKitPreviewProvider GetInstance()
        {
            if (instance == null)
            {
                instance = new AsposePdfKitPreviewProvider();
                try
                {
                    //- Activate Aspose license
                    //-+
                    Aspose.Pdf.Kit.License license = new Aspose.Pdf.Kit.License();
                    license.SetLicense("Aspose.Total.lic");                    
                    //-+
                    activated = true;
                }
                catch (Exception ex)
                {
                    //- We don't need to stop execution here, log only
                    UILogProvider.WriteToLog("Cannot license Aspose.Pdf.Kit");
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
            // PDF previews always report one page: this value is not updated after the conversion.
            NumberOfPages = 1;

            //- Check activated
            if (!AsposePdfKitPreviewProvider.Activated)
            {
                UILogProvider.WriteToLog("Cannot create Aspose.PDF.Kit preview - Has not been licensed");
                //-
                return Properties.Resources.NoFilePreview;
            }

            //- Check Page Number
            if (PageNumber < 0) PageNumber = 0;

            try
            {
                Aspose.Pdf.Kit.PdfConverter converter = new Aspose.Pdf.Kit.PdfConverter();

                // The file must be bound and converted before HasNextImage and GetNextImage can
                // hand out page images.
                converter.BindPdf(FilePath);
                converter.DoConvert();
                MemoryStream ms = new MemoryStream();

                // If the converter yields no image, ms stays empty, so new Bitmap(ms) below
                // throws; the catch then logs it and NoFilePreview is returned.
                if (converter.HasNextImage())
                {
                    converter.GetNextImage((Stream)ms);
                }

                //- Prepare Bitmap and Graphics objects
                Bitmap _bitmap = new Bitmap(ms);
                //-
                Bitmap bmp2 = new Bitmap(_bitmap, FilePreviewProvider.GetNewSize(_bitmap.Width,
                    _bitmap.Height, MaxWidth, MaxHeight));


                // Only the scaled copy is kept. The full-size image is disposed, the converter
                // closed and a collection forced so their memory is released at once.
                _bitmap.Dispose();
                _bitmap = null;

                converter.Close();
                converter = null;
                GC.Collect();
                //- return resized Bitmap
                return bmp2;
                
            }
            catch (Exception ex)
            {
                //- Log the exception
                UILogProvider.WriteToLog("Cannot create Aspose.PDF.Kit preview");
                UILogProvider.WriteToLog(ex.Message);
            }
            // Reached only after the exception above has been logged.
            return Properties.Resources.NoFilePreview;
        }
 
        /// <summary>
        /// Does nothing; the converter is closed inside each preview call.
        /// </summary>
        public void Close()
        {
        }        
            
    }
}
