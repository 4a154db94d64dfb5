/*
 * Models a vertical scroll bar drawn into a caller's Graphics. The caller sets the track rectangle
 * and the content's full and visible heights. Draw sizes the thumb in proportion and paints it,
 * MoveScrollbar centres the thumb on a pointer position within the track, and Offset and
 * Top_Offset turn the thumb position into a content shift. The bar draws and reports a redraw need
 * only when the content is taller than the visible area.
 */
using System.Drawing;

namespace Fenriro.Interface
{
    public class VerticleScrollBar
    {
        bool drawRequired = false;
        bool highlight = false;

        public float left;
        public float top;
        public float width;
        public float height;

        /// <summary>
        /// Absolute Y of the thumb, in the same coordinates as top. A value of 0 means it is not
        /// yet placed, and Draw then puts it at top.
        /// </summary>
        public float bar_top;
        public float bar_height;

        public float height_actual;
        public float height_viewable;


        public Rectangle DrawAreaRequired
        {
            get
            {
                return (new Rectangle(((int)left), ((int)top), ((int)width), ((int)height)));
            }
        }

        public bool DrawRequired
        {
            get
            {
                return (drawRequired && height_actual > height_viewable);
            }
        }

        public bool Highlight
        {
            get
            {
                return highlight;
            }
            set
            {
                if (value != highlight)
                {
                    drawRequired = true;
                }
                highlight = value;
            }
        }

        public float Offset
        {
            get
            {
                float offset = 0;
                // An unplaced thumb counts as the start of the track. For example, top 10, height
                // 200, thumb 50 and bar_top 85 give (85-10)/150 = 0.5.
                if (bar_top == 0)
                {
                    offset = 0;
                }
                else
                {
                    // The offset is the thumb's distance from the track top divided by the free
                    // track length.
                    offset = ((bar_top - top) / (height - bar_height));
                }
                return offset;
            }
        }

        public float Top_Offset
        {
            get
            {
                // Content shorter than the view gives a negative half-difference: 100 of 300
                // visible gives -100. Otherwise the shift grows with Offset up to the hidden
                // height: 1000 of 400 at 0.5 gives 300.
                if (height_actual < height_viewable)
                {
                    return (((height_actual / 2)) - (height_viewable / 2));
                }
                else
                {
                    float val = 0;
                    val = -((height_viewable - height_actual) * Offset);

                    return val;
                }
            }
        }


        public void Draw(Graphics Graphics)
        {
            if (height_viewable < height_actual && height_actual > 0)
            {

                drawRequired = false;
                Graphics.DrawRectangle(new Pen(Brushes.DimGray), DrawAreaRequired);
                // Thumb length is the visible share of the track, so 400 of 1000 visible on a
                // 200-pixel track gives 80.
                bar_height = ((height_viewable / height_actual) * height);


                if (bar_top == 0)
                {
                    bar_top = top;
                }

                if (highlight)
                {
                    // Inset by 2 pixels so the thumb sits inside the outline.
                    Graphics.FillRectangle(Brushes.LightGray, left + 2, bar_top + 2, width - 3, bar_height - 3);
                }
                else
                {
                    Graphics.FillRectangle(Brushes.DimGray, left + 2, bar_top + 2,  width - 3, bar_height - 3);
                }

            }
        }

        public void MoveScrollbar(System.Drawing.Point P)
        {

            // The thumb's centre follows the pointer, and a position that would push it past
            // either end is clamped to the track's top or bottom.
            if (P.Y - (bar_height) / 2 >= top && (P.Y - (bar_height) / 2) <= (top + (height - bar_height)))
            {
                bar_top = P.Y - (bar_height) / 2;
                drawRequired = true;
            }
            else if (P.Y - (bar_height) / 2 < top)
            {
                bar_top = top;
                drawRequired = true;
            }
            else if (P.Y - (bar_height) / 2 > top + (height - bar_height))
            {
                bar_top = (top + height - bar_height);
                drawRequired = true;
            }
        }

        public bool HitTest(System.Drawing.Point P)
        {
            // The hit area reaches 25 pixels beyond every edge, so a drag that drifts slightly off
            // the bar still registers.
            Rectangle tempRect = new Rectangle((int)left - 25, (int)top - 25, (int)width + 50, (int)height + 50);

            if (tempRect.Contains(P))
            {
                return true;
            }

            return false;
        }

        //Release resources
        public void Dispose()
        {
        }


    }
}
