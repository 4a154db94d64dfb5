/*
 * Keeps a vertical strip of snapshot items docked to the right edge of a parent control, and
 * paints, pages and hit-tests that strip. AddSnapshot collects stubs in sliderItems.
 * ResetSnapshotsFolder, or ResetSnapshotsFile followed by the download manager's
 * SnapshotsWithChangesObtained callback, filters those stubs into the grouped timeline. Draw then
 * paints from startItemIndex until the strip height runs out. SetPosition must run before Draw and
 * the Navigate methods, because it creates the paging and trash buttons they use. Changes set
 * drawRequired, which is read back through DrawRequired and DrawAreaRequired, while points come in
 * through HitTest and the highlight methods.
 */
namespace Fenriro.Interface
{
    using Fenriro.Common;
    using Fenriro.Common.Properties;
    using Fenriro.Interface.Controls;
    using Fenriro.Interface.GroupedTimeline;
    using Fenriro.Interface.Properties;
    using Fenriro.SystemController;
    using Fenriro.UICommon;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The class has no base type: it paints onto the Graphics passed to Draw and answers the
    /// points passed to HitTest.
    /// </summary>
    public class SliderControl
    {
        /// <summary>
        /// Holds the filtered items that can be shown. Draw, HitTest and paging all index into its
        /// ValidSliderItems, and each reset path and the change handler clear it and refill it from
        /// sliderItems.
        /// </summary>
        private Fenriro.Interface.GroupedTimeline.GroupedTimeline timeline = new Fenriro.Interface.GroupedTimeline.GroupedTimeline();
        private List<XMLResults> snapshots = new List<XMLResults>();
        /// <summary>
        /// Every stub added, in insertion order. The timeline is rebuilt from this list, and when a
        /// Current item exists Draw pins the first stub's item above the timeline.
        /// </summary>
        private List<SliderItemStub> sliderItems = new List<SliderItemStub>();

        /// <summary>
        /// Item of the most recent stub added with Mode Current. HitTest and the highlight methods
        /// handle it separately from the timeline items.
        /// </summary>
        private SliderItem currentSliderItem;

        /// <summary>
        /// Item of the most recent stub added with Mode Latest. ResetSnapshotsFile sends its
        /// snapshot time as the baseline.
        /// </summary>
        private SliderItem latestSliderItem;

        private Control parentControl;

        /// <summary>
        /// Strip geometry in parent pixels, recomputed by SetPosition from the parent's size.
        /// </summary>
        private int left;

        private int top;

        private int height;

        private int width;

        /// <summary>
        /// Number of timeline items Draw laid out before the strip filled up. NavigateNewer and
        /// NavigateOlder page by this many.
        /// </summary>
        private int sliderCount;

        /// <summary>
        /// Index in timeline.ValidSliderItems of the first item drawn. It is also the N shown in
        /// the "+ N newer..." label.
        /// </summary>
        private int startItemIndex;

        /// <summary>
        /// Index just after the item that filled the strip in the last Draw, or 0 when everything
        /// from startItemIndex fit.
        /// </summary>
        private int nextItemIndex;

        private SnapshotSelectedEventHandler snapshotSelected;

        private SnapshotSelectedEventHandler snapshotHighlighted;
        private ImageButton btnNewest;
        private ImageButton btnNewer;
        private ImageButton btnOlder;
        private ImageButton btnOldest;
        private Fenriro.Interface.Controls.Button btnTrash;
        /// <summary>
        /// Set by any change to the strip's own content or paging, and cleared only at the start of
        /// Draw.
        /// </summary>
        private bool drawRequired;

        public List<SliderItemStub> SliderItems
        {
            get
            {
                return this.sliderItems;
            }
            set
            {
                this.sliderItems = value;
            }
        }

