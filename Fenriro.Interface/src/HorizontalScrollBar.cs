/*
 * Draws a horizontal scroll bar by hand on a Graphics surface, holding its track geometry and
 * content widths in public fields. Callers set left, top, width, height, width_actual and
 * width_viewable, and pass mouse positions to MoveScrollbar. They then read Offset or Left_Offset
 * to shift their content, and call Draw when DrawRequired is true.
 */
namespace Fenriro.Interface
{
    using System;
    using System.Drawing;

    public class HorizontalScrollBar
    {
        private bool drawRequired;
        private bool highlight;
        public float bar_left;
        public float bar_width;
        public float height;
        public float left;
        public float top;
        public float width;
        public float width_actual;
        public float width_viewable;

        public void Dispose()
        {
        }

        public void Draw(Graphics Graphics)
        {
            // Nothing is drawn while all the content fits. The thumb width is the visible share of
            // the track: 300 visible of 900 on a 300-pixel track gives 100.
            if (this.width_viewable < this.width_actual)
            {
                this.drawRequired = false;
                Graphics.DrawRectangle(DrawingCommon.Pen_DimGray, this.DrawAreaRequired);
                this.bar_width = (this.width_viewable / this.width_actual) * this.width;
                // A bar_left of zero is taken as unset and puts the thumb at the start of the
                // track.
                if (this.bar_left == 0f)
                    this.bar_left = this.left;
                if (this.highlight)
                {
                    Graphics.FillRectangle(Brushes.LightGray, this.bar_left + 2f, this.top + 2f, this.bar_width - 3f, this.height - 3f);
                }
                else
                {
                    Graphics.FillRectangle(Brushes.DimGray, this.bar_left + 2f, this.top + 2f, this.bar_width - 3f, this.height - 3f);
                }
            }
        }

        public bool HitTest(Point P)
        {
            // The hit area extends 100 pixels beyond the bar on every side, so a pointer within
            // that margin still counts as a hit.
            Rectangle rect = new Rectangle(((int)this.left) - 100, ((int)this.top) - 100, ((int)this.width) + 200, ((int)this.height) + 200);
            return rect.Contains(P);
        }

        public void MoveScrollbar(Point P)
        {
            // Centres the thumb on P.X, clamped so it stays within the track.
            if (((P.X - (this.bar_width / 2f)) >= this.left) && ((P.X - (this.bar_width / 2f)) <= (this.left + (this.width - this.bar_width))))
            {
                this.bar_left = P.X - (this.bar_width / 2f);
                this.drawRequired = true;
            }
            else if ((P.X - (this.bar_width / 2f)) < this.left)
            {
                this.bar_left = this.left;
                this.drawRequired = true;
            }
            else if ((P.X - (this.bar_width / 2f)) > (this.left + (this.width - this.bar_width)))
            {
                this.bar_left = (this.left + this.width) - this.bar_width;
                this.drawRequired = true;
            }
        }

        public Rectangle DrawAreaRequired
        {
            get
            {
                return new Rectangle(((int)this.left), ((int)this.top), ((int)this.width), ((int)this.height));
            }
        }

        public bool DrawRequired
        {

            get
            {
                // Reports a redraw only when the content is wider than the visible area.
                return (this.drawRequired && (this.width_actual > this.width_viewable));
            }
            set
            {
                this.drawRequired = value;
            }

        }

        public bool Highlight
        {

            get
            {
                return this.highlight;
            }
            set
            {
                // Only an actual change of value requests a redraw.
                if (value != this.highlight)
                    this.drawRequired = true;
                this.highlight = value;
            }

        }

        public float Left_Offset
        {

            get
            {
                // Narrower content gets half the width difference as a negative offset: actual 200
                // and viewable 300 give -50. Otherwise the offset grows with Offset: actual 900
                // and viewable 300 at Offset 0.5 give 300.
                if (this.width_actual < this.width_viewable)
                    return ((this.width_actual / 2f) - (this.width_viewable / 2f));
                float offset = -((this.width_viewable - this.width_actual) * this.Offset);
                return offset;
            }

        }

        public float Offset
        {

            get
            {
                if (this.bar_left == this.left)
                    return 0f;
                // The fraction of travel, from 0 at the start of the track to 1 at its end: left
                // 10, width 300 and a thumb of 100 at bar_left 110 give 100 / 200 = 0.5.
                float offset = (this.bar_left - this.left) / (this.width - this.bar_width);
                return offset;
            }

        }
    }
}
