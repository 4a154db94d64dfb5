using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Fenriro.Manager.Common.Controls
{
	public partial class FileSystemBrowser
	{
		private IContainer components;

		private TreeView tvFolders;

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
			this.tvFolders = new TreeView();
			this.SuspendLayout();
			// 
			// tvFolders
			// 
			this.tvFolders.BorderStyle = BorderStyle.None;
			this.tvFolders.CheckBoxes = true;
			this.tvFolders.Dock = DockStyle.Fill;
			this.tvFolders.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.tvFolders.HideSelection = false;
			this.tvFolders.Location = new Point(0, 0);
			this.tvFolders.Name = "tvFolders";
			this.tvFolders.Size = new Size(378, 278);
			this.tvFolders.TabIndex = 0;
			this.tvFolders.BeforeExpand += new TreeViewCancelEventHandler(this.tvFolders_BeforeExpand);
			this.tvFolders.AfterCheck += new TreeViewEventHandler(this.tvFolders_AfterCheck);
			// 
			// FileSystemBrowser
			// 
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			this.Controls.Add(this.tvFolders);
			this.Name = "FileSystemBrowser";
			this.Size = new Size(378, 278);
			this.ResumeLayout(false);
		}
	}
}
