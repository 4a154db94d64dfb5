/*
 * Groups one day's timeline slider items under a label, keyed by each item's snapshot time to the
 * millisecond, so a second add for the same moment is ignored and the first entry stays. Add can
 * rewrite an item's label to show only its time, with an optional prefix. The Item property builds
 * a header slider item from the day's label on first read and copies the expanded flag onto it on
 * every read. Clear clears each held snapshot before emptying the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;

namespace Fenriro.Interface.GroupedTimeline
{
    class GroupedTimelineDay
    {
        String label = "";
        bool expanded = false;
        SliderItemStub item = null;

        public bool Expanded { get => expanded; set => expanded = value; }

        public SliderItemStub Item { 
            get { 
                if (item == null) {
                    // Built only on the first read, with the label current at that moment.
                    item = new SliderItemStub(Label, "", null, ActiveModeType.History);
                }
                item.Expanded = expanded;   
                return item; 
            } 
            set => item = value; }
        internal Dictionary<string, GroupedTimelineSnapshot> Snapshots { get => snapshots; set => snapshots = value; }
        public string Label { get => label; set => label = value; }

        Dictionary<String, GroupedTimelineSnapshot> snapshots = new Dictionary<String, GroupedTimelineSnapshot>();
        
        public void Clear()
        {
            foreach (GroupedTimelineSnapshot snapshotStub in snapshots.Values)
            {
                snapshotStub.Clear();
            }
            snapshots.Clear();
        }

        public void Add(SliderItemStub Item, Dictionary<string, string> expandedLabels, bool ShowTimeOnly, string Prefix)
        {
            DateTime sDateTime = Item.Snapshot.SnapshotTime;
            if (ShowTimeOnly) {
                // Only labels in exactly this pattern parse, and month names follow the current
                // culture. With prefix "Backup" a time part of 14:30 becomes "Backup at 14:30",
                // and with an empty prefix just "14:30". Other labels stay as they are.
                if (DateTime.TryParseExact(
                    Item.SnapshotLabel,
                    "dd MMM yyyy - HH:mm",
                    CultureInfo.CurrentCulture,
                    DateTimeStyles.None,
                    out DateTime dt1))
                {
                    Item.SnapshotLabel = string.Format("{0}{1}{2}", Prefix, Prefix != "" ? " at " : "",dt1.ToString("HH:mm")); 
                }
            }


            if (!snapshots.ContainsKey(sDateTime.ToString("dd/MM/yyyy HH:mm:ss.fff"))) {

                GroupedTimelineSnapshot tls = new GroupedTimelineSnapshot();
                tls.Label = Item.SnapshotLabel;
                tls.Item = Item;
                snapshots.Add(sDateTime.ToString("dd/MM/yyyy HH:mm:ss.fff"),tls);
            }
        }
    }
}
