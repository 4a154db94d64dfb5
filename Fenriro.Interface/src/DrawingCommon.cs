/*
 * Shared GDI+ helpers for the interface: composing images (centring one in a frame, copying a
 * region, painting a mirrored reflection, resetting pixel alpha), drawing rounded-rectangle
 * outlines, fitting a size to bounds while keeping its aspect ratio, and truncating text with an
 * ellipsis. Every method is static and keeps no state between calls. The only shared state is the
 * brushes, fonts, pen and colour held in static fields, which are created once and handed out by
 * reference. Callers must therefore not dispose them, and a setter swaps the object for every
 * caller. DrawReflection and GetReflectionHeight use the same height formula, so a layout sized
 * with the latter matches what the former paints.
 */
namespace Fenriro.Interface
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;

    public static class DrawingCommon
    {
        /// <summary>
        /// Built from the same RGB as lannotoBlue, but the two fields are independent: assigning
        /// LannotoBlue does not rebuild this brush.
        /// </summary>
        private static Brush brush_LannotoBlue = new SolidBrush(Color.FromArgb(0, 0x47, 0x75));
        /// <summary>
        /// Holds the shared system white brush.
        /// </summary>
        private static Brush brush_LemonChiffon = Brushes.White;
        /// <summary>
        /// Black at alpha 160 of 255, a semi-opaque overlay.
        /// </summary>
        private static Brush brush_TransparentBlack = new SolidBrush(Color.FromArgb(160, 0, 0, 0));
        private static Color lannotoBlue = Color.FromArgb(0, 0x47, 0x75);
        /// <summary>
        /// An 18-point Arial font.
        /// </summary>
        private static Font font_Arial_22 = new Font("Arial", 18f);
        private static Font font_MicrosoftSansSerif_10 = new Font("Microsoft Sans Serif", 10f);
        private static Font font_MicrosoftSansSerif_8 = new Font("Microsoft Sans Serif", 8f);
        private static Font font_MicrosoftSansSerif_9_Bold = new Font("Microsoft Sans Serif", 9f, FontStyle.Bold);
        private static Pen pen_DimGray = new Pen(Brushes.DimGray);

        /// <summary>
        /// Returns a new Width x Height bitmap filled with BackgroundColour, with Image drawn at
        /// its natural size, centred horizontally and flush with the bottom edge. Example: a 100x60
        /// frame with a 40x20 image places it at x = 50 - 20 = 30 and y = 60 - 20 = 40. An image
        /// larger than the frame gets negative offsets and is clipped. The caller owns the returned
        /// bitmap.
        /// </summary>
        public static Image AddImageToFrameImage(Color BackgroundColour, Image Image, int Width, int Height)
        {
            Bitmap image = new Bitmap(Width, Height);
            Graphics graphics = Graphics.FromImage(image);
            graphics.Clear(BackgroundColour);
            int x = (Width / 2) - (Image.Width / 2);
            int y = Height - Image.Height;
            graphics.DrawImage(Image, x, y, Image.Width, Image.Height);
            graphics.Dispose();
            return image;
        }

        /// <summary>
        /// Returns the smallest rectangle covering both inputs. A rectangle whose X, Y, Width and
        /// Height are all zero is treated as empty, so it does not pull the union to the origin.
        /// Example: a = (5,5,10,10) and b = (20,0,5,5) give top-left (5,0), right max(15,25) = 25
        /// and bottom max(15,5) = 15, so the result is (5,0,20,15). Only the all-zero rectangle is
        /// skipped; a zero-size rectangle elsewhere still extends the union.
        /// </summary>
        public static Rectangle ConcatRectangles(Rectangle a, Rectangle b)
        {
            Point p;
            Size s;
            if (((((a.X == 0) && (a.Y == 0)) && (a.Width == 0)) && (a.Height == 0)))
                return b;
            if (((((b.X == 0) && (b.Y == 0)) && (b.Width == 0)) && (b.Height == 0)))
                return a;
            p = new Point(((a.Left < b.Left) ? a.Left : b.Left), ((a.Top < b.Top) ? a.Top : b.Top));
            s = new Size(((a.Right > b.Right) ? (a.Right - p.X) : (b.Right - p.X)), ((a.Bottom > b.Bottom) ? (a.Bottom - p.Y) : (b.Bottom - p.Y)));
            return new Rectangle(p, s);
        }

        /// <summary>
        /// Copies the pixels of source inside part into a new bitmap the size of part, drawn at
        /// (0,0) in pixel units so no scaling occurs.
        /// </summary>
        public static Bitmap CopyPartOfBitmap(Bitmap source, Rectangle part)
        {
            Bitmap image = new Bitmap(part.Width, part.Height);
            Graphics graphics = Graphics.FromImage(image);
            graphics.DrawImage(source, 0, 0, part, GraphicsUnit.Pixel);
            graphics.Dispose();
            return image;
        }

        /// <summary>
        /// Paints a vertically mirrored strip from the bottom of the image at (X, Y), then darkens
        /// it with a gradient so the reflection fades to black.
        /// </summary>
        public static void DrawReflection(Graphics Graphics, Image _Image, Color _BackgroundColor, int _Reflectivity, int X, int Y)
        {
            // Strip height scales with _Reflectivity out of 255: a 200-pixel image at 128 gives
            // 25600 / 255 = 100 rows. Zero or negative reflectivity gives no strip, and nothing is
            // drawn.
            int height = (_Image.Height * _Reflectivity) / 0xff;
            if (height <= 0)
                return;
            Image image = new Bitmap(_Image.Width, height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                // Copies the bottom rows of the source, starting at _Image.Height - height, so the
                // part nearest the reflection line is the one copied.
                graphics.DrawImage(_Image, new Rectangle(0, 0, image.Width, image.Height), 0, _Image.Height - image.Height, image.Width, image.Height, GraphicsUnit.Pixel);
            }
            // Rotating 180 degrees and then flipping horizontally amounts to a vertical flip, so
            // the copied bottom edge becomes the top edge of the strip.
            image.RotateFlip(RotateFlipType.Rotate180FlipX);
            Rectangle rect = new Rectangle(X, Y, image.Width, image.Height);
            Graphics.DrawImage(image, rect);
            // The gradient runs downward (90 degrees) from black at alpha 255 - _Reflectivity to
            // opaque black. Higher reflectivity therefore leaves the top of the strip more
            // visible, and the bottom always ends fully black. Values above 255 make the starting
            // alpha negative, which Color.FromArgb rejects.
            LinearGradientBrush brush = new LinearGradientBrush(rect, Color.FromArgb(0xff - _Reflectivity, Color.Black), Color.Black, 90f, false);
            Graphics.FillRectangle(brush, rect);
            if (brush != null)
                brush.Dispose();
            if (image != null)
                image.Dispose();
        }

        /// <summary>
        /// Strokes a rounded rectangle. With RightAnchor set, only the two left corners are rounded
        /// and the right side is square; otherwise all four corners use arcs of the given radius.
        /// The figure is closed before drawing.
        /// </summary>
        public static void DrawRoundedRectangle(Graphics g, Pen p, float x, float y, float width, float height, float radius, bool LeftAnchor, bool RightAnchor)
        {
            GraphicsPath path = new GraphicsPath();
            if (RightAnchor)
            {
                path.AddLine(new PointF(x + radius, y), new PointF(x + width, y));
                path.AddLine(new PointF(x + width, y), new PointF(x + width, y + height));
                path.AddLine(new PointF(x + width, y + height), new PointF(x + radius, y + height));
                path.AddArc(x, y + height - radius * 2, radius * 2, radius * 2, 90, 90);
                path.AddLine(new PointF(x, y + height - radius * 2), new PointF(x, y + radius));
                path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
                path.CloseFigure();
            }
            else
            {
                path.AddLine(new PointF(x + radius, y), new PointF(x + width - radius * 2, y));
                path.AddArc(x + width - radius * 2, y, radius * 2, radius * 2, 270, 90);
                path.AddLine(new PointF(x + width, y + radius), new PointF(x + width, y + height - radius * 2));
                path.AddArc(x + width - radius * 2, y + height - radius * 2, radius * 2, radius * 2, 0, 90);
                path.AddLine(new PointF(x + width - radius * 2, y + height), new PointF(x + radius, y + height));
                path.AddArc(x, y + height - radius * 2, radius * 2, radius * 2, 90, 90);
                path.AddLine(new PointF(x, y + height - radius * 2), new PointF(x, y + radius));
                path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
                path.CloseFigure();
            }
            g.DrawPath(p, path);
            path.Dispose();
        }

        /// <summary>
        /// Fills the same outline that DrawRoundedRectangle strokes, with identical geometry in
        /// both RightAnchor cases, so a fill and a border drawn with equal arguments line up.
        /// </summary>
        public static void FillRoundedRectangle(Graphics g, Brush b, float x, float y, float width, float height, float radius, bool LeftAnchor, bool RightAnchor)
        {
            GraphicsPath path = new GraphicsPath();
            if (RightAnchor)
            {
                path.AddLine(new PointF(x + radius, y), new PointF(x + width, y));
                path.AddLine(new PointF(x + width, y), new PointF(x + width, y + height));
                path.AddLine(new PointF(x + width, y + height), new PointF(x + radius, y + height));
                path.AddArc(x, y + height - radius * 2, radius * 2, radius * 2, 90, 90);
                path.AddLine(new PointF(x, y + height - radius * 2), new PointF(x, y + radius));
                path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
                path.CloseFigure();
            }
            else
            {
                path.AddLine(new PointF(x + radius, y), new PointF(x + width - radius * 2, y));
                path.AddArc(x + width - radius * 2, y, radius * 2, radius * 2, 270, 90);
                path.AddLine(new PointF(x + width, y + radius), new PointF(x + width, y + height - radius * 2));
                path.AddArc(x + width - radius * 2, y + height - radius * 2, radius * 2, radius * 2, 0, 90);
                path.AddLine(new PointF(x + width - radius * 2, y + height), new PointF(x + radius, y + height));
                path.AddArc(x, y + height - radius * 2, radius * 2, radius * 2, 90, 90);
                path.AddLine(new PointF(x, y + height - radius * 2), new PointF(x, y + radius));
                path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
                path.CloseFigure();
            }
            g.FillPath(b, path);
            path.Dispose();
        }

        /// <summary>
        /// Scales Width x Height to fit inside MaxWidth x MaxHeight while keeping the aspect ratio.
        /// A size that already fits is returned unchanged. Scaled sides are truncated to whole
        /// pixels.
        /// </summary>
        public static Size GetNewSize(int Width, int Height, int MaxWidth, int MaxHeight)
        {
            if ((Width <= MaxWidth) && (Height <= MaxHeight))
                return new Size(Width, Height);
            // Only the width is too large: the width becomes MaxWidth and the height shrinks by
            // the same ratio, e.g. 400x100 into 200x200 gives ratio 0.5 and 200x50.
            if ((Width > MaxWidth) && (Height <= MaxHeight))
            {
                int newWidth = MaxWidth;
                double ratio = ((double)newWidth) / ((double)Width);
                int newHeight = (int)(Height * ratio);
                return new Size(newWidth, newHeight);
            }
            // Only the height is too large: e.g. 100x400 into 200x200 gives ratio 0.5 and 50x200.
            if ((Width <= MaxWidth) && (Height > MaxHeight))
            {
                int newHeight = MaxHeight;
                double ratio = ((double)newHeight) / ((double)Height);
                int newWidth = (int)(Width * ratio);
                return new Size(newWidth, newHeight);
            }
            if ((Width <= MaxWidth) || (Height <= MaxHeight))
                return new Size(MaxWidth, MaxHeight);
            // Both sides are too large. The dimension with the larger overshoot is fitted first,
            // and if the other still does not fit, it is fitted instead and the first is scaled
            // to match.
            if (Width - MaxWidth <= Height - MaxHeight)
            {
                // Example: 300x400 into 100x200 has overshoots of 200 and 200, so the height is
                // fitted first. Ratio 0.5 gives width 150, still over 100, so the loop refits the
                // width with ratio 1/3 and height 133, giving 100x133. Math.Max keeps the
                // recomputed side at least one pixel.
                int newHeight = MaxHeight;
                double ratio = ((double)newHeight) / ((double)Height);
                int newWidth = (int)(Width * ratio);
                while (newWidth > MaxWidth)
                {
                    newWidth = MaxWidth;
                    ratio = ((double)newWidth) / ((double)Width);
                    newHeight = Math.Max(1, (int)(Height * ratio));
                }
                return new Size(newWidth, newHeight);
            }
            // The width overshoots more: e.g. 400x300 into 200x200 fits the width with ratio 0.5,
            // the resulting height of 150 fits, and the result is 200x150.
            int fitWidth = MaxWidth;
            double fitRatio = ((double)fitWidth) / ((double)Width);
            int fitHeight = (int)(Height * fitRatio);
            while (fitHeight > MaxHeight)
            {
                fitHeight = MaxHeight;
                fitRatio = ((double)fitHeight) / ((double)Height);
                fitWidth = Math.Max(1, (int)(Width * fitRatio));
            }
            return new Size(fitWidth, fitHeight);
        }

        /// <summary>
        /// Uses the same formula as DrawReflection, so a layout can reserve space for the strip
        /// before drawing it; integer division truncates.
        /// </summary>
        public static int GetReflectionHeight(int _ImageHeight, int _Reflectivity)
        {
            return ((_ImageHeight * _Reflectivity) / 0xff);
        }

        /// <summary>
        /// Returns a new 32-bit ARGB copy of image whose colour channels match the source, with
        /// alpha set to the given value wherever the source alpha is at least 20. Pixels are walked
        /// as 4-byte groups in blue, green, red, alpha order, row by row. On any exception the
        /// error is logged and the original image is returned instead of a copy, so callers cannot
        /// assume they received a new bitmap.
        /// </summary>
        public unsafe static Bitmap SetImageAlpha(Bitmap image, int alpha)
        {
            try
            {
                Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
                BitmapData sourceData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                BitmapData resultData = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte* sourcePtr = (byte*)sourceData.Scan0.ToPointer();
                byte* resultPtr = (byte*)resultData.Scan0.ToPointer();
                for (int row = 0; row < sourceData.Height; row++)
                {
                    for (int column = 0; column < sourceData.Width; column++)
                    {
                        resultPtr[0] = sourcePtr[0];
                        resultPtr[1] = sourcePtr[1];
                        resultPtr[2] = sourcePtr[2];
                        // Source pixels with alpha below 20 are not assigned the requested alpha,
                        // so near-transparent pixels are not raised to that opacity.
                        if (sourcePtr[3] >= 20)
                            resultPtr[3] = (byte)alpha;
                        sourcePtr += 4;
                        resultPtr += 4;
                    }
                    // Skips row padding: Stride can exceed Width * 4, so both pointers jump to the
                    // start of the next row. The source stride serves for both because the two
                    // bitmaps share size and pixel format.
                    sourcePtr += sourceData.Stride - (sourceData.Width * 4);
                    resultPtr += sourceData.Stride - (sourceData.Width * 4);
                }
                result.UnlockBits(resultData);
                image.UnlockBits(sourceData);
                return result;
            }
            catch (Exception exception)
            {
                Fenriro.UICommon.UILogProvider.WriteToLog("LannotoBrowserControl - FilePreview - ERROR CHANGING IMAGE ALPHA LAYER.");
                Fenriro.UICommon.UILogProvider.WriteToLog(exception.Message);
                return image;
            }
        }

        /// <summary>
        /// Drops trailing characters until the measured width fits within width. If anything was
        /// removed and more than three characters remain, the last three are replaced with "...",
        /// so the character count stays the same; the width with the ellipsis is not measured
        /// again. Null yields an empty string, and a string that cannot fit at all shrinks to
        /// empty. Each removal remeasures the string, so the cost grows with the number of
        /// characters cut.
        /// </summary>
        public static string TruncateStringToFit(Graphics graph, string s, int width, int heigth, Font font)
        {
            bool truncated;
            if (s == null)
                return "";
            truncated = false;
            SizeF size = graph.MeasureString(s, font);
            float maxWidth = width;
            while ((s.Length > 0) && (size.Width > maxWidth))
            {
                s = s.Substring(0, s.Length - 1);
                size = graph.MeasureString(s, font);
                truncated = true;
            }
            if (truncated && (s.Length > 3))
                s = s.Substring(0, s.Length - 3) + "...";
            return s;
        }

        /// <summary>
        /// Mirrors TruncateStringToFit but cuts from the front, keeping the end of the string, and
        /// puts "..." in place of the first three remaining characters. Any exception is swallowed,
        /// and the string is returned as far as it had been shortened.
        /// </summary>
        public static string ReverseTruncateStringToFit(Graphics graph, string s, int width, int heigth, Font font)
        {
            try
            {
                if (s == null)
                    return "";
                bool truncated = false;
                SizeF size = graph.MeasureString(s, font);
                float maxWidth = width;
                while ((s.Length > 0) && (size.Width > maxWidth))
                {
                    s = s.Substring(1, s.Length - 1);
                    size = graph.MeasureString(s, font);
                    truncated = true;
                }
                if (truncated && (s.Length > 3))
                    s = "..." + s.Substring(3, s.Length - 3);
            }
            catch
            {
            }
            return s;
        }

        /// <summary>
        /// The setter replaces the shared brush for all later callers; it does not change
        /// LannotoBlue.
        /// </summary>
        public static Brush Brush_LannotoBlue
        {
            get {return
                brush_LannotoBlue;
            }
            set
            {
                brush_LannotoBlue = value;
            }
        }

        public static Brush Brush_LemonChiffon
        {
            get { return
                brush_LemonChiffon;}
        }

        public static Brush Brush_TransparentBlack
        {
            get {return  brush_TransparentBlack; }
        }

        /// <summary>
        /// The setter changes only this colour value; Brush_LannotoBlue keeps its own colour.
        /// </summary>
        public static Color LannotoBlue
        {
            get
            {
                return lannotoBlue;
            }
            set
            {
                lannotoBlue = value;
            }
        }

        public static Font Font_Arial_22
        {
            get { return font_Arial_22; }
        }

        /// <summary>
        /// The font setters swap the shared instance for every caller; the previous font is not
        /// disposed here.
        /// </summary>
        public static Font Font_MicrosoftSansSerif_8
        {
            get { return font_MicrosoftSansSerif_8; }
            set { font_MicrosoftSansSerif_8 = value; }
        }

        public static Font Font_MicrosoftSansSerif_9_Bold
        {
            get {return  font_MicrosoftSansSerif_9_Bold; }
            set
            {
                font_MicrosoftSansSerif_9_Bold = value;
            }
        }

        public static Font Font_MicrosoftSansSerif_10
        {
            get { return font_MicrosoftSansSerif_10; }
            set 
            {
                font_MicrosoftSansSerif_10 = value; 
            }
        }

        public static Pen Pen_DimGray
        {
            get { return pen_DimGray; }
        }
    }
}
