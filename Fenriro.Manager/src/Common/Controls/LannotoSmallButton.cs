/*
 * Builds a small clickable control from a caption label, an icon and an optional separator image;
 * the icon, the label and the control itself share one set of mouse handlers. Hovering paints the
 * caption in HighlightedColor, pressing paints it in DownColor, releasing returns it to
 * HighlightedColor, and leaving restores CaptionColor. A click on any of them raises ButtonClicked
 * with the control as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenriro.Manager.Common.Controls
{
	public partial class LannotoSmallButton : UserControl
	{
		/// <summary>
		/// Raised by a click on the icon, the caption or the control's own surface.
		/// </summary>
		public event EventHandler ButtonClicked;

		public LannotoSmallButton()
		{
			this.InitializeComponent();
		}

		public bool HasSeparator
		{
			get
			{
				return this.pbSep.Visible;
			}
			set
			{
				this.pbSep.Visible = value;
			}
		}

		public Color CaptionColor
		{
			get
			{
				return this.captionColor;
			}
			set
			{
				this.captionColor = value;
				this.lblCaption.ForeColor = this.captionColor;
			}
		}

		public Color HighlightedColor
		{
			get
			{
				return this.highlightedColor;
			}
			// Only stored; the caption shows it at the next mouse enter or release.
			set
			{
				this.highlightedColor = value;
			}
		}

		public Color DownColor
		{
			get
			{
				return this.downColor;
			}
			set
			{
				this.downColor = value;
			}
		}

		/// <summary>
		/// Write-only; sets the cursor on the caption, the icon and the control, but not on the
		/// separator.
		/// </summary>
		public Cursor ActiveCursor
		{
			set
			{
				this.lblCaption.Cursor = value;
				this.pbIcon.Cursor = value;
				this.Cursor = value;
			}
		}

		public string Caption
		{
			get
			{
				return this.lblCaption.Text;
			}
			set
			{
				this.lblCaption.Text = value;
			}
		}

		public Image Icon
		{
			get
			{
				return this.pbIcon.Image;
			}
			set
			{
				this.pbIcon.Image = value;
			}
		}

		private void pbIcon_Click(object sender, EventArgs e)
		{
			if (this.ButtonClicked != null)
			{
				this.ButtonClicked(this, new EventArgs());
			}
		}

		private void pbIcon_MouseEnter(object sender, EventArgs e)
		{
			this.lblCaption.ForeColor = HighlightedColor;
		}

		private void pbIcon_MouseLeave(object sender, EventArgs e)
		{
			this.lblCaption.ForeColor = CaptionColor;
		}

		private void lblCaption_MouseDown(object sender, MouseEventArgs e)
		{
			this.lblCaption.ForeColor = DownColor;
		}

		private void lblCaption_MouseUp(object sender, MouseEventArgs e)
		{
			this.lblCaption.ForeColor = HighlightedColor;
		}

		private Color captionColor = Color.Black;

		private Color highlightedColor = Color.Orange;

		private Color downColor = Color.Orange;
	}
}
