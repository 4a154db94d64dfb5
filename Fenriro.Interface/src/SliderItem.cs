/*
 * Represents one entry on a slider timeline as a rounded, right-anchored button that holds an
 * XMLResults snapshot. It restyles itself from its mode, its active state, its heat value and the
 * snapshot's deletion flags. The Mode, Active, HeatMapValue, Expanded and Collapse setters each
 * recompute the fill colour, icon, width or visibility at once, and Active and Collapse also set
 * DrawRequired so the change gets painted. Draw applies the deletion styling just before the base
 * paint. Selection is reported to the owning SliderControl, and the context menu is a shared
 * instance reached through UISystemController.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Fenriro.Common;
using Fenriro.Interface;
using Fenriro.Interface.Controls;

namespace Fenriro.Interface
{
    public class SliderItem : Fenriro.Interface.Controls.Button
    {
        private XMLResults snapshot;
        private ActiveModeType mode;
        private bool active;
        private bool collapse;
        private SliderControl parentSlider;
        /// <summary>
        /// Starts true, but the constructor sets it to false, so a newly built item stays visible
        /// when Collapse is first applied.
        /// </summary>
        private bool noChanges = true;
        private int heatMapValue = 0;
        private bool expanded = false;
        private string snapshotRootPath = "";

        public XMLResults Snapshot
        {
            get
            {
                return snapshot;
            }
            set
            {
                snapshot = value;
            }
        }

        public bool Expanded
        {
            get { return expanded; }
            // Swaps the icon between minus (expanded) and add (collapsed) whatever the mode,
            // unlike ToggleMode, which only does this for a History entry with no snapshot.
            set
            {
                expanded = value;
                if(expanded)
                {
                    SetImage(Fenriro.Interface.Properties.Resources.minus16, 16, 16);
                }
                else
                {
                    SetImage(Fenriro.Interface.Properties.Resources.Edit_add, 16, 16);
                }
            }
        }

        public int HeatMapValue
        {
            get
            {
                return heatMapValue;
            }
            set
            {
                heatMapValue = value;
                // The colour changes only outside Snapshots mode and only when a snapshot is
                // attached; in any other case the value is stored without a visible effect.
                SetupHeatMapValue();
            }
        }

        public ActiveModeType Mode
        {
            set
            {
                mode = value;
                // ToggleMode reads snapshot, so snapshot must already be assigned when Mode is
                // set, as the constructor does.
                ToggleMode();
            }

            get
            {
                return mode;
            }

        }

        public bool Collapse
        {
            set
            {
                collapse = value;
                // Assigning NoChanges its own current value reruns its setter, which reapplies
                // visibility and flags a redraw.
                NoChanges = noChanges;
            }
        }

        private bool NoChanges
        {
            get
            {
                return noChanges;
            }
            set
            {
                noChanges = value;
                // Outside Snapshots mode, an inactive item is hidden when noChanges is true and
                // shown when it is false. In Snapshots mode, or while the item is active, styling
                // and visibility are left alone and only a redraw is flagged.
                if (noChanges && mode != ActiveModeType.Snapshots && !active)
                {
                    SetImage(Fenriro.Interface.Properties.Resources.time16, 16, 16);
                    FillColor = Color.SteelBlue;
                    Visible = false;
                }
                else if (mode != ActiveModeType.Snapshots && !active)
                {
                    SetImage(Fenriro.Interface.Properties.Resources.time16, 16, 16);
                    FillColor = Color.SteelBlue;
                    Visible = true;
                }

                DrawRequired = true;
            }
        }

        public bool Active
        {
            set
            {
                active = value;
                // Active items are widened to 165 px with a search icon; inactive items return to
                // 150 px, except the History entry with no snapshot, which gets 160 px.
                if (active)
                {
                    SetImage(Fenriro.Interface.Properties.Resources.searchSmall16, 16, 16);
                    SetWidth(165);

                }
                else if (mode != ActiveModeType.Snapshots && snapshot != null && heatMapValue == 0)
                {
                    SetImage(Fenriro.Interface.Properties.Resources.time16, 16, 16);
                    // Visibility here follows noChanges in the same way as the NoChanges setter,
                    // but only for items whose heat value is 0.
                    if (noChanges)
                    {
                        SetImage(Fenriro.Interface.Properties.Resources.time16, 16, 16);
                        FillColor = Color.SteelBlue;
                        Visible = false;
                    }
                    else
                    {
                        SetImage(Fenriro.Interface.Properties.Resources.time16, 16, 16);
                        FillColor = Color.SteelBlue;
                        Visible = true;
                    }

                    SetWidth(150);

                    
                }
                else if (mode == ActiveModeType.History && snapshot == null)
                {
                    SetWidth(160);
                }
                else
                {
                    SetWidth(150);
                }

                DrawRequired = true;
            }

            get
            {
                return active;
            }
        }

        private void SetupHeatMapValue()
        {
            if (mode != ActiveModeType.Snapshots && snapshot != null)
            {
                if (heatMapValue == 0)
                {
                    FillColor = Color.SteelBlue;
                }
                else
                {
                    // Red rises and blue falls by 2 per unit, so 0 gives (55,0,200), 25 gives
                    // (105,0,150) and 100 gives (255,0,0). Color.FromArgb throws if a component
                    // leaves 0–255, which happens here for values above 100 or below -27.
                    FillColor = Color.FromArgb(55 + (heatMapValue * 2), 0, 200 - (heatMapValue * 2));
                }
            }
        }

        public string SnapshotName
        {
            get
            {
                return this.Label;
            }
        }

        public override void Draw(Graphics Graphics)
        {
            if (snapshot != null)
            {
                // A deleted, unmaintained snapshot is drawn faded (alpha 50) with a delete icon; a
                // deleted, maintained one is hidden; any other snapshot is reset to the
                // constructor's alpha of 150.
                if (snapshot.Deleted && !snapshot.Maintained)
                {
                    SetImage(Fenriro.Interface.Properties.Resources.deleteSmall, 16, 16);
                    Alpha = 50;
                }
                else if (snapshot.Deleted && snapshot.Maintained)
                {
                    Visible = false;
                }
                else
                {
                    Alpha = 150;
                }
            }

            // The base paint runs after the adjustments above, so they take effect in this same
            // frame.
            base.Draw(Graphics);
        }

        public SliderItem(SliderControl ParentSlider, string SnapshotName, string SnapshotRootPath, ActiveModeType Mode, XMLResults Snapshot)
        {
            // The default appearance is set first, so ToggleMode, triggered by the Mode assignment
            // below, can override the fill colour and icon.
            SetWidth(150);

            Alpha = 150;
            FillColor = Color.SteelBlue;
            TextColor = Color.AliceBlue;
            TextAlignment = TextAlignment.Right;
            OutlineColor = Color.Black;
            Radius = 8;
            Font = DrawingCommon.Font_MicrosoftSansSerif_8;
            SetHeight(22);
            SetImage(Fenriro.Interface.Properties.Resources.time16, 16, 16);
            this.RightAnchor = true;

            // Assigned before Mode because ToggleMode checks snapshot == null to recognise the
            // expandable History entry.
            snapshot = Snapshot;
            this.Mode = Mode;
            parentSlider = ParentSlider;
            snapshotRootPath = SnapshotRootPath;
            this.Label = SnapshotName;
            noChanges = false;
            this.AnimateOnHighlight = true;
        }

        public void SetSnapshotName(DateTime DateTime, string SnapshotLabel)
        {
            // A non-empty label is used as given. Otherwise the label is built from the time
            // elapsed since DateTime, measured against the local clock.
            if (SnapshotLabel != "")
            {
                Label = SnapshotLabel;
            }
            else
            {
                TimeSpan TimeSpan = DateTime.Now.Subtract(DateTime);

                if (TimeSpan.TotalMinutes < 1)
                {
                    Label = String.Format("{0} second{1} ago", TimeSpan.TotalSeconds, TimeSpan.TotalSeconds == 1 ? "" : "s");
                }
                else
                    if (TimeSpan.TotalHours < 1)
                    {
                        // The double is printed unrounded; for example, 90 seconds gives
                        // TotalMinutes 1.5 and the label "1.5 minutes ago".
                        Label = String.Format("{0} minute{1} ago", TimeSpan.TotalMinutes, TimeSpan.TotalMinutes == 1 ? "" : "s");
                    }
                    else
                        if (TimeSpan.TotalDays < 1)
                        {
                            Label = String.Format("{0} hour{1} ago", TimeSpan.TotalHours, TimeSpan.TotalHours == 1 ? "" : "s");
                        }
                        else
                            if (TimeSpan.TotalDays < 1)
                            {
                                Label = String.Format("{0} hour{1} ago", TimeSpan.TotalHours, TimeSpan.TotalHours == 1 ? "" : "s");
                            }
            }
        }

        private void ToggleMode()
        {
            // Snapshots mode gets orange-red with an edit icon, Latest gets steel blue, and
            // History without a snapshot gets green with an expand or collapse icon. History with
            // a snapshot, and any other mode, keep their current colour and icon.
            if (Mode == ActiveModeType.Snapshots)
            {
                FillColor = Color.OrangeRed;
                SetImage(Fenriro.Interface.Properties.Resources.editSmall16, 16, 16);
            }
            else if (Mode == ActiveModeType.Latest)
            {
                FillColor = Color.SteelBlue;
            }
            else if (Mode == ActiveModeType.History && snapshot == null)
            {
                FillColor = Color.Green;

                if (expanded)
                {
                    SetImage(Fenriro.Interface.Properties.Resources.minus16, 16, 16);
                }
                else
                {
                    SetImage(Fenriro.Interface.Properties.Resources.Edit_add, 16, 16);
                }
            }
        }

        public void FireItemSelectedEvent()
        {
            // The parent receives everything it needs to load the entry: the snapshot, which may
            // be null, the displayed label, the root path and the mode.
            parentSlider.SliderItemSelected(snapshot, this.Label, snapshotRootPath, Mode);
        }

        /// <summary>
        /// Opens the timeline menu (delete, undo) for this item's snapshot; the menu's handlers
        /// read the snapshot from its Tag.
        /// </summary>
        public void ShowContextMenu(Point P)
        {
            // The menu is one shared instance, so each call replaces the Tag left by the item
            // opened before.
            UISystemController.SliderItemContextMenu.Tag = snapshot;
            UISystemController.SliderItemContextMenu.Show(System.Windows.Forms.Cursor.Position);
        }

        public void Dispose()
        {
            base.Dispose();
        }
    }
}
