using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Fenriro.Manager.Common.Controls
{
	public partial class LannotoLargeButton2
	{
		private IContainer components;

		private PictureBox pbIcon;

		private Label lblCaption;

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
			this.pbIcon = new PictureBox();
			this.lblCaption = new Label();
			((ISupportInitialize)this.pbIcon).BeginInit();
			this.SuspendLayout();
			// 
			// pbIcon
			// 
			this.pbIcon.Cursor = Cursors.Hand;
			this.pbIcon.Dock = DockStyle.Top;
			this.pbIcon.Location = new Point(0, 0);
			this.pbIcon.Margin = new Padding(2, 3, 2, 3);
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.Padding = new Padding(0, 4, 0, 0);
			this.pbIcon.Size = new Size(95, 28);
			this.pbIcon.SizeMode = PictureBoxSizeMode.CenterImage;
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
			this.lblCaption.Cursor = Cursors.Hand;
			this.lblCaption.Dock = DockStyle.Fill;
			this.lblCaption.Location = new Point(0, 28);
			this.lblCaption.Margin = new Padding(2, 0, 2, 0);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new Size(95, 20);
			this.lblCaption.TabIndex = 1;
			this.lblCaption.Text = "[ButtonText]";
			this.lblCaption.TextAlign = ContentAlignment.TopCenter;
			this.lblCaption.MouseLeave += new EventHandler(this.pbIcon_MouseLeave);
			this.lblCaption.Click += new EventHandler(this.pbIcon_Click);
			this.lblCaption.MouseDown += new MouseEventHandler(this.lblCaption_MouseDown);
			this.lblCaption.MouseUp += new MouseEventHandler(this.lblCaption_MouseUp);
			this.lblCaption.MouseEnter += new EventHandler(this.pbIcon_MouseEnter);
			// 
			// LannotoLargeButton2
			// 
			this.AutoScaleDimensions = new SizeF(5f, 9f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.Transparent;
			this.Controls.Add(this.lblCaption);
			this.Controls.Add(this.pbIcon);
			this.Cursor = Cursors.Hand;
			this.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
			this.Margin = new Padding(2);
			this.Name = "LannotoLargeButton2";
			this.Size = new Size(95, 48);
			this.MouseLeave += new EventHandler(this.pbIcon_MouseLeave);
			this.Click += new EventHandler(this.pbIcon_Click);
			this.MouseDown += new MouseEventHandler(this.lblCaption_MouseDown);
			this.MouseUp += new MouseEventHandler(this.lblCaption_MouseUp);
			this.MouseEnter += new EventHandler(this.pbIcon_MouseEnter);
			((ISupportInitialize)this.pbIcon).EndInit();
			this.ResumeLayout(false);
		}
	}
}
