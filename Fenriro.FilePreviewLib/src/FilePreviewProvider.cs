/*
 * Holds the shared size-fitting rule and the access points for the preview providers. GetNewSize
 * shrinks a width and height to fit inside a maximum box while keeping their ratio, and each
 * Aspose provider calls it before returning a bitmap. The static properties hand out the single
 * Aspose provider instances, which attempt their license on first access. Each read of
 * TextPreviewProvider creates a fresh text provider. CleanTempFolder removes the temporary folders
 * under the master path that the preview form copies files into.
 */
using System;
using System.Drawing;
using System.IO;
using Fenriro.Common;
using Fenriro.UICommon;

namespace Fenriro.FilePreviewLib
{
    public static class FilePreviewProvider
    {
        
        #region - Resize Method -
            /// <summary>
            /// Returns a size no larger than MaxWidth by MaxHeight, keeping the aspect ratio and
            /// never enlarging; the int casts truncate toward zero. For example, 800x600 into
            /// 400x600 exceeds only on width: the scale is 0.5, giving 400x300.
            /// </summary>
            public static Size GetNewSize(int Width, int Height, int MaxWidth, int MaxHeight)
            {
                //-
                if ((Width <= MaxWidth) && (Height <= MaxHeight))
                {
                    //- No Resize Needed, 
                    return new Size(Width, Height);
                }
                else if ((Width > MaxWidth) && (Height <= MaxHeight))
                {
                    //- Width larger only
                    int newWidth = MaxWidth;
                    //-
                    double scale = (double)newWidth / (double)Width;
                    //-
                    int newHeight = (int)((double)Height * scale);
                    //-
                    return new Size(newWidth, newHeight);
                }
                else if ((Width <= MaxWidth) && (Height > MaxHeight))
                {
                    //- Height larger only
                    int newHeight = MaxHeight;
                    //-
                    double scale = (double)newHeight / (double)Height;
                    //-
                    int newWidth = (int)((double)Width * scale);
                    //-
                    return new Size(newWidth, newHeight);
                }
                else //- (Width > MaxWidth && Height > MaxHeight))
                {
                    //- width and height to large
                    if ((Width-MaxWidth) > (Height-MaxHeight))
                    {
                        //- Width is bigger
                        int newWidth = MaxWidth;
                        //-
                        double scale = (double)newWidth / (double)Width;
                        //-
                        int newHeight = (int)((double)Height * scale);
                        //- Resize until both width and height fit
                        if (newHeight > MaxHeight)
                        {
                            // Still too high: scaled on height instead, so the shape is kept:
                            // 2000x1000 into 1500x600 gives 1500x750, then 1200x600.
                            newHeight = MaxHeight;
                            // The branch is chosen by the pixel excess on each side rather than by
                            // ratio, which is why this second check can be needed.
                            newWidth = (int)((double)Width * ((double)MaxHeight / (double)Height));
                        }
                        //-
                        return new Size(newWidth, newHeight);
                    }
                    else
                    {
                        //- Height is bigger
                        int newHeight = MaxHeight;
                        //-
                        double scale = (double)newHeight / (double)Height;
                        //-
                        int newWidth = (int)((double)Width * scale);
                        //- Resize until both width and height fit
                        if (newWidth > MaxWidth)
                        {
                            // Mirror case: still too wide, so scaled on width instead.
                            newWidth = MaxWidth;
                            newHeight = (int)((double)Height * ((double)MaxWidth / (double)Width));
                        }
                        // In this branch, 1000x2000 into 800x1000 has excesses of 200 and 1000, so
                        // height leads: scale 0.5 gives 500x1000, which fits. Equal excesses also
                        // land here.
                        return new Size(newWidth, newHeight);
                    }
                }
            }
        #endregion
        
