/*
 * Draws one image button onto a Graphics surface owned by its caller, and tests mouse points
 * against that button. The constructor fixes the images, label and bounds. Draw paints only the
 * normal image, scaled by DrawingCommon.GetNewSize and centred in the bounds. HitTest shows the
 * label as a tooltip once per entry into the bounds and raises Clicked on a click. ClearToolTips
 * re-arms that tooltip. Dispose releases all three images, so Draw must not run after it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UI_Classes = Fenriro.Interface;

namespace Fenriro.Interface.Controls
{
    public class ImageButton
    {
        /// <summary>
        /// Draw resets this flag to false; DrawRequired only reads it.
        /// </summary>
        private bool drawRequired = false;
        private Image image_normal = null;
        private Image image_highlight = null;
        private Image image_active = null;
        private int left = 0;
        private int top = 0;
        private int height = 0;
        private int width = 0;
        private bool visible = true;
        private string label = "";
        /// <summary>
        /// HitTest shows the tooltip while this is true and then clears it. ClearToolTips sets it
        /// again when the pointer is outside, so hovering shows one tooltip per visit instead of
        /// one on every mouse move.
        /// </summary>
        private bool showToolTip = true;

        /// <summary>
        /// Built from the same left, top, width and height that HitTest tests and Draw centres the
        /// image in.
        /// </summary>
        public Rectangle DrawAreaRequired
        {
            get
            {
                return new Rectangle(left, top, width, height);
            }
        }

        public bool DrawRequired
        {
            get
            {
                return drawRequired;
            }
        }

        public bool Visible
        {
            get
            {
                return visible;                
            } 
            set
            {
                visible = value;
            }   
        }

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }

        public int Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
            }
        }

        public int Top
        {
            get
            {
                return top;
            }
            set
            {
                top = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public event EventHandler Clicked;
        
        //Constructor
        public ImageButton(Image Image_Normal, Image Image_Highlight, Image Image_Active, string Label, int Left, int Top, int Width, int Height)
        {
            image_normal = Image_Normal;
            image_highlight = Image_Highlight;
            image_active = Image_Active;
            label = Label;
            left = Left;
            top = Top;
            width = Width;
            height = Height;
        }

        /// <summary>
        /// Reads image_normal's size, so it needs the normal image to exist and must not follow
        /// Dispose. The scaled image is centred using integer division. Example: left 10, top 20,
        /// width 100, height 50 and a 50×50 size from GetNewSize give imageLeft 10 + (50 − 25) = 35
        /// and imageTop 20 + (25 − 25) = 20.
        /// </summary>
        public void Draw(Graphics Graphics)
        {
            if (!visible) { return; }
            drawRequired = false;
            Size defaultImageSize = DrawingCommon.GetNewSize(image_normal.Width, image_normal.Height, width, height);
            int imageLeft = left + ((width / 2) - defaultImageSize.Width / 2);
            int imageTop = top + ((height / 2) - defaultImageSize.Height / 2);
            Graphics.DrawImage(image_normal, imageLeft, imageTop, defaultImageSize.Width, defaultImageSize.Height);
        }

        /// <summary>
        /// Rectangle.Contains counts the left and top edges but not the right and bottom ones, so a
        /// point at left + width misses. A hidden button returns false and leaves the tooltip flag
        /// unchanged. Clicked fires only when the point hits and Click is true.
        /// </summary>
        public bool HitTest(Point p, bool Click)
        {
            if (!visible) { return false;  }
            Rectangle ButtonBounds = new Rectangle(left,top,width,height);
            bool HitThis;
            if (ButtonBounds.Contains(p))
            {
                if(showToolTip && label != "" && UI_Classes.UISystemController.MainToolTip != null && UI_Classes.UISystemController.MainForm != null)
                {
                    // The tooltip is offset from the pointer by half the button's width and
                    // height, and it is shown for 1000 ms.
                    UI_Classes.UISystemController.MainToolTip.Show(label, UI_Classes.UISystemController.MainForm, new Point(p.X + (width / 2), p.Y + (height / 2)), 1000);
                    showToolTip = false;
                }
                HitThis = true;
            }
            else
            {
                // Re-arms the tooltip once the pointer leaves, so the next entry shows it again.
                ClearToolTips();
                HitThis = false;
            }
            
            if (HitThis && Click)
            {
                if(Clicked != null)
                {
                    Clicked(this, new EventArgs());
                }
            }
            return HitThis;
        }

        public void ClearToolTips()
        {
            if(UI_Classes.UISystemController.MainToolTip != null)
            {
                showToolTip = true; //Clear Defaults
            }
        }

        /// <summary>
        /// Each image is disposed and its field nulled, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (image_active != null)
            {
                image_active.Dispose();
                image_active = null;
            }

            if (image_highlight != null)
            {
                image_highlight.Dispose();
                image_highlight = null;
            }

            if (image_normal != null)
            {
                image_normal.Dispose();
                image_normal = null;
            }
        }
    }
}
