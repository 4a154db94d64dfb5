/*
 * Shows one top-level backup folder as a clickable tile. It keeps its own rectangle, draws a
 * folder icon with the folder name beneath it, hit-tests points against that rectangle and raises
 * ItemSelectedEvent when asked to. The name and path come from the XML module and include passed
 * to the constructor, and special folders show the module name instead. A change of Highlight sets
 * a dirty flag that DrawRequired reports only while the tile is visible, and Draw clears it. Items
 * sort by folder name.
 */
using System;
using System.Drawing;
using System.IO;
using Fenriro.Common;

namespace Fenriro.Interface
{
    public class TopLevelFolderItem : IComparable<TopLevelFolderItem>
    {
        bool drawRequired = false;
        bool visible = false;
        int left;
        int top;
        int height;
        int width;
        bool trans = false;
        bool highlight = false;
        /// <summary>
        /// Dispose releases and nulls this font and both text brushes, so Draw must not be called
        /// after it.
        /// </summary>
        private Font font = new Font("Microsoft Sans Serif", 12F);
        private Font fontSmall = new Font("Microsoft Sans Serif", 8F);
        /// <summary>
        /// Alpha is 150 of 255 for highlighted names and 75 for the rest, so unhighlighted labels
        /// are about half as opaque.
        /// </summary>
        private Brush brush_text = new SolidBrush(Color.FromArgb(150, Color.WhiteSmoke));
        private Brush brush_text_trans = new SolidBrush(Color.FromArgb(75, Color.WhiteSmoke));
        DateTime? endTimeStamp = null;

        bool specialFolder = false;
        public event System.EventHandler ItemSelectedEvent;
        private string backupPath = "";
        XMLModule module;
        XMLInclude include;

        public System.Drawing.Rectangle DrawAreaRequired
        {
            get
            {
                return (new Rectangle(left, top, width, height));
            }
        }
        public bool DrawRequired
        {
            get
            {
                // A hidden item never asks to be redrawn after its highlight changes, and the flag
                // stays set until the next Draw.
                return (drawRequired && visible);
            }
        }

        public bool Visible { get => visible; set => visible = value; }
        public int Left { get => left; set => left = value; }
        public int Top { get => top; set => top = value; }
        public int Height { get => height; set => height = value; }
        public int Width { get => width; set => width = value; }
        public int Right { get => left + width; }
        public int Bottom { get => top + height;  }
        public bool Highlight { get => highlight; set
            {
                // A redraw is requested only on a real change, so assigning the same value again
                // causes no repaint.
                if (value != highlight) {
                    drawRequired = true;
                }
                highlight = value;
            }
        }
        public bool Transparant { get => trans; set => trans = value; }
        public DateTime? EndTimeStamp { get => endTimeStamp; set => endTimeStamp = value; }
        public bool SpecialFolder { get => specialFolder; set => specialFolder = value; }
        public string BackupPath { get => backupPath; set => backupPath = value; }
        /// <summary>
        /// Requires a non-null module, because the module is dereferenced directly.
        /// </summary>
        public string ModuleName { get => module.ModuleName; }
        public string FolderName { get
            {
                // Special folders are named after the module. Other folders use the last segment
                // of the include path, so a path ending in \Photos gives Photos.
                if (SpecialFolder)
                {
                    return ModuleName;
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(include.Path);
                    return di.Name;
                }
            }
        }
        public string FolderPath { get => include.Path; }
        public XMLModule Module { get => module; set => module = value; }
        public XMLInclude Include { get => include; set => include = value; }

        public TopLevelFolderItem(XMLModule XMLModule, XMLInclude XMLInclude)
        {
            Module = XMLModule;
            Include = XMLInclude;
        }

