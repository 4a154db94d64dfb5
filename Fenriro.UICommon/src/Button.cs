/*
 * Draws a custom button onto a caller's Graphics and fades and resizes it for highlighting,
 * without being a Windows Forms control. It keeps three rectangles as edge values: the rest
 * rectangle (left, top, width, height), a target rectangle (the *_to fields) and the animated
 * rectangle (the *_animated fields) that Draw and HitTest use. BeginHighlight starts a timer whose
 * ticks step the fill and outline alpha up and, with AnimateOnHighlight, move the animated edges
 * toward the target. EndHighlight starts a second timer that steps them back toward the rest
 * values. Each tick that changes something sets DrawRequired, and Draw clears it, so a caller can
 * poll it to decide when to repaint.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Fenriro.UICommon
{
	/// <summary>
	/// Derives from nothing and implements no interface, so Dispose is a plain method that must be
	/// called explicitly; a using statement cannot be used with it.
	/// </summary>
	public class Button {
		/// <summary>
		/// Set by the timer ticks whenever they change alpha or an edge, and cleared at the top of
		/// Draw, even when the button is invisible.
		/// </summary>
		private bool drawRequired;

		/// <summary>
		/// Built from the target edges, not the animated ones. For example, left_to 10 and right_to
		/// 110 give a width of 100.
		/// </summary>
		public Rectangle DrawAreaRequired {
			get { return new Rectangle(left_to, top_to, (right_to - left_to), (bottom_to - top_to)); }
		}

		public bool DrawRequired {
			get { return drawRequired; }
			set { drawRequired = value; }
		}

		#region properties

		private bool visible = true;
		private int left;
		private int top;
		private int height;
		private int width;
		private bool rightAnchor;

		private int radius;

		private Brush brush_fill;
		private Brush brush_outline;
		private Brush brush_text;
		private Image image_normal;
		private Image image_overlay;
		private int image_height;
		private int image_width;

		/// <summary>
		/// Pixels each animated edge moves per tick before it is clamped to its goal.
		/// </summary>
		private int animationSpeed = 5;

		/// <summary>
		/// Highlight goal edges. ResetAnimation(true) overwrites all four with the rest rectangle,
		/// so set them through Left_to and the other *_to properties after any SetLeft-style call.
		/// </summary>
		private int left_to;
		private int right_to;
		private int top_to;
		private int bottom_to;

		/// <summary>
		/// Current edges that are drawn and hit-tested. Both timer handlers move them and never
		/// step past their goal.
		/// </summary>
		private int left_animated;
		private int right_animated;
		private int top_animated;
		private int bottom_animated;

		private bool animateOnStartup;
		private bool animateOnHighlight;

		public bool Visible {
			get { return visible; }
			set { visible = value; }
		}

		public bool RightAnchor {
			get { return rightAnchor; }
			set { rightAnchor = value; }
		}

		public int Alpha_Step {
			get { return alpha_Step; }
			set { alpha_Step = value; }
		}

		public int Left_to {
			get { return left_to; }
			set { left_to = value; }
		}

		public int Right_to {
			get { return right_to; }
			set { right_to = value; }
		}

		public int Top_to {
			get { return top_to; }
			set { top_to = value; }
		}

		public int Bottom_to {
			get { return bottom_to; }
			set { bottom_to = value; }
		}

		public bool AnimateOnStartup {
			get { return animateOnStartup; }
			set { animateOnStartup = value; }
		}

		public bool AnimateOnHighlight {
			get { return animateOnHighlight; }
			set { animateOnHighlight = value; }
		}

		public int Width_Animated {
			get { return right_animated - left_animated; }
		}

		public int Height_Animated {
			get { return bottom_animated - top_animated; }
		}

		#endregion

		private Font font = new System.Drawing.Font("Microsoft Sans Serif", 16F);

		public Font Font {
			get { return font; }
			set { font = value; }
		}

		/// <summary>
		/// Writes only the rest edge. Because ResetAnimation gets false, the target and animated
		/// edges keep their values; the unhighlight ticks move the animated edges toward the new
		/// rest edge.
		/// </summary>
		public int Left {
			get { return left; }
			set
			{
				left = value; 
				ResetAnimation(false);
			}
		}

		public int Top {
			get { return top; }
			set
			{ 
				top = value;
				ResetAnimation(false);
			} 
		}

		public int Height {
			get { return height; }
			set
			{ 
				height = value;
				ResetAnimation(false);
			} 
		}

		public int Width {
			get { return width; }
			set
			{ 
				width = value;
				ResetAnimation(false);
			} 
		}

		/// <summary>
		/// Derived from the rest rectangle; the unhighlight handler uses it as the goal for
		/// right_animated.
		/// </summary>
		public int Right {
			get { return left + width; }
		}

		public int Bottom {
			get { return top + height; }
		}

		private string label = "";

		public string Label
		{
			get { return label; }
			set { label = value; }
		}

		/// <summary>
		/// alpha is the resting opacity and alpha_Animated the one the brushes currently use.
		/// textAlpha is never animated, and every tick rebuilds the text brush with it unchanged.
		/// </summary>
		private int alpha = 150;
		private int alpha_Animated = 150;
		private int textAlpha = 200;

		public int Radius {
			get { return radius; }
			set { radius = value; }
		}

		private Color fillColor = Color.SteelBlue;

		public Color FillColor {
			get { return fillColor; }
			set
			{
				fillColor = value;
				// Uses the current animated alpha, so changing the colour during a fade keeps the
				// present opacity.
				brush_fill = new SolidBrush(Color.FromArgb(alpha_Animated, fillColor));
			}
		}

		private Color textColor = Color.AliceBlue;

		public Color TextColor {
			get { return textColor; }
			set
			{
				textColor = value;
				brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
			}
		}

		private Color outlineColor = Color.AliceBlue;

		public Color OutlineColor {
			get { return outlineColor; }
			set
			{
				outlineColor = value;
				brush_outline = new SolidBrush(Color.FromArgb(alpha_Animated, outlineColor));
				// Draw strokes the outline with pen_outline, which is built here from the outline
				// brush.
				pen_outline = new Pen(brush_outline);
			}
		}

		private int alpha_Step = 20;

		/// <summary>
		/// Setting this snaps alpha_Animated to the new value and rebuilds all three brushes.
		/// </summary>
		public int Alpha
		{
			get { return alpha; }
			set
			{
				alpha = value;
				alpha_Animated = value;
				brush_fill = new SolidBrush(Color.FromArgb(alpha_Animated, fillColor));
				brush_outline = new SolidBrush(Color.FromArgb(alpha_Animated, outlineColor));
				brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
			}
		}

		public int TextAlpha
		{
			get { return textAlpha; }
			set
			{
				textAlpha = value;
				brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
			}
		}

		private TextAlignment textAlignment = TextAlignment.Center;

		public TextAlignment TextAlignment
		{
			get { return textAlignment; }
			set { textAlignment = value; }
		}

		#region threads
		/// <summary>
		/// Windows Forms timers raise Tick through the message loop of the thread that owns them,
		/// so the handlers run on that UI thread.
		/// </summary>
		private System.Windows.Forms.Timer tmrHighlight = new System.Windows.Forms.Timer();
		private System.Windows.Forms.Timer tmrUnHighlight = new System.Windows.Forms.Timer();
		#endregion

		/// <summary>
		/// The outline is black until OutlineColor is assigned.
		/// </summary>
		private Pen pen_outline = new Pen(Brushes.Black);

		/// <summary>
		/// Both timers start disabled; only BeginHighlight and EndHighlight enable them. No outline
		/// brush is made here, so brush_outline stays null until OutlineColor or Alpha is set.
		/// </summary>
		public Button()
		{
			//timer_highlight
			this.tmrHighlight.Interval = 50;
			this.tmrHighlight.Tick += new System.EventHandler(tmrBeginHighlight_Tick);
			this.tmrHighlight.Enabled = false;
			//timer_unhighlight
			this.tmrUnHighlight.Interval = 50;
			this.tmrUnHighlight.Tick += new System.EventHandler(tmrEndHighlight_Tick);
			this.tmrUnHighlight.Enabled = false;
			brush_fill = new SolidBrush(Color.FromArgb(alpha_Animated, fillColor));
			brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
		}

		/// <summary>
		/// Chains to the default constructor first, so the timers are wired before any brush is
		/// built.
		/// </summary>
		public Button(
			int Left, 
			int Top, 
			int Width, 
			int Height, 
			string Label, 
			int Alpha, 
			int Radius, 
			Color Color, 
			Color OutlineColor, 
			Color TextColor, 
			Font Font, 
			TextAlignment TextAlignment,
			Image Image,
			Image OverlayImage,
			int ImageWidth,
			int ImageHeight) : this() // call default constructor
		{
			// Assigned to fields directly, bypassing the setters, so no animation reset happens
			// until the final ResetAnimation(true).
			left = Left;
			top = Top;
			width = Width;
			height = Height;

			label = Label;

			//set the brushes via assigning to properties
			FillColor = Color;
			// The colour setters run before Alpha, so they build brushes at the default alpha 150.
			// The Alpha assignment below then rebuilds the fill, outline and text brushes with the
			// given value.
			this.OutlineColor = OutlineColor;
			this.TextColor = TextColor;

			//others
			font = Font;
			this.Alpha = Alpha;
			radius = Radius;
			textAlignment = TextAlignment;
			alpha_Animated = alpha;
			image_height = ImageHeight;
			image_width = ImageWidth;
			image_normal = Image;
			image_overlay = OverlayImage;

			// Must come after the four edges are stored, because it copies them into the target
			// and animated edges.
			ResetAnimation(true);
		}

		/// <summary>
		/// With Init true it copies the rest rectangle into both edge sets; left 10 and width 100
		/// give left_to = left_animated = 10 and right_to = right_animated = 110. With Init false
		/// it changes nothing.
		/// </summary>
		public void ResetAnimation(bool Init) {
			if (Init) {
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

		#region setters

		/// <summary>
		/// Unlike the Left property, this snaps the button into place and resets any enlarged
		/// highlight target.
		/// </summary>
		public void SetLeft(int Value)
		{
			left = Value;
			ResetAnimation(true);
		}

		public void SetTop(int Value)
		{
			top = Value;
			ResetAnimation(true);
		}

		public void SetWidth(int Value)
		{
			width = Value;
			ResetAnimation(true);
		}

		public void SetHeight(int Value)
		{
			height = Value;
			ResetAnimation(true);
		}

		#endregion

		/// <summary>
		/// Paints the fill and outline on the animated rectangle, then the label according to
		/// textAlignment; any other alignment value draws no text.
		/// </summary>
		public virtual void Draw(Graphics Graphics)
		{
			drawRequired = false;

			if (!Visible) {
				return;
			}

			UICommon.DrawingCommon.FillRoundedRectangle(Graphics, brush_fill, left_animated, top_animated, Width_Animated, Height_Animated, radius, false, RightAnchor);
			UICommon.DrawingCommon.DrawRoundedRectangle(Graphics, pen_outline, left_animated, top_animated, Width_Animated, Height_Animated, radius, false, RightAnchor);

			//draw centered text
			if (textAlignment == TextAlignment.Center)
			{
				// Measured size is truncated to int. A box 100 wide with text 40 wide puts the
				// text at left_animated + 30.
				int textWidth = (int)Graphics.MeasureString(label, font).Width;
				int textHeight = (int)Graphics.MeasureString(label, font).Height;

				Point textLocation = new Point(left_animated + (Width_Animated / 2 - textWidth / 2), top_animated + (Height_Animated / 2 - textHeight / 2));

				Graphics.DrawString(label, font, brush_text, textLocation);
			}
			//draw left-aligned text
			else if (textAlignment == TextAlignment.Left)
			{
				//if no image, align w/ margin
				if (image_normal == null)
				{
					int textHeight = (int)Graphics.MeasureString(label, font).Height;

					// The label sits 5 pixels inside the left edge and is centred vertically.
					Point textLocation = new Point(left_animated + 5, top_animated + (Height_Animated / 2 - textHeight / 2));

					Graphics.DrawString(label, font, brush_text, textLocation);
				}
				//draw image first, then left align text
				else
				{
					// The size returned here is used only to draw the image; the text offset below
					// uses the configured image_width.
					Size newImageSize = DrawingCommon.GetNewSize(image_normal.Width, image_normal.Height, image_width, image_height);

					int image_x = (left) + 5;
					int image_y = (top + (height / 2 - newImageSize.Height / 2));

					Graphics.DrawImage(image_normal, image_x, image_y, newImageSize.Width, newImageSize.Height);

					int textHeight = (int)Graphics.MeasureString(label, font).Height;

					// Margin, image width, then a 5-pixel gap: left_animated 10 and image_width 24
					// put the text at x = 44.
					Point textLocation = new Point(left_animated + 5 + image_width + 5, top_animated + (Height_Animated / 2 - textHeight / 2));

					Graphics.DrawString(label, font, brush_text, textLocation);
				}
			}
			//draw right-aligned text
			else if (textAlignment == TextAlignment.Right)
			{
				//if no image, align w/ margin
				if (image_normal == null)
				{
					int textWidth = (int)Graphics.MeasureString(label, font).Width;
					int textHeight = (int)Graphics.MeasureString(label, font).Height;

					// The label ends 5 pixels before the right edge: left 10, width 100 and text
					// width 40 give x = 65.
					Point textLocation = new Point(left_animated + (Width_Animated - textWidth - 5), top_animated + (Height_Animated / 2 - textHeight / 2));

					Graphics.DrawString(label, font, brush_text, textLocation);
				}
				//draw image first, then right align text
				else
				{
					Size newImageSize = DrawingCommon.GetNewSize(image_normal.Width, image_normal.Height, image_width, image_height);

					// The image's left edge sits image_width + 5 pixels in from the animated right
					// edge.
					int image_x = (left_animated + Width_Animated) - (image_width + 5);
					int image_y = (top + (height / 2 - newImageSize.Height / 2));

					Graphics.DrawImage(image_normal, image_x, image_y, newImageSize.Width, newImageSize.Height);

					int textWidth = (int)Graphics.MeasureString(label, font).Width;
					int textHeight = (int)Graphics.MeasureString(label, font).Height;

					// Reserves 5 pixels of margin, the image and another 5 pixels before the
					// text's right end, so the text ends 10 + image_width from the edge.
					Point textLocation = new Point(left_animated + (Width_Animated - textWidth - (10 + image_width)), top_animated + (Height_Animated / 2 - textHeight / 2));

					Graphics.DrawString(label, font, brush_text, textLocation);
				}
			}
		}

		/// <summary>
		/// Uses the animated rectangle, so a highlighted, enlarged button accepts hits over its
		/// larger area. Rectangle.Contains excludes the right and bottom edge lines.
		/// </summary>
		public bool HitTest(Point p)
		{
			if (!visible) {
				return false;
			}
			else {
				Rectangle dimensions = new Rectangle(left_animated, top_animated, Width_Animated, Height_Animated);
				return dimensions.Contains(p);
			}
		}

		#region animations

		/// <summary>
		/// Each edge moves by animationSpeed and is then clamped. With top_animated 100, top_to 88
		/// and speed 5, it goes 95, 90, 88. While the alpha is still rising, the edges also step
		/// even when AnimateOnHighlight is off. Once nothing is left to change, the timer disables
		/// itself.
		/// </summary>
		private void tmrBeginHighlight_Tick(object sender, System.EventArgs e)
		{
			// Runs while the fill is below alpha + 100 (at most 255), or, with AnimateOnHighlight, while any
			// edge is off its target. With alpha 150 and step 20 the fill goes 150, 170, ... 250
			// in five ticks, about 250 ms at 50 ms each.
			if (alpha_Animated < Math.Min(alpha + 100, 255) || ( animateOnHighlight && ((top_to != top_animated) || (left_to != left_animated) || (right_to != right_animated) || (bottom_to != bottom_animated))))
			{
				//alpha
				if (alpha_Animated < Math.Min(alpha + 100, 255))
				{
					// Clamped to 255 because Color.FromArgb rejects larger values: alpha 200 with
					// step 20 runs 220, 240, 260, which is cut to 255.
					alpha_Animated = alpha_Animated + alpha_Step;
					int a = alpha_Animated;
					if (a > 255) {
						a = 255;
					}
					alpha_Animated = a;

					brush_fill = new SolidBrush(Color.FromArgb(a, fillColor));
					brush_outline = new SolidBrush(Color.FromArgb(a, outlineColor));
					brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
				}

				//top
				if (top_animated < top_to) {
					top_animated = top_animated + animationSpeed;
					if (top_animated > top_to) {
						top_animated = top_to;
					}
				} else if (top_animated > top_to) {
					top_animated = top_animated - animationSpeed;
					if (top_animated < top_to) {
						top_animated = top_to;
					}
				}

				//left
				if (left_animated < left_to) {
					left_animated = left_animated + animationSpeed;
					if (left_animated > left_to) {
						left_animated = left_to;
					}
				} else if (left_animated > left_to) {
					left_animated = left_animated - animationSpeed;
					if (left_animated < left_to) {
						left_animated = left_to;
					}
				}

				//right
				if (right_animated < right_to) {
					right_animated = right_animated + animationSpeed;
					if (right_animated > right_to) {
						right_animated = right_to;
					}
				} else if (right_animated > right_to) {
					right_animated = right_animated - animationSpeed;
					if (right_animated < right_to) {
						right_animated = right_to;
					}
				}

				//bottom
				if (bottom_animated < bottom_to) {
					bottom_animated = bottom_animated + animationSpeed;
					if (bottom_animated > bottom_to) {
						bottom_animated = bottom_to;
					}
				} else if (bottom_animated > bottom_to) {
					bottom_animated = bottom_animated - animationSpeed;
					if (bottom_animated < bottom_to) {
						bottom_animated = bottom_to;
					}
				}

				drawRequired = true;
			}
			else
			{
				tmrHighlight.Enabled = false;
			}
		}

		/// <summary>
		/// Mirrors the highlight handler but moves toward the rest values: alpha toward alpha, and
		/// edges toward top, left, Right and Bottom. With alpha 150 and step 20, an animated 250
		/// returns in five ticks. Edges step while the alpha is still falling even without
		/// AnimateOnHighlight.
		/// </summary>
		private void tmrEndHighlight_Tick(object sender, System.EventArgs e)
		{
			if (alpha_Animated > alpha || (animateOnHighlight && ((top != top_animated) || (left != left_animated) || (Right != right_animated) || (Bottom != bottom_animated))))
			{
				//alpha
				if (alpha_Animated > alpha)
				{
					alpha_Animated = alpha_Animated - alpha_Step;
					int a = alpha_Animated;
					// Keeps the value within the 0 minimum that Color.FromArgb accepts.
					if (a < 0)
					{
						a = 0;
					}
					alpha_Animated = a;

					brush_fill = new SolidBrush(Color.FromArgb(a, fillColor));
					brush_outline = new SolidBrush(Color.FromArgb(a, outlineColor));
					brush_text = new SolidBrush(Color.FromArgb(textAlpha, textColor));
				}

				//top
				if (top_animated < top) {
					top_animated = top_animated + animationSpeed;
					if (top_animated > top) {
						top_animated = top;
					}
				} else if (top_animated > top) {
					top_animated = top_animated - animationSpeed;
					if (top_animated < top) {
						top_animated = top;
					}
				}

				//left
				if (left_animated < left) {
					left_animated = left_animated + animationSpeed;
					if (left_animated > left) {
						left_animated = left;
					}
				} else if (left_animated > left) {
					left_animated = left_animated - animationSpeed;
					if (left_animated < left) {
						left_animated = left;
					}
				}

				//right
				if (right_animated < Right) {
					right_animated = right_animated + animationSpeed;
					if (right_animated > Right) {
						right_animated = Right;
					}
				} else if (right_animated > Right) {
					right_animated = right_animated - animationSpeed;
					if (right_animated < Right) {
						right_animated = Right;
					}
				}

				//bottom
				if (bottom_animated < Bottom) {
					bottom_animated = bottom_animated + animationSpeed;
					if (bottom_animated > Bottom) {
						bottom_animated = Bottom;
					}
				} else if (bottom_animated > Bottom) {
					bottom_animated = bottom_animated - animationSpeed;
					if (bottom_animated < Bottom) {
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

		/// <summary>
		/// Stops the opposite timer so the two never run together. The fade resumes from the
		/// current animated values, so reversing partway through continues smoothly.
		/// </summary>
		public void BeginHighlight()
		{
			tmrHighlight.Enabled = true;
			tmrUnHighlight.Enabled = false;
		}

		public void EndHighlight()
		{
			tmrHighlight.Enabled = false;
			tmrUnHighlight.Enabled = true;
		}

		#endregion

		/// <summary>
		/// Releases the brushes, the pen and the normal image, nulling each so a second call skips
		/// it. The image passed to the constructor is disposed here, so the button takes ownership
		/// of it.
		/// </summary>
		public void Dispose()
		{
			if (brush_fill != null) {
				brush_fill.Dispose();
				brush_fill = null;
			}

			if (brush_outline != null) {
				brush_outline.Dispose();
				brush_outline = null;
			}

			if (brush_text != null) {
				brush_text.Dispose();
				brush_text = null;
			}

			if (image_normal != null) {
				image_normal.Dispose();
				image_normal = null;
			}
			
			if (pen_outline != null) {
				pen_outline.Dispose();
				pen_outline = null;
			}
		}
	}
}