        public event SnapshotSelectedEventHandler SnapshotSelected
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.snapshotSelected += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.snapshotSelected -= value;
            }
        }

        public event SnapshotSelectedEventHandler SnapshotHighlighted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.snapshotHighlighted += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.snapshotHighlighted -= value;
            }
        }

        /// <summary>
        /// True when the strip itself changed or when any visible timeline item asks for a redraw.
        /// Items hidden by paging are ignored here.
        /// </summary>
        public bool DrawRequired
        {
            get
            {
                if (this.drawRequired)
                {
                    return true;
                }
                foreach (SliderItem item in this.timeline.ValidSliderItems)
                {
                    if (item.DrawRequired && item.Visible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Union of all areas that need repainting. A zero rectangle stands for nothing gathered
        /// yet, so the first contributor replaces it and later ones are merged with
        /// ConcatRectangles. The strip's own area is taken 500 pixels taller than its height, which
        /// reaches past the buttons and labels drawn at top + height. Unlike DrawRequired, dirty
        /// items count here even when they are not visible.
        /// </summary>
        public Rectangle DrawAreaRequired
        {
            get
            {
                Rectangle rectangle = new Rectangle(0, 0, 0, 0);
                if (this.drawRequired)
                {
                    if ((((rectangle.Left == 0) && (rectangle.Right == 0)) && (rectangle.Top == 0)) && (rectangle.Bottom == 0))
                    {
                        rectangle = new Rectangle(this.left, this.top, this.width, this.height + 500);
                    }
                    else
                    {
                        DrawingCommon.ConcatRectangles(rectangle, new Rectangle(this.left, this.top, this.width, this.height + 500));
                    }
                }
                foreach (SliderItem item in this.timeline.ValidSliderItems)
                {
                    if (!item.DrawRequired)
                    {
                        continue;
                    }
                    if ((((rectangle.Left == 0) && (rectangle.Right == 0)) && (rectangle.Top == 0)) && (rectangle.Bottom == 0))
                    {
                        rectangle = item.DrawAreaRequired;
                    }
                    else
                    {
                        rectangle = DrawingCommon.ConcatRectangles(rectangle, item.DrawAreaRequired);
                    }
                }
                return rectangle;
            }
        }

        /// <summary>
        /// The strip area plus 100 pixels below it, which holds the older arrows at top + height
        /// and the trash button placed 0x16 lower with height 0x16.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                return new Rectangle(this.left, this.top, this.width, this.height + 100);
            }
        }

        /// <summary>
        /// Subscribes to the static download-manager event, so the results of every file change
        /// query arrive in the handler below and replace the timeline.
        /// </summary>
        public SliderControl(Control ParentControl)
        {
            this.parentControl = ParentControl;
            ActiveSnapshotsDownloadManager.SnapshotsWithChangesObtained += new OnActiveSnapshotsDownloadManagerFinished(this.ActiveSnapshotsDownloadManager_SnapshotsWithChangesObtained);
        }
        
        /// <summary>
        /// Returns paging to the newest end. This takes effect on the next Draw.
        /// </summary>
        public void Reset()
        {
            this.startItemIndex = 0;
            this.nextItemIndex = 0;
        }

        /// <summary>
        /// Example: an 800 by 600 parent gives width 175, height 350, left 625 and top 300 - 175 -
        /// 25 = 100. ResetAnimation restarts the animation of every stub that already has an
        /// instantiated item. The buttons are recreated on each call so that they follow the new
        /// geometry.
        /// </summary>
        public void SetPosition(bool ResetAnimation)
        {
            this.width = 175;
            this.height = this.parentControl.Height - 250;
            this.left = this.parentControl.Width - this.width;
            this.top = (this.parentControl.Height / 2) - (this.height / 2) - 25;
            if (ResetAnimation)
            {
                foreach (SliderItemStub item in this.sliderItems)
                {
                    if (item.Instantiated)
                    {
                        item.InstantiatedSliderItem.ResetAnimation(true);
                    }
                }
            }
            this.SetLayout();
        }

        /// <summary>
        /// The newer and newest arrows sit just below the top and the older and oldest arrows at
        /// top + height, each measured from the parent's right edge. The trash button sits below
        /// those and is right-anchored.
        /// </summary>
        private void SetLayout()
        {
            this.btnNewest = new ImageButton( Resources._2uparrow , Resources._2uparrow , Resources._2uparrow , "" , this.parentControl.Right - 20, this.top + 0x16 + 6, 16, 0x10);
            this.btnNewer = new ImageButton( Resources._1uparrow , Resources._1uparrow , Resources._1uparrow , "" , this.parentControl.Right - 40 , this.top + 0x16 + 6, 16, 0x10);
            this.btnOlder = new ImageButton(Resources._1downarrow, Resources._1downarrow, Resources._1downarrow, "", this.parentControl.Right - 40, this.top + this.height, 16, 16);
            this.btnOldest = new ImageButton(Resources._2downarrow, Resources._2downarrow, Resources._2downarrow, "", this.parentControl.Right - 20 , this.top + this.height  , 16, 16);
            this.btnTrash = new Fenriro.Interface.Controls.Button(this.parentControl.Right - 75, this.top + this.height + 0x16, 0x4b, 0x16, "Trash", 150, 8, Color.Red, Color.Black, Color.AliceBlue, DrawingCommon.Font_MicrosoftSansSerif_8, TextAlignment.Right, Resources.trashSmall16, 0x10, 0x10);
            this.btnTrash.RightAnchor = true;
        }

        /// <summary>
        /// Lays items out top-down, advancing a running top. Draw clears the dirty flag and then
        /// places, in order: the pinned first stub; the newer arrows and label when paging is past
        /// the start; the timeline items from startItemIndex on; the trash button in folder-browser
        /// mode; and finally the older arrows with the count of items left.
        /// </summary>
        public void Draw(Graphics Graphics)
        {
            this.drawRequired = false;
            int top = this.top;
            this.nextItemIndex = 0;
            // The pinned item is drawn only when a Current item was added; otherwise a fixed 0x16
            // gap is reserved.
            if ((this.sliderItems.Count > 0) && (this.currentSliderItem != null))
            {
                SliderItem instantiatedSliderItem = this.sliderItems[0].InstantiatedSliderItem;
                // On the first layout Top and Left are still 0, so they go through SetTop and
                // SetLeft; later passes assign the properties directly. Left_to is then set 25
                // pixels left of the right-aligned position.
                if (instantiatedSliderItem.Top == 0)
                {
                    instantiatedSliderItem.SetTop(top);
                }
                else
                {
                    instantiatedSliderItem.Top = top;
                }
                if (instantiatedSliderItem.Left ==0)
                {
                    instantiatedSliderItem.SetLeft(this.parentControl.Right - instantiatedSliderItem.Width);
                }
                else
                {
                    instantiatedSliderItem.Left = this.parentControl.Right - instantiatedSliderItem.Width;
                }
                instantiatedSliderItem.Left_to = instantiatedSliderItem.Left - 25;
                instantiatedSliderItem.Draw(Graphics);
                top += instantiatedSliderItem.Height;
                instantiatedSliderItem.Visible = true;
            }
            else
            {
                top += 0x16;
            }

            // A positive startItemIndex means items are scrolled out above, so the newer arrows
            // and a "+ N newer..." label are shown, with N equal to startItemIndex.
            if (this.startItemIndex > 0)
            {
                this.btnNewest.Draw(Graphics);
                this.btnNewer.Draw(Graphics);
                this.btnNewer.Visible = true;
                this.btnNewest.Visible = true;
                Graphics.DrawString(String.Format("+ {0} newer...", this.startItemIndex), DrawingCommon.Font_MicrosoftSansSerif_8, Brushes.AliceBlue, this.parentControl.Right - 140, this.top + 0x16 + 7);
                top += 0x1c;
            }
            else
            {
                this.btnNewer.Visible = false;
                this.btnNewest.Visible = false;
            }

            // Every timeline item is hidden and marked clean first, so only the items placed by
            // the loop below end up visible and hit-testable.
            foreach (SliderItem item2 in this.timeline.ValidSliderItems)
            {
                item2.Visible = false;
                item2.DrawRequired = false;
            }
            this.sliderCount = 0;
            // NavigateNewer can push the index below zero, and it is clamped here. The newer
            // arrows above have already been hidden for such a value.
            if (this.startItemIndex < 0)
            {
                this.startItemIndex = 0;
            }

            for (int i = this.startItemIndex; i < this.timeline.ValidSliderItems.Count; i++)
            {
                SliderItem item3 = this.timeline.ValidSliderItems[i];
                item3.Visible = true;
                // An item is marked Active when its snapshot time exactly equals the time of the
                // globally active snapshot.
                if ((UISystemController.ActiveSnapshot != null) && (item3.Snapshot != null) && (item3.Snapshot.SnapshotTime == UISystemController.ActiveSnapshot.SnapshotTime))
                {
                    item3.Active = true;
                }
                else
                {
                    item3.Active = false;
                }

                item3.SetTop(top);
                
                item3.SetLeft(this.parentControl.Right - item3.Width);
                item3.Draw(Graphics);
                top += item3.Height;
                // Stops once the running top reaches this.top + this.height + the item's height -
                // 53. Example: with top 100, height 350 and 40-pixel items, the limit is 437. The
                // item that crosses it is drawn but not counted in sliderCount, and nextItemIndex
                // points past it.
                if (top >= (((this.top + this.height) + item3.Height) - 25) - 28)
                {
                    this.nextItemIndex = i + 1;
                    break;
                }
                this.sliderCount++;
            }

            if (UISystemController.ActiveUIMode == Mode.FolderBrowser)
            {
                this.btnTrash.Visible = true;
                this.btnTrash.Draw(Graphics);
            }
            else
            {
                this.btnTrash.Visible = false;
            }

            // The older arrows appear only when the loop broke early with items left. Example: 20
            // items, startItemIndex 0 and sliderCount 5 give "+ 15 older...".
            if ((this.nextItemIndex > 0) && (this.nextItemIndex < this.timeline.ValidSliderItems.Count))
            {
                this.btnOldest.Draw(Graphics);
                this.btnOlder.Draw(Graphics);
                this.btnOldest.Visible = true;
                this.btnOlder.Visible = true;
                Graphics.DrawString(string.Format("+ {0} older...", this.timeline.ValidSliderItems.Count - (this.startItemIndex + this.sliderCount)), DrawingCommon.Font_MicrosoftSansSerif_8, Brushes.AliceBlue, this.parentControl.Right - 140, this.top + this.height);
            }
            else
            {
                this.btnOldest.Visible = false;
                this.btnOlder.Visible = false;
            }
        }

        /// <summary>
        /// Empties the timeline and both lists, disposes the stubs and forgets the Current and
        /// Latest items. The paging indexes are left as they were.
        /// </summary>
        public void ClearSnapshots()
        {
            this.timeline.Clear();
            this.currentSliderItem = null;
            this.latestSliderItem = null;
            foreach (SliderItemStub stub in this.sliderItems)
            {
                if (stub != null)
                {
                    stub.Dispose();
                }
            }
            this.sliderItems.Clear();
            this.snapshots.Clear();
            this.drawRequired = true;
        }

        /// <summary>
        /// Rebuilds the timeline for a folder. The history mirror path is the destination root,
        /// module name, HISTORY_DIR and Path with colons removed. For example, C:\Data\Docs maps to
        /// ...\HISTORY_DIR\C\Data\Docs, so FileName is Docs and altdata.dat is looked for in
        /// ...\C\Data. When that metadata loads, only snapshots at which FolderBackupAt reports the
        /// folder are kept; otherwise all are kept. Stubs in Current mode are never added, and
        /// every heat value is reset to 0.
        /// </summary>
        public void ResetSnapshotsFolder(bool Disable, string Path)
        {
            

            XMLMetaData _xMetaData = null;
            string FileName = "";
            // Any failure while locating or reading the metadata is logged and leaves _xMetaData
            // null, which means no filtering below.
            try
            {
                string HistoryPath = SystemController.Instance.GetGlobalDestinationPath(SystemController.Instance.GetUNCPath(), SystemController.Instance.GetProcessID(), SystemController.Instance.GetProcessName(), SystemController.Instance.GetDestinationFolder());
                HistoryPath = HistoryPath + "\\" + UISystemController.ActiveModule.ModuleName + "\\" + FileNames.Default.HISTORY_DIR;
                string HistoryFile = HistoryPath + "\\" + Path.Replace(@":", "");

                FileName = WhCopyUtilities.PathGetFileName(
                            WhCopyUtilities.RemoveFinalSlashFromPath(HistoryFile));

                string PathInHistory = WhCopyUtilities.PathGetDirectoryName(
                                        WhCopyUtilities.RemoveFinalSlashFromPath(HistoryFile));

                if (Fenriro.Common.WhCopyUtilities.FileExists(Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(PathInHistory) + "altdata.dat"))
                {
                    string _metaDataPath = Fenriro.Common.WhCopyUtilities.AddFinalSlashToPath(PathInHistory) + "altdata.dat";
                    _xMetaData = new Fenriro.Common.XMLMetaDataManager().Deserialize(_metaDataPath);
                }
            }
            catch(Exception ex)
            {
                UILogProvider.WriteToLog("Cannot check list of snapshots for folder: " + ex.Message);
            }
            
            
            
            // Any pending file change query is cancelled first, because its completion handler
            // would clear and refill this same timeline.
            ActiveSnapshotsDownloadManager.CancelGetShapshotsWithChanges();
            UILogProvider.WriteToLog(string.Format("DEBUG - ResetSnapshotsFolder: SliderItems.Count={0}", this.sliderItems.Count));
            this.timeline.Clear();
            foreach (SliderItemStub stub1 in this.sliderItems)
            {
                if (stub1.Mode != ActiveModeType.Current)
                {
                    stub1.HeatMapValue = 0;

                    if ((_xMetaData != null) && _xMetaData.FolderBackupAt(FileName, stub1.Snapshot.SnapshotTime))
                    {
                        this.timeline.Add(stub1);
                    }
                    else if(_xMetaData == null)
                    {
                        this.timeline.Add(stub1);
                    }
                    else
                    {
                        UILogProvider.WriteToLog(string.Format("DEBUG - ResetSnapshotsFolder: Timeline item not added because MD file FolderBackupAt({0},{1}) = False", FileName, stub1.Snapshot.snapshotTime.ToString()));
                    }
                }
            }

            // Called after all the Add calls, as in every other place that refills the timeline.
            this.timeline.GenerateSliderItemList();
            this.drawRequired = true;
        }

        /// <summary>
        /// Starts a change query for the file at Path. This method never touches the timeline; it
        /// is replaced later, in the SnapshotsWithChangesObtained handler. The Latest item's
        /// snapshot time is passed cut to whole seconds, so 10:15:30.750 becomes 10:15:30. The
        /// value is null when there is no Latest item or it has no snapshot.
        /// </summary>
        public void ResetSnapshotsFile(bool Disable, string Path)
        {
            DateTime? nullable = null;
            if ((this.latestSliderItem != null) && (this.latestSliderItem.Snapshot != null))
            {
                DateTime snapshotTime = this.latestSliderItem.Snapshot.SnapshotTime;
                nullable = new DateTime?(new DateTime(snapshotTime.Year, this.latestSliderItem.Snapshot.SnapshotTime.Month, this.latestSliderItem.Snapshot.SnapshotTime.Day, this.latestSliderItem.Snapshot.SnapshotTime.Hour, this.latestSliderItem.Snapshot.SnapshotTime.Minute, this.latestSliderItem.Snapshot.SnapshotTime.Second));
            }

            ActiveSnapshotsDownloadManager.GetShapshotsWithChanges(Path, nullable);
            this.drawRequired = true;
        }

        /// <summary>
        /// Keeps only the stubs whose snapshot time, cut to whole seconds, appears in
        /// ActiveSnapshots, so that list must hold second-precision values. ChangePercentages is
        /// read at the index of the matching time, so the two lists must run in parallel. That
        /// percentage becomes the heat value only when heat maps are on; otherwise the value is 0.
        /// Stubs without a snapshot are dropped.
        /// </summary>
        private void ActiveSnapshotsDownloadManager_SnapshotsWithChangesObtained(List<DateTime> ActiveSnapshots, List<int> ChangePercentages)
        {
            this.timeline.Clear();
            foreach (SliderItemStub item in this.sliderItems)
            {
                if (item.Snapshot != null)
                {
                    if (ActiveSnapshots.Contains(new DateTime(item.Snapshot.SnapshotTime.Year, item.Snapshot.SnapshotTime.Month, item.Snapshot.SnapshotTime.Day, item.Snapshot.SnapshotTime.Hour, item.Snapshot.SnapshotTime.Minute, item.Snapshot.SnapshotTime.Second)))
                    {
                        if(UISystemController.ShowHeatMaps)
                            item.HeatMapValue = ChangePercentages[ActiveSnapshots.IndexOf(new DateTime(item.Snapshot.SnapshotTime.Year, item.Snapshot.SnapshotTime.Month, item.Snapshot.SnapshotTime.Day, item.Snapshot.SnapshotTime.Hour, item.Snapshot.SnapshotTime.Minute, item.Snapshot.SnapshotTime.Second))];
                        else
                            item.HeatMapValue = 0;

                        this.timeline.Add(item);
                    }
                }
            }
            this.timeline.GenerateSliderItemList();
            this.drawRequired = true;
        }

        /// <summary>
        /// Wraps the snapshot in a stub appended to sliderItems. The stub does not enter the
        /// timeline until a reset path or the change handler runs. A Current or Latest stub also
        /// becomes currentSliderItem or latestSliderItem, replacing any earlier one of the same
        /// mode.
        /// </summary>
        public SliderItemStub AddSnapshot(string SnapshotLabel, string SnapshotRoot, XMLResults xmlResults, ActiveModeType Mode)
        {
            UILogProvider.WriteToLog("Adding Timeline Item:" + SnapshotLabel);
            SliderItemStub item = new SliderItemStub(SnapshotLabel, SnapshotRoot, xmlResults, Mode);
            this.sliderItems.Add(item);
            if (Mode == ActiveModeType.Current)
            {
                this.currentSliderItem = item.InstantiatedSliderItem;
            }
            else if (Mode == ActiveModeType.Latest)
            {
                this.latestSliderItem = item.InstantiatedSliderItem;
            }
            this.drawRequired = true;
            return item;
        }

        /// <summary>
        /// Writes the mode and snapshot time to the console, then raises SnapshotSelected with the
        /// given values. With no subscribers, nothing else happens.
        /// </summary>
        public void SliderItemSelected(XMLResults Snapshot, string SliderLabel, string SnapshotRootPath, ActiveModeType Mode)
        {
            string str = Mode.ToString() + ": ";
            string str2 = (Snapshot != null) ? Snapshot.SnapshotTime.ToString() : "";
            Console.WriteLine(str + str2);
            if (this.snapshotSelected != null)
            {
                this.snapshotSelected(this, new SnapshotSelectedEventArgs(Snapshot, SliderLabel, SnapshotRootPath, Mode));
            }
        }

        public void SliderItemHighlighted(XMLResults Snapshot, string SliderLabel, string SnapshotRootPath, ActiveModeType Mode)
        {
            if (this.snapshotHighlighted != null)
            {
                this.snapshotHighlighted(this, new SnapshotSelectedEventArgs(Snapshot, SliderLabel, SnapshotRootPath, Mode));
            }
        }

        /// <summary>
        /// Pages toward newer items by the count from the last Draw. SetPosition must have created
        /// btnNewer first. The result may go below zero, which Draw clamps to 0.
        /// </summary>
        public void NavigateNewer()
        {
            if (this.btnNewer.Visible)
            {
                this.startItemIndex -= this.sliderCount;
                this.drawRequired = true;
            }
        }

        /// <summary>
        /// Pages toward older items only while at least two items lie past the shown ones, that is,
        /// while start + sliderCount &lt; Count - 1.
        /// </summary>
        public void NavigateOlder()
        {
            if (this.btnOlder.Visible && (((this.startItemIndex + this.sliderCount) < (this.timeline.ValidSliderItems.Count - 1))))
            {
                this.startItemIndex += this.sliderCount;
                this.drawRequired = true;
            }
        }

        /// <summary>
        /// Tests the point against the five buttons, then the Current item, then the visible
        /// timeline items, and returns true if anything was hit. p is the point tested, and P only
        /// positions context menus. Only Click or RightClick triggers actions; otherwise the method
        /// just reports the hit. SliderItem receives the item under the point, with the last match
        /// winning.
        /// </summary>
        public bool HitTest(Point p, out SliderItem SliderItem, bool Click, bool RightClick, Point P)
        {
            bool flag = false;
            if ((this.btnTrash != null) && this.btnTrash.HitTest(p))
            {
                if (Click)
                {
                    // The trash dialog is modal and is disposed as soon as it closes.
                    frmTrash trash = new frmTrash();
                    trash.ShowDialog(UISystemController.MainForm);
                    trash.Dispose();
                }
                flag = true;
            }
            if ((this.btnNewer != null) && this.btnNewer.HitTest(p, Click))
            {
                if (Click)
                {
                    this.NavigateNewer();
                }
                flag = true;
            }
            if ((this.btnNewest != null) && this.btnNewest.HitTest(p, Click))
            {
                if (Click)
                {
                    this.startItemIndex = 0;
                    this.drawRequired = true;
                }
                flag = true;
            }
            if ((this.btnOlder != null) && this.btnOlder.HitTest(p, Click))
            {
                if (Click)
                {
                    this.NavigateOlder();
                }
                flag = true;
            }
            if ((this.btnOldest != null) && this.btnOldest.HitTest(p, Click))
            {
                if (Click)
                {
                    // Example: 20 items with sliderCount 5 give startItemIndex 20 - 5 + 1 = 16.
                    this.startItemIndex = (this.timeline.ValidSliderItems.Count - this.sliderCount) + 1;
                    this.drawRequired = true;
                }
                flag = true;
            }
            
            SliderItem = null;

            if (this.currentSliderItem != null && this.currentSliderItem.Visible)
            {
                Rectangle rectangle1 = new Rectangle(this.currentSliderItem.Left, this.currentSliderItem.Top, this.currentSliderItem.Width, this.currentSliderItem.Height);
                if (rectangle1.Contains(p))
                {
                    SliderItem = this.currentSliderItem;
                    flag = true;
                    if (Click)
                    {
                        this.currentSliderItem.FireItemSelectedEvent();
                    }
                    else if (RightClick)
                    {
                        this.currentSliderItem.ShowContextMenu(P);
                    }
                }
            }

            // Exceptions during the scan are swallowed; the flag and the item found so far are
            // returned.
            try
            {
                foreach (SliderItem item in this.timeline.ValidSliderItems)
                {
                    if (item.Visible)
                    {
                        Rectangle rectangle2 = new Rectangle(item.Left, item.Top, item.Width, item.Height);
                        if (rectangle2.Contains(p))
                        {
                            SliderItem = item;
                            flag = true;
                            // An item without a snapshot that is not in Current mode acts as a
                            // group header. A click expands or collapses its group by label and
                            // rebuilds the list, and a right-click does nothing.
                            if ((SliderItem.Snapshot == null) && (SliderItem.Mode != ActiveModeType.Current))
                            {
                                if (Click)
                                {
                                    this.timeline.Expand(SliderItem.Label);
                                    SliderItem.Expanded = !SliderItem.Expanded;
                                    this.timeline.GenerateSliderItemList();
                                    this.drawRequired = true;
                                }
                            }
                            else if (Click)
                            {
                                item.FireItemSelectedEvent();
                            }
                            else if (RightClick)
                            {
                                item.ShowContextMenu(P);
                            }
                        }
                    }
                }

            }
            catch
            {
            }

            return flag;
        }

        

        /// <summary>
        /// Ends the highlight on every item other than the given one, the Current item included,
        /// then highlights the given one. Passing null just clears all highlights.
        /// </summary>
        public void BeginHighlight(SliderItem SliderItem)
        {
            if ((this.currentSliderItem != null) && (this.currentSliderItem != SliderItem))
            {
                this.currentSliderItem.EndHighlight();
            }
            foreach (SliderItem item in this.timeline.ValidSliderItems)
            {
                if (item != SliderItem)
                {
                    item.EndHighlight();
                }
            }
            if (SliderItem != null)
            {
                SliderItem.BeginHighlight();
            }
        }

        /// <summary>
        /// Ends every highlight except the given item's, which is left unchanged.
        /// </summary>
        public void EndHighlight(SliderItem SliderItem)
        {
            if ((this.currentSliderItem != null) && (this.currentSliderItem != SliderItem))
            {
                this.currentSliderItem.EndHighlight();
            }
            foreach (SliderItem item in this.timeline.ValidSliderItems)
            {
                if (item != SliderItem)
                {
                    item.EndHighlight();
                }
            }
        }

        /// <summary>
        /// Disposes the four paging buttons and all stubs. HitTest's null checks skip the nulled
        /// buttons.
        /// </summary>
        public void Dispose()
        {
            if (this.btnNewer != null)
            {
                this.btnNewer.Dispose();
                this.btnNewer = null;
            }
            if (this.btnNewest != null)
            {
                this.btnNewest.Dispose();
                this.btnNewest = null;
            }
            if (this.btnOlder != null)
            {
                this.btnOlder.Dispose();
                this.btnOlder = null;
            }
            if (this.btnOldest != null)
            {
                this.btnOldest.Dispose();
                this.btnOldest = null;
            }
            foreach (SliderItemStub stub in this.sliderItems)
            {
                if (stub != null)
                {
                    stub.Dispose();
                }
            }
        }
    }
}
