/*
 * A clickable button with its icon over its caption. It raises ButtonClicked and recolours the
 * caption as the mouse enters, presses, releases and leaves. The icon, the caption and the control
 * itself all share these same handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenriro.Manager.Common.Controls
{
	/// <summary>
	/// A toolbar button with its icon above the caption. Same behaviour as LannotoSmallButton.
	/// </summary>
	public partial class LannotoLargeButton2 : UserControl
	{
		public event EventHandler ButtonClicked;

		public LannotoLargeButton2()
		{
			this.InitializeComponent();
		}

		public Color CaptionColor
		{
			get
			{
				return this.captionColor;
			}
			set
			{
				// The caption takes the new colour at once, while HighlightedColor and DownColor
				// show only at the next mouse event.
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

		/// <summary>
		/// The icon, the caption and the control itself all send their clicks here.
		/// </summary>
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
			// Releasing returns to the highlight colour, since the pointer is still over the
			// button.
			this.lblCaption.ForeColor = HighlightedColor;
		}

		/// <summary>
		/// Highlight and down colours both start orange, so a press looks the same as hovering
		/// until DownColor is set.
		/// </summary>
		private Color captionColor = Color.Black;

		private Color highlightedColor = Color.Orange;

		private Color downColor = Color.Orange;
	}
}
