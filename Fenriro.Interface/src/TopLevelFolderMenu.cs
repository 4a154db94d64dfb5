namespace Fenriro.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Fenriro.Common;
    using Fenriro.Interface.Controls;
    using Fenriro.SystemController;
    using Button = Fenriro.Interface.Controls.Button;

    /// <summary>
    /// Top Level Folder menu object.
    /// </summary>
    public class TopLevelFolderMenu
    {
        #region Local Variables and Events

        /// <summary>
        /// Event Handler when last Top Level Folder slide out animation ends.
        /// </summary>
        private EventHandler slideOutCompleteHandler;

        /// <summary>
        /// Event Handler when a Top Level Folder is selected.
        /// </summary>
        private TopLevelFolderSelectedEventHandler topLevelFolderSelectedHandler;

        /// <summary>
        /// Used to indicate error: the backup drive is not connected.
        /// </summary>
        private bool noBackupDevice;

        /// <summary>
        /// Used to indicate error: Something is wrong with TorviNix drive - no top level folders.
        /// </summary>
        private bool noTopLevelFolders;

        /// <summary>
        /// Image buffer for Reflection effect.
        /// </summary>
        private Image image_Reflection;

        /// <summary>
        /// Graphics object buffer for Reflection effect.
        /// </summary>
        private Graphics graphics_Reflection;

        /// <summary>
        /// Flag to indicate that this form requires redrawing.
        /// </summary>
        private bool drawRequired;

        /// <summary>
        /// Show modules excluded from TorviNix.
        /// </summary>
        private bool showExTopLevelFolders = false;

        /// <summary>
        /// Animation timer for sliding in this form.
        /// </summary>
        private Timer tmrSlideIn = new Timer();

        /// <summary>
        /// Animation timer for sliding out this form.
        /// </summary>
        private Timer tmrSlideOut = new Timer();

        /// <summary>
        /// Flag to indicate whether Reflection effect is required.
        /// </summary>
        private bool drawReflection = true;

        /// <summary>
        /// Screen width upper bounds when drawing Reflection Animation.
        /// </summary>
        private int screen_width;

        /// <summary>
        /// Screen height upper bounds when drawing Reflection Animation.
        /// </summary>
        private int screen_height;

        /// <summary>
        /// Width of drawing region.
        /// </summary>
        private int width;

        /// <summary>
        /// Height of drawing region.
        /// </summary>
        private int height;

        /// <summary>
        /// Left of drawing region.
        /// </summary>
        private int left;

        /// <summary>
        /// Top of drawing region.
        /// </summary>
        private int top;

        /// <summary>
        /// Top adjusted for Sliding animation.
        /// </summary>
        private int top_animated;

        /// <summary>
        /// Left position of the first item, adjusted for scrolling or centering.
        /// </summary>
        private int left_viewable = 0;

        /// <summary>
        /// List of Top Level Folders.
        /// </summary>
        private List<TopLevelFolderItem> topLevelFolders = new List<TopLevelFolderItem>();

        /// <summary>
        /// List of Ex Top Level Folders.
        /// </summary>
        private List<TopLevelFolderItem> exTopLevelFolders = new List<TopLevelFolderItem>();

        /// <summary>
        /// Shared horizontal scroll bar for this form.
        /// </summary>
        private HorizontalScrollBar scrollBar = new HorizontalScrollBar();

        /// <summary>
        /// Top level folder item width.
        /// </summary>
        private int item_width = 175;

        /// <summary>
        /// Top leve folder item height.
        /// </summary>
        private int item_height = 175;

        /// <summary>
        /// Contains hint to be displayed if the user is hovering the mouse cursor over something.
        /// </summary>
        private string hint = "";

        /// <summary>
        /// Button shape within which content sits.
        /// </summary>
        private Button btnBorder = null;

        /// <summary>
        /// Button to show folders which are no longer being backed up.
        /// </summary>
        private Button btnShowEx = null;

        /// <summary>
        /// Event Handler when the slide out animation ends.
        /// </summary>
        public event EventHandler SlideOutComplete
        {
            add { slideOutCompleteHandler += value; }
            remove { slideOutCompleteHandler -= value; }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Default constructor for Top Level Folder menu object.
        /// </summary>
        public TopLevelFolderMenu()
        {
            this.topLevelFolders.Clear();

            this.tmrSlideIn.Enabled = false;
            this.tmrSlideIn.Interval = 10;
            this.tmrSlideIn.Tick += new EventHandler(this.tmrSlideIn_Tick);

            this.tmrSlideOut.Enabled = false;
            this.tmrSlideOut.Interval = 10;
            this.tmrSlideOut.Tick += new EventHandler(this.tmrSlideOut_Tick);
        }

        #endregion

        #region Public and Internal Routines

        /// <summary>
        /// Gets area which will need to be drawn after animation is complete.
        /// </summary>
        public Rectangle DrawAreaRequired
        {
            get
            {
                // A band the full width of the screen, starting where the icon row sits at rest.
                // It uses the resting top, not top_animated, so it stays fixed while the menu
                // slides. Draw uses it to decide which items are visible.
                return new Rectangle(0, this.top + this.height / 2 - this.item_height / 2, this.screen_width, this.height);
            }
        }

        /// <summary>
        /// Gets a value whether this control requires more redrawing.
        /// </summary>
        public bool DrawRequired
        {
            get
            {
                if (this.drawRequired)
                {
                    return true;
                }
                foreach (TopLevelFolderItem i in this.topLevelFolders)
                {
                    if (i.DrawRequired)
                    {
                        return true;
                    }
                }
                foreach (TopLevelFolderItem i in this.exTopLevelFolders)
                {
                    if (i.DrawRequired)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets shared horizontal scroll bar.
        /// </summary>
        public HorizontalScrollBar ScrollBar
        {
            get { return this.scrollBar; }
        }

        /// <summary>
        /// Slides Top Level Folder menu into clients' view.
        /// </summary>
        public void SlideIn()
        {
            // Stopping the other timer keeps the two animations from moving top_animated in
            // opposite directions.
            this.tmrSlideOut.Enabled = false;
            this.tmrSlideIn.Enabled = true;
        }

        /// <summary>
        /// Slides Top Level Folder menu out of clients' view and exits the parents' control.
        /// </summary>
        public void SlideOut()
        {
            this.tmrSlideIn.Enabled = false;
            this.tmrSlideOut.Enabled = true;
        }

        /// <summary>
        /// Animation when the folder control slides out of view; when it has ended, fires the SlideOutComplete event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrSlideOut_Tick(object sender, EventArgs e)
        {
            // Slide-out ends 200 pixels past the resting spot that a reset SetPosition gives, so
            // the row is fully off-screen. It moves 75 pixels per 10 ms tick. Example: parent
            // height 750 gives top 150 and height 600; with item_height 175 the target is 750 -
            // 150 + 300 - 87 + 200 = 1013.
            if (this.top_animated < screen_height - top + height / 2 - item_height / 2 + 200)
            {
                this.top_animated += 75;
                // Clamp to the target so the last step lands on it exactly. The else branch can
                // then fire on the next tick.
                if (this.top_animated > screen_height - top + height / 2 - item_height / 2 + 200)
                {
                    this.top_animated = screen_height - top + height / 2 - item_height / 2 + 200;
                }
                this.drawRequired = true;
            }
            else
            {
                // The event fires only once the target is reached, and then the timer stops. A
                // SlideIn call before that stops this timer, so the event never fires for that
                // slide.
                if (slideOutCompleteHandler != null)
                {
                    slideOutCompleteHandler.Invoke(this, new EventArgs());
                }
                this.tmrSlideOut.Enabled = false;
            }
        }

        /// <summary>
        /// Animation when the folder control slides into view, also tidy's up duties.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrSlideIn_Tick(object sender, EventArgs e)
        {
            // Slide-in moves up 75 pixels per tick until top_animated equals the resting top. The
            // clamp below keeps it from overshooting.
            if (this.top_animated > top)
            {
                this.top_animated -= 75;
                if (this.top_animated < top)
                {
                    this.top_animated = top;
                }
                this.drawRequired = true;
            }
            else
            {
                // Nothing is redrawn on the final tick; the timer just stops.
                tmrSlideIn.Enabled = false;
            }
        }

        /// <summary>
        /// Sets width,height and the position of the Top Level Folder menu.
        /// </summary>
        /// <param name="ParentControl"></param>
        /// <param name="ResetAnimation"></param>
        public void SetPosition(Control ParentControl, bool ResetAnimation)
        {
            screen_width = ParentControl.Width;
            screen_height = ParentControl.Height;

            width = ParentControl.Width ;
            height = ParentControl.Height - 150;

            left = 0;
            top = 150;

            if (ResetAnimation)
            {
                // Starts the row just below the parent's bottom edge. Example: height 750 gives
                // 750 - 150 + 300 - 87 = 813, ready for SlideIn. Without a reset the current slide
                // position is kept.
                this.top_animated = ParentControl.Height - top + height / 2 - this.item_height / 2;
            }

            left_viewable = this.left;

            this.scrollBar.MoveScrollbar(new Point((int)this.scrollBar.left, 0));

            this.SetLayout();
        }

        /// <summary>
        /// A spacious place to layout drawing regions, adding buttons etc.
        /// </summary>
        public void SetLayout()
        {
            // The border extends 20 pixels beyond the drawing region on every side.
            this.btnBorder = new Button(this.left - 20, this.top - 20, this.width + 40, this.height + 40, "", 175, 10, Color.Black, Color.DarkGray, Color.LemonChiffon, DrawingCommon.Font_MicrosoftSansSerif_8, TextAlignment.Center);
            this.btnShowEx = new Button(0, 0, 100, 100, "Show folders which are no longer being backed up", 0, 5, Color.Black, Color.DarkGray, Color.LemonChiffon, DrawingCommon.Font_MicrosoftSansSerif_8, TextAlignment.Center);
            this.btnShowEx.Visible = this.showExTopLevelFolders;
            this.btnShowEx.AnimateOnHighlight = false;
            this.btnShowEx.AnimateOnStartup = false;
        }

        /// <summary>
        /// Finds the include of the Top Level Folder matching the given module and folder path.
        /// </summary>
        /// <param name="ModuleName"></param>
        /// <param name="FolderPath"></param>
        /// <param name="FolderNameOut"></param>
        /// <param name="FolderPathOut"></param>
        /// <returns></returns>
        public XMLInclude ToggleModule(string ModuleName, string FolderPath, out string FolderNameOut, out string FolderPathOut)
        {
            // Outputs are empty and null is returned when nothing matches. Only backed-up folders
            // are searched, and the first match wins.
            FolderNameOut = "";
            FolderPathOut = "";
            foreach (TopLevelFolderItem topLevelFolderItem in topLevelFolders)
            {
                if (topLevelFolderItem.ModuleName == ModuleName && topLevelFolderItem.FolderPath == FolderPath)
                {
                    FolderNameOut = topLevelFolderItem.FolderName;
                    FolderPathOut = topLevelFolderItem.FolderPath;
                    return topLevelFolderItem.Include;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the Module list from TorviNix and initialises Top Level Folders.
        /// </summary>
        public void LoadModules()
        {
            topLevelFolders.Clear();
            exTopLevelFolders.Clear();
           
            noTopLevelFolders = false;
            noBackupDevice = false;

            // Cleared so a reload with fewer folders does not keep the old scroll width until the
            // next Draw.
            scrollBar.width_actual = 0;

            MessageEventArgs messageEventArgs = null;
            if (Fenriro.SystemController.SystemController.Instance.IsChosenDriveConnected(out messageEventArgs))
            {
                noBackupDevice = false;

                foreach (XMLModule module in Fenriro.SystemController.SystemController.Instance.GetModuleList())
                {
                    // Built per module from the include paths. Later, excluded entries whose path
                    // is still included in this module are not shown as ex folders. Only the first
                    // include with a given path is stored.
                    Dictionary<string, XMLInclude> dicLastPaths = new Dictionary<string, XMLInclude>();

                    foreach (XMLInclude include in module.IncludeList)
                    {
                        if (!dicLastPaths.ContainsKey(include.Path))
                        {
                            dicLastPaths.Add(include.Path, include);
                        }

                        TopLevelFolderItem item = new TopLevelFolderItem(module, include);
                        item.BackupPath = include.LatestDestPath;
                        item.ItemSelectedEvent += new EventHandler(this.itemCtrl_ItemSelectedEvent);

                        item.Width = this.item_width;
                        item.Height = this.item_height;

                        // Every module other than "Main Module" is flagged as a special folder.
                        if (module.ModuleName == "Main Module")
                        {
                            item.SpecialFolder = false;
                        }
                        else
                        {
                            item.SpecialFolder = true;
                        }

                        // The include's own item is added before the profile scan. Any failure in
                        // the scan leaves that item in place and only drops the subfolders.
                        topLevelFolders.Add(item);

                        try
                        {
                            // When an include is the user profile folder itself, each of its
                            // subfolders also gets its own item. Subfolders are skipped if they
                            // fall under an exclude that has no file filter.
                            DirectoryInfo directoryInfo = new DirectoryInfo(include.Path);
                            if (WhCopyUtilities.RemoveFinalSlashFromPath(directoryInfo.FullName) == new DirectoryInfo(
                            Environment.GetEnvironmentVariable("USERPROFILE")).FullName)
                            {
                                foreach (DirectoryInfo subfolderinfo in directoryInfo.GetDirectories())
                                {
                                    if ((((subfolderinfo.Attributes & FileAttributes.ReparsePoint) == 0) ||
                                    ((subfolderinfo.Attributes & FileAttributes.Hidden) == 0)) ||
                                    ((subfolderinfo.Attributes & FileAttributes.System) == 0))
                                    {
                                        bool excluded = false;

                                        foreach (XMLExclude e in module.ExcludeList)
                                        {
                                            if (e.FileFilter == "")
                                            {
                                                // Adding the final slash gives a folder-boundary
                                                // comparison against the exclude path. The match is
                                                // a plain prefix test, so it is case-sensitive.
                                                if (WhCopyUtilities.AddFinalSlashToPath(subfolderinfo.FullName).StartsWith(e.Path))
                                                {
                                                    excluded = true;
                                                    break;
                                                }
                                            }
                                        }

                                        if (!excluded)
                                        {
                                            // The sub-item gets a new include holding only the
                                            // path. Its backup path is the live folder path, not a
                                            // destination path.
                                            XMLInclude subInclude = new XMLInclude();
                                            subInclude.Path = subfolderinfo.FullName;

                                            TopLevelFolderItem subItem = new TopLevelFolderItem(module, subInclude);
                                            subItem.BackupPath = subfolderinfo.FullName;
                                            subItem.ItemSelectedEvent += new EventHandler(this.itemCtrl_ItemSelectedEvent);

                                            subItem.Width = this.item_width;
                                            subItem.Height = this.item_height;

                                            topLevelFolders.Add(subItem);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //avoid problems with UnauthorizedAccess, and not installed Documents & Settings folder.
                        }
                    }

                    // Add Exluded Folders as Greyed Folder icons.
                    XMLIncludeExcludeCollection xie = new XMLIncludeExcludeCollection();
                    if (XMLIncludeExcludeFile.GetDocument(out xie, module.ModuleName) == Definitions.ReturnResult.Succeed)
                    {
                        foreach (XMLIncludeExcludeWithAction item in xie.XIncExcList)
                        {
                            // Only entries moved from include to exclude, with an include
                            // attached, become ex folders. Paths still included in this module are
                            // left out.
                            if ((item.Action == Definitions.TreeViewChanges.Include_To_Exclude) &&
                                item.Include != null && !dicLastPaths.ContainsKey(item.Include.Path))
                            {
                                // Entries whose latest destination is marked "PURGED" have nothing
                                // left to browse, so they get no icon.
                                if (item.Include.LatestDestPath == "PURGED")
                                {
                                    continue;
                                }

                                TopLevelFolderItem tlItem = new TopLevelFolderItem(module, item.Include);
                                tlItem.BackupPath = item.Include.LatestDestPath;
                                tlItem.ItemSelectedEvent += new EventHandler(this.itemCtrl_ItemSelectedEvent);

                                tlItem.Width = this.item_width;
                                tlItem.Height = this.item_height;

                                // The snapshot time of the exclude change is recorded as the end
                                // time of this folder's backups.
                                tlItem.EndTimeStamp = item.SnapshotTime;

                                if (module.ModuleName == "Main Module")
                                {
                                    tlItem.SpecialFolder = false;
                                }
                                else
                                {
                                    tlItem.SpecialFolder = true;
                                }

                                // The same path excluded more than once, or in more than one
                                // module, appears only once. The first entry found wins.
                                bool alreadyThere = false;
                                foreach (TopLevelFolderItem i in exTopLevelFolders)
                                {
                                    if (i.Include.Path == tlItem.Include.Path)
                                    {
                                        alreadyThere = true;
                                        break;
                                    }
                                }
                                if (!alreadyThere)
                                {
                                    exTopLevelFolders.Add(tlItem);
                                }
                            }
                        }
                    }
                }
                // This can only be set while a drive is connected. With no drive, only the
                // no-device message shows.
                if (topLevelFolders.Count == 0)
                {
                    noTopLevelFolders = true;
                }
                // Both lists are sorted with the items' own comparison, so display order does not
                // follow the module order.
                topLevelFolders.Sort();
                exTopLevelFolders.Sort();
            }
            else
            {
                noBackupDevice = true;
                noTopLevelFolders = false;
            }

            // Rebuilds the buttons so btnShowEx takes the current showExTopLevelFolders state.
            this.SetLayout();
        }

        /// <summary>
        /// Draws the Top Level Folder menu.
        /// </summary>
        /// <param name="Graphics"></param>
        public void Draw(Graphics Graphics)
        {
            // Cleared first; the slide timers and items set their own flags again when another
            // frame is needed.
            this.drawRequired = false;

            // Scroll content width is one item width per folder. Example: 8 folders × 175 = 1400.
            // Ex folders count only while they are shown.
            this.scrollBar.width_actual = this.item_width * this.topLevelFolders.Count;
            if (showExTopLevelFolders)
            {
                this.scrollBar.width_actual += (this.item_width * this.exTopLevelFolders.Count);
            }

            if (drawReflection)
            {
                // A Bitmap cannot have zero width. Before SetPosition has run, screen_width is 0,
                // so 1 is used instead. The bitmap is only item_height tall, enough for one row of
                // icons.
                image_Reflection = new Bitmap(screen_width == 0 ? 1 : screen_width, this.item_height);
            }

            if (drawReflection)
            {
                graphics_Reflection = Graphics.FromImage(image_Reflection);
            }

            if (noBackupDevice)
            {
                // The 600×150 message is centred horizontally, with its bottom level with the
                // bottom of the icon row.
                Graphics.DrawImage(Properties.Resources.NoBackupDevice, left + width / 2 - 300, top_animated + height / 2 - this.item_height / 2 + item_height - 150, 600, 150);
            }

            if (noTopLevelFolders)
            {
                Graphics.DrawImage(Properties.Resources.NoModules, left + width / 2 - 300, top_animated + height / 2 - this.item_height / 2 + this.item_height - 150, 600, 150);
            }

            this.scrollBar.width_viewable = this.width;
            // When the row is wider than the view it follows the scroll bar. Otherwise it is
            // centred. Example: 4 folders = 700 on a 1000 wide screen gives -(350 - 500) = 150.
            if (this.scrollBar.width_actual > this.scrollBar.width_viewable)
            {
                this.left_viewable = (int)(this.left - this.scrollBar.Left_Offset);
            }
            else if (this.showExTopLevelFolders)
            {
                this.left_viewable = -(this.item_width * (this.topLevelFolders.Count + this.exTopLevelFolders.Count) / 2 - this.screen_width / 2);
            }
            else
            {
                this.left_viewable = -(this.item_width * this.topLevelFolders.Count / 2 - this.screen_width / 2);
            }

            // This local shadows the top field and counts items, not pixels. It carries over into
            // the ex list, so ex folders are laid out after the last backed-up folder.
            int top = 0;
            foreach (TopLevelFolderItem item in topLevelFolders)
            {
                item.Top = this.top_animated + this.height / 2 - this.item_height / 2;
                // Example: index 3 with width 175 and left_viewable 150 gives Left = 675.
                item.Left = top * item.Width + left_viewable;

                // A 10 pixel strip at the item's horizontal centre. An item is drawn if this strip
                // touches the band, or if the whole item lies inside it. Items scrolled mostly
                // off-screen are skipped.
                Rectangle Transparant_Region_Start = item.DrawAreaRequired;
                Transparant_Region_Start.X += Transparant_Region_Start.Width / 2 - 5;
                Transparant_Region_Start.Width = 10;

                if (!DrawAreaRequired.IntersectsWith(Transparant_Region_Start))
                {
                    if (!DrawAreaRequired.Contains(item.DrawAreaRequired))
                    {
                        // Backed-up folders are always drawn opaque. Only the ex list below sets
                        // Transparant to true.
                        item.Transparant = false;
                        item.Visible = false;
                    }
                    else
                    {
                        item.Transparant = false;
                        item.Visible = true;
                    }
                }
                else
                {
                    item.Transparant = false;
                    item.Visible = true;
                }

                if (item.Visible)
                {
                    item.Draw(Graphics);
                    if (this.drawReflection)
                    {
                        // Temporarily change the co-ordinates of the control so that we can
                        // draw it for Reflection effect.
                        int top_old = item.Top;
                        // The reflection bitmap holds a single row, so the item is drawn at Top 0
                        // there. Its real Top is restored afterwards so hit testing still uses the
                        // on-screen position.
                        item.Top = 0;
                        item.Draw(graphics_Reflection);
                        item.Top = top_old;
                    }
                }
                top++;
            }

            if (showExTopLevelFolders)
            {
                foreach (TopLevelFolderItem item in exTopLevelFolders)
                {
                    item.Top = this.top_animated + this.height / 2 - this.item_height / 2;
                    item.Left = top * item.Width + left_viewable;

                    Rectangle Transparant_Region_Start = item.DrawAreaRequired;
                    Transparant_Region_Start.X += Transparant_Region_Start.Width / 2 - 5;
                    Transparant_Region_Start.Width = 10;
                    
                    if (!DrawAreaRequired.IntersectsWith(Transparant_Region_Start))
                    {
                        if (!DrawAreaRequired.Contains(item.DrawAreaRequired))
                        {
                            // Ex folders are always drawn transparent, which greys them out next
                            // to folders still backed up.
                            item.Transparant = true;
                            item.Visible = false;
                        }
                        else
                        {
                            item.Transparant = true;
                            item.Visible = true;
                        }
                    }
                    else
                    {
                        item.Transparant = true;
                        item.Visible = true;
                    }

                    if (item.Visible)
                    {
                        item.Draw(Graphics);
                        if (this.drawReflection)
                        {
                            // Temporarily change the co-ordinates of the control so that we can
                            // draw it for Reflection effect.
                            int top_old = item.Top;
                            item.Top = 0;
                            item.Draw(graphics_Reflection);
                            item.Top = top_old;
                        }
                    }
                    top++;
                }
            }

            if (drawReflection)
            {
                if (noBackupDevice)
                {
                    // Messages go into the reflection buffer with their bottom aligned to the
                    // buffer's bottom, matching their on-screen placement.
                    graphics_Reflection.DrawImage(Properties.Resources.NoBackupDevice, left + width / 2 - 300, 0 + item_height - 150, 600, 150);
                }

                if (noTopLevelFolders)
                {
                    graphics_Reflection.DrawImage(Properties.Resources.NoModules, left + width / 2 - 300, 0 + item_height - 150, 600, 150);
                }

                // The reflection is drawn starting at the bottom edge of the icon row.
                DrawingCommon.DrawReflection(Graphics,
                    image_Reflection,
                    DrawingCommon.LannotoBlue,
                    125, 0, top_animated + height / 2 - this.item_height / 2 + item_height);

                //Blot out the existing menu.
                Graphics.FillRectangle(Brushes.Black,
                    new Rectangle(
                        0,
                        this.top_animated + height / 2 - this.item_height / 2 + (this.item_height + DrawingCommon.GetReflectionHeight(this.item_height, 125)),
                        this.screen_width,
                        this.screen_height - (this.top_animated + height / 2 - this.item_height / 2 + (this.item_height))
                        )
                    );
            }

            scrollBar.height = 8;
            scrollBar.width = this.width - 400;
            scrollBar.left = left + width / 2 - scrollBar.width / 2;
            // The scroll bar sits 50 pixels above the bottom of the region and the button 35 above
            // it, so the two do not overlap.
            scrollBar.top = top_animated + height - 50;
            scrollBar.Draw(Graphics);

            // The button shows only while there are ex folders and they are still hidden. Its
            // label counts them, using the singular for exactly one.
            if (exTopLevelFolders.Count > 0 && !showExTopLevelFolders)
            {
                btnShowEx.Visible = true;
                btnShowEx.Label = string.Format("Also show {0} previously backed up {1}...", exTopLevelFolders.Count,
                    exTopLevelFolders.Count == 1 ? "folder" : "folders");
                // Sized to the measured label plus 10 pixels wide and 4 pixels tall of padding,
                // then centred.
                btnShowEx.SetWidth((int)Graphics.MeasureString(btnShowEx.Label, btnShowEx.Font).Width + 10);
                btnShowEx.SetHeight((int)Graphics.MeasureString(btnShowEx.Label, btnShowEx.Font).Height + 4);
                btnShowEx.SetLeft(left + (width/2 - btnShowEx.Width/2));
                btnShowEx.SetTop(top_animated + height - 35);
                btnShowEx.Draw(Graphics);
            }
            else
            {
                btnShowEx.Visible = false;
            }

            //Draw hint if we have one.
            if (this.hint != "")
            {
                int hint_width = (int)Graphics.MeasureString(hint, DrawingCommon.Font_MicrosoftSansSerif_9_Bold).Width;
                int hint_left = left + width / 2 - hint_width / 2;
                Graphics.DrawString(
                    hint,
                    DrawingCommon.Font_MicrosoftSansSerif_9_Bold,
                    Brushes.WhiteSmoke,
                    hint_left,
                    top_animated + height / 2 - this.item_height / 2 + item_height + 15);
            }

            // A new reflection bitmap and Graphics are made every frame and released here, so
            // neither outlives a Draw call.
            if (image_Reflection != null)
            {
                image_Reflection.Dispose();
                image_Reflection = null;
            }
            if (graphics_Reflection != null)
            {
                graphics_Reflection.Dispose();
                graphics_Reflection = null;
            }

            GC.Collect();
        }

        /// <summary>
        /// When user selects a folder, a TopLevelFolderSelected event is fired.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void itemCtrl_ItemSelectedEvent(object sender, System.EventArgs e)
        {
            // Only TopLevelFolderItem instances subscribe this handler, which the cast relies on.
            TopLevelFolderItem item = (TopLevelFolderItem)sender;

            if (this.topLevelFolderSelectedHandler != null)
            {
                // The event arguments carry the item's module and include as they are, so the host
                // sees the same objects the menu holds.
                topLevelFolderSelectedHandler(this, new TopLevelFolderSelectedEventArgs(item.FolderName, item.FolderPath, item.Module, item.Include));
            }
        }

        /// <summary>
        /// Cursor is not over any TopLevelFolderItems, so unhighlight all items.
        /// </summary>
        public void UnhighlightAll()
        {
            foreach (TopLevelFolderItem topLevelFolderItem in topLevelFolders)
            {
                topLevelFolderItem.Highlight = false;
            }
            foreach (TopLevelFolderItem topLevelFolderItem in exTopLevelFolders)
            {
                topLevelFolderItem.Highlight = false;
            }
        }

        /// <summary>
        /// Hit test to see if we are hitting any Top Level Folder icons.
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Item"></param>
        /// <param name="Click"></param>
        /// <returns></returns>
        public bool HitTest(Point P, out TopLevelFolderItem Item, bool Click)
        {
            Item = null;
            // The hint is cleared on every test and set only when the cursor is over a folder,
            // where it shows that folder's path.
            this.hint = "";

            // The button is tested before any folder, so it takes the click even if it overlaps an
            // icon. Nothing in this class clears showExTopLevelFolders once a click sets it.
            if (btnShowEx.HitTest(P))
            {
                if (Click)
                {
                    showExTopLevelFolders = true;
                    drawRequired = true;
                }
                return true;
            }

            foreach (TopLevelFolderItem item in topLevelFolders)
            {
                if (item.HitTest(P))
                {
                    Item = item;
                    hint = Item.FolderPath;
                    return true;
                }
            }
            foreach (TopLevelFolderItem item in exTopLevelFolders)
            {
                if (item.HitTest(P))
                {
                    Item = item;
                    hint = Item.FolderPath;
                    return true;
                }
            }
            return false;
        }

        public event TopLevelFolderSelectedEventHandler TopLevelFolderSelected
        { 
            add { topLevelFolderSelectedHandler += value; }
            remove { topLevelFolderSelectedHandler -= value; }
        }

        public void Dispose()
        {
            if (btnBorder != null)
            {
                btnBorder.Dispose();
                btnBorder = null;
            }

            if (graphics_Reflection != null)
            {
                graphics_Reflection.Dispose();
                graphics_Reflection = null;
            }
            if (image_Reflection != null)
            {
                image_Reflection.Dispose();
                image_Reflection = null;
            }

            if (scrollBar != null)
            {
                scrollBar.Dispose();
                scrollBar = null;
            }

            if (tmrSlideIn != null)
            {
                tmrSlideIn.Dispose();
                tmrSlideIn = null;
            }

            if (tmrSlideOut != null)
            {
                tmrSlideOut.Dispose();
                tmrSlideOut = null;
            }

            foreach (TopLevelFolderItem i in topLevelFolders)
            {
                if (i != null)
                {
                    i.Dispose();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Event arguments for a TopLevelFolderSelected event.
    /// </summary>
    public class TopLevelFolderSelectedEventArgs
    {
        /// <summary>
        /// Gets or sets the XMLModule object for this instance.
        /// </summary>
        public XMLModule XMLModule
        {
            get { return this.xmlModule; }
            set { this.xmlModule = value; }
        }

        /// <summary>
        /// Gets or sets the XMLInclude object for this instance.
        /// </summary>
        public XMLInclude XMLInclude
        {
            get { return this.xmlInclude; }
            set { this.xmlInclude = value; }
        }
        private XMLModule xmlModule;

        private XMLInclude xmlInclude;



        /// <summary>
        /// Gets or sets the folder name for this instance.
        /// </summary>
        public string FolderName
        {
            get { return this.folderName; }
            set { this.folderName = value; }
        }

        /// <summary>
        /// Gets or sets the folder path for this instance.
        /// </summary>
        public string FolderPath
        {
            get { return this.folderPath; }
            set { this.folderPath = value; }
        }

        private string folderName = "";
        private string folderPath = "";
        public TopLevelFolderSelectedEventArgs(string FolderName, string FolderPath, XMLModule XMLModule, XMLInclude XMLInclude)
        {
            this.folderPath = FolderPath;
            this.folderName = FolderName;
            this.xmlModule = XMLModule;
            this.xmlInclude = XMLInclude;
        }
    }
}
