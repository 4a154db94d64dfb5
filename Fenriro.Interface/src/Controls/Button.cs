/*
 * Draws a rounded, semi-transparent button with an optional label and image onto a Graphics
 * supplied by the caller, and animates it between a resting state and a highlighted state. Resting
 * geometry lives in left/top/width/height, the highlight goal in the *_to edges, and the shape
 * that is painted and hit-tested in the *_animated edges. BeginHighlight and EndHighlight switch
 * between two 50 ms Windows Forms timers. Their ticks step alpha_Animated and the animated edges
 * toward a goal, rebuild the brushes and set DrawRequired. An owner reads DrawRequired and
 * repaints DrawAreaRequired by calling Draw, which clears the flag.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Fenriro.Interface.Controls
{
    public class Button
    {
        /// <summary>
        /// When false, Draw paints nothing and HitTest returns false.
        /// </summary>
        private bool visible = true;
        /// <summary>
        /// Set by each timer tick that still has work to do, and cleared at the start of Draw even
        /// when the button is hidden.
        /// </summary>
        private bool drawRequired;

        private int left;
        private int top;
        private int height;
        private int width;
        /// <summary>
        /// Passed to DrawingCommon's rounded-rectangle calls as their last argument; this class
        /// does not otherwise read it.
        /// </summary>
        private bool rightAnchor;
        private int radius;

        /// <summary>
        /// Windows Forms timers raise Tick on the UI thread. BeginHighlight and EndHighlight each
        /// enable one timer and disable the other, so those calls leave at most one running.
        /// </summary>
        System.Windows.Forms.Timer tmrHighlight = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer tmrUnHighlight = new System.Windows.Forms.Timer();
        /// <summary>
        /// Pixels each animated edge moves per tick. An edge 23 px from its goal needs five ticks:
        /// 5, 10, 15, 20, then clamped to 23.
        /// </summary>
        int animationSpeed = 5;

        private Font font = new Font("Microsoft Sans Serif", 16);
        private string label = "";

        /// <summary>
        /// Resting opacity of fill and outline. The highlight fades alpha_Animated up to alpha +
        /// 100, capped at 255, and the unhighlight fades it back down toward this value.
        /// </summary>
        private int alpha = 150;
        /// <summary>
        /// Opacity built into brush_fill and brush_outline. The color setters read it, so the
        /// constructors assign it before calling them.
        /// </summary>
        private int alpha_Animated = 150;
        /// <summary>
        /// Text opacity does not change during fades; the tick handlers rebuild brush_text with
        /// this same value.
        /// </summary>
        private int textAlpha = 200;
        private Brush brush_fill;
        private Brush brush_outline;
        private Brush brush_text;

        private Color fillColor = Color.SteelBlue;
        private Color textColor = Color.AliceBlue;
        private Color outlineColor = Color.AliceBlue;

        /// <summary>
        /// Opacity change per tick. With alpha 150 and step 20, the highlight goes 170, 190, 210,
        /// 230, 250 and stops, because 250 reaches min(150 + 100, 255).
        /// </summary>
        private int alpha_Step = 20;

        /// <summary>
        /// Draw passes the requested box in image_width and image_height, together with the image's
        /// own size, to DrawingCommon.GetNewSize, and also uses image_width directly to space the
        /// label.
        /// </summary>
        private Image image_normal;
        private int image_height;
        private int image_width;

        /// <summary>
        /// Goal edges for the highlight animation. ResetAnimation(true) sets them to the resting
        /// rectangle, and the Left_to to Bottom_to properties let an owner move or enlarge the
        /// highlighted shape.
        /// </summary>
        private int left_to;
        private int right_to;
        private int top_to;
        private int bottom_to;

        /// <summary>
        /// Edges currently drawn and hit-tested. Only the timer ticks and ResetAnimation(true)
        /// change them.
        /// </summary>
        private int left_animated;
        private int right_animated;
        private int top_animated;
        private int bottom_animated;

        private bool animateOnStartup = false;
        /// <summary>
        /// When true, each timer keeps ticking until the edges have also arrived, not just until
        /// the fade ends.
        /// </summary>
        private bool animateOnHighlight = false;


        /// <summary>
        /// Draw strokes the outline with this pen; it is black until the OutlineColor setter
        /// rebuilds it from brush_outline.
        /// </summary>
        private Pen pen_outline = new Pen(Brushes.Black);
        private TextAlignment textAlignment = TextAlignment.Center; 
       

        /// <summary>
        /// Wires both timers at a 50 ms interval and leaves them stopped until BeginHighlight or
        /// EndHighlight runs.
        /// </summary>
        public Button()
        {
            tmrHighlight.Interval = 50;
            tmrHighlight.Tick += new EventHandler(tmrBeginHighlight_Tick);
            tmrHighlight.Enabled = false;

            tmrUnHighlight.Interval = 50;
            tmrUnHighlight.Tick += new EventHandler(tmrEndHighlight_Tick);
            tmrUnHighlight.Enabled = false;
        }

        /// <summary>
        /// Assigns alpha_Animated before the color setters so the fill and outline brushes are
        /// built at the resting opacity. ResetAnimation(true) then puts the goal and animated edges
        /// on the given rectangle; without it the animated edges stay 0 and the button draws and
        /// hit-tests as an empty rectangle at the origin.
        /// </summary>
        public Button(int Left, int Top, int Width, int Height, string Label, int Alpha, int Radius, Color Color, Color OutlineColor, Color TextColor, Font Font, TextAlignment TextAlignment) : this()
        {
            this.left = Left;
            this.top = Top;
            this.width = Width;
            this.height = Height;            
            this.label = Label;
            this.alpha_Animated = Alpha;
            this.FillColor = Color;
            this.OutlineColor = OutlineColor;
            this.TextColor = TextColor;
            this.font = Font;
            this.Alpha = Alpha;
            this.radius = Radius;
            this.textAlignment = TextAlignment;
            // Re-syncs the animated opacity with alpha once the Alpha setter has stored it.
            alpha_Animated = this.alpha;
            ResetAnimation(true);
           
        }



        /// <summary>
        /// Same set-up as the text-only constructor, plus the image and the requested box that the
        /// Left and Right alignments in Draw use.
        /// </summary>
        public Button(int Left, int Top, int Width, int Height, string Label, int Alpha, int Radius, Color Color, Color OutlineColor, Color TextColor, Font Font, TextAlignment TextAlignment, Image Image, int ImageWidth, int ImageHeight) : this()
        {
            this.left = Left;
            this.top = Top;
            this.width = Width;
            this.height = Height;
            this.label = Label;
            this.alpha_Animated = Alpha;
            this.FillColor = Color;
            this.OutlineColor = OutlineColor;
            this.TextColor = TextColor;
            this.font = Font;
            this.Alpha = Alpha;
            this.radius = Radius;
            this.textAlignment = TextAlignment; 
            alpha_Animated = this.alpha;

            this.image_height = ImageHeight;
            this.image_width = ImageWidth;
            this.image_normal = Image;

            ResetAnimation(true);
            
        }


        /// <summary>
        /// Gets the rectangle that needs be redrawn on the parent control
        /// </summary>
        public Rectangle DrawAreaRequired
        {
            get
            {
                // Built from the goal edges, not the animated ones. For example, left_to 10,
                // top_to 20, right_to 110 and bottom_to 60 give a 100 by 40 rectangle at (10, 20).
                return new Rectangle(left_to , top_to , right_to - left_to, bottom_to - top_to );
            }
        }

        public bool DrawRequired
        {
            get
            {
                return drawRequired;
            }
            set
            {
                drawRequired = value;
            }
        }

        #region Properties

        /// <summary>
        /// Is the button displayed in the parent control
        /// </summary>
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
        public bool RightAnchor
        {
            get
            {
                return rightAnchor;
            }
            set
            {
                rightAnchor = value;
            }
        }
        public int Alpha_Step
        {
            get
            {
                return alpha_Step;
            }
            set
            {
                alpha_Step = value;
            }
        }
        public int Left_to
        {
            get
            {
                return left_to;
            }
            set
            {
                // Changing a goal edge starts no timer; it takes effect on the next highlight
                // tick.
                left_to = value;
            }
        }
        public int Right_to
        {
            get
            {
                return right_to;
            }
            set
            {
                right_to = value;
            }
        }

        public int Top_to
        {
            get
            {
                return top_to;
            }
            set
            {
                top_to = value;
            }
        }
        public int Bottom_to
        {
            get
            {
                return bottom_to;
            }
            set
            {
                bottom_to = value;
            }
        }

        public bool AnimateOnStartup
        {
            get
            {
                return animateOnStartup;
            }
            set
            {
                animateOnStartup = value;
            }
        }

        public bool AnimateOnHighlight
        {
            get
            {
                return animateOnHighlight;
            }
            set
            {
                animateOnHighlight = value;
            }
        }

        public int Width_Animated
        {
            get
            {
                // Derived from the animated edges, so it changes while they move; left_animated 10
                // and right_animated 110 give 100.
                return right_animated - left_animated;
            }
        }

        public int Height_Animated
        {
            get
            {
                return bottom_animated - top_animated;
            }
        }

        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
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
                // ResetAnimation(false) leaves the goal and animated edges as they are, so the
                // drawn shape does not move at once, unlike SetLeft. The unhighlight ticks walk
                // the animated edges toward the new resting edges while a fade runs or when
                // AnimateOnHighlight is set.
                ResetAnimation(false);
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
                // Same deferred effect as the Left setter.
                ResetAnimation(false);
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
                ResetAnimation(false);
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                ResetAnimation(false);
            }
        }

        public int Right
        {
            get
            {
                // Computed from the resting left and width. The unhighlight tick uses Right and
                // Bottom as the goals for right_animated and bottom_animated.
                return left + width;
            }
        }

        public int Bottom
        {
            get
            {
                return top + height;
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

        public Color FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                fillColor = value;
                // Rebuilt at the current alpha_Animated, so a color change during a fade keeps the
                // opacity the fade has reached.
                brush_fill = new SolidBrush(Color.FromArgb(alpha_Animated, fillColor));
            }
        }

        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
                // The text brush uses textAlpha, not the fill opacity.
                brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
            }

        }
        public int Radius
        {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
            }
        }

        public Color OutlineColor
        {
            get
            {
                return outlineColor;
            }
            set
            {
                outlineColor = value;
                brush_outline = new SolidBrush(Color.FromArgb(alpha_Animated, outlineColor));
                pen_outline = new Pen(brush_outline);
            }
        }

        public int Alpha
        {
            get
            {
                return alpha;
            }
            set
            {
                // Stores the new resting opacity but rebuilds the brushes from alpha_Animated. The
                // visible opacity changes only when alpha_Animated does, as in the constructors or
                // the next fade.
                alpha = value;
                brush_fill = new SolidBrush(Color.FromArgb(alpha_Animated, fillColor));
                brush_outline = new SolidBrush(Color.FromArgb(alpha_Animated, outlineColor));
                brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
            }
        }

        public int TextAlpha
        {
            get
            {
                return textAlpha;
            }
            set
            {
                textAlpha = value;
                brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
            }
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return textAlignment;
            }
            set
            {
                textAlignment = value;
            }
        }
        #endregion


        public void SetImage(Image Image,int ImageWidth,int ImageHeight)
        {
            // The button disposes whichever image is stored here when Dispose runs, so an image
            // passed in must not be used after that. Nothing here sets DrawRequired; the new image
            // appears on the next repaint.
            this.image_height = ImageHeight;
            this.image_width = ImageWidth;
            this.image_normal = Image;
        }

        #region Animation Functions

        /// <summary>
        /// With Init true, snaps both the goal and animated edges to the resting rectangle,
        /// dropping any offset a highlight had reached; alpha_Animated is left alone. With false,
        /// nothing changes.
        /// </summary>
        public void ResetAnimation(bool Init)
        {
            if (Init)
            {
                top_to = top;
                left_to = left;
                right_to = left + width;
                bottom_to = top + height;

                top_animated = top;
                left_animated = left;
                right_animated = left + width;
                bottom_animated = top + height;
            }
        }

        public void SetLeft(int Value)
        {
            // Unlike the Left property, SetLeft and the other Set methods move the goal and
            // animated edges to the new rectangle at once.
            this.left = Value;
            ResetAnimation(true);
        }

        public void SetTop(int Value)
        {
            this.top = Value;
            ResetAnimation(true);
        }

        public void SetWidth(int Value)
        {
            this.width = Value;
            ResetAnimation(true);
        }

        public void SetHeight(int Value)
        {
            height = Value;
            ResetAnimation(true);
        }
        #endregion

        #region Draw Function

        /// <summary>
        /// Draw image on the screen using the specified graphics context
        /// </summary>
        /// <param name="Graphics"></param>
        public virtual void Draw(Graphics Graphics)
        {
            // Cleared first so a hidden button also stops asking for repaints.
            drawRequired = false;
            if (!Visible)
            {                
                return;
            }

            // Fill and outline both use the animated rectangle, so the shape grows, shrinks or
            // slides with the highlight.
            DrawingCommon.FillRoundedRectangle(Graphics, brush_fill, left_animated, top_animated, Width_Animated, Height_Animated, radius, false, this.RightAnchor);
            DrawingCommon.DrawRoundedRectangle(Graphics, pen_outline, left_animated, top_animated, Width_Animated, Height_Animated, radius, false, this.RightAnchor);
            int labelWidth;
            int labelHeight;

            Point point;
            Point point2;
            Size imageNewSize;

            int x;
            int y;
            int Height;

            Point p;
            // Center
            if (this.textAlignment == TextAlignment.Center)
            {
                // Centered text ignores any image.
                labelWidth = (int)Graphics.MeasureString(label, font).Width;
                labelHeight = (int)Graphics.MeasureString(label, font).Height;

                // Uses integer halves: a 200 px wide button and an 80 px label put the text 100 -
                // 40 = 60 px from left_animated.
                point = new Point(left_animated + (Width_Animated / 2 - labelWidth / 2), top_animated + (Height_Animated / 2 - labelHeight / 2));
                Graphics.DrawString(label, font, brush_text, point);
            }

            // Left Align
            else if (this.textAlignment == TextAlignment.Left)
            {
                if (image_normal == null)
                {
                    // The text starts 5 px inside the animated left edge and is centered
                    // vertically.
                    labelHeight = (int)Graphics.MeasureString(label, font).Height;
                    p = new Point(left_animated + 5, top_animated + (Height_Animated / 2 - labelHeight / 2));
                    Graphics.DrawString(label, font, brush_text, p);
                }
                else
                {
                    // GetNewSize scales the image from its own size and the requested box. It is
                    // placed at the resting left + 5 and centered on the resting rectangle, so it
                    // does not follow the animated edges as the label does.
                    imageNewSize = DrawingCommon.GetNewSize(image_normal.Width, image_normal.Height, this.image_width, this.image_height);
                    x = left + 5;
                    y = top + (height / 2 - imageNewSize.Height / 2);

                    Graphics.DrawImage(this.image_normal, x, y, imageNewSize.Width, imageNewSize.Height);


                    Height = (int)Graphics.MeasureString(label, font).Height;
                    // The label starts after image_width plus two 5 px gaps; image_width 32 puts
                    // it 42 px from left_animated. The scaled width from GetNewSize is not used
                    // here.
                    point2 = new Point(left_animated + 5 + image_width + 5, top_animated + (Height_Animated / 2 - Height / 2));
                    Graphics.DrawString(label, font, brush_text, point2);

                }
            }
            // Right Align
            else if (this.textAlignment == TextAlignment.Right)
            {
                // No image just text
                if (image_normal == null)
                {
                    labelWidth = (int)Graphics.MeasureString(label, font).Width;
                    labelHeight = (int)Graphics.MeasureString(label, font).Height;

                    // The text ends 5 px inside the animated right edge: a width of 200 and a 60
                    // px label give an offset of 135.
                    point = new Point(left_animated + (Width_Animated - labelWidth - 5), top_animated + (Height_Animated / 2 - labelHeight / 2));
                    Graphics.DrawString(label, font, brush_text, point);
                }
                // Image and text
                else
                {
                    imageNewSize = DrawingCommon.GetNewSize(image_normal.Width, image_normal.Height, this.image_width, this.image_height);
                    
                    // The image's left edge sits image_width + 5 px in from the animated right
                    // edge, while its top comes from the resting rectangle.
                    int lftImg = left_animated + this.Width_Animated - (image_width + 5);
                    int topImg = top + (height / 2 - imageNewSize.Height / 2);

                    Graphics.DrawImage(this.image_normal, lftImg, topImg, imageNewSize.Width, imageNewSize.Height);

                    int btnLabelWidth = (int)Graphics.MeasureString(label, font).Width;
                    int btnLabelHeight = (int)Graphics.MeasureString(label, font).Height;

                    // The text ends 10 + image_width px before the animated right edge, leaving a
                    // 5 px gap before the image. With width 200, a 60 px label and image_width 32,
                    // the text spans offsets 98 to 158 and the image starts at 163.
                    Point lblPoint = new Point(left_animated + ( Width_Animated - btnLabelWidth - ( 10 + image_width ) ), top_animated + (Height_Animated / 2 - btnLabelHeight / 2));
                    Graphics.DrawString(label, font, brush_text, lblPoint );
                }
            }
        }

        #endregion

        #region Hit test functions
        /// <summary>
        /// Tests to see if the point falls in the control
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool HitTest(Point p)
        {
            if (!visible)
            {
                return false;
            }
            // Uses the animated rectangle so the clickable area matches the drawn shape.
            // Rectangle.Contains includes the left and top edges but not the right and bottom
            // ones.
            Rectangle r = new Rectangle(left_animated, top_animated, Width_Animated, Height_Animated);
            return r.Contains(p);
        }
        #endregion

        #region highlight, start and end events

        /// <summary>
        /// Runs until alpha_Animated reaches alpha + 100 (at most 255). When AnimateOnHighlight is set, it also
        /// runs until all four edges reach their targets. Without AnimateOnHighlight the edges
        /// still step during the fade but stop wherever they are once the fade ends.
        /// </summary>
        private void tmrBeginHighlight_Tick(object sender, EventArgs e)
        {
            if (alpha_Animated < Math.Min(alpha + 100, 255) || animateOnHighlight==true && (top_to != top_animated || left_to != left_animated || right_to != right_animated || bottom_to != bottom_animated))
            {
                if (alpha_Animated < Math.Min(alpha + 100, 255))
                {
                    // Steps up and clamps at 255, and the stop test uses min(alpha + 100, 255).
                    // With alpha 150 and step 30 the fade goes 180, 210, 240, then 270 clamped to
                    // 255, which passes the 250 goal and ends the fade.
                    alpha_Animated = alpha_Animated + alpha_Step;
                    int a = alpha_Animated;
                    if (a > 255)
                    {
                        a = 255;
                    }
                    alpha_Animated = a;
                    brush_fill = new SolidBrush(Color.FromArgb(a, fillColor));
                    brush_outline = new SolidBrush(Color.FromArgb(a, outlineColor));
                    // Rebuilt with the unchanged textAlpha, so the label does not fade.
                    brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
                }
                // Each edge moves animationSpeed px toward its goal and is clamped so it never
                // passes it: top_animated 100 with top_to 92 goes to 95, then to 90, which is
                // clamped to 92.
                if (top_animated < top_to)
                {
                    top_animated = top_animated + animationSpeed;
                    if (top_animated > top_to)
                    {
                        top_animated = top_to;
                    }
                }
                else if (top_animated > top_to)
                {
                    top_animated = top_animated - animationSpeed;
                    if (top_animated < top_to)
                    {
                        top_animated = top_to;
                    }
                }


                if (left_animated < left_to)
                {
                    left_animated = left_animated + animationSpeed ;
                    if (left_animated > left_to)
                    {
                        left_animated = left_to;
                    }
                }
                else if (left_animated > left_to)
                {
                    left_animated = left_animated - animationSpeed;
                    if (left_animated < left_to)
                    {
                        left_animated = left_to;
                    }
                }

                if (right_animated < right_to)
                {
                    right_animated = right_animated + animationSpeed;
                    if (right_animated > right_to)
                    {
                        right_animated = right_to;
                    }
                }
                else if (right_animated > right_to)
                {
                    right_animated = right_animated - animationSpeed;
                    if (right_animated < right_to)
                    {
                        right_animated = right_to;
                    }
                }

                if (bottom_animated < bottom_to)
                {
                    bottom_animated = bottom_animated + animationSpeed ;
                    if (bottom_animated > bottom_to)
                    {
                        bottom_animated = bottom_to;
                    }
                }
                else if (bottom_animated > bottom_to)
                {
                    bottom_animated = bottom_animated - animationSpeed;
                    if (bottom_animated < bottom_to)
                    {
                        bottom_animated = bottom_to ;
                    }
                }
                // Signals the owner that the next repaint should call Draw.
                drawRequired = true;
            }
            else
            {
                // The timer stops itself once nothing is left to animate; this last tick does not
                // set drawRequired.
                tmrHighlight.Enabled = false;
            }
        }

        private void tmrEndHighlight_Tick(object sender, EventArgs e)
        {
            // Mirrors the highlight tick, but the goals are the resting alpha and the resting
            // edges (top, left, Right, Bottom), not the *_to edges. With AnimateOnHighlight false
            // it stops once the fade is done, even if the edges are not back in place.
            if (alpha_Animated > alpha || animateOnHighlight==true && (top!=top_animated || left!=left_animated|| Right!=right_animated || Bottom!=bottom_animated))
            {
                if (alpha_Animated > alpha)
                {
                    // Steps down and clamps at 0; from 250 with step 20 it reaches an alpha of 150
                    // after five ticks.
                    alpha_Animated = alpha_Animated - alpha_Step;
                    int a = alpha_Animated;
                    if (a < 0)
                    {
                        a = 0;
                    }
                    alpha_Animated = a;
                    brush_fill = new SolidBrush(Color.FromArgb(a, fillColor));
                    brush_outline = new SolidBrush(Color.FromArgb(a, outlineColor));
                    brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
                }

                if (top_animated < top)
                {
                    top_animated = top_animated + animationSpeed ;
                    if (top_animated > top)
                    {
                        top_animated = top ;
                    }
                }
                else if (top_animated > top)
                {
                    top_animated = top_animated - animationSpeed;
                    if (top_animated < top)
                    {
                        top_animated = top ;
                    }
                }


                if (left_animated < left)
                {
                    left_animated = left_animated + animationSpeed;
                    if (left_animated > left)
                    {
                        left_animated = left;
                    }
                }
                else if (left_animated > left)
                {
                    left_animated = left_animated - animationSpeed;
                    if (left_animated < left)
                    {
                        left_animated = left;
                    }
                }

                if (right_animated < Right)
                {
                    right_animated = right_animated + animationSpeed;
                    if (right_animated > Right)
                    {
                        right_animated = Right;
                    }
                }
                else if (right_animated > Right)
                {
                    right_animated = right_animated - animationSpeed;
                    if (right_animated < Right)
                    {
                        right_animated = Right;
                    }
                }


                if (bottom_animated < Bottom)
                {
                    bottom_animated = bottom_animated + animationSpeed;
                    if (bottom_animated > Bottom)
                    {
                        bottom_animated = Bottom;
                    }
                }
                else if (bottom_animated > Bottom)
                {
                    bottom_animated = bottom_animated - animationSpeed;
                    if (bottom_animated < Bottom)
                    {
                        bottom_animated = Bottom;
                    }
                }
                drawRequired = true;
            }
            else
            {
                tmrUnHighlight.Enabled = false;
            }
        }
        #endregion

        #region Hightlight methods
        /// <summary>
        /// Begins the animation to highlight the button 
        /// </summary>
        public void BeginHighlight()
        {
            // Stopping the other timer keeps the two from stepping alpha_Animated and the edges
            // against each other.
            tmrHighlight.Enabled = true;
            tmrUnHighlight.Enabled = false;
        }

        /// <summary>
        /// Begins the animation to unhighlight the button
        /// </summary>
        public void EndHighlight()
        {
            // A reversal in mid-fade starts from the current alpha_Animated and edges, so the
            // button does not jump.
            tmrHighlight.Enabled = false;
            tmrUnHighlight.Enabled = true;
        }
        #endregion


        public void Dispose()
        {
            // Each resource is disposed and its field set to null, so a second call skips it.
            if (brush_fill != null)
            {
                brush_fill.Dispose();
                brush_fill = null;
            }

            if (brush_outline != null)
            {
                brush_outline.Dispose();
                brush_outline = null;
            }

            if (brush_text != null)
            {
                brush_text.Dispose();
                brush_text = null;
            }

            if (image_normal != null)
            {
                image_normal.Dispose();
                image_normal = null;
            }

            if (pen_outline != null)
            {
                pen_outline.Dispose();
                pen_outline = null;
            }
        }
    }
}
