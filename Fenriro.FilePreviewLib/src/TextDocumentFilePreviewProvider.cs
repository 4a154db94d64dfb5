/*
 * Draws up to the first 200 lines of a text file onto a fixed 475 by 600 bitmap for use as a
 * preview. The bitmap is created before anything is read, so a missing file or any read or drawing
 * error still returns it, only without text. Errors are logged.
 */
using System;
using System.Drawing;
using System.IO;
using Fenriro.UICommon;

namespace Fenriro.FilePreviewLib
{
    public class TextDocumentFilePreviewProvider
    {
        internal TextDocumentFilePreviewProvider() { }


        public Bitmap GetFilePreview(string FilePath)
        {
            //- Create error Bitmap
            Bitmap bmp = new Bitmap(475, 600);
            try
            {
                //- Load file
                FileInfo file = new FileInfo(FilePath);
                //- Read (max 200 lines)
                if (file.Exists)
                {                    
                    //- get StreamReader
                    StreamReader reader = file.OpenText();
                    //- Read
                    int lines = 0;
                    string sPreviewText = "";
                    //-
                    string s = null;
                    // The read happens before the count test, so once 200 lines are stored, one
                    // more line is read and discarded.
                    while ((s = reader.ReadLine()) != null && lines < 200)
                    {                        
                        // Each line keeps its own newline. Text that does not fit the 360 by 560
                        // rectangle at (20,20) is not shown.
                        sPreviewText = sPreviewText + (s + Environment.NewLine);
                        lines++;
                    }
                    reader.Close();
                    //-
                    Graphics g = Graphics.FromImage(bmp);
                    //-
                    g.Clear(Color.White);
                    //-
                    g.DrawString(sPreviewText, new Font("Arial", 8),
                        Brushes.SteelBlue, new RectangleF(20,20,360,560));            
                
                }
            }
            catch (Exception ex)
            {
                //- Log the exception
                UILogProvider.WriteToLog("Cannot generate Text File preview.");
                UILogProvider.WriteToLog(ex.Message);
            }

            // Returned on every path. Unlike the Aspose providers, there is no NoFilePreview
            // fallback and no resizing to a maximum size.
            return bmp;
        }

        public void Close()
        {
        }
    }
}
