/*
 * Shows one folder's items in a list view under a back, home, refresh and close tool strip, and
 * turns the user's clicks and menu choices into events that carry the selected item. Images live
 * in two image lists, small and large, that are always added to and cleared together, so one index
 * fits both views. A dictionary caches the index of each item kind and file extension. Worker
 * threads report thumbnails and file attributes through the _ThreadSafe methods, which move onto
 * the UI thread before touching the list. ResetImages must run before the items of a new folder
 * are given image indexes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenriro.Interface.Properties;

namespace Fenriro.Interface
{
    /// <summary>
    /// The visible list of the folder browser: a tool strip (back, home, refresh, close) over a
    /// list view of the folder's items. FolderBrowser fills the list and places the control; the
    /// control only raises the user's clicks. The view mode and whether excluded items show come
    /// from the user's settings.
    /// </summary>
    public class FolderBrowserControl : UserControl
    {
        #region Events

        /// <summary>
        /// ItemDoubleClick is raised from the list's ItemActivate. The three item events fire only
        /// while an item is selected, and they pass that item.
        /// </summary>
        public event ListViewEventHandler ItemDoubleClick;
        public event ListViewEventHandler ItemRestoreClick;
        public event ListViewEventHandler ItemPreviewClick;
        public event EventHandler CloseButtonClick;
        public event EventHandler HomeButtonClick;
        public event EventHandler BackButtonClick;
        public event EventHandler RefreshButtonClick;

        #endregion

        #region Declarations

        private IContainer components;
        private ToolStrip tsButtons;
        private ToolStripButton btnBack;
        private ToolStripButton btnHome;
        private ToolStripButton btnRefresh;
        private ToolStripButton btnClose;
        private ListView lvItems;
        private ColumnHeader colName;
        private ColumnHeader colSize;
        private ColumnHeader colModified;
        private ContextMenuStrip ctxItem;
        private ToolStripMenuItem mnuPreview;
        private ToolStripMenuItem mnuRestore;
        private ImageList imlSmall;
        private ImageList imlLarge;

        /// <summary>
        /// Image index of each item kind, and of each file extension once it has been asked for.
        /// </summary>
        private Dictionary<string, int> imageIndexes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Properties

        public ListView ListView
        {
            get { return lvItems; }
        }

        /// <summary>
        /// Read from the settings on every call, so a changed setting counts without rebuilding the
        /// control.
        /// </summary>
        public bool ShowExcludedFiles
        {
            get { return Settings.Default.ShowExcludedItems; }
        }

        #endregion

        public FolderBrowserControl()
        {
            InitializeComponent();

            // The settings are checked in a fixed order. If more than one view mode is set, the
            // first of large icons, SmalIconsViewMode and list wins; with none set, the list shows
            // details.
            if (Settings.Default.LargeIconsViewMode) { lvItems.View = View.LargeIcon; }
            else if (Settings.Default.SmalIconsViewMode) { lvItems.View = View.SmallIcon; }
            else if (Settings.Default.ListViewMode) { lvItems.View = View.List; }
            else { lvItems.View = View.Details; }

            // Seeds the kind images at indexes 0 to 3 (Folder, Folder_Ghost, File, File_Ghost), so
            // GetImageIndex always finds its fallback.
            ResetImages();
        }

        #region Images

        /// <summary>
        /// Drops the thumbnails of the folder shown before and keeps the images of the item kinds.
        /// </summary>
        public void ResetImages()
        {
            // The lists and the cache are cleared together so every cached index points at the
            // same picture in either list. Items still in the list would then point at the wrong
            // images, so call this before the list is refilled.
            imlSmall.Images.Clear();
            imlLarge.Images.Clear();
            imageIndexes.Clear();
            AddKindImage(FileType.Folder.ToString(), Resources.folder125);
            AddKindImage(FileType.Folder_Ghost.ToString(), Resources.NoBackupFolder);
            AddKindImage(FileType.File.ToString(), Resources.blankSmall);
            AddKindImage(FileType.File_Ghost.ToString(), Resources.NoBackupFile);
        }

        private int AddKindImage(string Key, Image Image)
        {
            imlSmall.Images.Add(Image);
            imlLarge.Images.Add(Image);
            // The new image is last in both lists, so Count - 1 is its index in either one.
            imageIndexes[Key] = imlLarge.Images.Count - 1;
            return imageIndexes[Key];
        }

        /// <summary>
        /// A file that exists on this computer gets the icon the system gives its extension (one
        /// image per extension); any other item gets the image of its kind.
        /// </summary>
        public int GetImageIndex(FileType FileType, string Path, string Extension)
        {
            // Only files with an extension can get a system icon. Folders, ghost items and files
            // without an extension go straight to their kind image.
            if (FileType == FileType.File && Extension != "")
            {
                // Example: the first existing ".pdf" file adds its icon at index 4 and caches it.
                // Every later ".pdf" returns 4 without touching the disk, even when its own path
                // is missing.
                if (imageIndexes.ContainsKey(Extension))
                {
                    return imageIndexes[Extension];
                }
                // When the file is absent or its icon cannot be read, nothing is cached, so a
                // later file with the same extension can still supply the icon.
                if (System.IO.File.Exists(Path))
                {
                    try
                    {
                        // ToBitmap makes a separate bitmap, so disposing the icon here leaves the
                        // images added to the lists untouched.
                        using (Icon icon = Icon.ExtractAssociatedIcon(Path))
                        {
                            return AddKindImage(Extension, icon.ToBitmap());
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // A FileType with no registered image falls back to the plain File image.
            return imageIndexes.ContainsKey(FileType.ToString()) ? imageIndexes[FileType.ToString()] : imageIndexes[FileType.File.ToString()];
        }

        /// <summary>
        /// Called from the thumbnail worker: the item shows its thumbnail as a new image, or keeps
        /// ImageIndex when there is none.
        /// </summary>
        public void AddImage_ThreadSafe(ListViewItem Item, Image Image, int ImageIndex)
        {
            // BeginInvoke queues the same call on the UI thread and returns at once, so the worker
            // never waits for the list.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<ListViewItem, Image, int>(AddImage_ThreadSafe), new object[] { Item, Image, ImageIndex });
                return;
            }
            // Item.ListView is null once the item has left the list, for example after another
            // folder was shown, so a late thumbnail is dropped.
            if (Image == null || Item.ListView == null)
            {
                return;
            }
            imlSmall.Images.Add(Image);
            imlLarge.Images.Add(Image);
            // Each thumbnail is added as a new image and is never cached by key. Both lists grow
            // by one, so the index matches in the small and large views.
            Item.ImageIndex = imlLarge.Images.Count - 1;
        }

        #endregion

        #region Items

        /// <summary>
        /// Called from the attributes worker: fills the size and modified columns of the item.
        /// </summary>
        public void UpdateAttributes_ThreadSafe(ListViewItem Item, string SizeLabel, DateTime? LastModified)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<ListViewItem, string, DateTime?>(UpdateAttributes_ThreadSafe), new object[] { Item, SizeLabel, LastModified });
                return;
            }
            // SubItems[0] is the name, so size and date sit at 1 and 2. An item created with only
            // its name first gets two empty subitems.
            while (Item.SubItems.Count < 3)
            {
                Item.SubItems.Add("");
            }
            Item.SubItems[1].Text = SizeLabel;
            // Uses the current culture's default date and time text; with no date, the column is
            // left empty.
            Item.SubItems[2].Text = LastModified.HasValue ? LastModified.Value.ToString() : "";
        }

        /// <summary>
        /// Shades every other row so long lists are easier to follow.
        /// </summary>
        public void Alternate()
        {
            for (int i = 0; i < lvItems.Items.Count; i++)
            {
                // Example: rows 0, 2 and 4 are white and rows 1, 3 and 5 are AliceBlue. The
                // colours are fixed per item, so call this again after items are added or removed.
                lvItems.Items[i].BackColor = (i % 2 == 0) ? Color.White : Color.AliceBlue;
            }
        }

        /// <summary>
        /// The list allows only one selection, so this is either that item or null.
        /// </summary>
        private ListViewItem SelectedItem
        {
            get { return lvItems.SelectedItems.Count > 0 ? lvItems.SelectedItems[0] : null; }
        }

        #endregion

        #region Event handlers

        private void lvItems_ItemActivate(object sender, EventArgs e)
        {
            if (SelectedItem != null && ItemDoubleClick != null) { ItemDoubleClick(this, SelectedItem); }
        }

        private void ctxItem_Opening(object sender, CancelEventArgs e)
        {
            // The menu belongs to an item; on the empty part of the list it stays shut.
            e.Cancel = (SelectedItem == null);
        }

        private void mnuPreview_Click(object sender, EventArgs e)
        {
            if (SelectedItem != null && ItemPreviewClick != null) { ItemPreviewClick(this, SelectedItem); }
        }

        private void mnuRestore_Click(object sender, EventArgs e)
        {
            if (SelectedItem != null && ItemRestoreClick != null) { ItemRestoreClick(this, SelectedItem); }
        }

        /// <summary>
        /// The tool strip buttons only forward the click with its EventArgs; no navigation happens
        /// inside this control.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            if (BackButtonClick != null) { BackButtonClick(this, e); }
        }

        private void btnHome_Click(object sender, EventArgs e)
        {
            if (HomeButtonClick != null) { HomeButtonClick(this, e); }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (RefreshButtonClick != null) { RefreshButtonClick(this, e); }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            if (CloseButtonClick != null) { CloseButtonClick(this, e); }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// components owns the context menu and both image lists, so disposing it frees them with
        /// the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// tsButtons is added last, so it docks first, to the top as a ToolStrip does by default,
        /// and lvItems fills the rest. With MultiSelect off, a right-click or activation always
        /// concerns a single item.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tsButtons = new System.Windows.Forms.ToolStrip();
            this.btnBack = new System.Windows.Forms.ToolStripButton();
            this.btnHome = new System.Windows.Forms.ToolStripButton();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.btnClose = new System.Windows.Forms.ToolStripButton();
            this.lvItems = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colModified = new System.Windows.Forms.ColumnHeader();
            this.ctxItem = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuPreview = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.imlSmall = new System.Windows.Forms.ImageList(this.components);
            this.imlLarge = new System.Windows.Forms.ImageList(this.components);
            this.tsButtons.SuspendLayout();
            this.ctxItem.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsButtons
            // 
            this.tsButtons.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsButtons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.btnBack,
                this.btnHome,
                this.btnRefresh,
                this.btnClose});
            this.tsButtons.Location = new System.Drawing.Point(0, 0);
            this.tsButtons.Name = "tsButtons";
            this.tsButtons.Size = new System.Drawing.Size(194, 25);
            this.tsButtons.TabIndex = 0;
            // 
            // btnBack
            // 
            this.btnBack.Image = global::Fenriro.Interface.Properties.Resources.BackIcon24;
            this.btnBack.Name = "btnBack";
            this.btnBack.Text = "Back";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnHome
            // 
            this.btnHome.Image = global::Fenriro.Interface.Properties.Resources.GoHome24;
            this.btnHome.Name = "btnHome";
            this.btnHome.Text = "Home";
            this.btnHome.Click += new System.EventHandler(this.btnHome_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = global::Fenriro.Interface.Properties.Resources.Reload24;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnClose
            // 
            this.btnClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnClose.Image = global::Fenriro.Interface.Properties.Resources.CloseGray24;
            this.btnClose.Name = "btnClose";
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lvItems
            // 
            this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.colName,
                this.colSize,
                this.colModified});
            this.lvItems.ContextMenuStrip = this.ctxItem;
            this.lvItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvItems.FullRowSelect = true;
            this.lvItems.HideSelection = false;
            this.lvItems.LargeImageList = this.imlLarge;
            this.lvItems.Location = new System.Drawing.Point(0, 25);
            this.lvItems.MultiSelect = false;
            this.lvItems.Name = "lvItems";
            this.lvItems.Size = new System.Drawing.Size(194, 55);
            this.lvItems.SmallImageList = this.imlSmall;
            this.lvItems.TabIndex = 1;
            this.lvItems.UseCompatibleStateImageBehavior = false;
            this.lvItems.ItemActivate += new System.EventHandler(this.lvItems_ItemActivate);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 300;
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.colSize.Width = 90;
            // 
            // colModified
            // 
            this.colModified.Text = "Date Modified";
            this.colModified.Width = 150;
            // 
            // ctxItem
            // 
            this.ctxItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.mnuPreview,
                this.mnuRestore});
            this.ctxItem.Name = "ctxItem";
            this.ctxItem.Opening += new System.ComponentModel.CancelEventHandler(this.ctxItem_Opening);
            // 
            // mnuPreview
            // 
            this.mnuPreview.Image = global::Fenriro.Interface.Properties.Resources.searchSmall16;
            this.mnuPreview.Name = "mnuPreview";
            this.mnuPreview.Text = "Open";
            this.mnuPreview.Click += new System.EventHandler(this.mnuPreview_Click);
            // 
            // mnuRestore
            // 
            this.mnuRestore.Image = global::Fenriro.Interface.Properties.Resources.restoremodule16;
            this.mnuRestore.Name = "mnuRestore";
            this.mnuRestore.Text = "Restore...";
            this.mnuRestore.Click += new System.EventHandler(this.mnuRestore_Click);
            // 
            // imlSmall
            // 
            this.imlSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imlSmall.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // imlLarge
            // 
            // Thumbnails are made 75 x 75 (ThumbnailDownloadManager).
            this.imlLarge.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imlLarge.ImageSize = new System.Drawing.Size(75, 75);
            // 
            // FolderBrowserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lvItems);
            this.Controls.Add(this.tsButtons);
            this.Name = "FolderBrowserControl";
            this.Size = new System.Drawing.Size(194, 80);
            this.tsButtons.ResumeLayout(false);
            this.tsButtons.PerformLayout();
            this.ctxItem.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
