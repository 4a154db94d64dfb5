using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenriro.UICommon
{
    public static class TextTools
    {
        /// <summary>
        /// Fits Text into Width pixels in the given font by cutting it at the start, so the end of
        /// a path stays readable: "C:\Users\me\Documents\report.doc" may become
        /// "...Documents\report.doc". Text that fits is returned as it is.
        /// </summary>
        public static string GetReverseEllipsis(string Text, int Width, Font Font)
        {
            if (Text == null || TextRenderer.MeasureText(Text, Font).Width <= Width)
            {
                return Text;
            }
            string shortened = Text;
            while (shortened.Length > 0 && TextRenderer.MeasureText("..." + shortened, Font).Width > Width)
            {
                shortened = shortened.Substring(1);
            }
            return "..." + shortened;
        }
    }
}