        #region - Get Previews -
        /// <summary>
        /// This property and the next three each return the one shared provider from GetInstance.
        /// The first read also attempts that provider's Aspose license, and the static field stores
        /// what GetInstance returned.
        /// </summary>
        public static AsposePdfKitPreviewProvider AsposePdfKitPreviewProvider
        {
            get 
            {
                FilePreviewProvider.asposePdfKitPreviewProvider =
                    Fenriro.FilePreviewLib.AsposePdfKitPreviewProvider.GetInstance();
                return FilePreviewProvider.asposePdfKitPreviewProvider;
            }            
        }
        public static AsposeCellsPreviewProvider AsposeCellsPreviewProvider
        {
            get
            {
                FilePreviewProvider.asposeCellsPreviewProvider =
                    Fenriro.FilePreviewLib.AsposeCellsPreviewProvider.GetInstance();
                return FilePreviewProvider.asposeCellsPreviewProvider;
            }
        }
        public static AsposeSlidesPreviewProvider AsposeSlidesPreviewProvider
        {
            get
            {
                FilePreviewProvider.asposeSlidesPreviewProvider =
                    Fenriro.FilePreviewLib.AsposeSlidesPreviewProvider.GetInstance();
                return FilePreviewProvider.asposeSlidesPreviewProvider;
            }
        }
        public static AsposeWordsPreviewProvider AsposeWordsPreviewProvider
        {
            get
            {
                FilePreviewProvider.asposeWordsPreviewProvider =
                    Fenriro.FilePreviewLib.AsposeWordsPreviewProvider.GetInstance();
                return FilePreviewProvider.asposeWordsPreviewProvider;
            }
        }
        public static TextDocumentFilePreviewProvider TextPreviewProvider 
        {
            get
            {
                // Unlike the Aspose providers, every read constructs a new text provider and
                // overwrites the stored one, so Close only reaches the most recently handed-out
                // instance.
                FilePreviewProvider.textPreviewProvider = new TextDocumentFilePreviewProvider();
                return FilePreviewProvider.textPreviewProvider;
            }            
        }
        

        /// <summary>
        /// These fields are written and returned by the getters above; only textPreviewProvider is
        /// read elsewhere, by Close.
        /// </summary>
        private static TextDocumentFilePreviewProvider textPreviewProvider;        
        private static AsposeWordsPreviewProvider asposeWordsPreviewProvider;        
        private static AsposeSlidesPreviewProvider asposeSlidesPreviewProvider;
        private static AsposeCellsPreviewProvider asposeCellsPreviewProvider;
        private static AsposePdfKitPreviewProvider asposePdfKitPreviewProvider;
        #endregion

        public static void Close() 
        {
            // textPreviewProvider stays null until TextPreviewProvider has been read at least
            // once; the Aspose providers are not closed here.
            if (textPreviewProvider != null) textPreviewProvider.Close();            
        }

        /// <summary>
        /// Deletes Lannoto_Temp and then Preview_Temp, where the preview form puts its copies, with
        /// all their contents. Returns false on the first failure, for example a file still open,
        /// and a folder not yet reached is left as is.
        /// </summary>
        public static bool CleanTempFolder()
        {
            try
            {

                // Both folder paths are built by appending to the master path with a backslash
                // separator. Any exception from forming them or deleting is logged the same way.
                DirectoryInfo lannotoDir = new DirectoryInfo(
                    XMLMasterFile.GetMasterPath() + "\\Lannoto_Temp");

                if (lannotoDir.Exists)
                {
                    lannotoDir.Delete(true);
                }

                //-
                DirectoryInfo tempDir = new DirectoryInfo(
                    XMLMasterFile.GetMasterPath() + "\\Preview_Temp");

                if (tempDir.Exists)
                {
                    tempDir.Delete(true);
                }
                //-
                return true;
            }
            catch(Exception ex)
            {
                // The same message is logged whichever of the two folders failed.
                UILogProvider.WriteToLog("Cannot clean File Preview Temp Folder (Preview_Temp)");
                UILogProvider.WriteToLog(ex.Message);
                return false;
            }
        }
    }
}