        public void Draw(Graphics Graphics)
        {

            drawRequired = false;
            // The icon area leaves 20 pixels of width and 50 of height for margins and the
            // caption, then becomes a square on the smaller side. For example, a 140x160 tile
            // gives 120x110, which becomes 110x110.
            int imgWidth = width - 20;
            int imgHeight = height - 50;
            if (imgWidth < imgHeight)
            {
                imgHeight = imgWidth;
            }
            if (imgHeight < imgWidth)
            {
                imgWidth = imgHeight;
            }

            // The name is shortened to fit the tile, centred horizontally by its measured width
            // and placed 25 pixels above the bottom edge.
            string folderName = DrawingCommon.TruncateStringToFit(Graphics, FolderName, width, height, font);
            int strwdth = (int)Graphics.MeasureString(folderName, font).Width;
            Point pntText = new Point(left+(width/2-strwdth/2), top + height - 25);
            if (SpecialFolder)
            {
                Graphics.DrawImage(Properties.Resources.specialfolder_125, new Rectangle(left + 20, top + 20, imgWidth, imgHeight));
            } else
            {
                // Both paths pass through AddFinalSlashToPath and are compared without regard to
                // case. The first known folder that matches chooses the icon, and any other path
                // gets the generic folder icon.
                if( WhCopyUtilities.AddFinalSlashToPath(FolderPath).Equals(WhCopyUtilities.AddFinalSlashToPath(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)), StringComparison.CurrentCultureIgnoreCase) )
                {
                    Graphics.DrawImage(Properties.Resources.folder_desktop125, new Rectangle(left + 20, top + 20, imgWidth, imgHeight));
                }
                else if (WhCopyUtilities.AddFinalSlashToPath(FolderPath).Equals(WhCopyUtilities.AddFinalSlashToPath(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic)), StringComparison.CurrentCultureIgnoreCase))
                {
                    Graphics.DrawImage(Properties.Resources.folder_music125, new Rectangle(left + 20, top + 20, imgWidth, imgHeight));
                }
                else if (WhCopyUtilities.AddFinalSlashToPath(FolderPath).Equals(WhCopyUtilities.AddFinalSlashToPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal)), StringComparison.CurrentCultureIgnoreCase))
                {
                    Graphics.DrawImage(Properties.Resources.folder_mydocuments125, new Rectangle(left + 20, top + 20, imgWidth, imgHeight));
                }
                else if (WhCopyUtilities.AddFinalSlashToPath(FolderPath).Equals(WhCopyUtilities.AddFinalSlashToPath(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)), StringComparison.CurrentCultureIgnoreCase))
                {
                    Graphics.DrawImage(Properties.Resources.folder_mypictures125, new Rectangle(left + 20, top + 20, imgWidth, imgHeight));
                }
                else
                {
                    Graphics.DrawImage(Properties.Resources.folder125, new Rectangle(left + 20, top + 20, imgWidth, imgHeight));
                }
            }
            if (highlight) {
                Graphics.DrawString(folderName, font, brush_text, pntText);
            }
            else
            {
                Graphics.DrawString(folderName, font, brush_text_trans, pntText);
            }

        }

        public bool HitTest(Point P)
        {

            // Hidden items never report a hit, even when the point lies inside their last
            // rectangle.
            if (Visible)
            {

                Rectangle testArea = DrawAreaRequired;
                if (testArea.Contains(P))
                {
                    return true;
                }                
            }

            return false;
        }


        /// <summary>
        /// Raises the event with this item as sender and empty arguments; with no subscribers
        /// nothing happens.
        /// </summary>
        internal void FireItemSelectedEvent()
        {
            if (ItemSelectedEvent != null)
            {
                ItemSelectedEvent(this, new EventArgs());
            }
        }

        //Release resources
        public void Dispose()
        {
            if (brush_text != null)
            {
                brush_text.Dispose();
                brush_text = null;
            }
            if (brush_text_trans != null)
            {
                brush_text_trans.Dispose();
                brush_text_trans = null;
            }
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
        }

        /// <summary>
        /// Sorts by FolderName using the current culture's string comparison, so special folders
        /// sort by module name among ordinary folder names.
        /// </summary>
        int IComparable<TopLevelFolderItem>.CompareTo(TopLevelFolderItem other)
        {
            return (FolderName.CompareTo(other.FolderName));
        }
    }
}
