/*
 * Builds preview bitmaps for FilePreview items on a BackgroundWorker, then starts a fade-in when
 * the work completes. LoadPreview hands the item to the worker. DoWork fills the item's
 * BitmapImage, PreviewLoaded, DrawRequired, page count and progress fields directly, so the item
 * is state shared with the UI while the worker runs. A ".dlt" path is first rebuilt into a temp
 * copy under the master path. The second switch then chooses a loader by extension: image decode,
 * text renderer, one of the Aspose-based page providers, or a fixed "unavailable" picture.
 * RunWorkerCompleted swaps in a low-alpha copy of the result and calls FadeIn on the item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Fenriro.Common;

namespace Fenriro.Interface
{
    public class FilePreviewDownloadManager
    {
        /// <summary>
        /// Replaced by LoadPreview whenever it is busy, so this field always refers to the most
        /// recently created worker.
        /// </summary>
        BackgroundWorker downloaderThread = new BackgroundWorker();
        public event EventHandler DownloadComplete;
        public event EventHandler PreviewDownloaded;

        public FilePreviewDownloadManager()
        {

            downloaderThread.WorkerReportsProgress = true;
            downloaderThread.WorkerSupportsCancellation = true;
            downloaderThread.DoWork += new DoWorkEventHandler(downloaderThread_DoWork);
            downloaderThread.ProgressChanged += new ProgressChangedEventHandler(downloaderThread_ProgressChanged);
            downloaderThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(downloaderThread_RunWorkerCompleted);
        }

        public bool IsBusy
        {
            get { return downloaderThread.IsBusy; }
        }

        /// <summary>
        /// A busy worker is not cancelled. A fresh worker with the same handlers takes its place,
        /// so the earlier job still runs to completion and still raises RunWorkerCompleted for its
        /// own item. The method returns true on both paths.
        /// </summary>
        public bool LoadPreview(FilePreview Item)
        {
            if (downloaderThread.IsBusy)
            {
                downloaderThread = new BackgroundWorker();
                downloaderThread.WorkerReportsProgress = true;
                downloaderThread.WorkerSupportsCancellation = true;
                downloaderThread.DoWork += new DoWorkEventHandler(downloaderThread_DoWork);
                downloaderThread.ProgressChanged += new ProgressChangedEventHandler(downloaderThread_ProgressChanged);
                downloaderThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(downloaderThread_RunWorkerCompleted);
            }
            downloaderThread.RunWorkerAsync(Item);
            return true;
        }

        #region BackgroundWorker

        /// <summary>
        /// Progress reaches the UI only through Source.ProgressValue and ProgressLabel, not through
        /// ReportProgress. The try-block handles each failure by choosing an image. If the item
        /// already has PreviewLoaded set, no loading happens and only the finally-block runs.
        /// </summary>
        private void downloaderThread_DoWork(object sender, DoWorkEventArgs e)
        {
            string Reason;
            FilePreview Source = (FilePreview)e.Argument;
            // Set before any work, so RunWorkerCompleted receives the item even when loading
            // failed and the catch-block supplied the fallback image.
            e.Result = Source;
            Source.ProgressValue = 0;
            Source.ProgressLabel = "Generating File Preview";
            try
            {
                if (!Source.PreviewLoaded)
                {
                    // A missing file gets the "no exist" resource image and is marked loaded and
                    // ready to draw, without reaching either switch.
                    if (!WhCopyUtilities.FileExists(Source.FilePath))
                    {
                        Source.BitmapImage = Fenriro.Interface.Properties.Resources.FilePreview_NoExist;
                        Source.PreviewLoaded = true;
                        Source.DrawRequired = true;
                    }
                    else
                    {
                        // Only the extensions listed below are rebuilt from the delta. .PPS and
                        // .PPSX are not in this list, so for those types the second switch
                        // receives the .dlt path itself.
                        if (Source.FilePath.EndsWith(".dlt"))
                        {
                            switch (Source.FileExtension.ToUpper())
                            {
                                case ".JPG":
                                case ".BMP":
                                case ".PNG":
                                case ".GIF":
                                case ".TIF":
                                case ".JPEG":
                                case ".TXT":
                                case ".CS":                                
                                case ".VB":
                                case ".C":
                                case ".SQL":
                                case ".CPP":
                                case ".BAT":
                                case ".JS":
                                case ".CSV":
                                case ".CSS":
                                case ".DOC":
                                case ".DOCX":
                                case ".PPT":
                                case ".PPTX":
                                case ".XLS":
                                case ".XLSX":
                                case ".PDF":
                                    {
                                        //we can extract these ( for now ! )
                                        List<string> CurDesiredPathList = new List<string>();
                                        bool AllFoldersFound = false;
                                        long DeltaHitBlockCount = 0L;
                                        // Rebuilds the file into Lannoto_Temp under the master
                                        // path. On success Source is repointed at that copy so the
                                        // switch below reads it; on failure it still points at the
                                        // .dlt file.
                                        if (WhCopyUtilities.RestoreDeltaFile(Source.FilePath, Source.DeltaPathToLatestFolder,
                                            XMLMasterFile.GetMasterPath() + "\\Lannoto_Temp\\" + Source.FileName,
                                            true, null, ref CurDesiredPathList, out Reason, out DeltaHitBlockCount, out AllFoldersFound) == Definitions.RestoreResult.SUCCESSFUL)
                                        {
                                            string FileName = XMLMasterFile.GetMasterPath() + "\\Lannoto_Temp\\" + Source.FileName;
                                            FileInfo FI = new FileInfo(FileName);
                                            Source.FileName = FI.Name;
                                            Source.FilePath = FI.FullName;
                                        }                                        
                                        break;
                                    }
                            }                            
                        }
                        // Chooses the loader from FileExtension, whether or not the delta restore
                        // above repointed FilePath.
                        switch (Source.FileExtension.ToUpper())
                        {
                            case ".JPG":
                            case ".BMP":
                            case ".PNG":
                            case ".GIF":
                            case ".TIF":
                            case ".JPEG":
                                {
                                    // The whole file is read into one array in chunks of 100,000
                                    // bytes, with the stream position as the write offset.
                                    FileStream CurrentStream = null;
                                    CurrentStream = File.OpenRead(Source.FilePath);
                                    byte[] SourceData = new byte[CurrentStream.Length];
                                    while (CurrentStream.Position < CurrentStream.Length)
                                    {
                                        int ReadSize = (int)100000;
                                        if (CurrentStream.Length - CurrentStream.Position < ReadSize)
                                        {
                                            ReadSize = (int)(CurrentStream.Length - CurrentStream.Position);
                                        }
                                        CurrentStream.Read(SourceData, (int)CurrentStream.Position, ReadSize);
                                        // Progress is only updated when the position lands on a
                                        // multiple of 100,000. Example: for 250,000 bytes it is
                                        // set to 40, then 80, and the final 50,000-byte read
                                        // leaves it at 80 until the finally-block sets 100.
                                        if ((CurrentStream.Position % 100000) == 0)
                                        {
                                            int per = (int)(((double)CurrentStream.Position / (double)CurrentStream.Length) * 100d);
                                            Source.ProgressValue = per;
                                        }
                                    }
                                    // Image.FromStream needs its stream for the image's whole
                                    // life. The new Bitmap copy made below is independent of it,
                                    // which is what allows the stream and CurrentImage to be
                                    // closed afterwards.
                                    MemoryStream Mstream = new MemoryStream(SourceData, 0, SourceData.Length, false, false);
                                    SourceData = null;
                                    Image CurrentImage = Image.FromStream(Mstream);

                                    // Resized only when either dimension exceeds the item's
                                    // maximum; the new size comes from GetNewSize with those
                                    // maxima as bounds.
                                    if (CurrentImage.Width > Source.MaxImageWidth || CurrentImage.Height > Source.MaxImageHeight)
                                    {
                                        CurrentImage = new Bitmap(CurrentImage, DrawingCommon.GetNewSize(CurrentImage.Width, CurrentImage.Height, Source.MaxImageWidth, Source.MaxImageHeight));
                                    }                                    
                                    Source.BitmapImage = new Bitmap(CurrentImage);
                                    Source.PreviewLoaded = true;
                                    Source.DrawRequired = true;                                    
                                    CurrentImage.Dispose();
                                    CurrentImage = null;
                                    Mstream.Close();
                                    Mstream.Dispose();
                                    Mstream = null;
                                    CurrentStream.Close();
                                    CurrentStream.Dispose();
                                    CurrentStream = null;
                                    // Forces a collection after the large byte array and temporary
                                    // images are released.
                                    GC.Collect();
                                    break;
                                }
                            case ".TXT":
                            case ".CS":
                            case ".VB":
                            case ".C":
                            case ".SQL":
                            case ".CPP":
                            case ".BAT":
                            case ".JS":
                            case ".CSV":
                            case ".CSS":
                                {
                                    //Load Text File Preview                                    
                                    Source.BitmapImage = FilePreviewLib.FilePreviewProvider.TextPreviewProvider.GetFilePreview(Source.FilePath);                                    
                                    Source.PreviewLoaded = true;
                                    Source.DrawRequired = true;
                                    break;
                                }
                            case ".DOC":
                            case ".DOCX":
                                {
                                    //Word File                                    
                                    int Pages = 1;
                                    // Renders only Source.CurrentPage and returns the total page
                                    // count through Pages. A null result is replaced by the
                                    // "unavailable" picture, and the item is still marked loaded.
                                    // The PowerPoint, Excel and PDF cases below follow the same
                                    // pattern.
                                    Source.BitmapImage = FilePreviewLib.FilePreviewProvider.AsposeWordsPreviewProvider.GetFilePreview(Source.FilePath, Source.CurrentPage, out Pages, Source.MaxImageWidth, Source.MaxImageHeight);
                                    if (Source.BitmapImage == null)
                                    {
                                        Source.BitmapImage = Fenriro.Interface.Properties.Resources.FilePreview_Unavailable;
                                    }
                                    Source.NumberOfPages = Pages;
                                    Source.PreviewLoaded = true;
                                    Source.DrawRequired = true;
                                    break;
                                }
                            case ".PPT":
                            case ".PPTX":
                            case ".PPS":
                            case ".PPSX":
                                {
                                    //Powerpoint File                                    
                                    int Pages = 1;
                                    Source.BitmapImage = FilePreviewLib.FilePreviewProvider.AsposeSlidesPreviewProvider.GetFilePreview(Source.FilePath, Source.CurrentPage, out Pages, Source.MaxImageWidth, Source.MaxImageHeight);
                                    if (Source.BitmapImage == null)
                                    {
                                        Source.BitmapImage = Fenriro.Interface.Properties.Resources.FilePreview_Unavailable;
                                    }
                                    Source.NumberOfPages = Pages;
                                    Source.PreviewLoaded = true;
                                    Source.DrawRequired = true;
                                    break;
                                }
                            case ".XLS":
                            case ".XLSX":
                                {
                                    //Excel File                                    
                                    int Pages = 1;
                                    Source.BitmapImage = FilePreviewLib.FilePreviewProvider.AsposeCellsPreviewProvider.GetFilePreview(Source.FilePath, Source.CurrentPage, out Pages, Source.MaxImageWidth, Source.MaxImageHeight);
                                    if (Source.BitmapImage == null)
                                    {
                                        Source.BitmapImage = Fenriro.Interface.Properties.Resources.FilePreview_Unavailable;
                                    }
                                    Source.NumberOfPages = Pages;
                                    Source.PreviewLoaded = true;
                                    Source.DrawRequired = true;
                                    break;
                                }
                            case ".PDF":
                                {
                                    //PDF File
                                    int Pages = 1;
                                    Source.BitmapImage = FilePreviewLib.FilePreviewProvider.AsposePdfKitPreviewProvider.GetFilePreview(Source.FilePath, Source.CurrentPage, out Pages, Source.MaxImageWidth, Source.MaxImageHeight);
                                    if (Source.BitmapImage == null)
                                    {
                                        Source.BitmapImage = Fenriro.Interface.Properties.Resources.FilePreview_Unavailable;
                                    }
                                    Source.NumberOfPages = Pages;
                                    Source.PreviewLoaded = true;
                                    Source.DrawRequired = true;
                                    break;
                                }
                            default:
                                {
                                    //We Cannot Handle This File
                                    Source.BitmapImage = Fenriro.Interface.Properties.Resources.FilePreview_Unavailable;
                                    Source.PreviewLoaded = true;
                                    Source.DrawRequired = true;
                                    break;
                                }
                        }
                    }
                }
            }
            catch
            {
                // Exceptions from the try-block end here. This sets only the fallback image; the
                // finally-block below still marks the item loaded.
                Source.BitmapImage = Fenriro.Interface.Properties.Resources.FilePreview_Unavailable;
            }
            finally
            {
                // Runs on every path, so after a job the item always shows 100 and has
                // PreviewLoaded set.
                Source.ProgressValue = 100;
                Source.ProgressLabel = "File Preview Generated";
                Source.PreviewLoaded = true;
            }
        }

        /// <summary>
        /// Runs for every finished job, including one whose item was already loaded. That case
        /// applies the fade to the existing image. Any exception, such as BitmapImage not being a
        /// Bitmap, is logged and the preview is left as it is.
        /// </summary>
        private void downloaderThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    if (e.Result is FilePreview)
                    {
                        //Begin Fade-In
                        FilePreview Item = (FilePreview)e.Result;
                        Image CurImage = Item.BitmapImage;
                        // The alpha-20 copy replaces the image before the original is disposed, so
                        // the item never holds a disposed image. FadeIn then starts from this
                        // copy.
                        Item.BitmapImage = DrawingCommon.SetImageAlpha((Bitmap)CurImage, 20);
                        CurImage.Dispose();
                        CurImage = null;
                        Item.FadeIn();
                    }                    
                }
            }
            catch(Exception ex)
            {
                UICommon.UILogProvider.WriteToLog("LannotoBrowserControl - FilePreviewDownloadManager - Worker Completed (Cannot Set downloaded Preview)");
                UICommon.UILogProvider.WriteToLog(ex.Message);
            }            
        }

        /// <summary>
        /// Never called in practice, because DoWork reports progress through the FilePreview fields
        /// instead of ReportProgress.
        /// </summary>
        private void downloaderThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            //Do Nothing
        }

        /// <summary>
        /// Disposes only the current worker. After this call the field is null, so LoadPreview and
        /// IsBusy can no longer be used.
        /// </summary>
        public void Dispose()
        {
            if (downloaderThread != null)
            {
                downloaderThread.Dispose();
                downloaderThread = null;
            }
        }

        #endregion
    }
}
