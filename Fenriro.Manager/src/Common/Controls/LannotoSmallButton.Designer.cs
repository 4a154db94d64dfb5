using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Fenriro.Manager.Common.Controls
{
	public partial class LannotoSmallButton
	{
		private IContainer components;

		private PictureBox pbIcon;

		private Label lblCaption;

		private PictureBox pbSep;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(LannotoSmallButton));
			this.pbIcon = new PictureBox();
			this.lblCaption = new Label();
			this.pbSep = new PictureBox();
			((ISupportInitialize)this.pbIcon).BeginInit();
			((ISupportInitialize)this.pbSep).BeginInit();
			this.SuspendLayout();
			// 
			// pbIcon
			// 
			this.pbIcon.Cursor = Cursors.Hand;
			this.pbIcon.Location = new Point(11, 3);
			this.pbIcon.Margin = new Padding(2, 3, 2, 3);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Size = new Size(16, 16);
			this.pbIcon.SizeMode = PictureBoxSizeMode.Zoom;
			this.pbIcon.TabIndex = 0;
			this.pbIcon.TabStop = false;
			this.pbIcon.MouseLeave += new EventHandler(this.pbIcon_MouseLeave);
			this.pbIcon.Click += new EventHandler(this.pbIcon_Click);
			this.pbIcon.MouseDown += new MouseEventHandler(this.lblCaption_MouseDown);
			this.pbIcon.MouseUp += new MouseEventHandler(this.lblCaption_MouseUp);
			this.pbIcon.MouseEnter += new EventHandler(this.pbIcon_MouseEnter);
			// 
			// lblCaption
			// 
			this.lblCaption.AutoSize = true;
			this.lblCaption.Cursor = Cursors.Hand;
			this.lblCaption.Font = new Font("Microsoft Sans Serif", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.lblCaption.Location = new Point(30, 4);
			this.lblCaption.Margin = new Padding(2, 0, 2, 0);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new Size(65, 13);
			this.lblCaption.TabIndex = 1;
			this.lblCaption.Text = "[ButtonText]";
			this.lblCaption.MouseLeave += new EventHandler(this.pbIcon_MouseLeave);
			this.lblCaption.Click += new EventHandler(this.pbIcon_Click);
			this.lblCaption.MouseDown += new MouseEventHandler(this.lblCaption_MouseDown);
			this.lblCaption.MouseUp += new MouseEventHandler(this.lblCaption_MouseUp);
			this.lblCaption.MouseEnter += new EventHandler(this.pbIcon_MouseEnter);
			// 
			// pbSep
			// 
			this.pbSep.BackgroundImage = (Image)resources.GetObject("pbSep.BackgroundImage");
			this.pbSep.BackgroundImageLayout = ImageLayout.Zoom;
			this.pbSep.Cursor = Cursors.Hand;
			this.pbSep.Dock = DockStyle.Left;
			this.pbSep.Location = new Point(0, 0);
			this.pbSep.Margin = new Padding(2, 3, 2, 3);
			this.pbSep.Name = "pbSep";
			this.pbSep.Size = new Size(10, 23);
			this.pbSep.SizeMode = PictureBoxSizeMode.Zoom;
			this.pbSep.TabIndex = 2;
			this.pbSep.TabStop = false;
			// 
			// LannotoSmallButton
			// 
			this.AutoScaleDimensions = new SizeF(5f, 9f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.Transparent;
			this.Controls.Add(this.pbSep);
			this.Controls.Add(this.lblCaption);
			this.Controls.Add(this.pbIcon);
			this.Cursor = Cursors.Hand;
			this.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
			this.Margin = new Padding(2);
			this.Name = "LannotoSmallButton";
			this.Size = new Size(124, 23);
			this.MouseLeave += new EventHandler(this.pbIcon_MouseLeave);
			this.Click += new EventHandler(this.pbIcon_Click);
			this.MouseDown += new MouseEventHandler(this.lblCaption_MouseDown);
			this.MouseUp += new MouseEventHandler(this.lblCaption_MouseUp);
			this.MouseEnter += new EventHandler(this.pbIcon_MouseEnter);
			((ISupportInitialize)this.pbIcon).EndInit();
			((ISupportInitialize)this.pbSep).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
